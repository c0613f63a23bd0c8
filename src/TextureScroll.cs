/*
 * Each frame, scrolls the main texture of every Renderer under this object by the set speeds.
 */
using UnityEngine;

public class TextureScroll : MonoBehaviour 
{
	[SerializeField] private float verticalSpeed;
	[SerializeField] private float horizontalSpeed = 1;
	
	void Update ()
	{
		Renderer[] rends = GetComponentsInChildren<Renderer>();

		foreach (var rend in rends)
		{
			// Renderer.material gives each renderer its own material instance, so the offset is
			// not shared through the shared material.
			rend.material.mainTextureOffset = rend.material.mainTextureOffset + new Vector2 (horizontalSpeed * Time.deltaTime, verticalSpeed * Time.deltaTime);
		}
	}
}
