/*
 * Checks that settings and cloud backups persist. With points an environment variable at a fresh
 * temporary path, runs the body, then clears the variable, sets volume back to full and deletes
 * whatever file or directory was left there. A second new Game inside the same body plays the part
 * of a restart that reads what the first one saved.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class SettingsTests
{
	// Runs the body with a setting of the stand-ins pointed at a fresh temporary path.
	static void With(string variable, Action<string> body)
	{
		// The GUID makes the path unique per call, so tests never share a prefs file or server
		// directory.
		string path = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable(variable, path);
		try
		{
			body(path);
		}
		finally
		{
			// Cleanup sits in finally so it runs even when an assertion in the body throws.
			Environment.SetEnvironmentVariable(variable, null);
			// AudioListener.volume is static and survives between tests, so it is set back to full
			// here.
			AudioListener.volume = 1f;
			// The path may hold a file or a directory depending on which variable was set, so both
			// are checked.
			if (File.Exists(path)) File.Delete(path);
			if (Directory.Exists(path)) Directory.Delete(path, true);
		}
	}

	static Animation Toggle(string name)
	{
		// The field name is built from the toggle name, e.g. "invite" reads inviteToggleAnim.
		return Wiring.Get<Animation>(UnityEngine.Object.FindObjectOfType<SettingsMenu>(), name + "ToggleAnim");
	}

	[Fact]
	public void SwitchesFlipSaveAndComeBackAfterARestart()
	{
		With("GAME_PREFS_FILE", prefs =>
		{
			Game game = new Game();
			game.Run("wait 5", "SettingsMenu.Toggle", "SettingsMenu.ToggleSound", "SettingsMenu.ToggleAimAssist", "SettingsMenu.ToggleInvites");
			Assert.Equal(0f, AudioListener.volume);
			Assert.False(GameController.aimAssist);
			// An off switch plays the slide-off animation.
			Assert.Equal("toggleSlideOff", Toggle("invite").playing);

			// A restart reads the saved file: a new process starts at full volume.
			AudioListener.volume = 1f;
			game = new Game();
			game.Run("wait 5");
			Assert.Equal(0f, AudioListener.volume);
			Assert.False(GameController.aimAssist);
			Assert.False(GameController.gameInvites);
			// After the restart, the switches show the saved off state as well as applying it.
			Assert.Equal("toggleSlideOff", Toggle("sound").playing);
			Assert.Equal("toggleSlideOff", Toggle("aimAssist").playing);

			// Flipping again turns them back on, restoring full volume and aim assist.
			game.Run("SettingsMenu.Toggle", "SettingsMenu.ToggleSound", "SettingsMenu.ToggleAimAssist");
			Assert.Equal(1f, AudioListener.volume);
			Assert.True(GameController.aimAssist);
			Assert.Equal("toggleSlideOn", Toggle("sound").playing);
			Assert.Equal("toggleSlideOn", Toggle("aimAssist").playing);
			Assert.Equal(0, Engine.ExceptionCount);
		});
	}

	[Fact]
	public void BackupThenRestoreBringsTheSaveBack()
	{
		With("GAME_SERVER_DIR", server =>
		{
			Game game = new Game();
			game.Run("wait 5");
			NetworkManagerWiz.Instance().AddFriend("friend-a", "A");
			GameController.GetCoins(60);
			GameController.GetGems(7);
			// Pressing backup first shows a confirmation prompt; the backup happens only on
			// accept.
			Assert.Contains("text cloudPromptText: This will replace", game.Run("GameController.OnBackupUnlockablesPressed", "screen"));
			Assert.Contains("text cloudMessageText: Your progress was backed up.", game.Run("GameController.OnCloudPromptAccept", "screen"));
			// The record is written to a file named local-player in the server directory.
			Assert.True(File.Exists(Path.Combine(server, "local-player")));

			// Everything changed after the backup should be undone by the restore.
			GameController.GetCoins(-80);
			GameController.GetGems(-7);
			Clothing.UnlockId("clothing_hat_02");
			Clothing.LockId("clothing_shirt_01");
			NetworkManagerWiz.Instance().RemoveFriend("friend-a");
			string screen = game.Run("GameController.OnRestoreUnlockablesPressed", "GameController.OnCloudPromptAccept", "screen");
			Assert.Contains("text cloudMessageText: Your progress was restored.", screen);
			// The backup held 100 coins, so after spending 80 the restore brings the count back to
			// 100.
			Assert.Contains("text coinsText: 100", screen);
			Assert.Equal(7, GameController.numGems);
			Assert.False(Clothing.IsIdUnlocked("clothing_hat_02"));
			Assert.True(Clothing.IsIdUnlocked("clothing_shirt_01"));
			Assert.True(NetworkManagerWiz.Instance().IsFriend("friend-a"));
			Assert.Equal(0, Engine.ExceptionCount);
		});
	}

	[Fact]
	public void RestoreWithoutAUsableRecordChangesNothing()
	{
		With("GAME_SERVER_DIR", server =>
		{
			Game game = new Game();
			game.Run("wait 5");
			string restore = "GameController.OnRestoreUnlockablesPressed";
			// The server directory does not exist yet, so the restore fails.
			Assert.Contains("text cloudMessageText: Restore failed.", game.Run(restore, "GameController.OnCloudPromptAccept", "screen"));

			Directory.CreateDirectory(server);
			// A record with coins but an empty clothing list counts as no backup.
			File.WriteAllText(Path.Combine(server, "local-player"), "{\"Item\":{\"coins\":{\"N\":\"999\"},\"clothingList\":{\"SS\":[]}}}");
			Assert.Contains("text cloudMessageText: No backup was found.", game.Run(restore, "GameController.OnCloudPromptAccept", "screen"));
			// The 999 coins in that record are not applied, and the shirt stays unlocked.
			Assert.Equal(40, GameController.numCoins);
			Assert.True(Clothing.IsIdUnlocked("clothing_shirt_01"));
		});
	}
}
