/*
 * Turns the object each frame toward the main camera, ignoring height so it stays upright.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour 
{
	void Update()
	{
		if(Camera.main != null) transform.rotation = Quaternion.LookRotation(new Vector3(Camera.main.transform.position.x - transform.position.x, 0.0f, Camera.main.transform.position.z - transform.position.z));
	}
}
