/*
 * One row of the teammate list, showing a teammate's icon, name and number. Each frame it switches
 * to a dead look (skull, grey icon, dead name colour) when the teammate is gone or dead. It also
 * shows a spectating icon while that teammate is the observed player. Populate resets the row, and
 * Hide and Show toggle only the icon object.
 */
using UnityEngine;
using UnityEngine.UI;

public class TeammateListEntry : MonoBehaviour 
{
    [SerializeField]
    private Image icon;

    [SerializeField]
    private Text playerName;

    [SerializeField]
    private GameObject spectatingIcon;

    [SerializeField]
    private GameObject skullIcon;

    [SerializeField]
    private GameObject number;

    private NetworkedPlayer teammate;
    private Color deadColor;

    private bool dead;

    /// <summary>
    /// Resets dead, the skull and the number so a reused entry can show a living teammate again.
    /// </summary>
    public void Populate(NetworkedPlayer teammate, Color iconColor, Color playerNameColor, Color deadColor)
    {
        this.teammate = teammate;
        dead = false;
        number.SetActive(true);
        skullIcon.SetActive(false);
        icon.color = iconColor;
        playerName.color = playerNameColor;
        playerName.text = teammate.name;
        this.deadColor = deadColor;

        Show();
    }

    void Update()
    {
        // The dead check runs once per death, because dead latches, and stops after the game has
        // ended, so the final state stays frozen.
        if ((!dead) && !MatchManager.Instance().GameHasEnded())
        {
            // !teammate uses Unity's object test, so a destroyed teammate also counts as dead.
            if (!teammate || teammate.isDead)
            {
                number.SetActive(false);
                skullIcon.SetActive(true);
                icon.color = Color.grey;
                playerName.color = deadColor;
                dead = true;
            }
        }

        // The spectating icon appears only for a teammate who still exists, is not the local
        // player, is the observed player and is alive.
        if (!teammate || teammate == NetworkedPlayer.myPlayer || teammate != NetworkedPlayer.observerPlayer || !teammate.IsAlive())
        {
            if (spectatingIcon.activeSelf)
            {
                spectatingIcon.SetActive(false);
            }
        }
        else
        {
            if (!spectatingIcon.activeSelf)
            {
                spectatingIcon.SetActive(true);
            }
        }
    }

    public void Hide()
    {
        icon.gameObject.SetActive(false);
    }

    void Show()
    {
        icon.gameObject.SetActive(true);
    }
}
