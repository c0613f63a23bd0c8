/*
 * On enable, removes its GameObject whenever the network manager reports offline mode.
 */
using UnityEngine;

public class DestroyInOfflineMode : MonoBehaviour
{
    private void OnEnable()
    {
        if (NetworkManagerWiz.IsInOfflineMode())
        {
            Destroy(gameObject);
        }
    }
}
