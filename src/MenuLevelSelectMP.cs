/*
 * A Menu whose Start and Update bodies are empty.
 */
using UnityEngine;

public class MenuLevelSelectMP : Menu
{
    void Start () {
        
	}
	
	void Update () {
        
	}
}
