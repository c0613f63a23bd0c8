/*
 * Holds a serialized Text reference, and its OnEnable handler does nothing.
 */
using UnityEngine;
using UnityEngine.UI;


public class StatsText : MonoBehaviour 
{
	[SerializeField] private Text text;

	void OnEnable ()
	{
		
	}
	
	
}
