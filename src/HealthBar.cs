/*
 * Shows a floating name tag and health bar above a networked player. Start caches the game camera
 * and launches SetNameTag, which waits for a parent NetworkedPlayer and then picks one of three
 * display modes: AI, remote human or local human. After the tag is set up, any team data from
 * MarkAsTeamMember is applied, whichever of the two calls comes first. Each frame, Update turns
 * the tag to match the camera and refreshes the bar fills and the low-health blink. It also culls
 * the whole tag through PlayAreaWall and fades the health group by distance to the local player.
 * In non-solo matches, once the local player has spawned and died, every bar is revealed for the
 * rest of the match.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HealthBar : Photon.PunBehaviour
{
    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    private CanvasGroup healthCanvasGroup;

    [SerializeField]
    private Image healthBar;

    [SerializeField]
    private Image healthBarTarget;

    [SerializeField]
    private Image healthBarBackground;

    [SerializeField]
    private NetworkedPlayer networkedPlayer;

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private AnimationCurve proximityCurve;

    [SerializeField]
    private Text playerName;

    [SerializeField]
    private Image teammateIcon;

    [SerializeField]
    private Text teammateNumber;

    private GameObject camera;

    private float defaultWidth;

    private bool blinking;

    /// <summary>
    /// A value of -1 marks a non-teammate; SetUpTeam acts only on numbers of 1 or more.
    /// </summary>
    private int teamMemberNumber = -1;

    private bool proximityFade;

    /// <summary>
    /// Distance in world units at or below which a proximity-faded health group targets full alpha.
    /// </summary>
    private const float minProximity = 3f;

    /// <summary>
    /// Distance at or beyond which the fade target is zero; between 3 and 7.5 the value comes from
    /// proximityCurve.
    /// </summary>
    private const float maxProximity = 7.5f;

    private Color teamMemberColor;

    private bool isTagSetUp;

    /// <summary>
    /// Time.time of the next play-area cull test, pushed forward by a random interval after each
    /// test.
    /// </summary>
    private float nextArCullCheck;

    /// <summary>
    /// Eased alpha actually applied to healthCanvasGroup; it moves toward proximityAlphaTarget
    /// every frame.
    /// </summary>
    private float proximityAlpha;

    private float proximityAlphaTarget;

    private float nextProximityCheck;

    private float proximity;

    private bool showAll;

    /// <summary>
    /// Stores the team data first, so a call made before SetNameTag finishes is not lost:
    /// SetNameTag calls SetUpTeam itself once isTagSetUp is true.
    /// </summary>
    public void MarkAsTeamMember(int memberNumber, Color memberColor)
    {
        this.teamMemberNumber = memberNumber;
        this.teamMemberColor = memberColor;

        if (this.isTagSetUp)
        {
            this.SetUpTeam();
        }
    }

    /// <summary>
    /// Runs after the mode chosen in SetNameTag and overrides it for teammates: proximity fading is
    /// turned off, all bar images are re-enabled, and the coloured icon and number are shown.
    /// </summary>
    private void SetUpTeam()
    {
        if (this.teamMemberNumber >= 1)
        {
            this.playerName.color = new Color32(204, 255, 255, 255);

            this.proximityFade = false;

            this.healthBar.enabled = true;
            this.healthBarTarget.enabled = true;
            this.healthBarBackground.enabled = true;

            this.healthBar.gameObject.SetActive(true);
            this.healthBarBackground.gameObject.SetActive(true);

            this.teammateIcon.color = this.teamMemberColor;
            this.teammateNumber.text = this.teamMemberNumber.ToString();
            this.teammateIcon.gameObject.SetActive(true);

            this.healthCanvasGroup.alpha = 1;
        }
    }

    private void Start()
    {
        if (GameCamera.Instance() != null)
        {
            this.camera = GameCamera.Instance().gameObject;
        }

        this.defaultWidth = this.healthCanvasGroup.transform.localScale.x;

        StartCoroutine(this.SetNameTag());
    }

    public void LowHealthDing()
    {
    }

    public void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        StartCoroutine(this.SetNameTag());
    }

    /// <summary>
    /// Polls every 3 seconds until a NetworkedPlayer exists in the parents; for an AI player it
    /// also polls until fakeName is non-empty. OnMasterClientSwitched starts this again, so the
    /// mode is re-derived then.
    /// </summary>
    private IEnumerator SetNameTag()
    {
        while (this.gameObject.GetComponentInParent<NetworkedPlayer>() == null)
        {
            yield return new WaitForSeconds(3);
        }

        this.networkedPlayer = this.gameObject.GetComponentInParent<NetworkedPlayer>();

        if (this.networkedPlayer != null)
        {
            if (this.networkedPlayer is AIPlayer)
            {
                AIPlayer ai = (AIPlayer)this.networkedPlayer;
                while (string.IsNullOrEmpty(ai.fakeName))
                {
                    yield return new WaitForSeconds(3);
                }

                this.playerName.text = ai.fakeName;
                this.healthBarTarget.gameObject.SetActive(false);

                // Raises the tag to height 3.55 in the parent's local space, keeping x and z.
                Vector3 pos = this.transform.localPosition;
                this.transform.localPosition = new Vector3(pos.x, 3.55f, pos.z);
                this.proximityFade = true;

                this.healthBar.enabled = false;
                this.healthBarTarget.enabled = false;
                this.healthBarBackground.enabled = false;
            }
            else
            {
                // Each link of the owner chain is checked; if any is missing the name stays empty,
                // and IsReady then reports false.
                if (this.networkedPlayer != null && this.networkedPlayer.photonView != null && this.networkedPlayer.photonView.owner != null && !string.IsNullOrEmpty(this.networkedPlayer.photonView.owner.name))
                {
                    this.playerName.text = this.networkedPlayer.photonView.owner.name;
                }
                else
                {
                    this.playerName.text = string.Empty;
                }

                // Remote humans get the same treatment as AI: the target bar is hidden, the bar
                // images are off and proximity fading is on.
                if (!this.networkedPlayer.photonView.isMine)
                {
                    this.healthBarTarget.gameObject.SetActive(false);

                    Vector3 pos = this.transform.localPosition;
                    this.transform.localPosition = new Vector3(pos.x, 3.55f, pos.z);
                    this.playerName.color = Color.white;
                    this.proximityFade = true;

                    this.healthBar.enabled = false;
                    this.healthBarTarget.enabled = false;
                    this.healthBarBackground.enabled = false;
                }
                else
                {
                    Vector3 pos = this.transform.localPosition;
                    this.transform.localPosition = new Vector3(pos.x, 3.55f, pos.z);
                    this.playerName.color = new Color32(204, 255, 255, 255);
                    this.proximityFade = false;
                }
            }
            // Set before SetUpTeam so later MarkAsTeamMember calls apply team styling immediately.
            this.isTagSetUp = true;
            this.SetUpTeam();
        }
    }

    private void Update()
    {
        // The camera may not exist yet in Start, so it is looked up again until found; without it
        // the tag is not updated.
        if (this.camera == null && GameCamera.Instance() != null)
        {
            this.camera = GameCamera.Instance().gameObject;
        }

        if (this.camera == null)
        {
            return;
        }

        if (this.networkedPlayer == null || !this.networkedPlayer.IsAlive())
        {
            // Checking alpha first means Hide runs once, not every frame, while the player is
            // missing or dead.
            if (this.canvasGroup.alpha != 0)
            {
                this.Hide();
            }
        }
        else
        {
            // Matches the camera's facing direction instead of pointing at the camera's position,
            // so every tag stays parallel to the view plane.
            this.transform.rotation = Quaternion.LookRotation(this.camera.transform.forward, Vector3.up);

            if (this.healthBar != null)
            {
                this.healthBar.fillAmount = this.networkedPlayer.health / this.networkedPlayer.maxHealth;
            }

            if (this.healthBarTarget != null && this.healthBarTarget.gameObject.activeSelf)
            {
                this.healthBarTarget.fillAmount = this.networkedPlayer.healthTarget / this.networkedPlayer.maxHealth;
            }

            // Compares the health value itself against 0.25. The blinking flag makes the animator
            // parameter change only on transitions into or out of this range.
            if (this.networkedPlayer.health <= 0.25f)
            {
                if (!this.blinking)
                {
                    this.blinking = true;
                    if (this.animator != null)
                    {
                        this.animator.SetBool("blink", true);
                    }
                }
            }
            else if (this.blinking)
            {
                this.blinking = false;
                if (this.animator != null)
                {
                    this.animator.SetBool("blink", false);
                }
            }

            if(Time.time >= nextArCullCheck)
            {
                // Sets the whole tag to fully visible or invisible; the random 0.1 to 0.4 second
                // interval spreads these tests across tags.
                this.canvasGroup.alpha = PlayAreaWall.Instance().ArCullTest(this.transform.position) ? 1 : 0;
                this.nextArCullCheck = Time.time + Random.Range(0.1f, 0.4f);
            }

            // Once showAll is set it is never cleared, so fading stops for the rest of the match.
            if (this.showAll)
                return;

            if(MatchManager.Instance().gameType != GameType.SOLO)
            {
                // After showAll is set, the proximity fade below no longer runs, so the alpha
                // stays at 1.
                if (NetworkedPlayer.myPlayer != null && NetworkedPlayer.myPlayer.hasSpawned && !NetworkedPlayer.myPlayer.IsAlive())
                {
                    this.healthCanvasGroup.alpha = 1;
                    this.healthBar.enabled = true;
                    this.healthBarBackground.enabled = true;
                    this.showAll = true;
                    return;
                }
            }

            if (this.proximityFade)
            {
                // Distance is sampled about every 0.05 to 0.06 seconds; between samples the alpha
                // keeps easing toward the last target.
                if (Time.time >= this.nextProximityCheck)
                {
                    if(NetworkedPlayer.myPlayer != null)
                    {
                        this.proximity = Vector3.Distance(this.transform.position, NetworkedPlayer.myPlayer.transform.position);
                        if (this.proximity <= minProximity)
                        {
                            this.proximityAlphaTarget = 1;
                        }
                        else if (this.proximity >= maxProximity)
                        {
                            this.proximityAlphaTarget = 0;
                        }
                        else
                        {
                            // Example: a distance of 5.25 gives InverseLerp 0.5, so the target is
                            // the curve's value at 0.5.
                            this.proximityAlphaTarget = this.proximityCurve.Evaluate(Mathf.InverseLerp(minProximity, maxProximity, this.proximity));
                        }
                    }
                    else
                    {
                        // With no local player the health group fades out.
                        this.proximityAlphaTarget = 0;
                    }

                    this.nextProximityCheck = Time.time + Random.Range(0.05f, 0.06f);
                }

                // Moves a fraction of 5 times deltaTime of the remaining gap; at 60 frames per
                // second that is about 8% per frame.
                this.proximityAlpha = Mathf.Lerp(this.proximityAlpha, this.proximityAlphaTarget, 5 * Time.deltaTime);
                this.healthCanvasGroup.alpha = this.proximityAlpha;
            }
        }
    }

    public void Hide()
    {
        this.canvasGroup.alpha = 0;
    }

    public void Show()
    {
        this.canvasGroup.alpha = 1;
    }

    /// <summary>
    /// True once SetNameTag has written a non-empty name.
    /// </summary>
    public bool IsReady()
    {
        return !string.IsNullOrEmpty(this.playerName.text);
    }

    public void IncreaseMaxHealth(float maxHealth)
    {
    }
}
