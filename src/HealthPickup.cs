/*
 * A health pickup owned by the master client as a scene object. Create spawns it and broadcasts
 * SetUp, so every client registers it with the current Arena. Clients that join later receive
 * SetUp again. Pickup requests arrive at the master through the PickUp RPC, which grants health
 * through the picker's GiveHealthPickup RPC and then hides the pickup. Register and Deregister
 * forward only the local player to its health comparison UI.
 */
using UnityEngine;

public class HealthPickup : WorldPickup
{

    public static HealthPickup Create()
    {
        // Non-master callers get null and nothing is spawned.
        if (!PhotonNetwork.isMasterClient)
        {
            return null;
        }

        // Spawned 10 units below the origin with no instantiation data.
        HealthPickup healthPickup = PhotonNetwork.InstantiateSceneObject("Prefabs/HealthPickup",
                                                                     Vector3.down * 10.0f,
                                                                     Quaternion.identity,
                                                                     0,
                                                                     new object[] { }).GetComponent<HealthPickup>();
        if (healthPickup != null)
        {
            healthPickup.photonView.RPC("SetUp", PhotonTargets.All);
            healthPickup.isHidden = false;
        }
        
        return healthPickup;
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        if (this.photonView.isMine)
        {
            // If already set up, only the newcomer needs SetUp. Otherwise, a server setting can
            // re-broadcast it to everyone.
            if (this.isSetUp)
            {
                this.photonView.RPC("SetUp", newPlayer);
            }
            else if(ServerSideSettings.CurrentSettings().lootSetupRecovery_onJoin)
            {
                this.photonView.RPC("SetUp", PhotonTargets.All);
            }
        }
    }

    [PunRPC]
    public void SetUp()
    {
        Arena.Current().RegisterHealthPickup(this);
        this.isSetUp = true;
    }

    [PunRPC]
    private void PickUp(int pickerId)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        // A hidden pickup is refused unless its crateId differs from NOCRATE.
        if(this.isHidden && this.crateId == NOCRATE)
        {
            return;
        }

        PhotonView pickerView = PhotonView.Find(pickerId);

        NetworkedPlayer player;
        // Health is granted only when the view id resolves to a NetworkedPlayer. The pickup's own
        // view id goes to every client, then it is hidden and uncrated.
        if ((pickerView != null) && NetworkedPlayer.TryGetFromPhotonView(pickerView, out player))
        {
            if (player != null)
            {
                player.photonView.RPC("GiveHealthPickup", PhotonTargets.All, new object[] { this.photonView.viewID });
                this.isHidden = true;
                this.Uncrate();
            }
        }
    }

    public override void RegisterWithPlayer(NetworkedPlayer player)
    {
        if (player != null && player == NetworkedPlayer.myPlayer)
        {
            player.RegisterHealthPickupForComparison(this);
        }
    }

    public override void DeregisterWithPlayer(NetworkedPlayer player)
    {
        if (player != null && player == NetworkedPlayer.myPlayer)
        {
            player.DeregisterHealthPickupForComparison(this);
        }
    }

    /// <summary>
    /// Resends SetUp to everyone when the owner finds it never completed.
    /// </summary>
    public override void RecoverSetup()
    {
        if (this.photonView.isMine && !this.isSetUp)
        {
            this.photonView.RPC("SetUp", PhotonTargets.All);
        }
    }
}
