/*
 * Button handlers that start the transition away from the start menu and play the menu switch
 * sound.
 */
using UnityEngine;

public class StartMenuTransitionButton : MonoBehaviour {

	public void DoTransition()
	{
		MenusManager.Instance().TransitionFromStartMenu();
	}

	public void SwitchSound()
	{
		SoundManager.PlaySound2D(GameSound.Menu_Switch);
	}
}
