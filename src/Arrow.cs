/*
 * Points a 3D arrow at whichever zone the local player is outside of, reading zone centres, radii
 * and active flags from PlayAreaWall's static state each LateUpdate. The play zone is tested
 * first, so it wins over the safe zone; if the player is inside every active zone, or there is no
 * local player, the arrow hides. Message text and the material's flash flag change only on mode
 * transitions, tracked through lastMode. In AR mode the arrow floats above the player, while
 * otherwise it keeps the screen spot cached in Awake, which FixScreenPositioning restores.
 */
using UnityEngine;
using UnityEngine.UI;

public class Arrow : MonoBehaviour
{
    [SerializeField]
    private Text arrowMessageText;
    [SerializeField]
    private GameObject visual;
    [SerializeField]
    private Material pointerMat;

    public enum Mode
    {
        OFF,
        SAFE,
        PLAY,
    }
    Vector3 targetPoint;
    float targetRadius;
    Mode mode = Mode.OFF;

    Vector3 desiredScreenPoint;
    float desiredScreenDist;

    static Arrow _instance;
    void Awake()
    {
        _instance = this;

        //cache the screenspace details
        desiredScreenPoint = Camera.main.WorldToScreenPoint(transform.position);
        // The camera distance is kept so FixScreenPositioning can put the arrow back at the same
        // screen spot and depth after a resize.
        desiredScreenDist = Vector3.Distance(Camera.main.transform.position, transform.position);
    }
    public static Arrow Instance()
    {
        return _instance;
    }
    /// <summary>
    /// Outside AR mode, re-casts the cached screen point at the cached depth, so the arrow keeps
    /// its screen spot after the screen size changes.
    /// </summary>
    public void FixScreenPositioning()
    {
        if (!GameController.arMode)
        {
            //reposition this, to account for change in screen size
            transform.position = Camera.main.ScreenPointToRay(desiredScreenPoint).GetPoint(desiredScreenDist);
        }
    }
    void Start()
    {
        visual.SetActive(false);
        arrowMessageText.text = string.Empty;

        pointerMat.SetInt("_Flash", 0);

    }
    Vector3 targetVector;
    /// <summary>
    /// Starts as OFF, the enum's first value, so a first frame in OFF counts as no transition.
    /// </summary>
    Mode lastMode;
    void LateUpdate()
    {
        if (NetworkedPlayer.myPlayer == null)
        {
            mode = Mode.OFF;
        }
        else
        {
            //desired facing direction
            //point at the offscreen zone, or the zone we're NOT in
            //either the safezone OR the playzone (but not both)
            bool foundZone = false;
            // Setting targetPoint.y to the player's height makes the test horizontal: centre
            // (0,5,0), player (3,0,4) and radius 4 give a vector (-3,0,-4) of length 5, which is
            // above 4, so the mode is PLAY.
            if (PlayAreaWall.playZoneActive && PlayAreaWall.playZoneRadius > 0)
            {
                targetPoint = PlayAreaWall.playZoneCenter;
                targetPoint.y = NetworkedPlayer.myPlayer.transform.position.y;
                targetRadius = PlayAreaWall.playZoneRadius;
                targetVector = targetPoint - NetworkedPlayer.myPlayer.transform.position;
                if (targetVector.magnitude > targetRadius)
                {
                    mode = Mode.PLAY;
                    foundZone = true;
                }
            }
            // Reached only when the player is inside the play zone or it is inactive, and this
            // overwrites the target left by the play-zone test.
            if (!foundZone && (PlayAreaWall.safeZoneActive && PlayAreaWall.safeZoneRadius > 0))
            {
                targetPoint = PlayAreaWall.safeZoneCenter;
                targetPoint.y = NetworkedPlayer.myPlayer.transform.position.y;
                targetRadius = PlayAreaWall.safeZoneRadius;
                targetVector = targetPoint - NetworkedPlayer.myPlayer.transform.position;
                if (targetVector.magnitude > targetRadius)
                {
                    mode = Mode.SAFE;
                    foundZone = true;
                }
            }
            if (!foundZone)
            {
                mode = Mode.OFF;
            }
        }

        switch (mode)
        {
            case Mode.OFF:
                if(visual.activeSelf)
                    visual.SetActive(false);
                // Text and flash are set only when the mode differs from last frame; OFF and PLAY
                // set flash to 1 and SAFE sets it to 0.
                if (mode != lastMode)
                {
                    arrowMessageText.text = string.Empty;
                    pointerMat.SetInt("_Flash", 1);
                }
                break;
            case Mode.PLAY:
                if (!visual.activeSelf)
                    visual.SetActive(true);
                if (mode != lastMode)
                {
                    arrowMessageText.text = string.Empty;
                    pointerMat.SetInt("_Flash", 1);
                }
                break;
            case Mode.SAFE:
                if (!visual.activeSelf)
                    visual.SetActive(true);
                if (mode != lastMode)
                {
                    arrowMessageText.text = string.Empty;
                    pointerMat.SetInt("_Flash", 0);
                }
                break;
            default:
                break;
        }
        // Returning here keeps the code below from reading myPlayer, which is null whenever the
        // mode was forced to OFF.
        if (mode == Mode.OFF)
        {
            lastMode = mode;
            return;
        }

        if (GameController.arMode)
        {
            // Player at the origin with targetVector (3,0,4) puts the arrow at (1.8,2,2.4), two
            // units up and three along the target direction.
            transform.position = NetworkedPlayer.myPlayer.transform.position + Vector3.up * 2f + targetVector.normalized * 3f;
        }


        // targetVector has no vertical part, so the arrow stays level while turning toward the
        // zone.
        transform.rotation = Quaternion.LookRotation(targetVector, Vector3.up);

        lastMode = mode;
    }
}
