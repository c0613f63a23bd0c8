/*
 * A networked thrown grenade. The owning client simulates its physics, runs the fuse and applies
 * the blast, while other clients keep a kinematic copy that eases toward the pose received through
 * Photon serialization. Throw places and launches it and starts a 1.6 second fuse. When the fuse
 * ends, each player within damageRadius takes one falloff-scaled hit, sent to the client that owns
 * that player, and the grenade is network-destroyed. Bounce and splash effects are triggered by
 * the owner and played on every client through RPCs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Grenade : Photon.MonoBehaviour {
	[SerializeField] private float damageRadius;
	[SerializeField] private AnimationCurve damageFalloffCurve;
	[SerializeField] private float maxDamage;
	[SerializeField] private float minDamage;
    [SerializeField] new private Rigidbody rigidbody;

    private NetworkedPlayer thrower;

	/// <summary>
	/// Becomes true after the first received pose, which is applied at once instead of being eased
	/// toward.
	/// </summary>
	private bool synced = false;
	private Vector3 syncedPosition;
	private Quaternion syncedRotation;

	/// <summary>
	/// Stays at infinity until the fuse starts, so bounces before a throw make no sound.
	/// </summary>
	private float explodeTime = float.PositiveInfinity;
	private float lastBounce = 0;

    private bool splashed = false;

	void Start() {
		if (!photonView.isMine) {
			// Remote copies are moved only by the synced pose, not by physics.
			rigidbody.isKinematic = true;
        }
	}

	void Update() {
		if (!photonView.isMine) {
			// Moves a fixed fraction of the way toward the last received pose each frame; at 60
			// fps, 10 * deltaTime is about 0.17 of the remaining gap.
			transform.position = Vector3.Lerp(transform.position, syncedPosition, 10 * Time.deltaTime);
			transform.rotation = Quaternion.Slerp(transform.rotation, syncedRotation, 10 * Time.deltaTime);
        }
	}

	public void Throw(Vector3 position, Vector3 velocity, NetworkedPlayer thrower) {
		if (!photonView.isMine)
			return;

        transform.position = position;
		transform.rotation = Random.rotation;
		rigidbody.velocity = velocity;
        splashed = false;
        this.thrower = thrower;
        // Stops the grenade's colliders from hitting the thrower's, so it does not collide with
        // the thrower at launch.
        foreach (Collider collider in thrower.colliders)
        {
            foreach(Collider myCollider in GetComponentsInChildren<Collider>())
            {
                Physics.IgnoreCollision(collider, myCollider);

            }
        }
		StartCoroutine(WaitThenExplode(1.6f));
		photonView.RPC("PlayThrowSound", PhotonTargets.All, transform.position);
	}

    IEnumerator WaitThenExplode(float waitTime)
    {
        explodeTime = Time.time + waitTime;
        yield return new WaitForSeconds(waitTime);
        Arena.Current().photonView.RPC("DoGrenadeEffect", PhotonTargets.All, transform.position);
        
        List<NetworkedPlayer> alreadyHitPlayers = new List<NetworkedPlayer>();
        ColliderDictionaryManager cdm = ColliderDictionaryManager.Instance;

		// Only colliders on the Players layer are gathered. A player with several colliders is hit
		// once, through alreadyHitPlayers.
		Collider[] colliders = Physics.OverlapSphere(transform.position, damageRadius, 1 << LayerMask.NameToLayer("Players"));
		for (int i = 0; i < colliders.Length; i++) {
			Collider collider = colliders[i];
            NetworkedPlayer player;
			if (cdm.TryGet<NetworkedPlayer>(collider, out player) && player != null) {
                if (!alreadyHitPlayers.Contains(player))
                {
                    alreadyHitPlayers.Add(player);
                    // Distance is mapped to 0..1 over damageRadius, run through the falloff curve
                    // and used to blend from minDamage to maxDamage. With a radius of 5 and a
                    // distance of 2.5, the curve is sampled at 0.5.
                    float damage = Mathf.Lerp(minDamage, maxDamage, damageFalloffCurve.Evaluate(Mathf.InverseLerp(0, damageRadius, Vector3.Distance(transform.position, player.transform.position))));
                    if (player == thrower)
                    {
                        // The thrower's own hit is halved.
                        damage *= 0.5f;
                    }
                    // Mission progress is recorded for every player in range, teammates included,
                    // whenever the local player threw.
                    if (thrower == NetworkedPlayer.myPlayer)
                    {
                        MissionsManager.Instance().HitPlayer((player.photonView.owner == null) ? PhotonNetwork.masterClient : player.photonView.owner, player.AiPhotonViewId(), MissionGoal.GRENADE_KILLS);
                    }
                    if (!thrower.IsTeammate(player) || thrower == player)
                    {
                        // Teammates take no damage, but the thrower always can. The hit goes to
                        // the owner of the player's view, or to the master client when the view
                        // has no owner.
                        player.photonView.RPC("HitCheck", (player.photonView.owner == null) ? PhotonNetwork.masterClient : player.photonView.owner, damage, transform.position, (player.transform.position - transform.position).normalized, thrower.photonView.viewID, thrower.AiPhotonViewId(), 0.0, PhotonNetwork.time);
                    }
                }
            }
        }
        // Removes the grenade on all clients after the damage has been sent.
        PhotonNetwork.Destroy(gameObject);
    }

	/// <summary>
	/// The owner writes its current pose. Other clients read it, in the same position-then-rotation
	/// order, into the targets that Update eases toward.
	/// </summary>
	protected void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
		if (stream.isWriting) {
			syncedPosition = transform.position;
			syncedRotation = transform.rotation;

			stream.SendNext(syncedPosition);
			stream.SendNext(syncedRotation);
		} else {
			syncedPosition = (Vector3)stream.ReceiveNext();
			syncedRotation = (Quaternion)stream.ReceiveNext();

			if (!synced) {
				transform.position = syncedPosition;
				transform.rotation = syncedRotation;
				synced = true;
			}
		}
	}

	void OnCollisionEnter(Collision c) {
		if (!photonView.isMine)
			return;

		// Bounce sounds play only after the throw and not in the last 0.5 seconds before the
		// blast, at most once per 0.05 seconds, and only above 1 unit of relative speed.
		if (explodeTime != float.PositiveInfinity && 
			(explodeTime - Time.time) > 0.5f && 
			Time.time - lastBounce > 0.05f) 
		{
            Vector3 relativeVelocity = c.relativeVelocity;
            if (relativeVelocity.magnitude > 1) {
				// Volume rises from 0 at a speed of 1 to full at a speed of 2, so a speed of 1.5
				// gives 0.5.
				photonView.RPC ("PlayBounceSound", PhotonTargets.All, transform.position, Mathf.InverseLerp (1, 2, c.relativeVelocity.magnitude));
				lastBounce = Time.time;
			}
		}
	}

    public void OnTriggerEnter(Collider other) {
        if (!photonView.isMine)
            return;

        // The splash plays once per throw, when the grenade enters a Water-layer trigger; Throw
        // resets the flag.
        if (!splashed && other.gameObject.layer == LayerMask.NameToLayer("Water")) {
            Arena.Current().photonView.RPC("DoGrenadeSplash", PhotonTargets.All, transform.position);
            splashed = true;
        }
    }

    [PunRPC]
	protected void PlayBounceSound(Vector3 position, float volume) {
		SoundManager.PlaySoundAt(GameSound.Gameplay_Grenade_Bounce, position, volume);
	}

	[PunRPC]
	protected void PlayThrowSound(Vector3 position) {
		SoundManager.PlaySoundAt(GameSound.Gameplay_Grenade_Throw, position, 1f);
	}
}
