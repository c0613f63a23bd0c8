using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Menu scene's ads, prize box, special offer and store: what BuildMenu does not already hold
/// (AdController, Ogury, Purchaser, WizTimer, RewardBox, PerkPrompt and SpecialOfferTimer are made
/// there; Wiring.Fill gives them their blank placeholders and points AdController at the one
/// RewardBox and WatchAgainMenu).
/// </summary>
public static partial class Scenes
{
	static partial void WireShop(GameObject game, GameObject canvas)
	{
		Transform start = canvas.GetComponentInChildren<MenuStart>(true).menuObj.transform;

		// The special offer's timer text sits on its own offer panel, which it hides when the offer ends.
		GameObject offer = Wiring.Child("specialOffer", start);
		start.Find("SpecialOfferTimer").SetParent(offer.transform, false);

		// The free gems window of the start menu, its button and the gems earned so far.
		WatchAgainMenu watchAgain = Wiring.Add<WatchAgainMenu>("WatchAgainMenu", start);
		GameObject bg = Wiring.Child("watchAgainBG", watchAgain.transform, false);
		Wiring.Set(watchAgain, "watchAgainBG", bg);
		Wiring.Set(watchAgain, "frameEarned", Wiring.Add<RectTransform>("frameEarned", bg.transform));
		Wiring.Set(watchAgain, "closeButton", DismissButton(bg.transform, 2, watchAgain.Dismiss).gameObject);
		Wiring.Set(watchAgain, "priceText", Wiring.Add<Text>("priceText", bg.transform));
		Wiring.Set(watchAgain, "freeGemsButtons", new[] { Wiring.Child("freeGemsButton", start) });

		// The bonus offer fits its gun between four limits around the prompt's centre.
		PerkPrompt perk = canvas.GetComponentInChildren<PerkPrompt>(true);
		string[] limits = { "bonusPrompt_leftLimit", "bonusPrompt_rightLimit", "bonusPrompt_bottomLimit", "bonusPrompt_topLimit" };
		Vector3[] places = { new Vector3(-0.1f, 0f, 0f), new Vector3(0.1f, 0f, 0f), new Vector3(0f, -0.05f, 0f), new Vector3(0f, 0.05f, 0f) };
		for (int i = 0; i < limits.Length; i++)
		{
			RectTransform limit = Wiring.Add<RectTransform>(limits[i], perk.transform);
			limit.localPosition = places[i];
			Wiring.Set(perk, limits[i], limit);
		}

		// The rewards fly in from the screen that gave them: the menus (0), the results' trophy prize
		// (1) and the coins collected in the match (2).
		CurrencyUI currency = canvas.GetComponentInChildren<CurrencyUI>(true);
		if (Wiring.Get<RectTransform[]>(currency, "dingerOrigin").Length == 0)
		{
			RectTransform[] origins = new RectTransform[3];
			for (int i = 0; i < origins.Length; i++)
			{
				origins[i] = Wiring.Add<RectTransform>("dingerOrigin" + i, currency.transform);
			}
			Wiring.Set(currency, "dingerOrigin", origins);
		}
	}
}
