/*
 * Networked pickup that spins in place. When the local player's collider enters it, a RequestUse
 * RPC goes to the master client, which alone decides. The first request applies the pickup type to
 * that player on all clients, destroys the pickup everywhere and asks the arena for a replacement.
 * KillAllPickups destroys the pickups this client owns.
 */
using UnityEngine;

public class Pickup : Photon.MonoBehaviour
{
    [SerializeField]
    private PickupType pickupType;
    [SerializeField]
    private GameObject spawnEffect;
    private bool used;

    public string prefabPath;

    private void OnTriggerEnter(Collider c)
    {
        NetworkedPlayer player;
        // Only the client owning the player sends the request, so one touch yields one request.
        if (ColliderDictionaryManager.Instance.TryGet(c, out player) && player != null && player.photonView.isMine)
        {
            photonView.RPC("RequestUse", PhotonTargets.MasterClient, player.photonView.viewID);
            PhotonNetwork.SendOutgoingCommands();
        }
    }

    void Start()
    {
        if (spawnEffect != null)
            Instantiate(spawnEffect, transform.position, transform.rotation);
    }

    void Update()
    {
        transform.Rotate(Vector3.up, 90 * Time.deltaTime);
    }

    [PunRPC]
    private void Destroy()
    {
        // The owner destroys it across the network; other clients remove only their local copy.
        if (photonView.isMine)
        {
            PhotonNetwork.Destroy(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    [PunRPC]
    void RequestUse( int playerId )
    {
        // A second request arriving before destruction is dropped, so two players touching at once
        // give one use.
        if(used)
        {
            return;
        }

        if(!PhotonNetwork.isMasterClient)
        {
            return;
        }
        PhotonView pv = PhotonView.Find( playerId );
        if( pv != null )
        {
            pv.RPC("ApplyPickup", PhotonTargets.All, new object[] { (int)pickupType });
            // Buffered, so clients joining later also remove this pickup.
            photonView.RPC("Destroy", PhotonTargets.AllBuffered);
            used = true;
            Arena.Current().photonView.RPC("SpawnNewPickup", PhotonTargets.All);

            PhotonNetwork.SendOutgoingCommands();
        }
    }

    public static void KillAllPickups()
    {
        foreach (Pickup p in FindObjectsOfType<Pickup>())
        {
            if (p.photonView.isMine)
            {
                p.photonView.RPC("Destroy", PhotonTargets.All);
            }

        }
    }
}
