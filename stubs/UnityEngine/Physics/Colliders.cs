// Stand-in for UnityEngine.Collider, SphereCollider, CapsuleCollider, BoxCollider, MeshCollider and Collision:
// world-space shapes that the Physics queries and the fixed step measure against.
namespace UnityEngine
{
	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

	public class Collision
	{
		internal Collision(Collider other, Vector3 relative) { collider = other; relativeVelocity = relative; }

		public Collider collider { get; private set; }
		public Vector3 relativeVelocity { get; private set; }
	}

	public abstract class Collider : Behaviour
	{
		public bool isTrigger;

		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		/// <summary>
		/// Internal in this stub, whereas Unity's Collider.ClosestPoint is public. As in Unity, a
		/// point inside the shape is returned unchanged.
		/// </summary>
		internal Vector3 ClosestPoint(Vector3 position)
		{
			bool inside;
			Vector3 s = Surface(position, out inside);
			return inside ? position : s;
		}

		// The point of the surface nearest p, and whether p lies within the shape.
		internal abstract Vector3 Surface(Vector3 p, out bool inside);

		// A sphere around the shape: its radius, and its center in reach.
		internal abstract float Reach(out Vector3 center);

		// Narrows [t, far] to the stretch of a unit ray within grow of the shape's bounding sphere.
		internal virtual bool Span(Vector3 origin, Vector3 dir, float grow, ref float t, ref float far)
		{
			Vector3 center;
			float reach = Reach(out center) + grow;
			Vector3 to = center - origin;
			float mid = Vector3.Dot(to, dir), off2 = to.sqrMagnitude - mid * mid;
			if (off2 > reach * reach)
			{
				return false;
			}
			float half = Mathf.Sqrt(reach * reach - off2);
			t = Mathf.Max(t, mid - half);
			far = Mathf.Min(far, mid + half);
			return t <= far;
		}

		// Points (with a common radius) that stand for the shape when it moves as a rigid body.
		internal abstract int Probes(Vector3[] points, out float radius);

		void OnEnable() { Physics.Track(Physics.colliders, this, true); }
		void OnDisable() { Physics.Track(Physics.colliders, this, false); }

		internal static Vector3 AbsScale(Transform t)
		{
			Vector3 s = t.lossyScale;
			return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
		}

		// Rounded shapes: every point within radius r of the segment a-b.
		internal static Vector3 RoundSurface(Vector3 a, Vector3 b, float r, Vector3 p, out bool inside)
		{
			Vector3 ab = b - a;
			float len2 = ab.sqrMagnitude;
			Vector3 core = len2 > 0f ? a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2) : a;
			Vector3 d = p - core;
			float m = d.magnitude;
			inside = m <= r;
			if (m < 1E-06f)
			{
				d = Vector3.Cross(ab, Vector3.right).sqrMagnitude > 1E-08f ? Vector3.Cross(ab, Vector3.right) : Vector3.up;
				m = d.magnitude;
			}
			return core + d * (r / m);
		}

		// Boxes: the local box center +- size/2 under the transform (rotation and axis scale).
		internal static Vector3 BoxSurface(Transform t, Vector3 center, Vector3 size, Vector3 p, out bool inside)
		{
			Vector3 q = t.InverseTransformPoint(p) - center, h = size * 0.5f, s = AbsScale(t);
			inside = true;
			for (int i = 0; i < 3; i++)
			{
				inside &= Mathf.Abs(q[i]) <= h[i];
			}
			if (inside)
			{
				int face = 0;
				float best = float.PositiveInfinity;
				for (int i = 0; i < 3; i++)
				{
					float gap = (h[i] - Mathf.Abs(q[i])) * s[i];
					if (gap < best)
					{
						best = gap;
						face = i;
					}
				}
				q[face] = q[face] < 0f ? -h[face] : h[face];
			}
			else
			{
				q = Vector3.Max(-h, Vector3.Min(h, q));
			}
			return t.TransformPoint(q + center);
		}

