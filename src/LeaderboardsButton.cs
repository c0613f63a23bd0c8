/*
 * On click, plays the menu switch sound and opens the platform leaderboard UI.
 */
using UnityEngine;

public class LeaderboardsButton : MonoBehaviour
{
    void Start()
    {

    }

    public void OnClick()
    {
        SoundManager.PlaySound2D(GameSound.Menu_Switch, 1f);
        AppAdvisory.social.LeaderboardManager.ShowLeaderboardUI();
    }
}
