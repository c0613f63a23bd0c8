using UnityEngine;

public class OnlineMode : MonoBehaviour {
    void OnEnable()
    {
        NetworkManagerWiz.Instance().ExitOfflineMode();
    }
}
