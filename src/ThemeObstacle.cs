/*
 * Shows only the child objects tagged with the chosen theme and deactivates the rest.
 */
using UnityEngine;

public class ThemeObstacle : MonoBehaviour 
{
	public enum ThemeType {DESERT, JUNGLE, AIRPORT, COUNT};

	[System.Serializable]
	public class ThemeObject
	{
		public GameObject gameObject;
		public ThemeType themeType;
	}


	[SerializeField] ThemeObject[] themeObjects;

	/// <summary>
	/// Each entry is set active or inactive every call, so switching themes needs no earlier state.
	/// </summary>
	public void SwitchTheme(ThemeType tt)
	{
		foreach (var themeObj in themeObjects)
		{
			if (themeObj.themeType == tt)
			{
				themeObj.gameObject.SetActive(true);
			}
			else
			{
				themeObj.gameObject.SetActive(false);
			}
		}
	}
}
