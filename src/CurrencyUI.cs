/*
 * Shows the coin and gem totals in a persistent canvas and animates rewards into them.
 * GiveRewardedCoins and GiveRewardedGems each start one coroutine that launches pooled flying
 * icons from a chosen origin toward the matching counter. Each icon grants one unit and refreshes
 * the display when its callback runs. Any amount beyond the icon cap is granted in one step
 * afterwards, and the game is saved at the end. UpdateUI reads the totals from GameController and
 * also asks the start menu to recheck its spend notification.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Advertisements;



public class CurrencyUI : MonoBehaviour
{
    [SerializeField] private Text coinsText;
    [SerializeField] private Text gemsText;
    [SerializeField] private GameObject canvas;
    [SerializeField] private CoinDinger coinDingerObj;
    [SerializeField] private CoinDinger gemDingerObj;
    [SerializeField] private RectTransform coinDingerTarget;
    [SerializeField] private RectTransform gemDingerTarget;
    [SerializeField] private RectTransform[] dingerOrigin;
    [SerializeField] private GameObject lootPanelButton;
    [SerializeField] private MenuStart startMenuUI;

    private Animation anim;

    public static CurrencyUI currencyUI;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);

        // Set in Awake, so Instance returns null before any CurrencyUI has woken.
        currencyUI = this;
        anim = GetComponent<Animation>();
    }

    public static CurrencyUI Instance()
    {
        return currencyUI;
    }

    public void UpdateUI()
    {
        canvas.SetActive(true);
        coinsText.text = GameController.numCoins.ToString();
        gemsText.text = GameController.numGems.ToString();
        // This method only ever hides the loot panel button, once coins reach 100; it never turns
        // the button back on.
        if (GameController.numCoins >= 100)
        {
                lootPanelButton.SetActive(false);           
        }
        
        startMenuUI.CheckSpendNotification();
    }

    public void Show(bool showing)
    {
        if(showing)
        {
            anim.Play();
            UpdateUI();
        }
        else
        {
            canvas.SetActive(false);
        }
    }

    public void GiveRewardedCoins(int amount, int originIndx = 0, float delay = 0f)
    {
        StartCoroutine(giveCurrency(amount, false, originIndx, delay));
    }

    public void GiveRewardedGems(int amount, int originIndx = 0, float delay = 0f)
    {
        StartCoroutine(giveCurrency(amount, true, originIndx, delay));
    }

    private IEnumerator giveCurrency(int amount, bool premium, int originIndx, float delay)
    {
        // Wait before starting the coin spin
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);  // Wait for specified delay before spinning
        }

        Canvas canvas = this.GetComponentInChildren<Canvas>();
        int theAmount = amount; // amount of dingers to spawn
        // At most 40 icons fly; with 0.05 s between launches, the loop runs for about 2 s.
        if (theAmount > 40)
        {
            theAmount = 40; // cap the number of dingers spawned
        }
        int dingersSpawned = 0; // this is to record how many dingers we actually spawn, so we can make up for 
        // the difference later

        CoinDinger dinger = premium ? gemDingerObj : coinDingerObj;

        for (int i = 0; i < theAmount; i++)
        {
            // originIndx must be a valid index into dingerOrigin; each clone takes the prototype's
            // parent and scale so it renders in the same canvas space.
            var newDinger = ObjectPoolManager.CreatePooled(dinger.gameObject, dingerOrigin[originIndx].position, Quaternion.identity).GetComponent<CoinDinger>();
            newDinger.transform.SetParent(dinger.transform.parent);
            newDinger.transform.localScale = dinger.transform.localScale;
            newDinger.transform.position = dingerOrigin[originIndx].position;
            newDinger.gameObject.SetActive(true);
            newDinger.Go(
                dingerOrigin[originIndx].position,
                premium ? gemDingerTarget.position : coinDingerTarget.position,
                () => {
                    if (premium)
                    {
                        GameController.GetGems(1); // give one with each dinger
                    }
                    else
                    {
                        GameController.GetCoins(1);
                    }
                    UpdateUI();
                }
            );
            dingersSpawned++;
            yield return new WaitForSeconds(0.05f);
        }

        // give the remainder that had no dinger here
        if (dingersSpawned < amount)
        {
            // Example: an amount of 100 launches 40 icons worth 1 each, and the other 60 are
            // granted here at once; an amount of 0 or less launches nothing and grants nothing,
            // but still saves.
            if (premium)
            {
                GameController.GetGems(amount - dingersSpawned);
            }
            else
            {
                GameController.GetCoins(amount - dingersSpawned);
            }
            UpdateUI();
        }
        GameController.Save();
    }
}
