/*
 * Refreshes the score screen every time it is enabled, reading the unlocked trophy level from
 * TrophiesManager and the best score from the "highScore" PlayerPrefs entry. The level picks the
 * single large trophy shown, a cumulative row of earned icons and a single progress icon. The next
 * trophy's target XP drives the "x / y" text and fill bar, and the level also picks the localized
 * rank name.
 */
using UnityEngine;
using UnityEngine.UI;

public class BestScoresUI : MonoBehaviour
{
    [SerializeField]
    GameObject[] trophies;
    [SerializeField]
    GameObject[] trophyIcons;
    [SerializeField]
    GameObject[] xpTrophiesIcons;

    [SerializeField]
    private Text curXPText;
    [SerializeField]
    Image killsFill;
    [SerializeField]
    private Text highScore;
    [SerializeField]
    Text rank;
    public void OnEnable()
    {
        //show the right trophy icon
        for (int t = 0; t < trophies.Length; ++t)
        {
            // Only the trophy at the unlocked level is shown; a level outside the array's range
            // hides all of them.
            if (t == TrophiesManager.trophyUnlocked)
            {
                trophies[t].SetActive(true);
            }
            else
            {
                trophies[t].SetActive(false);
            }
        }
        //progress towards the next trophy icons
        for (int t = 0; t < trophyIcons.Length; ++t)
        {
            // Icons are cumulative: at level 2, icons 0, 1 and 2 are shown and the rest hidden.
            if (t <= TrophiesManager.trophyUnlocked)
            {
                trophyIcons[t].SetActive(true);
            }
            else
            {
                trophyIcons[t].SetActive(false);
            }
        }
        //progress towards the next trophy icons
        for (int t = 0; t < xpTrophiesIcons.Length; ++t)
        {
            // This test equals t == trophyUnlocked, so at most one progress icon is active.
            if (t+1 == TrophiesManager.trophyUnlocked+1)
            {
                xpTrophiesIcons[t].SetActive(true);
            }
            else
            {
                xpTrophiesIcons[t].SetActive(false);
            }
        }


        //figure out what "x/y" trophy status needs to be showing
        //status (current score) / (target score to earn next trophy)
        var curTargetXP = TrophiesManager.Instance().GetCurrentTargetXP();
        var curXP = PlayerPrefs.GetInt("highScore", 0);

        if (curTargetXP < 0)
        {
            //we've unlocked the top trophy, so we dont need to show a bunch of kills stuff
            curXPText.text = string.Empty;
            killsFill.fillAmount = 1;
        }
        else
        {
            curXPText.text = curXP.ToString() + " / " + curTargetXP.ToString();
            // The float cast avoids integer division; 150 points against a target of 200 fills the
            // bar to 0.75.
            killsFill.fillAmount = (float)curXP / curTargetXP;
        }

        // The best score is read again and passed as the only format argument of the localized
        // high-score line.
        highScore.text = Localizer.String("gr_13",true,new string[1] {PlayerPrefs.GetInt("highScore",0).ToString()});
        //rank comes from trophies
        var rankText =
                    TrophiesManager.trophyUnlocked == 7 ? Localizer.String("gr_64",false) :
                    TrophiesManager.trophyUnlocked == 6 ? Localizer.String("gr_63",false) :
                    TrophiesManager.trophyUnlocked == 5 ? Localizer.String("gr_62",false) :
                    TrophiesManager.trophyUnlocked == 4 ? Localizer.String("gr_61",false) :
                    TrophiesManager.trophyUnlocked == 3 ? Localizer.String("gr_60",false) :
                    TrophiesManager.trophyUnlocked == 2 ? Localizer.String("gr_59",false) :
                    TrophiesManager.trophyUnlocked == 1 ? Localizer.String("gr_58", false) :
                    TrophiesManager.trophyUnlocked == 0 ? Localizer.String("gr_57", false) :
                    "--";
        rank.text = Localizer.String("gr_56", true) + ": " + rankText;


    }
}
