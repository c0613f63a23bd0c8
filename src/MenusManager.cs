/*
 * Keeps one persistent manager that opens the Menu matching a MenuType and closes the rest, with
 * MenuType.COUNT meaning no menu is open. OpenMenu records the previous type in the static
 * lastMenu, and CloseAllMenus closes every menu and resets to COUNT. The Prepare methods choose
 * which menu TransitionFromStartMenu opens later.
 */
using UnityEngine;
using UnityEngine.UI;

public enum MenuType {
  START,
  MORE,
  CHARACTER,
  COUNT,
  FRIENDS,
  SETTINGS,
  EULA
}

public class MenusManager : MonoBehaviour {
  private static MenusManager instance;

  public GameObject menuLight;

  private MenuType curMenu = MenuType.COUNT;

  public Menu[] menus = new Menu[7];

  private void Awake() {
    DontDestroyOnLoad(gameObject);
    instance = this;
  }

  private void Start() {
    OpenMenu(MenuType.START);
  }

  public static MenusManager Instance() {
    return instance;
  }

  /// <summary>
  /// Reopening the current type does nothing; every entry in menus must be assigned, since each one
  /// is dereferenced.
  /// </summary>
  public void OpenMenu(MenuType menuType) {
    if (menuType == curMenu)
      return;

    lastMenu = curMenu;
    curMenu = menuType;
    foreach (var m in menus) {
      if (m.menuType == menuType) {
        m.OpenMenu();
      } else {
        m.CloseMenu();
      }
    }

    menuLight.SetActive(true);
  }

  public void CloseAllMenus() {
    foreach (var m in menus) {
      m.CloseMenu();
    }
    SoundManager.StopMenuMusic();
    curMenu = MenuType.COUNT;
    menuLight.SetActive(false);
    MenuArena.Instance().Hide();
  }

  public MenuType GetCurMenuType() {
    return curMenu;
  }

  public static MenuType lastMenu = MenuType.COUNT;

  private MenuType transitionMenuType = MenuType.CHARACTER;

  public void PrepareCharacterMenuTransition()
  {
    transitionMenuType = MenuType.CHARACTER;
  }

  public void PrepareFriendsMenuTransition()
  {
    transitionMenuType = MenuType.FRIENDS;
  }

  public void TransitionFromStartMenu()
  {
    OpenMenu(transitionMenuType);
  }

  [SerializeField]
  private GameObject matchmakingPanelObj;
  public void OpenMatchmakingMenu()
  {
    matchmakingPanelObj.SetActive(true);
  }
}
