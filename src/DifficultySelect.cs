/*
 * Shows a persistent difficulty picker and starts play with the choice. Show marks the hard and
 * pro buttons locked below trophy counts of 1 and 4, remembers the inDM flag and requests an
 * Android interstitial. SelectDifficulty stores the difficulty and hides the picker. It then
 * either replays through the match-over menu or plays the title sound and joins a random game.
 */
using UnityEngine;

public class DifficultySelect : MonoBehaviour
{
    [SerializeField] private GameObject   canvas;
    [SerializeField] private MenuMatchOverMP deathMenu;
    [SerializeField] private GameObject   hardLockedButton;
    [SerializeField] private GameObject   proLockedButton;

    private bool                          inDM;
    
    private static DifficultySelect       _instance;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        _instance = this;
    }

    public static DifficultySelect Instance()
    {
        return _instance;
    }

    public void Show(bool inDM)
    {
        SoundManager.PlayMenuSoundStatic(true);
        hardLockedButton.SetActive(TrophiesManager.trophyUnlocked < 1);
        proLockedButton.SetActive(TrophiesManager.trophyUnlocked < 4);
        this.inDM = inDM;
        canvas.SetActive(true);
        var cnect = new AndroidJavaClass("com.crazy.craft.Ads");
        cnect.CallStatic("showInterstitial", "intervalloading");
    }

    public void Hide()
    {
        canvas.SetActive(false);
    }

    public void SelectDifficulty(int difficulty)
    {

        // The int is cast to Difficulty without any check, so it must match one of the enum's
        // values.
        GameController.difficulty = (Difficulty)difficulty;
        Hide();
        if(inDM)
        { 
            
           deathMenu.PlayAgain(null, false);
        }
        else
        {
            SoundManager.PlaySound2D(GameSound.Menu_TitleSound, 1f);

            NetworkManagerWiz.Instance().JoinRandomGame(false, MatchmakingMode.FillRoom, null);
        }
    }
}
