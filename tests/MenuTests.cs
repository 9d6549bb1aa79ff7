using System.Globalization;
using System.IO;
using FMODUnity;
using UnityEngine;
using Xunit;

// The pause menu, driven by keys.
public class MenuTests
{
	// a 5x5 room: the player at (0,1), a box at (2,1)
	public const string Room = "Block -1 -1 0 5 5 0.6 0.8 1 1 0 0 0 0 0 0 0\n\tBlock 2 1 1 1 1 0.1 0.8 1 1 1 0 0 0 0 0 0\n\tBlock 0 1 2 1 1 0.9 1 0.7 1 1 1 1 0 0 0 0";
	const string UpBindingId = "c39b1e8e-5ec4-557b-b344-35fba53e3aa8"; // Rebindable/Up, keyboard, in Controls.inputactions

	static string Data(string file) => Path.Combine(Game.Data, file);

	static void Menu(params string[] options)
	{
		Game.Press("escape");
		foreach (string o in options)
			Game.Choose(o);
	}

	static void Rebind(string action, string key)
	{
		Menu("Menu_Settings", "Menu_Controls", "Menu_KeyboardControls", "Control_" + action);
		Assert.NotNull(Controls.rebindOp);
		Game.Press(key);
		Assert.Null(Controls.rebindOp);
		Game.Press("escape", "escape", "escape", "escape");
		Assert.Equal(World.WS.Playing, World.State);
	}

	static void AssertPlayerAt(int x, int y) => Assert.Equal((x, y), (Game.PlayerBlock.xpos, Game.PlayerBlock.ypos));

