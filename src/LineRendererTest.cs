/*
 * Draws a unit circle in the XY plane from 37 points, one every 10 degrees.
 */
using UnityEngine;
using System.Collections.Generic;

public class LineRendererTest : MonoBehaviour
{
    [SerializeField] private LineRenderer lineRenderer;

    void Start()
    {
        List<Vector3> points = new List<Vector3>();
        for (int i = 0; i <= 36; ++i)
        {
            // Points 0 and 36 both land on Vector3.left, which closes the circle.
            points.Add(Quaternion.Euler(0f, 0f, i / 36f * 360f) * Vector3.left);
        }
        lineRenderer.positionCount = 37;
        lineRenderer.SetPositions(points.ToArray());
    }

    void Update()
    {

    }
}
