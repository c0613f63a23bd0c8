/*
 * Builds scoreboard rows by cloning this entry as a sibling, copying the source row's local
 * position and scale and the player or AI view id from a ScoreboardEntry. Each clone is activated
 * and then refreshed.
 */
using UnityEngine;
using UnityEngine.UI;

public class MatchInfoEntry : MonoBehaviour 
{
    [SerializeField]
    Transform visualTransform;

    [SerializeField]
    Text nameText;

    [SerializeField]
    Text killsText;

    [SerializeField]
    Text deathsText;

    [SerializeField]
    Text aiText;

    [SerializeField]
    Text pingText;

    public PhotonPlayer player;
    public int aiPhotonViewId;

	public MatchInfoEntry MakeCopy(ScoreboardEntry se)
	{
		// Instantiate copies the whole GameObject, including children and serialized Text
		// references, but the clone starts unparented, so it is reparented next.
		MatchInfoEntry e = Instantiate(gameObject).GetComponent<MatchInfoEntry>();
		e.transform.SetParent(transform.parent);
		e.transform.localPosition = transform.localPosition;
		e.transform.localScale = transform.localScale;
		e.gameObject.SetActive(true);

		e.player = se.player;
		e.aiPhotonViewId = se.aiPhotonViewId;
		e.RefreshVisuals();

		return e;
	}

    public void RefreshVisuals()
    {
    }

    /// <summary>
    /// Stops at a null object and sets the layer depth-first on every descendant.
    /// </summary>
    void SetLayerRecursively( GameObject obj, int newLayer )
    {
        if ( null == obj )
        {
            return;
        }

        obj.layer = newLayer;

        foreach ( Transform child in obj.transform )
        {
            if ( null == child )
            {
                continue;
            }
            SetLayerRecursively( child.gameObject, newLayer );
        }
    }
}
