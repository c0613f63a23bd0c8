// Stand-in for the GoogleARCore SDK (session, trackables, raycast): no AR device, the session never tracks.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Pose
	{
		public Vector3 position;
		public Quaternion rotation;
	}
}

namespace GoogleARCore
{
	public enum SessionStatus
	{
		NotTracking,
		Tracking,
		ErrorPermissionNotGranted
	}

	public static class SessionStatusExtensions
	{
		public static bool IsError(this SessionStatus status)
		{
			return status == SessionStatus.ErrorPermissionNotGranted;
		}
	}

	public enum TrackableQueryFilter
	{
		All,
		New
	}

	[System.Flags]
	public enum TrackableHitFlags
	{
		PlaneWithinPolygon = 1,
		PlaneWithinBounds = 2
	}

	public abstract class Trackable
	{
	}

	public class TrackedPlane : Trackable
	{
	}

	public struct TrackableHit
	{
		public UnityEngine.Pose Pose;
	}

	public static class Session
	{
		public static SessionStatus Status
		{
			get { return SessionStatus.NotTracking; }
		}

		public static void GetTrackables<T>(List<T> trackables, TrackableQueryFilter filter) where T : Trackable
		{
			// Only empties the list, so no plane is ever reported; the SDK fills it with the
			// session's trackables.
			trackables.Clear();
		}
	}

	public static class Frame
	{
		public static bool Raycast(float x, float y, TrackableHitFlags filter, out TrackableHit hit)
		{
			hit = new TrackableHit();
			// Never a hit, whatever the point or filter.
			return false;
		}
	}
}

namespace GoogleARCore.HelloAR
{
	public class TrackedPlaneVisualizer : UnityEngine.MonoBehaviour
	{
		private TrackedPlane plane;

		public void Initialize(TrackedPlane plane)
		{
			this.plane = plane;
		}
	}
}
