using System;
using System.IO;
using System.Linq;
using Steamworks;
using Xunit;

// The hub: puzzles won from their portals, walls, fast travel, break, gallery, show,
// walking the levels, screenshots; then the hub's unlock rules (LoadLevel.DoHubModifications).
public class HubTests
{
	// routes from the hub areas' start square (3,5) and the puzzles' solutions
	const string ToFirstPuzzle = "D D L", ToCarry = "D R", ToSide = "D D R R", ToEmptyArea = "D D D D", ToChallenge = "D L",
		ToFastTravel = "L L", ToBreak = "L L", ToGallery = "L L", ToShow = "D R", FirstPuzzle = "R R D R U U R D",
		Carry = "R R R R R U R D L D D", Side = "U R D", Challenge = "R U", Last = "D R R U U R R U U";
	static string AllWon => string.Concat(File.ReadLines(Path.Combine(AppContext.BaseDirectory, "Resources", "puzzle_data.txt"))
		.Select(l => "won=" + l.Split(' ')[0] + "\n"));
	static string AllButLast => AllWon.Replace("won=iii\n", "");

	static string SavePath => Path.Combine(Game.Data, "save0.txt");

	// a later start on this save (as the game writes it), then past the title as a player does: enter, and wait
	static void Start(string save, bool skipTitle = true)
	{
		Directory.CreateDirectory(Game.Data);
		File.WriteAllText(SavePath, save);
		Game.Start();
		if (!skipTitle)
			return;
		Game.Frames(5);
		Game.Press("enter");
		Until(() => Draw.CameraMode != Draw.CM.Title);
	}

	static void Keys(string route)
	{
		foreach (string k in route.Split(' '))
			Game.Press(k == "U" ? "upArrow" : k == "D" ? "downArrow" : k == "L" ? "leftArrow" : "rightArrow");
	}

	static void Until(Func<bool> done, int frames = 600)
	{
		for (int i = 0; i < frames && !done(); i++)
			Game.Frames(1);
		Assert.True(done());
	}

	static string Area => Game.PlayerBlock.OuterLevel.hubAreaName;
	static (int, int) Pos => (Game.PlayerBlock.xpos, Game.PlayerBlock.ypos);
	static Level AreaLevel(string name) => World.levels.First(l => l.hubAreaName == name);
	static Floor Portal(string puzzle) => World.floors.First(f => f.SceneName == puzzle);
	static bool Achieved(string id) => SteamUserStats.GetAchievement(id, out bool a) && a;

	[Fact]
	public void WinningFirstPuzzleSavesItReturnsToTheHubAndSetsItsGroupAchievementInSteam()
	{
		if (Fresh.Outside()) return;
		Start("won=enter\n"); // with first_puzzle the group One is complete
		Keys(ToFirstPuzzle);
		Assert.Equal("first_puzzle", World.currentLevelName);
		// on the player button with the button uncovered: no win (UpdateButtonsPressed checks Button floors)
		Keys("U R R R R D");
		Assert.True(World.FinishesSatisfied);
		Assert.False(World.ButtonsSatisfied || World.Winning);
		Game.Press("r");
		Keys(FirstPuzzle);
		Until(() => World.InHub());
		Assert.True(SaveFile.IsLevelWon("first_puzzle"));
		Assert.Equal(("Area_Intro", (3, 3)), (Area, Pos)); // the square it stepped from
		Assert.True(Achievements.achs["ACH_ONE"].achieved);
		Game.Frames(1);
		Assert.True(Achieved("ACH_ONE"));
		Assert.False(Achieved("ACH_OBLONG"));
		Player.Scene.SendMessage("OnApplicationQuit"); // the host ends the game: it saves
		Assert.Contains("won=first_puzzle", File.ReadAllLines(SavePath));
	}

