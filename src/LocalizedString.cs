/*
 * At start, replaces a sibling UI Text's content with Localizer's string for the serialized id,
 * passing allCaps, and keeps the existing text if the lookup is empty.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LocalizedString : MonoBehaviour
{
    [SerializeField]
    private string id;

    [SerializeField]
    private bool allCaps = true;

    private void Start()
    {
        Text label = base.GetComponent<Text>();
        if (label != null)
        {
            string text = Localizer.String(this.id, this.allCaps, new string[0]);
            if (!string.IsNullOrEmpty(text))
            {
                label.text = text;
            }
        }
    }
}
