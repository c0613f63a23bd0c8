using System;
using UnityEngine;
using System.Linq;
using UnityEngine.AI;

/// <summary>
/// Trigger zone to spawn loot in its zone in the map
/// </summary>
public class LootArea : MonoBehaviour 
{
    [SerializeField]
    Rarity rarity;        // represents the chances of what type of loot will spawn on entry/zone duration
    [SerializeField]
    float radius;

    /// <summary>
    /// Picks a random rarity weighted by the Rarity assigned to this game object
    /// and spawns loot of the requested type with that rarity somewhere in this area's radius
    /// </summary>
    /// <param name="ofType">Can be WEAPONS | CLOTHING | CONSUMABLES</param>
    public void SpawnLoot(LootArea.LootType ofType)
    {
        // Unity's overloaded equality makes this true once the object is destroyed, so a call that
        // arrives after destruction does nothing.
        if (this == null)
            return;

        // Get a random rarity depending on the rarity set from the scene
        Rarity r;
        switch (rarity)
        {
            // Weights 3:2:1 give RARE 50%, UNCOMMON 33% and COMMON 17%.
            case Rarity.RARE: r = Util.WeightedChoice(new float[] { 3.0f, 2.0f, 1.0f }, new Rarity[] { Rarity.RARE, Rarity.UNCOMMON, Rarity.COMMON }); break;
            // Weights 0.5:3:1 give UNCOMMON about 67%, COMMON 22% and RARE 11%.
            case Rarity.UNCOMMON: r = Util.WeightedChoice(new float[] { 0.5f, 3.0f, 1.0f }, new Rarity[] { Rarity.RARE, Rarity.UNCOMMON, Rarity.COMMON }); break;
            // Any other area rarity uses 1:2.5:6, which gives COMMON about 63%, UNCOMMON 26% and
            // RARE 11%.
            default: r = Util.WeightedChoice(new float[] { 1.0f, 2.5f, 6.0f }, new Rarity[] { Rarity.RARE, Rarity.UNCOMMON, Rarity.COMMON }); break;
        }

        // The ammo loops below cast into edgeHit, so each ammo is placed around this hit.
        NavMeshHit hit;
        NavMeshHit edgeHit;

        //Decide on spawning nearby consumables for a weapon or no nearby consumables
        int nearbyconsumables = Util.WeightedChoice(new float[] { 1.0f, 4.0f, 1.0f }, new int[] { 0, 1, 2 });

        // Spawn weapons, clothing, or consumables
        switch (ofType)
        {
            // The radius is picked uniformly rather than by area, so spawns cluster toward the
            // center. An infinite sample distance means any NavMesh point qualifies, even one
            // outside the radius.
            case LootType.WEAPONS:
            {
                // Sample for a spawning position in the navmesh
                if (!NavMesh.SamplePosition(transform.position + Quaternion.Euler(0.0f, UnityEngine.Random.Range(0.0f, 360.0f), 0.0f) * Vector3.forward * UnityEngine.Random.Range(0.0f, radius), out hit, Mathf.Infinity, -1))
                    break;

                GunPickup gun = GunPickup.CreateRandom(r);
                if (gun == null)
                    break;
                gun.Drop(hit.position + Vector3.up * 0.5f, Quaternion.Euler(0.0f, UnityEngine.Random.Range(0.0f, 360.0f), 0.0f), false);

                // Even if some of the spawns of ammos fail if its out of the navmesh, the gun will still spawn
                // melee weapons get no ammo
                if(gun.GetGunType() != Gun.Type.MELEE)
                    for (int i = 0; i < nearbyconsumables; ++i)
                    {
                        // From the center, get a new position near an offset position around the center
                        Vector3 ammoPosition = hit.position + Quaternion.Euler(0.0f, UnityEngine.Random.Range(0.0f, 360.0f), 0.0f) * Vector3.forward * UnityEngine.Random.Range(0.7f, 1.5f);

                        // Raycast to a navmesh if the position is close by due to the size of the cell size in the navmesh
                        // if it fails skip this spawn
                        if (NavMesh.Raycast(hit.position, ammoPosition, out edgeHit, -1))
                            continue;

                        AmmoPickup ammo = AmmoPickup.Create(gun.GetGunType());

                        // Ammo sits 0.25 above the ground, lower than the 0.5 used for guns and
                        // clothing.
                        ammo.Drop(ammoPosition + Vector3.up * 0.25f, Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0f, 360f)), false);
                    }
                break;
            }

            case LootType.CLOTHING:
            {
                if (!NavMesh.SamplePosition(transform.position + Quaternion.Euler(0.0f, UnityEngine.Random.Range(0.0f, 360.0f), 0.0f) * Vector3.forward * UnityEngine.Random.Range(0.0f, radius), out hit, Mathf.Infinity, -1))
                    break;

                ClothingPickup cloth = ClothingPickup.CreateRandom(r);
                if (cloth == null)
                    break;

                cloth.Drop(hit.position + Vector3.up * 0.5f, Quaternion.Euler(0.0f, UnityEngine.Random.Range(0.0f, 360.0f), 0.0f), false);
                break;
            }

