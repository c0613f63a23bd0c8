/*
 * Each time this object is enabled, it shows the MenuArena singleton if one exists.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ShowMenuArena : MonoBehaviour
{
    void OnEnable()
    {
        if (MenuArena.Instance() != null)
        {
            MenuArena.Instance().Show();
        }
    }
}
