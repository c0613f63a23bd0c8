using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Walkable positions on the arena and the legacy pickup respawn.
/// </summary>
public partial class Arena
{
    /// <summary>
    /// Maps a 0..1 arena position to the nearest point on the NavMesh. With outdoorsOnly (spawn and
    /// landing points) only the outdoor areas are sampled, otherwise indoor areas count too. The
    /// normalized form of the point found comes back through normalizedWalkablePosition; if no
    /// walkable point exists, the unsnapped world position is returned.
    /// </summary>
    public Vector3 NormalizedPositionToWalkablePosition(Vector2 normalizedPosition, out Vector2 normalizedWalkablePosition, bool outdoorsOnly = false)
    {
        Vector3 worldPosition = NormalizedPositionToWorldPosition(normalizedPosition);

        NavMeshHit hit;
        if (NavMesh.SamplePosition(worldPosition, out hit, float.PositiveInfinity, outdoorsOnly ? outdoorMask : (outdoorMask | indoorMask)))
        {
            worldPosition = hit.position;
        }

        normalizedWalkablePosition = WorldPositionToNormalizedPosition(worldPosition);
        return worldPosition;
    }

    /// <summary>
    /// Sent to everyone when a legacy Pickup is used up; the master replaces it with one random
    /// drop somewhere on the arena.
    /// </summary>
    [PunRPC]
    protected void SpawnNewPickup()
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        SpawnExtraLoot();
    }
}
