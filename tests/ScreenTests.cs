using System;
using System.Linq;
using FMODUnity;
using UnityEngine;
using Xunit;

// Credits, inspect, the draw-style/palette/slow-motion keys, the localization test mode,
// music and sounds, touch buttons, drawing.
public class ScreenTests
{
	// the room of MenuTests, with a 3x3 block at (3,3) to inspect
	const string Room = MenuTests.Room + "\n\tBlock 3 3 3 3 3 0.3 0.8 1 1 0 0 0 0 0 0 0";

	static void Tap(string key)
	{
		Player.Frame(key);
		Player.Frame();
	}

	// the mouse to a screen point; y from the top, as Draw's rects are
	static void MouseAt(double x, double y) => Game.Press(FormattableString.Invariant($"mouse {x} {Screen.height - y}"));

	static string[] Labels() => Graphics.calls.Where(c => c.text != null).Select(c => c.text).ToArray();

	[Fact]
	public void CreditsRollFromExtrasAndEndBackInTheMenu()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Game.Press("escape");
		Game.Choose("Menu_Extras");
		Game.Choose("Menu_Credits");
		Assert.Equal(World.WS.Credits, World.State);
		for (int i = 0; i < 1500 && World.State == World.WS.Credits; i++)
			Player.Frame("y"); // redo scrolls them 7 times faster
		Assert.Equal((World.WS.Paused, PauseMenu.M.Extras), (World.State, PauseMenu.Menu));
		Game.Choose("Menu_Credits");
		Game.Press("escape"); // skips them
		Assert.Equal((World.WS.Paused, PauseMenu.M.Extras), (World.State, PauseMenu.Menu));
		Game.Press("escape", "escape");
		Assert.Equal(World.WS.Playing, World.State);
	}

	[Fact]
	public void TheMouseInspectsABlockAndBacksOut()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Game.Play("inspect.txt", Room);
		Level room = Game.PlayerBlock.OuterLevel;
		double w = Draw.blockWLast, h = Draw.blockHLast;
		MouseAt(Draw.blockXLast - w / 2 + 3.5 * w / 5, Draw.blockYLast + h / 2 - 3.5 * h / 5); // over cell (3,3)
		Assert.True(room.blocks[3, 3].InspectHover);
		Game.Press("leftButton");
		Assert.Same(room.blocks[3, 3], World.InspectBlock);
		Game.Press("scroll -1"); // the wheel backs out
		Assert.Same(room.GetExitBlock(), World.InspectBlock);
	}

	[Fact]
	public void TheDrawStylePaletteAndSlowMotionKeys()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		int hubPalette = Draw.Palette;
		Tap("digit8");
		Assert.Equal(hubPalette, Draw.Palette); // not in the hub
		Game.Play("room.txt", Room);
		var styles = new[] { "digit7", "digit7", "digit7" }.Select(k => { Tap(k); return Draw.DrawStyle; });
		Assert.Equal(new[] { Draw.DS.GRID, Draw.DS.TUI_COLOR, Draw.DS.NORMAL }, styles.ToArray());
		var palettes = Enumerable.Range(0, 9).Select(_ => { Tap("digit8"); return Draw.Palette; });
		Assert.Equal(new[] { 1, 2, 3, 4, 6, 7, 8, 9, 0 }, palettes.ToArray());
		Player.Frame("digit9");
		Assert.Equal(0.1f, Time.timeScale);
		Player.Frame();
		Assert.Equal(1f, Time.timeScale);
		World.Demo = true;
		Tap("digit7");
		Assert.Equal(Draw.DS.NORMAL, Draw.DrawStyle);
	}

	[Fact]
	public void TheLocalizationTestModeWalksThroughEveryScreen()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Game.Press("l+c");
		Assert.False(TestLocalization.active); // only with the debug keys on
		World.DebugKeysEnabled = true;
		Game.Play("room.txt", Room); // started outside the hub, its first screen loads the hub with the bonus "unlock puzzles" it sets
		Game.Press("l+c");
		Assert.True(TestLocalization.active);
		for (int i = 0; i < TestLocalization.maxIndex; i++)
			Tap("n");
		Assert.Equal((TestLocalization.maxIndex, PauseMenu.M.BreakMusic), (TestLocalization.index, PauseMenu.Menu));
		// texts that only its screens show: the slot kinds, a menu tip, a rebind waiting for its key, the tips area, the demo's end
		Assert.All(new[] { "SaveFile_FileAllClear", "Tip_4", "Menu_PressKey", "Menu_BreakMusic", "Sign_Tips", "DemoEnd_ThankYou" }, id => Assert.True(Localization.TestUsed.ContainsKey(id), id));
		Tap("c");
		Assert.Equal("FR", Prefs.Language);
		Game.Press("l+c");
		Assert.False(TestLocalization.active);
		Assert.Equal(("EN", 100, World.WS.Playing), (Prefs.Language, Prefs.MusicVolume, World.State));
		Assert.True(World.InHub());
	}

	[Fact]
	public void TheAreaMusicPlaysAndAMoveMakesItsSound()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		var music = RuntimeManager.instances.Single(i => i.path.StartsWith("event:/Music/Area"));
		Assert.Equal(FMODSquare.AreaRefs[FMODSquare.AreaNameToFMODIndex[SaveFile.Current.RecentArea]], music.path);
		Assert.True(music.started && !music.stopped);
		Game.Play("room.txt", Room);
		Assert.True(music.stopped); // a custom level has no music unless it names one
		Game.Press("escape");
		var pause = RuntimeManager.instances.Last(i => i.path == "event:/Music/Pause");
		Assert.True(pause.started && !pause.stopped);
		Game.Press("escape");
		Assert.True(pause.stopped);
		Game.Press("rightArrow");
		Game.Press("rightArrow"); // pushes the box
		var moves = RuntimeManager.instances.Where(i => i.path == "event:/SFX/Move").ToArray();
		Assert.Equal(2, moves.Length);
		Assert.True(moves.All(m => m.started));
		Assert.Equal(new[] { 0f, 1f }, moves.Select(m => m.GetParameter("Push")));
	}

	// the Player as a phone held upright: a swipe moves, a drag too short to count doesn't, a touch button undoes
	[Fact]
	public void OnAPhoneASwipeMovesAndATouchButtonUndoes()
	{
		if (Fresh.Outside()) return;
		Game.Start("EN", "android");
		Assert.Equal((1080, 1920), (Draw.screenWidth, Draw.screenHeight));
		Game.Play("room.txt", Room);
		Game.Press("mouse 400 960", "drag 700 960");
		Assert.Equal(1, Game.PlayerBlock.xpos);
		Game.Press("drag 750 960");
		Assert.Equal(1, Game.PlayerBlock.xpos);
		Assert.Contains(TouchControls.buttons, b => b.type == TouchControls.ButtonType.Undo);
		var undo = TouchControls.buttons.First(b => b.type == TouchControls.ButtonType.Undo);
		TouchControls.GetButtonBounds(undo, out float x, out float y, out float w, out float h);
		MouseAt(x + w / 2, y + h / 2);
		Game.Press("leftButton");
		Assert.Equal(0, Game.PlayerBlock.xpos);
	}

	[Fact]
	public void AFrameDrawsTheLevelTheHubsAreaNamesAndTheTextStyle()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Game.Frames(10);
		Game.Press("enter"); // past the title
		for (int i = 0; i < 600 && Draw.CameraMode == Draw.CM.Title; i++)
			Player.Frame();
		Game.Press("downArrow", "downArrow", "downArrow", "downArrow", "rightArrow", "rightArrow", "rightArrow", "rightArrow");
		Assert.Equal("Area_Enter", Game.PlayerBlock.OuterLevel.hubAreaName);
		Assert.Contains("Enter", Labels()); // its name, as the player walks in

		Game.Play("room.txt", Room);
		Block box = Game.PlayerBlock.OuterLevel.blocks[2, 1];
		Game.Press("rightArrow");
		Player.Frame("rightArrow"); // pushes the box
		Player.Frame();
		Assert.True(Game.PlayerBlock.Moving && box.Moving);
		Assert.NotEmpty(Graphics.calls);
		Game.Frames(40);
		Tap("digit7");
		Tap("digit7");
		Assert.Equal(Draw.DS.TUI_COLOR, Draw.DrawStyle);
		string[] text = Labels();
		Assert.Single(text, "p"); // the player
		Assert.Single(text, "b"); // the box
		Assert.Equal(5 * 5 - 3 + 3 * 3, text.Count(t => t == ".")); // the room's and the 3x3 block's empty cells
	}
}
