using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void FirstStartAsksTheLanguageThenALaterStartOpensTheHubInIt()
	{
		if (Fresh.Outside()) return;
		Environment.SetEnvironmentVariable("LANG", "de_DE.UTF-8"); // the system's language is the one first offered
		Game.Start(null);
		Assert.Equal(World.WS.Paused, World.State);
		Assert.Equal(PauseMenu.M.LanguageStartup, PauseMenu.Menu);
		Assert.Equal(("DE", "DE"), (Prefs.Language, PauseMenu.OptionNames[PauseMenu.Select]));
		Assert.Contains(Graphics.calls, c => c.text == "Sprache [Language]");
		// every language World.Awake picks from the system's
		Assert.Equal(new[] { "DE", "EN", "ES", "FR", "IT", "JA", "KO", "PTBR", "RU", "ZHCN" }, PauseMenu.OptionNames.OrderBy(n => n, StringComparer.Ordinal));
		Game.Choose("FR");
		Game.Frames(120);
		Assert.Equal(World.WS.Playing, World.State);
		Assert.Equal("FR", Prefs.Language);
		// LaterStart has no [Fact], so it runs only through this restart, which must keep the FR
		// choice saved above.
		Fresh.Restart(GetType(), nameof(LaterStart));
	}

	void LaterStart()
	{
		Game.Start(null);
		Assert.Equal(World.WS.Playing, World.State);
		Assert.Equal("FR", Prefs.Language);
		Assert.True(World.InHub());
	}

	// the Player as a user runs it: lines in, and the screen's text out each time it changes
	[Fact]
	public void ThePlayerPlaysTheLinesItReadsAndPrintsTheScreensTextWhenItChanges()
	{
		if (Fresh.Outside()) return;
		TextReader input = Console.In;
		TextWriter output = Console.Out;
		var printed = new StringWriter();
		// "enter" accepts the highlighted language; the asserts below expect that to be English.
		Console.SetIn(new StringReader("\n\nenter\n\n"));
		Console.SetOut(printed);
		try { Player.Main(); }
		finally { Console.SetIn(input); Console.SetOut(output); }
		// Only lines holding " | " count as screens; other output is ignored.
		string[] screens = printed.ToString().Split('\n').Where(l => l.Contains(" | ")).ToArray();
		Assert.Equal("Language [言語] | English | Français | 日本語 | Deutsch | Español | Italiano | 한국어 | Português (Brasil) | Русский | 简体中文", screens[0]);
		Assert.Single(screens, screens[0]); // the second empty line changes nothing
		Assert.Contains("A game by Jordan Vale | Music and sound by Morgan Reed | Start game", screens[1]); // the title, in English
		Assert.Equal("EN", Prefs.Language);
	}
}
