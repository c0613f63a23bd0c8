/*
 * Runs a scripted tutorial on top of the match flow by moving a step counter from 0 to 13, where
 * each AdvanceTutorial call takes effect only if its argument equals the current step. Each
 * accepted call runs the case for the new step: it shows or hides prompts, freezes or unfreezes
 * input and spawns or clears pickups. PlayerMoved, PlayerShot and the pickup callbacks add up
 * progress and advance once a threshold is met, while delayed coroutines advance a stalled step
 * anyway. Step 11 spawns the AIs near the player, step 12 kills any that remain, and step 13
 * records completion and leaves through QuitTutorial.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class TutorialManager : MatchManager
{
	[SerializeField]
	GameObject prompt1;
	[SerializeField]
	GameObject prompt2;
	[SerializeField]
	GameObject prompt3;
	[SerializeField]
	GameObject prompt4;
	[SerializeField]
	GameObject prompt5;
	[SerializeField]
	GameObject prompt5_a;
	[SerializeField]
	GameObject prompt5_b;
	[SerializeField]
	GameObject prompt6;

	[SerializeField]
	Animator smgAnimator;

	[SerializeField]
	GameObject playerCounter;

	[SerializeField]
	public Transform startPosition;

	[SerializeField]
	public Transform zoneStartPosition;
	
	[SerializeField]
	Transform lootOrigin;
	[SerializeField]
	Transform lootForward;
	[SerializeField]
	Transform lootRight;

	[SerializeField]
	GameObject firstTutObj;
	[SerializeField]
	GameObject otherTutObj;

	/// <summary>
	/// Set in Awake and returned by Current(), so other code reaches the most recently woken
	/// TutorialManager.
	/// </summary>
	static TutorialManager tutorialManager;

	/// <summary>
	/// Current phase; starts at 0 and only grows, by one per accepted AdvanceTutorial call.
	/// </summary>
	int tutorialStep;

	/// <summary>
	/// Distance summed by PlayerMoved during step 2; more than 20 advances.
	/// </summary>
	float totalMoveDist;
	/// <summary>
	/// Armor pickups counted during step 8; it is never reset.
	/// </summary>
	int totalPickups;

	/// <summary>
	/// Seconds of firing summed during step 4; more than 2 advances.
	/// </summary>
	float totalShootTime;

	/// <summary>
	/// Keeps the match-end sound in step 12 to a single play.
	/// </summary>
	bool playedEndSound;

	public static TutorialManager Current()
	{
		return tutorialManager;
	}

	/// <summary>
	/// Losing the connection exits to the start menu, not into matchmaking.
	/// </summary>
	public void OnDisconnectedFromPhoton()
	{
		QuitTutorial(false);
	}

	protected virtual void Awake()
	{
		base.Awake();
		tutorialManager = this;

		// After 6 seconds, shows the first prompt if the tutorial is still at step 0.
		StartCoroutine(WaitThenDo(6f, () =>
		{
			if (tutorialStep == 0)
			{
				AdvanceTutorial(0);
			}
		}));

		// Input stays frozen until entering step 2 unfreezes it.
		InputManager.Freeze();
	}

	protected override void Start()
	{
		base.Start();
		GameController.difficulty = Difficulty.EASY;
	}

	protected override void Update()//this blocks "tick" spawning
	{
	}

	/// <summary>
	/// Runs the action once after waitTime seconds. Callers re-check tutorialStep inside it because
	/// the step may have moved on during the wait.
	/// </summary>
	IEnumerator WaitThenDo(float waitTime, System.Action action)
	{
		yield return new WaitForSeconds(waitTime);

		if (action != null)
			action();
	}

	//player moved in the direction needed
	public void PlayerMoved(float dist)
	{
		if (tutorialStep == 2)
		{
			totalMoveDist += dist;

			// For example, twenty-one calls with dist 1.0 pass 20 on the last one; outside step 2
			// movement is ignored.
			if (totalMoveDist > 20.0f)
			{
				AdvanceTutorial(2);
			}
		}
    }
	//player has found the right button
	public void PlayerShot(float deltaTime)
	{
		// Counts only during step 4, so firing at other steps never adds up.
		if (tutorialStep == 4)
		{
			totalShootTime += deltaTime;

			if (totalShootTime > 2f)
			{
				AdvanceTutorial(4);
			}
		}
    }
	//player has pickedup the smg
	public void PlayerPickedUpSMG()
	{
		if (tutorialStep == 6)
		{
			// Advances 1.5 seconds later; the inner check skips it if the step-6 timeout already
			// moved on.
			StartCoroutine(WaitThenDo(1.5f, () =>
			{
				if (tutorialStep == 6)
				{
					AdvanceTutorial(6);
				}
			}));
		}
	}

	public void PlayerPickedUpArmor()
	{
		if (tutorialStep == 8)
		{
			// Because the count is not reset, the second and every later armor pickup each start a
			// delayed advance, and only the first to fire takes effect since AdvanceTutorial
			// rejects a stale step.
			totalPickups++;

			if (totalPickups >= 2)
			{
				StartCoroutine(WaitThenDo(1.5f, () =>
				{
					if (tutorialStep == 8)
					{
						AdvanceTutorial(8);
					}
				}));
            }
		}
    }

	/// <summary>
	/// True from step 11, when the AI fight begins, onward.
	/// </summary>
	public bool ShouldDoPlayZone()
	{
		return tutorialStep >= 11;
	}

	//advance if is current step. otherwise we are behind step
	public void AdvanceTutorial(int step)
	{
		// Callers pass the step they expect to leave, so duplicate timeouts and callbacks are
		// ignored. For example, a step-2 timeout firing when tutorialStep is 3 does nothing.
		if (tutorialStep != step)
		{
			return;
		}

		float angle = 0f;

		// Incremented before the switch, so each case handles entering the new step:
		// AdvanceTutorial(0) runs case 1.
		tutorialStep++;

		switch (tutorialStep)
		{
			case 1:
				UIManager.Instance().HideGameplayUI();

				prompt1.SetActive(true);
				break;
			case 2:
				prompt1.SetActive(false);
				SoundManager.PlaySound2D(GameSound.Menu_Forward);

				InputManager.Unfreeze();

				UIManager.Instance().ShowGameplayUI();
				
                // Fallback that leaves step 2 after 15 seconds even if the 20-unit movement goal
                // was not met; steps 4, 6 and 8 use the same pattern.
                StartCoroutine(WaitThenDo(15f, () =>
                {
					//give up
                    if (tutorialStep == 2)
					{
						AdvanceTutorial(2);
					}
				}));
				
				break;
			case 3:
				prompt2.SetActive(true);
				UIManager.Instance().HideGameplayUI();
				SoundManager.PlaySound2D(GameSound.Menu_Switch);

				InputManager.Freeze();
				//(show prompt)
				break;
			case 4:
				prompt2.SetActive(false);
				SoundManager.PlaySound2D(GameSound.Menu_Forward);

				InputManager.Unfreeze();

				UIManager.Instance().ShowGameplayUI();

				StartCoroutine(WaitThenDo(15f, () =>
				{
					//give up
					if (tutorialStep == 4)
					{
						AdvanceTutorial(4);
					}
				}));
				break;
			case 5:
				prompt3.SetActive(true);
				SoundManager.PlaySound2D(GameSound.Menu_Switch);

				InputManager.Freeze();

				UIManager.Instance().HideGameplayUI();

				// Random base rotation in [-90, 90] degrees, so the ring of guns is placed
				// differently each run.
				angle = Random.Range(-90f, 90f);

				// Five SMGs are placed about 72 degrees apart (360/5), each jittered by up to 15
				// degrees and 2 to 5 units from the player. For example, with angle 10 the gun for
				// i = 2 aims near 154 degrees. SamplePosition snaps each point to the nearest
				// NavMesh spot with unlimited search distance, and a failed sample skips that gun.
				for (int i = 0; i < 5; i++)
				{
					NavMeshHit hit;
					if (NavMesh.SamplePosition((NetworkedPlayer.myPlayer.transform.position + Quaternion.Euler(0f, 360f / 5f * i + angle + Random.Range(-15f, 15f), 0f) * Vector3.forward * Random.Range(2f, 5f)), out hit, float.PositiveInfinity, NavMesh.AllAreas))
					{
						GunPickup gunPickup = GunPickup.CreateSMG();
						// Half the guns are flipped 180 degrees about the forward axis, then each
						// gets a random yaw.
						gunPickup.Drop(hit.position + Vector3.up * 1f, (Random.Range(0, 2) == 0 ? Quaternion.identity : Quaternion.Euler(Vector3.forward * 180f)) * Quaternion.Euler(Vector3.up * Random.Range(0f, 360f)));
					}
				}

				break;
			case 6:
				prompt3.SetActive(false);
				SoundManager.PlaySound2D(GameSound.Menu_Forward);

				InputManager.Unfreeze();

				UIManager.Instance().ShowGameplayUI();

				// The Animator flag is set only for step 6; entering step 7 clears it.
				smgAnimator.SetBool("Tutorial", true);

				StartCoroutine(WaitThenDo(15f, () =>
				{
					//give up
					if (tutorialStep == 6)
					{
						AdvanceTutorial(6);
					}
				}));
				break;
			case 7:
				{
					// Hides every visible gun pickup, detaching it from the local player before
					// deactivating it.
					GunPickup[] gunPickups = FindObjectsOfType<GunPickup>();

					foreach (GunPickup gunPickup in gunPickups)
					{
						if (!gunPickup.IsHidden())
						{
							gunPickup.DeregisterWithPlayer(NetworkedPlayer.myPlayer);
							gunPickup.gameObject.SetActive(false);
						}
					}
				}

				angle = Random.Range(-90f, 90f);

				// Seven clothing pickups at 51-degree spacing (about 360/7), jittered by up to 10
				// degrees and snapped to the NavMesh like the SMGs.
				for (int i = 0; i < 7; i++)
				{
					NavMeshHit hit;
					if (NavMesh.SamplePosition((NetworkedPlayer.myPlayer.transform.position + Quaternion.Euler(0f, 51f * i + angle + Random.Range(-10f, 10f), 0f) * Vector3.forward * Random.Range(2f, 5f)), out hit, float.PositiveInfinity, NavMesh.AllAreas))
					{
						ClothingPickup clothingPickup = ClothingPickup.CreateRandom(Rarity.COUNT);
						clothingPickup.Drop(hit.position + Vector3.up * 1f, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
					}
				}

				prompt4.SetActive(true);
				SoundManager.PlaySound2D(GameSound.Menu_Switch);

				InputManager.Freeze();

				smgAnimator.SetBool("Tutorial", false);
				UIManager.Instance().HideGameplayUI();
				break;
			case 8:
				prompt4.SetActive(false);
				SoundManager.PlaySound2D(GameSound.Menu_Forward);

				InputManager.Unfreeze();

				UIManager.Instance().ShowGameplayUI();

				StartCoroutine(WaitThenDo(15f, () =>
				{
					//give up
					if (tutorialStep == 8)
					{
						AdvanceTutorial(8);
					}
				}));
				break;
			case 9:
				{
					//remove loot
					WorldPickup[] pickups = FindObjectsOfType<WorldPickup>();

					// Same detach-and-deactivate pass as step 7, applied to every visible
					// WorldPickup.
					foreach (WorldPickup pickup in pickups)
					{
						if (!pickup.IsHidden())
						{
							pickup.DeregisterWithPlayer(NetworkedPlayer.myPlayer);
							pickup.gameObject.SetActive(false);
						}
					}
				}

				// prompt5 stays up through step 10; only its a and b panels swap.
				prompt5.SetActive(true);
				prompt5_a.SetActive(true);
				SoundManager.PlaySound2D(GameSound.Menu_Switch);

				UIManager.Instance().HideGameplayUI();

				InputManager.Freeze();
				break;
			// Input stays frozen here while DropTutorialLoot scatters 50 random drops; step 11
			// unfreezes it.
			case 10:
				prompt5_a.SetActive(false);
				prompt5_b.SetActive(true);

				SoundManager.PlaySound2D(GameSound.Menu_Switch);

				StartCoroutine(DropTutorialLoot());
				break;
			case 11:
				{
					playerCounter.SetActive(true);

					// The player's position in normalized arena coordinates, so the AI offsets
					// below are arena-relative.
					Vector2 normalizedPosition = Arena.Current().WorldPositionToNormalizedPosition(NetworkedPlayer.myPlayer.transform.position);

					Vector2 p;

					//move AIs but don't update spawn count

					AIPlayer[] aiPlayers = FindObjectsOfType<AIPlayer>();

					foreach (AIPlayer aiPlayer in aiPlayers)
					{
						if (aiPlayer != null && aiPlayer.photonView != null)
						{
							// Each AI is offset 0.1 to 0.2 on each normalized axis with a random
							// sign, for example (+0.15, -0.12) from the player. The offset point
							// is snapped to a walkable spot before DoSpawn is sent.
							aiPlayer.SetSpawnPosition(Arena.Current().NormalizedPositionToWalkablePosition(normalizedPosition + new Vector2(Random.Range(0.1f, 0.2f) * (Random.Range(0, 2) == 0 ? 1 : -1), Random.Range(0.1f, 0.2f) * (Random.Range(0, 2) == 0 ? 1 : -1)), out p, true));
							aiPlayer.photonView.RPC("DoSpawn", aiPlayer == null ? aiPlayer.photonView.owner : PhotonNetwork.masterClient);
						}
					}

					prompt5.SetActive(false);
					SoundManager.PlaySound2D(GameSound.Menu_Forward);

					UIManager.Instance().ShowGameplayUI();

					InputManager.Unfreeze();

					// A three-minute fallback ends the fight even if AIs remain; OnAILeft and
					// EndMatch can end it sooner.
					StartCoroutine(WaitThenDo(180f, () =>
					{
						//give up
						if (tutorialStep == 11)
						{
							AdvanceTutorial(11);
						}
					}));
				}
				break;
			case 12:
				{
                    AIPlayer[] aiPlayers = FindObjectsOfType<AIPlayer>();

                    foreach (AIPlayer aiPlayer in aiPlayers)
					{
						// Kills every AI still present, on all clients.
						aiPlayer.photonView.RPC("Die", PhotonTargets.All, Vector3.zero, 0f);
                    }

					prompt6.SetActive(true);

					//tutorial complete
					//change button if pressed tut or played already

					if (GameController.HasDoneTutorial())
					{
						firstTutObj.SetActive(false);
						otherTutObj.SetActive(true);
					}
					else
					{
						firstTutObj.SetActive(true);
						otherTutObj.SetActive(false);
					}

					if (!playedEndSound)
					{
						SoundManager.PlaySound2D(GameSound.Gameplay_MatchEnd, 0.5f);
						playedEndSound = true;
                    }

					UIManager.Instance().HideGameplayUI();

					InputManager.Freeze();
				}
				break;
			case 13:
				{
                    UIManager.Instance().ShowGameplayUI();
                    prompt6.SetActive(false);

                    // Read before SetDoneTutorial so a first completion is told apart. A first run
                    // goes on into matchmaking (goPlay true), and a repeat run returns to the
                    // start menu.
                    bool hadDoneTutorial = GameController.HasDoneTutorial();

                    GameController.SetDoneTutorial();
                    MissionsManager.Instance().ProgressMissions(MissionGoal.PLAY_TUTORIAL, 1);
                    QuitTutorial(!hadDoneTutorial);
                }
				break;
		}
	}

	/// <summary>
	/// The empty overrides keep the base pause and focus handling from running during the tutorial.
	/// </summary>
	protected override void OnApplicationPause(bool pause)
	{
	}

	protected override void OnApplicationFocus(bool focus)
	{
	}

	//match manager
	public override void EndMatch()
	{
		// The match ending counts as finishing the fight step; outside step 11 it does nothing.
		AdvanceTutorial(11);
	}

	/// <summary>
	/// Leaves the Photon room, unfreezes input and clears pooled and networked objects before the
	/// next scene, either back to the start menu or into matchmaking.
	/// </summary>
	public void QuitTutorial(bool goPlay)
	{
		PhotonNetwork.LeaveRoom();

		InputManager.Unfreeze();

		// Pooled objects are purged and networked players destroyed before either scene path
		// starts.
		ObjectPoolManager.Instance.Purge();

		CleanUp();

		NetworkedPlayer[] networkedPlayers = FindObjectsOfType<NetworkedPlayer>();

		foreach (NetworkedPlayer networkedPlayer in networkedPlayers)
		{
			Destroy(networkedPlayer.gameObject);
		}

		if (!goPlay)
		{
			// Loads the empty scene, then opens the start menu after the end of the frame.
			Application.LoadLevel("Empty");

			StartCoroutine(WaitThenOpenStartMenu());
		}
		else
		{
            SoundManager.PlaySound2D(GameSound.Menu_TitleSound);

			StartCoroutine(WaitThenJoinRandomGame());
        }
    }

    private IEnumerator WaitThenJoinRandomGame()
    {
        // Polls every frame for up to 5 seconds until the client is back in the lobby after
        // leaving the room.
        float timeToWait = Time.time + 5f;

        while (!PhotonNetwork.insideLobby && Time.time < timeToWait)
        {
            yield return new WaitForEndOfFrame();
        }

        // In the lobby it joins a random game. Otherwise it tears down any camera, loads the empty
        // scene and falls back to the start menu.
        if (PhotonNetwork.insideLobby)
        {
            NetworkManagerWiz.Instance().JoinRandomGame(false, MatchmakingMode.FillRoom, null);
        }
        else
        {
            if (GameCamera.Instance() != null)
            {
                GameCamera.Instance().gameObject.GetComponent<GameCamera>().TearDown();
            }

            Application.LoadLevel("Empty");

            MenusManager.Instance().OpenMenu(MenuType.START);
        }
    }

    private IEnumerator WaitThenOpenStartMenu()
	{
		yield return new WaitForEndOfFrame();
		MenusManager.Instance().OpenMenu(MenuType.START);
	}

	public override void OnAILeft(AIPlayer aiPlayer)
	{
		base.OnAILeft(aiPlayer);

		// When no AI remains during step 11, advances after 1 second.
		if (tutorialStep == 11 && FindObjectsOfType<AIPlayer>().Length == 0)
		{
			StartCoroutine(WaitThenDo(1f, () =>
			{
				AdvanceTutorial(11);
			}));
		}
    }

	protected override IEnumerator StartMatch(float waitTime, float totalTime)
	{
		// Places the local player at startPosition, then a fixed 3.5-second countdown drives the
		// UI timer, and waitTime is passed along only as the timer's second argument.
		NetworkedPlayer.SetMySpawnPosition(startPosition.position);

		float endTime = Time.time + 3.5f;

		while (Time.time < endTime)
		{
			UIManager.Instance().UpdateCountdownTimer(endTime - Time.time, waitTime);
			yield return new WaitForEndOfFrame();
		}

		// The loop below skips AIs; step 11 spawns them near the player.
		CreateAIs(4,false);

		NetworkedPlayer[] networkedPlayers = FindObjectsOfType<NetworkedPlayer>();

		for (int i = 0; i < networkedPlayers.Length; i++)
		{
			NetworkedPlayer player = networkedPlayers[i];

			if (player != null && !(player is AIPlayer))
			{
				if (player.photonView != null)
				{
					// Each human player is asked to spawn through an RPC sent to its owner.
					player.photonView.RPC("DoSpawn", (!(player is AIPlayer)) ? player.photonView.owner : PhotonNetwork.masterClient);
				}
			}
		}

		// Room members plus AIs, so one player and four AIs gives 5.
		totalPlayers = PhotonNetwork.room.PlayerCount + FindObjectsOfType<AIPlayer>().Length;

		matchStarted = true;
	}

	IEnumerator DropTutorialLoot()
	{
		int weaponDrops = 50;

		// Drawn once per call, so every gun in this batch gets the same 0, 1 or 2 ammo packs,
		// weighted 1, 4, 1 toward one.
		int weaponAmmoDrop = Util.WeightedChoice(new float[] { 1f, 4f, 1f }, new int[] { 0, 1, 2 });

		Rarity weaponRarity;

		Vector2 lootLocation;


		for (int i = 0; i < weaponDrops; i++)
		{
			// Pauses 0.05 seconds at i = 1, 11, 21, 31 and 41, spreading the 50 drops over five
			// short waits.
			if (i % 10 == 1)
			{
				yield return new WaitForSeconds(0.05f);
			}

			// Rarity and loot category are drawn per drop from server-side rates, and clothing
			// reuses the same rarity.
			weaponRarity = Util.WeightedChoice(new float[] { ServerSideSettings.CurrentSettings().extra_commonDropRate, ServerSideSettings.CurrentSettings().extra_uncommonDropRate, ServerSideSettings.CurrentSettings().extra_rareDropRate }, new Rarity[] { Rarity.COMMON, Rarity.UNCOMMON, Rarity.RARE });
			LootArea.LootType lootType = Util.WeightedChoice(new float[] { ServerSideSettings.CurrentSettings().extra_weaponDropRate, ServerSideSettings.CurrentSettings().extra_clothingDropRate, ServerSideSettings.CurrentSettings().extra_consumableDropRate }, new LootArea.LootType[] { LootArea.LootType.WEAPONS, LootArea.LootType.CLOTHING, LootArea.LootType.CONSUMABLES });

			switch (lootType)
			{
				case LootArea.LootType.WEAPONS:
					{
						GunPickup gunPickup = GunPickup.CreateRandom(weaponRarity);
						// The position is a uniformly random normalized arena point snapped to
						// walkable ground and raised 0.5 units.
						gunPickup.Drop(NormalizedPositionToWalkablePosition(new Vector2(Random.Range(0f, 1f), Random.Range(0f, 1f)), out lootLocation) + Vector3.up * 0.5f, (Random.Range(0, 2) == 0 ? Quaternion.identity : Quaternion.Euler(Vector3.forward * 180f)) * Quaternion.Euler(Vector3.up * Random.Range(0f, 360f)));

						// Ammo drops only for a real gun type. Each pack lands 0.7 to 1.5 units
						// away, and a Raycast returning true means a NavMesh edge blocks the path,
						// so that pack is skipped.
						if (gunPickup.GetGunType() != Gun.Type.NONE)
						{
							NavMeshHit hit;
							for (int j = 0; j < weaponAmmoDrop; j++)
							{
								Vector3 loc = (gunPickup.transform.position + Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) * Vector3.forward * Random.Range(0.7f, 1.5f));
								if (NavMesh.Raycast(gunPickup.transform.position, loc, out hit, NavMesh.AllAreas))
								{
									continue;
								}
								AmmoPickup ammoPickup = AmmoPickup.Create(gunPickup.GetGunType());

								ammoPickup.Drop(loc + Vector3.up * 0.25f, Quaternion.Euler(Vector3.up * Random.Range(0f, 360f)));
							}
						}
					}
					break;
				case LootArea.LootType.CLOTHING:
					{
						ClothingPickup clothingPickup = ClothingPickup.CreateRandom(weaponRarity);
						clothingPickup.Drop(NormalizedPositionToWalkablePosition(new Vector2(Random.Range(0f, 1f), Random.Range(0f, 1f)), out lootLocation) + Vector3.up * 0.5f, Quaternion.Euler(Vector3.up * Random.Range(0f, 360f)));
					}
					break;
				case LootArea.LootType.CONSUMABLES:
					{
						// The consumable kind is weighted by the server's ammo, health and grenade
						// rates; ammo then picks a gun type by its own rates.
						int consumableType = Util.WeightedChoice(new float[] { ServerSideSettings.CurrentSettings().ammoDropRate, ServerSideSettings.CurrentSettings().healthDropRate, ServerSideSettings.CurrentSettings().grenadeDropRate }, new int[] { 0, 1, 2 });

						switch (consumableType)
						{
							case 0://ammo
								{
									Gun.Type weaponType = Util.WeightedChoice(new float[] { ServerSideSettings.CurrentSettings().smgDropRate, ServerSideSettings.CurrentSettings().shotgunDropRate, ServerSideSettings.CurrentSettings().rifleDropRate }, new Gun.Type[] { Gun.Type.SMG, Gun.Type.SHOTGUN, Gun.Type.RIFLE });

									AmmoPickup ammoPickup = AmmoPickup.Create(weaponType);
									ammoPickup.Drop(NormalizedPositionToWalkablePosition(new Vector2(Random.Range(0f, 1f), Random.Range(0f, 1f)), out lootLocation) + Vector3.up * 0.5f, Quaternion.Euler(Vector3.up * Random.Range(0f, 360f)));
								}
								break;
							case 1://health
								{
									HealthPickup healthPickup = HealthPickup.Create();
									healthPickup.Drop(NormalizedPositionToWalkablePosition(new Vector2(Random.Range(0f, 1f), Random.Range(0f, 1f)), out lootLocation) + Vector3.up * 0.5f, Quaternion.Euler(Vector3.up * Random.Range(0f, 360f)));
								}
								break;
							case 2://grenade
								{
									GrenadePickup grenadePickup = GrenadePickup.Create();
									grenadePickup.Drop(NormalizedPositionToWalkablePosition(new Vector2(Random.Range(0f, 1f), Random.Range(0f, 1f)), out lootLocation) + Vector3.up * 0.5f, Quaternion.Euler(Vector3.up * Random.Range(0f, 360f)));
								}
								break;
						}
					}
					break;
			}
		}
	}
}
