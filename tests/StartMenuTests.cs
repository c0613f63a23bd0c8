using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

/// <summary>
/// The launch to the start menu: the served settings and social files, the windows they open, the
/// back key and the friend-invite deep link.
/// </summary>
public class StartMenuTests
{
	// A fresh run with the served folder (null: the default, stubs/server) and the launch link set
	// while the title plays out (the files are fetched at Start, the link read at its end); a given
	// folder is removed afterwards.
	static Game Launch(string servedDir, string deepLink = null)
	{
		string oldDir = Environment.GetEnvironmentVariable("GAME_SERVER_DIR"), oldLink = Environment.GetEnvironmentVariable("GAME_DEEP_LINK");
		Environment.SetEnvironmentVariable("GAME_SERVER_DIR", servedDir);
		Environment.SetEnvironmentVariable("GAME_DEEP_LINK", deepLink);
		try
		{
			Game game = new Game();
			game.Run("wait 4");
			return game;
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_DIR", oldDir);
			Environment.SetEnvironmentVariable("GAME_DEEP_LINK", oldLink);
			if (servedDir != null)
			{
				Directory.Delete(servedDir, true);
			}
		}
	}

	// The file the game fetches for one of ServerSideSettings' URLs, under the default served folder
	// or the given one.
	static string ServedFile(string urlField, string dir = null)
	{
		string url = (string)typeof(ServerSideSettings).GetField(urlField, BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
		string file = LocalWebServer.FileFor(url);
		return dir == null ? file : Path.Combine(dir, Path.GetRelativePath(LocalWebServer.Folder, file));
	}

	// A served folder holding the default files with one text replaced in the named one.
	static string Serve(string urlField, string text, string replacement)
	{
		string dir = Path.Combine(Path.GetTempPath(), "served-" + Guid.NewGuid().ToString("N"));
		foreach (string field in new[] { "settingsUrl", "socialUrl" })
		{
			string json = File.ReadAllText(ServedFile(field));
			Assert.True(field != urlField || json.Contains(text), text);
			Directory.CreateDirectory(Path.GetDirectoryName(ServedFile(field, dir)));
			File.WriteAllText(ServedFile(field, dir), field == urlField ? json.Replace(text, replacement) : json);
		}
		return dir;
	}

	[Fact]
	public void StartMenuShowsServedNewsUpdateThenAlertAndTheBackKeyClosesTheTopWindow()
	{
		Game game = Launch(null);
		string screen = game.Run("screen");
		Assert.Contains("menu: START", screen);
		Assert.Contains("panel: MenuStart", screen);
		Assert.Contains("text updateTitle: Update available", screen);
		Assert.Contains("text notificationCount: 2", screen);
		Assert.DoesNotContain("panel: alertWindow", screen);

		screen = game.Run("ServerSideSettings.DismissUpdatePrompt false", "wait 1", "screen");
		Assert.DoesNotContain("panel: updateWindow", screen);
		Assert.Contains("text alertTitle: Server maintenance", screen);

		// The alert's dismiss button outranks the rate-us prompt's.
		screen = game.Run("key Escape", "screen");
		Assert.DoesNotContain("panel: alertWindow", screen);
		Assert.Contains("panel: ratePrompt", screen);
		Assert.Equal(1, PlayerPrefs.GetInt("dismissedAlertId"));

		screen = game.Run("ServerSideSettings.MarkNewsRead", "screen");
		Assert.DoesNotContain("notificationCount", screen);
		Assert.Equal(2, PlayerPrefs.GetInt("highestNewsId"));
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void AnOlderOrUnparseableServedVersionShowsTheAlertInsteadOfTheUpdate()
	{
		foreach (string version in new[] { "gr0.9", "grX" })
		{
			string screen = Launch(Serve("socialUrl", "\"gr1.1\"", "\"" + version + "\"")).Run("screen");
			Assert.DoesNotContain("panel: updateWindow", screen);
			Assert.Contains("text alertTitle: Server maintenance", screen);
		}
	}

	[Fact]
	public void AnAlertForOtherGameVersionsIsNotShown()
	{
		string screen = Launch(Serve("socialUrl", "\"gr1.0\"", "\"gr0.9\"")).Run("ServerSideSettings.DismissUpdatePrompt false", "wait 1", "screen");
		Assert.DoesNotContain("panel: updateWindow", screen);
		Assert.DoesNotContain("panel: alertWindow", screen);
	}

	[Fact]
	public void ServedSettingsReplaceTheDefaultsAndAnEmptyFolderKeepsThem()
	{
		Launch(Serve("settingsUrl", "\"maxPlayers\": 14", "\"maxPlayers\": 20"));
		Assert.Equal(20, ServerSideSettings.CurrentSettings().maxPlayers);

		string empty = Path.Combine(Path.GetTempPath(), "served-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(empty);
		string screen = Launch(empty).Run("screen");
		Assert.Contains("panel: MenuStart", screen);
		Assert.DoesNotContain("Window", screen);
		Assert.Equal(14, ServerSideSettings.CurrentSettings().maxPlayers);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void AFriendInviteAddsTheFriendAndOpensMatchmakingUnlessItsIdIsNullOrNameMissing()
	{
		string screen = Launch(null, "https://invite.test/friend?friendId=f1&displayName=Ann").Run("screen");
		Assert.True(NetworkManagerWiz.Instance().IsFriend("f1"));
		Assert.Contains("panel: MatchmakingPanel", screen);
		Assert.Contains("text nameText: Ann", screen);

		foreach (string link in new[] { "https://invite.test/friend?friendId=null&displayName=Bob", "https://invite.test/friend?friendId=f3&displayName=" })
		{
			screen = Launch(null, link).Run("screen");
			Assert.False(NetworkManagerWiz.Instance().IsFriend("null") || NetworkManagerWiz.Instance().IsFriend("f3"));
			Assert.DoesNotContain("panel: MatchmakingPanel", screen);
		}
	}
}
