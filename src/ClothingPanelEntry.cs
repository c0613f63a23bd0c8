/*
 * One tile of the clothing panel: shows a small 3D preview of a clothing item's world model inside
 * the UI, its lock state and a tint, and handles taps. Populate creates the clothing prefab,
 * copies its world model under a scaler, centers it on its mesh bounds, scales and rotates it,
 * then recycles the prefab. Update hides the tile's visuals once it scrolls far from the scroll
 * view's center. Unlock records the unlock and reruns Populate with the stored index.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering;

public class ClothingPanelEntry : MonoBehaviour {

    [SerializeField]
    private float scalingFactor = 1;
    [SerializeField]
    private GameObject lockObject;
    [SerializeField]
    private Text lockText;
    [SerializeField]
    private ClothingPanel clothingPanel;
    [SerializeField]
    private GameObject selectedImage;
    [SerializeField]
    private RectTransform scrollRect;
    [SerializeField]
    private GameObject contents;
    [SerializeField]
    private Image mainImage;
    [SerializeField]
    private RectTransform centerTransform;
    [SerializeField]
    private RectTransform clothingParentTransform;
    [SerializeField]
    private RectTransform scalerTransform;
    [SerializeField]
    private RectTransform leftLimit;
    [SerializeField]
    private RectTransform rightLimit;
    [SerializeField]
    private RectTransform bottomLimit;
    [SerializeField]
    private RectTransform topLimit;
    /// <summary>
    /// Euler angles applied to the scaler as the last step of Populate, so the preview turns around
    /// its centered model.
    /// </summary>
    [SerializeField]
    private Vector3 itemRotation;
    [SerializeField]
    private Image rarityBackground;
    [SerializeField]
    private Image rarityForeground;
    /// <summary>
    /// Indexed by the rarity's integer value; a rarity past the array's end keeps the current tint.
    /// </summary>
    [SerializeField]
    private Color[] rarityColors;

    [SerializeField]
    private GameObject locked_facebook;
    [SerializeField]
    private GameObject locked_twitter;
    [SerializeField]
    private GameObject locked_rate;
    [SerializeField]
    private GameObject locked_youtube;
    [SerializeField]
    private GameObject locked_share;

    [SerializeField]
    private GameObject border;
  
    [HideInInspector]
    public string id = string.Empty;
    private Image lockIconImage;
    private Clothing.UnlockType unlockType;
    private Clothing.Type type;
    private bool locked = false;
    private int index;

    /// <summary>
    /// World y at the last visibility check; Update skips the check until the tile has moved more
    /// than 0.1 units.
    /// </summary>
    private float lastY;

    private bool shouldShow = false;

    // Update is called once per frame
    void Update() {
        if (Mathf.Abs(lastY - transform.position.y) > 0.1f) {
            // Visible while the tile's point lies within 70 percent of the scroll rect's height
            // from the rect's pivot; e.g. a rect 500 high shows tiles up to 350 units above or
            // below it.
            shouldShow = Mathf.Abs(scrollRect.InverseTransformPoint(transform.position).y) <= scrollRect.rect.height *0.7f;
            // Only writes when visibility flips, not on every move.
            if (shouldShow != (contents.activeSelf)) {
                contents.SetActive(shouldShow);
                mainImage.enabled = shouldShow;
                centerTransform.gameObject.SetActive(shouldShow);
                border.SetActive(shouldShow);
            }
            lastY = transform.position.y;
        }
    }

    public void Populate(string clothingId, int index) {
        // Looked up once by the child name LockIcon; if none is found it stays null and every
        // lock-icon step is skipped.
        if (lockIconImage == null) {
            Transform[] childs = lockObject.GetComponentsInChildren<Transform>();
            foreach (Transform child in childs) {
                if (string.Equals(child.name, "LockIcon")) {
                    lockIconImage = child.GetComponent<Image>();
                    break;
                }
            }
        }

        this.index = index;
        GameObject clothingGo = PrefabFactory.Instance().CreateClothingPrefab(clothingId);
        // Without a prefab the tile destroys itself, although the panel's totalIndices still
        // counts it.
        if (clothingGo == null) {
            GameObject.Destroy(gameObject);
            return;
        }
        Clothing clothing = clothingGo.GetComponent<Clothing>();
        // The created prefab goes back to the pool before the tile is destroyed.
        if (clothing == null || clothing.worldModel == null) {
            ObjectPoolManager.DestroyPooled(clothingGo);
            GameObject.Destroy(gameObject);
            return;
        }
        // A repeated Populate (after Unlock) replaces the model copy made before.
        foreach (Transform oldImage in clothingParentTransform) {
            GameObject.Destroy(oldImage.gameObject);
        }
        GameObject goImage = GameObject.Instantiate(clothing.worldModel);
        // The scaler is reset to unit scale under the center so the bounds measured next are
        // unscaled.
        scalerTransform.SetParent(centerTransform);
        scalerTransform.localScale = Vector3.one;
        scalerTransform.localPosition = Vector3.zero;
        scalerTransform.localRotation = Quaternion.identity;

        // The clothing parent moves beside the center for now, so the model's offset is found
        // without the scaler's scale.
        clothingParentTransform.SetParent(centerTransform.parent);
        clothingParentTransform.localPosition = Vector3.zero;

        goImage.transform.SetParent(clothingParentTransform);
        goImage.transform.localPosition = Vector3.zero;
        goImage.transform.localRotation = Quaternion.identity;
        goImage.transform.localScale = Vector3.one;

        // Bounds come only from active mesh renderers; with none the bounds stay at their default
        // zero center.
        Bounds totalBounds = new Bounds();
        bool first = true;
        foreach (MeshRenderer mr in goImage.GetComponentsInChildren<MeshRenderer>()) {
            if (!mr.gameObject.activeSelf) {
                continue;
            }
            if (first) {
                totalBounds = mr.bounds;
                first = false;
            } else {
                totalBounds.Encapsulate(mr.bounds);
            }
        }

        // Shifts the model so its bounds center lands on the center; e.g. a center of bounds 2
        // units above it moves the parent 2 units down.
        Vector3 diff = centerTransform.position - totalBounds.center;
        clothingParentTransform.position = clothingParentTransform.position + diff;
        // Reparenting keeps world position, so the centering holds and the scale then grows around
        // the centered point.
        clothingParentTransform.SetParent(scalerTransform, true);
        scalerTransform.localScale = Vector3.one * scalingFactor;


        // Shadows are turned off on every mesh renderer in the tile, the new copy included.
        MeshRenderer[] mrs = this.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer mr in mrs) {
            mr.receiveShadows = false;
            mr.shadowCastingMode = ShadowCastingMode.Off;
        }

        Util.SetLayerRecursively(goImage, LayerMask.NameToLayer("UI"));

        if (clothing.IsUnlocked()) {
            lockObject.SetActive(false);
            locked = false;
        } else {
            // Every unlock badge is hidden first, then only the one matching the unlock type is
            // shown; any other unlock type shows the plain lock icon.
            lockObject.SetActive(true);
            locked = true;
            if (locked_facebook != null) {
                locked_facebook.SetActive(false);
            }
            if (locked_rate != null) {
                locked_rate.SetActive(false);
            }
            if (locked_share != null) {
                locked_share.SetActive(false);
            }
            if (locked_twitter != null) {
                locked_twitter.SetActive(false);
            }
            if (locked_youtube != null) {
                locked_youtube.SetActive(false);
            }
            if (lockIconImage != null) {
                lockIconImage.gameObject.SetActive(false);
            }
            switch (clothing.unlockType) {
                case Clothing.UnlockType.FACEBOOK_LIKE:
                    if (locked_facebook != null) {
                        locked_facebook.SetActive(true);
                    }
                    break;
                case Clothing.UnlockType.TWITTER_FOLLOW:
                    if (locked_twitter != null) {
                        locked_twitter.SetActive(true);
                    }
                    break;
                case Clothing.UnlockType.RATE_US:
                    if (locked_rate != null) {
                        locked_rate.SetActive(true);
                    }
                    break;
                case Clothing.UnlockType.YOUTUBE_SUBSCRIBE:
                    if (locked_youtube != null) {
                        locked_youtube.SetActive(true);
                    }
                    break;
                case Clothing.UnlockType.SHARE_SOCIAL:
                    if (locked_share != null) {
                        locked_share.SetActive(true);
                    }
                    break;
                default:
                    if (lockIconImage != null) {
                        lockIconImage.gameObject.SetActive(true);
                    }
                    break;
            }
        }

        this.id = clothingId;
        this.type = clothing.type;
        this.unlockType = clothing.unlockType;

        // Each populate clears the highlight; the panel highlights the equipped entry after its
        // build.
        Deselect();

        if ((int)clothing.rarity < rarityColors.Length) {
            rarityBackground.color = rarityColors[(int)clothing.rarity];
            rarityForeground.color = rarityColors[(int)clothing.rarity];
        }
        // Every non-lootbox item gets a fixed tint, replacing the rarity color set just above.
        if (unlockType != Clothing.UnlockType.LOOTBOX) {
            rarityBackground.color = new Color32(255, 224, 178, 255);
            rarityForeground.color = new Color32(255, 224, 178, 255);
        }
        scalerTransform.localRotation = Quaternion.Euler(itemRotation);
        // The prefab was only needed for its data and model, so it is recycled once the copy
        // exists.
        clothing.Recycle();
    }

    /// <summary>
    /// An unlocked tile with an id toggles equipping; any other tile opens the matching social
    /// unlock flow for non-lootbox items, or plays an error sound and blinks the lock icon for
    /// lootbox items.
    /// </summary>
    public void OnButtonPressed() {
        if (!locked && !string.IsNullOrEmpty(id)) {
            // Pressing the equipped item unequips it; pressing any other equips it.
            bool isEquipped = string.Equals(Clothing.SelectedClothingId(type), id);
            if (isEquipped) {
                Clothing.DeselectClothing(type);
                SoundManager.PlaySound2D(GameSound.Menu_Remove_Clothing, 1f);
            } else {
                Clothing.SelectClothing(type, id);
                SoundManager.PlaySound2D(GameSound.Gameplay_Equip_Clothing, 1f);
            }
            SoldierStand.Instance().Repopulate();
            // Deactivating the panel runs its OnDisable, which queues every entry, this one
            // included, for destruction.
            clothingPanel.gameObject.SetActive(false);
            CurrencyUI.Instance().transform.GetChild(0).gameObject.SetActive(true);
            MenuCharacter.Instance().CheckDoTutorial();

            ClothingPanelEntry[] clothingEntries = clothingPanel.GetComponentsInChildren<ClothingPanelEntry>();
            foreach (ClothingPanelEntry clothingEntry in clothingEntries) {
                clothingEntry.Deselect();
            }

            // Only a newly equipped item is highlighted.
            if (!isEquipped) {
                Select();
            }
        }
        else if (unlockType != Clothing.UnlockType.LOOTBOX) {
            // Each flow is given this entry; lock types without a case do nothing.
            switch (unlockType) {
                case Clothing.UnlockType.FACEBOOK_LIKE:
                    SocialPrize.Instance().OpenFacebook(this);
                    break;
                case Clothing.UnlockType.TWITTER_FOLLOW:
                    SocialPrize.Instance().OpenTwitter(this);
                    break;
                case Clothing.UnlockType.YOUTUBE_SUBSCRIBE:
                    SocialPrize.Instance().OpenYoutube(this);
                    break;
                case Clothing.UnlockType.RATE_US:
                    SocialPrize.Instance().OpenRateUs(this);
                    break;
                case Clothing.UnlockType.SHARE_SOCIAL:
                    ShareSnapshot.Instance().Share(this);
                    break;
            }
        }
        else {
            SoundManager.PlaySound2D(GameSound.Menu_Error, 1f);
            StartCoroutine(BlinkLockIcon());
        }
    }

    /// <summary>
    /// Tints the lock icon light red for 0.1 seconds, then white.
    /// </summary>
    private IEnumerator BlinkLockIcon() {
        if (lockIconImage != null) {
            lockIconImage.color = new Color32(255, 150, 150, 255);
            yield return new WaitForSeconds(0.1f);
            lockIconImage.color = Color.white;
        }
    }

    public void Select() {
        selectedImage.SetActive(true);
        // Also scrolls the panel so this entry's row is in view.
        clothingPanel.ScrollToIndex(index);
    }

    public void Deselect() {
        selectedImage.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the tile so the old model copy, lock badges and tint are replaced.
    /// </summary>
    public void Unlock() {
        Clothing.UnlockId(id);
        Populate(id, index);
    }
}
