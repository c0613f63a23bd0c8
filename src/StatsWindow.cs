/*
 * A stats panel that, when opened, copies the player's online placements, offline wins by
 * difficulty, and kill and match totals into its text fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatsWindow : MonoBehaviour 
{
	[SerializeField] private GameObject window;

	public static StatsWindow statsWindow;

	[SerializeField] Text firsts;
	[SerializeField] Text seconds;
	[SerializeField] Text thirds;

	[SerializeField] Text easyWins;
    [SerializeField] Text medWins;
    [SerializeField] Text hardWins;
	[SerializeField] Text proWins;

	[SerializeField] Text totalKills_On;
	[SerializeField] Text totalMatches_On;

	[SerializeField] Text totalKills_Off;
	[SerializeField] Text totalMatches_Off;

	[SerializeField] GameObject bestScoresUI;

	/// <summary>
	/// Registers this instance for the static Instance accessor; the last one to wake replaces any
	/// earlier one.
	/// </summary>
	void Awake ()
	{
		statsWindow = this;
	}
	
	public static StatsWindow Instance()
	{
		return statsWindow;
	}

	/// <summary>
	/// Reads GameController.playerStats again on every open, so the panel shows current values
	/// without any other refresh.
	/// </summary>
	public void Open()
	{
		window.SetActive(true);

		bestScoresUI.SetActive(true);

		firsts.text = GameController.playerStats.onlineFirstPlaces.ToString();
		seconds.text = GameController.playerStats.onlineSecondPlaces.ToString();
		thirds.text = GameController.playerStats.onlineThirdPlaces.ToString();

		easyWins.text = GameController.playerStats.offlineEasyWins.ToString();
		medWins.text = GameController.playerStats.offlineMediumWins.ToString();
		hardWins.text = GameController.playerStats.offlineHardWins.ToString();
		proWins.text = GameController.playerStats.offlineProWins.ToString();

		totalKills_On.text = GameController.playerStats.onlineKills.ToString();
		totalMatches_On.text = GameController.playerStats.onlineMatches.ToString();

		totalKills_Off.text = GameController.playerStats.offlineKills.ToString();
		totalMatches_Off.text = GameController.playerStats.offlineMatches.ToString();



	}
}
