/*
 * Fills one kill-feed entry. For the three AI kill types the victim always shows as "AI", whatever
 * name is passed in.
 */
using UnityEngine;
using UnityEngine.UI;

public class KillReport : MonoBehaviour
{
    [SerializeField] private Text killerName;
    [SerializeField] private Text killeeName;
    [SerializeField] private Image killIcon;

    public void SetContents(string killerName, string killeeName, KillType killType)
    {
        this.killerName.text = killerName;
        switch (killType)
        {
            case KillType.BasicAI:
            case KillType.WorstAI:
            case KillType.HardAI:
                this.killeeName.text = "AI";
                break;
            default:
                this.killeeName.text = killeeName;
                break;
        }
    }
}
