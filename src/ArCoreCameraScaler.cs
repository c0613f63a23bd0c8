/*
 * Maps tracked camera positions into a world scaled 30 times, minus a shared static offset. Update
 * applies this mapping to the camera's local position every frame, and InverseTransformPoint
 * undoes it.
 */
using UnityEngine;
using UnityEngine.SpatialTracking;

[RequireComponent(typeof(UnityEngine.SpatialTracking.TrackedPoseDriver))]
public class ArCoreCameraScaler : MonoBehaviour
{
    private static Vector3 offset = Vector3.zero;

    public static void SetOffset(Vector3 untransformedOffset)
    {
        // The offset is stored already scaled, e.g. an input of (0.1, 0, 0) is kept as (3, 0, 0).
        offset = untransformedOffset * 30f;
    }

    // Update is called once per frame
    void Update ()
    {
		transform.localPosition = TransformPoint(transform.localPosition);
	}

    public static Vector3 TransformPoint(Vector3 pt)
    {
        // With that offset, (1, 0, 0) becomes (30, 0, 0) minus (3, 0, 0), giving (27, 0, 0);
        // InverseTransformPoint maps it back to (1, 0, 0).
        pt = pt * 30f;
        pt -= offset;
        return pt;
    }

    public static Vector3 InverseTransformPoint(Vector3 pt)
    {
        pt += offset;
        pt /= 30f;
        return pt;
    }
}
