using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Opens a paid loot box: rolls a clothing prize of the box's rarity, unlocks it and shows its
/// model until Close. Callers activate this object and call Open after taking the price. Every
/// opening counts toward "numLootOpened" (PrizePanel's fixed results) and the OPEN_LOOT missions.
/// </summary>
public class LootBoxMenuController : MonoBehaviour
{
	[SerializeField]
	private Transform prizeParent;

	[SerializeField]
	private Vector3 prizeRotation;

	[SerializeField]
	private float prizeScale = 1f;

	/// <summary>
	/// One banner per rarity, indexed by Rarity; only the prize's is shown.
	/// </summary>
	[SerializeField]
	private GameObject[] rarityBanners;

	[SerializeField]
	private Animation anim;

	private GameObject prizeModel;
	private bool premiumOpen;

	/// <summary>
	/// Gem boxes (premium) number their type from 1: 1 common, 2 uncommon, 3 rare. The coin crate
	/// passes PrizePanel's prizeType from 0: 0 common, 1 uncommon, 2 rare.
	/// </summary>
	public void Open(int type, bool premium)
	{
		premiumOpen = premium;
		// The coin crate has already turned the join prompts off; a gem box does it here, so Close
		// can put back the mode that was shown before.
		if (premium)
		{
			JoinGamePromptController.Instance().SwitchDisplayMode(JoinGamePromptController.DisplayMode.OFF);
		}

		int rarityIndex = Mathf.Clamp(premium ? type - 1 : type, 0, (int)Rarity.COUNT - 1);
		Rarity rarity = PrefabFactory.Instance().CorrectedRarity((Rarity)rarityIndex);

		// A new item is preferred; only when every item of that rarity is owned is a duplicate given.
		Clothing prize = Clothing.CreateRandomPrize(rarity, false, true);
		if (prize == null)
		{
			prize = Clothing.CreateRandomPrize(rarity, false, false);
		}

		if (prize != null)
		{
			prize.Unlock();
			ShowPrize(prize);
			// The model copy is kept for display; the pooled prefab goes back to its pool.
			prize.Recycle();
		}
		else
		{
			SoundManager.PlaySound2D(GameSound.Menu_Error, 1f);
		}

		PlayerPrefs.SetInt("numLootOpened", PlayerPrefs.GetInt("numLootOpened", 0) + 1);
		MissionsManager.Instance().ProgressMissions(MissionGoal.OPEN_LOOT, 1);
		GameController.Save();
		CurrencyUI.Instance().UpdateUI();
	}

	/// <summary>
	/// Hides the box, removes the shown model and puts the join prompts back.
	/// </summary>
	public void Close()
	{
		ClearPrize();
		JoinGamePromptController.Instance().RestoreDisplayMode();
		if (MenuCharacter.Instance() != null)
		{
			MenuCharacter.Instance().CheckCoins();
		}
		CurrencyUI.Instance().UpdateUI();
		SoundManager.PlaySound2D(GameSound.Menu_Back, 1f);
		gameObject.SetActive(false);
	}

	private void ShowPrize(Clothing prize)
	{
		ClearPrize();
		if (rarityBanners != null)
		{
			for (int i = 0; i < rarityBanners.Length; i++)
			{
				rarityBanners[i].SetActive(i == (int)prize.rarity);
			}
		}

		if (prize.worldModel != null)
		{
			prizeModel = GameObject.Instantiate(prize.worldModel);
			prizeModel.transform.SetParent(prizeParent);
			prizeModel.transform.localPosition = Vector3.zero;
			prizeModel.transform.localRotation = Quaternion.Euler(prizeRotation);
			prizeModel.transform.localScale = Vector3.one * prizeScale;
			Util.SetLayerRecursively(prizeModel, LayerMask.NameToLayer("UI"));
		}

		if (anim != null)
		{
			anim.Play();
		}
		SoundManager.PlaySound2D(premiumOpen ? GameSound.Menu_PremiumCoinEarn : GameSound.Menu_DailyPrize, 1f);
	}

	private void ClearPrize()
	{
		if (prizeModel != null)
		{
			Destroy(prizeModel);
			prizeModel = null;
		}
	}
}
