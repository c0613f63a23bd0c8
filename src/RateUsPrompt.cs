/*
 * Hides the rating prompt on either answer; a yes also stores a DidRateUs flag in PlayerPrefs,
 * saves it, and opens the store page for this app's identifier.
 */
using UnityEngine;

public class RateUsPrompt : MonoBehaviour
{
	private void Start()
	{
	}

	public void PressedYes()
	{
		this.prompt.SetActive(false);
		PlayerPrefs.SetInt("DidRateUs", 1);
		PlayerPrefs.Save();
		Application.OpenURL("market://details?id=" + Application.identifier);
	}

	public void PressedNo()
	{
		this.prompt.SetActive(false);
	}

	[SerializeField]
	private string appStoreLinkAnd;

	[SerializeField]
	private string appStoreLinkIos;

	[SerializeField]
	private string appStoreLinkAmazon;

	[SerializeField]
	private GameObject prompt;

	private string link;

	private int gameLaunchesRateUs = 1;
}
