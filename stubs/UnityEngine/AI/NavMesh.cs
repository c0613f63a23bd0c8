// Stand-in for UnityEngine.AI (NavMesh, NavMeshHit, NavMeshPath, NavMeshAgent, NavMeshObstacle): one flat walkable
// square at y = 0 over the arena, straight-line paths on it, and agents that walk straight to their destination.
using System;

namespace UnityEngine.AI
{
	public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

	public struct NavMeshHit
	{
		public Vector3 position { get; internal set; }
		public float distance { get; internal set; }
		public int mask { get; internal set; }
	}

	public class NavMeshPath
	{
		public Vector3[] corners { get; internal set; } = new Vector3[0];
		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
	}

	public struct OffMeshLinkData
	{
		public bool activated { get { return false; } }
		public Vector3 endPos { get { return Vector3.zero; } }
	}

	public static class NavMesh
	{
		public const int AllAreas = -1;
		// The plane's half width, its area (4, the game's outdoor ground) and how far off it a path end may lie.
		const float Half = 2000f;
		const int Ground = 4;
		const float Reach = 2f;
		static readonly string[] areas = { "Walkable", "Not Walkable", "Jump", "Pickups" };

		internal static Vector3 Nearest(Vector3 p) { return new Vector3(Mathf.Clamp(p.x, -Half, Half), 0f, Mathf.Clamp(p.z, -Half, Half)); }
		static bool Walks(int areaMask) { return (areaMask & (1 << Ground)) != 0; }

		public static int GetAreaFromName(string areaName) { return Array.IndexOf(areas, areaName); }

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			Vector3 p = Nearest(sourcePosition);
			float d = Vector3.Distance(p, sourcePosition);
			bool found = Walks(areaMask) && d <= maxDistance;
			hit = found ? new NavMeshHit { position = p, distance = d, mask = 1 << Ground } : new NavMeshHit { distance = float.PositiveInfinity };
			return found;
		}

		// True when the straight walk from the source toward the target leaves the plane; hit is where it stops.
		public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
		{
			Vector3 from = Nearest(sourcePosition), to = new Vector3(targetPosition.x, 0f, targetPosition.z);
			float f = Walks(areaMask) ? 1f : 0f;
			for (int i = 0; i < 3; i += 2)
			{
				if (Mathf.Abs(to[i]) > Half)
				{
					f = Mathf.Min(f, ((to[i] > 0f ? Half : -Half) - from[i]) / (to[i] - from[i]));
				}
			}
			Vector3 stop = Vector3.Lerp(from, to, f);
			hit = new NavMeshHit { position = stop, distance = Vector3.Distance(from, stop), mask = 1 << Ground };
			return f < 1f;
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			Vector3 from = Nearest(sourcePosition), to = Nearest(targetPosition);
			bool ok = Walks(areaMask) && Vector3.Distance(from, sourcePosition) <= Reach;
			path.corners = ok ? new[] { from, to } : new Vector3[0];
			path.status = !ok ? NavMeshPathStatus.PathInvalid : (Vector3.Distance(to, targetPosition) <= Reach ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathPartial);
			return ok;
		}
	}

	public class NavMeshAgent : Behaviour
	{
		public float speed = 3.5f;
		public bool updatePosition = true;
		public bool updateRotation = true;
		public int areaMask = NavMesh.AllAreas;
		Vector3 next;
		Vector3 target;
		bool going;

		public Vector3 nextPosition { get { return next; } }
		public bool isOnNavMesh { get { return isActiveAndEnabled; } }
		/// <summary>
		/// No off-mesh links exist here: this is always false, the link data is empty and
		/// CompleteOffMeshLink does nothing.
		/// </summary>
		public bool isOnOffMeshLink { get { return false; } }
		public OffMeshLinkData currentOffMeshLinkData { get { return default(OffMeshLinkData); } }

		public Vector3 destination
		{
			get { return going ? target : next; }
			set { target = NavMesh.Nearest(value); going = true; }
		}

		/// <summary>
		/// Always returns true after clamping onto the plane, where Unity's Warp returns false when
		/// no nav mesh lies near the position.
		/// </summary>
		public bool Warp(Vector3 newPosition)
		{
			next = NavMesh.Nearest(newPosition);
			going = false;
			if (updatePosition)
			{
				transform.position = next;
			}
			return true;
		}

		public void CompleteOffMeshLink() { }

		void OnEnable()
		{
			next = NavMesh.Nearest(transform.position);
			going = false;
		}

		/// <summary>
		/// Moves at full speed in a straight line and turns at once to face each step, with none of
		/// Unity's acceleration, angular speed, stopping distance or avoidance.
		/// </summary>
		void Update()
		{
			if (!going)
			{
				return;
			}
			Vector3 from = next;
			next = Vector3.MoveTowards(next, target, speed * Time.deltaTime);
			going = next != target;
			if (updatePosition)
			{
				transform.position = next;
			}
			if (updateRotation && next != from)
			{
				transform.rotation = Quaternion.LookRotation(next - from);
			}
		}
	}

	public class NavMeshObstacle : Behaviour
	{
	}
}
