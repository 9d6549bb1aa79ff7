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
}
