/*
 * Keeps a detected AR plane known to MenuArSetup while the object is enabled, registering on
 * enable and deregistering on disable, and logs its creation and destruction to DebugWindow. Show
 * and Hide switch every child MeshRenderer on or off.
 */
using UnityEngine;


/// <summary>
/// This script must live on a prefab containing a plane visualization asset.
/// </summary>
public class ArPlane : MonoBehaviour {

    private LineRenderer lr;

    private void Start()
    {
        DebugWindow.PrintMessage(string.Format("\tAdded plane {0}", name), Color.yellow);
    }

    private void Update()
    {
    }

    private void OnEnable()
    {
        MenuArSetup.Instance().RegisterPlane(this);
    }

    private void OnDisable()
    {
        MenuArSetup.Instance().DeregisterPlane(this);
    }

    private void OnDestroy()
    {
        DebugWindow.PrintMessage(string.Format("\tDestroying plane {0}", name), Color.red);
    }

    /// <summary>
    /// Searches the children on every call, so renderers added after creation are included too.
    /// </summary>
    public void Show()
    {
        foreach (MeshRenderer m in GetComponentsInChildren<MeshRenderer>())
        {
            m.enabled = true;
        }
    }

    public void Hide()
    {
        foreach (MeshRenderer m in GetComponentsInChildren<MeshRenderer>())
        {
            m.enabled = false;
        }
    }
}
