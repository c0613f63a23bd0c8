/*
 * A grenade pickup owned by the master client. Create spawns it as a scene object and sends SetUp
 * to every client, which registers it with the current Arena. Joining players are sent SetUp so
 * their copies register too, and RecoverSetup retries it if it never ran. PickUp is decided on the
 * master client, which gives the grenade to the picker and hides the pickup.
 */
using UnityEngine;

public class GrenadePickup : WorldPickup {
    public static GrenadePickup Create() {
        if (!PhotonNetwork.isMasterClient)
            return null;

        GrenadePickup newPickup = PhotonNetwork.InstantiateSceneObject("Prefabs/GrenadePickup", Vector3.down * 10, Quaternion.identity, 0, new object[0]).GetComponent<GrenadePickup>();
        if (newPickup != null) {
            newPickup.photonView.RPC("SetUp", PhotonTargets.All);
            newPickup.isHidden = false;
        }
        return newPickup;
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
        if (photonView.isMine) {
            // A pickup that is already set up only needs to reach the newcomer. One that never
            // finished setup is re-sent to everyone, but only when the server setting allows it.
            if (isSetUp) {
                photonView.RPC("SetUp", newPlayer);
            } else if (ServerSideSettings.CurrentSettings().lootSetupRecovery_onJoin) {
                photonView.RPC("SetUp", PhotonTargets.All);
            }
        }
    }

    [PunRPC]
    public void SetUp() {
        Arena.Current().RegisterGrenadePickup(this);
        isSetUp = true;
    }

    [PunRPC]
    private void PickUp(int pickerId) {
        if (!PhotonNetwork.isMasterClient)
            return;

        // A hidden pickup with no crate cannot be picked up.
        if (isHidden && crateId == NOCRATE)
            return;

        PhotonView pickerView = PhotonView.Find(pickerId);
        NetworkedPlayer player;
        // The picker is resolved from the view id, and unknown ids are ignored.
        if (pickerView != null && NetworkedPlayer.TryGetFromPhotonView(pickerView, out player) && player != null) {
            player.photonView.RPC("GiveGrenadePickup", PhotonTargets.All, photonView.viewID);
            isHidden = true;
            Uncrate();
        }
    }
    public override void RegisterWithPlayer(NetworkedPlayer player) {
        // Only the local player compares pickups, so registration calls for other players are
        // ignored.
        if (player != null && player == NetworkedPlayer.myPlayer) {
            player.RegisterGrenadePickupForComparison(this);
        }   
    }
    public override void DeregisterWithPlayer(NetworkedPlayer player) {
        if (player != null && player == NetworkedPlayer.myPlayer) {
            player.DeregisterGrenadePickupForComparison(this);
        }
    }

    public override void RecoverSetup() {
        if (photonView.isMine && !isSetUp) {
            photonView.RPC("SetUp", PhotonTargets.All);
        }
    }

}
