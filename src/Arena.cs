/*
 * Holds the state of the current play area and the server-side rules for spawning and dropping
 * loot in it. Awake publishes the instance through Current. Two conversions map between world
 * space and a normalized 0..1 grid spanned by the origin, right and forward transforms, and the
 * spawning code uses that grid to pick random drop points. Each Register method adds a pickup to a
 * per-arena list and its colliders to static lookup maps, so code holding a collider can find its
 * pickup. Photon RPCs ask the master client to drop hidden pickups by view id or to create crates
 * and reward guns, while the grenade effect RPCs run on every client.
 */
using Photon;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public partial class Arena : PunBehaviour {
    const int outdoorMask = 47504;
    const int indoorMask = 214624;

    /// <summary>
    /// Sets the bucket count for the segmented collider map: GetSegmentKey takes a remainder by
    /// twice this value, so keys run from 0 to 19.
    /// </summary>
    const int worldDictSegmentation = 10;

    [SerializeField]
    private SurfaceType defaultSurface = SurfaceType.CARPET;

    [SerializeField]
    private Color clearColor;

    [SerializeField]
    AIWanderLoop aiWanderLoop;
    [SerializeField]
    Transform origin;
    [SerializeField]
    Transform right;
    [SerializeField]
    Transform forward;
    [SerializeField]
    public LootArea[] lootAreas;

    [SerializeField]
    GameObject grenadePrefab;
    [SerializeField]
    GameObject grenadeSplashPrefab;

    /// <summary>
    /// These maps are static, so they outlive any single Arena and keep their entries until
    /// PurgeColliderDictionaries runs. The world map is split into buckets by GetSegmentKey, and
    /// each bucket maps colliders of every pickup kind, while each typed map below holds one kind.
    /// </summary>
    static Dictionary<int, Dictionary<Collider, WorldPickup>> worldPickupColliderDictionary = new Dictionary<int, Dictionary<Collider, WorldPickup>>();
    static Dictionary<Collider, GunPickup> gunPickupColliderDictionary = new Dictionary<Collider, GunPickup>();
    static Dictionary<Collider, ClothingPickup> clothingPickupColliderDictionary = new Dictionary<Collider, ClothingPickup>();
    static Dictionary<Collider, AmmoPickup> ammoPickupColliderDictionary = new Dictionary<Collider, AmmoPickup>();
    static Dictionary<Collider, HealthPickup> healthPickupColliderDictionary = new Dictionary<Collider, HealthPickup>();
    static Dictionary<Collider, GrenadePickup> grenadePickupColliderDictionary = new Dictionary<Collider, GrenadePickup>();
    static Dictionary<Collider, CratePickup> cratePickupColliderDictionary = new Dictionary<Collider, CratePickup>();

    /// <summary>
    /// Empties every collider map, including all buckets of the segmented one; the per-arena pickup
    /// lists are left untouched.
    /// </summary>
    public static void PurgeColliderDictionaries()
    {
        worldPickupColliderDictionary.Clear();
        gunPickupColliderDictionary.Clear();
        clothingPickupColliderDictionary.Clear();
        ammoPickupColliderDictionary.Clear();
        healthPickupColliderDictionary.Clear();
        grenadePickupColliderDictionary.Clear();
        cratePickupColliderDictionary.Clear();
    }

    /// <summary>
    /// Buckets an object by its instance id, taking the absolute value modulo 20: an id of -12345
    /// goes to bucket 5 and 40 goes to bucket 0. Registration and lookup must both use this
    /// function to reach the same bucket.
    /// </summary>
    private static int GetSegmentKey(UnityEngine.Object o)
    {
        return (Mathf.Abs(o.GetInstanceID()) % (worldDictSegmentation * 2));
    }

    /// <summary>
    /// Creates the bucket on first use, then adds the collider only if it is absent, so a collider
    /// keeps its first pickup and later registrations are ignored rather than throwing.
    /// </summary>
    void RegisterWorldPickupCollider(Collider c, WorldPickup p)
    {
        int key = GetSegmentKey(c);
        if (!worldPickupColliderDictionary.ContainsKey(key))
        {
            worldPickupColliderDictionary.Add(key, new Dictionary<Collider, WorldPickup>());
        }
        if (!worldPickupColliderDictionary[key].ContainsKey(c))
        {
            worldPickupColliderDictionary[key].Add(c, p);
        }
    }

    /// <summary>
    /// p is set to null before the early exit, so a missing bucket returns false with null;
    /// otherwise the bucket's TryGetValue decides.
    /// </summary>
    public static bool TryGetWorldPickupFromCollider(Collider c, out WorldPickup p)
    {
        int key = GetSegmentKey(c);
        p = null;
        if (!worldPickupColliderDictionary.ContainsKey(key))
        {
            return false;
        }
        return worldPickupColliderDictionary[key].TryGetValue(c, out p);
    }

    public static bool TryGetAmmoPickupFromCollider(Collider c, out AmmoPickup p)
    {
        return ammoPickupColliderDictionary.TryGetValue(c, out p);
    }

    /// <summary>
    /// Set in Awake, so Current returns whichever Arena woke most recently.
    /// </summary>
    static Arena currentArena;

    /// <summary>
    /// Edge lengths cached by WorldPositionToNormalizedPosition; zero means not yet computed.
    /// </summary>
    float width;
    float depth;

    /// <summary>
    /// Default guns are kept apart from the others; DropGunPickup searches gunPickups first and
    /// this list second.
    /// </summary>
    List<GunPickup> defaultGunPickups = new List<GunPickup>();
    List<GunPickup> gunPickups = new List<GunPickup>();
    List<ClothingPickup> clothingPickups = new List<ClothingPickup>();
    List<AmmoPickup> ammoPickups = new List<AmmoPickup>();
    List<HealthPickup> healthPickups = new List<HealthPickup>();
    List<GrenadePickup> grenadePickups = new List<GrenadePickup>();
    List<CratePickup> cratePickups = new List<CratePickup>();

    /// <summary>
    /// Edge vectors cached on first use; Vector3.zero marks them as unset, so once set they do not
    /// follow later moves of the transforms.
    /// </summary>
    Vector3 originToRight = Vector3.zero;
    Vector3 originToForward = Vector3.zero;

    /// <summary>
    /// Besides publishing this instance, it passes the arena's surface type to FootstepZone and its
    /// clear color to the main camera if one exists.
    /// </summary>
    void Awake()
    {
        currentArena = this;
        FootstepZone.defaultSurface = defaultSurface;
        if (Camera.main != null)
        {
            Camera.main.backgroundColor = clearColor;
        }
    }

    public void Initialize()
    {
        NetworkedPlayer.Create();
    }

    public static Arena Current()
    {
        return currentArena;
    }

    public AIWanderLoop AiWanderLoop()
    {
        return aiWanderLoop;
    }

    /// <summary>
    /// Adds a fraction of each edge to the origin. Vector3.Lerp clamps its factor, so (0.5, 0.25)
    /// gives origin plus half the right edge plus a quarter of the forward edge, and (1.4, -0.2)
    /// gives origin plus the whole right edge. Height follows the edge vectors and is not
    /// flattened.
    /// </summary>
    public Vector3 NormalizedPositionToWorldPosition(Vector2 normalizedPosition)
    {
        return origin.position + Vector3.Lerp(Vector3.zero, right.position - origin.position, normalizedPosition.x) + Vector3.Lerp(Vector3.zero, forward.position - origin.position, normalizedPosition.y);
    }

    public Vector2 WorldPositionToNormalizedPosition(Vector3 worldPosition)
    {
        float x, y;
        Vector3 offset = worldPosition - origin.position;
        // Removes the height of the offset before it is projected onto the edges.
        offset.y = 0; // flatten

        if (originToRight == Vector3.zero)
        {
            originToRight = right.transform.position - origin.transform.position;
        }
        if (originToForward == Vector3.zero)
        {
            originToForward = forward.transform.position - origin.transform.position;
        }

        if (width == 0f)
        {
            width = originToRight.magnitude;
        }
        if (depth == 0f)
        {
            depth = originToForward.magnitude;
        }

        // Each coordinate is the length of the offset's projection on an edge divided by that
        // edge's length: with a 10-unit right edge and a point 3 units along it, x is 0.3. A
        // magnitude has no sign, so a point 3 units on the far side of the origin also gives 0.3,
        // and points beyond an edge give values above 1.
        x = Vector3.Project(offset, originToRight).magnitude / width;
        y = Vector3.Project(offset, originToForward).magnitude / depth;
        return new Vector2(x, y);
    }

    /// <summary>
    /// Returns false without spawning for an index outside lootAreas; otherwise the area's loot
    /// kind is chosen by weight.
    /// </summary>
    public bool SpawnAreaLoot(int index)
    {
        if(index < 0 || index >= lootAreas.Length)
        {
            return false;
        }

        // Util.WeightedChoice pairs weights with options by position, so the weapon, clothing and
        // consumable rates must stay in the same order as the loot types.
        lootAreas[index].SpawnLoot(
            Util.WeightedChoice<LootArea.LootType>(
                new float[]
                {
                    ServerSideSettings.CurrentSettings().weaponDropRate,
                    ServerSideSettings.CurrentSettings().clothingDropRate,
                    ServerSideSettings.CurrentSettings().consumableDropRate,
                },
                new LootArea.LootType[]
                {
                    LootArea.LootType.WEAPONS,
                    LootArea.LootType.CLOTHING,
                    LootArea.LootType.CONSUMABLES
                }
            )
        );

        return true;
    }

    /// <summary>
    /// Spawns one extra item at a random walkable point anywhere in the arena. Rarity and kind are
    /// drawn independently from their own server-set weights, and rarity only affects weapons and
    /// clothing.
    /// </summary>
    public void SpawnExtraLoot()
    {
        Rarity rarity = Util.WeightedChoice<Rarity>(
        new float[]
        {
                    ServerSideSettings.CurrentSettings().extra_commonDropRate,
                    ServerSideSettings.CurrentSettings().extra_uncommonDropRate,
                    ServerSideSettings.CurrentSettings().extra_rareDropRate,
        },
        new Rarity[]
        {
                    Rarity.COMMON,
                    Rarity.UNCOMMON,
                    Rarity.RARE
        }
        );

        LootArea.LootType lootType = Util.WeightedChoice<LootArea.LootType>(
            new float[]
            {
                ServerSideSettings.CurrentSettings().extra_weaponDropRate,
                ServerSideSettings.CurrentSettings().extra_clothingDropRate,
                ServerSideSettings.CurrentSettings().extra_consumableDropRate,
            },
            new LootArea.LootType[]
            {
                LootArea.LootType.WEAPONS,
                LootArea.LootType.CLOTHING,
                LootArea.LootType.CONSUMABLES
            }
        );

        Vector2 normalizedPosition;
        switch (lootType)
        {
            case LootArea.LootType.WEAPONS:
                GunPickup gunPickup = GunPickup.CreateRandom(rarity);
                if (gunPickup != null)
                {
                    // The drop sits half a unit above the walkable point. Random.Range(0, 2) on
                    // ints yields 0 or 1, so half the guns are also rolled 180 degrees about the
                    // forward axis before a random spin about the vertical.
                    gunPickup.Drop(NormalizedPositionToWalkablePosition(new Vector2(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f)), out normalizedPosition) + Vector3.up * 0.5f, ((UnityEngine.Random.Range(0, 2) == 0) ? Quaternion.identity : Quaternion.Euler(Vector3.forward * 180f)) * Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0f, 360f)));
                }
                break;
            case LootArea.LootType.CLOTHING:
                ClothingPickup clothingPickup = ClothingPickup.CreateRandom(rarity);
                if (clothingPickup != null)
                {
                    clothingPickup.Drop(NormalizedPositionToWalkablePosition(new Vector2(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f)), out normalizedPosition) + Vector3.up * 0.5f, Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0f, 360f)));
                }
                break;
            case LootArea.LootType.CONSUMABLES:
                // Consumables get a third weighted pick with integer tags: 0 is ammo, 1 health and
                // 2 grenade, matching the order of the ammo, health and grenade rates.
                int consumableType = Util.WeightedChoice<int>(
            new float[]
            {
                        ServerSideSettings.CurrentSettings().ammoDropRate,
                        ServerSideSettings.CurrentSettings().healthDropRate,
                        ServerSideSettings.CurrentSettings().grenadeDropRate,
            },
            new int[]
            {
                        0,
                        1,
                        2
            }
        );
                switch (consumableType)
                {
                    case 0:
                        // Ammo is made for one gun type chosen by the smg, shotgun and rifle
                        // rates, in that order.
                        Gun.Type gunType = Util.WeightedChoice<Gun.Type>(
                    new float[]
                    {
                        ServerSideSettings.CurrentSettings().smgDropRate,
                        ServerSideSettings.CurrentSettings().shotgunDropRate,
                        ServerSideSettings.CurrentSettings().rifleDropRate,
                    },
                    new Gun.Type[]
                    {
                        Gun.Type.SMG,
                        Gun.Type.SHOTGUN,
                        Gun.Type.RIFLE
                    }
                );
                        AmmoPickup ammoPickup = AmmoPickup.Create(gunType);
                        if (ammoPickup != null)
                        {
                            ammoPickup.Drop(NormalizedPositionToWalkablePosition(new Vector2(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f)), out normalizedPosition) + Vector3.up * 0.5f, Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0f, 360f)));
                        }
                        break;
                    case 1:
                        HealthPickup healthPickup = HealthPickup.Create();
                        if (healthPickup != null)
                        {
                            healthPickup.Drop(NormalizedPositionToWalkablePosition(new Vector2(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f)), out normalizedPosition) + Vector3.up * 0.5f, Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0f, 360f)));
                        }
                        break;
                    case 2:
                        GrenadePickup grenadePickup = GrenadePickup.Create();
                        if (grenadePickup != null)
                        {
                            grenadePickup.Drop(NormalizedPositionToWalkablePosition(new Vector2(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f)), out normalizedPosition) + Vector3.up * 0.5f, Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0f, 360f)));
                        }
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// Calls GunPickup.CreateDefault once per requested gun; a count of zero or less creates none.
    /// </summary>
    public void MakeDefaultGunPickups(int numGuns)
    {
        for (int i = 0; i < numGuns; i++)
        {
            GunPickup.CreateDefault();
        }
    }

    /// <summary>
    /// Adds to the list without a duplicate check, then maps every child collider in both the
    /// segmented world map and the gun map; a collider already present keeps its earlier pickup in
    /// either map.
    /// </summary>
    public void RegisterDefaultGunPickup(GunPickup gunPickup)
    {
        defaultGunPickups.Add(gunPickup);
        foreach (Collider c in gunPickup.GetComponentsInChildren<Collider>())
        {
            RegisterWorldPickupCollider(c, gunPickup);
            if (!gunPickupColliderDictionary.ContainsKey(c))
            {
                gunPickupColliderDictionary.Add(c, gunPickup);
            }
        }
    }

    public void RegisterGunPickup(GunPickup gunPickup)
    {
        gunPickups.Add(gunPickup);
        foreach (Collider c in gunPickup.GetComponentsInChildren<Collider>())
        {
            RegisterWorldPickupCollider(c, gunPickup);
            if (!gunPickupColliderDictionary.ContainsKey(c))
            {
                gunPickupColliderDictionary.Add(c, gunPickup);
            }
        }
    }

    /// <summary>
    /// The remaining Register methods repeat this pattern with their own list and typed map, so
    /// every pickup can be found through the segmented map and through its typed map.
    /// </summary>
    public void RegisterClothingPickup(ClothingPickup clothingPickup)
    {
        clothingPickups.Add(clothingPickup);
        foreach (Collider c in clothingPickup.GetComponentsInChildren<Collider>())
        {
            RegisterWorldPickupCollider(c, clothingPickup);
            if (!clothingPickupColliderDictionary.ContainsKey(c))
            {
                clothingPickupColliderDictionary.Add(c, clothingPickup);
            }
        }
    }

    public void RegisterAmmoPickup(AmmoPickup ammoPickup)
    {
        ammoPickups.Add(ammoPickup);
        foreach (Collider c in ammoPickup.GetComponentsInChildren<Collider>())
        {
            RegisterWorldPickupCollider(c, ammoPickup);
            if (!ammoPickupColliderDictionary.ContainsKey(c))
            {
                ammoPickupColliderDictionary.Add(c, ammoPickup);
            }
        }
    }

    public void RegisterHealthPickup(HealthPickup healthPickup)
    {
        healthPickups.Add(healthPickup);
        foreach (Collider c in healthPickup.GetComponentsInChildren<Collider>())
        {
            RegisterWorldPickupCollider(c, healthPickup);
            if (!healthPickupColliderDictionary.ContainsKey(c))
            {
                healthPickupColliderDictionary.Add(c, healthPickup);
            }
        }
    }

    public void RegisterGrenadePickup(GrenadePickup grenadePickup)
    {
        grenadePickups.Add(grenadePickup);
        foreach (Collider c in grenadePickup.GetComponentsInChildren<Collider>())
        {
            RegisterWorldPickupCollider(c, grenadePickup);
            if (!grenadePickupColliderDictionary.ContainsKey(c))
            {
                grenadePickupColliderDictionary.Add(c, grenadePickup);
            }
        }
    }

    public void RegisterCratePickup(CratePickup cratePickup)
    {
        cratePickups.Add(cratePickup);
        foreach (Collider c in cratePickup.GetComponentsInChildren<Collider>())
        {
            RegisterWorldPickupCollider(c, cratePickup);
            if (!cratePickupColliderDictionary.ContainsKey(c))
            {
                cratePickupColliderDictionary.Add(c, cratePickup);
            }
        }
    }

    /// <summary>
    /// Only the master client acts, and negative ids are rejected first. Only a hidden pickup with
    /// a matching view id is dropped, regular guns are checked before default ones, the search
    /// stops at the first match, and an unknown id does nothing.
    /// </summary>
    [PunRPC]
    protected void DropGunPickup(Vector3 position, Quaternion orientation, int pickupId)
    {
        if (!PhotonNetwork.isMasterClient) return;
        if (pickupId < 0) return;

        foreach (GunPickup gun in gunPickups)
        {
            if (gun.IsHidden() && gun.photonView.viewID == pickupId)
            {
                gun.Drop(position, orientation);
                return;
            }
        }

        foreach (GunPickup gun in defaultGunPickups)
        {
            if (gun.IsHidden() && gun.photonView.viewID == pickupId)
            {
                gun.Drop(position, orientation);
                return;
            }
        }
    }

    /// <summary>
    /// Same master-only lookup as DropGunPickup, over clothing, with no separate check for a
    /// negative id.
    /// </summary>
    [PunRPC]
    protected void DropClothingPickup(Vector3 position, Quaternion orientation, int pickupId)
    {

        if (!PhotonNetwork.isMasterClient) return;

        foreach (ClothingPickup clothing in clothingPickups)
        {
            if (clothing.IsHidden() && clothing.photonView.viewID == pickupId)
            {
                clothing.Drop(position, orientation);
                return;
            }
        }
    }

    [PunRPC]
    protected void DropAmmoPickup(Vector3 position, Quaternion orientation, int pickupId)
    {

        if (!PhotonNetwork.isMasterClient) return;

        foreach (AmmoPickup ammo in ammoPickups)
        {
            if (ammo.IsHidden() && ammo.photonView.viewID == pickupId)
            {
                ammo.Drop(position, orientation);
                return;
            }
        }
    }

    /// <summary>
    /// Instead of dropping it, passes the matching hidden ammo pickup to Crate with the crate id
    /// and position, using the same master-only, first-match rules.
    /// </summary>
    [PunRPC]
    protected void CrateAmmoPickup(int pickupId, int crateId, Vector3 position)
    {
        if (!PhotonNetwork.isMasterClient) { return; }

        foreach (AmmoPickup ammo in ammoPickups)
        {
            if (ammo.IsHidden() && ammo.photonView.viewID == pickupId)
            {
                ammo.Crate(crateId, position);
                return;
            }
        }
    }

    [PunRPC]
    protected void DropHealthPickup(Vector3 position, Quaternion orientation, int pickupId)
    {

        if (!PhotonNetwork.isMasterClient) return;

        foreach (HealthPickup health in healthPickups)
        {
            if (health.IsHidden() && health.photonView.viewID == pickupId)
            {
                health.Drop(position, orientation);
                return;
            }
        }
    }

    [PunRPC]
    protected void DropGrenadePickup(Vector3 position, Quaternion orientation, int pickupId)
    {
        if (!PhotonNetwork.isMasterClient) return;

        foreach (GrenadePickup grenade in grenadePickups)
        {
            if (grenade.IsHidden() && grenade.photonView.viewID == pickupId)
            {
                grenade.Drop(position, orientation);
                return;
            }
        }
    }

    [PunRPC]
    protected void DropCratePickup(Vector3 position, Quaternion orientation, int pickupId)
    {
        if (!PhotonNetwork.isMasterClient) return; // perform as MC

        foreach (CratePickup crate in cratePickups)
        {
            if (crate.IsHidden() && crate.photonView.viewID == pickupId)
            {
                crate.Drop(position, orientation);
                return;
            }
        }
    }

    /// <summary>
    /// Runs on every client that receives it, with no master check. Without a prefab it returns
    /// before the sound. The explosion is shown only where ArCullTest passes, the sound plays
    /// either way, and the pooled object is returned after one second.
    /// </summary>
    [PunRPC]
    protected void DoGrenadeEffect(Vector3 position)
    {
        if (grenadePrefab == null) { return; }

        if (PlayAreaWall.Instance().ArCullTest(position))
        {
            GameObject pooledExplosion = ObjectPoolManager.CreatePooled(grenadePrefab, position, Quaternion.identity);
            StartCoroutine(WaitThenDestroyPooled(pooledExplosion, 1f));
        }

        SoundManager.PlaySoundAt(GameSound.Gameplay_Grenade_Explode, position, 1f);
    }

    /// <summary>
    /// Same flow as DoGrenadeEffect with the splash prefab and sound, but the splash stays for
    /// three seconds.
    /// </summary>
    [PunRPC]
    protected void DoGrenadeSplash(Vector3 position)
    {
        if (grenadeSplashPrefab == null) { return; }

        if (PlayAreaWall.Instance().ArCullTest(position))
        {
            GameObject pooledSplash = ObjectPoolManager.CreatePooled(grenadeSplashPrefab, position, Quaternion.identity);
            StartCoroutine(WaitThenDestroyPooled(pooledSplash, 3f));
        }

        SoundManager.PlaySoundAt(GameSound.Gameplay_Grenade_Splash, position, 1f);

    }  

    /// <summary>
    /// Runs as a coroutine on this Arena, so the object returns to the pool only if this Arena
    /// stays active for the whole wait.
    /// </summary>
    private IEnumerator WaitThenDestroyPooled(GameObject pooledObject, float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        ObjectPoolManager.DestroyPooled(pooledObject);
    }

    /// <summary>
    /// Master only. Parses the gun from JSON, flags it as a reward, drops it at a random walkable
    /// point with the same flip and spin as extra loot, then calls PickUp on the master through the
    /// new pickup's view with recipientId. A null parse result does nothing.
    /// </summary>
    [PunRPC]
    protected void GiveBonusGun(string descriptorJson, int recipientId)
    {
        if (!PhotonNetwork.isMasterClient) { return; }

        Gun.GunDescriptor descriptor = JsonUtility.FromJson<Gun.GunDescriptor>(descriptorJson);
        if (descriptor != null)
        {
            descriptor.isReward = true;
            Vector2 normalizedPosition;
            GunPickup rewardGunPickup = GunPickup.CreateFromDescriptor(descriptor);
            rewardGunPickup.Drop(NormalizedPositionToWalkablePosition(new Vector2(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f)), out normalizedPosition) + Vector3.up * 0.5f, ((UnityEngine.Random.Range(0, 2) == 0) ? Quaternion.identity : Quaternion.Euler(Vector3.forward * 180f)) * Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0f, 360f)));
            rewardGunPickup.photonView.RPC("PickUp", PhotonTargets.MasterClient, recipientId);
        }
    }

    /// <summary>
    /// Master only. If recipientId names no PhotonView, it returns before creating anything. The
    /// crate is dropped at a random walkable point and then hidden, and its view id is sent to all
    /// clients through RegisterCrate on the recipient's view.
    /// </summary>
    [PunRPC]
    protected void MakeCrate(int recipientId)
    {
        if (!PhotonNetwork.isMasterClient) { return; }

        PhotonView recipientView = PhotonView.Find(recipientId);
        if (recipientView == null) { return; }

        Vector2 normalizedPosition;
        CratePickup cratePickup = CratePickup.Create();
        cratePickup.Drop(NormalizedPositionToWalkablePosition(new Vector2(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f)), out normalizedPosition) + Vector3.up * 0.5f, Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0f, 360f)));
        cratePickup.Hide();
        recipientView.RPC("RegisterCrate", PhotonTargets.All, cratePickup.photonView.viewID);
    }

    // Sanity check to make sure we are testing walkable positions...
    public void TestReachability()
    {
        // Samples a 151 by 151 grid of normalized points from 0 to 1 in steps of 1/150, makes each
        // one walkable and asks the NavMesh for a path to the arena centre over all areas (mask
        // -1), which is 22801 path queries in one call.
        Vector3 target = NormalizedPositionToWorldPosition(new Vector2(0.5f, 0.5f));
        Vector3 walkablePosition;
        NavMeshPath path = new NavMeshPath();
        Vector2 normalizedPosition;
        float halfWidth = 0.5f;

        for (int x = 0; x <= 150; x++)
        {
            for (int z = 0; z <= 150; z++)
            {
                walkablePosition = NormalizedPositionToWalkablePosition(new Vector2(x / 150f, z / 150f), out normalizedPosition);
                
                // Each sample gets an X one unit across that lasts 500 seconds: red when no path
                // is found or the path is incomplete, green when it reaches the centre.
                if (!NavMesh.CalculatePath(walkablePosition, target, -1, path))
                {
                    Debug.DrawLine(walkablePosition + (Vector3.left + Vector3.back) * halfWidth, walkablePosition + (Vector3.right + Vector3.forward) * halfWidth, Color.red, 500f);
                    Debug.DrawLine(walkablePosition + (Vector3.left + Vector3.forward) * halfWidth, walkablePosition + (Vector3.right + Vector3.back) * halfWidth, Color.red, 500f);
                }
                else
                {
                    Debug.DrawLine(walkablePosition + (Vector3.left + Vector3.back) * halfWidth, walkablePosition + (Vector3.right + Vector3.forward) * halfWidth, (path.status != NavMeshPathStatus.PathComplete) ? Color.red : Color.green, 500f);
                    Debug.DrawLine(walkablePosition + (Vector3.left + Vector3.forward) * halfWidth, walkablePosition + (Vector3.right + Vector3.back) * halfWidth, (path.status != NavMeshPathStatus.PathComplete) ? Color.red : Color.green, 500f);
                }

            }
        }
    }
}
