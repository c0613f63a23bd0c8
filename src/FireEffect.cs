/*
 * Runs automatic fire for one shooter. StartEffect and StopEffect toggle firing, and
 * SetGunDescriptor supplies the gun and its scaled damage. Update spends ammo on a timer and
 * spawns pooled BulletTracer objects through CastProjectiles. Every tracer cast from here shares
 * the raycast buffers held by this component. Out of ammo, it plays a dry-fire sound and, for the
 * local player, may switch guns.
 */
using UnityEngine;
using System.Collections.Generic;
using PowerUps;

public class FireEffect : MonoBehaviour 
{
	public enum SpecialType
	{
		STANDARD,
		AREA_PROJECTILES,
		AREA_WAVE,
		SHIELD_CAPTAIN,
		SHIELD_LIMELIGHT,
		DRAIN_FABFEM
	}
	[SerializeField]
	BulletTracer tracer_standard;
	[SerializeField]
	NetworkedPlayer shooter;
	

	public enum LastingEffectType
	{
		NONE,
		FIRE,
		TAR,
		HEALTH_DRAIN_GIVE,
		HEALTH_DRAIN_TAKE,
		LASER,
		COUNT
	};
	
	[HideInInspector]
	public Transform attackOrigin;
	[HideInInspector]
	public ParticleSystem muzzleFlash;

	public bool isAuthority = false;

	bool isPlaying = false;
	public bool IsPlaying()
	{
		return isPlaying;
	}

	Gun.GunDescriptor gunDescriptor;

	bool isSilenced = false;

	/// <summary>
	/// Scratch raycast buffers shared by every tracer cast from this effect.
	/// </summary>
	RaycastHit[] raycastHitsArray = new RaycastHit[10];
	List<RaycastHit> raycastHitsSorted = new List<RaycastHit>();

	float shootStartTime;
	float nextTracer;

	void Start()
	{
		// Spawns ten zero-damage tracers far below the origin and casts each of them once.
		for(int i = 0; i < 10; i++)
		{
			GameObject g = ObjectPoolManager.CreatePooled(tracer_standard.gameObject, Vector3.zero + Vector3.down * 100f, Quaternion.identity);
			BulletTracer bt = g.GetComponent<BulletTracer>();
			bt.shooter = shooter;
			bt.range = 10.0f;
			bt.damage = 0.0f;
			bt.silenced = false;
			bt.gunDescriptor = gunDescriptor;
			bt.Init();
			bt.Cast(isAuthority, raycastHitsArray, raycastHitsSorted);
		}
	}

	public void SetAttackOrigin(Transform origin)
	{
		attackOrigin = origin;
	}

	public void StartEffect()
	{
		isPlaying = true;

		nextTracer = Time.time + 0.25f;
		shootStartTime = Time.time;

		shotNum = 1;
	}

	public void StopEffect()
	{
		isPlaying = false;
		nextTracer = Time.time; // allow another shot immediately
	}

	float lastAimUpTime;
	int shotNum = 0;
	float lastShootTime = 0.0f;
	float damage;
	void Update()
	{
		if(isPlaying)
		{
			// While the shooter aims up, firing pauses. It resumes only 0.25 s after aiming up
			// ends, because of the check below.
			if(shooter.aimingUp)
			{
				lastAimUpTime = Time.time;
				return;
			}
			
			if(Time.time > nextTracer && Time.time > lastAimUpTime + 0.25f)
			{
				if(gunDescriptor == null) nextTracer = Time.time + 0.1f;
				if(gunDescriptor == null) return;
				float period = gunDescriptor._actualPeriod;
				if(shooter.SpendAmmo(gunDescriptor.type))
				{
					// Burst guns vary the wait for each shot by shotNum, the shot's position
					// within the burst.
					if(gunDescriptor.bursts > 1)
					{
						period = Gun.BurstPeriod(period, gunDescriptor.type, gunDescriptor.bursts, shotNum);
					}

					CastProjectiles(gunDescriptor);
					SoundManager.PlaySoundAt(gunDescriptor.shotSound, transform.position, gunDescriptor.shotVolume);
					if(!isSilenced && muzzleFlash != null && PlayAreaWall.Instance().ArCullTest(attackOrigin.position))
					{
						muzzleFlash.Play();
					}
					shotNum++;

					lastShootTime = Time.time;
				}
				else 
				{
					// Running dry restarts the burst count and falls back to the plain period.
					shotNum = 0;
					period = gunDescriptor._actualPeriod;
					SoundManager.PlaySoundAt(GameSound.Gameplay_DryFire, transform.position, gunDescriptor.shotVolume);
					if(shooter == NetworkedPlayer.myPlayer)
					{
						UIManager.Instance().DidDryFire(gunDescriptor.type);
						// The gun switch happens only after 2 s without a shot, and resetting
						// lastShootTime limits attempts to one every 2 s.
						if(Time.time > lastShootTime + 2.0f) 
						{
							lastShootTime = Time.time;
							shooter.TrySwitchGun();
						}
					}
				}
				// Keeps shotNum within the burst: with three bursts the values used run 1, 2, 0,
				// 1, and with one burst it stays at 0.
				shotNum %= gunDescriptor.bursts;
				nextTracer = Time.time + period;
			}
		}
		else
		{
			shotNum = 0;
		}
	}

