/*
 * Spawns a projectile over Photon and fires it on every client from a shared position, rotation
 * and fire time, either delaying launch or jumping ahead on the path so copies line up. Only the
 * owner's copy enables its collider and handles triggers: another player's object gets a HitCheck
 * RPC, anything without a player component makes every copy explode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NetworkedProjectile : Photon.MonoBehaviour
{
    [SerializeField] private float speed = 3f;
    [SerializeField] private float damage = 0.1f;
    public SphereCollider sphereCollider;

    private Rigidbody rb;
    private Timeline<Vector3> timeline;

    public static NetworkedProjectile Create()
    {
        GameObject go = PhotonNetwork.Instantiate("Prefabs/NetworkedProjectile",
                           new Vector3(0.0f, -2.0f, 0.0f),
                           Quaternion.identity,
                           0);

        return go.GetComponent<NetworkedProjectile>();
    }

    public void Fire(Vector3 position, Quaternion rotation, double fireTime)
    {
        photonView.RPC("FireRPC", PhotonTargets.All, position, rotation, fireTime, PhotonNetwork.time);
        // Flushes the RPC now instead of waiting for the next send tick.
        PhotonNetwork.SendOutgoingCommands();
    }

    [PunRPC]
    private void FireRPC(Vector3 position, Quaternion rotation, double fireTime, double timeStamp)
    {
        if (!photonView.isMine)
        {
            // Remote copies only
            fireTime += timeline.RelativeTime(timeStamp);
        }

        if (fireTime >= 0)
        {
            // Fire time is still ahead: wait until then
            StartCoroutine(WaitThenFire(position, rotation, (float)fireTime));
        }
        else
        {
            // Fire time has passed: advance along the path by the elapsed time
            transform.position = position;
            transform.rotation = rotation;
            // A negative fireTime is the seconds already elapsed, e.g. speed 3 and fireTime -0.2
            // moves it 0.6 units forward.
            transform.position += transform.forward * speed * (float)(-fireTime);
            rb.velocity = transform.forward * speed;
        }
    }

    IEnumerator WaitThenFire(Vector3 position, Quaternion rotation, float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        transform.position = position;
        transform.rotation = rotation;
        rb.velocity = transform.forward * speed;
    }

    [PunRPC]
    private void Explode()
    {
        Destroy(this.gameObject);
    }

    private void Awake()
    {
        timeline = new Timeline<Vector3>();
        rb = GetComponent<Rigidbody>();

        // Enable the collider on our own projectile.
        if (photonView.isMine)
        {
            Collider c = GetComponent<Collider>();
            if (c != null)
            {
                c.enabled = true;
            }
        }

        // Every copy removes itself three seconds after Awake, whether or not it hit anything.
        Destroy(gameObject, 3.0f);
    }

    private void OnTriggerEnter(Collider c)
    {
        if(!photonView.isMine)
        {
            return;
        }

        NetworkedPlayer p = c.gameObject.GetComponent<NetworkedPlayer>();
        // Touching a player object this client owns does nothing, neither hit nor explosion.
        if (p != null && !p.photonView.isMine)
        {
            // Goes to the hit player's owner, or the master client when the view has no owner.
            p.photonView.RPC("HitCheck", p.photonView.owner ?? PhotonNetwork.masterClient, damage, transform.position, transform.forward, photonView.viewID, -1, 0d, PhotonNetwork.time);
            Physics.IgnoreCollision(this.sphereCollider, c, true);
        }
        else if (p == null)
        {
            photonView.RPC("Explode", PhotonTargets.All);
        }

        PhotonNetwork.SendOutgoingCommands();
    }
}
