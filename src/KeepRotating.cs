/*
 * Spins its transform about the up axis at degreesPerSecond, in local or world space.
 */
using UnityEngine;

public class KeepRotating : MonoBehaviour
{
    [SerializeField] private bool locally;
    public float degreesPerSecond = 15f;

	private void Update ()
    {
        transform.Rotate(Vector3.up, degreesPerSecond * Time.deltaTime, locally ? Space.Self : Space.World);
    }
}
