/*
 * A pickup object shared over Photon. The owner sends position, rotation, hidden flag and crate id
 * each serialization tick, and other clients read them and ease toward the synced pose in Update.
 * Update also gives physics to the owner only, runs Show or Hide once when the hidden flag
 * changes, and on the master client lifts fallen objects back up. Drop acts only on the master and
 * calm the body after three seconds. Uncrate tells the holding crate by RPC and clears the id.
 */
using UnityEngine;
using System.Collections;

public class WorldPickup : Photon.PunBehaviour
{
	/// <summary>
	/// Crate id meaning no crate holds this pickup; Uncrate sends nothing while it is set.
	/// </summary>
	protected const int NOCRATE = -1;

	[SerializeField]
	protected Rigidbody rigidbody;
	[SerializeField]
	protected WorldPickupTrigger pickupTrigger;
	[SerializeField]
	protected Collider defaultCollider;

	protected bool isSetUp;

	protected bool isHidden;
	/// <summary>
	/// Last hidden state Update acted on; comparing it with isHidden makes Show or Hide run once
	/// per change, including changes received from the network.
	/// </summary>
	protected bool wasHidden;

	[HideInInspector]
	public int crateId = NOCRATE;

	/// <summary>
	/// False until the first packet arrives, so that packet snaps the transform instead of easing
	/// in.
	/// </summary>
	private bool syncInitialized;
	protected Vector3 syncedPosition;
	protected Quaternion syncedRotation;

	/// <summary>
	/// How many times the master has lifted this object after a fall; past 10 it is hidden instead.
	/// </summary>
	private int verticalResets;

	protected void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info )
	{
		// Reads must match the write order exactly: position, rotation, hidden flag, crate id.
		if( stream.isWriting )
		{
			syncedPosition = transform.position;
			syncedRotation = transform.rotation;
			stream.SendNext( syncedPosition );
			stream.SendNext( syncedRotation );
			stream.SendNext( isHidden );
			stream.SendNext( crateId );
		}
		else
		{
			syncedPosition = ( Vector3 ) stream.ReceiveNext();
			syncedRotation = ( Quaternion ) stream.ReceiveNext();
			isHidden = ( bool ) stream.ReceiveNext();
			crateId = ( int ) stream.ReceiveNext();

			//This is to avoid the pick interpolating into position.
			if( !syncInitialized )
			{
				transform.position = syncedPosition;
				transform.rotation = syncedRotation;
				syncInitialized = true;
			}
		}
	}

	protected virtual void Update()
	{
		// Only the owner simulates physics, and only while visible; every other client stays
		// kinematic so the synced pose alone moves it.
		if( !isHidden && photonView.isMine && rigidbody.isKinematic )
		{
			rigidbody.isKinematic = false;
		}
		else if( !photonView.isMine && !rigidbody.isKinematic )
		{
			rigidbody.isKinematic = true;
		}

		if( isHidden != wasHidden )
		{
			if( isHidden )
			{
				Hide();
			}
			else
			{
				Show();
				// Snap to the synced pose on reappearing rather than easing from where it was
				// hidden.
				transform.position = syncedPosition;
				transform.rotation = syncedRotation;
			}
			wasHidden = isHidden;
		}

		if( !photonView.isMine )
		{
			//If we are different from our synced position, lerp into place.
			if( transform.position != syncedPosition )
			{
				// A factor of 5 times deltaTime closes about 8% of the gap per frame at 60 fps.
				transform.position = Vector3.Lerp( transform.position, syncedPosition, 5.0f * Time.deltaTime );
			}

			if( transform.rotation != syncedRotation )
			{
				transform.rotation = Quaternion.Slerp( transform.rotation, syncedRotation, 5.0f * Time.deltaTime );
			}
		}

		//If we have fallen out of the world, put us back above the ground.
		if( PhotonNetwork.isMasterClient )
		{
			if( transform.position.y < -100.0f )
			{
				// After ten lifts, the eleventh fall hides the object instead.
				if( verticalResets >= 10 )
				{
					isHidden = true;
				}
				else
				{
					rigidbody.velocity = Vector3.zero;
					transform.position = new Vector3( transform.position.x, 1.0f, transform.position.z );
					++verticalResets;
				}
			}
		}
	}

	public bool IsHidden()
	{
		return isHidden;
	}

	protected void Show()
	{
		LaserPointer[] pointers = GetComponentsInChildren<LaserPointer>();
		foreach( LaserPointer pointer in pointers )
		{
			pointer.gameObject.SetActive( true );
		}

		Collider[] colliders = GetComponentsInChildren<Collider>();
		foreach( Collider col in colliders )
		{
			// Trigger colliders are skipped; the pickup trigger is switched by pickupTrigger
			// below.
			if( !col.isTrigger )
			{
				col.enabled = true;
			}
		}

		MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
		foreach( MeshRenderer mesh in renderers )
		{
			mesh.enabled = true;
		}

		// Non-owners stay kinematic even when shown.
		if( photonView.isMine )
		{
			rigidbody.isKinematic = false;
		}

		pickupTrigger.Enable();
	}

	protected void Hide()
	{
		LaserPointer[] pointers = GetComponentsInChildren<LaserPointer>();
		foreach( LaserPointer pointer in pointers )
		{
			pointer.gameObject.SetActive( false );
		}

		Collider[] colliders = GetComponentsInChildren<Collider>();
		foreach( Collider col in colliders )
		{
			if( !col.isTrigger )
			{
				col.enabled = false;
			}
		}

		MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
		foreach( MeshRenderer mesh in renderers )
		{
			mesh.enabled = false;
		}

		rigidbody.isKinematic = true;
		pickupTrigger.Disable();
	}

	public void Drop( Vector3 position, Quaternion orientation, bool isHidden = false )
	{
		// Other clients ignore Drop; they receive the new pose through serialization.
		if( !PhotonNetwork.isMasterClient )
		{
			return;
		}

		syncedPosition = position;
		syncedRotation = orientation;
		transform.position = syncedPosition;
		transform.rotation = syncedRotation;
		this.isHidden = isHidden;
		StartCoroutine( WaitThenFreeze() );
	}

	protected IEnumerator WaitThenFreeze()
	{
		//We need to wait long enough for the player isKinematic to be set, else we can get jitters.
		//We also wait for a some time we have security against desyncing issues if pickups are in wacky places.
		yield return new WaitForSeconds( 3.0f );
		if( PhotonNetwork.isMasterClient )
		{
			rigidbody.velocity = Vector3.zero;
			rigidbody.angularVelocity = Vector3.zero;
			rigidbody.Sleep();
		}
	}

	public void RegisterCrateId( int id )
	{
		crateId = id;
	}

	protected void Uncrate()
	{
		if( crateId != NOCRATE )
		{
			//Let our crate know that they are free.
			PhotonView crateView = PhotonView.Find( crateId );
			if( crateView != null )
			{
				// Sent to all clients with this pickup's view id; the id is cleared after, so a
				// second call sends nothing.
				crateView.photonView.RPC( "RemovePickup", PhotonTargets.All, photonView.viewID );
			}
			crateId = NOCRATE;
		}
	}

	public virtual void RegisterWithPlayer( NetworkedPlayer player )
	{

	}

	public virtual void DeregisterWithPlayer( NetworkedPlayer player )
	{

	}

	public bool IsSetUp()
	{
		return isSetUp;
	}

	public virtual void RecoverSetup()
	{

	}
}
