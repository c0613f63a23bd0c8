using UnityEngine;

/// <summary>Hologram enemy.</summary>
public class HologramEnemy : MonoBehaviour {
	/// <summary>The spawn effect.</summary>
	[SerializeField] private GameObject spawnEffect;
	/// <summary>The die effect.</summary>
	[SerializeField] private GameObject dieEffect;
	/// <summary>The spawn sound.</summary>
	[SerializeField] private AudioClip spawnSound;
	/// <summary>The die sound.</summary>
	[SerializeField] private AudioClip dieSound;

	/// <summary>Handling start.</summary>
	void Start () {
		Instantiate( spawnEffect, transform.position, transform.rotation );
		AudioSource.PlayClipAtPoint( spawnSound, transform.position );
	}

	/// <summary>Handling a hit.</summary>
	public void Hit() {
		// The hologram is deactivated rather than destroyed, so the die effect and sound are
		// spawned as separate objects that outlive it.
		Instantiate( dieEffect, transform.position, transform.rotation );
		AudioSource.PlayClipAtPoint( dieSound, transform.position );
		gameObject.SetActive( false );
	}
}
