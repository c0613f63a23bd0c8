/*
 * Puts a player's name into a leave or join notice.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaveJoinReport : MonoBehaviour
{
    [SerializeField] private Text playerName;

    public void SetContents(string name)
    {
        this.playerName.text = name;
    }
}
