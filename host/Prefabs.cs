/*
 * Registers one builder per Resources path, each assembling its object from empty GameObjects and
 * components and ending with Wiring.Fill on its root. Player and Pickup are generic over the
 * behaviour type and check that type to add only what bots or crates need. Private serialized
 * fields are set by name through Wiring, so a renamed field in the game's code must be renamed
 * here too. Every layer mask is built from the layer constants, so these decide what bots target,
 * what grenades hit and what blocks aim assist.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using PowerUps;

/// <summary>
/// The Resources prefabs that src/ loads by path: the human and bot players, the pickups, the
/// grenade and the projectile. Players stand on the Players layer with a kinematic body (physics
/// needs a body on one side of a trigger); pickups lie on the Pickups layer with a body that falls
/// onto the ground and a child trigger that offers them to the local player.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// Masks shift 1 by the layer number, so the Players layer 8 gives mask 256 and Pickups 9 gives
	/// 512.
	/// </summary>
	const int PlayersLayer = 8, PickupsLayer = 9, ObstaclesLayer = 10;

	static partial void RegisterPrefabs()
	{
		Resources.Register("Prefabs/NetworkedPlayer", () => Player<NetworkedPlayer>("NetworkedPlayer"));
		Resources.Register("Prefabs/AIPlayer", () => Player<AIPlayer>("AIPlayer"));
		Resources.Register("Prefabs/GunPickup", () => Pickup<GunPickup>("GunPickup"));
		Resources.Register("Prefabs/ClothingPickup", () => Pickup<ClothingPickup>("ClothingPickup"));
		Resources.Register("Prefabs/AmmoPickup", () => Pickup<AmmoPickup>("AmmoPickup"));
		Resources.Register("Prefabs/HealthPickup", () => Pickup<HealthPickup>("HealthPickup"));
		Resources.Register("Prefabs/GrenadePickup", () => Pickup<GrenadePickup>("GrenadePickup"));
		Resources.Register("Prefabs/CratePickup", () => Pickup<CratePickup>("CratePickup"));
		Resources.Register("Prefabs/Grenade", Grenade);
		Resources.Register("Prefabs/NetworkedProjectile", Projectile);
	}

	static GameObject Player<T>(string name) where T : NetworkedPlayer
	{
		GameObject root = new GameObject(name);
		root.layer = PlayersLayer;
		root.AddComponent<PhotonView>();
		CapsuleCollider capsule = root.AddComponent<CapsuleCollider>();
		// With the default capsule height of 2, lifting the centre one unit puts the capsule's
		// bottom at the root, from y 0 to y 2.
		capsule.center = Vector3.up;
		SphereCollider sphere = root.AddComponent<SphereCollider>();
		sphere.center = Vector3.up;
		root.AddComponent<Rigidbody>().isKinematic = true;
		// The type must be exactly AIPlayer here. The agent and controller are added switched off.
		if (typeof(T) == typeof(AIPlayer))
		{
			root.AddComponent<NavMeshAgent>().enabled = false;
			AIController controller = root.AddComponent<AIController>();
			controller.enabled = false;
			Wiring.Set(controller, "targetMask", (LayerMask)(1 << PlayersLayer));
			Wiring.Set(controller, "pickupsMask", (LayerMask)(1 << PickupsLayer));
		}
		T player = root.AddComponent<T>();
		Wiring.Set(player, "sphereCollider", sphere);
		Wiring.Set(player, "grenadeTargetMask", (LayerMask)(1 << PlayersLayer));
		Wiring.Set(player, "aimAssistBlockMask", (LayerMask)(1 << ObstaclesLayer));
		// An is-check, so any AIPlayer subtype also gets the player mask.
		if (player is AIPlayer)
		{
			Wiring.Set(player, "playerMask", (LayerMask)(1 << PlayersLayer));
		}

		FireEffect fire = Wiring.Add<FireEffect>("FireEffect", root.transform);
		// Each call builds its own BulletTracer prefab outside the scene and hands its component
		// to the fire effect.
		Wiring.Set(fire, "tracer_standard", Engine.BuildPrefab(() => new GameObject("BulletTracer", typeof(BulletTracer))).GetComponent<BulletTracer>());
		Wiring.Set(player, "fireEffect", fire);

		// The name tag: the proximity fade (a bot's starts faded out) holds the tag that hides with
		// its player.
		HealthBar bar = Wiring.Add<HealthBar>("HealthBar", root.transform);
		CanvasGroup fade = bar.gameObject.AddComponent<CanvasGroup>();
		fade.alpha = player is AIPlayer ? 0f : 1f;
		CanvasGroup tag = Wiring.Add<CanvasGroup>("NameTag", bar.transform);
		Wiring.Set(bar, "healthCanvasGroup", fade);
		Wiring.Set(bar, "canvasGroup", tag);
		Wiring.Set(bar, "playerName", Wiring.Add<Text>("playerName", tag.transform));
		Wiring.Set(player, "healthBar", bar);
		Wiring.Fill(root);
		return root;
	}

	static GameObject Pickup<T>(string name) where T : WorldPickup
	{
		GameObject root = new GameObject(name);
		root.layer = PickupsLayer;
		root.AddComponent<PhotonView>();
		// Only crates carry a NavMeshObstacle, so navmesh agents treat them as obstacles.
		if (typeof(T) == typeof(CratePickup))
		{
			root.AddComponent<NavMeshObstacle>();
		}
		Rigidbody body = root.AddComponent<Rigidbody>();
		BoxCollider box = root.AddComponent<BoxCollider>();
		// A flat 0.6 by 0.3 by 0.6 box that the non-kinematic body rests on.
		box.size = new Vector3(0.6f, 0.3f, 0.6f);
		T pickup = root.AddComponent<T>();
		GameObject area = Wiring.Child("Trigger", root.transform);
		area.layer = PickupsLayer;
		area.AddComponent<SphereCollider>().isTrigger = true;
		// Ammo pickups get AmmoPickupTrigger; every other pickup gets the base trigger. Both sit
		// on the child, which is on the Pickups layer as well.
		WorldPickupTrigger trigger = pickup is AmmoPickup ? area.AddComponent<AmmoPickupTrigger>() : area.AddComponent<WorldPickupTrigger>();
		Wiring.Set(pickup, "rigidbody", body);
		Wiring.Set(pickup, "pickupTrigger", trigger);
		Wiring.Set(pickup, "defaultCollider", box);
		Wiring.Fill(root);
		return root;
	}

	static GameObject Grenade()
	{
		GameObject root = new GameObject("Grenade");
		root.AddComponent<PhotonView>();
		root.AddComponent<SphereCollider>().radius = 0.15f;
		Rigidbody body = root.AddComponent<Rigidbody>();
		Grenade grenade = root.AddComponent<Grenade>();
		Wiring.Set(grenade, "rigidbody", body);
		Wiring.Set(grenade, "damageRadius", 3.5f);
		// A straight falloff: 1 at curve time 0 and 0 at time 1, so halfway gives 0.5.
		Wiring.Set(grenade, "damageFalloffCurve", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f)));
		Wiring.Set(grenade, "maxDamage", 0.8f);
		Wiring.Set(grenade, "minDamage", 0.1f);
		Wiring.Fill(root);
		return root;
	}

	static GameObject Projectile()
	{
		GameObject root = new GameObject("NetworkedProjectile");
		root.AddComponent<PhotonView>();
		NetworkedProjectile projectile = root.AddComponent<NetworkedProjectile>();
		projectile.sphereCollider = root.AddComponent<SphereCollider>();
		projectile.sphereCollider.isTrigger = true;
		// The trigger collider needs a rigidbody to report contacts. With gravity off, the
		// projectile only moves as its velocity or code drives it.
		root.AddComponent<Rigidbody>().useGravity = false;
		Wiring.Fill(root);
		return root;
	}
}
