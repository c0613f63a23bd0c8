using UnityEngine;

using UnityEngine.UI;
using UnityEngine.Events;

public class SolosButton : MonoBehaviour
{
    private void OnEnable()
    {
        // When team modes are off, solos gets selected automatically as soon as this button shows.
        if (!ServerSideSettings.CurrentSettings().allowTeamBasedModes)
        {
            // Simulate a click on the solos button.
            GetComponent<Button>().onClick.Invoke();
        }
    }
}
