/*
 * Networked ammo pickup whose type and amount are set by a SetUp RPC sent to all clients, with
 * each type showing its own model. The master client creates it, handles every PickUp request, and
 * can place it inside a crate. Update derives the crated state from crateId, turns physics on only
 * on the owner while free and visible, and swaps visibility only when the hidden or crated state
 * changes. Players who join later receive the existing setup, or a random one if setup never
 * happened.
 */
using UnityEngine;

public class AmmoPickup : WorldPickup
{
    [SerializeField]
    private GameObject smgAmmo;
    [SerializeField]
    private GameObject shotgunAmmo;
    [SerializeField]
    private GameObject rifleAmmo;
    [HideInInspector]
    public Gun.Type ammoType;
    [HideInInspector]
    public int ammoAmount;
    private bool isCrated;
    private bool wasCrated;

    public static AmmoPickup Create(Gun.Type forGunType)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return null;
        }

        // Spawned 10 units below the origin as a scene object, so it belongs to the room rather
        // than to the master player.
        AmmoPickup newPickup = PhotonNetwork.InstantiateSceneObject("Prefabs/AmmoPickup", Vector3.down * 10f, Quaternion.identity, 0, new object[0])
            .GetComponent<AmmoPickup>();
        if (newPickup != null)
        {
            newPickup.photonView.RPC("SetUp", PhotonTargets.All, (int)forGunType, AmmoAmount(forGunType));
            newPickup.isHidden = false;
        }

        return newPickup;
    }

    /// <summary>
    /// Amount granted per gun type; any other type gives 0.
    /// </summary>
    public static int AmmoAmount(Gun.Type forGunType)
    {
        switch (forGunType)
        {
            case Gun.Type.SMG:
                return 50;
            case Gun.Type.SHOTGUN:
                return 4;
            case Gun.Type.RIFLE:
                return 30;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Only the owner answers: an existing setup is sent to the new player alone, otherwise a
    /// random setup is broadcast to everyone when the server setting allows it.
    /// </summary>
    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        if (photonView.isMine)
        {
            if (isSetUp)
            {
                photonView.RPC("SetUp", newPlayer, (int) ammoType, ammoAmount);
            }
            else if (ServerSideSettings.CurrentSettings().lootSetupRecovery_onJoin)
            {
                // Equal weights give each of the three types a one-in-three chance.
                Gun.Type randomType = Util.WeightedChoice(new float[] { 1f, 1f, 1f }, Gun.Type.SMG, Gun.Type.SHOTGUN, Gun.Type.RIFLE);
                photonView.RPC("SetUp", PhotonTargets.All, (int) randomType, AmmoAmount(randomType));
            }
        }
    }

    [PunRPC]
    public void SetUp(int type, int amount)
    {
        ammoType = (Gun.Type) type;
        ammoAmount = amount;

        // All models are hidden first so exactly one matching model remains; an unlisted type
        // leaves none visible.
        smgAmmo.gameObject.SetActive(false);
        shotgunAmmo.gameObject.SetActive(false);
        rifleAmmo.gameObject.SetActive(false);
        switch (ammoType)
        {
            case Gun.Type.SMG:
                smgAmmo.gameObject.SetActive(true);
                break;
            case Gun.Type.SHOTGUN:
                shotgunAmmo.gameObject.SetActive(true);
                break;
            case Gun.Type.RIFLE:
                rifleAmmo.gameObject.SetActive(true);
                break;
        }

        Arena.Current().RegisterAmmoPickup(this);

        // Marks setup done so join handling and RecoverSetup resend it instead of rolling a new
        // type.
        isSetUp = true;
    }

    [PunRPC]
    private void PickUp(int pickerId)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

		// Once hidden, later pickup requests are ignored, so one pickup grants ammo once.
		if (isHidden)
		{
			return;
		}

        PhotonView view = PhotonView.Find(pickerId);
        NetworkedPlayer picker;
        if (view != null && NetworkedPlayer.TryGetFromPhotonView(view, out picker) && picker != null)
        {
            // Broadcasts the grant to every client along with this pickup's position and view id.
            picker.photonView.RPC("GiveAmmo", PhotonTargets.All, (int) ammoType, ammoAmount, transform.position, photonView.viewID);
		    isHidden = true;
            Uncrate();
        }
	}

    public void Crate(int crateId, Vector3 position)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        PhotonView view = PhotonView.Find(crateId);
        if (view != null)
        {
            CratePickup crate = view.GetComponent<CratePickup>();
            if (crate != null)
            {
                // Places the pickup at the crate position with up to 0.25 units of random jitter
                // on x and z.
                syncedPosition = position + (Vector3.right * UnityEngine.Random.Range(-0.25f, 0.25f)) + (Vector3.forward * UnityEngine.Random.Range(-0.25f, 0.25f));
                syncedRotation = Quaternion.identity;
                transform.position = syncedPosition;
                transform.rotation = syncedRotation;
                isHidden = false;
                // Setting crateId makes Update treat the pickup as crated on the next frame.
                this.crateId = crateId;
            }
        }
    }

	protected override void Update ()
	{
        // Physics runs only on the owner while the pickup is free and visible; crated or remote
        // copies stay kinematic and follow the synced pose.
        isCrated = crateId != NOCRATE;
        if (!isCrated && !isHidden && photonView.isMine && rigidbody.isKinematic)
        {
            rigidbody.isKinematic = false;
        }
        else if ((isCrated || !photonView.isMine) && !rigidbody.isKinematic)
        {
            rigidbody.isKinematic = true;
        }

        // Comparing with the previous frame's state means Hide and Show run once per change rather
        // than every frame.
        if (isHidden != wasHidden || isCrated != wasCrated)
        {
            if (isHidden)
            {
                Hide();
            }
            else
            {
                if (!isCrated)
                {
                    Show();
                }
                else
                {
                    // A crated pickup keeps its model hidden but calls Enable on the pickup
                    // trigger after Hide.
                    Hide();
                    pickupTrigger.Enable();
                }
                // Snaps to the synced pose whenever the pickup becomes visible or crated.
                transform.position = syncedPosition;
                transform.rotation = syncedRotation;
            }
            wasHidden = isHidden;
            wasCrated = isCrated;
        }

        if (PhotonNetwork.isMasterClient)
        {
            // The master hides pickups that have fallen below a height of -100.
            if (transform.position.y < -100f)
            {
                isHidden = true;
            }
        }
	}

    /// <summary>
    /// Owner-only fallback that rolls a random type for a pickup whose SetUp never ran.
    /// </summary>
    public override void RecoverSetup()
    {
        if (photonView.isMine && !isSetUp)
        {
            Gun.Type randomType = Util.WeightedChoice(new float[] { 1f, 1f, 1f }, Gun.Type.SMG, Gun.Type.SHOTGUN, Gun.Type.RIFLE);
            photonView.RPC("SetUp", PhotonTargets.All, (int)randomType, AmmoAmount(randomType));
        }
    }
}
