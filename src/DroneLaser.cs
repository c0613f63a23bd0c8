/*
 * Draws a short-lived pooled laser beam. Show stretches every line renderer between two points at
 * full width, aims and plays the muzzle flash particles, and schedules the object's return to the
 * pool. Meanwhile Update thins the lines toward zero.
 */
using UnityEngine;

public class DroneLaser : MonoBehaviour
{
    [SerializeField] private LineRenderer[]   lineRenderers;
    [SerializeField] private float            timeToLive;
    [SerializeField] private GameObject       muzzleFlash;

    private float[] defaultWidths;

    private void Awake()
    {
        // Widths are captured once so Show can restore them after Update has shrunk a reused
        // instance.
        defaultWidths = new float[lineRenderers.Length];
        for(int i = 0; i < lineRenderers.Length; i++)
        {
            defaultWidths[i] = lineRenderers[i].widthMultiplier;
        }
    }

    public void Show(Vector3 startPoint, Vector3 endPoint)
    {
        for(int i = 0; i < lineRenderers.Length; i++)
        {
            lineRenderers[i].positionCount = 2;
            lineRenderers[i].SetPosition(0, startPoint);
            lineRenderers[i].SetPosition(1, endPoint);
            lineRenderers[i].widthMultiplier = defaultWidths[i];
        }
        muzzleFlash.transform.position = startPoint;
        muzzleFlash.transform.rotation = Quaternion.LookRotation(endPoint - startPoint);
        foreach(var item in muzzleFlash.GetComponentsInChildren<ParticleSystem>())
        {
            item.Play();
        }
        ObjectPoolManager.DestroyPooled(gameObject, timeToLive);
    }

    private void Update()
    {
        for(int i = 0; i < lineRenderers.Length; i++)
        {
            // Width drops by 1 per second, so a line that starts at 0.5 vanishes after 0.5 s.
            lineRenderers[i].widthMultiplier = Mathf.MoveTowards(lineRenderers[i].widthMultiplier, 0f, 1f * Time.deltaTime);
        }
    }
}
