// Stand-in for UnityEngine.Physics and LayerMask: ray, sphere-cast and overlap queries measured against the
// enabled colliders of the scene, and the fixed step that moves rigid bodies, pushes them out of solid
// colliders and sends OnTriggerEnter/OnTriggerExit and OnCollisionEnter.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		/// <summary>
		/// Layer indices come from this fixed table rather than from the project's layer settings
		/// as in Unity, so any other name gives -1 from NameToLayer and adds no bit in GetMask.
		/// </summary>
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Players", "Pickups", "Obstacles", "WorldModels", "RoofTrigger", "UI_World", "HighScoreSnapshot" };

		public int value;

		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int bits) { return new LayerMask { value = bits }; }

		public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName); }

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				mask |= layer < 0 ? 0 : 1 << layer;
			}
			return mask;
		}
	}

	public static class Physics
	{
		class Contact
		{
			public Collider a;
			public Collider b;
			public Vector3 relative;
		}

		class Entry
		{
			public Collider c;
			public Vector3 center;
			public float reach;
			bool looked;
			Rigidbody body;

			public Rigidbody rb
			{
				get
				{
					if (!looked)
					{
						body = c.attachedRigidbody;
						looked = true;
					}
					return body;
				}
			}
		}

		/// <summary>
		/// Gravity is fixed and internal here, whereas Unity exposes Physics.gravity as a public
		/// property that game code can read and change.
		/// </summary>
		internal static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		internal static readonly List<Collider> colliders = new List<Collider>();
		internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
		static readonly HashSet<long> ignored = new HashSet<long>();
		static readonly Vector3[] probes = new Vector3[9];
		static Dictionary<long, Contact> triggers = new Dictionary<long, Contact>();
		static Dictionary<long, Contact> touching = new Dictionary<long, Contact>();

		static Physics() { Engine.FixedStep += Step; }

		internal static void Track<T>(List<T> list, T item, bool on) where T : Object
		{
			list.RemoveAll(x => ReferenceEquals(x, item));
			if (on)
			{
				list.Add(item);
			}
		}

		static long Key(Collider a, Collider b)
		{
			long x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? (x << 32) | (uint)y : (y << 32) | (uint)x;
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			if (ignore)
			{
				ignored.Add(Key(collider1, collider2));
			}
			else
			{
				ignored.Remove(Key(collider1, collider2));
			}
		}

		// --- queries (UseGlobal hits triggers, as Unity's default does) ---

		static bool Usable(Collider c, int mask, QueryTriggerInteraction q)
		{
			return (mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore) && c.isActiveAndEnabled;
		}

		// Marches a sphere (a ray when radius is 0) along the unit direction by the distance to the shape, within
		// the stretch that passes near the shape. A ray starting inside a shape misses it; a sphere
		// already touching it hits at distance 0.
		static bool Cast(Collider c, Vector3 origin, Vector3 dir, float radius, float maxDistance, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			float t = 0f, far = maxDistance;
			if (!c.Span(origin, dir, radius + 0.01f, ref t, ref far))
			{
				return false;
			}
			for (int i = 0; i < 64 && t <= far; i++)
			{
				Vector3 p = origin + dir * t;
				bool inside;
				Vector3 s = c.Surface(p, out inside);
				float gap = (inside ? -1f : 1f) * (s - p).magnitude - radius;
				if (gap <= 1E-03f)
				{
					if (t == 0f && radius == 0f)
					{
						return false;
					}
					Vector3 back = p - dir * 0.05f;
					hit.collider = c;
					// For a sphere that already overlaps a collider at the start, Unity's
					// SphereCastAll reports a zero point. This stub reports the nearest surface
					// point instead, while its distance of 0 and its normal opposite the sweep
					// match Unity.
					hit.point = s;
					hit.distance = t;
					hit.normal = t == 0f ? -dir : (back - c.Surface(back, out inside)).normalized;
					return true;
				}
				t += gap;
			}
			return false;
		}

		static List<RaycastHit> CastAll(Vector3 origin, Vector3 direction, float radius, float maxDistance, int mask, QueryTriggerInteraction q)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			Vector3 dir = direction.normalized;
			foreach (Collider c in colliders)
			{
				RaycastHit h;
				if (Usable(c, mask, q) && Cast(c, origin, dir, radius, maxDistance, out h))
				{
					hits.Add(h);
				}
			}
			return hits;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return CastAll(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction).Count > 0;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = default(RaycastHit);
			bool any = false;
			foreach (RaycastHit h in CastAll(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction))
			{
				if (!any || h.distance < hitInfo.distance)
				{
					hitInfo = h;
					any = true;
				}
			}
			return any;
		}

		// The hit buffer of the game's shot tracers (FireEffect) is filled by this, in no particular order.
		public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			List<RaycastHit> hits = CastAll(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
			int n = Math.Min(hits.Count, results.Length);
			hits.CopyTo(0, results, 0, n);
			return n;
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return CastAll(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction).ToArray();
		}

		static bool Touches(Collider c, Vector3 p, float r)
		{
			Vector3 center;
			float reach = c.Reach(out center) + r;
			bool inside = false;
			return (center - p).sqrMagnitude <= reach * reach && ((c.Surface(p, out inside) - p).sqrMagnitude <= r * r || inside);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return colliders.FindAll(c => Usable(c, layerMask, queryTriggerInteraction) && Touches(c, position, radius)).ToArray();
		}

		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			int n = 0;
			foreach (Collider c in colliders)
			{
				if (n < results.Length && Usable(c, layerMask, queryTriggerInteraction) && Touches(c, position, radius))
				{
					results[n++] = c;
				}
			}
			return n;
		}

		// --- the fixed step ---

		// Alternating projections between two convex shapes: they overlap when a projected point lies in both.
		static bool Overlap(Collider a, Collider b, Vector3 start)
		{
			Vector3 p = start;
			float last = float.PositiveInfinity;
			for (int i = 0; i < 32; i++)
			{
				Vector3 q = b.ClosestPoint(p);
				bool inA;
				p = a.Surface(q, out inA);
				float gap = (p - q).sqrMagnitude;
				if (inA)
				{
					return true;
				}
				if (gap >= last * 0.999f)
				{
					return false;
				}
				last = gap;
			}
			return false;
		}

		// Pushes a moving body's shape out of a solid collider along the surface normals of its probe points.
		static Contact Push(Entry m, Entry o)
		{
			float r;
			int n = m.c.Probes(probes, out r);
			Vector3 shift = Vector3.zero;
			Contact hit = null;
			for (int i = 0; i < n; i++)
			{
				Vector3 p = probes[i] + shift;
				bool inside;
				Vector3 d = p - o.c.Surface(p, out inside);
				float len = d.magnitude, depth = inside ? len + r : r - len;
				if (depth <= 0f || len < 1E-06f)
				{
					continue;
				}
				if (hit == null)
				{
					hit = new Contact { a = m.c, b = o.c, relative = m.rb.velocity - (o.rb != null ? o.rb.velocity : Vector3.zero) };
				}
				Vector3 normal = d * ((inside ? -1f : 1f) / len);
				shift += normal * depth;
				m.rb.Touch(normal);
			}
			m.rb.transform.position += shift;
			return hit;
		}

		static void Tell(Collider self, string message, object arg)
		{
			if (self == null)
			{
				return;
			}
			self.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody rb = self.attachedRigidbody;
			if (rb != null && rb.gameObject != self.gameObject)
			{
				rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			}
		}

		static void Step()
		{
			foreach (Rigidbody rb in bodies.ToArray())
			{
				if (rb.isActiveAndEnabled)
				{
					rb.Integrate(Time.fixedDeltaTime);
				}
			}
			List<Entry> all = new List<Entry>();
			foreach (Collider c in colliders)
			{
				if (c.isActiveAndEnabled)
				{
					Entry e = new Entry { c = c };
					e.reach = c.Reach(out e.center);
					all.Add(e);
				}
			}
			all.Sort((x, y) => (x.center.x - x.reach).CompareTo(y.center.x - y.reach));
			Dictionary<long, Contact> nowTriggers = new Dictionary<long, Contact>(), nowTouching = new Dictionary<long, Contact>();
			for (int i = 0; i < all.Count; i++)
			{
				Entry a = all[i];
				for (int j = i + 1; j < all.Count && all[j].center.x - all[j].reach <= a.center.x + a.reach; j++)
				{
					Entry b = all[j];
					long key = Key(a.c, b.c);
					if ((a.center - b.center).sqrMagnitude > (a.reach + b.reach) * (a.reach + b.reach) || (a.rb != null && a.rb == b.rb) || ignored.Contains(key))
					{
						continue;
					}
					if (a.c.isTrigger || b.c.isTrigger)
					{
						if ((a.rb != null || b.rb != null) && Overlap(a.c, b.c, a.center))
						{
							nowTriggers[key] = new Contact { a = a.c, b = b.c };
						}
						continue;
					}
					// Only one side of a pair is pushed. If a is moving, only a moves out;
					// otherwise b is pushed out of a. The other collider stays put even when it
					// belongs to a moving body, whereas Unity's solver moves both dynamic bodies.
					Contact hit = a.rb != null && a.rb.Moving ? Push(a, b) : (b.rb != null && b.rb.Moving ? Push(b, a) : null);
					if (hit != null)
					{
						nowTouching[key] = hit;
					}
				}
			}
			Dictionary<long, Contact> before = triggers, touched = touching;
			triggers = nowTriggers;
			touching = nowTouching;
			foreach (KeyValuePair<long, Contact> e in nowTriggers)
			{
				if (!before.ContainsKey(e.Key))
				{
					Tell(e.Value.a, "OnTriggerEnter", e.Value.b);
					Tell(e.Value.b, "OnTriggerEnter", e.Value.a);
				}
			}
			// As in Unity, a pair that ends because a collider was disabled or destroyed sends no exit.
			foreach (KeyValuePair<long, Contact> e in before)
			{
				if (!nowTriggers.ContainsKey(e.Key) && e.Value.a.isActiveAndEnabled && e.Value.b.isActiveAndEnabled)
				{
					Tell(e.Value.a, "OnTriggerExit", e.Value.b);
					Tell(e.Value.b, "OnTriggerExit", e.Value.a);
				}
			}
			// Only OnTriggerEnter, OnTriggerExit and OnCollisionEnter are ever sent. Unity also
			// sends OnTriggerStay, OnCollisionStay and OnCollisionExit, and none of these reach
			// game scripts here.
			foreach (KeyValuePair<long, Contact> e in nowTouching)
			{
				if (!touched.ContainsKey(e.Key))
				{
					Tell(e.Value.a, "OnCollisionEnter", new Collision(e.Value.b, e.Value.relative));
					Tell(e.Value.b, "OnCollisionEnter", new Collision(e.Value.a, e.Value.relative));
				}
			}
		}
	}
}
