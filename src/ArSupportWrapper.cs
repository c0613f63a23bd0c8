/*
 * Keeps one scene-persistent instance reachable through Instance(), answers whether AR is
 * supported with a result cached after its first computation, and starts or stops a session by
 * activating or deactivating the serialized AR core manager object.
 */
using UnityEngine;
// This component acts as a wrapper around ARCore and ARKit, providing
// minimal abstraction over their APIs.
public class ArSupportWrapper : MonoBehaviour
{
    [SerializeField]
    private GameObject arKitManager;
    [SerializeField]
    private GameObject arCoreManager;

    static  ArSupportWrapper _instance;



    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        _instance = this;
    }

    // Use this for initialization
    void Start()
    {



    }
    public static ArSupportWrapper Instance()
    {
        return _instance;
    }
    /// <summary>
    /// Set on the first ArIsSupported call so every later call returns cachedSupportResult instead
    /// of working the answer out again.
    /// </summary>
    private bool didCacheSupportResult;
    private bool cachedSupportResult;
    public bool ArIsSupported()
    {
        if (didCacheSupportResult)
        {
            return cachedSupportResult;
        }
        else
        {
            bool supportsAR = false;
            
            didCacheSupportResult = true;
            cachedSupportResult = supportsAR;

            return supportsAR;
        }
    }
    public void StartSession(bool start)
    {
        arCoreManager.SetActive(start);

    }

    public void StartSurfaceDetection()
    {
        
    }
    public void StopSurfaceDetection()
    {

    }


}
