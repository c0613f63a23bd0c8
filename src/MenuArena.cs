/*
 * Keeps the arena object alive across scene loads as a static instance set by the latest Awake;
 * Show and Hide toggle its active state.
 */
using UnityEngine;
using ExitGames.Client.Photon;

public class MenuArena : MonoBehaviour 
{
    private static MenuArena _instance;

    public static MenuArena Instance()
    {
        return _instance;
    }

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        _instance = this;
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

}
