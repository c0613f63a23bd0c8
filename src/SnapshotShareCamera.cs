/*
 * After this camera finishes rendering, it triggers the linked ShareSnapshot's processing.
 */
using UnityEngine;

public class SnapshotShareCamera : MonoBehaviour
{
    [SerializeField] ShareSnapshot shareSnapshot;

    void OnPostRender()
    {
        shareSnapshot.ProcessSnapshot();
    }
}
