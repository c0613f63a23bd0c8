/*
 * Base for persistent menu screens: OpenMenu and CloseMenu switch menuObj on and off. When the app
 * regains focus or resumes, a deep-link check can add a friend from an invite and open
 * matchmaking. Subclasses set menuType and menuObj in the inspector.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class Menu : MonoBehaviour
{
    public MenuType menuType;

    public GameObject menuObj;

    private bool firstProcessDone;

    protected virtual void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public virtual void OpenMenu()
    {
        menuObj.SetActive(true);
        // If another sleep timeout is in force, opening a menu restores the system setting.
        if (Screen.sleepTimeout != SleepTimeout.SystemSetting)
        {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    public virtual void CloseMenu()
    {
        menuObj.SetActive(false);
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            StartCoroutine(ProcessDeepLink());
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            StartCoroutine(ProcessDeepLink());
        }
    }

    protected IEnumerator ProcessDeepLink(bool first = false)
    {
        // Focus and resume events are ignored until one call passes first=true; after that, every
        // call goes on.
        if (!firstProcessDone)
        {
            if (!first)
            {
                yield break;
            }
            firstProcessDone = true;
        }
        // After a one-second wait, the invite is handled only by a menu whose menuObj is still
        // active.
        yield return new WaitForSeconds(1f);
        if (!menuObj.activeSelf)
        {
            yield break;
        }
        string groupId = null;
        string friendId = null;
        if (GameController.ParseFriendInvite(out groupId, out friendId))
        {
            NetworkManagerWiz.Instance().AddFriend(groupId, friendId);
            // MenuStart is already the start menu, so only other menus switch to START before
            // matchmaking opens.
            if (!(this is MenuStart))
            {
                MenusManager.Instance().OpenMenu(MenuType.START);
            }
            MenusManager.Instance().OpenMatchmakingMenu();
        }
        else
        {
            yield break;
        }
    }
}
