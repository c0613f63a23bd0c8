/*
 * On enable, removes its GameObject once the didTutorial preference key exists.
 */
using UnityEngine;

public class DestroyIfDoneTutorial : MonoBehaviour
{
    void OnEnable ()
    {
		if (PlayerPrefs.HasKey("didTutorial"))
        {
            Destroy(gameObject);
        }	
	}
}
