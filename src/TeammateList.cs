/*
 * Shows up to entries.Length teammates, giving each entry an icon colour and the name and dead
 * colours.
 */
using System.Collections.Generic;
using UnityEngine;

public class TeammateList : MonoBehaviour 
{
    [SerializeField]
    private TeammateListEntry[] entries;

    private static TeammateList _instance;

    public static TeammateList Instance { get { return _instance; } }

    void Awake()
    {
        _instance = this;
    }

    // Use this for initialization
    void Start () 
    {
        Debug.Log("Hiding all entries");

        // Every entry starts hidden until Populate fills it.
        foreach(var item in entries)
        {
            item.Hide();
        }
    }
	
	/// <summary>
	/// Fills entries in order and hides those beyond the teammate count. A teammate with no
	/// matching icon colour gets grey. Example: 4 entries, 2 teammates and 1 icon colour give entry
	/// 0 colour 0, entry 1 grey, and entries 2 and 3 hidden.
	/// </summary>
	public void Populate(List<NetworkedPlayer> teammates, Color[] iconColors, Color nameColor, Color deadColor)
    {
        for(int i = 0; i < entries.Length; i++)
        {
            if (i >= teammates.Count)
            {
                entries[i].Hide();
                continue;
            }

            entries[i].Populate(teammates[i], (i < iconColors.Length)? iconColors[i] : Color.grey, nameColor, deadColor);

        }
    }
}
