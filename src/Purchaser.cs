using System;
using UnityEngine;

/// <summary>
/// The game's store front: the gem shop, the no-ads purchase and restoring purchases. Gems are only
/// credited, and AdController.noAds only set, when the store confirms a payment or a restore. At
/// launch the store is asked once, quietly, which non-consumables are owned. Lives across scene
/// loads.
/// </summary>
public class Purchaser : MonoBehaviour
{
	[Serializable]
	public class GemPack
	{
		public string productId;
		public int gems;
	}

	[SerializeField]
	private GameObject gemShop;

	[SerializeField]
	private GemPack[] gemPacks = new GemPack[]
	{
		new GemPack { productId = "gems_small", gems = 20 },
		new GemPack { productId = "gems_medium", gems = 60 },
		new GemPack { productId = "gems_large", gems = 150 }
	};

	[SerializeField]
	private string noAdsProductId = "no_ads";

	/// <summary>
	/// The discounted no-ads product sold while WizTimer's special offer runs.
	/// </summary>
	[SerializeField]
	private string noAdsOfferProductId = "no_ads_offer";

	private static Purchaser instance;

	private void Awake()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	private void Start()
	{
		BillingStore.Restore(OnRestoredQuietly);
	}

	public static Purchaser Instance()
	{
		return instance;
	}

	public void ShowGems()
	{
		gemShop.SetActive(true);
		SoundManager.PlaySound2D(GameSound.Menu_Forward, 1f);
	}

	public void HideGems()
	{
		gemShop.SetActive(false);
		SoundManager.PlaySound2D(GameSound.Menu_Back, 1f);
	}

	/// <summary>
	/// Buys the gem pack at index pack in gemPacks.
	/// </summary>
	public void BuyGems(int pack)
	{
		if (pack < 0 || pack >= gemPacks.Length)
		{
			return;
		}
		BillingStore.Purchase(gemPacks[pack].productId, true, OnPurchaseResult);
	}

	/// <summary>
	/// While the special offer runs, the offer product is sold in place of the full-price one.
	/// </summary>
	public void BuyNoAds()
	{
		if (AdController.noAds == 1)
		{
			return;
		}
		bool offer = WizTimer.Instance() != null && WizTimer.Instance().SpecialOfferAvailable();
		BillingStore.Purchase(offer ? noAdsOfferProductId : noAdsProductId, false, OnPurchaseResult);
	}

	public void RestorePurchases()
	{
		BillingStore.Restore(OnRestored);
	}

	private void OnPurchaseResult(string productId, bool paid)
	{
		if (!paid)
		{
			SoundManager.PlaySound2D(GameSound.Menu_Error, 1f);
			return;
		}
		if (IsNoAds(productId))
		{
			SetNoAds();
			SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1f);
			return;
		}
		foreach (GemPack gemPack in gemPacks)
		{
			if (string.Equals(gemPack.productId, productId))
			{
				// A paid pack is credited at once and saved, not through the dinger animation,
				// so nothing bought is lost if the app closes.
				GameController.GetGems(gemPack.gems);
				GameController.Save();
				CurrencyUI.Instance().UpdateUI();
				SoundManager.PlaySound2D(GameSound.Menu_GemCollect, 1f);
				return;
			}
		}
	}

	private void OnRestored(string[] productIds)
	{
		if (!RestoreNoAds(productIds))
		{
			SoundManager.PlaySound2D(GameSound.Menu_Error, 1f);
			return;
		}
		SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1f);
	}

	private void OnRestoredQuietly(string[] productIds)
	{
		RestoreNoAds(productIds);
	}

	/// <summary>
	/// Gems are consumable and never restored; only no-ads comes back.
	/// </summary>
	private bool RestoreNoAds(string[] productIds)
	{
		foreach (string productId in productIds)
		{
			if (IsNoAds(productId))
			{
				SetNoAds();
				return true;
			}
		}
		return false;
	}

	private bool IsNoAds(string productId)
	{
		return string.Equals(productId, noAdsProductId) || string.Equals(productId, noAdsOfferProductId);
	}

	/// <summary>
	/// Turns ads off and hides what offers them.
	/// </summary>
	private void SetNoAds()
	{
		AdController.noAds = 1;
		if (AdController.Instance() != null)
		{
			AdController.Instance().HideBannerAd();
		}
		SettingsMenu settingsMenu = FindObjectOfType<SettingsMenu>();
		if (settingsMenu != null)
		{
			settingsMenu.CheckNoAds();
		}
		if (MenuMatchOverMP.Instance() != null)
		{
			MenuMatchOverMP.Instance().noAdsButton.SetActive(false);
			MenuMatchOverMP.Instance().noAdsSpecialOffer.gameObject.SetActive(false);
		}
	}
}