            case LootType.CONSUMABLES:
            {
                if (!NavMesh.SamplePosition(transform.position + Quaternion.Euler(0.0f, UnityEngine.Random.Range(0.0f, 360.0f), 0.0f) * Vector3.forward * UnityEngine.Random.Range(0.0f, radius), out hit, Mathf.Infinity, -1))
                    break;

                // Decide what consumable to spawn
                int p = Util.WeightedChoice(
                       new float[] {ServerSideSettings.CurrentSettings().ammoDropRate,
                                    ServerSideSettings.CurrentSettings().healthDropRate,
                                    ServerSideSettings.CurrentSettings().grenadeDropRate },
                    new int[] { 0, 1, 2 });

                switch(p)
                {
                    // Spawns a random ammo type weighted by the server settings, with
                    // the same number of nearby instances as for a weapon
                    case 0: 
                        Gun.Type ammoType = Util.WeightedChoice(
                       new float[] {ServerSideSettings.CurrentSettings().smgDropRate,
                                    ServerSideSettings.CurrentSettings().shotgunDropRate,
                                    ServerSideSettings.CurrentSettings().rifleDropRate },
                            new Gun.Type[] {Gun.Type.SMG, Gun.Type.SHOTGUN, Gun.Type.RIFLE });

                        // Can run zero times: nearbyconsumables is 0 with weight 1 out of 6, so a
                        // consumables roll of ammo can spawn nothing.
                        for (int i = 0; i < nearbyconsumables; ++i)
                        {
                            // From the center, get a new position near an offset position around the center
                            Vector3 ammoPosition = hit.position + Quaternion.Euler(0.0f, UnityEngine.Random.Range(0.0f, 360.0f), 0.0f) * Vector3.forward * UnityEngine.Random.Range(0.7f, 1.5f);

                            // Raycast to a navmesh if the position is close by due to the size of the cell size in the navmesh
                            // if it fails skip this spawn
                            if (NavMesh.Raycast(hit.position, ammoPosition, out edgeHit, -1))
                                continue;

                            AmmoPickup ammo = AmmoPickup.Create(ammoType);
                            if (ammo != null)
                            {
                                ammo.Drop(ammoPosition + Vector3.up * 0.25f, Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0f, 360f)), false);
                            }
                        }
                        break;

                    // Health spawn
                    case 1:
                        HealthPickup health = HealthPickup.Create();
                        if (health != null)
                            health.Drop(hit.position + Vector3.up * 0.8f, Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0f, 360f)), false);
                        break;

                    // Grenade spawn
                    case 2:
                        GrenadePickup grenade = GrenadePickup.Create();
                        if (grenade != null)
                            grenade.Drop(hit.position + Vector3.up * 0.8f, Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0f, 360f)), false);
                        break;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Debug to draw a sphere of this loot area colored by the RARITY of that area
    /// </summary>
    void OnDrawGizmos()
    {
        // A rarity outside the three cases keeps whatever gizmo color was set last.
        switch (rarity)
        {
            case Rarity.COMMON: Gizmos.color = new Color32(229, 229, 229, 255); break;
            case Rarity.UNCOMMON: Gizmos.color = new Color32(127, 127, 255, 255); break;
            case Rarity.RARE: Gizmos.color = new Color32(170, 140, 197, 255); break;
        }

        // Drawn 15 units above the area so it is not hidden inside the terrain.
        Gizmos.DrawSphere(transform.position + Vector3.up*15.0f, radius);
    }

    /// <summary>
    /// Debug to draw nested spheres of this loot area colored by the RARITY of that area
    /// </summary>
    void OnDrawGizmosSelected()
    {
        switch(rarity)
        {
            case Rarity.COMMON: Gizmos.color = new Color32(229, 229, 229, 255); break;
            case Rarity.UNCOMMON: Gizmos.color = new Color32(127, 127, 255, 255); break;
            case Rarity.RARE: Gizmos.color = new Color32(170, 140, 197, 255); break;
        }

        Gizmos.DrawSphere(transform.position + Vector3.up * 15.0f, radius);
        Gizmos.DrawSphere(transform.position + Vector3.up * 15.0f, radius * (0.95f));
        Gizmos.DrawSphere(transform.position + Vector3.up * 15.0f, radius * (0.90f));
        Gizmos.DrawSphere(transform.position + Vector3.up * 15.0f, radius * (0.85f));
    }

    /// <summary>
    /// Denotes what kind of loot would spawn on this loot area
    /// </summary>
    public enum LootType
    {
        WEAPONS,
        CLOTHING,
        CONSUMABLES
    }
}
