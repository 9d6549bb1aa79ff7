using System.IO;
using UnityEngine;
using Xunit;

// Drives the game as a player does, through the same host as examples/Player.
public static class Game
{
	public static string Data => Application.persistentDataPath;

	// Starts the game, with the Player's arguments; with a language, as a later start that already has it saved in the prefs.
	public static void Start(string language = "EN", params string[] args)
	{
		Directory.CreateDirectory(Data);
		// Passing a null language leaves prefs unwritten, as on a first start.
		if (language != null)
			File.WriteAllText(Path.Combine(Data, "prefs.txt"), "Language=" + language + "\n");
		Player.Start(args);
		Frames(90);
	}

	public static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
			Player.Frame();
	}

	public static void Press(params string[] keys)
	{
		foreach (string key in keys)
			Player.Press(key);
	}

	// In the open menu: down to the option with this id, then confirm.
	public static void Choose(string option)
	{
		// The check fails here first, because the loop below would never end on a missing option.
		Assert.Contains(option, PauseMenu.OptionNames);
		while (PauseMenu.OptionNames[PauseMenu.Select] != option)
			Player.Press("downArrow");
		Player.Press("enter");
	}

	// Writes a level into the custom levels folder and loads it through the pause menu.
	public static void Play(string name, string level, string header = "version 4\n#\n")
	{
		// Level text is trimmed, placed after the header and ended with one newline.
		File.WriteAllText(Path.Combine(PauseMenu.RootCustomLevelsDir(), name), header + level.Trim() + "\n");
		Press("escape");
		Choose("Menu_Extras");
		Choose("Menu_CustomLevels");
		Choose(name);
		Frames(60);
	}

	public static Block PlayerBlock => World.FindPlayerBlock();
}
