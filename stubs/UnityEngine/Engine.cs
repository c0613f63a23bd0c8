// Stand-in for the Unity player loop: the registry of live objects, the engine's messages called by
// reflection, coroutines, Invoke, Destroy and the frame loop that the host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class Engine
	{
		/// <summary>
		/// Each Frame moves the clock by exactly this step, where a running Unity player's frames
		/// vary in length with its work.
		/// </summary>
		public const float FrameTime = 1f / 60f;

		// Raised at the start of each frame, before the Update messages.
		public static event Action FrameStart;
		// Raised by Reset once the old run's objects are gone, for the stand-ins that keep a run's state.
		public static event Action Resetting;
		// Raised once per fixed step, after the FixedUpdate messages.
		public static event Action FixedStep;
		public static int ExceptionCount { get; private set; }

		static readonly List<GameObject> live = new List<GameObject>();
		static GameObject[] liveSnapshot;
		static readonly List<Component> components = new List<Component>();
		static readonly List<Component> deferred = new List<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
		internal static int buildingPrefab;
		static int deferDepth;

		class InvokeEntry
		{
			public MonoBehaviour target;
			public string method;
			public float time;
			public float rate;
		}

		internal static void Register(GameObject go)
		{
			if (!go.isPrefab)
			{
				live.Add(go);
				liveSnapshot = null;
			}
		}

		internal static GameObject[] LiveObjects()
		{
			if (liveSnapshot == null)
			{
				liveSnapshot = live.ToArray();
			}
			return liveSnapshot;
		}

		// Runs a builder with the engine's messages held back, then sends Awake to everything it made and
		// OnEnable to what is enabled, as a scene load does.
		public static void Build(Action build)
		{
			deferDepth++;
			try
			{
				build();
			}
			finally
			{
				deferDepth--;
				if (deferDepth == 0)
				{
					Flush();
				}
			}
		}

		/// <summary>
		/// Every Awake of a batch runs before any OnEnable of that batch; Unity calls each script's
		/// OnEnable right after its own Awake, so the order across scripts can differ.
		/// </summary>
		static void Flush()
		{
			while (deferred.Count > 0)
			{
				Component[] batch = deferred.ToArray();
				deferred.Clear();
				foreach (Component c in batch)
				{
					if (c.IsAlive() && !c.awoken && c.gameObject.activeInHierarchy)
					{
						Awake(c);
					}
				}
				foreach (Component c in batch)
				{
					if (c.IsAlive() && c.awoken && c.gameObject.activeInHierarchy && IsEnabled(c))
					{
						Enable(c);
					}
				}
			}
		}

		// Builds a prefab: its objects are kept out of the scene and get no messages until they are cloned.
		public static GameObject BuildPrefab(Func<GameObject> build)
		{
			buildingPrefab++;
			try
			{
				return build();
			}
			finally
			{
				buildingPrefab--;
			}
		}

		static bool IsEnabled(Component c)
		{
			Behaviour b = c as Behaviour;
			return b == null || b.enabledFlag;
		}

		internal static void ComponentAdded(Component c)
		{
			if (c.gameObject.isPrefab)
			{
				return;
			}
			components.Add(c);
			if (deferDepth > 0)
			{
				deferred.Add(c);
			}
			else if (c.gameObject.activeInHierarchy)
			{
				Awake(c);
				if (IsEnabled(c) && c.IsAlive())
				{
					Enable(c);
				}
			}
		}

		static void Awake(Component c)
		{
			c.awoken = true;
			CallMessage(c, "Awake", null, false);
		}

		static void Enable(Component c)
		{
			if (!c.running)
			{
				c.running = true;
				CallMessage(c, "OnEnable", null, false);
			}
		}

		static void Disable(Component c, bool stopRoutines)
		{
			if (c.running)
			{
				c.running = false;
				CallMessage(c, "OnDisable", null, false);
			}
			if (stopRoutines)
			{
				coroutines.RemoveAll(r => r.owner == c);
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (!b.awoken || b.gameObject.isPrefab || !b.gameObject.activeInHierarchy)
			{
				return;
			}
			if (b.enabledFlag)
			{
				Enable(b);
			}
			else
			{
				Disable(b, false);
			}
		}

		internal static void HierarchyActivityChanged(GameObject go, bool before)
		{
			bool after = go.activeInHierarchy;
			if (before == after || go.isPrefab)
			{
				return;
			}
			List<Component> tree = new List<Component>();
			CollectTree(go, tree);
			if (deferDepth > 0)
			{
				deferred.AddRange(tree);
				return;
			}
			if (after)
			{
				foreach (Component c in tree)
				{
					if (!c.awoken && c.IsAlive() && c.gameObject.activeInHierarchy)
					{
						Awake(c);
					}
				}
				foreach (Component c in tree)
				{
					if (c.awoken && c.IsAlive() && IsEnabled(c) && c.gameObject.activeInHierarchy)
					{
						Enable(c);
					}
				}
			}
			else
			{
				foreach (Component c in tree)
				{
					Disable(c, true);
				}
			}
		}

		static void CollectTree(GameObject go, List<Component> into)
		{
			into.AddRange(go.components);
			foreach (Transform child in go.transform.children.ToArray())
			{
				CollectTree(child.gameObject, into);
			}
		}

		static MethodInfo FindMethod(Type type, string name)
		{
			(Type, string) key = (type, name);
			MethodInfo found;
			if (!methodCache.TryGetValue(key, out found))
			{
				for (Type t = type; t != null && found == null; t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract)
						{
							found = m;
							break;
						}
					}
				}
				methodCache[key] = found;
			}
			return found;
		}

		internal static bool HasMethod(object target, string name) { return FindMethod(target.GetType(), name) != null; }

		// Calls an engine message on a component; a routine it returns runs as a coroutine.
		internal static bool CallMessage(Component c, string name, object arg, bool passArg)
		{
			MethodInfo m = FindMethod(c.GetType(), name);
			if (m == null)
			{
				return false;
			}
			object result = Invoke(c, m, m.GetParameters().Length == 1 ? new object[] { arg } : new object[0]);
			// Any message that returns an IEnumerator runs as a coroutine here, Awake, OnEnable
			// and Update included, where Unity allows this only for some messages such as Start.
			if (result is IEnumerator && c is MonoBehaviour && c.IsAlive())
			{
				StartCoroutine((MonoBehaviour)c, (IEnumerator)result, null);
			}
			return true;
		}

		internal static object CallMethod(object target, string name, object arg)
		{
			MethodInfo m = FindMethod(target.GetType(), name);
			if (m == null)
			{
				Debug.LogError("Trying to call method " + name + " on " + target + ", which does not exist.");
				return null;
			}
			return Invoke(target, m, m.GetParameters().Length == 1 ? new object[] { arg } : new object[0]);
		}

		static object Invoke(object target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				ReportException(e.InnerException);
				return null;
			}
		}

		internal static void ReportException(Exception e)
		{
			ExceptionCount++;
			Debug.LogException(e);
		}

		// Calls the method on every MonoBehaviour in active GameObjects that declares it, as PUN's
		// callbacks and the application messages reach every script.
		public static void Broadcast(string method, params object[] args)
		{
			foreach (Component c in components.ToArray())
			{
				if (!(c is MonoBehaviour) || !c.IsAlive() || !c.awoken || !c.gameObject.activeInHierarchy)
				{
					continue;
				}
				for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Array.ConvertAll(args, a => a == null ? typeof(object) : a.GetType()), null);
					m = m ?? Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly), x => x.Name == method && x.GetParameters().Length == args.Length);
					if (m != null)
					{
						object result = Invoke(c, m, args);
						if (result is IEnumerator && c.IsAlive() && c.gameObject.activeInHierarchy)
						{
							StartCoroutine((MonoBehaviour)c, (IEnumerator)result, null);
						}
						break;
					}
				}
			}
		}

		// --- coroutines ---

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine co = new Coroutine(owner, routine, methodName);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.owner == owner && match(co))
				{
					co.done = true;
					coroutines.Remove(co);
				}
			}
		}

		static void Advance(Coroutine co)
		{
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					ReportException(e);
					moved = false;
					co.stack.Clear();
				}
				if (co.done)
				{
					return;
				}
				if (!moved)
				{
					if (co.stack.Count > 0)
					{
						co.stack.Pop();
					}
					if (co.stack.Count == 0)
					{
						co.done = true;
						coroutines.Remove(co);
					}
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator)
				{
					co.stack.Push((IEnumerator)y);
					continue;
				}
				co.wait = y;
				co.waitFrame = Time.frameCount;
				co.resumeAt = y is WaitForSeconds ? Time.time + ((WaitForSeconds)y).seconds : (y is WaitForSecondsRealtime ? Time.unscaledTime + ((WaitForSecondsRealtime)y).seconds : 0f);
				return;
			}
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object y = co.wait;
			if (y is WaitForEndOfFrame)
			{
				return endOfFrame;
			}
			if (endOfFrame)
			{
				return false;
			}
			if (y is WaitForSeconds)
			{
				return Time.time >= co.resumeAt;
			}
			if (y is WaitForSecondsRealtime)
			{
				return Time.unscaledTime >= co.resumeAt;
			}
			if (y is Coroutine)
			{
				return ((Coroutine)y).done;
			}
			// WaitForFixedUpdate lands here too, so it resumes on the next frame's coroutine pass
			// rather than right after a fixed step as in Unity.
			return Time.frameCount > co.waitFrame;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (!co.done && co.owner.IsAlive() && Ready(co, endOfFrame))
				{
					Advance(co);
				}
			}
		}

		// --- Invoke ---

		internal static void AddInvoke(MonoBehaviour target, string method, float time, float rate)
		{
			invokes.Add(new InvokeEntry { target = target, method = method, time = Time.time + time, rate = rate });
		}

		internal static void CancelInvokes(MonoBehaviour target, string method)
		{
			invokes.RemoveAll(i => i.target == target && (method == null || i.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour target, string method)
		{
			return invokes.Exists(i => i.target == target && (method == null || i.method == method));
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry i in invokes.ToArray())
			{
				if (!invokes.Contains(i) || Time.time < i.time)
				{
					continue;
				}
				if (!i.target.IsAlive())
				{
					invokes.Remove(i);
					continue;
				}
				if (i.rate > 0f)
				{
					i.time += i.rate;
				}
				else
				{
					invokes.Remove(i);
				}
				if (i.target.gameObject.activeInHierarchy)
				{
					CallMethod(i.target, i.method, null);
				}
			}
		}

		// --- Destroy ---

		internal static void QueueDestroy(Object obj, float at)
		{
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, at));
		}

		internal static void DestroyNow(Object obj)
		{
			if (!obj.IsAlive())
			{
				return;
			}
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			// A Transform falls through every branch below and is kept with no message; Unity also
			// keeps it but logs an error.
			if (go != null)
			{
				List<Component> tree = new List<Component>();
				CollectTree(go, tree);
				foreach (Component c in tree)
				{
					Disable(c, true);
				}
				foreach (Component c in tree)
				{
					if (c.awoken)
					{
						c.awoken = false;
						CallMessage(c, "OnDestroy", null, false);
					}
				}
				if (go.transform.parent != null)
				{
					go.transform.parent.children.Remove(go.transform);
				}
				MarkDestroyed(go);
			}
			else if (comp != null && !(comp is Transform))
			{
				Disable(comp, true);
				if (comp.awoken)
				{
					CallMessage(comp, "OnDestroy", null, false);
				}
				comp.destroyed = true;
				comp.gameObject.components.Remove(comp);
				components.Remove(comp);
				invokes.RemoveAll(i => i.target == comp);
			}
			else if (comp == null)
			{
				obj.destroyed = true;
			}
		}

		static void MarkDestroyed(GameObject go)
		{
			go.destroyed = true;
			live.Remove(go);
			liveSnapshot = null;
			foreach (Component c in go.components)
			{
				c.destroyed = true;
				components.Remove(c);
			}
			invokes.RemoveAll(i => i.target.gameObjectRef == go);
			foreach (Transform child in go.transform.children)
			{
				MarkDestroyed(child.gameObject);
			}
		}

		static void RunDestroys()
		{
			foreach (KeyValuePair<Object, float> d in destroyQueue.ToArray())
			{
				if (d.Value <= Time.time)
				{
					destroyQueue.Remove(d);
					DestroyNow(d.Key);
				}
			}
		}

		// Destroys every root object not kept by DontDestroyOnLoad (a scene change).
		internal static void UnloadScene()
		{
			foreach (GameObject go in LiveObjects())
			{
				if (go.IsAlive() && go.transform.parent == null && !go.keepOnLoad)
				{
					DestroyNow(go);
				}
			}
		}

		// --- the frame loop ---

		static void Send(string message, bool onlyRunning)
		{
			foreach (Component c in components.ToArray())
			{
				if (c.IsAlive() && c.running && FindMethod(c.GetType(), message) != null)
				{
					if (message == "Start")
					{
						if (c.started)
						{
							continue;
						}
						c.started = true;
					}
					CallMessage(c, message, null, false);
				}
			}
		}

		// Runs one frame of FrameTime simulated seconds.
		public static void Frame()
		{
			Time.Advance(FrameTime);
			if (FrameStart != null)
			{
				FrameStart();
			}
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
			{
				Time.fixedTime += Time.fixedDeltaTime;
				Send("FixedUpdate", true);
				if (FixedStep != null)
				{
					FixedStep();
				}
			}
			// Start comes after the fixed steps here, so a new script's first FixedUpdate can run
			// before its Start; Unity calls Start first.
			Send("Start", true);
			Send("Update", true);
			RunInvokes();
			RunCoroutines(false);
			Send("LateUpdate", true);
			RunDestroys();
			RunCoroutines(true);
			SceneManagement.SceneManager.ProcessPendingLoad();
		}

		public static void RunSeconds(float seconds)
		{
			int frames = Mathf.CeilToInt(seconds / FrameTime - 0.001f);
			for (int i = 0; i < frames; i++)
			{
				Frame();
			}
		}

		// --- Instantiate ---

		internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldPositionStays)
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = (Object)CopyObject(original, new Dictionary<Object, Object>(), true, 0);
				copy.instanceId = Object.NewId();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = null;
			Build(() =>
			{
				clone = CloneTree(source, map);
				foreach (KeyValuePair<Object, Object> pair in map)
				{
					if (pair.Key is Component)
					{
						CopyFields(pair.Key, pair.Value, map, 0);
					}
				}
				clone.name = source.name + "(Clone)";
				Transform t = clone.transform;
				if (position.HasValue)
				{
					t.SetParent(parent, false);
					t.position = position.Value;
					t.rotation = rotation.Value;
				}
				else
				{
					t.SetParent(parent, worldPositionStays);
				}
			});
			return original is GameObject ? clone : map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name);
			go.tag = source.tag;
			go.layer = source.layer;
			go.activeSelfFlag = source.activeSelfFlag;
			map[source] = go;
			foreach (Component c in source.components)
			{
				map[c] = go.AddComponent(c.GetType());
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject childClone = CloneTree(child.gameObject, map);
				childClone.transform.parentRef = go.transform;
				go.transform.children.Add(childClone.transform);
			}
			return go;
		}

		static bool IsEngineType(Type t) { return t.Assembly == typeof(Engine).Assembly; }

		// As the engine's serializer does for a script it creates, serialized fields left null become an
		// empty string, an empty array or list, or a new instance of a serializable class.
		internal static void ApplySerializedDefaults(object target, int depth)
		{
			for (Type t = target.GetType(); t != null && !IsEngineType(t) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type ft = f.FieldType;
					if (f.IsNotSerialized || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !IsSerializable(ft) || f.GetValue(target) != null)
					{
						continue;
					}
					if (ft == typeof(string))
					{
						f.SetValue(target, "");
					}
					else if (ft.IsArray)
					{
						f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
					}
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
					{
						f.SetValue(target, Activator.CreateInstance(ft));
					}
					else if (!ft.IsValueType && !typeof(Object).IsAssignableFrom(ft) && depth < 7 && ft.GetConstructor(Type.EmptyTypes) != null)
					{
						object value = Activator.CreateInstance(ft);
						ApplySerializedDefaults(value, depth + 1);
						f.SetValue(target, value);
					}
				}
			}
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool engine = IsEngineType(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral)
					{
						continue;
					}
					if (!engine && !((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType)))
					{
						continue;
					}
					f.SetValue(to, CopyValue(f.GetValue(from), map, engine, depth));
				}
			}
		}

		static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (t.IsArray)
			{
				return IsSerializable(t.GetElementType());
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return IsSerializable(t.GetGenericArguments()[0]);
			}
			return !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t) && (t.IsSerializable || (t.IsValueType && IsEngineType(t)));
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, bool engine, int depth)
		{
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum || v is Delegate)
			{
				return v;
			}
			Object o = v as Object;
			if (!ReferenceEquals(o, null))
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : v;
			}
			if (depth > 10)
			{
				return null;
			}
			Array array = v as Array;
			if (array != null)
			{
				Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), map, engine, depth + 1), i);
				}
				return copy;
			}
			Type t = v.GetType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v)
				{
					list.Add(CopyValue(item, map, engine, depth + 1));
				}
				return list;
			}
			if (t.IsValueType || !t.IsSerializable)
			{
				return v;
			}
			return CopyObject(v, map, engine, depth + 1);
		}

		static object CopyObject(object v, Dictionary<Object, Object> map, bool engine, int depth)
		{
			object copy = RuntimeHelpers.GetUninitializedObject(v.GetType());
			CopyFields(v, copy, map, depth);
			return copy;
		}

		// Starts the player afresh, as a new run of the game: every object is destroyed, the clock and the
		// queues start again and PlayerPrefs are read back from their file.
		public static void Reset()
		{
			foreach (GameObject go in LiveObjects())
			{
				if (go.IsAlive() && go.transform.parent == null)
				{
					DestroyNow(go);
				}
			}
			coroutines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			deferred.Clear();
			ExceptionCount = 0;
			Time.Reset();
			PlayerPrefs.Reload();
			if (Resetting != null)
			{
				Resetting();
			}
		}

		// Sends the application's quit message to every script and saves the PlayerPrefs, as the player does on exit.
		public static void Quit()
		{
			Broadcast("OnApplicationQuit");
			PlayerPrefs.Save();
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal readonly IEnumerator Root;
		internal readonly string MethodName;
		internal object wait;
		internal int waitFrame;
		internal float resumeAt;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			Root = routine;
			MethodName = methodName;
			stack.Push(routine);
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForSecondsRealtime : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSecondsRealtime(float time) { seconds = time; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// Always done with full progress, and allowSceneActivation changes nothing, where Unity's
		/// load reports progress over frames and holds at 0.9 while activation is off.
		/// </summary>
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public bool allowSceneActivation { get; set; }
	}
}
