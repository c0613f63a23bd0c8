/*
 * Every period seconds, cycles through a suffix list appended to the Text's original content.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextSwitcher : MonoBehaviour 
{
	[SerializeField] string[] texts;
	[SerializeField] float period;
	[SerializeField] Text text;

	float nextSwitch;
	int ind;

	string originalString = null;

	void Update ()
	{
		if (texts.Length == 0)
		{
			return;
		}

		if (Time.time > nextSwitch)
		{
			if (originalString == null)
			{
				// The starting text is captured once, so later suffixes replace each other rather
				// than stack.
				originalString = text.text;
			}

			// ind starts at 0, so with 3 texts the suffixes run 1, 2, 0, 1 and so on.
			ind = (ind + 1) % texts.Length;

			text.text = originalString + texts[ind];

			nextSwitch = Time.time + period;
		}
	}
}
