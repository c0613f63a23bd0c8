using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-match minimap: one coloured icon per teammate, placed on the map image from the
/// teammate's arena position. A teammate that is not alive (not yet landed, or dead) keeps its
/// last place in the dead colour.
/// </summary>
public class MiniMap : MonoBehaviour
{
	[SerializeField]
	private RectTransform origin;
	[SerializeField]
	private RectTransform right;
	[SerializeField]
	private RectTransform top;
	[SerializeField]
	private Image[] teammateIcons = new Image[0];
	[SerializeField]
	private Color deadColor = Color.grey;

	private static MiniMap instance;

	private List<NetworkedPlayer> teammates = new List<NetworkedPlayer>();
	private Color[] iconColors = new Color[0];

	public static MiniMap Instance()
	{
		return instance;
	}

	void Awake()
	{
		instance = this;
		foreach (Image icon in teammateIcons)
		{
			icon.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Icons fill in teammate order; teammates beyond the icon count are not shown, and a teammate
	/// without a matching colour gets grey.
	/// </summary>
	public void SetTeammates(List<NetworkedPlayer> teammates, Color[] iconColors)
	{
		this.teammates = teammates;
		this.iconColors = iconColors;

		for (int i = 0; i < teammateIcons.Length; i++)
		{
			bool used = i < teammates.Count && teammates[i] != null;
			teammateIcons[i].gameObject.SetActive(used);
		}
	}

	void Update()
	{
		if (Arena.Current() == null)
		{
			return;
		}

		for (int i = 0; i < teammateIcons.Length && i < teammates.Count; i++)
		{
			NetworkedPlayer teammate = teammates[i];
			if (teammate == null || !teammate.IsAlive())
			{
				teammateIcons[i].color = deadColor;
				continue;
			}

			teammateIcons[i].color = (i < iconColors.Length) ? iconColors[i] : Color.grey;
			Vector2 normalizedPosition = Arena.Current().WorldPositionToNormalizedPosition(teammate.transform.position);
			teammateIcons[i].transform.localPosition = origin.localPosition + Vector3.Lerp(Vector3.zero, right.localPosition - origin.localPosition, normalizedPosition.x) + Vector3.Lerp(Vector3.zero, top.localPosition - origin.localPosition, normalizedPosition.y);
		}
	}
}
