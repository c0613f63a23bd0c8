/*
 * Moves its object at a constant velocity every frame and destroys it after ttl seconds.
 */
using UnityEngine;

public class SpawnEffect : MonoBehaviour
{
    [SerializeField] float ttl;
    [SerializeField] Vector3 velocity;

    void Start()
    {
        Destroy(gameObject, ttl);
    }

    void Update()
    {
        transform.position += velocity * Time.deltaTime;
    }
}
