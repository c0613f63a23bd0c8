/*
 * Keeps a registry that maps colliders to objects, one table per registered type, so a collider
 * found by physics can be turned back into its owner. One instance is found lazily through
 * Instance, and the registry and the arena's collider tables are cleared when a scene named
 * "Empty" loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ColliderDictionaryManager : MonoBehaviour
{
    private static ColliderDictionaryManager instance;

    /// <summary>
    /// Outer key is the T used at registration, not the object's runtime type, so TryGet must use
    /// the same T that Register used.
    /// </summary>
    private Dictionary<Type, Dictionary<Collider, UnityEngine.Object>> dict = new Dictionary<Type, Dictionary<Collider, UnityEngine.Object>>();

    public static ColliderDictionaryManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<ColliderDictionaryManager>();
            }
            return instance;
        }
    }

    public void Register<T>(Collider col, T obj) where T : UnityEngine.Object
    {
        if (col == null || obj == null) { return; }

        Type key = typeof(T);
        if (!dict.ContainsKey(key))
        {
            dict.Add(key, new Dictionary<Collider, UnityEngine.Object>());
        }

        var subDict = dict[key];
        // The first registration for a collider wins; later ones for the same type are ignored.
        if (!subDict.ContainsKey(col))
        {
            subDict.Add(col, obj);
        } else
        {
            return;
        }
    }

    public void Deregister<T>(Collider col)
    {
        if (col == null) { return; }

        Type key = typeof(T);
        if (!dict.ContainsKey(key))
        {
            return;
        }

        var subDict = dict[key];
        if (!subDict.ContainsKey(col))
        {
            return;
        } else
        {
            subDict.Remove(col);
        }
    }

    /// <summary>
    /// Returns false and sets obj to null when the type or collider is unknown, or when the stored
    /// object is not a T.
    /// </summary>
    public bool TryGet<T>(Collider col, out T obj) where T : UnityEngine.Object
    {
        Type key = typeof(T);
        obj = null;

        if (!dict.ContainsKey(key))
        {
            return false;
        }

        var subDict = dict[key];
        if (!subDict.ContainsKey(col))
        {
            return false;
        }

        UnityEngine.Object o = subDict[col];
        if (o is T)
        {
            obj = (T)o;
            return true;
        }

        return false;
    }

    public void Purge()
    {
        // Each inner table is cleared before the outer table is emptied.
        foreach (Type key in dict.Keys)
        {
            dict[key].Clear();
        }

        dict.Clear();
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnLevelFinishedLoading;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnLevelFinishedLoading;
    }
    
    private void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        if (string.Equals(scene.name, "Empty"))
        {
            Purge();
            Arena.PurgeColliderDictionaries();
        }
    }
}
