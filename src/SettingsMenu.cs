/*
 * Drives the settings panel: opening it, stepping back from the info or help pages to the main
 * frame, and three switches for sound, aim assist and game invites. Start matches each switch's
 * slide animation to the stored state; sound is read from PlayerPrefs here, while the other two
 * come from GameController.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsMenu : MonoBehaviour
{
    [SerializeField] GameObject settingsBG;
	[SerializeField] GameObject info;
	[SerializeField] GameObject help;
	[SerializeField] GameObject mainFrame;

	[SerializeField] Animation soundToggleAnim;
	[SerializeField] Animation aimAssistToggleAnim;
	[SerializeField] Animation inviteToggleAnim;

	[SerializeField] GameObject noAdButton;

	void Start ()
	{
		if (PlayerPrefs.GetInt ("sound", 1) == 0)
		{
			AudioListener.volume = 0f;
			soundToggleAnim.Play ("toggleSlideOff");
		}

		if (!GameController.aimAssist)
		{
			aimAssistToggleAnim.Play ("toggleSlideOff");
		}

		if (!GameController.gameInvites)
		{
			inviteToggleAnim.Play ("toggleSlideOff");
		}
	}
		
	public void Toggle()
	{
		CheckNoAds ();
		settingsBG.SetActive(true);
		SoundManager.PlaySound2D(GameSound.Menu_Forward, 1f);
	}

	/// <summary>
	/// Back goes one level at a time: an open info or help page returns to the main frame, and only
	/// from the main frame does the whole panel close.
	/// </summary>
	public void Dismiss()
	{
		if (info.activeSelf)
		{
			info.SetActive (false);
			mainFrame.SetActive (true);
			SoundManager.PlaySound2D(GameSound.Menu_Back, 1f);
		}
		else if (help.activeSelf)
		{
			help.SetActive (false);
			mainFrame.SetActive (true);
			SoundManager.PlaySound2D(GameSound.Menu_Back, 1f);
		}
		else
		{
			settingsBG.SetActive(false);
			SoundManager.PlaySound2D(GameSound.Menu_Back, 1f);
		}
	}

	/// <summary>
	/// The switches' handlers: each flips its setting, saves it and slides its toggle to match.
	/// </summary>
	public void ToggleSound()
	{
		// Flips between 1 and 0, defaulting to 1, and uses the value directly as listener volume,
		// so sound is either full or muted.
		int sound = 1 - PlayerPrefs.GetInt ("sound", 1);
		PlayerPrefs.SetInt ("sound", sound);
		AudioListener.volume = sound;
		Slide (soundToggleAnim, sound == 1);
	}

	public void ToggleAimAssist()
	{
		Slide (aimAssistToggleAnim, GameController.ToggleAimAssist ());
	}

	public void ToggleInvites()
	{
		Slide (inviteToggleAnim, GameController.ToggleInvites ());
	}

	void Slide(Animation toggleAnim, bool on)
	{
		GameController.Save ();
		toggleAnim.Play (on ? "toggleSlideOn" : "toggleSlideOff");
	}

	public void MenuForward()
	{
		SoundManager.PlaySound2D(GameSound.Menu_Forward, 1f);
	}

	public void MenuBack()
	{
		SoundManager.PlaySound2D(GameSound.Menu_Back, 1f);
	}

	public void RestorePurchases()
	{
		Purchaser.Instance ().RestorePurchases ();
	}

	/// <summary>
	/// Runs each time the panel opens through Toggle, so the button follows the current
	/// AdController.noAds value.
	/// </summary>
	public void CheckNoAds()
	{
		if (AdController.noAds == 1)
		{
			noAdButton.SetActive (false);
		}
		else
		{
			noAdButton.SetActive (true);
		}
	}
}
