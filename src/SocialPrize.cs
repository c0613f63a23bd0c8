using UnityEngine;

/// <summary>
/// Unlocks the clothing items earned by a social action: the page (or store page, for rating) is
/// opened, and the item is unlocked when the player comes back to the app, as HighScoreSnapshot
/// does after sharing.
/// </summary>
public class SocialPrize : MonoBehaviour
{
	[SerializeField]
	private string facebookUrl;

	[SerializeField]
	private string twitterUrl;

	[SerializeField]
	private string youtubeUrl;

	private static SocialPrize instance;

	/// <summary>
	/// The entry whose page is open, waiting for the player to come back.
	/// </summary>
	private ClothingPanelEntry prizeEntry;
	private string prizeId;

	private void Awake()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	public static SocialPrize Instance()
	{
		return instance;
	}

	public void OpenFacebook(ClothingPanelEntry e)
	{
		OpenPage(facebookUrl, e);
	}

	public void OpenTwitter(ClothingPanelEntry e)
	{
		OpenPage(twitterUrl, e);
	}

	public void OpenYoutube(ClothingPanelEntry e)
	{
		OpenPage(youtubeUrl, e);
	}

	/// <summary>
	/// Opens the store page to rate the game, and records the rating as RateUsPrompt does.
	/// </summary>
	public void OpenRateUs(ClothingPanelEntry e)
	{
		PlayerPrefs.SetInt("DidRateUs", 1);
		PlayerPrefs.Save();
		OpenPage("market://details?id=" + Application.identifier, e);
	}

	/// <summary>
	/// A page that is not configured opens nothing and earns nothing.
	/// </summary>
	private void OpenPage(string url, ClothingPanelEntry e)
	{
		if (string.IsNullOrEmpty(url))
		{
			SoundManager.PlaySound2D(GameSound.Menu_Error, 1f);
			return;
		}
		prizeEntry = e;
		prizeId = e.id;
		SoundManager.PlaySound2D(GameSound.Menu_Forward, 1f);
		Application.OpenURL(url);
	}

	private void OnApplicationFocus(bool hasFocus)
	{
		if (hasFocus)
		{
			GivePrize();
		}
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		if (!pauseStatus)
		{
			GivePrize();
		}
	}

	/// <summary>
	/// Runs when the app is back in front; the stored item is unlocked once and then forgotten.
	/// </summary>
	private void GivePrize()
	{
		if (string.IsNullOrEmpty(prizeId))
		{
			return;
		}
		Unlock(prizeEntry, prizeId);
		prizeEntry = null;
		prizeId = null;
	}

	/// <summary>
	/// Unlocks a social prize and confirms it; if its entry was rebuilt meanwhile, the id is
	/// unlocked directly. ShareSnapshot gives its prize the same way.
	/// </summary>
	public static void Unlock(ClothingPanelEntry entry, string id)
	{
		if (entry != null)
		{
			entry.Unlock();
		}
		else
		{
			Clothing.UnlockId(id);
		}
		ConfirmationWindow.Instance().Open(Localizer.String("gr_1"));
	}
}
