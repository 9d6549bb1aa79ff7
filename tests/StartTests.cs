using System;
using System.IO;
using System.Linq;
using Xunit;

public class StartTests
{
	[Fact]
	public void FirstStartAsksTheLanguageThenALaterStartOpensTheHubInIt()
	{
		if (Fresh.Outside()) return;
		Game.Start(null);
		Assert.Equal(World.WS.Paused, World.State);
		Assert.Equal(PauseMenu.M.LanguageStartup, PauseMenu.Menu);
		Game.Choose("FR");
		Game.Frames(120);
		Assert.Equal(World.WS.Playing, World.State);
		Assert.Equal("FR", Prefs.Language);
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
		Console.SetIn(new StringReader("\n\nenter\n\n"));
		Console.SetOut(printed);
		try { Player.Main(); }
		finally { Console.SetIn(input); Console.SetOut(output); }
		string[] screens = printed.ToString().Split('\n').Where(l => l.Contains(" | ")).ToArray();
		Assert.Equal("Language [言語] | English | Français | 日本語", screens[0]);
		Assert.Single(screens, screens[0]); // the second empty line changes nothing
		Assert.Contains("A game by Jordan Vale | Music and sound by Morgan Reed | Start game", screens[1]); // the title, in English
		Assert.Equal("EN", Prefs.Language);
	}
}
