/*
 * Resets a radial fill image to full on enable, and has a coroutine that refills it over a given
 * duration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpecialButton : MonoBehaviour 
{
	[SerializeField]
    private Image radialImage;

	void OnEnable ()
	{
		radialImage.fillAmount = 1f;
	}
	
	public void OnPressed()
	{
	}

	IEnumerator RefillMeter(float duration)
	{
		var startTime = Time.time;
		
		while (radialImage.fillAmount < 1f)
		{
			yield return new WaitForEndOfFrame();

			// Fill rises linearly: with a duration of 2, one second in gives 0.5. A dead local
			// player snaps it to full.
			radialImage.fillAmount = Mathf.Clamp((Time.time - startTime)/duration, 0f, 1f);
			
			if(NetworkedPlayer.myPlayer != null && !NetworkedPlayer.myPlayer.IsAlive())
			{
				radialImage.fillAmount = 1f;
				break;
			}
		}
	}
}
