/*
 * Pulses the uniform scale between 0 and 1.5, one cycle about every 0.79 s.
 */
using UnityEngine;

public class dotPulse : MonoBehaviour
{
    void Update()
    {
        transform.localScale = Mathf.InverseLerp(-1, 1, Mathf.Sin(Time.time * 8f)) * Vector3.one * 1.5f;
    }
}
