/*
 * Spends 100 coins to spin a prize crate. OpenPrizeCrate picks a rarity, plays that rarity's spin
 * animation with a looping ratchet sound, and stores the result in prizeType. A later call to
 * DoPrizeCrate stops the sound and opens the loot box menu with that stored type. doingSpin and
 * the ray blockers stay set from the start of a spin until DoPrizeCrate clears them.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrizePanel : MonoBehaviour {
    [SerializeField]
    private LootBoxMenuController lootBox;
    [SerializeField]
    private Animation anim;
    [SerializeField]
    private GameObject[] rayBlockers;
    private bool doingSpin;
    private int prizeType;

    public void OpenPrizeCrate() {
        // Repeat calls do nothing during a spin, because only DoPrizeCrate resets doingSpin.
        if (doingSpin) return;
        if (GameController.numCoins < 100) {
            SoundManager.PlaySound2D(GameSound.Menu_Error);
            return;
        }
        // These stay active until DoPrizeCrate turns them off.
        foreach (GameObject blocker in rayBlockers) {
            blocker.SetActive(true);
        }
        doingSpin = true;
		JoinGamePromptController.Instance().SwitchDisplayMode(JoinGamePromptController.DisplayMode.OFF);
		SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing);
        GameController.GetCoins(-100);
        GameController.Save();
        CurrencyUI.Instance().UpdateUI();
        // The weights pair with the rarities by position: RARE 0.05, UNCOMMON 0.3, COMMON 0.6.
        Rarity rand = Util.WeightedChoice(new float[] { 0.05f, 0.3f, 0.6f }, new Rarity[] { Rarity.RARE, Rarity.UNCOMMON, Rarity.COMMON });
        // A stored count of 4 forces UNCOMMON and a count of 7 forces RARE.
        if (PlayerPrefs.GetInt("numLootOpened", 0) == 4) {
            rand = Rarity.UNCOMMON;
        }
        else if (PlayerPrefs.GetInt("numLootOpened", 0) == 7) {
            rand = Rarity.RARE;
        }
        // CorrectedRarity can replace the pick, and the switch uses its result.
        rand = PrefabFactory.Instance().CorrectedRarity(rand);
        switch (rand) {
            case Rarity.COMMON:
                anim.Play("spinCommon");
                SoundManager.PlayLoop2D(GameSound.PerkSelect_Ratchet);
                prizeType = 0;
                break;
            case Rarity.UNCOMMON:
                anim.Play("spinRare");
                SoundManager.PlayLoop2D(GameSound.PerkSelect_Ratchet);
                prizeType = 1;
                break;
            case Rarity.RARE:
                anim.Play("spinEpic");
                SoundManager.PlayLoop2D(GameSound.PerkSelect_Ratchet);
                prizeType = 2;
                break;
        }
        MenuCharacter.Instance().CheckCoins();
    }

    public void DoPrizeCrate() {
        SoundManager.StopSound2D();
        lootBox.gameObject.SetActive(true);
        lootBox.Open(prizeType, false);
        doingSpin = false;
        foreach (GameObject blocker in rayBlockers) {
            blocker.SetActive(false);
        }
    }

    public void SpinStop() {
        SoundManager.PlaySound2D(GameSound.PerkSelect_Other);
    }
}
