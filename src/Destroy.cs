/*
 * Removes its GameObject as soon as the object wakes.
 */
using UnityEngine;

public class Destroy : MonoBehaviour
{
    void Awake()
    {
        Destroy(this.gameObject);
    }
}
