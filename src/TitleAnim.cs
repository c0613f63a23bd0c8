/*
 * Hides the title and its two windows at start, then offers public hooks that pass the start
 * action to the menu, play the title sound and music, show the rate prompt and reveal both
 * windows.
 */
using UnityEngine;

public class TitleAnim : MonoBehaviour
{
    [SerializeField] private MenuStart startMenu;
    [SerializeField] private GameObject ratePrompt;
    [SerializeField] private CanvasGroup alertWindow;
    [SerializeField] private CanvasGroup updateWindow;		

    private void Start()
    {
        alertWindow.alpha = 0;
        updateWindow.alpha = 0;
        // Zero scale keeps the title invisible; no code in this class sets it back.
        transform.localScale = Vector3.zero;
    }

    public void DoStartStuff()
    {
        startMenu.DoStartStuff();
    }

    public void ShotgunBang()
    {
        SoundManager.PlaySound2D(GameSound.Menu_TitleShotgunBang, 1f);
    }

    public void PlayMusic()
    {
        SoundManager.PlayMenuMusic();
    }

    public void RateUsPrompt()
    {
        ratePrompt.SetActive(true);
    }

    public void AlertWindowOn()
    {
        // Only alpha changes here, so both windows appear together while their other CanvasGroup
        // settings stay as they were.
        alertWindow.alpha = 1;
        updateWindow.alpha = 1;
    }
}
