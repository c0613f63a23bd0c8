/*
 * Tracks the highest trophy level unlocked, kept in a static field and saved to PlayerPrefs. The
 * static instance is set in Awake. trophyScoreReq holds the score needed for each level. SubmitXP
 * compares the stored "highScore" against the thresholds above the current level.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TrophiesManager : MonoBehaviour
{

    [SerializeField] private int[] trophyScoreReq;
    public static int trophyUnlocked = 0;
    public static TrophiesManager trophiesManager;
    public static TrophiesManager Instance()
    {
        return TrophiesManager.trophiesManager;
    }

    public bool SubmitXP(int xp)
    {
        // Once the last level is unlocked, nothing more can be gained.
        if(trophyUnlocked >= trophyScoreReq.Length - 1) { return false; }
        bool unlocked = false;
        // Several levels can unlock in one call. With thresholds {0,100,300}, level -1 and high
        // score 150: indices 0 and 1 pass and 300 fails, leaving level 1 and returning true.
        for (int i = trophyUnlocked; i < trophyScoreReq.Length-1; i++) {
            if(PlayerPrefs.GetInt("highScore", 0) >= trophyScoreReq[i + 1]) {
                trophyUnlocked++;
                unlocked = true;
                Save();
            }
        }
        return unlocked;
    }

    public int GetTargetXP(int forTrophyLevel)
    {
        // Once the last trophy is unlocked, GetCurrentTargetXP asks for an index past the end and
        // gets -1.
        if(forTrophyLevel < 0 || forTrophyLevel >= trophyScoreReq.Length) { return -1; }
        return trophyScoreReq[forTrophyLevel];
    }
    public int GetCurrentTargetXP()
    {
        return GetTargetXP(trophyUnlocked + 1); 
    }

    void Awake()
    {
        TrophiesManager.trophiesManager = this;
        // A value of -1, returned when nothing was ever saved, means no trophy is unlocked.
        TrophiesManager.trophyUnlocked = PlayerPrefs.GetInt("trophyUnlocked", -1);
    }

    void OnApplicationPause(bool paused)
    {
        // It saves only on resume, when paused is false.
        if (paused){
            return;
        }
        this.Save();
    }

    void OnApplicationQuit()
    {
        this.Save();
    }

    private void Save()
    {
        PlayerPrefs.SetInt("trophyUnlocked", TrophiesManager.trophyUnlocked);
        PlayerPrefs.Save();
    }

}
