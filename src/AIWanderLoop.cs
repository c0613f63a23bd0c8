/*
 * Keeps an ordered loop of waypoint transforms and answers waypoint queries against it, filtering
 * every candidate through PlayAreaWall.IsInArea with the caller's safeZoneOnly flag. NearestNode
 * picks the closest eligible node to a point, while NextNode and PreviousNode step forward or
 * backward around the loop from a given node, wrapping past either end. Each query returns null
 * when no node qualifies. The editor gizmo draws the loop as NavMesh paths between consecutive
 * nodes, ignoring the area filter.
 */
using UnityEngine;
using UnityEngine.AI;

public class AIWanderLoop : MonoBehaviour
{
    [SerializeField]
    public Transform[] nodes;
    public Transform NearestNode(Vector3 toPoint, bool safeZoneOnly = false)
    {
        float nearestDist = Mathf.Infinity;
        float dist;
        Transform nearest = null;
        for (int n = 0; n < nodes.Length; n++)
        {
            if (PlayAreaWall.IsInArea(nodes[n].transform.position, safeZoneOnly))
            {
                // Squared distance gives the same ordering as true distance without a square root,
                // so it is enough for finding the minimum.
                dist = Vector3.SqrMagnitude(nodes[n].position - toPoint);
                if (dist < nearestDist)
                {
                    nearest = nodes[n];
                    nearestDist = dist;
                }
            }
        }
        // Null when the array is empty or no node passes the area check.
        return nearest;
    }

    public Transform NextNode(Transform fromNode, bool safeZoneOnly = false)
    {
        for (int n = 0; n < nodes.Length; n++)
        {
            if (nodes[n] == fromNode)
            {
                for (int o = 1; o < nodes.Length; o++)
                {
                    // Wraps forward past the end, e.g. with 4 nodes and n = 3, o = 1 gives index
                    // 0.
                    int offsetN = (n + o) % nodes.Length;
                    if (offsetN == n)
                    {
                        break;
                    }
                    else if (PlayAreaWall.IsInArea(nodes[offsetN].transform.position, safeZoneOnly))
                    {
                        return nodes[offsetN];
                    }
                }
            }
        }

        // Reached when fromNode is not in the array or no other node is in the area; fromNode
        // itself is never returned.
        return null;
    }

    public Transform PreviousNode(Transform fromNode, bool safeZoneOnly = false)
    {
        for (int n = 0; n < nodes.Length; n++)
        {
            if (nodes[n] == fromNode)
            {
                for (int o = 1; o < nodes.Length; o++)
                {
                    // Adding the length keeps the index non-negative before the modulo, e.g. n =
                    // 0, o = 1 with 4 nodes gives 3.
                    int offsetN = (n - o + nodes.Length) % nodes.Length;
                    if (offsetN == n)
                    {
                        break;
                    }
                    else if (PlayAreaWall.IsInArea(nodes[offsetN].transform.position, safeZoneOnly))
                    {
                        return nodes[offsetN];
                    }
                }
            }
        }

        return null;
    }


    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;

        int n = 0;

        for (n = 0; n < nodes.Length; n++)
        {
            Gizmos.DrawSphere(nodes[n].position, 0.2f);
        }

        // One path object is reused for every segment; each CalculatePath call overwrites its
        // corners.
        NavMeshPath path = new NavMeshPath();
        for (n = 0; n < nodes.Length - 1; n++)
        {
            NavMesh.CalculatePath(nodes[n].position, nodes[n+1].position, NavMesh.AllAreas, path);
            for (int i = 0; i < path.corners.Length - 1; i++)
            {
                // Segment colour shifts from yellow toward red by n / length, e.g. segment 2 of 4
                // nodes is halfway.
                Gizmos.color = Color.Lerp(Color.yellow, Color.red, (float) n / (float) nodes.Length);
                Gizmos.DrawLine(path.corners[i], path.corners[i + 1]);
            }
        }
        // Draws the closing segment from the last node back to the first, which only exists with
        // two or more nodes.
        if (nodes.Length > 1)
        {
            NavMesh.CalculatePath(nodes[nodes.Length - 1].position, nodes[0].position, NavMesh.AllAreas, path);
            for (int i = 0; i < path.corners.Length - 1; i++)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawLine(path.corners[i], path.corners[i + 1]);
            }
        }
    }
}
