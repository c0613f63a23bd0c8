/*
 * Labels the current game each time it is enabled: "Offline Mode", the Photon room name, or
 * nothing, by hiding itself when there is no room.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameNameScript : MonoBehaviour {
    [SerializeField] private Text text;

    void OnEnable()
    {
        if (NetworkManagerWiz.IsInOfflineMode())
        {
            text.text = "Offline Mode";
        }
        else
        {
            Room room = PhotonNetwork.room;
            if (room == null)
            {
                // Once hidden, OnEnable does not run again until something reactivates the object.
                gameObject.SetActive(false);
            }
            else
            {
                text.text = "Game: " + room.name;
            }
        }
    }
}
