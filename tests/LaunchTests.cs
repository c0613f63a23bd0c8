using UnityEngine;
using Xunit;

public class LaunchTests
{
	[Fact]
	public void GameStartsToItsStartMenu()
	{
		Game game = new Game();
		string screen = game.Run("wait 5", "screen");
		Assert.Contains("menu: START", screen);
		Assert.Contains("panel: MenuStart", screen);
		Assert.Contains("text coinsText: 40", screen);
		Assert.Matches("^[0-9a-f]{32}$", PlayerPrefs.GetString("friendId"));
		Assert.Equal(0, Engine.ExceptionCount);
	}
}
