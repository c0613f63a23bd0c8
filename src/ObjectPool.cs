/*
 * Reuses copies of one prefab. Instantiate takes a parked object when the queue holds one and
 * otherwise clones the prefab. Recycle deactivates an object, parents it under the pool and queues
 * it. Awake creates the queue, so it must run before either call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectPool : MonoBehaviour
{
    private GameObject prefab;
    private Queue<GameObject> pool;

    public GameObject Prefab { get { return prefab; } set { prefab = value; } }
    public int Count { get { return pool.Count; } }

    public void Awake()
    {
        pool = new Queue<GameObject>();
    }

    public GameObject Instantiate(Vector3 position, Quaternion rotation)
    {
        GameObject go;
        // An empty queue falls back to cloning, so Prefab must be set by then.
        if (pool.Count < 1)
        {
            go = Instantiate(prefab, position, rotation);
        }
        else
        {
            go = pool.Dequeue();
            go.transform.parent = null;
            go.transform.position = position;
            go.transform.rotation = rotation;
            go.SetActiveRecursively(true);
			// Unity calls Start only once per object, so it is sent again here to let a reused
			// object set itself up afresh.
			go.SendMessage("Start", SendMessageOptions.DontRequireReceiver);
        }
        return go;
    }

    public void Recycle(GameObject obj)
    {
        obj.active = false;
        obj.transform.parent = gameObject.transform;
        pool.Enqueue(obj);
    }
}
