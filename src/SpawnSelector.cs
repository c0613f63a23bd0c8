/*
 * Lets the player pick a spawn point on a rectangular map panel and shows other players' spawns as
 * markers. The origin, right and top RectTransforms set the panel's axes, and normalized 0..1
 * coordinates are mapped onto them by interpolation. A click is turned into normalized
 * coordinates, snapped by the arena to a walkable spot and sent to NetworkedPlayer. The main
 * marker jumps to the click and then glides to the snapped spot. Awake sets the static Instance
 * for outside callers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class SpawnSelector : MonoBehaviour, IPointerClickHandler
{
	[SerializeField]
    private SpawnMarker[] markers;
    [SerializeField]
    private RectTransform origin;
    [SerializeField]
    private RectTransform top;
    [SerializeField]
    private RectTransform right;
    [SerializeField]
    private RectTransform marker;
    private Vector3 markerTarget = Vector3.zero;
    /// <summary>
    /// Last world position reported for each marker index; SetMarker plays the "Tap" animation only
    /// when this changes.
    /// </summary>
    private Vector3[] markerPositions;

    private static SpawnSelector _instance;

    public static SpawnSelector Instance { get { return _instance; } }

	private void Awake()
	{
		_instance = this;
	}

	// Use this for initialization
	void Start ()
	{
		if(!MatchManager.isInTutorial)
		{
			markerPositions = new Vector3[markers.Length];
			for(int i = 0; i < markerPositions.Length; i++)
			{
				// A far-off starting value, so the first SetMarker call for an index with any
				// other position plays the "Tap" animation.
				markerPositions[i] = Vector3.up * 1000f;
			}
		}
		StartCoroutine(SetSpawnWhenMyPlayerExists());
        AdController.Instance().ShowBannerAd();
    }

    IEnumerator SetSpawnWhenMyPlayerExists()
    {
        // Polls once per frame until the local player exists, because SetSpawn hands the position
        // to NetworkedPlayer.
        while (NetworkedPlayer.myPlayer == null)
            yield return null;

        SetSpawn(new Vector2(UnityEngine.Random.Range(0f,1f), UnityEngine.Random.Range(0f, 1f)));
    }
	
	private void OnDisable() 
	{
        AdController.Instance().HideBannerAd();
    }

    public void SetMainMarkerColor(Color color, string myName)
    {
        marker.GetComponent<SpawnMarker>().Colorize(color, myName);
    }

    public void HideMarker(int index)
    {
        if (index >= markers.Length)
        {
            return;
        }

        if (markers[index].gameObject.activeSelf)
        {
            markers[index].gameObject.SetActive(false);
        }
    }

	public void SetMarker(int index, Vector3 worldPosition, Color color, string playerName)
	{
        if (index >= markers.Length)
        {
            return;
        }

		var normalizedPosition = Arena.Current().WorldPositionToNormalizedPosition(worldPosition);

		markers[index].Colorize(color, playerName);

		// Places x along the origin-to-right edge and y along the origin-to-top edge; for example,
		// x 0.5 and y 0.25 land halfway along and a quarter up.
		markers[index].GetComponent<RectTransform>().localPosition = origin.localPosition + Vector3.Lerp(new Vector3(0,0,0), right.localPosition - origin.localPosition, normalizedPosition.x) + Vector3.Lerp(new Vector3(0,0,0), top.localPosition - origin.localPosition, normalizedPosition.y);

		if (markerPositions[index] != worldPosition)
		{
			markers[index].GetComponent<Animator>().SetTrigger("Tap");
		}

		markerPositions[index] = worldPosition;

        if (!markers[index].gameObject.activeSelf)
        {
            markers[index].gameObject.SetActive(true);
        }

	}

	public void OnPointerClick(PointerEventData eventData)
	{
        Vector2 pos = NormalizedPosition(eventData.pressPosition);
			
		SetSpawn(pos);

        marker.GetComponent<Animator>().SetTrigger("Tap");

        SoundManager.PlaySound2D(GameSound.Gameplay_Player_Spawn);
	}

	private void SetSpawn(Vector2 normalizedPosition)
	{
		Vector2 normalizedWalkablePosition;
		
		// The arena returns the walkable world position sent to the network and writes its
		// normalized form into normalizedWalkablePosition.
		NetworkedPlayer.SetMySpawnPosition(Arena.Current().NormalizedPositionToWalkablePosition(normalizedPosition, out normalizedWalkablePosition, true));

		markerTarget = origin.localPosition + Vector3.Lerp(new Vector3(0,0,0), right.localPosition - origin.localPosition, normalizedWalkablePosition.x) + Vector3.Lerp(new Vector3(0,0,0), top.localPosition - origin.localPosition, normalizedWalkablePosition.y);
        // The marker first jumps to the raw point, and Update then slides it to markerTarget, so
        // the snap is visible.
        marker.localPosition = origin.localPosition + Vector3.Lerp(new Vector3(0, 0, 0), right.localPosition - origin.localPosition, normalizedPosition.x) + Vector3.Lerp(new Vector3(0, 0, 0), top.localPosition - origin.localPosition, normalizedPosition.y);
        
		if (!marker.gameObject.activeSelf)
        {
            marker.gameObject.SetActive(true);
        }
	}

	/// <summary>
	/// Projects the point onto both panel axes and divides each projection length by that axis
	/// length. Example: with origin (100,100), right (300,100), top (100,300) and a press at
	/// (200,150), the result is (100/200, 50/200) = (0.5, 0.25).
	/// </summary>
	private Vector2 NormalizedPosition(Vector2 screenPoint)
	{
        Vector2 originPoint = new Vector2(origin.position.x, origin.position.y);
        Vector2 topPoint = new Vector2(top.position.x, top.position.y);
        Vector2 rightPoint = new Vector2(right.position.x, right.position.y);

        var projectionOnX = Vector3.Project(screenPoint - originPoint, rightPoint - originPoint);
        var projectionOnY = Vector3.Project(screenPoint - originPoint, topPoint - originPoint);

        return new Vector2(projectionOnX.magnitude / Vector3.Distance(originPoint, rightPoint), projectionOnY.magnitude / Vector3.Distance(originPoint, topPoint));
	}

	// Update is called once per frame
	void Update ()
	{
		if (marker.localPosition != markerTarget)
		{
			// Each frame covers a fraction 10 × deltaTime of the remaining distance (about a sixth
			// at 60 fps), so the marker eases in.
			marker.localPosition = Vector3.Lerp(marker.localPosition, markerTarget, 10 * Time.deltaTime);
		}
           
	}
}