	[Fact]
	public void ASettingChangedIsStillThereAfterARestart()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Menu("Menu_Settings");
		Game.Press("leftArrow"); // music volume, the first option
		Game.Choose("Menu_Display");
		Game.Choose("Menu_Grid");
		Assert.Equal(90, Prefs.MusicVolume);
		Assert.True(Prefs.Grid);
		Fresh.Restart(GetType(), nameof(SettingsAfterRestart));
	}

	void SettingsAfterRestart()
	{
		Game.Start(null);
		Assert.Equal(90, Prefs.MusicVolume);
		Assert.True(Prefs.Grid);
		Assert.Equal(0.81f, RuntimeManager.GetBus("bus:/MusicSettingsMenu").volume, 4);
	}

	[Fact]
	public void SettingsStopAtTheirBounds()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Menu("Menu_Settings");
		void Slide(string option, string key, int times)
		{
			while (PauseMenu.OptionNames[PauseMenu.Select] != option)
				Game.Press("downArrow");
			for (int i = 0; i < times; i++)
				Game.Press(key);
		}
		Slide("Menu_MusicVolume", "rightArrow", 1);
		Assert.Equal(100, Prefs.MusicVolume);
		Slide("Menu_SoundVolume", "leftArrow", 11);
		Assert.Equal(0, Prefs.SoundVolume);
		Game.Choose("Menu_Movement");
		Slide("Menu_RepeatInputDelay", "rightArrow", 9);
		Assert.Equal(550, Prefs.MoveDelay); // above 500: shown as Off
		Slide("Menu_RepeatInputDelay", "leftArrow", 11);
		Assert.Equal(50, Prefs.MoveDelay);
	}

	[Fact]
	public void APrefsFileWithMissingOrCutLinesGivesTheirDefaults()
	{
		if (Fresh.Outside()) return;
		Directory.CreateDirectory(Game.Data);
		File.WriteAllText(Data("prefs.txt"), "Language=FR\nMusicVolume=30\nMoveDelay=\nSoundVol");
		Game.Start(null);
		Assert.Equal(("FR", 30, 100, 150), (Prefs.Language, Prefs.MusicVolume, Prefs.SoundVolume, Prefs.MoveDelay));
	}

	[Fact]
	public void TheLanguageIsChangedInSettings()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Menu("Menu_Settings", "Menu_Language");
		Assert.Equal("EN", PauseMenu.OptionNames[PauseMenu.Select]);
		Game.Choose("FR");
		Assert.Equal(PauseMenu.M.Settings, PauseMenu.Menu);
		Assert.Equal("FR", Prefs.Language);
		Assert.Contains("Language=FR", File.ReadAllLines(Data("prefs.txt")));
		Assert.Contains(Graphics.calls, c => c.text == "Options"); // the menu's title, in French
	}

	[Fact]
	public void ASaveSlotIsSwitchedAndSlotsAreErased()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		File.WriteAllText(Data("save1.txt"), "won=first_puzzle\n");
		Menu("Menu_SaveSlot");
		Assert.Equal(0, PauseMenu.Select);
		Game.Press("downArrow", "enter");
		Assert.Equal(("1", World.WS.Playing), (File.ReadAllText(Data("slot.txt")), World.State));
		Assert.True(SaveFile.IsLevelWon("first_puzzle"));
		Assert.True(File.Exists(Data("save0.txt")));

		// slot 0, not in use: erased, back to the slot list
		Menu("Menu_SaveSlot", "Menu_EraseChoose");
		Game.Press("enter");
		Game.Choose("Menu_Yes");
		Game.Choose("Menu_Yes");
		Assert.False(File.Exists(Data("save0.txt")));
		Assert.Equal(PauseMenu.M.SaveSlot, PauseMenu.Menu);

		// slot 1, in use: erased, and the game starts again on it
		Game.Choose("Menu_EraseChoose");
		Game.Press("downArrow", "enter");
		Game.Choose("Menu_Yes");
		Game.Choose("Menu_Yes");
		Assert.False(SaveFile.IsLevelWon("first_puzzle"));
		Assert.DoesNotContain("won=", File.ReadAllText(Data("save1.txt")));
		Assert.Equal(World.WS.Playing, World.State);
		Assert.True(World.InHub());
	}

	[Fact]
	public void ACustomLevelLoadsAndABrokenOneFallsBackToTheHub()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Game.Play("room.txt", Room);
		Assert.Equal(("custom_level", World.WS.Playing), (World.currentLevelName, World.State));
		AssertPlayerAt(0, 1);

		Game.Play("broken.txt", Room.Substring(0, Room.Length - 20)); // cut short, as a half-written file
		Assert.True(World.InHub());
		Assert.Equal((World.WS.Paused, PauseMenu.M.CustomLevels), (World.State, PauseMenu.Menu));
		Assert.Contains(Graphics.calls, c => c.text == "This level could not be loaded.");
		Game.Frames(30); // the error shows for 2 s
		Assert.DoesNotContain(Graphics.calls, c => c.text == "This level could not be loaded.");
	}

	[Fact]
	public void AKeyReboundMovesThePlayerAndIsKeptAfterARestart()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Game.Play("room.txt", Room);
		Rebind("Up", "k");
		Assert.Contains(UpBindingId + " <Keyboard>/k", File.ReadAllLines(Data("prefs.txt")));
		Game.Press("k");
		AssertPlayerAt(0, 2);
		Game.Press("w"); // no longer Up
		AssertPlayerAt(0, 2);
		Fresh.Restart(GetType(), nameof(ReboundKeyAfterRestart));
	}

	void ReboundKeyAfterRestart()
	{
		Game.Start(null);
		Game.Play("room.txt", Room);
		Game.Press("k");
		AssertPlayerAt(0, 2);
	}

	[Fact]
	public void RebindingToAKeyInUseSwapsTheTwoActions()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Game.Play("room.txt", Room);
		Rebind("Up", "s"); // Down's key
		Game.Press("s");
		AssertPlayerAt(0, 2);
		Game.Press("w"); // Down now
		AssertPlayerAt(0, 1);
	}

	[Fact]
	public void QuitFadesOutThenQuitsAndTheSaveIsWritten()
	{
		if (Fresh.Outside()) return;
		Game.Start();
		Menu("Menu_Quit");
		Assert.False(Application.quitRequested);
		for (int i = 0; i < 60 && !Application.quitRequested; i++)
			Player.Frame();
		Assert.True(Application.quitRequested);
		Assert.Equal(0f, RuntimeManager.GetBus("bus:/MusicSettingsMenu").volume);
		Player.Scene.SendMessage("OnApplicationQuit"); // the host's last message
		Assert.Contains("Playtime=" + SaveFile.Current.Playtime.ToString("R", CultureInfo.InvariantCulture), File.ReadAllLines(Data("save0.txt")));
	}
}
