using UnityEngine;
using System.Collections;

public class DestroyAfter : MonoBehaviour
{
    [SerializeField] private bool  pooled;
    [SerializeField] private float after = 1f;

    /// <summary>
    /// Destroys or returns to the pool after the set seconds, counted from Start, running
    /// PreDestroy just before.
    /// </summary>
    void Start()
    {
        StartCoroutine(WaitThenDestroy(after));
    }

    IEnumerator WaitThenDestroy(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        PreDestroy();
        if(pooled)
        {
            ObjectPoolManager.DestroyPooled(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Subclass hook for work just before removal.
    /// </summary>
    protected virtual void PreDestroy()
    {        
    }
}
