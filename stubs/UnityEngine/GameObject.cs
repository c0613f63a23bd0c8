// Stand-in for UnityEngine.GameObject: a named node with a Transform and components, active state,
// tag and layer, the GetComponent family, Find, SendMessage and the scene it lives in.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool keepOnLoad;
		internal bool isPrefab;
		internal Transform transformRef;
		string tagName = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			base.name = name;
			isPrefab = Engine.buildingPrefab > 0;
			Engine.Register(this);
			AttachTransform(new Transform());
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		internal void AttachTransform(Transform t)
		{
			t.gameObjectRef = this;
			transformRef = t;
			components.Insert(0, t);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return transformRef; } }
		/// <summary>
		/// Any int is kept as the layer in this stub, unlike Unity, which accepts only 0 to 31 and
		/// logs an error for anything else.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf { get { return activeSelfFlag; } }
		public bool activeInHierarchy
		{
			get
			{
				Transform p = transformRef.parent;
				return activeSelfFlag && (p == null || p.gameObject.activeInHierarchy);
			}
		}
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		/// <summary>
		/// This stub always gives the active scene, unlike Unity, which gives the scene the object
		/// belongs to even when another scene is active.
		/// </summary>
		public SceneManagement.Scene scene { get { return SceneManagement.SceneManager.GetActiveScene(); } }

		/// <summary>
		/// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
		/// not defined in the tag manager.
		/// </summary>
		public string tag
		{
			get { return tagName; }
			set { tagName = value; }
		}

		public bool CompareTag(string t) { return tagName == t; }

		public void SetActive(bool value)
		{
			if (value == activeSelfFlag)
			{
				return;
			}
			bool before = activeInHierarchy;
			activeSelfFlag = value;
			Engine.HierarchyActivityChanged(this, before);
		}

		public void SetActiveRecursively(bool state)
		{
			foreach (Transform child in transformRef.children)
			{
				child.gameObject.SetActiveRecursively(state);
			}
			SetActive(state);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (transformRef.GetType() != type)
				{
					Transform replacement = (Transform)Activator.CreateInstance(type, true);
					transformRef.MoveTo(replacement);
					components.Remove(transformRef);
					AttachTransform(replacement);
				}
				return transformRef;
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			Engine.ApplySerializedDefaults(c, 0);
			c.gameObjectRef = this;
			components.Add(c);
			Engine.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && c.IsAlive())
				{
					return c;
				}
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in components)
			{
				if (c.GetType().Name == type && c.IsAlive())
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>() { return GetComponentsInTree<T>(false, true, true); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInTree<T>(true, includeInactive, false);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInTree<T>(true, false, false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInTree<T>(true, includeInactive, false); }

		public T GetComponentInParent<T>()
		{
			for (Transform t = transformRef; t != null; t = t.parent)
			{
				if (t.gameObject.activeInHierarchy)
				{
					T c = t.gameObject.GetComponent<T>();
					if (c != null && !c.Equals(null))
					{
						return c;
					}
				}
			}
			return default(T);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			for (Transform t = transformRef; t != null; t = t.parent)
			{
				if (includeInactive || t.gameObject.activeInHierarchy)
				{
					found.AddRange(t.gameObject.GetComponents<T>());
				}
			}
			return found.ToArray();
		}

		internal T[] GetComponentsInTree<T>(bool children, bool includeInactive, bool selfOnly)
		{
			List<T> found = new List<T>();
			Collect(this, found, children && !selfOnly, includeInactive || selfOnly);
			return found.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> found, bool children, bool includeInactive)
		{
			if (!includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in go.components)
			{
				if (c is T && c.IsAlive())
				{
					found.Add((T)(object)c);
				}
			}
			if (children)
			{
				foreach (Transform child in go.transformRef.children.ToArray())
				{
					Collect(child.gameObject, found, true, includeInactive);
				}
			}
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			if (activeInHierarchy)
			{
				foreach (Component c in components.ToArray())
				{
					if (c is MonoBehaviour && c.IsAlive())
					{
						received |= Engine.CallMessage(c, methodName, value, true);
					}
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		/// <summary>
		/// The options argument is ignored in this stub, so a missing receiver never logs an error,
		/// unlike Unity, where RequireReceiver reports one.
		/// </summary>
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			foreach (Transform t in transformRef.GetComponentsInChildren<Transform>())
			{
				t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
			}
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.LiveObjects())
			{
				if (go.activeInHierarchy && (name.Contains("/") ? go.transformRef.PathEndsWith(name) : go.name == name))
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in Engine.LiveObjects())
			{
				if (go.activeInHierarchy && go.tagName == tag)
				{
					found.Add(go);
				}
			}
			return found.ToArray();
		}
	}
}
