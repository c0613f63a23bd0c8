/*
 * Singleton holding a fixed set of edge markers. SetUp activates one marker per player index, and
 * Update rotates the markers' draw order.
 */
using UnityEngine;

public class EdgeMarkerController : MonoBehaviour 
{
	[SerializeField]
	EdgeMarker[] markers;

	static EdgeMarkerController _instance;
	public static EdgeMarkerController Instance
	{
		get
		{
			return _instance;
		}
	}

	void Awake()
	{
		_instance = this;
	}

	float nextOrderSwap;
	void Update()
	{
		// Every half second the first child moves to last, so overlapping markers take turns
		// drawing on top.
		if(Time.time > nextOrderSwap)
		{
			transform.GetChild(0).SetAsLastSibling();
			nextOrderSwap = Time.time + 0.5f;
		}
	}

	public void SetUp(NetworkedPlayer player, int index, Color color)
	{
		if(player == null || index >= markers.Length) return;
		markers[index].gameObject.SetActive(true);
		markers[index].SetUp(player, color);
	}
}
