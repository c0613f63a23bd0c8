/*
 * Maps Level values to scene loads and picks host maps in turn.
 */
using UnityEngine;

public class LevelManager
{
    static Level hostLevel = Level.COUNT;

    public static void LoadLevel(Level level)
    {
        switch (level)
        {
            case Level.MAP1:
                Application.LoadLevel("battleMap1");
                break;
            case Level.MAP2:
                Application.LoadLevel("battleMap2");
                break;
            case Level.MAP3:
                Application.LoadLevel("battleMap3");
                break;
            case Level.MAP4:
                Application.LoadLevel("battleMap4");
                break;
            case Level.TUTORIAL:
                Application.LoadLevel("Tutorial");
                break;
            default:
                // Any other level, COUNT included, hides the connection overlay, leaves the room
                // and returns to the start menu.
                ConnectionOverlay.Instance().HideAll();
                PhotonNetwork.LeaveRoom();
                MenusManager.Instance().OpenMenu(MenuType.START);
                break;
        }
    }

    /// <summary>
    /// Starts at a random map from 0 to 3 on first use, then cycles. If it starts at 2, calls
    /// return 2, 3, 0, 1, 2 and so on.
    /// </summary>
    public static int HostLevel()
    {
        if (hostLevel == Level.COUNT)
        {
            hostLevel = (Level)Random.Range(0, 4);
        }
        int ret = (int)hostLevel;
        hostLevel = (Level)(((int)hostLevel + 1) % 4);
        return ret;
    }
}
