/*
 * Master-client helpers spawn networked gun pickups ten units below the origin, then send a gun
 * descriptor as JSON through the SetUp RPC so every client builds the same gun model. SetUp
 * replaces any earlier model, centres the new one on the pickup, adds colliders and registers the
 * pickup with the Arena. The owner resends SetUp to players who join late. If setup never
 * happened, the owner rolls a random gun and may scatter ammo nearby. PickUp, checked on the
 * master, sends the stored descriptor to the picker's EquipGunWithDescriptor and hides the pickup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class GunPickup : WorldPickup {
  /// <summary>
  /// Container for the gun model. SetUp zeroes its local position, then shifts it so the combined
  /// mesh bounds are centred on the pickup.
  /// </summary>
  [SerializeField] private Transform gunParent;

  /// <summary>
  /// Descriptor last applied by SetUp, with worldCounterpartId set to this view's ID. PickUp
  /// serializes it for the picker, and new players receive it.
  /// </summary>
  [HideInInspector] public Gun.GunDescriptor gunDescriptor;

  /// <summary>
  /// Set by SetUp's second argument. It picks the Arena registration and is resent to joining
  /// players.
  /// </summary>
  private bool isDefaultGun;

  /// <summary>
  /// Non-master clients get null. The pickup is set up with the default descriptor and the default
  /// flag, then hidden.
  /// </summary>
  public static GunPickup CreateDefault() {
    if (!PhotonNetwork.isMasterClient)
      return null;

    GunPickup pickup = PhotonNetwork.InstantiateSceneObject("Prefabs/GunPickup", Vector3.down * 10, Quaternion.identity, 0, new object[0]).GetComponent<GunPickup>();
    if (pickup != null) {
      pickup.photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(Gun.DefaultDescriptor()), true);
      pickup.isHidden = true;
    }
    return pickup;
  }

  public static GunPickup CreateFromDescriptor(Gun.GunDescriptor descriptor) {
    if (!PhotonNetwork.isMasterClient)
      return null;

    GunPickup pickup = PhotonNetwork.InstantiateSceneObject("Prefabs/GunPickup", Vector3.down * 10, Quaternion.identity, 0, new object[0]).GetComponent<GunPickup>();
    if (pickup != null) {
      pickup.photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(descriptor), false);
      pickup.isHidden = false;
    }
    return pickup;
  }

  /// <summary>
  /// Rarity.COUNT is the default and means "roll one". That roll weighs common, uncommon and rare
  /// as 4, 2 and 1.
  /// </summary>
  public static GunPickup CreateRandom(Rarity ofRarity = Rarity.COUNT) {
    if (!PhotonNetwork.isMasterClient)
      return null;

    // Generate gun locally
    Gun gen = PrefabFactory.Instance().CreateGunPrefab(PrefabFactory.Instance().RandomGunPrefabId()).GetComponent<Gun>();
    if (ofRarity == Rarity.COUNT)
      gen.Generate(Util.WeightedChoice(new float[] { 4f, 2f, 1f }, new Rarity[] { Rarity.COMMON, Rarity.UNCOMMON, Rarity.RARE }));
    else
      gen.Generate(ofRarity);

    // Instantiate from descriptor
    GunPickup pickup = PhotonNetwork.InstantiateSceneObject("Prefabs/GunPickup", Vector3.down * 10, Quaternion.identity, 0, new object[0]).GetComponent<GunPickup>();
    if (pickup != null) {
      pickup.photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(gen.descriptor), false);
      pickup.isHidden = false;
    }

    // Delete locally generated gun
    gen.Recycle();

    return pickup;
  }

  /// <summary>
  /// Like CreateRandom, but draws from the SMG prefab ids and gives no way to force a rarity.
  /// </summary>
  public static GunPickup CreateSMG() {
    if (!PhotonNetwork.isMasterClient)
      return null;

    // Generate SMG locally
    Gun gen = PrefabFactory.Instance().CreateGunPrefab(PrefabFactory.Instance().RandomSmgPrefabId()).GetComponent<Gun>();
    gen.Generate(Util.WeightedChoice(new float[] { 4f, 2f, 1f }, new Rarity[] { Rarity.COMMON, Rarity.UNCOMMON, Rarity.RARE }));

    // Instantiate from descriptor
    GunPickup pickup = PhotonNetwork.InstantiateSceneObject("Prefabs/GunPickup", Vector3.down * 10, Quaternion.identity, 0, new object[0]).GetComponent<GunPickup>();
    if (pickup != null) {
      pickup.photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(gen.descriptor), false);
      pickup.isHidden = false;
    }

    // Delete locally generated gun
    gen.Recycle();

    return pickup;
  }

  /// <summary>
  /// Only the view's owner answers. A pickup that is already set up resends its descriptor to the
  /// new player alone. One that never set up is rolled fresh and sent to everyone, when the server
  /// setting allows it.
  /// </summary>
  public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
    if (photonView.isMine) {

      // SetUp
      if (isSetUp) {
        photonView.RPC("SetUp", newPlayer, JsonUtility.ToJson(gunDescriptor), isDefaultGun);
      } else if (ServerSideSettings.CurrentSettings().lootSetupRecovery_onJoin) {
        Gun gen = PrefabFactory.Instance().CreateGunPrefab(PrefabFactory.Instance().RandomGunPrefabId()).GetComponent<Gun>();
        gen.Generate(Util.WeightedChoice(new float[] { 4f, 2f, 1f }, new Rarity[] { Rarity.COMMON, Rarity.UNCOMMON, Rarity.RARE }));

        photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(gen.descriptor), false);

        // Ammo
        if (!isHidden && ServerSideSettings.CurrentSettings().ammoRecovery && gen.type != Gun.Type.PISTOL) {
          bool noAmmoNearby = true;
          // Any AmmoPickup within 1.5 units on the WorldModels layer cancels the ammo, so recovery
          // does not stack ammo around the same gun.
          foreach (Collider c in Physics.OverlapSphere(transform.position, 1.5f, 1 << LayerMask.NameToLayer("WorldModels"))) {
            if (c.GetComponentInParent<AmmoPickup>() != null) {
              noAmmoNearby = false;
              break;
            }
          }
          if (noAmmoNearby) {
            // Rolls 0, 1 or 2 ammo pickups with weights 1, 4 and 1.
            int numAmmo = Util.WeightedChoice(new float[] { 1f, 4f, 1f }, new int[] { 0, 1, 2 });
            for (int i = 0; i < numAmmo; i++) {
              // Picks a point at a random heading, 0.7 to 1.5 units from the pickup, at the same
              // height.
              Vector3 aroundPos = transform.position + Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) * Vector3.forward * UnityEngine.Random.Range(0.7f, 1.5f);
              AmmoPickup ammo = AmmoPickup.Create(gen.type);
              NavMeshHit hit;
              // NavMesh.Raycast returns true when something blocks the way to the target. A point
              // is used only if the straight navmesh path to it is clear. The ammo is dropped 0.25
              // units up with a random yaw.
              if (!NavMesh.Raycast(transform.position, aroundPos, out hit, ~0))
                ammo.Drop(aroundPos + Vector3.up * 0.25f, Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0f, 360f)), false);
            }
          }
        }

        gen.Recycle();
      }
    }
  }

  /// <summary>
  /// Runs on every client. Lasers, hiding, Arena registration and isSetUp still run when parsing or
  /// gun creation fails.
  /// </summary>
  [PunRPC]
  public void SetUp(string descriptorJson, bool isDefaultGun) {
    this.isDefaultGun = isDefaultGun;
    Gun.GunDescriptor descriptor = JsonUtility.FromJson<Gun.GunDescriptor>(descriptorJson);
    if (descriptor != null) {
      this.gunDescriptor = descriptor;
      // Links the stored descriptor to this pickup's network view.
      this.gunDescriptor.worldCounterpartId = this.photonView.viewID;
      Gun gun = Gun.CreateFromDescriptor(descriptor);
      if (gun != null) {
        // Collected before the new gun is parented, so only older models are recycled. A repeated
        // SetUp replaces the model instead of stacking a second one.
        Gun[] existing = GetComponentsInChildren<Gun>();
        foreach (Gun g in existing)
          g.Recycle();

        // Renderer bounds are world-space boxes, so they are measured with the pickup unrotated.
        // The rotation is restored once centring is done.
        Quaternion prevRot = transform.rotation;
        transform.rotation = Quaternion.identity;
        gunParent.localPosition = Vector3.zero;
        gun.transform.SetParent(gunParent);
        gun.transform.localScale = Vector3.one;
        gun.transform.localRotation = Quaternion.identity;
        gun.transform.localPosition = Vector3.zero;

        // Find bounds
        Bounds bounds = new Bounds();
        bool firstMesh = true;
        MeshRenderer[] meshes = gunParent.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer mr in meshes) {
          if (firstMesh) {
            bounds = mr.bounds;
            firstMesh = false;
          } else
            bounds.Encapsulate(mr.bounds);
        }

        // Move gun to center object
        Vector3 centerOffset = transform.position - bounds.center;
        gunParent.position += centerOffset;

        // Create colliders
        MeshFilter[] mesh_filters = gunParent.GetComponentsInChildren<MeshFilter>();
        // Each mesh gets a convex MeshCollider that shares its mesh and takes the pickup's layer.
        foreach (MeshFilter mf in mesh_filters) {
          MeshCollider mc = mf.gameObject.AddComponent<MeshCollider>();
          mc.sharedMesh = mf.sharedMesh;
          mc.convex = true;
          mc.gameObject.layer = gameObject.layer;
        }

        // make sure that trigger hitbox matches prefab rotation
        transform.rotation = prevRot;

        // Names the object from the descriptor's type and baseId.
        name = string.Format("{0} ({1})", descriptor.type.ToString(), descriptor.baseId);

      } else
        Debug.LogErrorFormat("Invalid gun descriptor");

    } else
      Debug.LogErrorFormat("Could not parse GunDescriptor");

    LaserPointer[] lasers = GetComponentsInChildren<LaserPointer>();
    foreach (LaserPointer lp in lasers)
      lp.Hide();

    if (isHidden)
      Hide();

    if (this.isDefaultGun)
      Arena.Current().RegisterDefaultGunPickup(this);
    else
      Arena.Current().RegisterGunPickup(this);

    isSetUp = true;
  }

  /// <summary>
  /// Acts only on the master. A hidden pickup can still be taken when crateId is not -1. The
  /// picker's view ID must resolve to a NetworkedPlayer.
  /// </summary>
  [PunRPC]
  private void PickUp(int pickerId) {
    if (!PhotonNetwork.isMasterClient)
      return;

    if (isHidden && crateId == -1)
      return;

    PhotonView pv = PhotonView.Find(pickerId);
    if (pv != null) {
      NetworkedPlayer newOwner;
      if (NetworkedPlayer.TryGetFromPhotonView(pv, out newOwner)) {
        if (newOwner != null) {
          string descriptorJson = JsonUtility.ToJson(gunDescriptor);
          if (!string.IsNullOrEmpty(descriptorJson)) {
            newOwner.photonView.RPC("EquipGunWithDescriptor", PhotonTargets.All, descriptorJson, false);
            // Hiding the pickup right after sending the equip call makes a second PickUp for an
            // uncrated pickup return early.
            isHidden = true;
            Uncrate();
          }
        }
      }
    }
  }

  private IEnumerator WaitThenPickUp(int pickerId) {
    // The checks run after the half-second wait. A pickup that was hidden, or a client that lost
    // master status, during the wait stops the equip.
    yield return new WaitForSeconds(0.5f);
    if (!PhotonNetwork.isMasterClient)
      yield break;

    if (isHidden)
      yield break;

    PhotonView pv = PhotonView.Find(pickerId);
    if (pv != null) {
      NetworkedPlayer newOwner;
      if (NetworkedPlayer.TryGetFromPhotonView(pv, out newOwner)) {
        if (newOwner != null) {
          string descriptorJson = JsonUtility.ToJson(gunDescriptor);
          if (!string.IsNullOrEmpty(descriptorJson)) {
            newOwner.photonView.RPC("EquipGunWithDescriptor", PhotonTargets.All, descriptorJson, false);
            isHidden = true;
          }
        }
      }
    }
  }

  /// <summary>
  /// With no descriptor, the pickup reports PISTOL.
  /// </summary>
  public Gun.Type GetGunType() {
    if (gunDescriptor != null)
      return gunDescriptor.type;
    return Gun.Type.PISTOL;
  }

  /// <summary>
  /// Only the local player compares weapons, so pickups register with that player alone.
  /// </summary>
  public override void RegisterWithPlayer(NetworkedPlayer player) {
    if (player != null && player == NetworkedPlayer.myPlayer)
      player.RegisterWeaponForComparison(this);
  }

  public override void DeregisterWithPlayer(NetworkedPlayer player) {
    if (player != null && player == NetworkedPlayer.myPlayer)
      player.DeregisterWeaponForComparison(this);
  }

  /// <summary>
  /// Same roll as the join recovery, without the lootSetupRecovery_onJoin setting check. It runs
  /// only on the owner, and only before any SetUp.
  /// </summary>
  public override void RecoverSetup() {
    if (photonView.isMine && !isSetUp) {
      Gun gen = PrefabFactory.Instance().CreateGunPrefab(PrefabFactory.Instance().RandomGunPrefabId()).GetComponent<Gun>();
      gen.Generate(Util.WeightedChoice(new float[] { 4f, 2f, 1f }, new Rarity[] { Rarity.COMMON, Rarity.UNCOMMON, Rarity.RARE }));

      photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(gen.descriptor), false);

      // Ammo
      if (!isHidden && ServerSideSettings.CurrentSettings().ammoRecovery && gen.type != Gun.Type.PISTOL) {
        bool noAmmoNearby = true;
        foreach (Collider c in Physics.OverlapSphere(transform.position, 1.5f, 1 << LayerMask.NameToLayer("WorldModels"))) {
          if (c.GetComponentInParent<AmmoPickup>() != null) {
            noAmmoNearby = false;
            break;
          }
        }
        if (noAmmoNearby) {
          int numAmmo = Util.WeightedChoice(new float[] { 1f, 4f, 1f }, new int[] { 0, 1, 2 });
          for (int i = 0; i < numAmmo; i++) {
            Vector3 aroundPos = transform.position + Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) * Vector3.forward * UnityEngine.Random.Range(0.7f, 1.5f);
            AmmoPickup ammo = AmmoPickup.Create(gen.type);
            NavMeshHit hit;
            if (!NavMesh.Raycast(transform.position, aroundPos, out hit, ~0))
              ammo.Drop(aroundPos + Vector3.up * 0.25f, Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0f, 360f)), false);
          }
        }
      }

      gen.Recycle();
    }
  }
}
