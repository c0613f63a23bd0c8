/*
 * A Menu whose Start and Update methods do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuLevelSelectSP : Menu {
    void Start ()
    {
        
	}
	
	void Update ()
    {
	
	}
}