	void CastProjectiles(Gun.GunDescriptor descriptor)
	{
		Quaternion rotation = transform.rotation;
		if(descriptor.type != Gun.Type.SHOTGUN)
		{
			// Spread grows over the first two seconds of firing: after one second the random yaw
			// reaches up to half of _actualAngle either way, and after two seconds the full angle.
			GameObject tracer = ObjectPoolManager.CreatePooled(tracer_standard.gameObject, attackOrigin.position, rotation * Quaternion.Euler(0.0f, Random.Range(-1.0f, 1.0f) * (descriptor._actualAngle * Mathf.Clamp01(Mathf.InverseLerp(0.0f, 2.0f, Time.time - shootStartTime))), 0));
			BulletTracer tr = tracer.GetComponent<BulletTracer>();
			if(tr != null)
			{
				tr.shooter = shooter;
				tr.range = descriptor._actualRange;
				tr.damage = damage;
				tr.silenced = descriptor.silenced;
				tr.gunDescriptor = gunDescriptor;
				tr.Init();
				tr.Cast(isAuthority, raycastHitsArray, raycastHitsSorted);
			}
		}
		else
		{
			// The shotgun fires five pellets evenly across ±_actualAngle. (i/4 - 0.5) * 2 gives
			// -1, -0.5, 0, 0.5 and 1, so an angle of 10 yields -10, -5, 0, 5 and 10 degrees.
			for(int i = 0; i < 5; i++)
			{
				GameObject tracer = ObjectPoolManager.CreatePooled(tracer_standard.gameObject, attackOrigin.position, rotation * Quaternion.Euler(0.0f, ((i / 4.0f) - 0.5f) * descriptor._actualAngle * 2.0f, 0));
				BulletTracer tr = tracer.GetComponent<BulletTracer>();
				if(tr != null)
				{
					tr.shooter = shooter;
					tr.range = descriptor._actualRange;
					tr.damage = damage;
					tr.silenced = descriptor.silenced;
					tr.gunDescriptor = gunDescriptor;
					tr.Init();
					tr.Cast(isAuthority, raycastHitsArray, raycastHitsSorted);
				}
			}
		}
	}

	public void SetGunDescriptor(Gun.GunDescriptor descriptor) 
	{ 
		gunDescriptor = descriptor; 
		isSilenced = false;
		if(gunDescriptor != null && gunDescriptor.silenced) isSilenced = true;

		// Damage is the gun's base damage times the server multiplier for its type, and any other
		// type uses 1. A null descriptor keeps the previous damage.
		if(gunDescriptor != null)
		{
			float mult = 1.0f;
			switch(gunDescriptor.type)
			{
				case Gun.Type.PISTOL:
				mult = ServerSideSettings.CurrentSettings().pistolDamageMultiplier;
				break;
				case Gun.Type.SMG:
				mult = ServerSideSettings.CurrentSettings().smgDamageMultiplier;
				break;
				case Gun.Type.SHOTGUN:
				mult = ServerSideSettings.CurrentSettings().shotgunDamageMultiplier;
				break;
				case Gun.Type.RIFLE:
				mult = ServerSideSettings.CurrentSettings().rifleDamageMultiplier;
				break;
			}
			damage = gunDescriptor._actualDamage * mult;
		}

		// Resetting lastShootTime holds off any dry-fire gun switch for 2 s after a gun change.
		lastShootTime = Time.time;
	}
}
