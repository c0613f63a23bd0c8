using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps one ObjectPool per prefab and remembers which pool made each object, so any object can be
/// handed back without knowing its prefab. Creates itself on first use and survives scene loads,
/// together with the pooled objects waiting in it.
/// </summary>
public class ObjectPoolManager : MonoBehaviour
{
	private static ObjectPoolManager instance;

	private Dictionary<GameObject, ObjectPool> pools = new Dictionary<GameObject, ObjectPool>();
	private Dictionary<GameObject, ObjectPool> poolOfObject = new Dictionary<GameObject, ObjectPool>();
	/// <summary>
	/// Objects waiting in a pool, so one handed back twice is queued only once.
	/// </summary>
	private HashSet<GameObject> waiting = new HashSet<GameObject>();
	/// <summary>
	/// How many times each object has been handed out, so a delayed return made for an earlier
	/// use does not take it back from a later one.
	/// </summary>
	private Dictionary<GameObject, int> uses = new Dictionary<GameObject, int>();
	private int takesSinceCleanup;

	public static ObjectPoolManager Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("ObjectPoolManager");
				instance = go.AddComponent<ObjectPoolManager>();
				DontDestroyOnLoad(go);
			}
			return instance;
		}
	}

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
	}

	/// <summary>
	/// Takes a waiting object made from the prefab, or makes a new one, and places it. Null for a
	/// null prefab.
	/// </summary>
	public static GameObject CreatePooled(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		if (prefab == null)
		{
			return null;
		}
		return Instance.Take(prefab, position, rotation);
	}

	/// <summary>
	/// Hands the object back to the pool that made it; an object no pool made is destroyed.
	/// </summary>
	public static void DestroyPooled(GameObject obj)
	{
		if (obj == null)
		{
			return;
		}
		Instance.Return(obj);
	}

	/// <summary>
	/// Hands the object back after the delay, unless it has been handed back and out again in the
	/// meantime.
	/// </summary>
	public static void DestroyPooled(GameObject obj, float delay)
	{
		if (obj == null)
		{
			return;
		}
		if (delay <= 0f)
		{
			Instance.Return(obj);
			return;
		}
		Instance.StartCoroutine(Instance.WaitThenReturn(obj, Instance.UsesOf(obj), delay));
	}

	/// <summary>
	/// Destroys every waiting object and every pool. Objects still in use are forgotten: handing
	/// one back later destroys it.
	/// </summary>
	public void Purge()
	{
		foreach (ObjectPool pool in pools.Values)
		{
			if (pool != null)
			{
				Destroy(pool.gameObject);
			}
		}
		pools.Clear();
		poolOfObject.Clear();
		waiting.Clear();
		uses.Clear();
	}

	private GameObject Take(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		ObjectPool pool;
		if (!pools.TryGetValue(prefab, out pool) || pool == null)
		{
			GameObject poolObject = new GameObject(string.Format("Pool ({0})", prefab.name));
			poolObject.transform.SetParent(transform);
			pool = poolObject.AddComponent<ObjectPool>();
			pool.Prefab = prefab;
			pools[prefab] = pool;
		}
		if (++takesSinceCleanup >= 256)
		{
			ForgetDestroyed();
		}
		GameObject obj = pool.Instantiate(position, rotation);
		poolOfObject[obj] = pool;
		waiting.Remove(obj);
		uses[obj] = UsesOf(obj) + 1;
		return obj;
	}

	private void Return(GameObject obj)
	{
		ObjectPool pool;
		if (poolOfObject.TryGetValue(obj, out pool) && pool != null)
		{
			if (waiting.Add(obj))
			{
				pool.Recycle(obj);
			}
		}
		else
		{
			Destroy(obj);
		}
	}

	/// <summary>
	/// Drops the records of objects destroyed while in use (for example with the scene they were
	/// in).
	/// </summary>
	private void ForgetDestroyed()
	{
		takesSinceCleanup = 0;
		List<GameObject> gone = new List<GameObject>();
		foreach (GameObject obj in poolOfObject.Keys)
		{
			if (obj == null)
			{
				gone.Add(obj);
			}
		}
		foreach (GameObject obj in gone)
		{
			poolOfObject.Remove(obj);
			waiting.Remove(obj);
			uses.Remove(obj);
		}
	}

	private int UsesOf(GameObject obj)
	{
		int count;
		return uses.TryGetValue(obj, out count) ? count : 0;
	}

	private IEnumerator WaitThenReturn(GameObject obj, int use, float delay)
	{
		yield return new WaitForSeconds(delay);
		if (obj != null && (UsesOf(obj) == use || !poolOfObject.ContainsKey(obj)))
		{
			Return(obj);
		}
	}
}
