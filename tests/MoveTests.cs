using System;
using Xunit;

// Moving, pushing, entering, possessing, clones, infinite exit/enter, several players, undo/redo/restart,
// each in a small custom level (y grows upwards), then the move rules' branches they rest on.
public class MoveTests
{
	// Level lines; d = nesting depth. Block: x y id w h hue sat val zoom fillWithWalls player possessable order flipH infZone effect.
	static string T(int d) => new string('\t', d);
	static string Root(int w, int h) => $"Block -1 -1 0 {w} {h} 0 0 0.8 1 0 0 0 0 0 0 0\n";
	static string P(int x, int y, int order = 0, int d = 1) => $"{T(d)}Block {x} {y} {90 + order} 1 1 0.9 1 0.7 1 1 1 1 {order} 0 0 0\n";
	static string Box(int x, int y, int id, int possessable = 0) => $"\tBlock {x} {y} {id} 1 1 0.1 0.8 1 1 1 0 {possessable} 0 0 0 0\n";
	static string Sub(int x, int y, int id, int flipH = 0) => $"\tBlock {x} {y} {id} 3 3 0.6 0.8 1 1 0 0 0 0 {flipH} 0 0\n";
	static string Wall(int x, int y, int d = 1) => $"{T(d)}Wall {x} {y} 0 0 0\n";
	// Ref: x y levelId replacesExit infExit infExitNum infEnter infEnterNum infEnterId player possessable order flipH infZone effect
	static string Ref(int x, int y, int id, int replacesExit = 0, int d = 1) => $"{T(d)}Ref {x} {y} {id} {replacesExit} 0 0 0 0 -1 0 0 0 0 0 0\n";

	static Level Root0 => World.levels[0];
	static Block At(int x, int y) => Root0.blocks[x, y];
	static Block Me => Game.PlayerBlock;

	static void AssertAt(Block b, Level level, int x, int y)
	{
		Assert.Same(level, b.OuterLevel);
		Assert.Equal((x, y), (b.xpos, b.ypos));
	}