	[Fact]
	public void APortalLeadsIntoItsPuzzleAndBackAndWinningTheAreasCorePuzzlesOpensItsWall()
	{
		if (Fresh.Outside()) return;
		Start("RecentArea=Area_Enter\nwon=exit\n");
		Assert.Equal("carry", AreaLevel("Area_Enter").blocks[3, 2].unlockerScene);
		Assert.False(Portal("empty").Unlocked); // the area below the closed wall
		Keys(ToCarry);
		Assert.Equal("carry", World.currentLevelName);
		Game.Press("escape");
		Game.Choose("Menu_LeavePuzzle");
		Until(() => World.InHub() && !World.AnyBlockMoving);
		Assert.Equal(("Area_Enter", (3, 4)), (Area, Pos));
		Assert.NotNull(AreaLevel("Area_Enter").blocks[3, 2]);

		Keys("R " + Carry);
		Until(() => World.InHub());
		Assert.True(AreaLevel("Area_Enter").blocks[3, 2].Unlocking && !World.celebration); // the side puzzle not won
		Until(() => AreaLevel("Area_Enter").blocks[3, 2] == null);
		Keys("U " + ToEmptyArea);
		Assert.Equal("Area_Empty", Area);
		Assert.True(Portal("empty").Unlocked);
	}

	// the side puzzle (hard 2) opens once no closed wall is left in its area; won, it wins the area: a celebration
	[Fact]
	public void WinningTheSidePuzzleWinsItsAreaWithACelebrationAndSetsItsAchievement()
	{
		if (Fresh.Outside()) return;
		Start("RecentArea=Area_Enter\nwon=exit\nwon=carry\n");
		Keys(ToSide);
		Assert.Equal("side", World.currentLevelName);
		Keys(Side);
		Until(() => World.InHub());
		Assert.True(World.celebration);
		// the portals pop one by one over World.celebrationLength: the last one (side, E3) at its end
		float lastPopT = float.NaN;
		Until(() =>
		{
			if (float.IsNaN(lastPopT) && Portal("side").celebrationPopped)
				lastPopT = World.celebrationT;
			return !World.celebration;
		});
		Assert.True(Portal("exit").celebrationPopped && Portal("carry").celebrationPopped);
		Assert.InRange(lastPopT, World.celebrationLength, World.celebrationLength + 0.05f);
		Assert.True(Achieved("ACH_SIDE_PUZZLE") && !Achieved("ACH_CHALLENGE_PUZZLE"));
	}

	// the challenge puzzle (hard 1) of Area_Challenge, below Reception's wall: open once its area is
	[Fact]
	public void WinningTheChallengePuzzleSetsItsAchievement()
	{
		if (Fresh.Outside()) return;
		Start("RecentArea=Area_Challenge\nNexusUnlocked=1\n");
		Keys(ToChallenge);
		Assert.Equal("challenge", World.currentLevelName);
		Keys(Challenge);
		Until(() => World.InHub());
		Game.Frames(1);
		Assert.True(SaveFile.IsLevelWon("challenge") && Achieved("ACH_CHALLENGE_PUZZLE") && !Achieved("ACH_SIDE_PUZZLE"));
	}

	[Fact]
	public void FastTravelTakesThePlayerToTheChosenAreaAndItsGalleryShowsTheImages()
	{
		if (Fresh.Outside()) return;
		Start("RecentArea=Area_Intro\nattempted=first_puzzle\n");
		Keys(ToFastTravel);
		Assert.Equal(World.WS.FastTravel, World.State);
		Game.Press("downArrow");
		Assert.Equal("Area_Enter", Area);
		Game.Press("downArrow"); // Area_Empty is left out: none of its portals is open
		Game.Press("enter");
		Assert.Equal(World.WS.Playing, World.State);
		Assert.Equal(("Area_Appendix", (5, 5)), (Area, Pos));
		Assert.True(Achievements.achs["ACH_LEVEL_SELECT_SELECT"].achieved);

		Keys("L L " + ToGallery);
		Assert.Equal(World.WS.Gallery, World.State);
		Until(() => Gallery.galleryT >= 0.5f);
		Game.Press("downArrow");
		Game.Press("downArrow");
		Assert.Equal(2, Gallery.index);
		Game.Press("escape");
		Until(() => World.State == World.WS.Playing);
		Assert.Equal(("Area_Appendix", (1, 5)), (Area, Pos));
	}

