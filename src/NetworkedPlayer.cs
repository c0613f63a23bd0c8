/*
 * Drives one player avatar, human or AI, in a Photon match. The owning client reads input, moves
 * the avatar on the navmesh, applies zone and hit damage, and manages guns, clothing, ammo and
 * consumables. Every other client follows the owner's position, rotation, health, ammo and team
 * through OnPhotonSerializeView, and mirrors the owner's actions through RPCs. Create sets up the
 * local human and sends a buffered SetUpPlayer that builds the body on every client; Start
 * registers each instance with MatchManager and a static PhotonView table; Spawn or SpawnRPC later
 * places the player and shows it. Picked-up items are kept as descriptors and pickup view ids, so
 * surplus items can be dropped back through the master client and, on Die, the whole inventory can
 * go into the player's crate. Static fields such as myPlayer, observerPlayer and the PhotonView
 * table are shared by every instance, and many branches test photonView.isMine together with
 * AiPhotonViewId() < 0 so they act only for the local human.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.AI;

public class NetworkedPlayer : Photon.PunBehaviour
{
    protected PhotonPlayer leaderPhotonPlayer_last;

    public static PhotonPlayer leaderPhotonPlayer = null;
    public static int leaderAiPhotonViewId = -2;
    protected int leaderAiPhotonViewId_last = -2;

    /// <summary>
    /// Runs when the team RPC arrives, and also directly from OnPhotonSerializeView when a new
    /// non-negative team id is read. Besides storing the id, an AI is moved next to a human
    /// teammate through MatchManager, and the local player's id is copied into the static myTeam.
    /// </summary>
    [PunRPC]
    protected void AssignTeam(int teamId)
    {
        UnityEngine.Debug.LogErrorFormat("Assigning {0} to team {1}", name, teamId);

        this.teamId = teamId;

        if (this is AIPlayer)
        {
            MatchManager.Instance().PlaceAINearHumanTeammate(this);
        }

        if (this == myPlayer)
        {
            myTeam = teamId;
        }
    }

    /// <summary>
    /// Moves RoofTrigger state from the current observer to np by calling the triggers' exit and
    /// enter handlers directly, because no collider moves when the observed player changes. With np
    /// null, the old observer still gets its exit calls, but observerPlayer and observerTransform
    /// keep pointing at it.
    /// </summary>
    public static void SetObserver(NetworkedPlayer np)
    {
        if (observerPlayer != null)
        {
            CapsuleCollider cc = observerPlayer.GetComponent<CapsuleCollider>();
            // The sphere starts 5 units above the capsule and sweeps 10 units down with the
            // capsule's radius. It therefore finds RoofTrigger-layer colliders within about 5
            // units above or below the player. QueryTriggerInteraction.Collide makes trigger
            // colliders count as hits.
            foreach (RaycastHit hit in Physics.SphereCastAll(cc.transform.position + Vector3.up * 5f, cc.radius, Vector3.down, 10f, 1 << LayerMask.NameToLayer("RoofTrigger"), QueryTriggerInteraction.Collide))
            {
                RoofTrigger rt = hit.collider.GetComponent<RoofTrigger>();
                if (rt != null)
                {
                    rt.OnTriggerExit(cc);
                }
            }
        }

        if (np == null)
        {
            return;
        }

        observerPlayer = np;
        observerTransform = np.transform;

        CapsuleCollider other = np.GetComponent<CapsuleCollider>();
        foreach (RaycastHit hit in Physics.SphereCastAll(other.transform.position + Vector3.up * 5f, other.radius, Vector3.down, 10f, 1 << LayerMask.NameToLayer("RoofTrigger"), QueryTriggerInteraction.Collide))
        {
            RoofTrigger rt = hit.collider.GetComponent<RoofTrigger>();
            if (rt != null)
            {
                rt.OnTriggerEnter(other);
            }
        }
    }

    /// <summary>
    /// Looks the player up in the static table filled in Start and emptied in OnDestroy. Returns
    /// false for a view whose player has not started yet or has been destroyed.
    /// </summary>
    public static bool TryGetFromPhotonView(PhotonView view, out NetworkedPlayer player)
    {
        return photonViewDictionary.TryGetValue(view, out player);
    }

    /// <summary>
    /// Registers every collider under this player with ColliderDictionaryManager. Physics queries
    /// that return only colliders, such as the grenade and aim-assist overlaps, can then map a hit
    /// back to its player with TryGet. AI players are registered under both NetworkedPlayer and
    /// AIPlayer. Called at the end of SetUpPlayer, once the body and its colliders exist.
    /// </summary>
    protected void RegisterColliders()
    {
        ColliderDictionaryManager cdm = ColliderDictionaryManager.Instance;
        foreach (Collider c in colliders)
        {
            cdm.Register<NetworkedPlayer>(c, this);
            if (this is AIPlayer)
            {
                cdm.Register<AIPlayer>(c, (AIPlayer)this);
            }
        }
    }

    /// <summary>
    /// Mirror of RegisterColliders, run from OnDestroy. Only in the editor are a missing manager or
    /// an already destroyed collider skipped; in a build every call is made unconditionally.
    /// </summary>
    protected void DeregisterColliders()
    {
        ColliderDictionaryManager cdm = ColliderDictionaryManager.Instance;
        foreach (Collider c in colliders)
        {
            if (Application.isEditor && (cdm == null || c == null))
            {
                continue;
            }
            cdm.Deregister<NetworkedPlayer>(c);
            if (this is AIPlayer)
            {
                cdm.Deregister<AIPlayer>(c);
            }
        }
    }

    /// <summary>
    /// Cached on first read and never refreshed; the array includes colliders on inactive children.
    /// Colliders parented later are not in the array. In SetUpPlayer the body is parented before
    /// Hide or RegisterColliders reads it.
    /// </summary>
    public Collider[] colliders
    {
        get
        {
            if (_colliders == null)
            {
                _colliders = GetComponentsInChildren<Collider>(true);
            }
            return _colliders;
        }
    }

    /// <summary>
    /// Static entry point for the local human. The position is kept in mySpawnPosition for Spawn
    /// and copied to myPlayer.nextSpawnPosition so it reaches other clients through serialization;
    /// then the AIs are told about it. myPlayer must already have been set by Create.
    /// </summary>
    public static void SetMySpawnPosition(Vector3 pos)
    {
        mySpawnPosition = pos;
        myPlayer.nextSpawnPosition = pos;
        MatchManager.Instance().InformAIsOfSpawnChange(myPlayer);
    }

    /// <summary>
    /// Only stores the value. Unlike SetMySpawnPosition, it neither touches the static spawn nor
    /// informs AIs. Spawn uses it for players other than the local human, and the owner's
    /// serialization sends it to other clients.
    /// </summary>
    public void SetSpawnPosition(Vector3 pos)
    {
        nextSpawnPosition = pos;
    }

    public WeaponType weaponType;
    private float lastHitTime;
    public int teamId = -1;
    /// <summary>
    /// health is the value shown and synced; healthTarget is where it is heading. Damage lowers
    /// both by the same amount, a health pack raises only healthTarget, and ProcessHealth moves
    /// health toward healthTarget at 0.028 per second.
    /// </summary>
    public float health = 1f;
    public float healthTarget = 1f;
    public float maxHealth = 1f;
    [HideInInspector]
    public float closestSqDistToRealPlayer;

    /// <summary>
    /// Player whose position the RoofTrigger handling follows; set only through SetObserver.
    /// </summary>
    public static NetworkedPlayer observerPlayer = null;
    public static Transform observerTransform;

    /// <summary>
    /// The local human's player, set in Create when the view is owned; many checks compare against
    /// it. The two descriptor arrays are snapshots of its loadout, taken in Die and cleared in
    /// Create.
    /// </summary>
    public static NetworkedPlayer myPlayer = null;
    public static Clothing.ClothingComboDescriptor[] myClothingDescriptors = null;
    public static Gun.GunDescriptor[] myGunDescriptors = null;

    private CratePickup crate = null;
    private Collider[] _colliders;
    /// <summary>
    /// Static and shared by all instances, keyed by PhotonView. Filled in Start and cleaned in
    /// OnDestroy.
    /// </summary>
    protected static Dictionary<PhotonView, NetworkedPlayer> photonViewDictionary = new Dictionary<PhotonView, NetworkedPlayer>();

    [SerializeField]
    private LayerMask grenadeTargetMask;
    [SerializeField]
    private LayerMask aimAssistBlockMask;
    [SerializeField]
    private GameObject spawnEffect;
    /// <summary>
    /// Current run speed. SlowRunSpeed cuts it on each hit and UpdateRunSpeed eases it back to
    /// runSpeed; Awake starts it at runSpeed.
    /// </summary>
    protected float modifiedRunSpeed;

    /// <summary>
    /// Spawn point of the local human, read in Spawn; every other player spawns at
    /// nextSpawnPosition.
    /// </summary>
    private static Vector3 mySpawnPosition = Vector3.zero;

    [SerializeField]
    private GameObject aimIndicator;
    [SerializeField]
    private GameObject aimLine;
    [SerializeField]
    protected SphereCollider sphereCollider;
    [SerializeField]
    protected FireEffect fireEffect;
    [SerializeField]
    private HealthBar healthBar;
    [SerializeField]
    private Animator HealthUI;
    [SerializeField]
    protected float walkSpeed = 1.5f;
    [SerializeField]
    protected float runSpeed = 3.0f;

    /// <summary>
    /// Descriptor of the gun in hand. Each type slot below holds the owned gun of that type, or
    /// null.
    /// </summary>
    protected Gun.GunDescriptor currentGunDescriptor = null;
    protected Gun.GunDescriptor pistolDescriptor = Gun.DefaultDescriptor(); // This one does not get null'd because it is the player's default gun
    protected Gun.GunDescriptor smgDescriptor = null;
    /// <summary>
    /// Ammo counts per gun type. UpdateAmmoCapacities replaces the capacity fields below with the
    /// equipped descriptor's capacity. Counts are clamped to capacity plus bonus capacity when ammo
    /// is given or when capacity drops.
    /// </summary>
    protected int smgAmmo = 90;

    protected Gun.GunDescriptor rifleDescriptor = null;
    protected Gun.GunDescriptor shotgunDescriptor = null;
    protected int shotgunAmmo = 6;
    protected int rifleAmmo = 45;

    private int smgCapacity = 90;
    private int shotgunCapacity = 12;
    private int rifleCapacity = 45;
    /// <summary>
    /// Consumable capacities are recomputed as 1 plus the backpack's stats in
    /// UpdateConsumableCapacities.
    /// </summary>
    private int healthPackCapacity = 1;
    private int grenadeCapacity = 1;

    /// <summary>
    /// Equipped clothing per slot, or null. The backpack counts toward capacities but not toward
    /// armor, speed or visibility, and it is left out of ClothingDescriptors.
    /// </summary>
    private Clothing.ClothingComboDescriptor headDescriptor = null;
    private Clothing.ClothingComboDescriptor faceDescriptor = null;
    private Clothing.ClothingComboDescriptor bodyDescriptor = null;
    private Clothing.ClothingComboDescriptor legsDescriptor = null;
    private Clothing.ClothingComboDescriptor feetDescriptor = null;
    private Clothing.ClothingComboDescriptor backpackDescriptor = null;

    [SerializeField]
    private AudioSource zoneDamageSource;
    [SerializeField]
    private ParticleSystem zoneDamage0;
    [SerializeField]
    private ParticleSystem zoneDamage1;
    [SerializeField]
    private ParticleSystem zoneDamage2;

    protected string headId = string.Empty;
    private float initialRegenWait = 4;

    [SerializeField]
    private AudioSource zoneAudio;

    /// <summary>
    /// Extra ammo room granted by clothing capacity stats; kept at zero for a gun type that is not
    /// held.
    /// </summary>
    private int smgBonusCapacity = 0;
    private int shotgunBonusCapacity = 0;
    private int rifleBonusCapacity = 0;
    /// <summary>
    /// Held counts. Each item taken from the world also adds its pickup view id to healthPickupIds
    /// or grenadePickupIds.
    /// </summary>
    protected int healthPacks = 0;
    protected int grenades = 0;

    /// <summary>
    /// Serialized with JsonUtility into the argument of the buffered SetUpPlayer RPC. name is read
    /// only for AI players; humans take the owner's NickName.
    /// </summary>
    [System.Serializable]
    public class PlayerSetupInfo
    {
        public string headId;
        public string[] baseClothingIds;
        public string name;
    }

    /// <summary>
    /// Movement direction smoothed across frames by PosePlayer and used to choose the leg pose.
    /// </summary>
    protected Vector3 moveDirection = Vector3.zero;
    private Vector3 defaultLocalScale = Vector3.zero;

    /// <summary>
    /// Set from clothing in UpdateClothingStats. Incoming damage is multiplied by 1 -
    /// damageResistance. Movement distance is multiplied by speedMultiplier, which also sets
    /// animator speed. visibilityMultiplier scales the camera field of view and the AR culling.
    /// </summary>
    protected float damageResistance = 0f;
    protected float speedMultiplier = 1f;
    public float visibilityMultiplier = 1f;
    private float baseFov;

    /// <summary>
    /// Photon view ids of the pickups this player has absorbed, so surplus items, or everything
    /// held at death, can be handed back by id. DropExtraAmmo and UpdateConsumableCapacities drop
    /// them, and Die moves them into the crate. One ammo id stands for one AmmoPickup.AmmoAmount
    /// worth of rounds.
    /// </summary>
    private List<int> smgAmmoPickupIds = new List<int>();
    private List<int> shotgunAmmoPickupIds = new List<int>();
    private List<int> rifleAmmoPickupIds = new List<int>();
    private List<int> healthPickupIds = new List<int>();
    private List<int> grenadePickupIds = new List<int>();
    /// <summary>
    /// View id of this player's crate, -1 until RegisterCrate runs; serialized so remote copies
    /// have it too.
    /// </summary>
    private int crateId = -1;

    private float xpMultiplier = 1f;
    protected float range = 10f;

    public bool hasSpawned = false;
    public bool isDead = false;

    /// <summary>
    /// Captured in Create. The hidden scale keeps x and y but has zero z, so shrinking toward it
    /// collapses the indicator along its depth.
    /// </summary>
    private Vector3 aimIndicatorFullScale;
    private Vector3 aimIndicatorHiddenScale;
    private const float aimIndicatorScaleSpeed = 10f;

    /// <summary>
    /// Where this player will spawn. It is serialized to other clients, shown to teammates as a
    /// spawn marker, and used by Spawn and SpawnRPC.
    /// </summary>
    [HideInInspector]
    public Vector3 nextSpawnPosition = Vector3.zero;
    private Vector3 lastHitDirection = Vector3.zero;
    /// <summary>
    /// Together with lastHitReportTime, limits ReportHit to one report per 2 seconds per shooter.
    /// </summary>
    private int lastReportedHittingPlayerId = -1;

    /// <summary>
    /// Filled only on myPlayer through RegisterTeammate, including myPlayer itself, and kept
    /// sorted. A player's index in this list is its slot in the teammate and spawn-marker UI.
    /// </summary>
    private List<NetworkedPlayer> teammates = new List<NetworkedPlayer>();

    protected Body body = null;
    protected Head head = null;

    public class LastingEffect
    {
        public FireEffect.LastingEffectType effectType;
        public int shooterId;
        public int shooterAiPhotonViewId;
        public float timeRemaining;
    }

    /// <summary>
    /// teamId starts at -1, so any negative id means no team yet.
    /// </summary>
    public bool HasTeam()
    {
        return teamId >= 0;
    }

    /// <summary>
    /// Asks the master client, through the arena's view, to make a crate for this player's view id.
    /// Crate() stays null until RegisterCrate has stored an id that resolves. GuaranteeCrate
    /// repeats this request once if nothing has resolved 3 seconds after spawning.
    /// </summary>
    public void MakeCrate()
    {
        Arena.Current().photonView.RPC("MakeCrate", PhotonTargets.MasterClient, new object[] { photonView.viewID });
    }

    /// <summary>
    /// Each value maps to animator triggers in AnimTransition. The last requested value is also
    /// kept for skipping repeated requests.
    /// </summary>
    protected enum AnimationState
    {
        IDLE = 0,
        IDLE_SHOOT = 1,
        WALK_LEFT_SHOOT = 2,
        WALK_RIGHT_SHOOT = 3,
        WALK_FORWARD_SHOOT = 4,
        WALK_BACKWARD_SHOOT = 5,
        RUN = 6,
        THROW = 7,
        PICKUPGUN = 8,
        PICKUPOTHER = 9,
        LANDING = 10,
        HEALING = 11
    }

    /// <summary>
    /// Starts 1000 units up, so the first real nextSpawnPosition always differs from it and gets
    /// shown.
    /// </summary>
    private Vector3 shownSpawn = Vector3.up * 1000f;

    /// <summary>
    /// avgDmg decays by this much per second in Update; its value at death scales how fast the
    /// ragdoll is thrown.
    /// </summary>
    protected float dmgFalloff = 0.2f;
    protected Vector3 lastPos;

    /// <summary>
    /// Direction the legs pivot turns toward each frame in PosePlayer.
    /// </summary>
    protected Vector3 targetLegDirection;

    private const string prefabPath = "Prefabs/NetworkedPlayer";

    /// <summary>
    /// Creates the local player over the network and prepares it. The object starts at (0,-100,0)
    /// until Spawn places it, its setup data goes out as a buffered RPC, and the bonus gun and
    /// crate are requested from the master client.
    /// </summary>
    public static NetworkedPlayer Create()
    {
        GameObject player = PhotonNetwork.Instantiate(prefabPath, new Vector3(0, -100, 0), Quaternion.identity, 0);
        NetworkedPlayer np = player.GetComponent<NetworkedPlayer>();
        np.hasSpawned = false;
        np.isDead = false;
        np.fireEffect.isAuthority = true;
        np.aimIndicatorFullScale = np.aimIndicator.transform.localScale;
        np.aimIndicatorHiddenScale = new Vector3(np.aimIndicatorFullScale.x, np.aimIndicatorFullScale.y, 0);


        // The static myPlayer is set only when this client owns the view.
        if (np.photonView.isMine)
        {
            myPlayer = np;
        }

        PlayerSetupInfo psi = new PlayerSetupInfo();

        psi.headId = Head.SelectedHeadId();

        // Only non-empty selections are sent, in the order hat, mask, shirt, pants, shoes;
        // SetUpPlayer rigs them in that order.
        List<string> baseClothingIds = new List<string>();
        string tempId = Clothing.SelectedClothingId(Clothing.Type.HAT);
        if (!string.IsNullOrEmpty(tempId))
        {
            baseClothingIds.Add(tempId);
        }
        tempId = Clothing.SelectedClothingId(Clothing.Type.MASK);
        if (!string.IsNullOrEmpty(tempId))
        {
            baseClothingIds.Add(tempId);
        }
        tempId = Clothing.SelectedClothingId(Clothing.Type.SHIRT);
        if (!string.IsNullOrEmpty(tempId))
        {
            baseClothingIds.Add(tempId);
        }
        tempId = Clothing.SelectedClothingId(Clothing.Type.PANTS);
        if (!string.IsNullOrEmpty(tempId))
        {
            baseClothingIds.Add(tempId);
        }
        tempId = Clothing.SelectedClothingId(Clothing.Type.SHOES);
        if (!string.IsNullOrEmpty(tempId))
        {
            baseClothingIds.Add(tempId);
        }
        psi.baseClothingIds = baseClothingIds.ToArray();

        psi.name = string.Empty;

        string json = JsonUtility.ToJson(psi);
        // AllBuffered runs the setup on every current client and keeps it for clients that join
        // later, so they also build this body. show is false, so the player stays hidden until it
        // spawns. Commands are flushed right away instead of waiting for the regular send.
        np.photonView.RPC("SetUpPlayer", PhotonTargets.AllBuffered, new object[] { json, false });
        PhotonNetwork.SendOutgoingCommands();

        PlayerIndicators.myPlayer = np;
        // Clears the loadout snapshots left from an earlier death.
        myClothingDescriptors = null;
        myGunDescriptors = null;

        // Makes the new player the observed one and updates RoofTrigger state for it.
        NetworkedPlayer.SetObserver(np);

        // request the bonus gun from the server
        if (PlayerPrefs.HasKey("StartBonusDescriptor"))
        {
            // A stored bonus descriptor string is forwarded to the master client with this view
            // id. GuaranteeBonusGun keeps resending it until the gun arrives.
            string descriptorString = PlayerPrefs.GetString("StartBonusDescriptor");
            if (!string.IsNullOrEmpty(descriptorString))
            {
                Arena.Current().photonView.RPC("GiveBonusGun", PhotonTargets.MasterClient, new object[] { descriptorString, np.photonView.viewID });
                np.StartCoroutine(np.GuaranteeBonusGun());

            }

        }

        // Requests the crate that Die later fills with the inventory.
        np.MakeCrate();

        return np;
    }

    /// <summary>
    /// Waits 5 seconds, then resends the GiveBonusGun request every 3 seconds while
    /// receivedBonusGun is false. waitThenEquipGunWithDescriptor sets that flag when a reward
    /// descriptor is equipped with alreadyCarrying false. An empty stored string skips the send,
    /// but the loop keeps polling.
    /// </summary>
    private IEnumerator GuaranteeBonusGun()
    {
        yield return new WaitForSeconds(5.0f);

        while (!receivedBonusGun)
        {
            string descriptorString = PlayerPrefs.GetString("StartBonusDescriptor");
            if (!string.IsNullOrEmpty(descriptorString))
            {
                Arena.Current().photonView.RPC("GiveBonusGun", PhotonTargets.MasterClient, new object[] { descriptorString, photonView.viewID });
            }

            yield return new WaitForSeconds(3.0f);
        }
    }

    /// <summary>
    /// Set once the reward gun has been equipped; Spawn and the gun-equip coroutine read it to
    /// decide when to delete the stored descriptor key.
    /// </summary>
    private bool receivedBonusGun = false;

    /// <summary>
    /// Stores the crate's view id even when its PhotonView cannot be found yet, so Crate() can
    /// resolve it later.
    /// </summary>
    [PunRPC]
    protected void RegisterCrate(int crateId)
    {
        this.crateId = crateId;
        PhotonView crateView = PhotonView.Find(crateId);
        if (crateView != null)
        {
            CratePickup crate = crateView.GetComponent<CratePickup>();
            if (crate != null)
            {
                this.crate = crate;
            }
        }
    }

    /// <summary>
    /// Returns the cached crate, or tries again to resolve crateId. Returns null while the id is -1
    /// or while no matching view with a CratePickup exists on this client.
    /// </summary>
    protected CratePickup Crate()
    {
        if (crate != null)
        {
            return crate;
        }
        if (crateId != -1)
        {
            PhotonView crateView = PhotonView.Find(crateId);
            if (crateView != null)
            {
                CratePickup crate = crateView.GetComponent<CratePickup>();
                if (crate != null)
                {
                    this.crate = crate;
                }
            }
        }

        return crate;
    }

    public string HeadId()
    {
        return headId;
    }

    public float XpMultiplier()
    {
        return xpMultiplier;
    }

    /// <summary>
    /// Returns the AI's own view id for AI players and -1 for humans. The test AiPhotonViewId()
    /// &lt; 0, usually combined with photonView.isMine, picks out the local human. Kill and death
    /// reports attribute AI players to PhotonNetwork.masterClient.
    /// </summary>
    public int AiPhotonViewId()
    {
        return (this is AIPlayer) ? photonView.viewID : -1;
    }

    /// <summary>
    /// A player is alive only between Spawn or SpawnRPC and Die.
    /// </summary>
    public bool IsAlive()
    {
        return hasSpawned && !isDead;
    }

    /// <summary>
    /// Looks up and caches the Head child on the first call. If no head is found, this returns
    /// false.
    /// </summary>
    public bool IsFemale()
    {
        if (head == null)
        {
            head = GetComponentInChildren<Head>();
        }

        return (head != null && !head.male);
    }

    // Use this for initialization
    private void Start()
    {
        // Keep a static collection of NPs with keys based on their PhotonView components to simplify lookup later
        if (!photonViewDictionary.ContainsKey(photonView))
        {
            photonViewDictionary.Add(photonView, this);
        }

        // Every instance, whether local, remote or AI, registers with MatchManager and starts
        // watching for its owner leaving the room.
        MatchManager.Instance().AddNetworkedPlayer(this);
        StartCoroutine(OrphanCheck());

        // tutorial (and class) specific starting actions
        tutorialManager = TutorialManager.Current();

        // initilize ui
        if (photonView.isMine)
        {
            // Consumable counts in the HUD are shown only for the local human.
            if (AiPhotonViewId() < 0)
            {
                UIManager.Instance().UpdateHealthPacks(healthPacks, healthPackCapacity);
                UIManager.Instance().UpdateGrenades(grenades, grenadeCapacity);
            }

            // set up widescreen fov
            if (AiPhotonViewId() < 0)
            {
                // The base field of view falls linearly from 39 on a 4:3 screen to 35 on a 16:9
                // screen and is clamped outside that range. A 1.555 aspect ratio lies halfway and
                // gives 37. UpdateClothingStats later scales this base by visibilityMultiplier.
                baseFov = Mathf.Lerp(35f, 39f, Mathf.InverseLerp(1.77777778f, 1.33333334f, ((float)Screen.width / (float)Screen.height)));
                Camera.main.fieldOfView = baseFov;
            }

            if (AiPhotonViewId() < 0)
            {
                // Only the local human runs the no-spawn timeout.
                StartCoroutine(SpawnOrLeave());
            }
        }

        if (aimLine != null)
        {
            // The aim line starts collapsed to zero depth and inactive; InputMovement grows and
            // enables it while attack input is held.
            aimLine.transform.localScale = new Vector3(1, 1, 0);
            aimLine.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Cached in Start. InputMovement reports movement and shooting to it when it is not null.
    /// </summary>
    private TutorialManager tutorialManager;
    /// <summary>
    /// The running camera-FOV tween; UpdateClothingStats kills it before starting a new one.
    /// </summary>
    private Job wideViewJob;

    /// <summary>
    /// Gives a multiplayer match a deadline for the local human to spawn; rooms for one player, or
    /// no room, skip the check. The wait is the start timer plus 1.5 to 5 seconds taken from
    /// GameController.performanceRating: 4500 or less gives 1.5, 12500 or more gives 5, and 8500
    /// gives 3.25. The wait is extended while matchmaking changed within the last 7 seconds. If the
    /// player still has not spawned, the room is closed, results are shown, a didNotSpawn event is
    /// sent, and the match ends after 1 second with error code 26 passed to the join-fail prompt.
    /// </summary>
    private IEnumerator SpawnOrLeave()
    {
        if (PhotonNetwork.room != null && PhotonNetwork.room.MaxPlayers > 1)
        {
            float lerpTime = Mathf.Lerp(1.5f, 5f, Mathf.InverseLerp(4500f, 12500f, GameController.performanceRating));
            float timeoutTime = Time.time + MatchManager.StartTimerLength() + lerpTime;
            float waitThroughTime = timeoutTime;
            while (Time.time < timeoutTime || Time.time < UIManager.lastMatchmakingChange + 7f)
            {
                yield return new WaitForEndOfFrame();
            }

            while (Time.time < waitThroughTime || Time.time < UIManager.lastMatchmakingChange + 7f)
            {
                yield return new WaitForEndOfFrame();
            }

            if (!hasSpawned)
            {
                if (MatchManager.Instance() != null)
                {
                    MatchManager.Instance().CloseRoom();
                }
                UIManager.Instance().CoverScreen();
                if (MatchManager.Instance().gameType == GameType.SOLO)
                {
                    MenuMatchOverMP.Instance().Populate(MatchManager.Instance().RemainingPlayers(), MatchManager.Instance().TotalPlayers());
                }
                else
                {
                    MenuMatchOverMP.Instance().Populate(MatchManager.Instance().RemainingTeams(), MatchManager.Instance().Totalteams());
                }
                Analytics.CustomEvent("didNotSpawn");
                StartCoroutine(WaitThenEndGame(1, 26));
            }
        }

    }

    /// <summary>
    /// Every 3 seconds, confirms that this view's owner is still in PhotonNetwork.playerList. Once
    /// the owner is gone, or the view or its owner becomes null, the loop ends and the player is
    /// hidden, not destroyed.
    /// </summary>
    private IEnumerator OrphanCheck()
    {
        while (photonView != null && photonView.owner != null)
        {
            bool inRoom = false;
            PhotonPlayer[] playerList = PhotonNetwork.playerList;
            for (int i = 0; i < playerList.Length; i++)
            {
                PhotonPlayer pp = playerList[i];
                if (pp == photonView.owner)
                {
                    inRoom = true;
                    break;
                }
            }

            if (!inRoom)
            {
                break;
            }

            yield return new WaitForSeconds(3f);
        }

        Hide();
    }

    /// <summary>
    /// Tweens the main camera toward baseFov times multiplier, covering 3 × deltaTime of the
    /// remaining gap each frame. With baseFov 35 and multiplier 1.2, the target is 42.
    /// Arrow.FixScreenPositioning is called on every step as the projection changes.
    /// </summary>
    private IEnumerator ChangeCameraFov(float multiplier)
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            yield break;
        }

        float change = baseFov * multiplier;

        while (cam != null && cam.fieldOfView != change)
        {
            cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, change, 3f * Time.deltaTime);
            if (Arrow.Instance() != null)
            {
                Arrow.Instance().FixScreenPositioning();
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Runs on every client, and on later joiners through the buffer. The JSON gives the head id
    /// and, for AIs, the display name; humans take the owner's NickName. The method then builds
    /// head and body and parents them and the fire effect under this player. After that it rigs
    /// each clothing id, equips the pistol, hides the player unless show is true, refreshes the
    /// player list and registers the colliders. If psi is null, the body is still built with the
    /// current headId and no clothing.
    /// </summary>
    [PunRPC]
    protected void SetUpPlayer(string jsonSetup, bool show)
    {
        PlayerSetupInfo psi = JsonUtility.FromJson<PlayerSetupInfo>(jsonSetup);
        if (psi != null)
        {
            headId = psi.headId;
            if (photonView.isMine && AiPhotonViewId() < 0)
            {
                // The local human's head id is also kept in the static staticHeadId.
                staticHeadId = headId;
            }

            if (this is AIPlayer)
            {
                ((AIPlayer)this).fakeName = psi.name;
                name = psi.name;
            }
            else
            {
                name = photonView.owner.NickName;
            }
        }

        Head newHead = Head.Create(headId);
        body = Body.Create(newHead.male);
        body.RigHead(newHead);
        body.transform.position = transform.position;
        body.transform.parent = transform;
        // The fire effect moves under the body pivot so it turns with the aim.
        fireEffect.transform.parent = body.bodyPivot;
        rightArmTransform = body.RightArmPivot();

        if (psi != null)
        {
            foreach (string clothingId in psi.baseClothingIds)
            {
                Clothing clothing = PrefabFactory.Instance().CreateClothingPrefab(clothingId).GetComponent<Clothing>();
                if (clothing != null)
                {
                    body.RigClothing(clothing, true, true);
                }
            }
        }

        body.RigAimUpPivot();
        // alreadyCarrying true means nothing is dropped. Because body is already set, the equip
        // coroutine runs to completion inside this call, so the pistol exists before Hide below
        // disables renderers.
        equipGunWithDescriptor(pistolDescriptor, true);

        if (!show)
        {
            Hide();
        }

        if (UIManager.Instance() != null)
        {
            UIManager.Instance().RefreshPlayerList(MatchManager.Instance().ScoresList());
        }

        if (body != null)
        {
            fireEffect.SetAttackOrigin(body.attackTransform);
        }

        RegisterColliders();
    }

    public Body GetBody()
    {
        return body;
    }

    /// <summary>
    /// Spawn sends SpawnRPC unbuffered to the others, so a player who joins later gets a live
    /// player's position, body rotation and weapon type here, addressed to the newcomer alone.
    /// </summary>
    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        if (hasSpawned && !isDead)
        {
            photonView.RPC("SpawnRPC", newPlayer, new object[] { transform.position, (body != null && body.bodyPivot != null) ? body.bodyPivot.rotation : Quaternion.identity });
            photonView.RPC("SetWeaponType", newPlayer, new object[] { (int)weaponType });
            PhotonNetwork.SendOutgoingCommands();
        }
    }

    /// <summary>
    /// Fades the source to silence at 1 volume unit per second, so full volume takes one second,
    /// then stops it. Does nothing for a null or silent source.
    /// </summary>
    private IEnumerator StopAudioSource(AudioSource source)
    {
        if (source == null || !source.isPlaying)
        {
            yield break;
        }

        while (source != null && source.volume > 0f)
        {
            source.volume = Mathf.MoveTowards(source.volume, 0f, 1f * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }

        if (source != null)
        {
            source.Stop();
        }
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        // These two run every frame regardless of IsAlive, so team registration and teammates'
        // spawn markers work before spawning.
        TryRegisterAsMyTeammate();
        TryShowTeamSpawn();

        if (!IsAlive())
        {
            return;
        }

        if (photonView.isMine)
        {
            // avgDmg is a decaying sum of recent damage. At 0.2 per second, 0.5 of damage drains
            // away in 2.5 seconds.
            avgDmg = Mathf.MoveTowards(avgDmg, 0, dmgFalloff * Time.deltaTime);

            // On the owner, speed recovery runs first so this frame's movement uses it; zone
            // damage, input movement and healing follow. Remote copies instead follow the synced
            // position.
            UpdateRunSpeed();
            ProcessPlayArea();
            InputMovement();
            ProcessHealth();
        }
        else
        {
            SyncedMovement();
        }
        // Posing and the aim-up check run for every live instance and are driven by observed
        // movement, not input.
        PosePlayer();
        AimUpOrDown();
    }

    /// <summary>
    /// Uses a pack only when health and healthTarget are both below 1, a pack is held, and the
    /// PickingUp flag is clear. The heal raises healthTarget by the server setting, capped at 1.
    /// ProcessHealth then lifts health at 0.028 per second, so a heal of 0.28 shows fully over 10
    /// seconds.
    /// </summary>
    public bool UseHealth()
    {
        if (health < 1.0f && healthTarget < 1.0f && healthPacks > 0 && (!animator.GetBool("PickingUp")))
        {
            // The heal animation plays on all clients.
            photonView.RPC("HealingAnim", PhotonTargets.All);
            healthTarget = Mathf.Clamp01(healthTarget + ServerSideSettings.CurrentSettings().healAmount);
            healthPacks--;
            if (photonView.isMine && AiPhotonViewId() < 0)
            {
                UIManager.Instance().UpdateHealthPacks(healthPacks, healthPackCapacity);
                UIManager.Instance().DidChangeHealthPickups(healthPacks);

                MissionsManager.Instance().ProgressMissions(MissionGoal.HEALS, 1);
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    private float lastThrow = 0;
    /// <summary>
    /// Reused buffer for the grenade targeting overlap.
    /// </summary>
    private Collider[] grenadeOverlapColliders = new Collider[10];

    /// <summary>
    /// Throws only when a grenade is held and more than 1 second has passed since the last throw.
    /// The animation RPC and the count change happen now; the grenade itself leaves 0.3 seconds
    /// later in ThrowGrenade.
    /// </summary>
    public bool UseGrenade()
    {
        if (grenades > 0)
        {
            if (Time.time - lastThrow > 1f)
            {
                photonView.RPC("ThrowGrenadeAnim", PhotonTargets.All);
                StartCoroutine(ThrowGrenade());
                grenades--;
                if (photonView.isMine && AiPhotonViewId() < 0)
                {
                    UIManager.Instance().UpdateGrenades(grenades, grenadeCapacity);
                    UIManager.Instance().DidChangeGrenadePickups(grenades);
                }
                lastThrow = Time.time;
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Human throws aim at the nearest enemy near a point 3 units ahead. AI throws, and throws with
    /// no target, go straight along the body pivot at the full impulse of 8.
    /// </summary>
    private IEnumerator ThrowGrenade()
    {
        yield return new WaitForSeconds(0.3f);
        if (body != null && body.bodyPivot != null)
        {
            Vector3 direction = Vector3.zero;
            if (body != null && body.bodyPivot != null)
            {
                direction = body.bodyPivot.forward;
            }

            Vector3 testPos = transform.position + ((body != null && body.bodyPivot != null) ? body.bodyPivot.forward * 3f : Vector3.zero);

            List<NetworkedPlayer> checkedPlayers = new List<NetworkedPlayer>();
            NetworkedPlayer target = null;
            float mindistance = Mathf.Infinity;
            if (!(this is AIPlayer))
            {
                // Trigger colliders are ignored. The returned count cannot exceed the 10-entry
                // buffer, so at most 10 colliders are examined.
                int numColliders = Physics.OverlapSphereNonAlloc(testPos, 3.5f, grenadeOverlapColliders, grenadeTargetMask, QueryTriggerInteraction.Ignore);
                if (numColliders > grenadeOverlapColliders.Length)
                {
                    numColliders = grenadeOverlapColliders.Length;
                }
                ColliderDictionaryManager cdm = ColliderDictionaryManager.Instance;
                for (int i = 0; i < numColliders; i++)
                {
                    NetworkedPlayer np_found;
                    if (!cdm.TryGet(grenadeOverlapColliders[i], out np_found))
                        continue;

                    // Skips the local human, players already seen through another of their
                    // colliders, and teammates. Distance is measured flat on x and z.
                    if (np_found != null && np_found != NetworkedPlayer.myPlayer && !checkedPlayers.Contains(np_found) && !IsTeammate(np_found))
                    {

                        Vector3 flatOffset = new Vector3(np_found.transform.position.x - transform.position.x, 0, np_found.transform.position.z - transform.position.z);
                        float flatDistance = flatOffset.magnitude;
                        if (flatDistance < mindistance)
                        {
                            target = np_found;
                            mindistance = flatDistance;
                        }
                        checkedPlayers.Add(np_found);
                    }
                }
            }

            float impulse = 8f;
            Vector3 playerVelocityFactor = moveVelocity * 0.5f;
            if (target != null)
            {
                // Leads the target by a quarter second of its velocity and turns the body to face
                // the throw.
                direction = new Vector3(target.transform.position.x - transform.position.x + (target.moveVelocity.x*0.25f), 0, target.transform.position.z - transform.position.z + (target.moveVelocity.z*0.25f));
                direction = direction.normalized;

                // Throw strength scales with distance: 1.5 units or less gives 0, 6 or more gives
                // 8, and 3.75 gives 4.
                impulse = Mathf.Lerp(0, 8f, Mathf.InverseLerp(1.5f, 6f, Vector3.Distance(transform.position, target.transform.position)));
                if (body != null && body.bodyPivot != null)
                {
                    body.bodyPivot.forward = direction;
                }
            }

            // The grenade appears 1 unit up, 0.5 units along the throw and 0.6 units to the body's
            // left. Its launch velocity adds 4 units upward and half of this player's velocity.
            Grenade g = PhotonNetwork.Instantiate("Prefabs/Grenade", transform.position + Vector3.up + direction * 0.5f - body.bodyPivot.right * 0.6f, UnityEngine.Random.rotation, 0).GetComponent<Grenade>();
            g.Throw(g.transform.position, direction * impulse + Vector3.up * 4f + playerVelocityFactor, this);
        }
    }

    /// <summary>
    /// Moves health toward healthTarget by 0.028 per second in either direction; climbing from 0 to
    /// 1 takes about 36 seconds.
    /// </summary>
    protected void ProcessHealth()
    {
        if (health != healthTarget)
        {
            health = Mathf.MoveTowards(health, healthTarget, 0.028f * Time.deltaTime);
        }
    }

    private float nextPlayAreaProcess = 0;
    private float zoneDamageVolumeTarget = 0;
    private const float zoneDamageCheckPeriod_me = 0.5f;
    private const float zoneDamageCheckPeriod_them = 1f;
    /// <summary>
    /// Seconds between zone checks: 0.5 for the local human, 1 for every other instance.
    /// </summary>
    private float zoneDamageCheckPeriod;
    /// <summary>
    /// Out-of-zone flags are compared between checks, so the effect RPC goes out only when the
    /// state changes.
    /// </summary>
    private bool isOutOfZone = false;
    private bool wasOutOfZone = false;
    private float zoneAudioTargetVolume = 0;

    /// <summary>
    /// Plays one of three particle effects for severity 0, 1 or 2 and stops the other two. -1 stops
    /// all three, and any other value changes nothing. When the AR culling test fails for this
    /// position, all three stop whatever the severity.
    /// </summary>
    [PunRPC]
    protected void PlayOutOfZoneEffect(int severity)
    {
        if (!PlayAreaWall.Instance().ArCullTest(transform.position))
        {
            zoneDamage0.Stop();
            zoneDamage1.Stop();
            zoneDamage2.Stop();
            return;
        }
        switch (severity)
        {
            case 0:
                zoneDamage0.Play();
                zoneDamage1.Stop();
                zoneDamage2.Stop();
                break;
            case 1:
                zoneDamage0.Stop();
                zoneDamage1.Play();
                zoneDamage2.Stop();
                break;
            case 2:
                zoneDamage0.Stop();
                zoneDamage1.Stop();
                zoneDamage2.Play();
                break;
            case -1:
                zoneDamage0.Stop();
                zoneDamage1.Stop();
                zoneDamage2.Stop();
                break;
        }
    }

    /// <summary>
    /// Runs for every owned instance each frame. For the local human it first eases the zone audio
    /// toward its target volume and starts or stops the source. Then, once per check period, it
    /// applies zone damage, kills the player when health reaches zero, and sends the zone effect
    /// when the player crosses the boundary.
    /// </summary>
    protected void ProcessPlayArea()
    {
        if (photonView.isMine && AiPhotonViewId() < 0)
        {
            if (zoneAudio.volume != zoneAudioTargetVolume)
            {
                zoneAudio.volume = Mathf.Lerp(zoneAudio.volume, zoneAudioTargetVolume, aimIndicatorScaleSpeed * Time.deltaTime);
            }
            if (zoneAudio.volume > 0 && !zoneAudio.isPlaying)
            {
                zoneAudio.Play();
            }
            else if (zoneAudio.volume == 0 && zoneAudio.isPlaying)
            {
                zoneAudio.Stop();
            }
        }



        if (photonView.isMine && AiPhotonViewId() < 0)
        {
            zoneDamageCheckPeriod = zoneDamageCheckPeriod_me;
        }
        else
        {
            zoneDamageCheckPeriod = zoneDamageCheckPeriod_them;
        }

        if (Time.time >= nextPlayAreaProcess)
        {
            float zoneDamageAmount, zoneVolumeAmount;
            // The amount from DamageAndVolume is scaled by the check period, so the damage per
            // second is the same for both periods. A value of 0.1 costs the local human 0.05 every
            // 0.5 seconds and other instances 0.1 every second. Volume is scaled to 70 percent.
            PlayAreaWall.DamageAndVolume(transform.position, out zoneDamageAmount, out zoneVolumeAmount);
            zoneDamageAmount *= zoneDamageCheckPeriod;
            zoneVolumeAmount *= 0.7f;

            if (photonView.isMine && AiPhotonViewId() < 0 && zoneAudio != null)
            {
                zoneAudioTargetVolume = zoneVolumeAmount;
            }

            if (zoneDamageAmount > 0)
            {
                isOutOfZone = true;
                // Both health values drop together, so a heal in progress keeps its remaining
                // amount.
                health -= zoneDamageAmount;
                healthTarget -= zoneDamageAmount;
                if (health <= 0)
                {
                    health = 0;
                    healthTarget = 0;
                    // Zone deaths send a downward direction and zero damage to Die. The report
                    // names the master client for AI players and the owner for humans.
                    photonView.RPC("Die", PhotonTargets.All, new object[] { Vector3.down, 0f });
                    if (MatchManager.Instance() != null)
                    {
                        MatchManager.Instance().photonView.RPC("ReportBoundsDeath", PhotonTargets.All, new object[] { (AiPhotonViewId() >= 0) ? PhotonNetwork.masterClient : photonView.owner, AiPhotonViewId() });
                    }
                }

                if (photonView.isMine && AiPhotonViewId() < 0)
                {
                    // Damage sound volume: 0 damage per check gives 0.2, 0.2 gives 0.6, and 0.4 or
                    // more gives 1.
                    zoneDamageVolumeTarget = Mathf.Lerp(0.2f, 1f, Mathf.InverseLerp(0f, 0.4f, zoneDamageAmount));
                }
            }
            else
            {
                isOutOfZone = false;
                zoneDamageVolumeTarget = 0;
            }

            nextPlayAreaProcess = Time.time + zoneDamageCheckPeriod;

            // Only the owner sends the effect, and only on entering or leaving. Severity compares
            // damage with 0.2 × period: above two thirds gives 2, above one third gives 1,
            // otherwise 0. For the local human, 0.05 per 0.5-second check gives 0.5 and severity
            // 1. The effect is not re-sent while the player stays outside.
            if (isOutOfZone != wasOutOfZone && photonView.isMine)
            {
                if (isOutOfZone)
                {
                    float lerped = Mathf.InverseLerp(0f, 0.2f * zoneDamageCheckPeriod, zoneDamageAmount);
                    photonView.RPC("PlayOutOfZoneEffect", PhotonTargets.All, ((lerped > 0.66f) ? 2 : ((lerped > 0.33f) ? 1 : 0)));
                }
                else
                {
                    photonView.RPC("PlayOutOfZoneEffect", PhotonTargets.All, -1);
                }
            }
            wasOutOfZone = isOutOfZone;
        }

        // Fades the damage sound toward its target, and starts or stops it as its volume leaves or
        // reaches zero.
        if (zoneDamageSource != null && photonView.isMine && AiPhotonViewId() < 0)
        {
            if (zoneDamageSource.volume != zoneDamageVolumeTarget)
            {
                zoneDamageSource.volume = Mathf.Lerp(zoneDamageSource.volume, zoneDamageVolumeTarget, aimIndicatorScaleSpeed * Time.deltaTime);
            }
            if (zoneDamageSource.volume == 0 && zoneDamageSource.isPlaying)
            {
                zoneDamageSource.Stop();
            }
            else if (zoneDamageSource.volume != 0 && !zoneDamageSource.isPlaying)
            {
                zoneDamageSource.Play();
            }
        }
    }

    /// <summary>
    /// Set each frame by AimUpOrDown.
    /// </summary>
    [HideInInspector] public bool aimingUp = false;
    private int aimUpMask = 0;
    /// <summary>
    /// Raises the arms when an Obstacles-layer collider lies within 1.52 units of the right arm
    /// along the body's facing, and lowers them otherwise. The layer mask is looked up once; 0
    /// means not yet computed.
    /// </summary>
    protected void AimUpOrDown()
    {
        // Aim up and down based upon distance to obstacles
        if (rightArmTransform == null || body == null || body.bodyPivot == null)
        {
            return;
        }

        if (aimUpMask == 0)
        {
            aimUpMask = 1 << LayerMask.NameToLayer("Obstacles");
        }
        if (Physics.Raycast(rightArmTransform.position, body.bodyPivot.transform.forward, 1.52f, aimUpMask))
        {
            aimingUp = true;
            body.AimUp();
        }
        else
        {
            aimingUp = false;
            body.AimDown();
        }
    }

    /// <summary>
    /// Right arm pivot of the body, set in SetUpPlayer. AimUpOrDown does nothing until it exists.
    /// </summary>
    private Transform rightArmTransform = null;
    private bool isHidden = false;
    private float lastStateChange = 0f;

    /// <summary>
    /// Disables the renderers on active children, every cached collider and the health bar. The
    /// object itself stays active, so coroutines and Update keep running.
    /// </summary>
    protected void Hide()
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>())
        {
            r.enabled = false;
        }
        foreach (Collider c in colliders)
        {
            c.enabled = false;
        }
        if (healthBar != null)
        {
            healthBar.Hide();
        }
        isHidden = true;
    }

    /// <summary>
    /// Re-enables renderers, colliders and the health bar; called from Spawn and SpawnRPC.
    /// </summary>
    protected void Show()
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>())
        {
            r.enabled = true;
        }
        foreach (Collider c in colliders)
        {
            c.enabled = true;
        }
        healthBar.Show();
    }

    protected Animator animator;
    protected float nextFire = 0;
    protected const double inputDelay = 0.2;
    /// <summary>
    /// tickRate is the minimum time in seconds between animation state changes in AnimTransition,
    /// unless the change is forced.
    /// </summary>
    protected const double tickRate = 0.1;
    protected float lastUpdate;

    protected float lastAim = 0;
    /// <summary>
    /// For this long after aiming, InputMovement keeps the body rotation mostly on its aim instead
    /// of turning it toward movement.
    /// </summary>
    protected const float aimSmoothTime = 0.5f;

    /// <summary>
    /// Works from the actual change in position since the last frame, so it poses local and remote
    /// players alike. Steps under 0.01 units count as standing still. The direction is smoothed by
    /// 20 percent per frame, the leg target and animation are chosen, and the legs pivot turns
    /// toward the target.
    /// </summary>
    protected virtual void PosePlayer()
    {
        Vector3 moveVec = transform.position - lastPos;
        moveVec.y = 0;

        if (moveVec.magnitude < 0.01f)
        {
            moveVec = Vector3.zero;
        }

        moveDirection = Vector3.Lerp(moveDirection, moveVec, 0.2f);

        if (body != null && body.headPivot != null)
        {
            body.headPivot.localRotation = Quaternion.identity;
        }

        if (moveVec != Vector3.zero)
        {
            if (body != null && body.bodyPivot != null)
            {
                targetLegDirection = ComputeLegDirection(moveDirection, body.bodyPivot.forward);
            }
        }
        else
        {
            if (fireEffect.IsPlaying())
            {
                AnimTransition(AnimationState.IDLE_SHOOT);
            }
            else
            {
                AnimTransition(AnimationState.IDLE);
            }

            if (body != null && body.bodyPivot != null)
            {
                targetLegDirection = body.bodyPivot.forward;
            }
        }

        if (body != null && body.legsPivot != null)
        {
            // MoveTowards on the forward vector moves it up to 40 × deltaTime per frame, about
            // 0.67 at 60 frames per second, so the legs swing round within a few frames.
            body.legsPivot.forward = Vector3.MoveTowards(body.legsPivot.forward, targetLegDirection, 40f * Time.deltaTime);
        }

        lastPos = transform.position;
    }

    /// <summary>
    /// Last requested state. AnimTransition uses it to skip repeats, and ResumeAnimations replays
    /// it.
    /// </summary>
    private AnimationState animationState;

    /// <summary>
    /// Chooses the leg direction and walk animation from the angle between movement and aim. The
    /// cross product of up and aimVec points to the aim's right, so a positive angle means moving
    /// to the right of where the player faces. When not firing, any direction outside the forward
    /// 45 degrees simply runs with the legs along the movement.
    /// </summary>
    protected Vector3 ComputeLegDirection(Vector3 moveVec, Vector3 aimVec)
    {
        Vector3 forwardNormal = aimVec;
        Vector3 leftNormal = Vector3.Cross(Vector3.up, forwardNormal);
        Vector3 intendNormal = moveVec;

        float angle = Vector3.Angle(intendNormal, forwardNormal);
        float sign = Mathf.Sign(Vector3.Dot(intendNormal, leftNormal));
        float signedAngle = sign * angle;

        // Within 45 degrees of the aim, the legs follow the movement; firing picks the
        // forward-shooting walk.
        if ((signedAngle >= -45f) && (signedAngle < 45f))
        {
            if (fireEffect.IsPlaying())
            {
                AnimTransition(AnimationState.WALK_FORWARD_SHOOT);
            }
            else
            {
                AnimTransition(AnimationState.RUN);
            }

            return moveVec;
        }
        else if (fireEffect.IsPlaying())
        {
            // Sideways and backward strafes turn the legs back toward the aim. Aiming north while
            // moving east gives an angle of 90: the right-strafe animation plays and the legs turn
            // 90 degrees from east to face north. Moving backward uses the reverse of the
            // movement.
            if ((signedAngle >= 45f) && (signedAngle <= 135f))
            {
                AnimTransition(AnimationState.WALK_RIGHT_SHOOT);
                return (Quaternion.Euler(new Vector3(0, -90, 0)) * moveVec);
            }
            else if ((signedAngle > 135f) || (signedAngle < -135f))
            {
                AnimTransition(AnimationState.WALK_BACKWARD_SHOOT);
                return -moveVec;
            }
            else if ((signedAngle < -45f) && (signedAngle >= -135f))
            {
                AnimTransition(AnimationState.WALK_LEFT_SHOOT);
                return Quaternion.Euler(new Vector3(0, 90, 0)) * moveVec;
            }
            else
            {
                AnimTransition(AnimationState.RUN);
                return moveVec;
            }
        }

        AnimTransition(AnimationState.RUN);

        return moveVec;
    }

    /// <summary>
    /// Sent to all clients by UseGrenade, so every copy shows the throw.
    /// </summary>
    [PunRPC]
    protected void ThrowGrenadeAnim()
    {
        AnimTransition(AnimationState.THROW);
    }

    /// <summary>
    /// Sent to all clients by UseHealth.
    /// </summary>
    [PunRPC]
    protected void HealingAnim()
    {
        AnimTransition(AnimationState.HEALING);
    }

    /// <summary>
    /// The pickup animations set PickingUp, which freezes movement input and blocks healing until a
    /// shooting, walking or running transition sets it false again.
    /// </summary>
    [PunRPC]
    protected void PickupGunAnim()
    {
        AnimTransition(AnimationState.PICKUPGUN);
    }

    /// <summary>
    /// Same as PickupGunAnim for non-gun pickups.
    /// </summary>
    [PunRPC]
    protected void PickupOtherAnim()
    {
        AnimTransition(AnimationState.PICKUPOTHER);
    }


    /// <summary>
    /// Replays the current state, bypassing both the repeat check and the 0.1-second throttle.
    /// </summary>
    public void ResumeAnimations()
    {
        AnimTransition(animationState, true);
    }

    /// <summary>
    /// A new state is skipped when it equals the current one, or when it comes within tickRate (0.1
    /// s) of the last change, unless forced. A skipped request is dropped, not queued. The animator
    /// is fetched from the body on first use, and the state and time are recorded even when no
    /// animator exists yet.
    /// </summary>
    protected void AnimTransition(AnimationState state, bool force = false)
    {
        if (animationState == state && !force)
        {
            return;
        }

        if (Time.time - lastStateChange < tickRate && !force)
        {
            return;
        }

        if (animator == null && body != null)
        {
            animator = body.GetComponent<Animator>();
        }

        if (animator != null)
        {
            switch (state)
            {
                case AnimationState.IDLE:
                    animator.SetTrigger("idle");
                    break;
                case AnimationState.IDLE_SHOOT:
                    // Shooting, walking and running states clear PickingUp; pickup and heal states
                    // set it; IDLE and THROW leave it unchanged.
                    animator.SetBool("PickingUp", false);
                    animator.SetTrigger("idleShoot");
                    break;
                case AnimationState.WALK_FORWARD_SHOOT:
                    animator.SetBool("PickingUp", false);
                    animator.SetTrigger("walk");
                    break;
                case AnimationState.WALK_BACKWARD_SHOOT:
                    animator.SetBool("PickingUp", false);
                    animator.SetTrigger("walk");
                    break;
                case AnimationState.WALK_LEFT_SHOOT:
                    animator.SetBool("PickingUp", false);
                    animator.SetTrigger("walkLeft");
                    break;
                case AnimationState.WALK_RIGHT_SHOOT:
                    animator.SetBool("PickingUp", false);
                    animator.SetTrigger("walkRight");
                    break;
                case AnimationState.RUN:
                    animator.SetBool("PickingUp", false);
                    animator.SetTrigger("run");
                    break;
                case AnimationState.THROW:
                    animator.SetTrigger("Throw");
                    break;
                case AnimationState.PICKUPGUN:
                    animator.SetBool("PickingUp", true);
                    animator.SetTrigger("PickupGun");
                    break;
                case AnimationState.PICKUPOTHER:
                    animator.SetBool("PickingUp", true);
                    animator.SetTrigger("PickupOther");
                    break;
                case AnimationState.LANDING:
                    // Landing also sets InAir true.
                    animator.SetBool("InAir", true);
                    animator.SetTrigger("Landing");
                    break;
                case AnimationState.HEALING:
                    animator.SetBool("PickingUp", true);
                    animator.SetTrigger("Heal");
                    break;
            }
        }
        animationState = state;
        lastStateChange = Time.time;
    }

    /// <summary>
    /// Applies the hit slowdown: a penalty of 0.4 cuts the speed from 3.0 to 1.8. Clamp01 keeps the
    /// result between zero and runSpeed.
    /// </summary>
    protected void SlowRunSpeed()
    {
        modifiedRunSpeed = runSpeed * Mathf.Clamp01(1f - ServerSideSettings.CurrentSettings().hitSpeedPenalty);
    }

    /// <summary>
    /// Eases the speed back toward runSpeed by 5 × deltaTime of the gap per frame, about 5 percent
    /// at 100 frames per second.
    /// </summary>
    protected void UpdateRunSpeed()
    {
        if (modifiedRunSpeed != runSpeed)
        {
            modifiedRunSpeed = Mathf.Lerp(modifiedRunSpeed, runSpeed, 5f * Time.deltaTime);
        }
    }

    protected float RunSpeed()
    {
        return modifiedRunSpeed;
    }

    private NavMeshHit navMeshHit0;
    private NavMeshHit navMeshHit1;
    /// <summary>
    /// Step length for this frame; InputMovement then enlarges it by 1.5 and compares it against
    /// the snapped navmesh point.
    /// </summary>
    private float intendedDist = 0;
    private const float cheatDist = 1f;

    /// <summary>
    /// Aim assist state. The target is re-chosen every 0.1 seconds from up to 20 overlapped
    /// colliders. aimSpeed is the slerp rate used to turn the body, and it resets to 0 when the
    /// target changes.
    /// </summary>
    private NetworkedPlayer aimAssistTarget;
    private const float aimAssistPeriod = 0.1f;
    private float nextAimAssist;
    private int numAimAssistTargets;
    private Vector3 aimAssistMe;
    private Vector3 aimAssistThem;
    private Collider[] aimAssistTargets = new Collider[20];
    private float aimSpeed = 15f;

    private Vector3 delayedFire = Vector3.zero;
    private Vector3 moveOffset = Vector3.zero;
    private Vector3 attackOffset = Vector3.zero;

    /// <summary>
    /// Navmesh area mask seen on the last sample; -1 forces the surface type to be set on the first
    /// sample.
    /// </summary>
    protected int lastArea = -1;

    /// <summary>
    /// Local movement and aiming for the owner. Attack input is handled first: aim line, fire
    /// effect, aim assist, body rotation and fire timer. Movement input then becomes a step that is
    /// snapped onto the navmesh before the position is written. moveVelocity is left as the
    /// intended velocity, which grenade aim and aim assist read.
    /// </summary>
    private void InputMovement()
    {
        // A frame in which Z is pressed down skips all movement and aiming.
        if (Input.GetKeyDown(KeyCode.Z))
            return;

        // were going to do attack first
        var attackInput = InputManager.AttackInput();

        if (aimLine != null)
        {
            // The aim line points along the stick and grows toward full depth at 15 × deltaTime
            // per frame; with no input it shrinks back toward zero depth.
            if (attackInput != Vector2.zero)
            {
                aimLine.transform.rotation = Quaternion.LookRotation(new Vector3(attackInput.x, 0f, attackInput.y), Vector3.up);
                if (aimLine.transform.localScale.z != 1f)
                {
                    aimLine.transform.localScale = Vector3.Lerp(aimLine.transform.localScale, Vector3.one, 15f * Time.deltaTime);
                }
            }
            else
            {
                if (aimLine.transform.localScale.z != 0f)
                {
                    aimLine.transform.localScale = Vector3.Lerp(aimLine.transform.localScale, new Vector3(1f, 1f, 0f), 15f * Time.deltaTime);
                }
            }

            // The line is active only while its depth is not zero.
            if (aimLine.transform.localScale.z == 0f)
            {
                if (aimLine.activeSelf)
                {
                    aimLine.SetActive(false);
                }
            }
            else
            {
                if (!aimLine.activeSelf)
                {
                    aimLine.SetActive(true);
                }
            }
        }

        if (attackInput != Vector2.zero)
        {
            // The start RPC is sent once, when firing begins, not every frame.
            if (!fireEffect.IsPlaying())
            {
                photonView.RPC("StartFireEffect", PhotonTargets.All);
            }

            if (body != null && body.bodyPivot != null)
            {
                // aim assist
                if (Time.time >= nextAimAssist && GameController.aimAssist)
                {
                    NetworkedPlayer formerTarget = aimAssistTarget;
                    aimAssistTarget = null;
                    // The overlap sphere has radius 6 and is centred 6 units along the stick, so
                    // it reaches candidates up to 12 units ahead. It uses grenadeTargetMask as its
                    // layer filter.
                    numAimAssistTargets = Physics.OverlapSphereNonAlloc(transform.position + (new Vector3(attackInput.x, 0f, attackInput.y)).normalized * 6f, 6f, aimAssistTargets, grenadeTargetMask);
                    if (numAimAssistTargets > aimAssistTargets.Length)
                    {
                        numAimAssistTargets = aimAssistTargets.Length;
                    }

                    float mindistance = Mathf.Infinity;

                    ColliderDictionaryManager cdm = ColliderDictionaryManager.Instance;
                    for (int i = 0; i < numAimAssistTargets; i++)
                    {
                        NetworkedPlayer np;
                        if (!cdm.TryGet(aimAssistTargets[i], out np))
                            continue;

                        // A candidate must be alive, must not be the local human or a teammate,
                        // must lie within 12 degrees of the stick direction and at least 1 unit
                        // away. A ray from 2 units up along the stick must also reach its distance
                        // without an aimAssistBlockMask hit. The nearest qualifying candidate
                        // wins.
                        if (np != null && np != myPlayer && np.IsAlive() && !np.IsTeammate(this))
                        {
                            float angle = Vector3.Angle(new Vector3(attackInput.x, 0f, attackInput.y), np.transform.position - transform.position);
                            float distance = Vector3.Distance(transform.position, np.transform.position);

                            if (angle < 12f && distance < mindistance && distance >= 1f && !Physics.Raycast(transform.position + Vector3.up * 2f, new Vector3(attackInput.x, 0f, attackInput.y), distance, aimAssistBlockMask))
                            {
                                aimAssistTarget = np;
                                mindistance = distance;
                            }
                        }
                    }

                    nextAimAssist = Time.time + aimAssistPeriod;

                    if (aimAssistTarget != formerTarget)
                    {
                        // A new target resets the turn rate to 0, so the body eases onto it
                        // instead of snapping.
                        aimSpeed = 0f;
                    }
                }

                if (aimAssistTarget != null && Vector3.Distance(transform.position, aimAssistTarget.transform.position) >= 1f)
                {
                    // Both positions are predicted 0.2 seconds ahead. The direction is stored with
                    // world x and z in the x and y components, like the stick input. It is then
                    // rotated about the z axis, within that plane, by atan(0.5 / distance), so the
                    // aim passes about 0.5 units to one side of the predicted target; at distance
                    // 5 that is about 5.7 degrees.
                    aimAssistMe = transform.position + moveVelocity * 0.2f;
                    aimAssistThem = aimAssistTarget.transform.position + aimAssistTarget.moveVelocity * 0.2f;

                    attackInput = new Vector3(aimAssistThem.x - aimAssistMe.x, aimAssistThem.z - aimAssistMe.z, 0f);
                    attackInput = Quaternion.Euler(0f, 0f, Mathf.Atan(0.5f / Vector3.Distance(aimAssistMe, aimAssistThem)) * Mathf.Rad2Deg) * attackInput;

                    // With a target, the turn rate climbs toward 30 at 5 × deltaTime of the gap,
                    // and the body slerps by aimSpeed × deltaTime each frame.
                    if (aimSpeed != 30f)
                    {
                        aimSpeed = Mathf.Lerp(aimSpeed, 30f, 5f * Time.deltaTime);
                    }
                    body.bodyPivot.rotation = Quaternion.Slerp(body.bodyPivot.rotation,
                                                               Quaternion.LookRotation(new Vector3(attackInput.x, 0, attackInput.y), Vector3.up),
                                                               aimSpeed * Time.deltaTime);
                }
                else
                {

                    // Without a target, the rate settles back to 15, more slowly.
                    if (aimSpeed != 15f)
                    {
                        aimSpeed = Mathf.Lerp(aimSpeed, 15f, 2f * Time.deltaTime);
                    }
                    body.bodyPivot.rotation = Quaternion.Slerp(body.bodyPivot.rotation,
                                                               Quaternion.LookRotation(new Vector3(attackInput.x, 0, attackInput.y), Vector3.up),
                                                               aimSpeed * Time.deltaTime);

                }
            }
            // Firing cadence: nextFire moves 0.15 seconds ahead each time it has passed, and
            // lastAim marks the aim for the rotation blend below.
            if (Time.time > nextFire)
            {
                nextFire = Time.time + 0.15f;
                delayedFire = Vector3.zero;
                lastAim = Time.time;
            }

            // attackOffset, the normalized aim direction, feeds CameraOffset.
            attackOffset = (new Vector3(attackInput.x, 0, attackInput.y)).normalized;
        }
        else
        {
            if (fireEffect.IsPlaying())
            {
                photonView.RPC("StopFireEffect", PhotonTargets.All);
                attackOffset = Vector3.zero;
            }
        }

        var moveInput = Vector3.zero;
        var rotation = Quaternion.identity;
        var useProperRotation = false;

        // updated for joystick catch
        if (InputManager.MoveInput() != Vector2.zero)
        {
            Vector3 temp = new Vector3(InputManager.MoveInput().x,
                                                    0,
                                                    InputManager.MoveInput().y);
            temp.Normalize();
            moveInput += temp;
        }

        moveInput.Normalize();

        // Movement is frozen while a pickup or heal animation has PickingUp set.
        if (animator != null && animator.GetBool("PickingUp"))
        {
            moveInput = Vector3.zero;
        }

        if (moveInput != Vector3.zero)
        {
            moveOffset = moveInput;
        }
        else
        {
            moveOffset = Vector3.zero;
        }

        // The aim indicator and the direct aim rotation run only when there is attack input and
        // the fire timer has passed. Otherwise the indicator collapses to its hidden scale and the
        // body turns toward aimQuat further down.
        if (attackInput == Vector2.zero || Time.time <= nextFire)
        {
            aimIndicator.SetActive(false);
            aimIndicator.transform.localScale = aimIndicatorHiddenScale;
        }
        else
        {
            rotation = Quaternion.LookRotation(new Vector3(attackInput.x, 0, attackInput.y), Vector3.up);
            useProperRotation = true;
            if (body != null && body.bodyPivot != null)
            {
                body.bodyPivot.rotation = Quaternion.Slerp(body.bodyPivot.rotation, rotation, 15f * Time.deltaTime);
            }
            aimIndicator.SetActive(true);
            aimIndicator.transform.localScale = Vector3.MoveTowards(aimIndicator.transform.localScale, aimIndicatorFullScale, aimIndicatorScaleSpeed * Time.deltaTime);
        }

        // While firing, the player moves at walkSpeed; otherwise at the current, possibly slowed,
        // run speed.
        float speed = fireEffect.IsPlaying() ? walkSpeed : RunSpeed();

        lastUpdate = Time.time;

        // Example: run speed 3, multiplier 1 and a 0.016-second frame give a 0.048-unit step, and
        // the tolerance for the snapped point becomes 0.072.
        intendedDist = speed * speedMultiplier * Time.deltaTime;
        Vector3 movement = moveInput * intendedDist;
        Vector3 testPos = transform.position + movement;
        intendedDist *= 1.5f;

        Quaternion aimQuat;
        if (body != null && body.bodyPivot != null)
        {
            // Facing target for when the player is not aiming. Within 0.5 seconds of aiming it
            // stays 90 percent on the current rotation. While moving, it is 70 percent toward the
            // movement direction. When standing still, both ends of the blend are the current
            // rotation.
            aimQuat = Quaternion.Lerp(moveInput == Vector3.zero ? body.bodyPivot.rotation : Quaternion.LookRotation(movement.normalized, Vector3.up),
                                      body.bodyPivot.rotation,
                                      Time.time < lastAim + aimSmoothTime ? 0.9f : (moveInput == Vector3.zero ? 0.7f : 0.3f));
        }
        else
        {
            aimQuat = Quaternion.identity;
        }

        // Snaps the desired position to the nearest navmesh point, at any distance and in any
        // area. If that point is more than 3 units away, the player is killed on all clients with
        // zero direction and damage, and movement stops for this frame.
        NavMesh.SamplePosition(testPos, out navMeshHit0, Mathf.Infinity, -1);
        if (navMeshHit0.distance > 3)
        {
            photonView.RPC("Die", PhotonTargets.All, new object[] { Vector3.zero, 0f });
            PhotonNetwork.SendOutgoingCommands();
            return;
        }
        else
        {
            // On a slow frame of 0.09 seconds or more, the path from the current position to the
            // snapped point is always checked with NavMesh.Raycast, which stops at the first edge
            // hit. On normal frames, this check runs only when the snapped point lies farther away
            // than the 1.5 × step tolerance.
            if (Time.deltaTime >= 0.09f)
            {
                if (NavMesh.Raycast(transform.position, navMeshHit0.position, out navMeshHit1, -1))
                {
                    testPos = navMeshHit1.position;
                }
                else
                {
                    testPos = navMeshHit0.position;
                }
            }
            else
            {
                if (Vector3.Distance(transform.position, navMeshHit0.position) > intendedDist)
                {
                    if (NavMesh.Raycast(transform.position, navMeshHit0.position, out navMeshHit1, -1))
                    {
                        testPos = navMeshHit1.position;
                    }
                    else
                    {
                        testPos = navMeshHit0.position;
                    }
                }
                else
                {
                    testPos = navMeshHit0.position;
                }
            }
        }

        // The footstep surface changes only when the navmesh area under the player changes.
        if (navMeshHit0.mask != lastArea)
        {
            if (body != null)
            {
                body.surfaceType = FootstepZone.NavMaskToSurfaceType(navMeshHit0.mask);
            }
            lastArea = navMeshHit0.mask;
        }

        if (tutorialManager != null)
        {
            // Tutorial progress receives the distance moved and, while firing, the frame time.
            tutorialManager.PlayerMoved(Vector3.Distance(transform.position, testPos));
            if (fireEffect.IsPlaying())
            {
                tutorialManager.PlayerShot(Time.deltaTime);
            }
        }

        transform.position = testPos;

        if (!useProperRotation && body != null && body.bodyPivot != null)
        {
            body.bodyPivot.rotation = Quaternion.Slerp(body.bodyPivot.rotation, aimQuat, 7f*Time.deltaTime);
        }

        // Velocity of the intended step, before navmesh snapping.
        moveVelocity = movement / Time.deltaTime;
    }

    private float syncDisparity = 0f;
    private float syncMovementSpeed = 0f;
    public Vector3 moveVelocity = Vector3.zero;
    private Vector3 lastSyncedMovementPosition;

    private Vector3 syncedPosition;
    protected Quaternion syncedBodyRotation = Quaternion.identity;
    /// <summary>
    /// The first received snapshot teleports a remote copy instead of interpolating from wherever
    /// it was created.
    /// </summary>
    bool isInitialized = false;
    private Vector3 lastSpawnPosition;
    private int newTeamId;

    /// <summary>
    /// Moves a remote copy toward the last synced position by distance. Under 2 units it lerps 10 ×
    /// deltaTime of the gap. From 2 to 20 units it moves at a speed easing toward 1.5 × run speed,
    /// 4.5 units per second with the default 3. Beyond 20 units it teleports. Under 0.2 units the
    /// catch-up speed resets to run speed. moveVelocity is taken from the actual displacement.
    /// </summary>
    protected void SyncedMovement()
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null.
        if (this == null || transform == null) return;

        lastSyncedMovementPosition = transform.position;

        syncDisparity = Vector3.Distance(transform.position, syncedPosition);

        if (syncDisparity < 0.2f)
        {
            syncMovementSpeed = runSpeed;
        }

        if (syncDisparity > 20f)
        {
            syncMovementSpeed = runSpeed * 2;
            transform.position = syncedPosition;
        }
        else if (syncDisparity < 2f)
        {
            syncMovementSpeed = Mathf.Lerp(syncMovementSpeed, runSpeed, aimIndicatorScaleSpeed * Time.deltaTime);
            transform.position = Vector3.Lerp(transform.position, syncedPosition, aimIndicatorScaleSpeed * Time.deltaTime);
        }
        else
        {
            syncMovementSpeed = Mathf.Lerp(syncMovementSpeed, runSpeed * 1.5f, 3f * Time.deltaTime);
            transform.position = Vector3.MoveTowards(transform.position, syncedPosition, syncMovementSpeed * Time.deltaTime);
        }

        if (body != null && body.bodyPivot != null)
        {
            body.bodyPivot.rotation = Quaternion.Slerp(body.bodyPivot.rotation, syncedBodyRotation, aimIndicatorScaleSpeed * Time.deltaTime);
        }

        moveVelocity = (transform.position - lastSyncedMovementPosition) / Time.deltaTime;

    }

    /// <summary>
    /// Camera lead of at most 3 units. Aim alone gives 3 units along the aim, movement alone gives
    /// 1.5 along the movement, and both give a blend 85 percent toward the aim. Moving east while
    /// aiming north gives (0.225, 0, 2.55).
    /// </summary>
    public Vector3 CameraOffset()
    {
        if (moveOffset == Vector3.zero)
        {
            return attackOffset * maxCameraOffset;
        }
        if (attackOffset == Vector3.zero)
        {
            return moveOffset * maxCameraOffset * 0.5f;
        }
        return Vector3.Lerp(moveOffset * maxCameraOffset * 0.5f, attackOffset * maxCameraOffset, 0.85f);
    }

    public Vector3 AttackOffset()
    {
        return attackOffset;
    }

    /// <summary>
    /// Decaying sum of recent damage, raised in HitCheck and sent to Die.
    /// </summary>
    protected float avgDmg = 0f;

    private const float maxCameraOffset = 3f;

    // Client receives damage call and resolves locally
    [PunRPC]
    protected virtual void HitCheck(float damage,
                                    Vector3 hitPosition,
                                    Vector3 hitDirection,
                                    int shooterId,
                                    int shooterAiPhotonViewId,
                                    double hitTime,
                                    double timeStamp)
    {
        // Only the owning client applies a hit; other copies ignore it, and so does an owner that
        // is already dead. The owner slows down, scales the damage, lowers health and plays hurt
        // feedback. It then sends either Die plus a kill report, or, outside solo games, a
        // throttled hit report, and flushes commands.
        if (!photonView.isMine || isDead)
        {
            return;
        }

        SlowRunSpeed();

        // A human shooter deals 1.5 times damage to an AI below PRO difficulty, and 3 times more
        // when a tutorial manager exists; together that is 4.5 times. Armor then removes a share:
        // 0.2 damage against 0.25 resistance becomes 0.15.
        if (this is AIPlayer && shooterAiPhotonViewId < 0 && GameController.difficulty < Difficulty.PRO)
        {
            damage *= 1.5f;
        }

        if (this is AIPlayer && shooterAiPhotonViewId < 0 && TutorialManager.Current() != null)
        {
            damage *= 3f;
        }

        damage *= (1f - damageResistance);
        lastHitDirection = hitDirection;
        avgDmg += damage;

        if (photonView.isMine && AiPhotonViewId() < 0)
        {
            UIManager.Instance().ShakeCamera(0.5f, 0.3f);
        }

        if (body != null)
        {
            body.TakeDamage(100f, hitDirection);
        }

        // Both values drop together, keeping any pending heal above health.
        health -= damage;
        healthTarget -= damage;
        HurtSound();
        lastHitTime = Time.time;
        if (health <= 0)
        {
            health = 0;
            healthTarget = 0;
            // Die goes to all clients with the hit direction and the recent damage total. The kill
            // is reported only if the shooter's view still exists here, and it names the master
            // client for AI shooters and AI victims.
            photonView.RPC("Die", PhotonTargets.All, new object[] { lastHitDirection, avgDmg });
            PhotonView v = PhotonView.Find(shooterId);
            if (v != null && MatchManager.Instance() != null)
            {
                MatchManager.Instance().photonView.RPC("ReportKill", PhotonTargets.All, new object[] { (shooterAiPhotonViewId < 0) ? v.owner : PhotonNetwork.masterClient, shooterAiPhotonViewId, (AiPhotonViewId() >= 0) ? PhotonNetwork.masterClient : photonView.owner, AiPhotonViewId(), (int)MatchManager.ScoreReason.KILL });

            }
        }
        else if (MatchManager.Instance().gameType != GameType.SOLO)
        {
            ReportHit(shooterId);
        }


        PhotonNetwork.SendOutgoingCommands();
    }

    protected void ReportHit(int hittingPlayerId)
    {
        // Skips a report for the same shooter within 2 seconds of the last one. A different
        // shooter is always reported and becomes the new last shooter.
        if (hittingPlayerId == lastReportedHittingPlayerId && Time.time < lastHitReportTime + 2f)
        {
            return;
        }
        MatchManager.Instance().photonView.RPC("ReportHit", PhotonTargets.MasterClient, new object[] { photonView.viewID, hittingPlayerId });
        lastReportedHittingPlayerId = hittingPlayerId;
        lastHitReportTime = Time.time;
    }

    /// <summary>
    /// Does nothing here; virtual so a subclass can react.
    /// </summary>
    public virtual void InformOfAttackedTeammate(NetworkedPlayer attacker)
    {
    }

    public virtual void InformOfAttackingTeammate(NetworkedPlayer target)
    {
        
    }

    private float lastHitReportTime = 0f;
    private float nextHurtSound = 0f;

    // Make a Hurt sound, if its time to.
    private void HurtSound()
    {
        // Only the local human plays hurt sounds. It picks one of two clips at random, then waits
        // a random 0.5 to 1.5 seconds before the next sound.
        if (Time.time >= nextHurtSound && photonView.isMine && AiPhotonViewId() < 0)
        {
            if (IsFemale())
            {
                SoundManager.PlaySoundAt((UnityEngine.Random.Range(0, 2) == 0) ? GameSound.Gameplay_Player_HurtHitFemale : GameSound.Gameplay_Player_PainFemale, transform.position, 1.0f);
            }
            else
            {
                SoundManager.PlaySoundAt((UnityEngine.Random.Range(0, 2) == 0) ? GameSound.Gameplay_Player_HurtHit : GameSound.Gameplay_Player_Pain, transform.position, 1.0f);
            }

            nextHurtSound = Time.time + UnityEngine.Random.Range(0.5f, 1.5f);
        }
    }

    /// <summary>
    /// Sent to all clients when firing starts; it also shows the shooting head.
    /// </summary>
    [PunRPC]
    protected void StartFireEffect()
    {
        fireEffect.StartEffect();
        if (body != null)
        {
            body.ShowShootingHead();
        }
    }

    /// <summary>
    /// Sent to all clients when firing stops, restoring the normal head.
    /// </summary>
    [PunRPC]
    protected void StopFireEffect()
    {
        fireEffect.StopEffect();
        if (body != null)
        {
            body.ShowNormalHead();
        }
    }

    /// <summary>
    /// Calls Spawn after the delay. Spawn still refuses a player that has already spawned or died.
    /// </summary>
    private IEnumerator WaitAndSpawn(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        Spawn();
    }

    /// <summary>
    /// Hands the body to a new ragdoll object at the player's pose with the given velocity, then
    /// reparents the ragdoll under MatchManager while keeping its world pose. Ragdolls of remote
    /// and AI players are destroyed after 4 to 5 seconds; the local human's ragdoll is left in
    /// place.
    /// </summary>
    protected void DropRagdoll(Vector3 velocity)
    {
        if (body == null)
        {
            return;
        }

        GameObject ragdoll = PrefabFactory.Instance().CreateRagdoll();
        if (ragdoll != null)
        {
            ragdoll.transform.position = transform.position;
            ragdoll.transform.rotation = transform.rotation;
            body.Ragdollify(ragdoll.transform, velocity);

            if (MatchManager.Instance() != null)
            {
                ragdoll.transform.SetParent(MatchManager.Instance().transform, true);
            }

            if (!photonView.isMine || AiPhotonViewId() >= 0)
            {
                Destroy(ragdoll, UnityEngine.Random.Range(4f, 5f));
            }
        }
    }

    /// <summary>
    /// The writer and the reader must keep the same ten values in the same order and with the same
    /// types. Health travels as a percentage: 0.37 is sent as 37 and divided back on receipt. While
    /// writing, the owner also copies its own position and rotation into the synced fields.
    /// </summary>
    protected void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            syncedPosition = transform.position;
            syncedBodyRotation = (body != null && body.bodyPivot != null) ? body.bodyPivot.rotation : Quaternion.identity;
            stream.SendNext(syncedPosition);
            stream.SendNext(syncedBodyRotation);
            stream.SendNext(health * 100f);
            stream.SendNext(isDead);
            stream.SendNext(smgAmmo);
            stream.SendNext(shotgunAmmo);
            stream.SendNext(rifleAmmo);
            stream.SendNext(crateId);
            stream.SendNext(teamId);
            stream.SendNext(nextSpawnPosition);
        }
        else
        {
            syncedPosition = (Vector3)stream.ReceiveNext();
            syncedBodyRotation = (Quaternion)stream.ReceiveNext();
            health = (float)stream.ReceiveNext() / 100f;
            isDead = (bool)stream.ReceiveNext();
            smgAmmo = (int)stream.ReceiveNext();
            shotgunAmmo = (int)stream.ReceiveNext();
            rifleAmmo = (int)stream.ReceiveNext();
            crateId = (int)stream.ReceiveNext();

            // A new non-negative team id is applied through AssignTeam here, so remote copies also
            // get the AI placement and myTeam handling; -1 is never applied.
            newTeamId = (int)stream.ReceiveNext();
            if (newTeamId != teamId && newTeamId >= 0)
            {
                AssignTeam(newTeamId);
            }

            nextSpawnPosition = (Vector3)stream.ReceiveNext();
            // A changed spawn point of a non-AI player is passed to MatchManager for the AIs.
            if (nextSpawnPosition != lastSpawnPosition)
            {
                if (!(this is AIPlayer))
                {
                    MatchManager.Instance().InformAIsOfSpawnChange(this);
                }
                lastSpawnPosition = nextSpawnPosition;
            }

            if (!isInitialized)
            {
                transform.position = syncedPosition;
                isInitialized = true;
            }
        }
    }

    /// <summary>
    /// Accepted as an RPC and has no effect here.
    /// </summary>
    [PunRPC]
    protected void DoDroneAttack(int targetViewId, int droneId)
    {
    }

    /// <summary>
    /// Removes the player from MatchManager, the static view table and the collider registry.
    /// </summary>
    protected virtual void OnDestroy()
    {
        MatchManager.Instance().RemoveNetworkedPlayer(this);

        photonViewDictionary.Remove(photonView);
        DeregisterColliders();
    }

    // Called when this instance has been Killed
    [PunRPC]
    public void Die(Vector3 direction, float damage)
    {
        // clear the zone damage effect
        PlayOutOfZoneEffect(-1);
        // Runs on every client that receives the RPC. Cleanup of the zone effects, the animator
        // and pickup-backed guns happens on every call; the death sequence below runs only while
        // isDead is still false. The zone effect objects are deactivated, not just stopped.
        zoneDamage0.gameObject.SetActive(false);
        zoneDamage1.gameObject.SetActive(false);
        zoneDamage2.gameObject.SetActive(false);

        if (animator == null && body != null)
        {
            animator = body.GetComponentInChildren<Animator>();
        }

        if (animator != null)
        {
            animator.enabled = false;
        }

        if (body != null)
        {
            Gun[] guns = body.GetComponentsInChildren<Gun>();
            foreach (Gun gun in guns)
            {
                // Guns without a descriptor, or whose descriptor has a world counterpart id, are
                // recycled straight away.
                if (gun.descriptor == null || gun.descriptor.worldCounterpartId >= 0)
                {
                    gun.Recycle();
                }
            }
        }

        if (!isDead)
        {
            isDead = true;

            // In solo play, the local human sees the results and the match ends after 3 seconds.
            // In team play, the player switches to spectating teammates after 3 seconds, and
            // MatchManager waits for the rest of the team to die.
            if ((photonView != null && photonView.isMine && AiPhotonViewId() < 0) || (myPlayer != null && this == myPlayer))
            {
                if (MatchManager.Instance().gameType == GameType.SOLO)
                {
                    UIManager.Instance().CoverScreen();
                    MenuMatchOverMP.Instance().Populate(MatchManager.Instance().RemainingPlayers(), MatchManager.Instance().TotalPlayers());
                    StartCoroutine(WaitThenEndGame(3f));
                }
                else
                {
                    StartCoroutine(WaitThenSpectate(3f));
                    MatchManager.Instance().WaitForTeamToDie(teammates);
                }
            }

            if (IsFemale())
            {
                SoundManager.PlaySoundAt(GameSound.Gameplay_Player_DieFemale, transform.position, 1.0f);
            }
            else
            {
                SoundManager.PlaySoundAt(GameSound.Gameplay_Player_Die, transform.position, 1.0f);
            }


            // Launch speed follows damage: an avgDmg of 0 gives 1.45 (the lower clamp of 0.1), 0.4
            // gives 5.25, and 0.8 or more gives 10, along the normalized direction. A zero
            // direction, as sent by the navmesh death, gives no velocity.
            DropRagdoll(direction.normalized * Mathf.Lerp(0.5f, 10f, Mathf.Clamp(Mathf.InverseLerp(0f, 0.8f, damage), 0.1f, 1)));

            // Every remaining gun under the player is recycled, whatever its descriptor.
            Gun[] guns = GetComponentsInChildren<Gun>();
            foreach (Gun gun in guns)
            {
                gun.Recycle();
            }

            DieStuff(true);

            if (this is AIPlayer)
            {
                ((AIPlayer)this).DoDie();
            }

            // The local human's loadout is copied into the static snapshots, which Create clears.
            if (this == myPlayer)
            {
                myClothingDescriptors = ClothingDescriptors();
                myGunDescriptors = GunDescriptors();
            }


            // handle crate pickup
            if (photonView.isMine && hasSpawned)
            {
                CratePickup cratePickup = Crate();
                if (cratePickup != null)
                {
                    // The pistol goes in only when it is not the default one.
                    if (pistolDescriptor != null && pistolDescriptor != Gun.DefaultDescriptor())
                    {
                        cratePickup.photonView.RPC("AddPickup", PhotonTargets.All, new object[] { pistolDescriptor.worldCounterpartId });
                    }

                    if (smgDescriptor != null)
                    {
                        cratePickup.photonView.RPC("AddPickup", PhotonTargets.All, new object[] { smgDescriptor.worldCounterpartId });
                    }
                    // Ammo is first raised to at least one pickup's worth. Then one recorded
                    // pickup moves into the crate for each full pickup's worth held. If a pickup
                    // holds 30, then 70 rounds with three recorded ids move two pickups (70 to 40
                    // to 10); 10 rounds with one id are raised to 30 and move that one.
                    if (smgAmmo < AmmoPickup.AmmoAmount(Gun.Type.SMG))
                    {
                        smgAmmo = AmmoPickup.AmmoAmount(Gun.Type.SMG);
                    }
                    while (smgAmmo >= AmmoPickup.AmmoAmount(Gun.Type.SMG) && smgAmmoPickupIds.Count > 0)
                    {
                        int ammoId = smgAmmoPickupIds[0];
                        Arena.Current().photonView.RPC("CrateAmmoPickup", PhotonTargets.MasterClient, new object[] { ammoId, crate.photonView.viewID, transform.position });
                        smgAmmoPickupIds.Remove(ammoId);
                        smgAmmo -= AmmoPickup.AmmoAmount(Gun.Type.SMG);
                    }

                    if (shotgunDescriptor != null)
                    {
                        cratePickup.photonView.RPC("AddPickup", PhotonTargets.All, new object[] { shotgunDescriptor.worldCounterpartId });
                    }
                    if (shotgunAmmo < AmmoPickup.AmmoAmount(Gun.Type.SHOTGUN))
                    {
                        shotgunAmmo = AmmoPickup.AmmoAmount(Gun.Type.SHOTGUN);
                    }
                    while (shotgunAmmo >= AmmoPickup.AmmoAmount(Gun.Type.SHOTGUN) && shotgunAmmoPickupIds.Count > 0)
                    {
                        int ammoId = shotgunAmmoPickupIds[0];
                        Arena.Current().photonView.RPC("CrateAmmoPickup", PhotonTargets.MasterClient, new object[] { ammoId, crate.photonView.viewID, transform.position });
                        shotgunAmmoPickupIds.Remove(ammoId);
                        shotgunAmmo -= AmmoPickup.AmmoAmount(Gun.Type.SHOTGUN);
                    }

                    if (rifleDescriptor != null)
                    {
                        cratePickup.photonView.RPC("AddPickup", PhotonTargets.All, new object[] { rifleDescriptor.worldCounterpartId });
                    }
                    if (rifleAmmo < AmmoPickup.AmmoAmount(Gun.Type.RIFLE))
                    {
                        rifleAmmo = AmmoPickup.AmmoAmount(Gun.Type.RIFLE);
                    }
                    while (rifleAmmo >= AmmoPickup.AmmoAmount(Gun.Type.RIFLE) && rifleAmmoPickupIds.Count > 0)
                    {
                        int ammoId = rifleAmmoPickupIds[0];
                        Arena.Current().photonView.RPC("CrateAmmoPickup", PhotonTargets.MasterClient, new object[] { ammoId, crate.photonView.viewID, transform.position });
                        rifleAmmoPickupIds.Remove(ammoId);
                        rifleAmmo -= AmmoPickup.AmmoAmount(Gun.Type.RIFLE);
                    }

                    if (headDescriptor != null)
                    {
                        cratePickup.photonView.RPC("AddPickup", PhotonTargets.All, new object[] { headDescriptor.worldCounterpartId });
                    }
                    if (faceDescriptor != null)
                    {
                        cratePickup.photonView.RPC("AddPickup", PhotonTargets.All, new object[] { faceDescriptor.worldCounterpartId });
                    }
                    if (bodyDescriptor != null)
                    {
                        cratePickup.photonView.RPC("AddPickup", PhotonTargets.All, new object[] { bodyDescriptor.worldCounterpartId });
                    }
                    if (legsDescriptor != null)
                    {
                        cratePickup.photonView.RPC("AddPickup", PhotonTargets.All, new object[] { legsDescriptor.worldCounterpartId });
                    }
                    if (feetDescriptor != null)
                    {
                        cratePickup.photonView.RPC("AddPickup", PhotonTargets.All, new object[] { feetDescriptor.worldCounterpartId });
                    }
                    if (backpackDescriptor != null)
                    {
                        cratePickup.photonView.RPC("AddPickup", PhotonTargets.All, new object[] { backpackDescriptor.worldCounterpartId });
                    }

                    // Each held health pack or grenade sends one recorded pickup id to the crate.
                    while (healthPacks > 0 && healthPickupIds.Count > 0)
                    {
                        int healthPickupId = healthPickupIds[0];
                        cratePickup.photonView.RPC("AddPickup", PhotonTargets.All, new object[] { healthPickupId });
                        healthPacks--;
                        healthPickupIds.Remove(healthPickupId);
                    }
                    while (grenades > 0 && grenadePickupIds.Count > 0)
                    {
                        int grenadeId = grenadePickupIds[0];
                        cratePickup.photonView.RPC("AddPickup", PhotonTargets.All, new object[] { grenadeId });
                        grenades--;
                        grenadePickupIds.Remove(grenadeId);
                    }

                    // The crate drops half a unit above the death spot with a random yaw, on all
                    // clients.
                    Arena.Current().photonView.RPC("DropCratePickup", PhotonTargets.All, new object[] { transform.position + Vector3.up * 0.5f, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f), cratePickup.photonView.viewID });
                }
            }
        }

        // Firing stops, the fire effect is disabled, and the player is hidden and removed from
        // MatchManager's list, whether or not this call ran the death sequence.
        if (fireEffect != null)
        {
            fireEffect.StopEffect();
            fireEffect.enabled = false;
        }

        Hide();
        MatchManager.Instance().RemoveNetworkedPlayer(this);
    }

    /// <summary>
    /// Switches the UI to spectating teammates after the delay, then destroys this player, which
    /// runs OnDestroy.
    /// </summary>
    private IEnumerator WaitThenSpectate(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        UIManager.Instance().Spectate(teammates);
        Destroy(gameObject);
    }

    /// <summary>
    /// Plays the match-end sound outside the tutorial, and hides the gameplay UI if the player had
    /// spawned. Shows the join-fail prompt when an error code of 0 or more is given, then ends the
    /// match after the delay.
    /// </summary>
    private IEnumerator WaitThenEndGame(float waitTime, int withError = -1)
    {
        if (!MatchManager.isInTutorial)
        {
            SoundManager.PlaySound2D(GameSound.Gameplay_MatchEnd, 1f);
        }
        if (hasSpawned)
        {
            UIManager.Instance().HideGameplayUI();
        }

        if (withError >= 0)
        {
            ConnectionOverlay.Instance().ShowJoinFailPrompt(withError);
        }

        yield return new WaitForSeconds(waitTime);
        MatchManager.Instance().EndMatch();
    }

    /// <summary>
    /// Hides the gameplay UI, then slows time to a stop using unscaled delta time, since scaled
    /// time shrinks along with timeScale. Each frame removes 5 × unscaledDeltaTime of what is left.
    /// </summary>
    private IEnumerator SlowTimeScaleThenEnd()
    {
        UIManager.Instance().HideGameplayUI();

        while (Time.timeScale != 0f)
        {
            Time.timeScale = Mathf.Lerp(Time.timeScale, 0f, 5f * Time.unscaledDeltaTime);
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Base death handling: switches to the idle animation and stops the fire effect's coroutines.
    /// Virtual so subclasses can add their own handling.
    /// </summary>
    protected virtual void DieStuff(bool destroy = false)
    {
        AnimTransition(AnimationState.IDLE);
        if (fireEffect != null)
        {
            fireEffect.StopAllCoroutines();
        }
    }

    /// <summary>
    /// Stops the system and optionally clears it, repeating each frame until it reports that it is
    /// no longer playing.
    /// </summary>
    private IEnumerator StopParticleSystem(ParticleSystem p, bool clearParticles)
    {
        p.Stop();
        if (clearParticles)
        {
            p.Clear();
        }
        while (p.isPlaying)
        {
            p.Stop();
            if (clearParticles)
            {
                p.Clear();
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Coins count only for the local human.
    /// </summary>
    [PunRPC]
    protected void GiveCoins(int numCoins)
    {
        if (photonView.isMine && AiPhotonViewId() < 0)
        {
            MenuMatchOverMP.coinsCollected += numCoins;
        }
    }

    /// <summary>
    /// Adds health to a living player, never lowering it and never going past maxHealth: 0.9 plus
    /// 0.3 gives 1. healthTarget is not changed.
    /// </summary>
    public void AddHealth(float amount)
    {
        if (!isDead && amount > 0)
        {
            health = Mathf.Clamp(health + amount, health, maxHealth);
        }
    }

    /// <summary>
    /// Spawn runs only on the owning client, which then tells the others through SpawnRPC.
    /// </summary>
    [PunRPC]
    protected void DoSpawn()
    {
        if (photonView != null && photonView.isMine)
        {
            Spawn();
        }
    }

    /// <summary>
    /// Repeats the crate request once if no crate has resolved 3 seconds after spawning.
    /// </summary>
    private IEnumerator GuaranteeCrate()
    {
        yield return new WaitForSeconds(3.0f);

        if (photonView.isMine && Crate() == null)
        {
            MakeCrate();
        }
    }

    /// <summary>
    /// Places and shows the player once; an instance that has already spawned or died returns at
    /// once. The local human goes to mySpawnPosition, forces the match to start and opens the
    /// minimap; other instances go to nextSpawnPosition. The pivots are reset, the other clients
    /// learn of the spawn through SpawnRPC, and movement, sync and animation state are reset for
    /// the new spot.
    /// </summary>
    protected virtual void Spawn()
    {
        if (hasSpawned || isDead)
        {
            // spawn already processed
            return;
        }

        if (photonView.isMine && crate == null)
        {
            StartCoroutine(GuaranteeCrate());
        }

        if (photonView.isMine)
        {
            if (AiPhotonViewId() < 0)
            {
                MatchManager.Instance().ForceMatchStarted();
                // The stored bonus descriptor is deleted here only if the reward gun has already
                // arrived; otherwise the equip coroutine deletes it when the gun arrives after
                // spawning.
                if (receivedBonusGun)
                {
                    PlayerPrefs.DeleteKey("StartBonusDescriptor");
                }
                transform.position = mySpawnPosition;
                UIManager.Instance().ShowMiniMap();
            }
            else
            {
                transform.position = nextSpawnPosition;
            }
        }
        else
        {
            transform.position = nextSpawnPosition;
        }

        if (body != null && body.legsPivot != null && body.bodyPivot != null && body.headPivot != null)
        {
            body.headPivot.rotation =
                body.bodyPivot.rotation = body.legsPivot.rotation = Quaternion.identity;
        }

        if (body != null && body.legsPivot != null)
        {
            targetLegDirection = body.legsPivot.forward;
        }

        if (photonView != null)
        {
            // The other clients receive nextSpawnPosition; for the local human it matches
            // mySpawnPosition when both were set through SetMySpawnPosition.
            photonView.RPC("SpawnRPC", PhotonTargets.Others, new object[] { nextSpawnPosition, Quaternion.identity });
            PhotonNetwork.SendOutgoingCommands();
        }

        hasSpawned = true;
        isDead = false;

        PhotonNetwork.FetchServerTimestamp();

        moveOffset = attackOffset = Vector3.zero;
        moveDirection = Vector3.zero;

        // Resetting lastPos keeps PosePlayer from reading the spawn jump as movement.
        lastPos = transform.position;

        if (UIManager.Instance() != null)
        {
            UIManager.Instance().HideStartPanel();
        }

        Show();

        SoundManager.PlaySoundAt(GameSound.Gameplay_Player_Spawn, transform.position, 1.0f);

        if (spawnEffect != null)
        {
            GameObject g = UnityEngine.Object.Instantiate(spawnEffect, transform.position, transform.rotation);
            g.transform.parent = transform;
        }

        if (!(this is AIPlayer))
        {
            StartCoroutine(WaitThenCapture(1f));
        }

        if (photonView != null)
        {
            PhotonNetwork.SendOutgoingCommands();
        }

        // The synced fields start at the spawn pose.
        syncedPosition = transform.position;
        if (body != null && body.bodyPivot != null)
        {
            syncedBodyRotation = body.bodyPivot.rotation;
        }
        else
        {
            syncedBodyRotation = Quaternion.identity;
        }

        UIManager.Instance().HideStartPanel();

        AnimTransition(AnimationState.LANDING);
        HealthUI.SetTrigger("FadeIn");

        // In AR mode, the local human updates the play-area culling from its spawn position and
        // visibility.
        if (this == myPlayer && GameController.arMode)
        {
            PlayAreaWall.Instance().UpdateArCulling(transform.position, visibilityMultiplier, true);
        }
    }

    /// <summary>
    /// Ends at once without doing anything.
    /// </summary>
    private IEnumerator WaitThenCapture(float waitTime)
    {
        yield break;
    }

    /// <summary>
    /// Accepted as an RPC and has no effect here; OnPhotonPlayerConnected still sends it.
    /// </summary>
    [PunRPC]
    protected void SetWeaponType(int wt)
    {
    }

    /// <summary>
    /// Waits up to timeout seconds for SetUpPlayer to build the body, then applies the spawn. If no
    /// body appears in time, the spawn is dropped.
    /// </summary>
    private IEnumerator WaitThenSpawnRPC(Vector3 position, Quaternion rotation, float timeout)
    {
        float timeoutTime = Time.time + timeout;
        while (body == null && Time.time < timeoutTime)
        {
            yield return new WaitForEndOfFrame();
        }

        if (body != null)
        {
            SpawnRPC(position, rotation);
        }
    }

    /// <summary>
    /// Applies a spawn sent by the owner; if there is no body yet, it retries for up to 5 seconds.
    /// Remote copies teleport, align all pivots to the given rotation, mark themselves spawned and
    /// alive, and play the spawn sound, effect and landing animation. Every copy, including the
    /// owner's, is then shown.
    /// </summary>
    [PunRPC]
    protected void SpawnRPC(Vector3 position, Quaternion rotation)
    {
        if (body == null)
        {
            StartCoroutine(WaitThenSpawnRPC(position, rotation, 5f));
            return;
        }

        if (!photonView.isMine)
        {
            transform.position = position;
            syncedPosition = position;
            if (body.bodyPivot != null)
            {
                body.bodyPivot.rotation = rotation;
            }

            syncedBodyRotation = rotation;

            if (body.legsPivot != null && body.bodyPivot != null && body.headPivot != null)
            {
                body.headPivot.rotation =
                    body.bodyPivot.rotation = body.legsPivot.rotation = rotation;
            }

            if (body.legsPivot != null)
            {
                targetLegDirection = body.legsPivot.forward;
            }

            hasSpawned = true;
            isDead = false;
            moveDirection = Vector3.zero;
            lastPos = transform.position;

            SoundManager.PlaySoundAt(GameSound.Gameplay_Player_Spawn, transform.position, 1.0f);

            if (spawnEffect != null)
            {
                GameObject spawnBlast = UnityEngine.Object.Instantiate(spawnEffect, transform.position, transform.rotation);
                spawnBlast.transform.parent = transform;
            }

            AnimTransition(AnimationState.LANDING);
            HealthUI.SetTrigger("FadeIn");
        }

        Show();
    }

    /// <summary>
    /// Equips the held gun of the given type on all clients, and does nothing when that slot is
    /// empty or its gun is already in hand. alreadyCarrying true keeps the other gun from being
    /// dropped. An AI pauses firing first.
    /// </summary>
    public void SwitchToGun(Gun.Type ofType)
    {
        Gun.GunDescriptor descriptor = null;
        switch (ofType)
        {
            case Gun.Type.PISTOL:
                descriptor = pistolDescriptor;
                break;
            case Gun.Type.SMG:
                descriptor = smgDescriptor;
                break;
            case Gun.Type.SHOTGUN:
                descriptor = shotgunDescriptor;
                break;
            case Gun.Type.RIFLE:
                descriptor = rifleDescriptor;
                break;
        }

        if (descriptor != null && descriptor != currentGunDescriptor)
        {
            string serializedDescriptor = JsonUtility.ToJson(descriptor);
            if (!string.IsNullOrEmpty(serializedDescriptor))
            {
                if (this is AIPlayer)
                {
                    ((AIPlayer)this).PauseFiring();
                }

                photonView.RPC("EquipGunWithDescriptor", PhotonTargets.All, new object[] { serializedDescriptor, true });
                if (photonView.isMine && AiPhotonViewId() < 0)
                {
                    UIManager.Instance().HighlightWeapon(descriptor.type);
                }
            }
        }
    }

    /// <summary>
    /// Adds a teammate once, then re-sorts the list. Entries with no view come first, ordered by
    /// instance id; then humans come before AIs; then entries are ordered by view id. This order
    /// gives the UI slot indices used by ShowTeamSpawns.
    /// </summary>
    protected void RegisterTeammate(NetworkedPlayer teammate)
    {
        if (teammates.Contains(teammate))
        {
            return;
        }

        teammates.Add(teammate);
        teammates.Sort(delegate(NetworkedPlayer p1, NetworkedPlayer p2)
        {
            if (p1.photonView == null && p2.photonView != null)
            {
                return -1;
            }
            if (p1.photonView != null && p2.photonView == null)
            {
                return 1;
            }
            if (p1.photonView == null && p2.photonView == null)
            {
                return p1.GetInstanceID().CompareTo(p2.GetInstanceID());
            }
            if (!(p1 is AIPlayer) && p2 is AIPlayer)
            {
                return -1;
            }
            if (p1 is AIPlayer && !(p2 is AIPlayer))
            {
                return 1;
            }
            return p1.photonView.viewID.CompareTo(p2.photonView.viewID);
        });
        UIManager.Instance().PopulateTeammateUI(teammates);
    }

    private bool triedRegisterAsMyTeammate = false;
    /// <summary>
    /// Runs once per instance, after both this player and myPlayer have a team; myPlayer registers
    /// itself this way too. The flag is set whether or not the teams matched, so a later team
    /// change is not checked here again.
    /// </summary>
    protected void TryRegisterAsMyTeammate()
    {
        if (triedRegisterAsMyTeammate || !HasTeam() || photonView == null || myPlayer == null || !myPlayer.HasTeam())
        {
            return;
        }

        if (teamId == myPlayer.teamId)
        {
            myPlayer.RegisterTeammate(this);
        }

        triedRegisterAsMyTeammate = true;
    }

    /// <summary>
    /// Returns false when either side has no team.
    /// </summary>
    public bool IsTeammate(NetworkedPlayer other)
    {
        if (other == null || !other.HasTeam() || !HasTeam() || teamId != other.teamId)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// When another player on the local human's team has a spawn point that has not yet been shown,
    /// all teammate markers are refreshed.
    /// </summary>
    protected void TryShowTeamSpawn()
    {
        if (myPlayer != null && this != myPlayer && HasTeam() && teamId == myPlayer.teamId && nextSpawnPosition != shownSpawn)
        {
            myPlayer.ShowTeamSpawns();
            shownSpawn = nextSpawnPosition;
        }
    }

    /// <summary>
    /// A player's slot index is its position in the sorted teammates list; the local human's own
    /// slot is hidden.
    /// </summary>
    private void ShowTeamSpawns()
    {
        if (this != myPlayer)
        {
            return;
        }

        for (int i = 0; i < teammates.Count; i++)
        {
            if (teammates[i] == myPlayer)
            {
                UIManager.Instance().HideTeamSpawn(i);
                continue;
            }
            UIManager.Instance().ShowTeamSpawn(i, teammates[i].nextSpawnPosition, teammates[i].name);
        }
    }

    public bool HasHealthPackSpace()
    {
        return healthPacks < healthPackCapacity;
    }

    public bool HasGrenadeSpace()
    {
        return grenades < grenadeCapacity;
    }

    /// <summary>
    /// Judges a pickup given desperation, which controls how much better an item must be. A gun or
    /// clothing item is always wanted for an empty slot; Rarity.COUNT stands for an empty slot.
    /// Above 0.7 any higher rarity is wanted, above 0.3 only an item at least two tiers higher, and
    /// at 0.3 or below nothing. Ammo is wanted below capacity plus bonus; health packs and grenades
    /// below desperation × capacity, rounded; a crate if anything inside it is wanted.
    /// </summary>
    public bool IsPickupWorthwhile(WorldPickup pickup, float desperation)
    {
        if (pickup == null)
        {
            return false;
        }
        if (pickup is GunPickup)
        {
            GunPickup gunPickup = (GunPickup)pickup;
            Rarity fromRarity = Rarity.COUNT;
            if (gunPickup.gunDescriptor == null)
            {
                return false;
            }
            switch (gunPickup.gunDescriptor.type)
            {
                case Gun.Type.PISTOL:
                    if (pistolDescriptor != null)
                    {
                        fromRarity = pistolDescriptor.rarity;
                    }
                    break;
                case Gun.Type.SMG:
                    if (smgDescriptor != null)
                    {
                        fromRarity = smgDescriptor.rarity;
                    }
                    break;
                case Gun.Type.SHOTGUN:
                    if (shotgunDescriptor != null)
                    {
                        fromRarity = shotgunDescriptor.rarity;
                    }
                    break;
                case Gun.Type.RIFLE:
                    if (rifleDescriptor != null)
                    {
                        fromRarity = rifleDescriptor.rarity;
                    }
                    break;
            }

            if (fromRarity == Rarity.COUNT)
            {
                return true;
            }

            // Example: holding an item one tier below the pickup, desperation 0.8 accepts it and
            // 0.5 rejects it.
            if (desperation > .7f)
            {
                return gunPickup.gunDescriptor.rarity > fromRarity;
            }
            else if (desperation > .3f)
            {
                return gunPickup.gunDescriptor.rarity > fromRarity + 1;
            }
        }
        else if (pickup is ClothingPickup)
        {
            ClothingPickup clothingPickup = (ClothingPickup)pickup;
            Rarity fromRarity = Rarity.COUNT;
            if (clothingPickup.descriptor == null)
            {
                return false;
            }
            // A clothing type not in this switch keeps Rarity.COUNT and is treated as an empty
            // slot.
            switch (clothingPickup.descriptor.type)
            {
                case Clothing.Type.HEAD_ARMOR:
                    if (headDescriptor != null)
                    {
                        fromRarity = headDescriptor.rarity;
                    }
                    break;
                case Clothing.Type.MASK:
                    if (faceDescriptor != null)
                    {
                        fromRarity = faceDescriptor.rarity;
                    }
                    break;
                case Clothing.Type.BODY_ARMOR:
                    if (bodyDescriptor != null)
                    {
                        fromRarity = bodyDescriptor.rarity;
                    }
                    break;
                case Clothing.Type.LEG_ARMOR:
                    if (legsDescriptor != null)
                    {
                        fromRarity = legsDescriptor.rarity;
                    }
                    break;
                case Clothing.Type.SHOES:
                    if (feetDescriptor != null)
                    {
                        fromRarity = feetDescriptor.rarity;
                    }
                    break;
                case Clothing.Type.BACKPACK:
                    if (backpackDescriptor != null)
                    {
                        fromRarity = backpackDescriptor.rarity;
                    }
                    break;
            }

            if (fromRarity == Rarity.COUNT)
            {
                return true;
            }

            if (desperation > .7f)
            {
                return clothingPickup.descriptor.rarity > fromRarity;
            }
            else if (desperation > .3f)
            {
                return clothingPickup.descriptor.rarity > fromRarity + 1;
            }
        }
        else if (pickup is AmmoPickup)
        {
            Gun.Type ammoType = ((AmmoPickup)pickup).ammoType;
            switch (ammoType)
            {
                case Gun.Type.SMG:
                    return smgAmmo < smgCapacity + smgBonusCapacity;
                case Gun.Type.SHOTGUN:
                    return shotgunAmmo < shotgunCapacity + shotgunBonusCapacity;
                case Gun.Type.RIFLE:
                    return rifleAmmo < rifleCapacity + rifleBonusCapacity;
            }
        }
        else if (pickup is HealthPickup)
        {
            // With capacity 2 and desperation 0.6, RoundToInt(1.2) is 1, so a pack is wanted only
            // when none is held.
            return healthPacks < Mathf.RoundToInt(desperation * healthPackCapacity);
        }
        else if (pickup is GrenadePickup)
        {
            return grenades < Mathf.RoundToInt(desperation * grenadeCapacity);
        }
        else if (pickup is CratePickup)
        {
            foreach (WorldPickup wp in ((CratePickup)pickup).contents)
            {
                if (IsPickupWorthwhile(wp, desperation))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Runs during instantiation, before Create continues. The run speed starts unslowed, the
    /// object survives scene loads, and an owned player becomes the camera target.
    /// </summary>
    protected virtual void Awake()
    {
        modifiedRunSpeed = runSpeed;
        defaultLocalScale = transform.localScale;
        DontDestroyOnLoad(gameObject);
        if (photonView.isMine)
        {
            GameObject.Find("MainCameraTarget").GetComponent<FollowPlayer>().SetPlayer(this);
        }
    }

    /// <summary>
    /// Static copies: the local human's head id from SetUpPlayer and its team id from AssignTeam.
    /// </summary>
    public static string staticHeadId = string.Empty;
    public static int myTeam = -1;

    public enum VisualEffectType
    {
        COIN_PICKUP,
        HEALTH_PICKUP,
        XP_PICKUP,
        LEVEL_UP,
        PERK_SELECT,
        CROWN_SHOW,
        CROWN_HIDE
    }

    /// <summary>
    /// For the local human only, picks the best gun that has ammo (rifle, then shotgun, then SMG,
    /// else pistol) and presses its UI button.
    /// </summary>
    public void TrySwitchGun()
    {
        if (this != myPlayer)
        {
            return;
        }

        if (rifleDescriptor != null && rifleAmmo > 0)
        {
            UIManager.Instance().GunButtonPressed((int)Gun.Type.RIFLE);
        }
        else if (shotgunDescriptor != null && shotgunAmmo > 0)
        {
            UIManager.Instance().GunButtonPressed((int)Gun.Type.SHOTGUN);
        }
        else if (smgDescriptor != null && smgAmmo > 0)
        {
            UIManager.Instance().GunButtonPressed((int)Gun.Type.SMG);
        }
        else
        {
            UIManager.Instance().GunButtonPressed((int)Gun.Type.PISTOL);
        }
    }

    /// <summary>
    /// Parses the JSON and equips the item; a null result is ignored.
    /// </summary>
    [PunRPC]
    protected void EquipClothingWithDescriptor(string descriptorJson)
    {
        Clothing.ClothingComboDescriptor descriptor = JsonUtility.FromJson<Clothing.ClothingComboDescriptor>(descriptorJson);
        if (descriptor != null)
        {
            equipClothingWithDescriptor(descriptor);
        }
    }

    private void equipClothingWithDescriptor(Clothing.ClothingComboDescriptor descriptor)
    {
        StartCoroutine(waitThenEquipClothingWithDescriptor(descriptor));
    }

    /// <summary>
    /// Waits for the body, which exists only after SetUpPlayer. The new descriptor replaces the one
    /// in its slot; a type with no slot ends the coroutine with nothing changed. The old item is
    /// dropped through the master client, each part is rigged, and capacities and stats are
    /// recomputed.
    /// </summary>
    private IEnumerator waitThenEquipClothingWithDescriptor(Clothing.ClothingComboDescriptor descriptor)
    {
        while (body == null)
        {
            yield return new WaitForEndOfFrame();
        }

        // Tutorial
        if (photonView.isMine && AiPhotonViewId() < 0 && MatchManager.isInTutorial)
        {
            TutorialManager.Current().PlayerPickedUpArmor();
        }

        Clothing.ClothingComboDescriptor droppingDescriptor = null;

        // remove old clothes
        switch (descriptor.type)
        {
            case Clothing.Type.HEAD_ARMOR:
                droppingDescriptor = headDescriptor;
                headDescriptor = descriptor;
                // drop the old stuff
                break;
            case Clothing.Type.MASK:
                droppingDescriptor = faceDescriptor;
                faceDescriptor = descriptor;
                break;
            case Clothing.Type.BODY_ARMOR:
                droppingDescriptor = bodyDescriptor;
                bodyDescriptor = descriptor;
                break;
            case Clothing.Type.LEG_ARMOR:
                droppingDescriptor = legsDescriptor;
                legsDescriptor = descriptor;
                break;
            case Clothing.Type.SHOES:
                droppingDescriptor = feetDescriptor;
                feetDescriptor = descriptor;
                break;
            case Clothing.Type.BACKPACK:
                droppingDescriptor = backpackDescriptor;
                backpackDescriptor = descriptor;
                break;
            default:
                yield break;
        }

        if (droppingDescriptor != null)
        {
            // NOTE: this descriptor may be null for some players but not others...which may make the "drop old descriptor" RPC fail if the users gets out of sync with this instance
            Arena.Current().photonView.RPC("DropClothingPickup", PhotonTargets.MasterClient, new object[] { transform.position + Vector3.up * 0.5f, transform.rotation, droppingDescriptor.worldCounterpartId });
        }

        // place new clothes
        bool first = true;

        // Every part of the combo is rigged with the combo's type; only the first part gets true
        // as the second argument.
        Clothing.ClothingDescriptor[] pairDescriptors = descriptor.clothingParts;
        for (int i = 0; i < pairDescriptors.Length; i++)
        {
            Clothing.ClothingDescriptor clothingDescriptor = pairDescriptors[i];
            Clothing clothingPrefab = PrefabFactory.Instance().CreateClothingPrefab(clothingDescriptor.id).GetComponent<Clothing>();
            if (clothingPrefab != null)
            {
                clothingPrefab.type = descriptor.type;
                body.RigClothing(clothingPrefab, first, true);
                first = false;
            }
        }

        if (photonView.isMine && AiPhotonViewId() < 0)
        {
            UIManager.Instance().DidGetClothing(descriptor);
        }
        // Capacities are recomputed before stats. Ammo capacity uses the body, legs and backpack
        // capacity stats; consumable capacity uses the backpack.
        UpdateAmmoCapacities();
        UpdateConsumableCapacities();
        UpdateClothingStats();
    }

    [PunRPC]
    protected void EquipGunWithDescriptor(string descriptorJson, bool alreadyCarrying)
    {
        Gun.GunDescriptor descriptor = JsonUtility.FromJson<Gun.GunDescriptor>(descriptorJson);
        if (descriptor != null)
        {
            equipGunWithDescriptor(descriptor, alreadyCarrying);
        }
    }

    private void equipGunWithDescriptor(Gun.GunDescriptor descriptor, bool alreadyCarrying)
    {
        StartCoroutine(waitThenEquipGunWithDescriptor(descriptor, alreadyCarrying));
    }

    /// <summary>
    /// Waits for the body, then rigs or stores the gun. firstWeapon is true when no SMG, shotgun or
    /// rifle was held before. Unless alreadyCarrying, the held gun of the same type is dropped
    /// through the master client. The new gun goes into the hand when switching, when nothing is in
    /// hand, or when it matches the hand's type. Otherwise its object is recycled and only its
    /// descriptor is kept in the slot.
    /// </summary>
    private IEnumerator waitThenEquipGunWithDescriptor(Gun.GunDescriptor descriptor, bool alreadyCarrying)
    {
        while (body == null)
        {
            yield return new WaitForEndOfFrame();
        }

        bool firstWeapon = true;
        if (smgDescriptor != null || shotgunDescriptor != null || rifleDescriptor != null)
        {
            firstWeapon = false;
        }

        Gun gunComponent = Gun.CreateFromDescriptor(descriptor);
        if (gunComponent != null)
        {
            Gun.GunDescriptor descriptorToDrop = null;
            switch (descriptor.type)
            {
                case Gun.Type.PISTOL:
                    descriptorToDrop = pistolDescriptor;
                    break;
                case Gun.Type.SMG:
                    if (photonView.isMine && AiPhotonViewId() < 0 && MatchManager.isInTutorial)
                    {
                        TutorialManager.Current().PlayerPickedUpSMG();
                    }
                    descriptorToDrop = smgDescriptor;
                    break;
                case Gun.Type.SHOTGUN:
                    descriptorToDrop = shotgunDescriptor;
                    break;
                case Gun.Type.RIFLE:
                    descriptorToDrop = rifleDescriptor;
                    break;
            }

            if (!alreadyCarrying && descriptorToDrop != null)
            {
                // NOTE: this descriptor may be null for some players but not others...which may make the "drop old descriptor" RPC fail if the users gets out of sync with this instance
                Arena.Current().photonView.RPC("DropGunPickup", PhotonTargets.MasterClient, new object[] { transform.position + Vector3.up * 0.5f, transform.rotation, descriptorToDrop.worldCounterpartId });
            }

            if (alreadyCarrying || currentGunDescriptor == null || currentGunDescriptor.type == descriptor.type)
            {
                body.RigGun(gunComponent);
                currentGunDescriptor = descriptor;
                fireEffect.SetGunDescriptor(descriptor);
            }
            else
            {
                gunComponent.Recycle();
            }

            switch (descriptor.type)
            {
                case Gun.Type.PISTOL:
                    pistolDescriptor = descriptor;
                    break;
                case Gun.Type.SMG:
                    smgDescriptor = descriptor;
                    break;
                case Gun.Type.SHOTGUN:
                    shotgunDescriptor = descriptor;
                    break;
                case Gun.Type.RIFLE:
                    rifleDescriptor = descriptor;
                    break;
            }

            if (photonView.isMine && AiPhotonViewId() < 0)
            {
                UIManager.Instance().DidGetWeapon(descriptor, alreadyCarrying, firstWeapon);
            }
            fireEffect.SetAttackOrigin(body.attackTransform);
            UpdateAmmoCapacities();

            // A reward gun equipped with alreadyCarrying false marks the bonus as delivered. The
            // stored key is deleted now if the player has spawned, and otherwise in Spawn.
            if (!alreadyCarrying && descriptor.isReward)
            {
                receivedBonusGun = true;
                if (hasSpawned)
                {
                    PlayerPrefs.DeleteKey("StartBonusDescriptor");
                }
            }
        }
    }

    /// <summary>
    /// Requests every ammo pickup within 2 units on the Pickups layer, up to 6 colliders, once per
    /// pickup even if it has several colliders. Called after capacities change, so newly freed room
    /// is filled from nearby ammo.
    /// </summary>
    protected void TryGrabAmmo()
    {
        int numColliders = Physics.OverlapSphereNonAlloc(transform.position, 2f, ammoColliders, 1 << LayerMask.NameToLayer("Pickups"));
        if (numColliders > ammoColliders.Length)
        {
            numColliders = ammoColliders.Length;
        }
        grabbedAmmoPickups.Clear();
        for (int i = 0; i < numColliders; i++)
        {
            AmmoPickup ammoPickup;
            if (!Arena.TryGetAmmoPickupFromCollider(ammoColliders[i], out ammoPickup))
                continue;

            if (ammoPickup != null && !grabbedAmmoPickups.Contains(ammoPickup))
            {
                TryGetAmmo(ammoPickup);
                grabbedAmmoPickups.Add(ammoPickup);
            }
        }
    }
    private Collider[] ammoColliders = new Collider[6];
    private List<AmmoPickup> grabbedAmmoPickups = new List<AmmoPickup>();
    /// <summary>
    /// Per-type lists of nearby pickups, sorted nearest first; the first entry is what the
    /// comparison UI shows.
    /// </summary>
    private Dictionary<Clothing.Type, List<ClothingPickup>> proximalClothingPickups = new Dictionary<Clothing.Type, List<ClothingPickup>>();
    private Dictionary<Gun.Type, List<GunPickup>> proximalWeaponPickups = new Dictionary<Gun.Type, List<GunPickup>>();
    private List<HealthPickup> proximalHealthPickups = new List<HealthPickup>();
    private List<GrenadePickup> proximalGrenadePickups = new List<GrenadePickup>();

    /// <summary>
    /// Local human only. Adds the pickup to its type's list, re-sorts by squared distance from the
    /// player's current position, and tells the UI when a different, non-null pickup is now
    /// nearest.
    /// </summary>
    public void RegisterClothingForComparison(ClothingPickup clothingPickup)
    {
        if (!photonView.isMine || AiPhotonViewId() >= 0)
        {
            return;
        }

        if (clothingPickup == null || clothingPickup.descriptor == null)
        {
            return;
        }
        if (!proximalClothingPickups.ContainsKey(clothingPickup.descriptor.type))
        {
            proximalClothingPickups.Add(clothingPickup.descriptor.type, new List<ClothingPickup>());
        }
        List<ClothingPickup> proximalPickups = proximalClothingPickups[clothingPickup.descriptor.type];

        ClothingPickup formerClosest = null;
        ClothingPickup newClosest = null;

        if (proximalPickups.Count > 0)
        {
            formerClosest = proximalPickups[0];
        }

        if (!proximalPickups.Contains(clothingPickup))
        {
            proximalPickups.Add(clothingPickup);
        }

        proximalPickups.Sort(delegate(ClothingPickup p1, ClothingPickup p2)
        {
            float p1Dist = Vector3.SqrMagnitude(p1.transform.position - transform.position);
            float p2Dist = Vector3.SqrMagnitude(p2.transform.position - transform.position);

            return p1Dist.CompareTo(p2Dist);
        });

        if (proximalPickups.Count > 0)
        {
            newClosest = proximalPickups[0];
        }

        if (formerClosest != newClosest && newClosest != null)
        {
            UIManager.Instance().SetClothingComparison(clothingPickup.descriptor.type, newClosest);
        }
    }

    /// <summary>
    /// Removes the pickup and re-sorts. Unlike registration, the UI is told even when the list is
    /// now empty, receiving null to clear the comparison.
    /// </summary>
    public void DeregisterClothingForComparison(ClothingPickup clothingPickup)
    {
        if (!photonView.isMine || AiPhotonViewId() >= 0)
        {
            return;
        }

        if (clothingPickup == null || clothingPickup.descriptor == null)
        {
            return;
        }
        if (!proximalClothingPickups.ContainsKey(clothingPickup.descriptor.type))
        {
            proximalClothingPickups.Add(clothingPickup.descriptor.type, new List<ClothingPickup>());
        }
        List<ClothingPickup> proximalPickups = proximalClothingPickups[clothingPickup.descriptor.type];

        ClothingPickup formerClosest = null;
        ClothingPickup newClosest = null;

        if (proximalPickups.Count > 0)
        {
            formerClosest = proximalPickups[0];
        }
        if (proximalPickups.Contains(clothingPickup))
        {
            proximalPickups.Remove(clothingPickup);
        }

        proximalPickups.Sort(delegate(ClothingPickup p1, ClothingPickup p2)
        {
            float p1Dist = Vector3.SqrMagnitude(p1.transform.position - transform.position);
            float p2Dist = Vector3.SqrMagnitude(p2.transform.position - transform.position);

            return p1Dist.CompareTo(p2Dist);
        });

        if (proximalPickups.Count > 0)
        {
            newClosest = proximalPickups[0];
        }

        if (formerClosest != newClosest)
        {
            UIManager.Instance().SetClothingComparison(clothingPickup.descriptor.type, newClosest);
        }
    }

    /// <summary>
    /// Same as the clothing version, and also refreshes that gun type's ammo display when the
    /// nearest pickup changes.
    /// </summary>
    public void RegisterWeaponForComparison(GunPickup weaponPickup)
    {
        if (!photonView.isMine || AiPhotonViewId() >= 0)
        {
            return;
        }

        if (weaponPickup == null || weaponPickup.gunDescriptor == null)
        {
            return;
        }
        if (!proximalWeaponPickups.ContainsKey(weaponPickup.gunDescriptor.type))
        {
            proximalWeaponPickups.Add(weaponPickup.gunDescriptor.type, new List<GunPickup>());
        }
        List<GunPickup> proximalPickups = proximalWeaponPickups[weaponPickup.gunDescriptor.type];

        GunPickup formerClosest = null;
        GunPickup newClosest = null;

        if (proximalPickups.Count > 0)
        {
            formerClosest = proximalPickups[0];
        }

        if (!proximalPickups.Contains(weaponPickup))
        {
            proximalPickups.Add(weaponPickup);
        }

        proximalPickups.Sort(delegate(GunPickup p1, GunPickup p2)
        {
            float p1Dist = Vector3.SqrMagnitude(p1.transform.position - transform.position);
            float p2Dist = Vector3.SqrMagnitude(p2.transform.position - transform.position);

            return p1Dist.CompareTo(p2Dist);
        });

        if (proximalPickups.Count > 0)
        {
            newClosest = proximalPickups[0];
        }

        if (formerClosest != newClosest && newClosest != null)
        {
            UIManager.Instance().SetWeaponComparison(weaponPickup.gunDescriptor.type, newClosest);
            switch (weaponPickup.gunDescriptor.type)
            {
                case Gun.Type.SMG:
                    UIManager.Instance().UpdateAmmo(Gun.Type.SMG, smgAmmo, smgCapacity, smgBonusCapacity);
                    break;
                case Gun.Type.SHOTGUN:
                    UIManager.Instance().UpdateAmmo(Gun.Type.SHOTGUN, shotgunAmmo, shotgunCapacity, shotgunBonusCapacity);
                    break;
                case Gun.Type.RIFLE:
                    UIManager.Instance().UpdateAmmo(Gun.Type.RIFLE, rifleAmmo, rifleCapacity, rifleBonusCapacity);
                    break;
            }
        }
    }

    /// <summary>
    /// Removal counterpart; a null nearest pickup clears the weapon comparison and still refreshes
    /// the ammo display.
    /// </summary>
    public void DeregisterWeaponForComparison(GunPickup weaponPickup)
    {
        if (!photonView.isMine || AiPhotonViewId() >= 0)
        {
            return;
        }

        if (weaponPickup == null || weaponPickup.gunDescriptor == null)
        {
            return;
        }
        if (!proximalWeaponPickups.ContainsKey(weaponPickup.gunDescriptor.type))
        {
            proximalWeaponPickups.Add(weaponPickup.gunDescriptor.type, new List<GunPickup>());
        }
        List<GunPickup> proximalPickups = proximalWeaponPickups[weaponPickup.gunDescriptor.type];

        GunPickup formerClosest = null;
        GunPickup newClosest = null;

        if (proximalPickups.Count > 0)
        {
            formerClosest = proximalPickups[0];
        }
        if (proximalPickups.Contains(weaponPickup))
        {
            proximalPickups.Remove(weaponPickup);
        }

        proximalPickups.Sort(delegate(GunPickup p1, GunPickup p2)
        {
            float p1Dist = Vector3.SqrMagnitude(p1.transform.position - transform.position);
            float p2Dist = Vector3.SqrMagnitude(p2.transform.position - transform.position);

            return p1Dist.CompareTo(p2Dist);
        });

        if (proximalPickups.Count > 0)
        {
            newClosest = proximalPickups[0];
        }

        if (formerClosest != newClosest)
        {
            UIManager.Instance().SetWeaponComparison(weaponPickup.gunDescriptor.type, newClosest);
            switch (weaponPickup.gunDescriptor.type)
            {
                case Gun.Type.SMG:
                    UIManager.Instance().UpdateAmmo(Gun.Type.SMG, smgAmmo, smgCapacity, smgBonusCapacity);
                    break;
                case Gun.Type.SHOTGUN:
                    UIManager.Instance().UpdateAmmo(Gun.Type.SHOTGUN, shotgunAmmo, shotgunCapacity, shotgunBonusCapacity);
                    break;
                case Gun.Type.RIFLE:
                    UIManager.Instance().UpdateAmmo(Gun.Type.RIFLE, rifleAmmo, rifleCapacity, rifleBonusCapacity);
                    break;
            }
        }
    }

    /// <summary>
    /// Health pickups share one list, nearest first, with the same rules as the clothing version.
    /// </summary>
    public void RegisterHealthPickupForComparison(HealthPickup healthPickup)
    {
        if (!photonView.isMine || AiPhotonViewId() >= 0)
        {
            return;
        }

        if (healthPickup == null)
        {
            return;
        }

        HealthPickup formerClosest = null;
        HealthPickup newClosest = null;

        if (proximalHealthPickups.Count > 0)
        {
            formerClosest = proximalHealthPickups[0];
        }

        if (!proximalHealthPickups.Contains(healthPickup))
        {
            proximalHealthPickups.Add(healthPickup);
        }

        proximalHealthPickups.Sort(delegate(HealthPickup p1, HealthPickup p2)
        {
            float p1Dist = Vector3.SqrMagnitude(p1.transform.position - transform.position);
            float p2Dist = Vector3.SqrMagnitude(p2.transform.position - transform.position);

            return p1Dist.CompareTo(p2Dist);
        });

        if (proximalHealthPickups.Count > 0)
        {
            newClosest = proximalHealthPickups[0];
        }

        if (formerClosest != newClosest && newClosest != null)
        {
            UIManager.Instance().SetHealthPickupComparison(newClosest);
        }
    }

    /// <summary>
    /// Removal counterpart; passes null when the list empties.
    /// </summary>
    public void DeregisterHealthPickupForComparison(HealthPickup healthPickup)
    {
        if (!photonView.isMine || AiPhotonViewId() >= 0)
        {
            return;
        }

        if (healthPickup == null)
        {
            return;
        }

        HealthPickup formerClosest = null;
        HealthPickup newClosest = null;

        if (proximalHealthPickups.Count > 0)
        {
            formerClosest = proximalHealthPickups[0];
        }
        if (proximalHealthPickups.Contains(healthPickup))
        {
            proximalHealthPickups.Remove(healthPickup);
        }

        proximalHealthPickups.Sort(delegate(HealthPickup p1, HealthPickup p2)
        {
            float p1Dist = Vector3.SqrMagnitude(p1.transform.position - transform.position);
            float p2Dist = Vector3.SqrMagnitude(p2.transform.position - transform.position);

            return p1Dist.CompareTo(p2Dist);
        });

        if (proximalHealthPickups.Count > 0)
        {
            newClosest = proximalHealthPickups[0];
        }

        if (formerClosest != newClosest)
        {
            UIManager.Instance().SetHealthPickupComparison(newClosest);
        }
    }

    /// <summary>
    /// Grenade pickups share one list, nearest first.
    /// </summary>
    public void RegisterGrenadePickupForComparison(GrenadePickup grenadePickup)
    {
        if (!photonView.isMine || AiPhotonViewId() >= 0)
        {
            return;
        }

        if (grenadePickup == null)
        {
            return;
        }

        GrenadePickup formerClosest = null;
        GrenadePickup newClosest = null;

        if (proximalGrenadePickups.Count > 0)
        {
            formerClosest = proximalGrenadePickups[0];
        }

        if (!proximalGrenadePickups.Contains(grenadePickup))
        {
            proximalGrenadePickups.Add(grenadePickup);
        }

        proximalGrenadePickups.Sort(delegate(GrenadePickup p1, GrenadePickup p2)
        {
            float p1Dist = Vector3.SqrMagnitude(p1.transform.position - transform.position);
            float p2Dist = Vector3.SqrMagnitude(p2.transform.position - transform.position);

            return p1Dist.CompareTo(p2Dist);
        });

        if (proximalGrenadePickups.Count > 0)
        {
            newClosest = proximalGrenadePickups[0];
        }

        if (formerClosest != newClosest && newClosest != null)
        {
            UIManager.Instance().SetGrenadePickupComparison(newClosest);
        }
    }

    /// <summary>
    /// Removal counterpart; passes null when the list empties.
    /// </summary>
    public void DeregisterGrenadePickupForComparison(GrenadePickup grenadePickup)
    {
        if (!photonView.isMine || AiPhotonViewId() >= 0)
        {
            return;
        }

        if (grenadePickup == null)
        {
            return;
        }

        GrenadePickup formerClosest = null;
        GrenadePickup newClosest = null;

        if (proximalGrenadePickups.Count > 0)
        {
            formerClosest = proximalGrenadePickups[0];
        }
        if (proximalGrenadePickups.Contains(grenadePickup))
        {
            proximalGrenadePickups.Remove(grenadePickup);
        }

        proximalGrenadePickups.Sort(delegate(GrenadePickup p1, GrenadePickup p2)
        {
            float p1Dist = Vector3.SqrMagnitude(p1.transform.position - transform.position);
            float p2Dist = Vector3.SqrMagnitude(p2.transform.position - transform.position);

            return p1Dist.CompareTo(p2Dist);
        });

        if (proximalGrenadePickups.Count > 0)
        {
            newClosest = proximalGrenadePickups[0];
        }

        if (formerClosest != newClosest)
        {
            UIManager.Instance().SetGrenadePickupComparison(newClosest);
        }
    }

    /// <summary>
    /// Owner only. Capacities become 1 plus the backpack's health and grenade stats. When a count
    /// exceeds its new capacity, one recorded pickup per surplus item is dropped through the master
    /// client and the count is clamped: 3 packs with a new capacity of 1 drop 2 pickups. The count
    /// is clamped even when fewer ids were recorded.
    /// </summary>
    private void UpdateConsumableCapacities()
    {
        if (!photonView.isMine)
        {
            return;
        }

        int formerHealthPackCapacity = healthPackCapacity;
        int formerGrenadeCapacity = grenadeCapacity;

        int newHealthPackCapacity = 1;
        int newGrenadeCapacity = 1;
        if (backpackDescriptor != null)
        {
            newHealthPackCapacity += backpackDescriptor.healthStat;
            newGrenadeCapacity += backpackDescriptor.grenadeStat;
        }

        if (healthPacks > newHealthPackCapacity)
        {
            int difference = healthPacks - newHealthPackCapacity;
            while (difference > 0 && healthPickupIds.Count > 0)
            {
                int healthPickupId = healthPickupIds[0];
                Arena.Current().photonView.RPC("DropHealthPickup", PhotonTargets.MasterClient, new object[] { transform.position + Vector3.up * 0.5f, transform.rotation, healthPickupId });

                difference--;
                healthPickupIds.Remove(healthPickupId);
            }
            healthPacks = newHealthPackCapacity;
        }
        if (grenades > newGrenadeCapacity)
        {
            int difference = grenades - newGrenadeCapacity;
            while (difference > 0 && grenadePickupIds.Count > 0)
            {
                int grenadePickupId = grenadePickupIds[0];
                Arena.Current().photonView.RPC("DropGrenadePickup", PhotonTargets.MasterClient, new object[] { transform.position + Vector3.up * 0.5f, transform.rotation, grenadePickupId });

                difference--;
                grenadePickupIds.Remove(grenadePickupId);
            }
            grenades = newGrenadeCapacity;
        }

        healthPackCapacity = newHealthPackCapacity;
        grenadeCapacity = newGrenadeCapacity;

        if (AiPhotonViewId() < 0)
        {
            UIManager.Instance().UpdateHealthPacks(healthPacks, healthPackCapacity);
            UIManager.Instance().UpdateGrenades(grenades, grenadeCapacity);
        }
    }

    /// <summary>
    /// Sums armor, speed and visibility from head, face, body, legs and feet (not the backpack),
    /// adds upgrade bonuses for the local human, and converts the sums through Clothing's Actual
    /// functions. Animator speed follows the speed multiplier, and the local human's camera field
    /// of view tweens to baseFov times visibility.
    /// </summary>
    private void UpdateClothingStats()
    {
        float newArmor = 0f;
        float newSpeed = 0f;
        float newVisibility = 0f;

        if (headDescriptor != null)
        {
            newArmor += headDescriptor.armorStat;
            newSpeed += headDescriptor.speedStat;
            newVisibility += headDescriptor.visibilityStat;
        }
        if (faceDescriptor != null)
        {
            newArmor += faceDescriptor.armorStat;
            newSpeed += faceDescriptor.speedStat;
            newVisibility += faceDescriptor.visibilityStat;
        }
        if (bodyDescriptor != null)
        {
            newArmor += bodyDescriptor.armorStat;
            newSpeed += bodyDescriptor.speedStat;
            newVisibility += bodyDescriptor.visibilityStat;
        }
        if (legsDescriptor != null)
        {
            newArmor += legsDescriptor.armorStat;
            newSpeed += legsDescriptor.speedStat;
            newVisibility += legsDescriptor.visibilityStat;
        }
        if (feetDescriptor != null)
        {
            newArmor += feetDescriptor.armorStat;
            newSpeed += feetDescriptor.speedStat;
            newVisibility += feetDescriptor.visibilityStat;
        }

        if (photonView.isMine && AiPhotonViewId() < 0)
        {
            newArmor += Clothing.ArmorBonus(GameController.armorLevel);
            newSpeed += Clothing.SpeedBonus(GameController.speedLevel);
        }

        damageResistance = Clothing.ActualArmor(newArmor);
        speedMultiplier = Clothing.ActualSpeed(newSpeed);
        visibilityMultiplier = Clothing.ActualVisibility(newVisibility);

        if (animator != null)
        {
            animator.speed = speedMultiplier;
        }
        if (photonView.isMine && AiPhotonViewId() < 0)
        {
            if (wideViewJob != null)
            {
                wideViewJob.Kill();
            }
            wideViewJob = new Job(ChangeCameraFov(visibilityMultiplier), true);
        }
    }

    /// <summary>
    /// Owner only. Each held gun's capacity comes from its descriptor. Bonus room comes from the
    /// capacity stats of body, legs and backpack, plus the local human's upgrade, split into
    /// per-type bonuses by Gun.ActualCapacityBonuses and zeroed for types not held. A held type is
    /// updated only when its capacity or bonus changed; surplus ammo is dropped and the count
    /// clamped. Nearby ammo is grabbed afterward.
    /// </summary>
    private void UpdateAmmoCapacities()
    {
        if (!photonView.isMine)
        {
            return;
        }

        int formerSmgCapacity = smgCapacity;
        int formerShotgunCapacity = shotgunCapacity;
        int formerRifleCapacity = rifleCapacity;

        int newSmgCapacity = 0;
        int newShotgunCapacity = 0;
        int newRifleCapacity = 0;

        int formerSmgBonus = smgBonusCapacity;
        int formerShotgunBonus = shotgunBonusCapacity;
        int formerRifleBonus = rifleBonusCapacity;

        int actualSmgBonus = 0;
        int actualShotgunBonus = 0;
        int actualRifleBonus = 0;

        if (smgDescriptor != null)
        {
            newSmgCapacity = smgDescriptor.capacity;
        }
        if (shotgunDescriptor != null)
        {
            newShotgunCapacity = shotgunDescriptor.capacity;
        }
        if (rifleDescriptor != null)
        {
            newRifleCapacity = rifleDescriptor.capacity;
        }

        float capacityStatSum = 0f;
        if (bodyDescriptor != null)
        {
            capacityStatSum += bodyDescriptor.capacityStat;
        }
        if (legsDescriptor != null)
        {
            capacityStatSum += legsDescriptor.capacityStat;
        }
        if (backpackDescriptor != null)
        {
            capacityStatSum += backpackDescriptor.capacityStat;
        }

        if (photonView.isMine && AiPhotonViewId() < 0)
        {
            capacityStatSum += Clothing.CapacityBonus(GameController.ammoLevel);
        }

        Gun.ActualCapacityBonuses(capacityStatSum, out actualSmgBonus, out actualShotgunBonus, out actualRifleBonus);

        if (smgDescriptor == null)
        {
            actualSmgBonus = 0;
        }
        if (shotgunDescriptor == null)
        {
            actualShotgunBonus = 0;
        }
        if (rifleDescriptor == null)
        {
            actualRifleBonus = 0;
        }

        if (smgDescriptor != null && (newSmgCapacity != formerSmgCapacity || actualSmgBonus != formerSmgBonus))
        {
            smgCapacity = newSmgCapacity;
            smgBonusCapacity = actualSmgBonus;
            // Example: capacity 60 with bonus 15 and 90 rounds leaves 15 surplus. DropExtraAmmo
            // drops pickups only for full pickup amounts, while the count is clamped to 75 either
            // way.
            if (smgAmmo > smgCapacity + smgBonusCapacity)
            {
                DropExtraAmmo(smgAmmo - (smgCapacity + smgBonusCapacity), Gun.Type.SMG);
                smgAmmo = smgCapacity + smgBonusCapacity;
            }
            if (AiPhotonViewId() < 0)
            {
                UIManager.Instance().UpdateAmmo(Gun.Type.SMG, smgAmmo, smgCapacity, smgBonusCapacity);
            }
        }

        if (shotgunDescriptor != null && (newShotgunCapacity != formerShotgunCapacity || actualShotgunBonus != formerShotgunBonus))
        {
            shotgunCapacity = newShotgunCapacity;
            shotgunBonusCapacity = actualShotgunBonus;
            if (shotgunAmmo > shotgunCapacity + shotgunBonusCapacity)
            {
                DropExtraAmmo(shotgunAmmo - (shotgunCapacity + shotgunBonusCapacity), Gun.Type.SHOTGUN);
                shotgunAmmo = shotgunCapacity + shotgunBonusCapacity;
            }
            if (AiPhotonViewId() < 0)
            {
                UIManager.Instance().UpdateAmmo(Gun.Type.SHOTGUN, shotgunAmmo, shotgunCapacity, shotgunBonusCapacity);
            }
        }

        if (rifleDescriptor != null && (newRifleCapacity != formerRifleCapacity || actualRifleBonus != formerRifleBonus))
        {
            rifleCapacity = newRifleCapacity;
            rifleBonusCapacity = actualRifleBonus;
            if (rifleAmmo > rifleCapacity + rifleBonusCapacity)
            {
                DropExtraAmmo(rifleAmmo - (rifleCapacity + rifleBonusCapacity), Gun.Type.RIFLE);
                rifleAmmo = rifleCapacity + rifleBonusCapacity;
            }
            if (AiPhotonViewId() < 0)
            {
                UIManager.Instance().UpdateAmmo(Gun.Type.RIFLE, rifleAmmo, rifleCapacity, rifleBonusCapacity);
            }
        }

        TryGrabAmmo();
    }

    /// <summary>
    /// Drops one recorded pickup, at a random yaw, for each full AmmoPickup.AmmoAmount in amount. A
    /// remainder smaller than one pickup's worth, or running out of recorded ids, stops the
    /// dropping.
    /// </summary>
    private void DropExtraAmmo(int amount, Gun.Type ofType)
    {
        List<int> ammoPickupIds = null;
        switch (ofType)
        {
            case Gun.Type.SMG:
                ammoPickupIds = smgAmmoPickupIds;
                break;
            case Gun.Type.SHOTGUN:
                ammoPickupIds = shotgunAmmoPickupIds;
                break;
            case Gun.Type.RIFLE:
                ammoPickupIds = rifleAmmoPickupIds;
                break;
            default:
                return;
        }
        while (amount >= AmmoPickup.AmmoAmount(ofType) && ammoPickupIds.Count > 0)
        {
            int ammoId = ammoPickupIds[0];
            Arena.Current().photonView.RPC("DropAmmoPickup", PhotonTargets.MasterClient, new object[] { transform.position + Vector3.up * 0.5f, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f), ammoId });

            ammoPickupIds.Remove(ammoId);
            amount -= AmmoPickup.AmmoAmount(ofType);
        }
    }

    /// <summary>
    /// Negative counts are reset to 0 first. An empty SMG, shotgun or rifle refuses to fire.
    /// Otherwise the round is spent only on the owner, whose count is then synced; remote copies
    /// answer true without changing theirs. Any other type, such as the pistol, always fires.
    /// </summary>
    public bool SpendAmmo(Gun.Type forGunType)
    {
        if (smgAmmo < 0)
        {
            smgAmmo = 0;
        }
        if (shotgunAmmo < 0)
        {
            shotgunAmmo = 0;
        }
        if (rifleAmmo < 0)
        {
            rifleAmmo = 0;
        }

        switch (forGunType)
        {
            case Gun.Type.SMG:
                if (smgAmmo <= 0)
                {
                    return false;
                }
                else
                {
                    if (photonView.isMine)
                    {
                        smgAmmo--;
                        if (this == myPlayer)
                        {
                            UIManager.Instance().UpdateAmmo(Gun.Type.SMG, smgAmmo, smgCapacity, smgBonusCapacity);
                        }
                    }
                    return true;
                }
            case Gun.Type.SHOTGUN:
                if (shotgunAmmo <= 0)
                {
                    return false;
                }
                else
                {
                    if (photonView.isMine)
                    {
                        shotgunAmmo--;
                        if (this == myPlayer)
                        {
                            UIManager.Instance().UpdateAmmo(Gun.Type.SHOTGUN, shotgunAmmo, shotgunCapacity, shotgunBonusCapacity);
                        }
                    }
                    return true;
                }
            case Gun.Type.RIFLE:
                if (rifleAmmo <= 0)
                {
                    return false;
                }
                else
                {
                    if (photonView.isMine)
                    {
                        rifleAmmo--;
                        if (this == myPlayer)
                        {
                            UIManager.Instance().UpdateAmmo(Gun.Type.RIFLE, rifleAmmo, rifleCapacity, rifleBonusCapacity);
                        }
                    }
                    return true;
                }
        }

        return true;
    }

    /// <summary>
    /// Owner only, and only for a visible pickup. Asks the master client for the pickup when a gun
    /// of that type is held and its ammo is below capacity plus bonus. A full human player gets the
    /// denial UI; with no gun of that type, nothing happens.
    /// </summary>
    public void TryGetAmmo(AmmoPickup ammoPickup)
    {
        if (!photonView.isMine)
        {
            return;
        }

        if (ammoPickup == null || ammoPickup.IsHidden())
        {
            return;
        }
        switch (ammoPickup.ammoType)
        {
            case Gun.Type.SMG:
                if (smgDescriptor != null)
                {
                    if (smgAmmo < smgCapacity + smgBonusCapacity)
                    {
                        ammoPickup.photonView.RPC("PickUp", PhotonTargets.MasterClient, new object[] { photonView.viewID });
                    }
                    else
                    {
                        if (AiPhotonViewId() < 0)
                        {
                            UIManager.Instance().DidDenyAmmo(Gun.Type.SMG);
                        }
                    }
                }
                break;
            case Gun.Type.SHOTGUN:
                if (shotgunDescriptor != null)
                {
                    if (shotgunAmmo < shotgunCapacity + shotgunBonusCapacity)
                    {
                        ammoPickup.photonView.RPC("PickUp", PhotonTargets.MasterClient, new object[] { photonView.viewID });
                    }
                    else
                    {
                        if (AiPhotonViewId() < 0)
                        {
                            UIManager.Instance().DidDenyAmmo(Gun.Type.SHOTGUN);
                        }
                    }
                }
                break;
            case Gun.Type.RIFLE:
                if (rifleDescriptor != null)
                {
                    if (rifleAmmo < rifleCapacity + rifleBonusCapacity)
                    {
                        ammoPickup.photonView.RPC("PickUp", PhotonTargets.MasterClient, new object[] { photonView.viewID });
                    }
                    else
                    {
                        if (AiPhotonViewId() < 0)
                        {
                            UIManager.Instance().DidDenyAmmo(Gun.Type.RIFLE);
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Owner only. Adds the ammo, clamps it to capacity plus bonus, and shows only the amount
    /// actually gained: 80 of 90 plus a 30-round pickup becomes 90, with 10 shown. The pickup's
    /// view id is recorded once, for later dropping or crating.
    /// </summary>
    [PunRPC]
    protected void GiveAmmo(int ammoType, int ammoAmount, Vector3 position, int pickupViewId)
    {
        if (!photonView.isMine)
        {
            return;
        }

        Gun.Type gunType = (Gun.Type)ammoType;
        int formerAmount;
        int actualChange = ammoAmount;
        switch (gunType)
        {
            case Gun.Type.SMG:
                formerAmount = smgAmmo;
                smgAmmo += ammoAmount;
                if (smgAmmo > smgCapacity + smgBonusCapacity)
                {
                    smgAmmo = smgCapacity + smgBonusCapacity;
                }
                actualChange = smgAmmo - formerAmount;
                if (AiPhotonViewId() < 0)
                {
                    UIManager.Instance().UpdateAmmo(Gun.Type.SMG, smgAmmo, smgCapacity, smgBonusCapacity);
                    if (actualChange > 0)
                    {
                        PrefabFactory.Instance().CreatePickupUI(AmmoPickupUI.IndicatorType.SMG, actualChange, position);
                        UIManager.Instance().DidGetAmmo(Gun.Type.SMG);
                    }
                }
                if (!smgAmmoPickupIds.Contains(pickupViewId))
                {
                    smgAmmoPickupIds.Add(pickupViewId);
                }
                break;
            case Gun.Type.SHOTGUN:
                formerAmount = shotgunAmmo;
                shotgunAmmo += ammoAmount;
                if (shotgunAmmo > shotgunCapacity + shotgunBonusCapacity)
                {
                    shotgunAmmo = shotgunCapacity + shotgunBonusCapacity;
                }
                actualChange = shotgunAmmo - formerAmount;
                if (AiPhotonViewId() < 0)
                {
                    UIManager.Instance().UpdateAmmo(Gun.Type.SHOTGUN, shotgunAmmo, shotgunCapacity, shotgunBonusCapacity);
                    if (actualChange > 0)
                    {
                        PrefabFactory.Instance().CreatePickupUI(AmmoPickupUI.IndicatorType.SHOTGUN, actualChange, position);
                        UIManager.Instance().DidGetAmmo(Gun.Type.SHOTGUN);
                    }
                }
                if (!shotgunAmmoPickupIds.Contains(pickupViewId))
                {
                    shotgunAmmoPickupIds.Add(pickupViewId);
                }
                break;
            case Gun.Type.RIFLE:
                formerAmount = rifleAmmo;
                rifleAmmo += ammoAmount;
                if (rifleAmmo > rifleCapacity + rifleBonusCapacity)
                {
                    rifleAmmo = rifleCapacity + rifleBonusCapacity;
                }
                actualChange = rifleAmmo - formerAmount;
                if (AiPhotonViewId() < 0)
                {
                    UIManager.Instance().UpdateAmmo(Gun.Type.RIFLE, rifleAmmo, rifleCapacity, rifleBonusCapacity);
                    if (actualChange > 0)
                    {
                        PrefabFactory.Instance().CreatePickupUI(AmmoPickupUI.IndicatorType.RIFLE, actualChange, position);
                        UIManager.Instance().DidGetAmmo(Gun.Type.RIFLE);
                    }
                }
                if (!rifleAmmoPickupIds.Contains(pickupViewId))
                {
                    rifleAmmoPickupIds.Add(pickupViewId);
                }
                break;
        }
    }

    /// <summary>
    /// Owner only, and only below capacity; a full player ignores the RPC and records nothing. The
    /// pickup id is kept for later dropping or crating.
    /// </summary>
    [PunRPC]
    protected void GiveHealthPickup(int pickupViewId)
    {
        if (photonView.isMine && healthPacks < healthPackCapacity)
        {
            healthPacks++;
            if (AiPhotonViewId() < 0)
            {
                UIManager.Instance().UpdateHealthPacks(healthPacks, healthPackCapacity);
                UIManager.Instance().DidChangeHealthPickups(healthPacks);
                MissionsManager.Instance().EquippedItem( MissionGoal.EQUIP_HEALTH, Rarity.COMMON, pickupViewId );
            }
            if (!healthPickupIds.Contains(pickupViewId))
            {
                healthPickupIds.Add(pickupViewId);
            }
        }

    }

    /// <summary>
    /// Grenade counterpart of GiveHealthPickup, with the same capacity rule and id recording.
    /// </summary>
    [PunRPC]
    protected void GiveGrenadePickup(int pickupViewId)
    {
        if (photonView.isMine && grenades < grenadeCapacity)
        {
            grenades++;
            if (AiPhotonViewId() < 0)
            {
                UIManager.Instance().UpdateGrenades(grenades, grenadeCapacity);
                UIManager.Instance().DidChangeGrenadePickups(grenades);
                MissionsManager.Instance().EquippedItem( MissionGoal.EQUIP_GRENADE, Rarity.COMMON, pickupViewId );
            }

            if (!grenadePickupIds.Contains(pickupViewId))
            {
                grenadePickupIds.Add(pickupViewId);
            }
        }
    }

    /// <summary>
    /// The five worn slots in fixed order; entries may be null, and the backpack is not included.
    /// </summary>
    public Clothing.ClothingComboDescriptor[] ClothingDescriptors()
    {
        Clothing.ClothingComboDescriptor[] descriptors = { headDescriptor, faceDescriptor, bodyDescriptor, legsDescriptor, feetDescriptor };
        return descriptors;
    }

    /// <summary>
    /// Guns in the order pistol, SMG, shotgun, rifle; empty slots are null.
    /// </summary>
    public Gun.GunDescriptor[] GunDescriptors()
    {
        Gun.GunDescriptor[] descriptors = { pistolDescriptor, smgDescriptor, shotgunDescriptor, rifleDescriptor };
        return descriptors;
    }
}
