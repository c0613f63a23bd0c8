/*
 * Handles the tutorial choice. Passing true starts the tutorial through NetworkManagerWiz and
 * plays a menu sound. Passing false marks the tutorial done and launches the game. That launch
 * shows the perk prompt or opens the matchmaking panel, depending on MatchmakeOnLaunch.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TutBut : MonoBehaviour
{
    [SerializeField] private PerkPrompt perkPrompt;
    [SerializeField] private GameObject matchmakingPanel;

    private bool matchmakeOnLaunch;

    public void OnPressed(bool doTutorial)
    {
        if (doTutorial == true){
            NetworkManagerWiz.Instance().DoTutorial(false);
            SoundManager.PlaySound2D(GameSound.Menu_TitleSound);
        }else{
            GameController.SetDoneTutorial();
            LaunchGame();
        }
    }

    public void MatchmakeOnLaunch(bool val)
    {
        matchmakeOnLaunch = val;
    }

    public void LaunchGame()
    {
        // matchmakeOnLaunch starts false, so the perk path runs unless MatchmakeOnLaunch(true) was
        // called first.
        if(matchmakeOnLaunch == false) {
            if (perkPrompt != null){
                perkPrompt.TryShowPerk(false);
            }
        } else {
            if (matchmakingPanel != null){
                matchmakingPanel.SetActive(true);
            }
        }
    }
}
