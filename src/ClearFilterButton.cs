using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Attached to the filter-clearing button, but it holds no behaviour.
/// </summary>
public class ClearFilterButton : MonoBehaviour {

    // Use this for initialization
    void Start () {
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}
