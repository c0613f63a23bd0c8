/*
 * Guides AR surface setup as a timed state machine. On each Update, AdvanceSetup first moves the
 * step on and the message panels are refreshed when it reports a change; then a raycast from the
 * screen centre places a frame on a detected plane. Planes arrive through RegisterPlane and
 * DeregisterPlane, and their count drives the moves between scanning, found and failure. Accept
 * stores the frame's yaw in GameController, and after a short complete message the start menu
 * opens. OpenMenu resets the timers and the step; CloseMenu hands the frame position to the camera
 * scaler and stops surface detection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GoogleARCore;

public class MenuArSetup : Menu
{
    [SerializeField]
    private Camera arSetupCamera_arKit;

    [SerializeField]
    private Camera arSetupCamera_arCore;

    [SerializeField]
    private GameObject planePrefab;

    [SerializeField]
    private Transform arFrameTransform;

    [SerializeField]
    private GameObject scanAreaMessage;

    [SerializeField]
    private GameObject surfaceFoundMessage;

    [SerializeField]
    private GameObject tapDragMessage;

    [SerializeField]
    private GameObject failMessage;

    [SerializeField]
    private GameObject completeMessage;

    [SerializeField]
    private GameObject dismissButton;

    [SerializeField]
    private GameObject acceptButton;

    [SerializeField]
    private ArModeButton arModeButton;

    private bool isOpen;

    private float twistAngle;

    private float openTime;

    private ArSetupStep setupStep = ArSetupStep.SCAN;
    /// <summary>
    /// When prevSetupStep is COUNT, AdvanceSetup reports a change on every frame rather than only
    /// on transitions.
    /// </summary>
    private ArSetupStep prevSetupStep;

    /// <summary>
    /// Set by the most recent Awake; Instance returns null until one has run.
    /// </summary>
    private static MenuArSetup _instance;

    /// <summary>
    /// Planes added by RegisterPlane without duplicates; their count gates the SCAN, PLACE and FAIL
    /// transitions.
    /// </summary>
    private List<ArPlane> planes = new List<ArPlane>();

    private bool isRotating;

    /// <summary>
    /// Time the FOUND step began, timing the two-second pause before PLACE.
    /// </summary>
    private float foundTime;

    /// <summary>
    /// Time Accept was called, timing the three-second complete message.
    /// </summary>
    private float completeTime;

    protected override void Awake()
    {
        base.Awake();
        _instance = this;
    }

    public static MenuArSetup Instance()
    {
        return _instance;
    }

    public override void OpenMenu()
    {
        // Without AR support the menu stays closed and none of its state changes.
        if (!ArSupportWrapper.Instance().ArIsSupported())
        {
            return;
        }

        // The frame stays hidden until a raycast in the PLACE step hits a plane.
        arFrameTransform.gameObject.SetActive(false);

        if (MenuArena.Instance() != null)
        {
            MenuArena.Instance().Hide();
        }

        JoinGamePromptController.Instance().SwitchDisplayMode(JoinGamePromptController.DisplayMode.OFF);

        isOpen = true;
        arSetupCamera_arCore.gameObject.SetActive(true);
        foreach (ArPlane plane in planes)
        {
            plane.Show();
        }
        openTime = Time.time;
        setupStep = ArSetupStep.SCAN;
        // COUNT here makes AdvanceSetup return true, so the SCAN messages are shown on the next
        // Update.
        prevSetupStep = ArSetupStep.COUNT;

        // CloseMenu removes these touch handlers again.
        EnableTouch();

        base.OpenMenu();
    }

    public override void CloseMenu()
    {
        if (ArSupportWrapper.Instance().ArIsSupported())
        {
            // Only an open menu has a camera, detection and planes to shut down; the placed
            // frame's position is handed to ArCoreCameraScaler first.
            if (isOpen)
            {
                ArCoreCameraScaler.SetOffset(arFrameTransform.position);
                arSetupCamera_arCore.gameObject.SetActive(false);
                ArSupportWrapper.Instance().StopSurfaceDetection();
                foreach (ArPlane plane in planes)
                {
                    plane.Hide();
                }
            }
            isOpen = false;
            // No step runs while closed, so the frame is not raycast or moved; OpenMenu starts
            // again at SCAN.
            setupStep = ArSetupStep.COUNT;
        }

        // Touch is removed and menuObj hidden even when AR is unsupported.
        DisableTouch();
        base.CloseMenu();
    }
    

    private void OnPosition(Gesture g)
    {
    }

    private void OnRotate(Gesture g)
    {
    }

    private void OnRotateEnd(Gesture g)
    {
    }

    private void EnableTouch()
    {
        EasyTouch.On_TouchUp += OnPosition;
        EasyTouch.On_Swipe += OnRotate;
        EasyTouch.On_SwipeEnd += OnRotateEnd;
    }

    private void DisableTouch()
    {
        EasyTouch.On_TouchUp -= OnPosition;
        EasyTouch.On_Swipe -= OnRotate;
        EasyTouch.On_SwipeEnd -= OnRotateEnd;
    }

    public void RegisterPlane(ArPlane plane)
    {
        // Registering the same plane twice leaves one entry, so planes.Count counts distinct
        // planes.
        if (!planes.Contains(plane))
        {
            planes.Add(plane);
        }
    }

    public void DeregisterPlane(ArPlane plane)
    {
        planes.Remove(plane);
    }

    private void Update()
    {
        // Each step shows one message panel. Dismiss is offered until a frame is placed; accept
        // appears only in DONE, where the tap-drag hint stays on.
        if (AdvanceSetup())
        {
            switch (setupStep)
            {
                case ArSetupStep.SCAN:
                    completeMessage.SetActive(false);
                    scanAreaMessage.SetActive(true);
                    surfaceFoundMessage.SetActive(false);
                    tapDragMessage.SetActive(false);
                    failMessage.SetActive(false);
                    dismissButton.SetActive(true);
                    acceptButton.SetActive(false);
                    break;
                case ArSetupStep.FOUND:
                    completeMessage.SetActive(false);
                    scanAreaMessage.SetActive(false);
                    surfaceFoundMessage.SetActive(true);
                    tapDragMessage.SetActive(false);
                    failMessage.SetActive(false);
                    dismissButton.SetActive(true);
                    acceptButton.SetActive(false);
                    break;
                case ArSetupStep.PLACE:
                    completeMessage.SetActive(false);
                    scanAreaMessage.SetActive(false);
                    surfaceFoundMessage.SetActive(false);
                    tapDragMessage.SetActive(true);
                    failMessage.SetActive(false);
                    dismissButton.SetActive(true);
                    acceptButton.SetActive(false);
                    break;
                case ArSetupStep.FAIL:
                    completeMessage.SetActive(false);
                    scanAreaMessage.SetActive(false);
                    surfaceFoundMessage.SetActive(false);
                    tapDragMessage.SetActive(false);
                    failMessage.SetActive(true);
                    dismissButton.SetActive(true);
                    acceptButton.SetActive(false);
                    break;
                case ArSetupStep.DONE:
                    completeMessage.SetActive(false);
                    scanAreaMessage.SetActive(false);
                    surfaceFoundMessage.SetActive(false);
                    tapDragMessage.SetActive(true);
                    failMessage.SetActive(false);
                    dismissButton.SetActive(false);
                    acceptButton.SetActive(true);
                    break;
                case ArSetupStep.COMPLETE:
                    completeMessage.SetActive(true);
                    scanAreaMessage.SetActive(false);
                    surfaceFoundMessage.SetActive(false);
                    tapDragMessage.SetActive(false);
                    failMessage.SetActive(false);
                    dismissButton.SetActive(false);
                    acceptButton.SetActive(false);
                    break;
            }
        }

        // PLACE and DONE both raycast from the screen centre against detected planes. A hit moves
        // the frame there and turns it toward the camera's forward direction with the vertical
        // part removed, so the frame stays level.
        if (setupStep == ArSetupStep.PLACE)
        {
            TrackableHit hit;
            TrackableHitFlags raycastFilter = TrackableHitFlags.PlaneWithinPolygon | TrackableHitFlags.PlaneWithinBounds;

            if (Frame.Raycast(Screen.width / 2f, Screen.height / 2f, raycastFilter, out hit))
            {
                arFrameTransform.gameObject.SetActive(true);
                arFrameTransform.position = hit.Pose.position;
                arFrameTransform.rotation = Quaternion.LookRotation(new Vector3(arSetupCamera_arCore.transform.forward.x, 0, arSetupCamera_arCore.transform.forward.z), Vector3.up);
                // A hit moves straight to DONE without waiting for AdvanceSetup.
                setupStep = ArSetupStep.DONE;
            }
            else
            {
                arFrameTransform.gameObject.SetActive(false);
            }
        }
        else if (setupStep == ArSetupStep.DONE)
        {
            TrackableHit hit;
            TrackableHitFlags raycastFilter = TrackableHitFlags.PlaneWithinPolygon | TrackableHitFlags.PlaneWithinBounds;

            if (Frame.Raycast(Screen.width / 2f, Screen.height / 2f, raycastFilter, out hit))
            {
                arFrameTransform.gameObject.SetActive(true);
                arFrameTransform.position = hit.Pose.position;
                arFrameTransform.rotation = Quaternion.LookRotation(new Vector3(arSetupCamera_arCore.transform.forward.x, 0, arSetupCamera_arCore.transform.forward.z), Vector3.up);
            }
            else
            {
                // Losing the plane under the screen centre drops back to PLACE and hides the frame
                // until another hit.
                setupStep = ArSetupStep.PLACE;
                arFrameTransform.gameObject.SetActive(false);
            }
        } 
        else if (setupStep != ArSetupStep.COMPLETE && arFrameTransform.gameObject.activeSelf)
        {
            arFrameTransform.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A successful run goes SCAN, FOUND, PLACE, DONE, COMPLETE. COUNT matches no case in either
    /// switch and marks prevSetupStep for a forced refresh.
    /// </summary>
    private enum ArSetupStep
    {
        SCAN,
        FOUND,
        PLACE,
        FAIL,
        DONE,
        COMPLETE,
        COUNT
    }

    /// <summary>
    /// Returns whether setupStep differs from prevSetupStep after the transition checks. Normally
    /// prevSetupStep first takes the current step, so only a change made here counts. While
    /// prevSetupStep is COUNT it is left untouched, and the result is true for every step but
    /// COUNT.
    /// </summary>
    private bool AdvanceSetup()
    {
        if (prevSetupStep != ArSetupStep.COUNT)
        {
            prevSetupStep = setupStep;
        }

        switch (setupStep)
        {
            case ArSetupStep.SCAN:
                // Scanning lasts at least five seconds: with a plane by then it moves to FOUND,
                // otherwise it fails at fifteen seconds. Example: with openTime 10 and a plane at
                // time 12, FOUND comes at 15; with no plane by 25, the step becomes FAIL.
                if (Time.time >= openTime + 5.0f && planes.Count > 0)
                {
                    setupStep = ArSetupStep.FOUND;
                    foundTime = Time.time;
                }
                else if (Time.time >= openTime + 15.0f)
                {
                    setupStep = ArSetupStep.FAIL;
                }
                break;
            case ArSetupStep.FOUND:
                if (Time.time >= foundTime + 2.0f)
                {
                    setupStep = ArSetupStep.PLACE;
                }
                break;
            case ArSetupStep.PLACE:
                // Losing every plane fails; otherwise the frame being shown by Update's raycast
                // confirms DONE.
                if (planes.Count == 0)
                {
                    setupStep = ArSetupStep.FAIL;
                }
                else if (arFrameTransform.gameObject.activeSelf)
                {
                    setupStep = ArSetupStep.DONE;
                }
                break;
            case ArSetupStep.FAIL:
                // A plane appearing after failure resumes at FOUND with a fresh two-second timer,
                // without rescanning.
                if (planes.Count > 0)
                {
                    setupStep = ArSetupStep.FOUND;
                    foundTime = Time.time;
                }
                break;
            case ArSetupStep.DONE:
                break;
            case ArSetupStep.COMPLETE:
                // Three seconds after Accept the start menu opens, and setupStep becomes COUNT so
                // this case does not run again.
                if (Time.time >= completeTime + 3.0f)
                {
                    MenusManager.Instance().OpenMenu(MenuType.START);
                    setupStep = ArSetupStep.COUNT;
                }
                break;
        }

        return prevSetupStep != setupStep;
    }

    public void RepopulateArFrame()
    {
    }

    private IEnumerator WaitThenChangeLayer(Body b)
    {
        yield return new WaitForEndOfFrame();
    }

    public void Cancel()
    {
        MenusManager.Instance().OpenMenu(MenuType.START);
        // When AR mode is on, the AR mode button's OnPressed runs as if it had been tapped.
        if (GameController.arMode)
        {
            arModeButton.OnPressed();
        }
    }

    public void DismissFailureMessage()
    {
        // Restarts scanning with a fresh fifteen-second limit; COUNT makes the SCAN messages show
        // on the next Update.
        openTime = Time.time;
        setupStep = ArSetupStep.SCAN;
        prevSetupStep = ArSetupStep.COUNT;
    }

    public void Accept()
    {
        // Accept does nothing until a frame is placed. The frame's yaw, for example 90 when it
        // faces world +X, becomes GameController.arTwistAngle.
        if (setupStep == ArSetupStep.DONE)
        {
            GameController.arTwistAngle = arFrameTransform.rotation.eulerAngles.y;
            completeTime = Time.time;
            setupStep = ArSetupStep.COMPLETE;
        }
    }
}
