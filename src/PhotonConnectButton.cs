/*
 * Restarts the Photon connection when clicked and shows the connecting prompt. Both prompts are
 * hidden once the master server or the lobby reports a connection.
 */
using UnityEngine;

public class PhotonConnectButton : Photon.PunBehaviour
{
    [SerializeField] GameObject connectivityPrompt;
    [SerializeField] GameObject connectingPrompt;

    public void OnClick()
    {
        NetworkManagerWiz.Instance().Disconnect();
        NetworkManagerWiz.Instance().Connect();
        connectingPrompt.SetActive(true);
    }

    public override void OnConnectedToMaster()
    {
        connectivityPrompt.SetActive(false);
        connectingPrompt.SetActive(false);
    }

    public override void OnJoinedLobby()
    {
        connectivityPrompt.SetActive(false);
        connectingPrompt.SetActive(false);
    }
}
