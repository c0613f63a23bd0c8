/*
 * Draws a laser down the line renderer's negative up axis, up to 20 units, ending at the first hit
 * on castMask. While not hidden, the line turns off whenever that axis tilts more than
 * hideAngleMin degrees from horizontal.
 */
using UnityEngine;

public class LaserPointer : MonoBehaviour
{
    [SerializeField] private LineRenderer lineRenderer;
    [SerializeField] private LayerMask castMask;
    [SerializeField] private Transform lengthMeasure;

    #region Private data

    const float hideAngleMin = 15f;

    private bool isHidden;
    private float hideAngle;
    private RaycastHit laserHit;
    #endregion

    #region Public methods

    public void Hide()
    {
        this.isHidden = true;
        lineRenderer.enabled = false;
    }

    public void Show()
    {
        this.isHidden = false;
        lineRenderer.enabled = true;
    }

    #endregion

    void Update()
    {
        if (this.isHidden)
        {
            return;
        }

        // Measures how far the beam direction is from its own horizontal projection: a beam
        // pointing level gives 0, and one tilted 30° down gives 30, which hides it.
        this.hideAngle = Vector3.Angle(
            new Vector3(-lineRenderer.transform.up.x, 0f, -lineRenderer.transform.up.z),
            -lineRenderer.transform.up);

        if (hideAngle > hideAngleMin && lineRenderer.enabled)
        {
            lineRenderer.enabled = false;
        }
        else if (hideAngle <= hideAngleMin && !lineRenderer.enabled)
        {
            lineRenderer.enabled = true;
        }

        if (lineRenderer.enabled)
        {
            
            // The ray starts half a unit back along up from the transform, but the drawn line
            // starts at the transform itself.
            if (Physics.Raycast(lineRenderer.transform.position + lineRenderer.transform.up * 0.5f, -lineRenderer.transform.up, out laserHit, 20.0f, castMask))
            {
                lineRenderer.SetPositions(new Vector3[] {
                    lineRenderer.transform.position,
                    laserHit.point});
            }
            else
            {
                lineRenderer.SetPositions(new Vector3[] {
                    lineRenderer.transform.position,
                    lineRenderer.transform.position - lineRenderer.transform.up * 20.0f});
            }
        }
    }
}
