// Stand-in for UnityEngine.Ray, Plane, Bounds and RaycastHit: plain values with their true formulas.
namespace UnityEngine
{
	public struct Ray
	{
		Vector3 o;
		Vector3 d;

		public Ray(Vector3 origin, Vector3 direction) { o = origin; d = direction.normalized; }

		public Vector3 origin { get { return o; } }
		public Vector3 direction { get { return d; } }
		public Vector3 GetPoint(float distance) { return o + d * distance; }
	}

	public struct Plane
	{
		Vector3 n;
		float dist;

		public Plane(Vector3 inNormal, Vector3 inPoint) { n = inNormal.normalized; dist = -Vector3.Dot(n, inPoint); }

		// Distance along the ray to the plane; true only when the plane lies ahead of the origin.
		public bool Raycast(Ray ray, out float enter)
		{
			float along = Vector3.Dot(ray.direction, n);
			if (Mathf.Abs(along) < 1E-06f)
			{
				enter = 0f;
				return false;
			}
			enter = -(Vector3.Dot(ray.origin, n) + dist) / along;
			return enter > 0f;
		}
	}

	public struct Bounds
	{
		Vector3 c;
		Vector3 e;

		public Bounds(Vector3 center, Vector3 size) { c = center; e = size * 0.5f; }

		public Vector3 center { get { return c; } }
		public Vector3 extents { get { return e; } }
		public Vector3 size { get { return e * 2f; } }
		public Vector3 min { get { return c - e; } }
		public Vector3 max { get { return c + e; } }

		void SetMinMax(Vector3 lo, Vector3 hi) { c = (lo + hi) * 0.5f; e = (hi - lo) * 0.5f; }

		public void Encapsulate(Vector3 point) { SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point)); }
		public void Encapsulate(Bounds b) { SetMinMax(Vector3.Min(min, b.min), Vector3.Max(max, b.max)); }
	}

	public struct RaycastHit
	{
		/// <summary>
		/// These setters are internal, so game code cannot set point, normal or distance, which
		/// Unity's RaycastHit lets any code set.
		/// </summary>
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
		public Collider collider { get; internal set; }
	}
}
