/*
 * Plays the tutorial match through host commands. StartTutorial seeds the generator, launches a
 * fresh game and presses the tutorial button. The tests then step the tutorial with
 * TutorialManager.AdvanceTutorial and read the prompts from the "screen" output. The movement
 * stick sits at screen x 200 (finger 0) and the fire stick at x 800 (finger 1), both centred at y
 * 960. Toward turns a world direction into a stick position, and WalkTo, Fight and Stick use it to
 * steer the player.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The tutorial match: from the start menu's tutorial button through its steps to the next screen.
/// </summary>
public class TutorialTests
{
	static Game StartTutorial()
	{
		// Seeds the shared generator before the game is built, so that draws made during the run
		// start from seed 7.
		Random.InitState(7);
		Game game = new Game();
		game.Run("wait 3", "TutBut.OnPressed true", "wait 7");
		return game;
	}

	static Vector3 Me()
	{
		return NetworkedPlayer.myPlayer.transform.position;
	}

	// A stick held from its centre towards a world point: screen up is world +z.
	static string Toward(int x, Vector3 target)
	{
		Vector3 d = target - Me();
		d.y = 0f;
		// The horizontal direction is scaled to a 150-pixel push. For a target 3 units along +x
		// and none along z, d becomes (150, 0, 0), and Toward(200, …) returns "350 960".
		d = d.normalized * 150f;
		return (x + (int)d.x) + " " + (960 + (int)d.z);
	}

	static void WalkTo(Game game, Vector3 target)
	{
		game.Run("touch start 200 960 0", "touch move " + Toward(200, target) + " 0");
		Vector3 start = target - Me();
		// Stops after 100 steps of 0.1 s, once within 0.4 units horizontally, or once the
		// remaining offset no longer points along the starting one (dot ≤ 0), meaning the player
		// has passed the target. The stick is aimed only once, so the walk is straight.
		for (int i = 0; i < 100 && Vector3.Distance(new Vector3(Me().x, target.y, Me().z), target) > 0.4f && Vector3.Dot(target - Me(), start) > 0f; i++)
		{
			game.Run("wait 0.1");
		}
		game.Run("touch up 200 960 0");
	}

	static T Nearest<T>() where T : WorldPickup
	{
		// Skips hidden pickups. First throws if none is visible.
		return Object.FindObjectsOfType<T>().Where(p => !p.IsHidden()).OrderBy(p => Vector3.Distance(p.transform.position, Me())).First();
	}

	// Walks at the nearest bot and fires at it once it is in range, until no bot is left alive.
	static void Fight(Game game)
	{
		bool walking = false, firing = false;
		// Caps the fight at 3000 steps of 0.1 s, 300 seconds of game time. The loop ends earlier
		// once no bot is alive.
		for (int i = 0; i < 3000; i++)
		{
			AIPlayer bot = Object.FindObjectsOfType<AIPlayer>().Where(a => a.IsAlive()).OrderBy(a => Vector3.Distance(a.transform.position, Me())).FirstOrDefault();
			if (bot == null)
			{
				break;
			}
			float distance = Vector3.Distance(bot.transform.position, Me());
			// Between 8 and 14 units both sticks are held, so the player closes in while firing.
			// Beyond 14 it only walks, and under 8 it only fires.
			walking = Stick(game, walking, distance > 8f, 200, 0, bot.transform.position);
			firing = Stick(game, firing, distance < 14f, 800, 1, bot.transform.position);
			game.Run("wait 0.1");
		}
		// Lets both fingers go, because the loop can end while either stick is still held.
		game.Run("touch up 200 960 0", "touch up 800 960 1");
	}

	// Holds a stick towards the target, or lets it go; returns whether it is held.
	static bool Stick(Game game, bool held, bool hold, int x, int finger, Vector3 target)
	{
		// A touch starts only when a hold begins. Later steps only move the finger, so a held
		// stick is not restarted each step.
		if (hold && !held)
		{
			game.Run("touch start " + x + " 960 " + finger);
		}
		if (hold)
		{
			game.Run("touch move " + Toward(x, target) + " " + finger);
		}
		else if (held)
		{
			game.Run("touch up " + x + " 960 " + finger);
		}
		return hold;
	}

	static void Shows(string screen, string prompt, params string[] notShown)
	{
		// The trailing colon makes "prompt5" not match "prompt5_a" or "prompt5_b".
		Assert.Contains("text " + prompt + ": ", screen);
		foreach (string other in notShown)
		{
			Assert.DoesNotContain("text " + other + ": ", screen);
		}
	}

	[Fact]
	public void PlayerMovesShootsPicksUpAndFightsToTheEndThenTheFirstRunGoesOn()
	{
		Game game = StartTutorial();
		Vector3 start = Me();
		Shows(game.Run("screen"), "prompt1", "prompt2");

		// Pushing the stick 340 pixels up from its centre walks along world +z. Eight seconds of
		// it should cover 20 to 30 units.
		game.Run("TutorialManager.AdvanceTutorial 1", "touch start 200 960", "touch move 200 1300", "wait 8", "touch up 200 1300");
		Assert.InRange(Vector3.Distance(start, Me()), 20f, 30f);
		Shows(game.Run("screen"), "prompt2", "prompt1", "prompt3");

		game.Run("TutorialManager.AdvanceTutorial 3", "touch start 800 960", "touch move 800 1100", "wait 2.5", "touch up 800 1100");
		Shows(game.Run("screen"), "prompt3", "prompt2");

		game.Run("TutorialManager.AdvanceTutorial 5", "wait 0.5");
		WalkTo(game, Nearest<GunPickup>().transform.position);
		game.Run("wait 0.5", "WeaponComparisonButton.OnPress", "wait 2.5");
		Assert.Equal(Gun.Type.SMG, NetworkedPlayer.myPlayer.GunDescriptors()[1].type);
		string screen = game.Run("screen");
		Shows(screen, "prompt4", "prompt3");
		// Once the gun is taken, no gun pickup is left visible.
		Assert.DoesNotContain(Object.FindObjectsOfType<GunPickup>(), g => !g.IsHidden());

		game.Run("TutorialManager.AdvanceTutorial 7", "wait 0.5");
		for (int i = 0; i < 2; i++)
		{
			WalkTo(game, Nearest<ClothingPickup>().transform.position);
			game.Run("wait 0.5", "ClothingComparisonButton.OnPress", "wait 1");
		}
		game.Run("wait 2");
		Shows(game.Run("screen"), "prompt5_a", "prompt4");

		game.Run("TutorialManager.AdvanceTutorial 9", "wait 1");
		Shows(game.Run("screen"), "prompt5_b", "prompt5_a");
		game.Run("TutorialManager.AdvanceTutorial 10", "wait 1");
		Assert.Equal(4, Object.FindObjectsOfType<AIPlayer>().Count(a => a.IsAlive()));
		Fight(game);
		ScoreboardEntry mine;
		Assert.True(MatchManager.Instance().MyScore(out mine));
		Assert.Equal(4, mine.kills);
		game.Run("wait 5");
		screen = game.Run("screen");
		Shows(screen, "prompt6", "prompt5", "otherTutObj");
		Shows(screen, "firstTutObj");
		Assert.False(PlayerPrefs.HasKey("didTutorial"));

		// A first run waits for the lobby to join a match; offline there is none, so after its five
		// seconds it goes to the start menu.
		game.Run("TutorialManager.AdvanceTutorial 12", "wait 1");
		Assert.Equal(1, PlayerPrefs.GetInt("didTutorial"));
		MissionsManager.Mission mission = MissionsManager.Instance().GetActiveMission(0);
		Assert.Equal(MissionGoal.PLAY_TUTORIAL, mission.goal);
		Assert.True(mission.IsCompleted());
		Assert.Equal("Tutorial", SceneManager.GetActiveScene().name);
		screen = game.Run("wait 5", "screen");
		Assert.Equal("Empty", SceneManager.GetActiveScene().name);
		Assert.Contains("menu: START", screen);
		Assert.False(PhotonNetwork.inRoom);
		Assert.Empty(Object.FindObjectsOfType<NetworkedPlayer>());
		Assert.Empty(Object.FindObjectsOfType<WorldPickup>());

		// The prompts froze the sticks; the next match gets them back.
		game.Run("TutBut.OnPressed false", "GameModeSelect.SelectGameMode 0", "DifficultySelect.SelectDifficulty 0", "wait 1",
			"touch start 540 960", "touch up 540 960", "wait 9");
		// In the normal match that follows, one second of stick should move the player more than 2
		// units, showing the prompts' freeze is gone.
		start = Me();
		game.Run("touch start 200 960", "touch move 200 1300", "wait 1", "touch up 200 1300");
		Assert.True(Vector3.Distance(start, Me()) > 2f);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void AnIdlePlayerIsGivenTheNextPromptWhenTheMoveStepTimesOut()
	{
		Game game = StartTutorial();
		Vector3 start = Me();
		// After 14.5 seconds with no input, the next prompt has not yet appeared. One more second
		// brings it, so the move step times out between 14.5 and 15.5 seconds.
		string screen = game.Run("TutorialManager.AdvanceTutorial 1", "wait 14.5", "screen");
		Assert.Contains("panel: Gameplay", screen);
		Assert.DoesNotContain("text prompt2: ", screen);

		screen = game.Run("wait 1", "screen");
		Shows(screen, "prompt2", "prompt1");
		Assert.DoesNotContain("panel: Gameplay", screen);
		// The prompt freezes the sticks until it is closed.
		game.Run("touch start 200 960", "touch move 200 1300", "wait 1", "touch up 200 1300");
		// Exact equality: with the sticks frozen, the player has not moved at all.
		Assert.Equal(start, Me());
		// Quitting lets the sticks go again (the freeze is a static that outlives this run).
		game.Run("UIManager.EndGameButtonClicked", "wait 1");
	}

	[Fact]
	public void QuittingEarlyGoesBackToTheStartMenuWithTheTutorialStillToDo()
	{
		Game game = StartTutorial();
		// Quits right after the first step, before any tutorial progress or mission completion can
		// be stored.
		string screen = game.Run("TutorialManager.AdvanceTutorial 1", "UIManager.EndGameButtonClicked", "wait 1", "screen");

		Assert.Equal("Empty", SceneManager.GetActiveScene().name);
		Assert.Contains("menu: START", screen);
		Assert.False(PlayerPrefs.HasKey("didTutorial"));
		Assert.False(MissionsManager.Instance().GetActiveMission(0).IsCompleted());
		Assert.False(PhotonNetwork.inRoom);
		Assert.Empty(Object.FindObjectsOfType<NetworkedPlayer>());
		Assert.Equal(0, Engine.ExceptionCount);
	}
}