		// The slab test in the box's own space, its sides moved out by grow.
		internal static bool BoxSpan(Transform tr, Vector3 center, Vector3 size, Vector3 origin, Vector3 dir, float grow, ref float t, ref float far)
		{
			Vector3 s = AbsScale(tr), o = tr.InverseTransformPoint(origin) - center, d = tr.InverseTransformVector(dir);
			for (int i = 0; i < 3; i++)
			{
				float h = size[i] * 0.5f + (s[i] > 0f ? grow / s[i] : 0f);
				if (Mathf.Abs(d[i]) < 1E-08f)
				{
					if (Mathf.Abs(o[i]) > h)
					{
						return false;
					}
					continue;
				}
				float t1 = (-h - o[i]) / d[i], t2 = (h - o[i]) / d[i];
				t = Mathf.Max(t, Mathf.Min(t1, t2));
				far = Mathf.Min(far, Mathf.Max(t1, t2));
			}
			return t <= far;
		}

		internal static int BoxProbes(Transform t, Vector3 center, Vector3 size, Vector3[] points)
		{
			for (int i = 0; i < 8; i++)
			{
				points[i] = t.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f)));
			}
			points[8] = t.TransformPoint(center);
			return 9;
		}

		internal static float BoxReach(Transform t, Vector3 center, Vector3 size, out Vector3 c)
		{
			c = t.TransformPoint(center);
			return Vector3.Scale(size * 0.5f, AbsScale(t)).magnitude;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		float WorldRadius() { Vector3 s = AbsScale(transform); return radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)); }

		internal override float Reach(out Vector3 c) { c = transform.TransformPoint(center); return WorldRadius(); }

		internal override Vector3 Surface(Vector3 p, out bool inside)
		{
			Vector3 c = transform.TransformPoint(center);
			return RoundSurface(c, c, WorldRadius(), p, out inside);
		}

		internal override int Probes(Vector3[] points, out float r)
		{
			points[0] = transform.TransformPoint(center);
			r = WorldRadius();
			return 1;
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;

		void Segment(out Vector3 a, out Vector3 b, out float r)
		{
			Vector3 s = AbsScale(transform), axis = Vector3.zero;
			axis[direction] = 1f;
			r = radius * Mathf.Max(s[(direction + 1) % 3], s[(direction + 2) % 3]);
			Vector3 c = transform.TransformPoint(center), half = transform.rotation * axis * Mathf.Max(0f, height * 0.5f * s[direction] - r);
			a = c - half;
			b = c + half;
		}

		internal override float Reach(out Vector3 c)
		{
			Vector3 a, b;
			float r;
			Segment(out a, out b, out r);
			c = (a + b) * 0.5f;
			return r + Vector3.Distance(a, c);
		}

		internal override Vector3 Surface(Vector3 p, out bool inside)
		{
			Vector3 a, b;
			float r;
			Segment(out a, out b, out r);
			return RoundSurface(a, b, r, p, out inside);
		}

		internal override int Probes(Vector3[] points, out float r)
		{
			Segment(out points[0], out points[1], out r);
			return 2;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override float Reach(out Vector3 c) { return BoxReach(transform, center, size, out c); }
		internal override bool Span(Vector3 o, Vector3 d, float grow, ref float t, ref float far) { return base.Span(o, d, grow, ref t, ref far) && BoxSpan(transform, center, size, o, d, grow, ref t, ref far); }
		internal override Vector3 Surface(Vector3 p, out bool inside) { return BoxSurface(transform, center, size, p, out inside); }
		internal override int Probes(Vector3[] points, out float r) { r = 0f; return BoxProbes(transform, center, size, points); }
	}

	// A mesh collider is taken as the box of its mesh's bounds (a unit box when the mesh has none).
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		public bool convex;

		Bounds Local() { return sharedMesh != null && sharedMesh.bounds.size != Vector3.zero ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one); }

		internal override float Reach(out Vector3 c) { Bounds l = Local(); return BoxReach(transform, l.center, l.size, out c); }
		internal override bool Span(Vector3 o, Vector3 d, float grow, ref float t, ref float far) { Bounds l = Local(); return base.Span(o, d, grow, ref t, ref far) && BoxSpan(transform, l.center, l.size, o, d, grow, ref t, ref far); }
		internal override Vector3 Surface(Vector3 p, out bool inside) { Bounds l = Local(); return BoxSurface(transform, l.center, l.size, p, out inside); }
		internal override int Probes(Vector3[] points, out float r) { Bounds l = Local(); r = 0f; return BoxProbes(transform, l.center, l.size, points); }
	}
}
