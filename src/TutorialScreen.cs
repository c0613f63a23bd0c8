/*
 * Implements a two-button hold gate that finishes once both buttons are held long enough, but
 * Start finishes it at once, marking the tutorial done, hiding the object and showing the gameplay
 * UI.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialScreen : MonoBehaviour
{
	[SerializeField]
	private TutorialButton leftButton;
	[SerializeField]
	private TutorialButton rightButton;
	[SerializeField]
	private Text countdownText;
	/// <summary>
	/// Counts down from 4 while both buttons are held and resets when either one is released.
	/// </summary>
	private float timeToHold = 4f;
    public static bool hasDoneTutorial = false;

	private void Start()
	{
        DidTutorial();
	}

    private void DidTutorial()
    {
        hasDoneTutorial = true;

        gameObject.SetActive(false);
        UIManager.Instance().ShowGameplayUI();
    }

	private void Update()
	{
        if (leftButton.isPressed && rightButton.isPressed)
		{
			// Whole seconds before and after this frame's decrement; a change such as 3.02 to 2.98
			// plays a short beep. The gate finishes at 1 or below, after about three seconds of
			// holding.
			int secondsBefore = (int)timeToHold;
			timeToHold -= Time.deltaTime;
			int secondsAfter = (int)timeToHold;
			if (timeToHold <= 1f)
			{
				SoundManager.PlaySound2D(GameSound.Tutorial_LongBeep, 1f);

				DidTutorial();
			}
			else
			{
				if (secondsAfter != secondsBefore)
				{
					SoundManager.PlaySound2D(GameSound.Tutorial_ShortBeep, 1f);
				}
				countdownText.text = ((int)timeToHold).ToString();
			}
		}
		else
		{
			timeToHold = 4f;
			countdownText.text = string.Empty;
		}
	}
}
