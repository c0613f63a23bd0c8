using UnityEngine;
using UnityEngine.UI;

public class ArModeButton : MonoBehaviour {

    [SerializeField]
    Image iconOn;                                                                       //Reference to the outlined UI image (icon)
    [SerializeField]
    Image activeHighlight;                                                              //Reference to the cyan highlight on the icon
    [SerializeField]
    Image iconOff;                                                                      //Reference to the disabled version of the UI image(icon)

    public static bool requestApkOnPress;

    // called from the UI button
    public void OnPressed()
    {
        GameController.arMode = !GameController.arMode;                                 //Toggles arMode true or false
        if (GameController.arMode)
        {
            iconOn.enabled = true;
            activeHighlight.enabled = true;
            iconOff.enabled = false;
        }
        else
        {
            iconOn.enabled = false;
            activeHighlight.enabled = false;
            iconOff.enabled = true;
        }

        // Passes the already toggled value, so the AR session follows the new mode rather than the
        // previous one.
        ArSupportWrapper.Instance().StartSession(GameController.arMode);
        
        if(GameController.arMode)
        {
            // Only entering AR mode switches menus; this needs a MenuSwitchButton on the same
            // GameObject, or GetComponent returns null here.
            GetComponent<MenuSwitchButton>().OnClick();
        }
    }

    bool requestedApkInstallation;
}