	[Fact]
	public void PushesAChainOfBoxesUntilAWallStopsIt()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Game.Play("push.txt", Root(7, 1) + P(0, 0) + Box(1, 0, 1) + Box(2, 0, 2) + Wall(6, 0));
		Block a = At(1, 0), b = At(2, 0);
		Game.Press("rightArrow");
		Assert.Equal((1, 2, 3), (Me.xpos, a.xpos, b.xpos));
		Game.Press("rightArrow 60"); // held: the move repeats (Prefs.MoveDelay) until the wall stops it
		Assert.Equal((3, 4, 5), (Me.xpos, a.xpos, b.xpos));
		Assert.Equal(3, UndoManager.past.Count);
	}

	// A block at the root's edge can't be pushed (the root has no outside): the player enters it, then walks out.
	static readonly string EnterLevel = Root(2, 1) + P(0, 0) + Sub(1, 0, 1);

	[Fact]
	public void EntersABlockAndLeavesIt()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Game.Play("enter.txt", EnterLevel);
		Block b = At(1, 0);
		Game.Press("rightArrow");
		AssertAt(Me, b.SubLevel, 0, 1);
		AssertAt(b, Root0, 1, 0);
		Game.Press("leftArrow");
		AssertAt(Me, Root0, 0, 0);
	}

	[Fact]
	public void PossessesAPossessableBlockItWalksInto()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Game.Play("possess.txt", Root(2, 1) + P(0, 0) + Box(1, 0, 1, possessable: 1));
		Block me = Me, other = At(1, 0);
		Game.Press("rightArrow");
		Assert.Same(other, Me);
		Assert.False(me.IsPlayer);
		Assert.Single(World.FindPlayerBlocks());
		AssertAt(me, Root0, 0, 0);
	}

	// The clone at (1,1) leads into the original's level; walking out of it comes out beside the original at (3,1).
	[Fact]
	public void EntersACloneAndLeavesBesideTheOriginal()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Game.Play("clone.txt", Root(5, 3) + P(0, 1) + Ref(1, 1, 1) + Wall(2, 1) + Sub(3, 1, 1));
		Block clone = At(1, 1), original = At(3, 1);
		Assert.Same(original.SubLevel, clone.SubLevel);
		Game.Press("rightArrow");
		AssertAt(Me, original.SubLevel, 0, 1);
		Game.Press("rightArrow", "rightArrow", "rightArrow");
		AssertAt(Me, Root0, 4, 1);
	}

	// The root's exit block is a clone of it at its own right edge: leaving rightwards never ends, so the player
	// exits into the level's infinity zone.
	[Fact]
	public void InfiniteExitLeadsIntoTheInfinityZone()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Game.Play("iexit.txt", Root(3, 3) + P(2, 0) + Ref(2, 1, 0, replacesExit: 1));
		Level root = Root0;
		Assert.Same(At(2, 1), root.GetExitBlock());
		Game.Press("rightArrow");
		Assert.True(World.LevelIsInfZone(Me.OuterLevel));
		Assert.Same(root, Me.OuterLevel.blocks[Me.xpos - 1, Me.ypos].SubLevel);
		Assert.True(Achievements.achs["ACH_INFINITY"].achieved);
	}

	// Inside the block, where the player arrives, sits a clone of it that can't be pushed: entering never ends,
	// so the player enters the level's infinitesimal block.
	[Fact]
	public void InfiniteEnterLeadsIntoTheEpsilonBlock()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Game.Play("ienter.txt", Root(2, 1) + P(0, 0) + Sub(1, 0, 1) + Ref(0, 1, 1, d: 2) + Wall(1, 1, 2));
		Level inner = At(1, 0).SubLevel;
		Game.Press("rightArrow");
		Block epsilon = Me.OuterLevel.GetExitBlock();
		Assert.True(epsilon.IsSomeInfEnterBlock);
		Assert.Same(epsilon, inner.GetInfEnterBlock(0));
		Assert.True(World.LevelIsInfZone(epsilon.OuterLevel));
		Assert.True(Achievements.achs["ACH_EPSILON"].achieved);
	}

	[Fact]
	public void SeveralPlayersMoveTogether()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Game.Play("players.txt", Root(3, 2) + P(0, 0, 0) + P(0, 1, 1));
		Game.Press("rightArrow");
		Assert.Equal(2, World.FindPlayerBlocks().Count);
		Assert.All(World.FindPlayerBlocks(), p => Assert.Equal(1, p.xpos));
		Assert.Equal(1, World.MoveCount);
	}

	// inner_push: the player walks, then pushes the wall inside its block, which pushes the block itself; the
	// player stays and bumps (the nudge replayed by UndoManager.DoRedo with halt=false). Then z, y, r and z.
	[Fact]
	public void UndoRedoAndRestartBringPositionsBack()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Game.Play("undo.txt", Root(5, 3) + Sub(1, 1, 1) + P(0, 1, d: 2) + Wall(2, 1, 2), "version 4\ninner_push 1\n#\n");
		Block b = At(1, 1);
		Game.Press("rightArrow");
		Player.Frame("rightArrow");
		Assert.Equal(Block.AnimType.BUMP, Me.Anim);
		Game.Frames(40);
		Assert.Equal((1, 2), (Me.xpos, b.xpos));
		Game.Press("z");
		Assert.Equal((1, 1), (Me.xpos, b.xpos));
		Game.Press("y");
		Assert.Equal((1, 2), (Me.xpos, b.xpos));
		Game.Press("r");
		Assert.Equal((0, 1), (Me.xpos, b.xpos));
		Assert.Same(b.SubLevel, Me.OuterLevel);
		Game.Press("z");
		Assert.Equal((1, 2), (Me.xpos, b.xpos));
	}

	// Entering a flipped block flips the camera (normal draw style); then the right arrow moves the player left.
	[Fact]
	public void FlippedCameraMirrorsHorizontalInput()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Game.Play("flip.txt", Root(2, 1) + P(0, 0) + Sub(1, 0, 1, flipH: 1));
		Level inner = At(1, 0).SubLevel;
		Game.Press("rightArrow");
		AssertAt(Me, inner, 2, 1);
		Assert.Equal(Draw.DS.NORMAL, Draw.DrawStyle);
		Assert.True(Draw.FlipH);
		Game.Press("rightArrow");
		AssertAt(Me, inner, 1, 1);
	}

	[Fact]
	public void EnterSpeedSettingSetsTheEnterAnimationLength()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Game.Press("escape");
		Game.Choose("Menu_Settings");
		Game.Choose("Menu_Movement");
		while (PauseMenu.OptionNames[PauseMenu.Select] != "Menu_EnterSpeed")
			Game.Press("downArrow");
		Game.Press("rightArrow");
		Assert.Equal("1.5x", Projection.EnterSpeedNames[Prefs.EnterSpeedIndex]);
		Game.Press("escape", "escape", "escape");
		Game.Play("enter.txt", EnterLevel);
		Game.Press("rightArrow");
		Assert.NotSame(Root0, Me.OuterLevel);
		Assert.Equal(Draw.CM.Synced, Draw.CameraMode);
		Assert.Equal(Projection.EnterLengths[Prefs.EnterSpeedIndex], UndoManager.past.Peek().AnimLength);
		Assert.NotEqual(Projection.EnterLengths[0], UndoManager.past.Peek().AnimLength);
	}

	// Leaving a block rightwards to (2,1) of the root: a box there is pushed on; a wall keeps the player in,
	// unless shed is on, which slides the block back left over the player instead.
	[Theory]
	[InlineData("Box", false, "out 2,1 block 1")]
	[InlineData("Wall", false, "in 2,1 block 1")]
	[InlineData("Wall", true, "out 1,1 block 0")]
	public void LeavingABlockMeetsWhatIsBesideIt(string outside, bool shed, string expected)
	{
		if (Fresh.Outside(new object[] { outside, shed, expected })) return;
		Game.Start();
		string level = Root(4, 3) + Sub(1, 1, 1) + P(2, 1, d: 2) + (outside == "Box" ? Box(2, 1, 2) : Wall(2, 1));
		Game.Play("leave.txt", level, "version 4\n" + (shed ? "shed 1\n" : "") + "#\n");
		Block b = At(1, 1), thing = At(2, 1);
		Game.Press("rightArrow");
		Assert.Equal(expected, $"{(Me.OuterLevel == Root0 ? "out" : "in")} {Me.xpos},{Me.ypos} block {b.xpos}");
		Assert.Equal(outside == "Box" ? 3 : 2, thing.xpos);
	}

	// A pushed block that can neither push nor enter the solid box in its way eats it: the box enters the block.
	[Fact]
	public void APushedBlockStoppedByABoxEatsIt()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Game.Play("eat.txt", Root(3, 1) + P(0, 0) + Sub(1, 0, 1) + Box(2, 0, 2));
		Block eater = At(1, 0), box = At(2, 0);
		Game.Press("rightArrow");
		AssertAt(box, eater.SubLevel, 2, 1);
		AssertAt(eater, Root0, 2, 0);
		AssertAt(Me, Root0, 1, 0);
	}

	// A player that is a wall (no sub-level) can't be pushed, even by another player: the first bumps, the second walks.
	[Fact]
	public void ASolidPlayerCannotBePushed()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Game.Play("solid.txt", Root(4, 1) + P(0, 0) + "\tWall 1 0 1 1 1\n");
		Block first = At(0, 0), solid = At(1, 0);
		Game.Press("rightArrow");
		Assert.Equal(new[] { first, solid }, World.FindPlayerBlocks());
		Assert.Equal((0, 2), (first.xpos, solid.xpos));
	}

	// LoadLevel.Load stops at an unsupported version and loads the hub instead; no exception, so no error note.
	[Fact]
	public void ALevelOfAnotherVersionFallsBackToTheHub()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Game.Play("old.txt", Root(2, 1) + P(0, 0), "version 3\n#\n");
		Assert.True(World.InHub());
		Assert.Equal(World.WS.Playing, World.State);
		Assert.True(PauseMenu.CLErrorT <= UnityEngine.Time.time);
		Assert.NotNull(Me.OuterLevel.hubAreaName);
	}
}
