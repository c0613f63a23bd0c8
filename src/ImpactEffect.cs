using UnityEngine;

/// <summary>Impact effect.</summary>
public class ImpactEffect : DestroyAfter {
	[SerializeField] private GameObject basicEffect;

	/// <summary>Handling an impact.</summary>
	/// <param name="render">If set to <c>true</c> render.</param>
	public void Impact( bool render ) {
		// The sound plays on every impact; render only controls whether the visual effect is
		// shown.
		SoundManager.PlaySoundAt( GameSound.Gameplay_Impact_Standard, transform.position, 0.7f );
		basicEffect.SetActive( render );
	}

	/// <summary>Stops the particle systems before destroying.</summary>
	protected override void PreDestroy() {
		// Passing true includes inactive children, so systems under hidden objects are stopped
		// too.
		ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>( true );
		foreach ( var s in systems ) {
			s.Stop();
		}
	}
}
