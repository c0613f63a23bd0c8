/*
 * Decides whether to offer a bonus gun before a match and shows the offer. TryShowPerk counts
 * offerInt down. When it reaches zero and a rewarded video is ready, it builds a random gun inside
 * the prompt, centred and scaled to fit between four limit markers. Spending a gem calls
 * RewardWithBonusGun, which stores the gun's descriptor in PlayerPrefs and then calls StartGame.
 * PressedVideo hands off to AdController with the POWER_UP id. A stored descriptor blocks any
 * further prompt. StartGame hides the prompt and opens the next menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PerkPrompt : MonoBehaviour {
	[SerializeField] private GameObject bonusPrompt;
	[SerializeField] private RectTransform bonusPrompt_centerTransform;
	[SerializeField] private RectTransform bonusPrompt_weaponParentTransform;
	[SerializeField] private RectTransform bonusPrompt_scalerTransform;
	[SerializeField] private RectTransform bonusPrompt_leftLimit;
	[SerializeField] private RectTransform bonusPrompt_rightLimit;
	[SerializeField] private RectTransform bonusPrompt_bottomLimit;
	[SerializeField] private RectTransform bonusPrompt_topLimit;
	[SerializeField] private MenuMatchOverMP deathMenu;
	[SerializeField] private GameObject currencyCanvas;

    /// <summary>
    /// Static handle set in Awake; the last instance to wake is the one returned.
    /// </summary>
    public static PerkPrompt perkPrompt;
    private bool inDM = false;
    private Gun.GunDescriptor bonusGunDescriptor;
    private int offerInt = 1;

    private void Awake()
    {
        perkPrompt = this;
        // Random.Range with ints excludes the maximum. Before any match has run, offerInt is 1 or
        // 2, so the first call never offers. Otherwise it is 0 to 2, and an offer can come on the
        // very first call.
        offerInt = (GameController.matchesRun != 0 ? UnityEngine.Random.Range(0, 3) : UnityEngine.Random.Range(1, 3));
    }

    public static PerkPrompt Instance()
    {
        return perkPrompt;
    }

    public void TryShowPerk(bool inDeathMenu = false) {
        inDM = inDeathMenu;

        bool shown;
        // Example: with offerInt 2, the first two calls lower it to 0 and start the game, and the
        // third offers if a video is ready. Without a video, offerInt keeps dropping below zero,
        // so the next call that finds one will offer.
        if (offerInt <= 0 && AdController.Instance().IsRewardedVideoAvailable()) {
            shown = PresentStartBonusPrompt();
            // After any attempt, the next offer is 1 to 3 calls away, even when the prompt
            // declined because a bonus is already stored.
            offerInt = UnityEngine.Random.Range(1, 4);
        } else {
            --offerInt;
            shown = false;
        }

        // When no prompt appeared, the game goes on at once; otherwise StartGame waits for the
        // player's choice.
        if (!shown)
        {
            StartGame();
        }
    }

    public void PressedVideo() {
        AdController.Instance().ShowRewardedVideoAd(AdController.RewardID.POWER_UP);
    }

    public void PressedGems()
    {
        // With no gems, the press is ignored and the prompt stays open.
        if (GameController.numGems < 1) { return; }
        GameController.GetGems(-1);
        SoundManager.PlaySound2D(GameSound.Menu_GemCollect);
        CurrencyUI.Instance().UpdateUI();
        RewardWithBonusGun();
    }

	public bool PresentStartBonusPrompt()
	{
        // This key is written by RewardWithBonusGun, and nothing here removes it.
        if (PlayerPrefs.HasKey("StartBonusDescriptor"))
        {
            return false;
        }

        bonusPrompt.SetActive(true);
        currencyCanvas.SetActive(false);
        AdController.vidOffered = true;

        bonusGunDescriptor = Gun.GenerateBonusDescriptor();

		Gun gun = Gun.CreateFromDescriptor(bonusGunDescriptor);
		// The new gun is not parented yet, so only guns left from earlier prompts are recycled
		// here.
		foreach (Gun g in bonusPrompt_weaponParentTransform.GetComponentsInChildren<Gun>())
		{
			g.Recycle();
		}

		foreach (LaserPointer lp in gun.GetComponentsInChildren<LaserPointer>())
		{
			lp.Hide();
		}

		// The scaler and weapon parent are moved back beside the centre marker and reset to unit
		// scale. Bounds below are then measured at scale 1, and the previous scale factor does not
		// carry over.
		bonusPrompt_scalerTransform.SetParent(bonusPrompt_centerTransform.parent);
		bonusPrompt_scalerTransform.localScale = Vector3.one;
		bonusPrompt_scalerTransform.localPosition = Vector3.zero;
		bonusPrompt_scalerTransform.localRotation = Quaternion.identity;

		bonusPrompt_weaponParentTransform.SetParent(bonusPrompt_centerTransform.parent);
		bonusPrompt_weaponParentTransform.localPosition = Vector3.zero;
		
		gun.transform.SetParent(bonusPrompt_weaponParentTransform);
		gun.transform.localScale = Vector3.one;
		gun.transform.localRotation = Quaternion.identity;
		gun.transform.localPosition = Vector3.zero;

		//do autoscaling and positioning
		List<MeshRenderer> rendererList = new List<MeshRenderer>();
		// Inactive renderers are included here. A renderer is kept if it has no attachment, sits
		// under an active non-magazine attachment, or belongs to the gun's default magazine.
		foreach (MeshRenderer mr in gun.GetComponentsInChildren<MeshRenderer>(true))
		{
			GunAttachment parentAttachment = mr.GetComponentInParent<GunAttachment>();
			if (parentAttachment == null || 
				(parentAttachment.isActiveAndEnabled &&  parentAttachment.type != GunAttachment.Type.MAGAZINE) ||
				(parentAttachment.type == GunAttachment.Type.MAGAZINE &&
				  gun.IsDefaultAttachment(parentAttachment)))
			{
				rendererList.Add(mr);
			}
		}

		Bounds modelBounds = new Bounds();
		bool initBounds = true;

		foreach (MeshRenderer mr in rendererList)
		{
			// A renderer whose own object is inactive is skipped even if it passed the filter
			// above.
			if (!mr.gameObject.activeSelf) { continue; }

			// The box starts from the first active renderer rather than an empty Bounds at the
			// origin, which would stretch it to the origin. If no renderer is active, it stays
			// zero-sized at the origin.
			if (initBounds)
			{
				modelBounds = mr.bounds;
				initBounds = false;
				continue;
			}

			modelBounds.Encapsulate(mr.bounds);
		}
		rendererList.Clear();
		
		
		// Moving the weapon parent by this difference puts the centre of the model's box on the
		// centre marker.
		Vector3 addedOffset = (bonusPrompt_centerTransform.position - modelBounds.center);
		bonusPrompt_weaponParentTransform.position = bonusPrompt_weaponParentTransform.position + addedOffset;

		float maxWidth = bonusPrompt_rightLimit.position.x - bonusPrompt_leftLimit.position.x;
		float maxHeight = bonusPrompt_topLimit.position.y - bonusPrompt_bottomLimit.position.y;

		// The result is the smallest of 1, maxWidth/width and maxHeight/height, so a model is only
		// ever shrunk. Example: a model 4 wide and 3 tall with limits of 2 and 1 gives 0.5 from
		// width. Height is then 1.5, which exceeds 1, so the factor is multiplied by 1/1.5, giving
		// 0.333.
		float objectScalar = 1;

		//restrict maximum width
		if (modelBounds.size.x > maxWidth)
		{
			objectScalar = maxWidth / modelBounds.size.x;
		}

		//then restrict maximum height if necessary
		if (modelBounds.size.y * objectScalar > maxHeight)
		{
			objectScalar *= maxHeight / (modelBounds.size.y * objectScalar);
		}
		
		// Passing true keeps the weapon's world position while it moves under the scaler, and
		// scaling the scaler then resizes it.
		bonusPrompt_weaponParentTransform.SetParent(bonusPrompt_scalerTransform, true);
		bonusPrompt_scalerTransform.localScale = Vector3.one * objectScalar;

        // The gun and all its children are put on the UI layer.
        Util.SetLayerRecursively(gun.gameObject, LayerMask.NameToLayer("UI"));
		return true;
	}

    public void RewardWithBonusGun()
    {
        // Without a generated descriptor, or when the JSON comes out empty, nothing is stored but
        // the game still starts.
        if (bonusGunDescriptor != null)
        {
            string jsonContents = JsonUtility.ToJson(bonusGunDescriptor);
            if (!string.IsNullOrEmpty(jsonContents))
            {
                PlayerPrefs.SetString("StartBonusDescriptor", jsonContents);
            }
        }
        StartGame();
    }

    public void StartGame()
    {
        currencyCanvas.SetActive(true);
        bonusPrompt.SetActive(false);
        
        // Offline from the death menu opens difficulty select, and any other offline call opens
        // game mode select. Online from the death menu replays through the death menu; otherwise
        // game mode select opens.
        if (NetworkManagerWiz.IsInOfflineMode())
        {
            if (inDM)
            {
                DifficultySelect.Instance().Show(true);
            } else
            {
                GameModeSelect.Instance().Show();
            }
        }
        else if (inDM)
        {
            deathMenu.PlayAgain(null, false);
        }
        else
        {
            GameModeSelect.Instance().Show();
        }
    }
}
