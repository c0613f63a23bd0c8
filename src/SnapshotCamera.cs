/*
 * After this camera finishes rendering, it triggers the linked HighScoreSnapshot's processing.
 */
using UnityEngine;
using UnityEngine.UI;

public class SnapshotCamera : MonoBehaviour
{
    [SerializeField] HighScoreSnapshot highScoreSnapshot;

    void OnPostRender()
    {
        highScoreSnapshot.ProcessSnapshot();
    }
}
