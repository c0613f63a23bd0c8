/*
 * Holds the head and body colour swatch images and lets other code recolour them by index through
 * a static Instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwatchManager : MonoBehaviour 
{
	[SerializeField] Image[] headColors;
	[SerializeField] Image[] bodyColors;

	[SerializeField] Image headHighlight;
	[SerializeField] Image bodyHighlight;

	private static SwatchManager swatchManager;
	
	void Awake ()
	{
		swatchManager = this;
	}
	
	public static SwatchManager Instance()
	{
		return swatchManager;
	}

	/// <summary>
	/// colNum indexes headColors directly, so it must be within that array; SetBodyColor follows
	/// the same rule for bodyColors.
	/// </summary>
	public void SetHeadColor(int colNum, Color color)
	{
		headColors[colNum].color = color;
	}

	public void SetBodyColor(int colNum, Color color)
	{
		bodyColors[colNum].color = color;
	}
}
