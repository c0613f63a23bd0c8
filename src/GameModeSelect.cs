/*
 * A singleton panel, kept across scene loads, for choosing a game mode. The choice is stored on
 * GameController; offline play then moves on to difficulty selection and online play starts random
 * matchmaking.
 */
using UnityEngine;

public class GameModeSelect : MonoBehaviour
{
    [SerializeField] private GameObject canvas;

    static private GameModeSelect _instance;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        // The latest instance to wake replaces any earlier one as the shared instance.
        _instance = this;
    }

    static public GameModeSelect Instance()
    {
        return _instance;
    }


    public void Show()
    {
        SoundManager.PlayMenuSoundStatic(true);

        canvas.SetActive(true);
    }

    public void Hide()
    {
        canvas.SetActive(false);
    }

    public void SelectGameMode(int gameMode)
    {
        // The int argument is cast straight to GameType, so callers must pass values that match
        // that enum.
        GameController.SelectedGameType = (GameType)gameMode;
        Hide();
        if (NetworkManagerWiz.IsInOfflineMode())
        {
            DifficultySelect.Instance().Show(false);
        }
        else
        {
            SoundManager.PlaySound2D(GameSound.Menu_TitleSound, 1f);
            NetworkManagerWiz.Instance().JoinRandomGame(false, MatchmakingMode.FillRoom, null);
        }
    }
}
