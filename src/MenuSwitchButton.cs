using UnityEngine;

/// <summary>
/// Button that plays the menu switch sound and opens the menu of the type it is set to.
/// </summary>
public class MenuSwitchButton : MonoBehaviour
{
	[SerializeField]
	private MenuType menuType;

	public void OnClick()
	{
		SoundManager.PlaySound2D(GameSound.Menu_Switch, 1f);
		MenusManager.Instance().OpenMenu(menuType);
	}
}
