/*
 * Implements a networked crate that holds other world pickups. Only the master client creates
 * crates, as hidden scene objects, and each crate registers with the current arena in Start.
 * Membership in contents changes through the AddPickup and RemovePickup RPCs. The owning client
 * replays AddPickup for every item to each newly connected player, so late joiners rebuild the
 * same list. Registering or deregistering the crate with the local player is passed on to every
 * item inside it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshObstacle))]
public class CratePickup : WorldPickup
{
    [HideInInspector] public List<WorldPickup> contents = new List<WorldPickup>();

    public static CratePickup Create()
    {
        if(!PhotonNetwork.isMasterClient)
        {
            return null;
        }
        else
        {
            // Spawned at (0, -10, 0) and marked hidden straight away; the result is null if the
            // spawned object has no CratePickup.
            var newCrate = PhotonNetwork.InstantiateSceneObject("Prefabs/CratePickup", Vector3.down * 10f, Quaternion.identity, 0, new object[0]).GetComponent<CratePickup>();
            if(newCrate != null)
            {
                newCrate.isHidden = true;
            }
            return newCrate;
        }
    }

    void Start()
    {
        isSetUp = true;
        Arena.Current().RegisterCratePickup(this);
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        if(photonView.isMine)
        {
            foreach(var item in contents)
            {
                photonView.RPC("AddPickup", newPlayer, item.photonView.viewID);
            }
        }
    }

    [PunRPC]
    public void AddPickup(int photonViewId)
    {
        var pv = PhotonView.Find(photonViewId);
        if(pv != null)
        {
            var wp = pv.GetComponent<WorldPickup>();
            // Ids already present are ignored, so a replay to a new player cannot add an item
            // twice; crateId points the item back at this crate's view.
            if(wp != null && !contents.Contains(wp))
            {
                contents.Add(wp);
                wp.crateId = photonView.viewID;
            }
        }
    }

    [PunRPC]
    public void RemovePickup(int photonViewId)
    {
        var pv = PhotonView.Find(photonViewId);
        if(pv != null)
        {
            var wp = pv.GetComponent<WorldPickup>();
            if(wp != null && contents.Contains(wp))
            {
                // The item is deregistered from the local player before it leaves the list.
                wp.DeregisterWithPlayer(NetworkedPlayer.myPlayer);
                contents.Remove(wp);
            }
        }
    }

    public override void RegisterWithPlayer(NetworkedPlayer player)
    {
        // Only the local player is passed on; calls for any other player, or null, do nothing.
        if(player != null && player == NetworkedPlayer.myPlayer)
        {
            foreach(var item in contents)
            {
                item.RegisterWithPlayer(player);
            }
        }
    }

    public override void DeregisterWithPlayer(NetworkedPlayer player)
    {
        if(player != null && player == NetworkedPlayer.myPlayer)
        {
            foreach(var item in contents)
            {
                item.DeregisterWithPlayer(player);
            }
        }
    }

    public void Hide()
    {
        if(PhotonNetwork.isMasterClient)
        {
            isHidden = true;
        }
    }

    public bool HasGun()
    {
        foreach(var item in contents)
        {
            // A gun counts only when its descriptor exists and its type is not NONE.
            if(item is GunPickup && ((GunPickup)item).gunDescriptor != null && ((GunPickup)item).gunDescriptor.type != Gun.Type.NONE)
            {
                return true;
            }
        }
        return false;
    }
}
