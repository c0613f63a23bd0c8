/*
 * Keeps one camera active for the current mode: the ARCORE camera in AR mode, and the REGULAR one
 * otherwise. Awake stores the matching camera for Instance. Start untags and deactivates every
 * other camera, so it cannot answer tag lookups such as Camera.main. An ARKIT camera is never
 * chosen here, and TearDown only detaches it from the ARKit camera manager.
 */
using UnityEngine;
using UnityEngine.XR.iOS;

public class GameCamera : MonoBehaviour 
{
    [SerializeField]
    CameraType cameraType;

	static Camera gameCamera;
	public static Camera Instance()
	{
		return gameCamera;
	}

    public void TearDown()
    {
        if (cameraType == CameraType.ARKIT)
        {
            UnityARCameraManager.Instance().SetCamera(null);
        }
    }

    void Awake()
    {
        if (GameController.arMode)
        {
            if(cameraType == CameraType.ARCORE)
            {
                gameCamera = gameObject.GetComponent<Camera>();
            }
        }
        else
        {
            if(cameraType == CameraType.REGULAR)
            {
                gameCamera = gameObject.GetComponent<Camera>();
            }
        }
    }

	void Start () 
	{
        if(GameController.arMode)
        {
            if(cameraType != CameraType.ARCORE)
            {
                gameObject.tag = "Untagged";
                gameObject.SetActive(false);
            }
        }
		else
        {
            if(cameraType != CameraType.REGULAR)
            {
                gameObject.tag = "Untagged";
                gameObject.SetActive(false);
            }
        }
	}

    void Update()
    {
    }
    
    public enum CameraType
    {
        REGULAR,
        ARKIT,
        ARCORE,
    }
}
