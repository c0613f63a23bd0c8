/*
 * Starts the game fresh and checks its start menu: the default English screen, the starting coins
 * and a generated friend id, and that switching to French changes each visible label.
 */
using System;
using System.Text.RegularExpressions;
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

	[Fact]
	public void InFrenchTheStartMenuShowsItsVersionTipAndMissionsInFrench()
	{
		string english = new Game().Run("wait 5", "screen"), french;
		// The language is read from this variable when a Game starts. The finally block clears it
		// so the tests after this one start in English.
		Environment.SetEnvironmentVariable("GAME_LANGUAGE", "French");
		try
		{
			french = new Game().Run("wait 5", "screen");
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_LANGUAGE", null);
		}
		foreach (string label in new[] { "text", "tipsText", "mission0", "mission1", "mission2" })
		{
			// A blank translation leaves no line, or only the tip's ": ".
			string row = "(?m)^text " + label + ": (.*\\w.*)$", text = Regex.Match(french, row).Groups[1].Value;
			Assert.NotEmpty(text);
			Assert.NotEqual(Regex.Match(english, row).Groups[1].Value, text);
		}
	}
}