	[Fact]
	public void TheBreakFloorOpensABreakToMoveAboutChooseMusicInAndLeave()
	{
		if (Fresh.Outside()) return;
		Start("RecentArea=Area_Enter\nattempted=first_puzzle\n");
		Keys(ToBreak);
		Assert.Equal(World.WS.Break, World.State);
		Assert.Equal(29, Break.breakBlocks.Count); // one per portal of the hub
		Until(() => Break.transitionT >= 1);
		(float x, float y) = (Break.playerX, Break.playerY);
		Game.Press("leftArrow");
		Game.Press("upArrow");
		Assert.Equal((x - 1, y - 1), (Break.playerX, Break.playerY));
		Game.Press("enter");
		Assert.Equal(PauseMenu.M.Break, PauseMenu.Menu);
		Game.Choose("Menu_BreakMusic");
		Game.Choose("Area_Empty");
		Assert.Equal(2, Break.breakMusic);
		Assert.Contains(FMODUnity.RuntimeManager.instances, i => i.path == FMODSquare.AreaRefs[2] && i.started && !i.stopped);
		Game.Choose("Menu_LeaveBreak");
		Until(() => World.State == World.WS.Playing);
		Assert.Null(Break.floorToMove);
		Game.Press("rightArrow");
		Assert.Equal((2, 5), Pos);
	}

	[Fact]
	public void TheShowFloorOnceAllIsWonStartsTheShowWhichItsMenuLeaves()
	{
		if (Fresh.Outside()) return;
		Start("RecentArea=Area_Index\n" + AllWon);
		Keys(ToShow);
		Assert.Equal(World.WS.Show, World.State);
		Game.Frames(90); // its menu opens once the show has faded in halfway
		Game.Press("escape");
		Assert.True(PauseMenu.InShowMenu());
		Game.Choose("Menu_LeaveShow");
		Until(() => World.State == World.WS.Playing);
		Assert.Equal(("Area_Index", (4, 4)), (Area, Pos));
	}

	// show mode, for a game on show (a developer's switch, as the debug keys): shift with = switches the bonus "unlock
	// puzzles"; two idle minutes erase the save and reset the settings, but keep the language
	[Fact]
	public void ShowModeUnlocksPuzzlesOnShiftEqualsAndAnIdleResetKeepsTheLanguage()
	{
		if (Fresh.Outside()) return;
		Directory.CreateDirectory(Game.Data);
		File.WriteAllText(Path.Combine(Game.Data, "prefs.txt"), "Language=FR\nMusicVolume=30\n");
		File.WriteAllText(SavePath, "won=first_puzzle\n");
		World.ShowMode = true;
		Game.Start(null);
		Game.Press("leftShift+equals");
		Assert.True(SaveFile.Current.UnlockPuzzles);
		Game.Frames((int)(World.ShowModeIdleCutoff * 60));
		Assert.False(SaveFile.Current.UnlockPuzzles || SaveFile.IsLevelWon("first_puzzle"));
		Assert.Equal(("FR", 100), (Prefs.Language, Prefs.MusicVolume));
		Assert.Contains(UnityEngine.Graphics.calls, c => c.text == "Un jeu de Jordan Vale"); // the title, in French
	}

