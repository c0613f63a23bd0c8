/*
 * Forwards a single call to the match-over menu: first the results menu, then its sound.
 */
using UnityEngine;

public class DoResultsShim : MonoBehaviour
{
    [SerializeField] private MenuMatchOverMP menu;

    public void DoResults()
    {
        menu.DoResultsMenu();
        menu.ResultsSound();
    }
}
