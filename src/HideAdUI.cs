/*
 * Turns its GameObject off on enable whenever the noAds flag is 1 or the server settings disable
 * popup ads.
 */
using UnityEngine;

public class HideAdUI : MonoBehaviour
{
    private void OnEnable()
    {
        if (AdController.noAds == 1 || !ServerSideSettings.CurrentSettings().UsePopupAds())
        {
            gameObject.SetActive(false);
        }
    }
}