	// the hub's end: once the last puzzle is won, its finish starts the end zoom, then the credits, neither skipped the first time
	[Fact]
	public void WinningTheLastPuzzleAndStandingOnTheFinishEndsTheGameWithTheCreditsThenBackInTheHub()
	{
		if (Fresh.Outside()) return;
		Start("RecentArea=Area_Empty\n" + AllButLast);
		Assert.DoesNotContain(World.fastTravelFloors, f => f.OuterLevel.hubAreaName == "Area_Reception");
		Keys("D D D R"); // onto the finish, with the last puzzle not won
		Assert.False(World.EndZoom || World.ButtonsSatisfied);
		Keys("L L L U U");
		Assert.Equal("iii", World.currentLevelName);
		Keys(Last);
		Until(() => World.InHub() && !World.celebration); // the area is won
		Assert.Equal(("Area_Empty", (1, 3)), (Area, Pos));
		Keys("D R R R");
		Assert.True(World.EndZoom && World.FirstEndZoom);
		Game.Press("escape"); // no pause in the first end zoom
		Until(() => World.State == World.WS.Credits, 1200);
		Assert.True(SaveFile.Current.NexusUnlocked && Achieved("ACH_GAME_CLEAR"));
		Assert.Contains("NexusUnlocked=1", File.ReadAllLines(SavePath));
		Game.Press("escape"); // nor a skip of the credits
		Assert.Equal(World.WS.Credits, World.State);
		for (int i = 0; i < 3000 && World.State == World.WS.Credits; i++)
			Player.Frame("y"); // held, redo scrolls them faster
		Assert.Equal(World.WS.Playing, World.State);
		Assert.Equal(("Area_Empty", (4, 1)), (Area, Pos)); // below the finish
		Assert.Contains(World.fastTravelFloors, f => f.OuterLevel.hubAreaName == "Area_Reception");
	}

	[Fact]
	public void WalkingTheLevelsScreenshotsEachPuzzleAndTheDevKeyTakesAScreenshot()
	{
		if (Fresh.Outside()) return;
		Start("", false);
		World.DebugKeysEnabled = true; // a developer build's switch: nothing in the game sets it
		Game.Press("digit2");
		Assert.Single(Directory.GetFiles(Game.Data, "*.png"));
		// nothing in the game calls it either: the developer's entry point, run here as a developer would
		World.Screenshotting = true;
		World.StartWalkingLevels();
		Until(() => !World.WalkingLevels, 300);
		Assert.True(World.InHub());
		Assert.Equal(1 + Hub.puzzleNamesForWalking.Length, Directory.GetFiles(Game.Data, "screenshot_*.png").Length);
	}

	// the hub's unlock rules, from the save at start: portals open (+) or locked (-) in puzzle_data order (the first
	// areas', then those below Reception's wall), the wall before Area_Empty, the fast travel floors kept, the show floor.
	// Each case is a start of the game on that save.
	[Fact]
	public void HubUnlockRules()
	{
		if (Fresh.Outside()) return;
		foreach ((string save, string expected) in new[] {
			("won=carry", "+-++----++ ------------------- wall ft3"), // enter waits for first_puzzle, the wall for its area's core puzzles, Area_Empty and the side puzzle for the wall
			("won=first_puzzle", "++++----++ ------------------- wall ft3"),
			("won=exit\nwon=carry", "+-++++++++ ------------------- ft4"), // the wall open with the side puzzle not won
			("NexusUnlocked=1", "+-++----++ +++++++++++++++++++ wall ft23"), // the game finished opens Reception's wall, and its fast travel, and the challenge puzzle with its area
			("UnlockPuzzles=1", "++++++++++ +++++++++++++++++++ ft24") }) // the bonus setting opens all, and keeps Reception's fast travel
		{
			Directory.CreateDirectory(Game.Data);
			File.WriteAllText(SavePath, save + "\n");
			Fresh.Restart(GetType(), nameof(HubState));
			Assert.Equal(save + ": " + expected, save + ": " + File.ReadAllText(Path.Combine(Game.Data, "hub_state")));
		}
	}

	void HubState()
	{
		Game.Start();
		File.WriteAllText(Path.Combine(Game.Data, "hub_state"), new string(Hub.puzzleNamesSorted.Select(n => Portal(n).Unlocked ? '+' : '-').ToArray()).Insert(10, " ")
			+ (AreaLevel("Area_Enter").blocks[3, 2] != null ? " wall" : "") + " ft" + World.fastTravelFloors.Count
			+ (World.floors.Any(f => f.Type == Floor.FloorType.Show) ? " show" : ""));
	}
}
