/*
 * Runs a computer-controlled player on top of NetworkedPlayer in a Photon match. Create runs only
 * on the master client: it spawns a scene-owned object, turns on its NavMeshAgent and
 * AIController, and sends a random look to everyone through the SetUpPlayer RPC. Each frame the
 * owning client runs AIMovement, which picks a weapon and moves the transform itself from the
 * agent's next position. It also aims at the controller's target with noise-driven smoothing and
 * starts or stops firing by RPC, gated by Violent() and fireDelay. Other clients only run
 * SyncedMovement. The difficulty values set in Start tune aim, healing, fire delay, grenades and
 * turn speed.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.AI;

public class AIPlayer : NetworkedPlayer
{
	[SerializeField] private LineRenderer destLR;
	[SerializeField] private AIController aiController;
	[SerializeField] private LayerMask playerMask;

	/// <summary>
	/// Area masks that GetPickups puts on the agent. Awake sets both: pickupsNavMask allows every
	/// area, and regularNavMask clears only the "Pickups" area bit.
	/// </summary>
	private int regularNavMask;
	private int pickupsNavMask;

	[HideInInspector] public NavMeshAgent navAgent;

	public string fakeName = string.Empty;

	/// <summary>
	/// Seconds that a fire direction must hold before the fire effect starts. Start overwrites it
	/// per difficulty, and EasyPauseCycle also uses it.
	/// </summary>
	private float fireDelay = 2f;
	[SerializeField] private float maxAimOffset = 30;
	[SerializeField] private float aimOffsetChangeSpeed = 1f;

	/// <summary>
	/// Latched: ViolentOffScreen only ever sets this to true. Setting it in the inspector makes the
	/// AI violent from the start.
	/// </summary>
	[SerializeField] private bool violentOffScreen = false;
	/// <summary>
	/// Start replaces this with Random.value, so each AI turns violent at a different point on the
	/// 0.5 to 1 ramp between violentOffScreenStart and fullViolenceTime.
	/// </summary>
	private float violentOffScreenThreshold = 0.5f;
	private float violentOffScreenStart;
	private float fullViolenceTime;

	[SerializeField] private float behaviour = 0.5f;

	public bool nearRealPeople = false;
	/// <summary>
	/// Squared distance, so a living human counts as near within 20 units.
	/// </summary>
	private float realPeopleSqrDist = 400;
	/// <summary>
	/// -1 means no fire intent yet. Any other value is the Time.time when a valid fire direction
	/// first appeared.
	/// </summary>
	private float fireIntentStart = -1;
	/// <summary>
	/// The facing the AI wants, turned each frame in AIMovement. PosePlayer writes it to the body
	/// pivot only on the owner, and TryThrowGrenade checks its angle to the target.
	/// </summary>
	private Quaternion bodyRotation = Quaternion.identity;

	/// <summary>
	/// Start picks a random value between 0.25 and 0.3 seconds, so separate AIs don't sample the
	/// NavMesh on the same frame.
	/// </summary>
	private float surfaceCheckCadence = 0.25f;
	private float nextSurfaceCheck = 0.25f;

	/// <summary>
	/// Scales navigation speed. AIMovement moves it back toward 1 at one unit per second.
	/// </summary>
	[HideInInspector] public float stutterStepMultiplier = 1;

	/// <summary>
	/// ShouldHeal compares healthTarget against this value. Start sets it per difficulty.
	/// </summary>
	private float healThreshold = 0.6f;

	//Testing Spectated for prefab instantiation by other clients
	public bool spectated = false;

	/// <summary>
	/// Resources path given to PhotonNetwork.InstantiateSceneObject.
	/// </summary>
	const string prefabPath = "Prefabs/AIPlayer";

	[PunRPC] private void MarkSpectated()
	{
		spectated = true;
	}

	/// <summary>
	/// Hands the nearest-enemy search to MatchManager.
	/// </summary>
	public NetworkedPlayer GetNearestEnemy()
	{
		return MatchManager.Instance().GetNearestEnemy(this);
	}

	/// <summary>
	/// Returns null on any client that isn't the master. Otherwise it spawns, sets up and returns
	/// the new player's NetworkedPlayer component.
	/// </summary>
	public static NetworkedPlayer Create(bool start = false)
	{
		//Instantiate from the prefab database

		if (!PhotonNetwork.isMasterClient)
		{
			return null;
		}

		Vector3 instantiatePosition = Vector3.zero;
		NavMeshHit navMeshHit;

		// Searches an unlimited radius around the origin for the nearest NavMesh point. If none is
		// found, the origin is used as is.
		if(NavMesh.SamplePosition(instantiatePosition, out navMeshHit, float.PositiveInfinity, NavMesh.AllAreas))
		{
			instantiatePosition = navMeshHit.position;
		}

		// A scene object belongs to the room rather than a player, so whoever holds the master
		// role controls it. OnMasterClientSwitched hands that control over.
		GameObject aiPlayerGO = PhotonNetwork.InstantiateSceneObject(prefabPath, instantiatePosition, Quaternion.identity, 0, new object[] { });

		AIPlayer aiPlayer = aiPlayerGO.GetComponent<AIPlayer>();
		// CleanupLoop kills an AI that still hasn't spawned once the match has started.
		aiPlayer.hasSpawned = false;
		aiPlayer.fireEffect.isAuthority = true;
		aiPlayer.navAgent = aiPlayerGO.GetComponent<NavMeshAgent>();

		if (aiPlayer.navAgent != null)
		{
			aiPlayer.navAgent.enabled = true;
			// The agent only plans the path. AIMovement writes the transform and rotation itself.
			aiPlayer.navAgent.updatePosition = aiPlayer.navAgent.updateRotation = false;
		}

		aiPlayer.aiController.enabled = true;

		//Init default values
		NetworkedPlayer pp = aiPlayerGO.GetComponent<NetworkedPlayer>();
		if(pp.photonView.isMine)
		{
			// Picks a random point in the unit square, which the arena turns into a walkable spawn
			// position.
			Vector2 normalizedPos = new Vector2(Random.Range(0.0f, 1.0f), Random.Range(0.0f, 1.0f));
			pp.SetSpawnPosition(Arena.Current().NormalizedPositionToWalkablePosition(normalizedPos, out normalizedPos, true));
		}

		NetworkedPlayer.PlayerSetupInfo setupInfo = new NetworkedPlayer.PlayerSetupInfo();

		setupInfo.headId = PrefabFactory.Instance().RandomHeadPrefabId();

		System.Collections.Generic.List<string> starterItems = new System.Collections.Generic.List<string>();
		string pickedStarterItem = PrefabFactory.Instance().RandomStarterHatId();
		// Empty ids are skipped, so the clothing array can hold anywhere from zero to four
		// entries.
		if (!string.IsNullOrEmpty(pickedStarterItem)) starterItems.Add(pickedStarterItem);
		pickedStarterItem = PrefabFactory.Instance().RandomStarterShirtId();
		if (!string.IsNullOrEmpty(pickedStarterItem)) starterItems.Add(pickedStarterItem);
		pickedStarterItem = PrefabFactory.Instance().RandomStarterPantsId();
		if (!string.IsNullOrEmpty(pickedStarterItem)) starterItems.Add(pickedStarterItem);
		pickedStarterItem = PrefabFactory.Instance().RandomStarterShoeId();
		if (!string.IsNullOrEmpty(pickedStarterItem)) starterItems.Add(pickedStarterItem);
		setupInfo.baseClothingIds = starterItems.ToArray();
		setupInfo.name = GameController.RandomName(true);
		string playerSetupInfoJson = JsonUtility.ToJson(setupInfo);

		// At creation the second argument is false. OnPhotonPlayerConnected fills the same slot
		// with IsAlive().
		pp.photonView.RPC("SetUpPlayer", PhotonTargets.All, playerSetupInfoJson, false);
		// Sends the queued setup RPC now, before the scoreboard RPC is queued.
		PhotonNetwork.SendOutgoingCommands();
		MatchManager.Instance().photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, 0, PhotonNetwork.player, aiPlayer.AiPhotonViewId(), 0, 0, 0);

		pp.MakeCrate();

		return pp;
	}

	/// <summary>
	/// Players who join late get this AI's setup from the owner, with the stored head id and
	/// fakeName and an empty clothing list.
	/// </summary>
	public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
	{
		if(photonView.isMine)
		{
			NetworkedPlayer.PlayerSetupInfo setupInfo = new NetworkedPlayer.PlayerSetupInfo();
			setupInfo.headId = headId;

			setupInfo.baseClothingIds = new string[0];
			setupInfo.name = fakeName;
			string playerSetupInfoJson = JsonUtility.ToJson(setupInfo);

			photonView.RPC("SetUpPlayer", newPlayer, playerSetupInfoJson, IsAlive());
		}

		base.OnPhotonPlayerConnected(newPlayer);
	}

	public override void OnMasterClientSwitched(PhotonPlayer newMaster)
	{
		// The new master takes over simulation. Every other client turns off its agent and
		// controller so that only one client drives the AI.
		if(PhotonNetwork.player == newMaster)
		{
			//New master will need: fire effect, AI controller, navAgent
			fireEffect.isAuthority = true;

			navAgent = GetComponent<NavMeshAgent>();
			if(navAgent != null)
			{
				navAgent.enabled = true;
				navAgent.updateRotation = navAgent.updatePosition = false;
			}

			if(aiController != null) aiController.enabled = true;
		}
		else
		{
			//Large list of things to disable
			fireEffect.isAuthority = false;

			navAgent = GetComponent<NavMeshAgent>();
			if (navAgent != null)
			{
				navAgent.enabled = false;
			}

			if (aiController != null) aiController.enabled = false;
		}
	}

	/// <summary>
	/// Checks once per frame until this client owns the view and is master, then destroys the
	/// object across the network.
	/// </summary>
	private IEnumerator WaitThenDestroyOnceMaster()
	{
		while (this == null || gameObject == null || photonView == null || photonView.isMine == false || PhotonNetwork.isMasterClient == false)
		{
			yield return new WaitForEndOfFrame();
		}

		if(this != null && gameObject != null && photonView != null)
		{
			PhotonNetwork.Destroy(gameObject);
		}
	}

	/// <summary>
	/// A public delayed destroy with no master check. The private WaitThenDestroy coroutine instead
	/// waits a fixed 3 seconds and checks for master.
	/// </summary>
	public void WaitThenDestroy(float waitTime)
	{
		StartCoroutine(WaitThenDestroyCR(waitTime));
	}

	private IEnumerator WaitThenDestroyCR(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		PhotonNetwork.Destroy(gameObject);
	}

	public bool IsFiring()
	{
		if (fireEffect == null)
		{
			return false;
		}

		return fireEffect.IsPlaying();
	}

	/// <summary>
	/// Only the owner handles hits, and only while alive. After the base class processes the hit,
	/// the controller is told who the shooter is. If the shooter's view or player can't be found,
	/// the AI doesn't react.
	/// </summary>
	[PunRPC] protected override void HitCheck(float damage, Vector3 hitPosition, Vector3 hitDirection, int shooterId, int shooterAiPhotonViewId, double hitTime, double timeStamp)
	{
		if(!photonView.isMine || isDead) return;

		base.HitCheck(damage, hitPosition, hitDirection, shooterId, shooterAiPhotonViewId, hitTime, timeStamp);

		if (aiController != null)
		{
			PhotonView shooterPhotonView = PhotonView.Find(shooterId);
			NetworkedPlayer shooter;
			if (shooterPhotonView != null && NetworkedPlayer.TryGetFromPhotonView(shooterPhotonView, out shooter) && shooter != null)
			{
				aiController.Hit(shooter);
			}
		}
	}

	protected override void Awake()
	{
		modifiedRunSpeed = runSpeed;

		// Keeps the AI across scene loads. It stays hidden until it spawns.
		DontDestroyOnLoad(gameObject);
		Hide();

		pickupsNavMask = ~0;
		// Pickups area is excluded from the regular mask. GetPickups sets one mask or the other.
		regularNavMask = pickupsNavMask & ~(1 << NavMesh.GetAreaFromName("Pickups"));
	}

	/// <summary>
	/// Decides whether the AI may fire this frame. On EASY, when the target is a human (a negative
	/// AiPhotonViewId), EasyPauseCycle starts once and returns false during its pauses. Otherwise
	/// the AI is violent if a human is near, if its own ramp has latched, or if its AI target's
	/// ramp has.
	/// </summary>
	private bool Violent()
	{
		if(GameController.difficulty == Difficulty.EASY && aiController != null && aiController.target != null && aiController.target.AiPhotonViewId() < 0){
			//This AI isn't attacking another AI, don't violence all the time
			if(easyPauseJob == null){
				//Then start one off
				easyPauseJob = new Job(EasyPauseCycle(), true);
			}

			if(easyPause == true){
				return false;
			}
		}

		return nearRealPeople || ViolentOffScreen() || (aiController != null && aiController.target != null && aiController.target is AIPlayer && ((AIPlayer)aiController.target).ViolentOffScreen());
	}

	//Easy that is not attacking another AI has a higer chance of fire ceasing so that they won't kill everyone
	private Job easyPauseJob = null;
	private bool easyPause = false;
	/// <summary>
	/// Waits fireDelay plus 0.5 to 2 seconds; on EASY that is 2.5 to 4 seconds. It then loops
	/// forever: a pause of 0 to 2 seconds, then a firing window of fireDelay plus 0.5 to 2 seconds.
	/// </summary>
	private IEnumerator EasyPauseCycle(){
		//First wait for a bit
		yield return new WaitForSeconds(fireDelay + Random.Range(0.5f, 2f));

		//Then start a cycle with no fire
		for(;;){
			easyPause = true;
			yield return new WaitForSeconds(Random.Range(0f, 2f));

			//Then unpause for only as long as needed
			easyPause = false;
			yield return new WaitForSeconds(fireDelay + Random.Range(0.5f, 2f));
		}
	}

	private bool inTeamMode = false;
	private bool checkedTeamMode = false;

	[SerializeField] private Material unlitMaterial;

	/// <summary>
	/// DUO and SQUAD matches return true at once, and the team-mode check is cached after the first
	/// call. Otherwise a value ramps from 0.5 to 1 over 210 seconds and latches true once it passes
	/// the threshold. Example: a threshold of 0.8 needs a ramp above 0.6, which comes about 126
	/// seconds after Start. A threshold below 0.5 passes on the first call.
	/// </summary>
	private bool ViolentOffScreen()
	{
		//In team battle, start violent right away
		if (!checkedTeamMode)
		{
			inTeamMode = MatchManager.Instance().gameType == GameType.DUO || MatchManager.Instance().gameType == GameType.SQUAD;
			checkedTeamMode = true;
		}

		if (inTeamMode) return true;

		//Otherwise can fail and then go violent over time
		if (!violentOffScreen)
		{
			violentOffScreen = violentOffScreenThreshold < Mathf.Lerp(0.5f, 1, Mathf.InverseLerp(violentOffScreenStart, fullViolenceTime, Time.time));
		}

		return violentOffScreen;
	}

	private void Start()
	{
		// The check prevents a duplicate key in photonViewDictionary.
		if(!photonViewDictionary.ContainsKey(photonView))
		{
			photonViewDictionary.Add(photonView, this);
		}

		MatchManager.Instance().AddNetworkedPlayer(this);
		// Calls DieStuff without destroy, which turns the agent off until Spawn turns it back on
		// for the master.
		DieStuff();

		surfaceCheckCadence = Random.Range(0.25f, 0.3f);

		// aimStrength scales the 0 to 10 noise speed, and the aim snaps at 6 or more. EASY (0.9)
		// snaps only when the noise is at least about 0.67, while the default case (12) snaps once
		// the noise reaches 0.05.
		switch (GameController.difficulty)
		{
			case Difficulty.EASY:
				aimStrength = 9 * 0.1f;
				healThreshold = 0.3f;
				fireDelay = 2f;
				break;
			case Difficulty.MEDIUM:
				aimStrength = 10 * 0.1f;
				healThreshold = 0.6f;
				fireDelay = 1f;
				break;
			case Difficulty.HARD:
				aimStrength = 20 * 0.1f;
				healThreshold = 0.8f;
				fireDelay = 0.5f;
				break;
			default:
				aimStrength = 12;
				healThreshold = 0.8f;
				fireDelay = 0f;
				break;
		}

		violentOffScreenThreshold = Random.value;
		violentOffScreenStart = Time.time;
		// 60 times 3.5 gives 210 seconds until the ramp is fully violent.
		fullViolenceTime = violentOffScreenStart + (60 * 3.5f);

		if (!MatchManager.isInTutorial)
		{
			StartCoroutine(CleanupLoop());
		}
	}

	/// <summary>
	/// Checks every 5 seconds. Non-owners just wait. The owner first waits for the match to start.
	/// After that, if this AI has neither spawned nor died, it sends Die to everyone and checks
	/// again. The loop ends once the AI has spawned or is dead.
	/// </summary>
	private IEnumerator CleanupLoop()
	{
		bool matchStarted = false;

		for (;;)
		{
			//Only the master client cleans up, otherwise we just wait
			if (photonView == null || !photonView.isMine)
			{
				yield return new WaitForSeconds(5f);
				continue;
			}

			//Wait for the match to start
			if (!matchStarted && MatchManager.Instance() != null)
			{
				matchStarted = MatchManager.Instance().MatchStarted();
				yield return new WaitForSeconds(5f);
				continue;
			}

			if (matchStarted)
			{
				//Either this ai has already run the dying code, or it has spawned
				//No clean-up to do
				if (hasSpawned || isDead) yield break;

				//We are master client and the match has started
				//This AI never spawned so get rid of this ai so the host doesn't mess up
				photonView.RPC("Die", PhotonTargets.All, Vector3.down, 0f);

				yield return new WaitForSeconds(5f);
			}
			else
			{
				//We are master client but the match hasn't started - continue to wait
				yield return new WaitForSeconds(5f);
			}
		}
	}

	protected override void Update()
	{
		// These two calls run before the alive check, so they happen even while the AI is dead.
		TryRegisterAsMyTeammate();
		TryShowTeamSpawn();

		if (!IsAlive()) return;

		if (photonView.isMine)
		{
			// Moves avgDmg back toward zero at dmgFalloff per second.
			avgDmg = Mathf.MoveTowards(avgDmg, 0, dmgFalloff * Time.deltaTime);
			UpdateRunSpeed();
			CheckForRealPeople();
			ProcessPlayArea();
			AIMovement();
			ProcessHealth();
		}
		else
		{
			SyncedMovement();
		}

		// Posing comes after movement so that it uses the position from this frame.
		PosePlayer();
		AimUpOrDown();
	}

	private float nextCheckForRealPeople = 0;

	private Collider[] realPeopleColliders;
	private NetworkedPlayer realPerson;

	private float nextMoveTime;
	private bool isStopped;

	/// <summary>
	/// Runs every 1 to 2 seconds, at a random interval. It clears the flag and then sets it if any
	/// living player with a negative AiPhotonViewId is within 20 units.
	/// </summary>
	private void CheckForRealPeople()
	{
		if (Time.time >= nextCheckForRealPeople)
		{
			nearRealPeople = false;

			foreach (NetworkedPlayer player in MatchManager.Instance().NetworkedPlayers())
			{
				if (player != null && player.AiPhotonViewId() < 0 && player.IsAlive() && Vector3.SqrMagnitude(player.transform.position - transform.position) < realPeopleSqrDist)
				{
					nearRealPeople = true;
					break;
				}
			}

			nextCheckForRealPeople = Time.time + Random.Range(1f, 2f);
		}
	}

	protected override void Spawn()
	{
		base.Spawn();
		if(PhotonNetwork.isMasterClient && navAgent != null)
		{
			navAgent.enabled = true;
			// The agent's simulated position isn't tied to the transform, so Warp moves the agent
			// to where the base spawn placed the player.
			navAgent.Warp(transform.position);
		}
	}

	private bool cancelOffMeshLink = false;

	/// <summary>
	/// Does nothing unless the agent is active and on the NavMesh. If the agent is crossing an
	/// off-mesh link, it sets a flag, and AIMovement then leaves the link by warping to the current
	/// position.
	/// </summary>
	public void SetDestination(Vector3 destination)
	{
		if(navAgent != null && navAgent.isActiveAndEnabled && navAgent.isOnNavMesh)
		{
			if (navAgent.isOnOffMeshLink) cancelOffMeshLink = true;
			navAgent.destination = destination;
		}
	}

	/// <summary>
	/// An RPC that any client can receive, but only the master destroys the object.
	/// </summary>
	[PunRPC] protected void Remove()
	{
		if (PhotonNetwork.isMasterClient && this != null && photonView != null)
		{
			PhotonNetwork.Destroy(gameObject);
		}
	}

	public void DoDie()
	{
		if(aiController != null)
		{
			aiController.Die();
		}
	}

	/// <summary>
	/// After the base death handling, this turns off the agent. When destroy is true, the master
	/// removes the object 3 seconds later.
	/// </summary>
	protected override void DieStuff(bool destroy = false)
	{
		base.DieStuff(destroy);

		if (navAgent != null)
		{
			navAgent.enabled = false;
		}

		if (destroy)
		{
			StartCoroutine(WaitThenDestroy());
		}
	}

	private IEnumerator WaitThenDestroy()
	{
		yield return new WaitForSeconds(3f);

		if (PhotonNetwork.isMasterClient && this != null && photonView != null)
		{
			PhotonNetwork.Destroy(gameObject);
		}
	}

	/// <summary>
	/// Allowing pickups gives the agent the full mask. Otherwise the Pickups area is left out of
	/// its paths.
	/// </summary>
	public void GetPickups(bool allow)
	{
		if (navAgent == null) return;

		if (allow)
		{
			navAgent.areaMask = pickupsNavMask;
		}
		else
		{
			navAgent.areaMask = regularNavMask;
		}
	}

	private Vector3 smoothedTarget;

	/// <summary>
	/// Resets the aim point to 6 units in front of the body pivot. With no body it uses a random
	/// horizontal direction.
	/// </summary>
	public void ZeroSmoothedTarget()
	{
		if(body != null && body.bodyPivot != null)
		{
			smoothedTarget = transform.position + (body.bodyPivot.forward.normalized * 6);
		}
		else
		{
			smoothedTarget = transform.position + (Quaternion.Euler(0, Random.Range(0f, 360f), 0) * Vector3.forward * 6);
		}
	}

	private float nextGrenadeThrowTry = 0;
	/// <summary>
	/// Throws only if the AI has a grenade and a living target that is at least 3 units away
	/// (squared 9) and within 10 degrees of the body's facing. The next try is scheduled whether or
	/// not a grenade was thrown, with a shorter interval on harder settings.
	/// </summary>
	private void TryThrowGrenade()
	{
		if (Time.time >= nextGrenadeThrowTry)
		{
			if (grenades > 0 && aiController.target != null && aiController.target.IsAlive() && Vector3.SqrMagnitude(transform.position - aiController.target.transform.position) >= 3 * 3 && Vector3.Angle(bodyRotation * Vector3.forward, aiController.target.transform.position - transform.position) < 10)
			{
				UseGrenade();
			}

			switch (GameController.difficulty)
			{
				case Difficulty.EASY:
					nextGrenadeThrowTry = Time.time + Random.Range(6f, 16f);
					break;
				case Difficulty.MEDIUM:
					nextGrenadeThrowTry = Time.time + Random.Range(4f, 10f);
					break;
				case Difficulty.HARD:
					nextGrenadeThrowTry = Time.time + Random.Range(2f, 6f);
					break;
				default:
					nextGrenadeThrowTry = Time.time + Random.Range(1f, 3f);
					break;
			}
		}
	}

	private float nextBestWeaponCheck = 0;

	/// <summary>
	/// Runs every 0.5 to 1 seconds. Within 5 units (squared 25) it prefers shotgun, then SMG, then
	/// rifle. Farther away, or with no target, it prefers rifle, then SMG, then shotgun. A gun is
	/// used only if held with ammo, and the pistol is the fallback. It switches only when the
	/// chosen gun isn't already in hand.
	/// </summary>
	private void SelectBestWeapon()
	{
		if(Time.time >= nextBestWeaponCheck){
			if(aiController.target != null && Vector3.SqrMagnitude(transform.position - aiController.target.transform.position) < 5 * 5){
				//Close range attack - first try to use shotguns
				if(shotgunDescriptor != null && shotgunAmmo > 0){
					if(currentGunDescriptor != shotgunDescriptor){
						SwitchToGun(Gun.Type.SHOTGUN);
					}
				}
				else if(smgDescriptor != null && smgAmmo > 0){
					if(currentGunDescriptor != smgDescriptor){
						SwitchToGun(Gun.Type.SMG);
					}
				}
				else if(rifleDescriptor != null && rifleAmmo > 0){
					if(currentGunDescriptor != rifleDescriptor){
						SwitchToGun(Gun.Type.RIFLE);
					}
				}
				else if(currentGunDescriptor != pistolDescriptor && currentGunDescriptor != pistolDescriptor){
					SwitchToGun(Gun.Type.PISTOL);
				}
			}
			else {
				//Long range attack
				if(rifleDescriptor != null && rifleAmmo > 0){
					if(currentGunDescriptor != rifleDescriptor){
						SwitchToGun(Gun.Type.RIFLE);
					}
				}
				else if(smgDescriptor != null && smgAmmo > 0){
					if(currentGunDescriptor != smgDescriptor){
						SwitchToGun(Gun.Type.SMG);
					}
				}
				else if(shotgunDescriptor != null && shotgunAmmo > 0){
					if(currentGunDescriptor != shotgunDescriptor){
						SwitchToGun(Gun.Type.SHOTGUN);
					}
				}
				else if(currentGunDescriptor != pistolDescriptor && currentGunDescriptor != pistolDescriptor){
					SwitchToGun(Gun.Type.PISTOL);
				}
			}

			nextBestWeaponCheck = Time.time + Random.Range(0.5f, 1f);
		}
	}

	private float pauseFiringUntil = 0;

	/// <summary>
	/// Clears the fire direction for 0.1 to 0.3 seconds, which also stops any fire effect that is
	/// playing.
	/// </summary>
	public void PauseFiring()
	{
		pauseFiringUntil = Time.time + Random.Range(0.1f, 0.3f);
	}

	private void AIMovement()
	{
		SelectBestWeapon();

		if (aiController == null || navAgent == null) return;
		// Saved so that moveVelocity can be worked out at the end of the frame.
		lastAiPosition = transform.position;

		if(Time.time > nextSurfaceCheck){
			// Looks for the NavMesh area within 0.5 units of the next position. The body's surface
			// type changes only when the area mask changes.
			if (NavMesh.SamplePosition(navAgent.nextPosition, out surfaceHit, 0.5f, NavMesh.AllAreas))
			{
				if (surfaceHit.mask != lastArea)
				{
					if(body != null)
					{
						body.surfaceType = FootstepZone.NavMaskToSurfaceType(surfaceHit.mask);
					}
					lastArea = surfaceHit.mask;
				}
			}

			nextSurfaceCheck = Time.time + surfaceCheckCadence;
		}

		// Zero stands for "not yet picked". A roll of exactly zero just rolls again on the next
		// frame.
		if (smoothTimeOffset == 0) smoothTimeOffset = Random.Range(0.0f, 100.0f);
		if (smoothPerlinOffset == 0) smoothPerlinOffset = Random.Range(0.0f, 100.0f);

		Vector3 nextPosition;
		// On an off-mesh link the transform steps straight toward the link end at agent speed.
		// lastOffMeshEndPos keeps the end point for frames when the link data no longer reports
		// activated.
		if (navAgent.isOnOffMeshLink)
		{
			if (navAgent.currentOffMeshLinkData.activated)
			{
				nextPosition = Vector3.MoveTowards(transform.position, navAgent.currentOffMeshLinkData.endPos, navAgent.speed * Time.deltaTime);
				lastOffMeshEndPos = navAgent.currentOffMeshLinkData.endPos;
			} else
			{
				nextPosition = Vector3.MoveTowards(transform.position, lastOffMeshEndPos, navAgent.speed * Time.deltaTime);
			}
		}
		else
		{
			nextPosition = navAgent.nextPosition;
		}

		//(SetDestination should have updated this)
		Vector3 navDirection = nextPosition - transform.position;

		// In degrees per second: 240 by default, 480 on HARD and 960 on PRO. Aiming or intending
		// to fire later lowers it to 200.
		float bodyTurnSpeed = 240f;

		switch (GameController.difficulty)
		{
			case Difficulty.HARD:
				bodyTurnSpeed *= 2;
				break;
			case Difficulty.PRO:
				bodyTurnSpeed *= 4;
				break;
		}

		// A zero direction keeps the current facing, because LookRotation can't take a zero
		// vector.
		Quaternion desiredBodyRotation = navDirection != Vector3.zero ? Quaternion.LookRotation(navDirection.normalized, Vector3.up) : bodyRotation;

		bool shouldFire = false;

		navAgent.speed = speedMultiplier * RunSpeed() * stutterStepMultiplier;
		if (stutterStepMultiplier != 1) stutterStepMultiplier = Mathf.MoveTowards(stutterStepMultiplier, 1, Time.deltaTime);

		Vector2 fireDirection = Vector2.zero;

		if (aiController.target != null && aiController.target.IsAlive())
		{
			// Perlin noise from 0 to 1 becomes a smoothing speed from 0 to 10, scaled by
			// aimStrength. On MEDIUM, noise of 0.7 gives 7 and snaps to the target, while 0.3
			// gives 3 and lerps by 3 times deltaTime.
			smoothSpeed = Mathf.Lerp(0, 10, Mathf.InverseLerp(0f, 1f, Mathf.PerlinNoise(smoothPerlinOffset, Time.time + smoothTimeOffset)));
			smoothSpeed *= aimStrength;

			if(smoothSpeed >= 6)
			{
				smoothedTarget = aiController.target.transform.position;
			}
			else
			{
				smoothedTarget = Vector3.Lerp(smoothedTarget, aiController.target.transform.position, smoothSpeed * Time.deltaTime);
			}

			Vector3 targetDirection = aiController.target.transform.position - transform.position;
			Vector3 fireDirectionRotationTarget = (smoothedTarget - transform.position);

			// The length is taken before y is zeroed, so the range check uses full 3D distance
			// while the sight ray stays level.
			float targetMagnitude = targetDirection.magnitude;
			targetDirection.y = 0;

			if (targetMagnitude < range)
			{
				// Casts from half a unit up toward the target. A hit on the masked layers means
				// the line of sight is blocked.
				if (!Physics.Raycast(transform.position + (Vector3.up * 0.5f), targetDirection.normalized, targetMagnitude, 1024))
				{
					// Aims at the smoothed point rather than the target itself, so lag in the aim
					// shows up as misses.
					fireDirection = new Vector2(fireDirectionRotationTarget.x, fireDirectionRotationTarget.z).normalized;
					
					navAgent.speed = walkSpeed;
					desiredBodyRotation = fireDirectionRotationTarget != Vector3.zero ? Quaternion.LookRotation(fireDirectionRotationTarget.normalized, Vector3.up) : bodyRotation;
					bodyTurnSpeed = 200;

					aimIsBroken = false;
					if(aiController != null) lastAimBreakTarget = aiController.target;
				}
				else
				{
					//If we are targeting a real person
					if(aiController != null && aiController.target != null && aiController.target.AiPhotonViewId() < 0)
					{
						//If the target hasn't changed
						if (aiController.target == lastAimBreakTarget)
						{
							//And if we didn't lose aim previously
							if (!aimIsBroken)
							{
								// Counts each change from clear sight to blocked while the same
								// human stays the target. Blocked frames in a row count once
								// because aimIsBroken stays true. The third change triggers
								// Berzerk and resets the count.
								numAimBreaks++;
								if (numAimBreaks >= 3)
								{
									if (aiController != null) aiController.Berzerk();
									numAimBreaks = 0;
								}
							}
						}
						else
						{
							lastAimBreakTarget = aiController.target;
						}
						
						aimIsBroken = true;
					}
					else
					{
						//No longer targeting a real person, so don't need to track aim
						lastAimBreakTarget = null;
						numAimBreaks = 0;
					}
				}
			}

			shouldFire = true;
		}
		else
		{
			// With no living target, the aim point drifts along with movement.
			smoothedTarget = smoothedTarget + navDirection;
		}
		
		if(Time.time < pauseFiringUntil)
		{
			fireDirection = Vector2.zero;
		}

		// The first frame with a direction while Violent records fireIntentStart. The effect
		// starts by RPC once fireDelay has passed; on MEDIUM that is just over 1 second. Losing
		// the direction or the violence resets the intent and stops a playing effect.
		if (fireDirection != Vector2.zero && Violent())
		{
			if(fireIntentStart == -1)
			{
				fireIntentStart = Time.time;
			}

			if (Time.time > fireIntentStart + fireDelay)
			{
				if (!fireEffect.IsPlaying())
				{
					photonView.RPC("StartFireEffect", PhotonTargets.All);
				}

				TryThrowGrenade();
			}

			lastAim = Time.time;
		}
		else if (fireEffect.IsPlaying())
		{
			fireIntentStart = -1;
			photonView.RPC("StopFireEffect", PhotonTargets.All);
		}
		else if(fireIntentStart != -1)
		{
			fireIntentStart = -1;
		}

		if(fireIntentStart != -1)
		{
			bodyTurnSpeed = 200;
		}

		if (navAgent.isOnOffMeshLink)
		{
			if(cancelOffMeshLink)
			{
				// A destination set while on the link moves the agent off the link to the current
				// position.
				navAgent.Warp(transform.position);
				cancelOffMeshLink = false;
			}
			else
			{
				if (navAgent.currentOffMeshLinkData.activated)
				{
					transform.position = nextPosition;
					// MoveTowards returns the exact end point once it is within one step, so this
					// equality check does fire and completes the link.
					if (transform.position == navAgent.currentOffMeshLinkData.endPos)
					{
						navAgent.CompleteOffMeshLink();
					}
				}
				else
				{
					transform.position = nextPosition;
					if (transform.position == lastOffMeshEndPos)
					{
						navAgent.CompleteOffMeshLink();
					}
				}
			}
		}
		else
		{
			transform.position = nextPosition;
			cancelOffMeshLink = false;
		}

		// Turns at up to bodyTurnSpeed degrees per second.
		bodyRotation = Quaternion.RotateTowards(bodyRotation, desiredBodyRotation, Time.deltaTime * bodyTurnSpeed);
		// Speed comes from how far the transform moved this frame.
		moveVelocity = (transform.position - lastAiPosition) / Time.deltaTime;
	}

	protected override void PosePlayer()
	{
		// Runs on every client. Horizontal movement under 0.01 counts as standing, and the
		// smoothed direction moves 20% toward the new one each frame.
		Vector3 moveDirect = transform.position - lastPos;
		moveDirect.y = 0;
		if (moveDirect.magnitude < 0.01f) moveDirect = Vector3.zero;
		moveDirection = Vector3.Lerp(moveDirection, moveDirect, 0.2f);

		//Only set the pivot rotation on AI that I control
		if (photonView.isMine && body != null && body.bodyPivot != null) body.bodyPivot.rotation = bodyRotation;
		
		//Cancel head pivot
		if(body != null && body.headPivot != null) body.headPivot.localRotation = Quaternion.identity;

		if (moveDirect != Vector3.zero)
		{
			if(body != null && body.bodyPivot != null) targetLegDirection = ComputeLegDirection(moveDirection, body.bodyPivot.forward);
		}
		else
		{
			// While standing, the idle animation depends on whether the fire effect is playing,
			// and the legs turn to match the body.
			if (fireEffect.IsPlaying())
			{
				AnimTransition(AnimationState.IDLE_SHOOT);
			}
			else
			{
				AnimTransition(AnimationState.IDLE);
			}

			if(body != null && body.bodyPivot != null) targetLegDirection = body.bodyPivot.forward;
		}

		// Moves the legs' forward vector toward the target direction by at most 40 units per
		// second.
		if(body != null && body.legsPivot != null) body.legsPivot.forward = Vector3.MoveTowards(body.legsPivot.forward, targetLegDirection, 40f * Time.deltaTime);

		lastPos = transform.position;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// Guards against MatchManager.Instance() being null when the AI is destroyed.
		if(MatchManager.Instance() != null) MatchManager.Instance().OnAILeft(this);
	}

	#region ExtraAIStuff
	/// <summary>
	/// On HARD, with a threshold of 0.8, the AI wants to heal once healthTarget is 0.8 or lower,
	/// but only if it has health packs.
	/// </summary>
	public bool ShouldHeal()
	{
		return healthTarget <= healThreshold && healthPacks > 0;
	}

	private Vector3 lastOffMeshEndPos;

	/// <summary>
	/// Returns false if any rifle, shotgun or SMG is held with ammo. The pistol alone counts as
	/// needing a gun.
	/// </summary>
	public bool NeedsGun()
	{
		if (rifleDescriptor != null && rifleAmmo > 0) return false;
		if (shotgunDescriptor != null && shotgunAmmo > 0) return false;
		if (smgDescriptor != null && smgAmmo > 0) return false;
		return true;
	}

	/// <summary>
	/// Returns true only for an SMG, shotgun or rifle type the AI doesn't hold. Ammo is ignored,
	/// and every other type returns false.
	/// </summary>
	public bool NeedsGunType(Gun.Type gunType)
	{
		switch(gunType)
		{
			case Gun.Type.SMG:
				if (smgDescriptor == null) return true;
				break;
			case Gun.Type.SHOTGUN:
				if (shotgunDescriptor == null) return true;
				break;
			case Gun.Type.RIFLE:
				if (rifleDescriptor == null) return true;
				break;
			default:
				break;
		}

		return false;
	}

	/// <summary>
	/// Returns true if any gun pickup in the crate is a type NeedsGunType reports as missing. A
	/// null crate returns false.
	/// </summary>
	public bool NeedsGunFromCrate(CratePickup crate)
	{
		if(crate == null)
		{
			return false;
		}

		foreach(WorldPickup contained in crate.contents)
		{
			GunPickup gunPickup = contained as GunPickup;
			if(gunPickup != null && NeedsGunType(gunPickup.GetGunType()))
			{
				return true;
			}
		}

		return false;
	}

	public override void InformOfAttackedTeammate(NetworkedPlayer attacker)
	{
		if (aiController != null)
		{
			aiController.TeammateHit(attacker);
		}
	}

	public override void InformOfAttackingTeammate(NetworkedPlayer target)
	{
		if(aiController != null)
		{
			aiController.TeammateAttacking(target);
		}
	}

	private Vector3 lastAiPosition;

	private NavMeshHit surfaceHit;

	private float smoothSpeed;
	/// <summary>
	/// Random per-AI offsets into the Perlin noise, so each AI's aim wobbles differently.
	/// AIMovement picks them the first time it needs them.
	/// </summary>
	private float smoothTimeOffset;
	private float smoothPerlinOffset;

	/// <summary>
	/// Multiplies the noise-driven smoothing speed. Start sets it per difficulty.
	/// </summary>
	private float aimStrength = 1f;

	/// <summary>
	/// Aim-break tracking for human targets: the target being tracked, how many times sight was
	/// lost, and whether sight is lost right now.
	/// </summary>
	private NetworkedPlayer lastAimBreakTarget;
	private int numAimBreaks = 0;
	private bool aimIsBroken = false;
	#endregion
}
