using System.Collections.Generic;
using GoogleARCore;
using GoogleARCore.HelloAR;
using UnityEngine;

/// <summary>
/// Behaviours that detects plane trackables and spawns TrackendPlaneVisualizers.
/// </summary>
public class ARCoreController : MonoBehaviour
{
    [SerializeField]
    private GameObject TrackedPlanePrefab;
    [SerializeField]
    private MenuSwitchButton quitButton;
    private bool m_IsQuitting = false;
    private float enabledTime;

    private List<TrackedPlane> m_NewPlanes = new List<TrackedPlane>();
    private List<TrackedPlane> m_AllPlanes = new List<TrackedPlane>();

    private void OnEnable()
    {
        enabledTime = Time.time;
    }

    /// <summary>
    /// The Unity Update method.
    /// </summary>
    public void Update()
    {
        // Gives the session a second after enabling before its status can trigger a quit.
        if (Time.time > enabledTime + 1f) {
            _QuitOnConnectionErrors();
        }
        // While not tracking, the screen may sleep after 15 s, an error is logged every frame, and
        // no planes are read.
        if (Session.Status != SessionStatus.Tracking)
        {
            Screen.sleepTimeout = 15;
            Debug.LogErrorFormat("Session status is {0}", Session.Status);
            return;
        }
        else
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        // Check for new planes.
        Session.GetTrackables<TrackedPlane>(m_NewPlanes, TrackableQueryFilter.New);
        // The New filter lists only planes first seen this frame, so each plane gets one
        // visualizer.
        for (int i = 0; i < m_NewPlanes.Count; i++)
        {
            // Instantiate a plane visualization prefab and set it to track the new plane. The transform
            // is set to the origin with an identity rotation since the mesh for our prefab is updated in
            // Unity World coordinates.
            GameObject planeObject = Instantiate(TrackedPlanePrefab, Vector3.zero, Quaternion.identity,
                transform);
            planeObject.GetComponent<TrackedPlaneVisualizer>().Initialize(m_NewPlanes[i]);
        }
    }

    private void _QuitOnConnectionErrors()
    {
        // Quit if ARCore was unable to connect and give Unity some time for the toast to appear.
        if (m_IsQuitting)
        {
            return;
        }

        if (Session.Status == SessionStatus.ErrorPermissionNotGranted)
        {
            _ShowAndroidToastMessage("Camera permission is needed to run this application.");
            m_IsQuitting = true;
            // Invoke looks the method up by name, so renaming DoQuit breaks this. The 0.5 s delay
            // lets the toast appear.
            Invoke("DoQuit", 0.5f);
        }
        else if (Session.Status.IsError())
        {
            _ShowAndroidToastMessage(
                "ARCore encountered a problem connecting.  Please start the app again.");
            m_IsQuitting = true;
            Invoke("DoQuit", 0.5f);
        }
    }

    /// <summary>
    /// Leaves AR mode, returns to the menu through the quit button, and restarts the session with
    /// false.
    /// </summary>
    private void DoQuit()
    {
        GameController.arMode = false;
        quitButton.OnClick();
        ArSupportWrapper.Instance().StartSession(false);
    }

    /// <summary>
    /// Show an Android toast message.
    /// </summary>
    /// <param name="message">Message string to show in the toast.</param>
    private void _ShowAndroidToastMessage(string message)
    {
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject unityActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        if (unityActivity != null)
        {
            AndroidJavaClass toastClass = new AndroidJavaClass("android.widget.Toast");
            // Android toasts must be created on the UI thread, hence runOnUiThread.
            unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                // Duration 0 is Toast.LENGTH_SHORT.
                AndroidJavaObject toastObject = toastClass.CallStatic<AndroidJavaObject>("makeText", unityActivity,
                    message, 0);
                toastObject.Call("show");
            }));
        }
    }
}
