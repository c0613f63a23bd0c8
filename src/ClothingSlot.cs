/*
 * Shows the equipped clothing item as a 3D preview inside a UI box and, on request, a second
 * preview of a clothing pickup along with per-stat better/worse/equal markers. Populate and
 * SetComparison follow the same steps: recycle the old preview, build one prefab per clothing
 * part, show only the parts that match the local player's gender, centre the combined mesh bounds,
 * then scale the model to fit the limit markers. Populate stores the descriptor it shows, and
 * SetComparison uses that stored descriptor as the baseline for its stat markers.
 * SelectComparedClothing asks the master client to pick up the pickup being compared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ClothingSlot : MonoBehaviour
{
    [SerializeField] private RectTransform centerTransform;
    [SerializeField] private RectTransform clothingParentTransform;
    [SerializeField] private RectTransform scalerTransform;
    /// <summary>
    /// Only the world-space positions of these four markers are used: the box width is rightLimit.x
    /// minus leftLimit.x and the height is topLimit.y minus bottomLimit.y.
    /// </summary>
    [SerializeField] private RectTransform leftLimit;
    [SerializeField] private RectTransform rightLimit;
    [SerializeField] private RectTransform bottomLimit;
    [SerializeField] private RectTransform topLimit;
    /// <summary>
    /// Indexed by the integer value of the descriptor's rarity; a rarity past the end of the array
    /// leaves the background colour unchanged.
    /// </summary>
    [SerializeField] private Color[] rarityColors;
    [SerializeField] private UnityEngine.UI.Image backgroundImage;

    /// <summary>
    /// These fields mirror the ones above for the comparison preview and feed the same centring and
    /// fitting steps in SetComparison.
    /// </summary>
    [SerializeField] private RectTransform comparisonCenterTransform;
    [SerializeField] private RectTransform comparisonClothingParentTransform;
    [SerializeField] private RectTransform comparisonScalerTransform;
    [SerializeField] private RectTransform comparisonLeftLimit;
    [SerializeField] private RectTransform comparisonRightLimit;
    [SerializeField] private RectTransform comparisonBottomLimit;
    [SerializeField] private RectTransform comparisonTopLimit;
    [SerializeField] private UnityEngine.UI.Image comparisonBackgroundImage;

    /// <summary>
    /// Each stat array must hold exactly three images, used as index 0 for a higher stat, 1 for a
    /// lower stat and 2 for an equal stat; SetStatVisual ignores an array of any other length.
    /// </summary>
    [SerializeField] private UnityEngine.UI.Image[] armorStatImages;
    [SerializeField] private UnityEngine.UI.Image[] speedStatImages;
    [SerializeField] private UnityEngine.UI.Image[] visibilityStatImages;
    [SerializeField] private UnityEngine.UI.Image[] capacityStatImages;
    [SerializeField] private UnityEngine.UI.Image[] healthStatImages;
    [SerializeField] private UnityEngine.UI.Image[] grenadeStatImages;

    /// <summary>
    /// Populate sets the alpha to 1 and Update fades it back toward 0.
    /// </summary>
    [SerializeField] private CanvasGroup flash;

    [SerializeField] private Animator radialAnimator;

    /// <summary>
    /// Set only at the end of a successful Populate. SetComparison compares against it and uses 0
    /// for every stat while it is null.
    /// </summary>
    private Clothing.ClothingComboDescriptor currentDescriptor;

    [HideInInspector] public ClothingPickup currentComparisonPickup;

    /// <summary>
    /// Filled once in Awake. SetComparison toggles the "Active" bool on each of these animators
    /// when a comparison starts or ends.
    /// </summary>
    private Animator[] animator;

    private void Awake()
    {
        animator = GetComponentsInChildren<Animator>();
    }

    public void Populate(Clothing.ClothingComboDescriptor withDescriptor)
    {
        // A null descriptor or one with no parts leaves the previous preview, colour and
        // currentDescriptor as they were.
        if (withDescriptor == null || withDescriptor.clothingParts.Length == 0)
        {
            return;
        }

        // Sends the "Clear" trigger only when layer 0 is in the "RadialFull" state.
        if (radialAnimator != null)
        {
            UnityEngine.AnimatorStateInfo animstate = radialAnimator.GetCurrentAnimatorStateInfo(0);
            if (animstate.IsName("RadialFull"))
            {
                radialAnimator.SetTrigger("Clear");
            }
        }

        backgroundImage.gameObject.SetActive(true);

        flash.alpha = 1.0f;
        SoundManager.PlaySound2D(GameSound.Gameplay_Equip_Clothing, 1.0F);

        // Old preview pieces are recycled first so that the new bounds include only the new parts.
        foreach (Clothing clothing in clothingParentTransform.GetComponentsInChildren<Clothing>())
        {
            clothing.Recycle();
        }

        // The scaler is reset to unit scale at the centre point. Scaling it later then grows or
        // shrinks the clothing around that point.
        scalerTransform.SetParent(centerTransform.parent);
        scalerTransform.localScale = Vector3.one;
        scalerTransform.position = centerTransform.position;
        scalerTransform.localRotation = Quaternion.identity;

        // The clothing root is detached from the scaler so it can be measured and moved at
        // unscaled size.
        clothingParentTransform.SetParent(centerTransform.parent);
        clothingParentTransform.localPosition = Vector3.zero;

        // List of the meshes we've added so we can calculate the Bounds object for resizing
        List<MeshRenderer> meshes = new List<MeshRenderer>();

        // Each part is built from its id and placed at the local origin of the shared parent, so
        // all parts overlap as one outfit.
        foreach (Clothing.ClothingDescriptor part in withDescriptor.clothingParts)
        {
            var clothingObject = PrefabFactory.Instance().CreateClothingPrefab(part.id);
            Clothing c = clothingObject.GetComponent<Clothing>();
            if (c != null)
            {
                c.transform.SetParent(clothingParentTransform);
                c.transform.localScale = Vector3.one;
                c.transform.localRotation = Quaternion.identity;
                c.transform.localPosition = Vector3.zero;

                foreach (MeshRenderer mesh in c.GetComponentsInChildren<MeshRenderer>())
                {
                    meshes.Add(mesh);
                }
            }
        }

        // shows right gender version of clothing
        var genderToShow = true;
        // Male parts are shown by default; when the local player is female, only parts whose male
        // flag is false stay active.
        if (NetworkedPlayer.myPlayer != null && NetworkedPlayer.myPlayer.IsFemale())
        {
            genderToShow = false;
        }
        ClothingPart[] parts = clothingParentTransform.GetComponentsInChildren<ClothingPart>();
        foreach (ClothingPart p in parts)
        {
            if (p.male != genderToShow)
            {
                p.gameObject.SetActive(false);
            } else
            {
                p.gameObject.SetActive(true);
            }
        }

        // Figure out how much to scale the root clothing object so that it fits inside the UI element
        Bounds bounds = new Bounds();
        // The first active mesh seeds the bounds, which keeps the default zero-size box at the
        // world origin out of the union. Meshes whose own GameObject is inactive are skipped.
        bool firstRound = true;
        foreach (MeshRenderer mesh in meshes)
        {
            if (!mesh.gameObject.activeSelf)
            {
                continue;
            }
            if (firstRound)
            {
                bounds = mesh.bounds;
                firstRound = false;
            }
            else
            {
                bounds.Encapsulate(mesh.bounds);
            }
        }
        meshes.Clear();

        // calc offset to move (needed in case something is not centered)
        var offset = centerTransform.position - bounds.center;
        // Moves the root so the centre of the combined bounds sits on centerTransform, even when
        // the model's pivot is not in its middle.
        clothingParentTransform.position = clothingParentTransform.position + offset;

        float maxSize = rightLimit.position.x - leftLimit.position.x;
        float maxHeight = topLimit.position.y - bottomLimit.position.y;

        float scale = 1.0f;

        // Shrinking pass. For bounds 8×2 in a 4×3 box, scale = 4/8 = 0.5, and the height 2×0.5 = 1
        // fits, so the model becomes 4×1. For bounds 2×6 the width fits, but the height 6 is over
        // 3, so scale becomes 3/6 = 0.5.
        if (bounds.size.x > maxSize)
        {
            scale = maxSize / bounds.size.x;
        }

        if (bounds.size.y * scale > maxHeight)
        {
            scale *= (maxHeight / (bounds.size.y * scale));
        }

        // Growing pass, run only when nothing was shrunk. For bounds 2×1 in a 4×4 box, filling the
        // width gives scale 2 with height 2 ≤ 4, so scale = 2. Filling the height would then need
        // width 2×2×2 = 8 > 4, so the scale stays at 2.
        if (scale == 1.0f)
        {
            if (bounds.size.x < maxSize && bounds.size.y * (maxSize / bounds.size.x) <= maxHeight)
            {
                scale = maxSize / bounds.size.x;
            }

            if (bounds.size.y * scale < maxHeight && bounds.size.x * scale * (maxHeight / (bounds.size.y * scale)) <= maxSize)
            {
                scale *= (maxHeight / (bounds.size.y * scale));
            }
        }

        // The true flag keeps the world position, so the centred model stays centred while the
        // scaler applies the scale.
        clothingParentTransform.SetParent(scalerTransform, true);
        scalerTransform.localScale = Vector3.one * scale;

        // Backpacks are turned 180° around the vertical axis.
        if (withDescriptor.type == Clothing.Type.BACKPACK)
        {
            scalerTransform.localRotation = Quaternion.Euler(0, 180, 0);
        }

        if ((int)withDescriptor.rarity < rarityColors.Length)
        {
            backgroundImage.color = rarityColors[(int)withDescriptor.rarity];
        }

        // Moves the whole preview hierarchy onto the "UI" layer.
        Util.SetLayerRecursively(clothingParentTransform.gameObject, LayerMask.NameToLayer("UI"));

        currentDescriptor = withDescriptor;
    }

    public void SetComparison(ClothingPickup forPickup)
    {
        // When clearing, the animators are switched off only if a comparison was showing, so
        // repeated null calls do nothing more.
        if (forPickup == null)
        {
            if (currentComparisonPickup != null)
            {
                for (int i = 0; i < animator.Length; i++)
                {
                    animator[i].SetBool("Active", false);
                }
            }
        }
        else
        {
            // An invalid pickup returns before currentComparisonPickup is updated, so the previous
            // comparison stays on screen.
            if (forPickup.descriptor == null || forPickup.descriptor.clothingParts.Length == 0)
            {
                return;
            }

            // The "Active" bool is turned on only when going from no comparison to one; swapping
            // between pickups does not set it again.
            if (currentComparisonPickup == null)
            {
                for (int i = 0; i < animator.Length; i++)
                {
                    animator[i].SetBool("Active", true);
                }
            }

            // Same rebuild, gender filter, centring and fitting as Populate, applied to the
            // comparison transforms.
            foreach (Clothing clothing in comparisonClothingParentTransform.GetComponentsInChildren<Clothing>())
            {
                clothing.Recycle();
            }

            comparisonScalerTransform.SetParent(comparisonCenterTransform.parent);
            comparisonScalerTransform.localScale = Vector3.one;
            comparisonScalerTransform.position = comparisonCenterTransform.position;
            comparisonScalerTransform.localRotation = Quaternion.identity;

            comparisonClothingParentTransform.SetParent(comparisonCenterTransform.parent);
            comparisonClothingParentTransform.localPosition = Vector3.zero;

            // List of the meshes we've added so we can calculate the Bounds object for resizing
            List<MeshRenderer> meshes = new List<MeshRenderer>();

            foreach (Clothing.ClothingDescriptor part in forPickup.descriptor.clothingParts)
            {
                var clothingObject = PrefabFactory.Instance().CreateClothingPrefab(part.id);
                Clothing c = clothingObject.GetComponent<Clothing>();
                if (c != null)
                {
                    c.transform.SetParent(comparisonClothingParentTransform);
                    c.transform.localScale = Vector3.one;
                    c.transform.localRotation = Quaternion.identity;
                    c.transform.localPosition = Vector3.zero;

                    foreach (MeshRenderer mesh in c.GetComponentsInChildren<MeshRenderer>())
                    {
                        meshes.Add(mesh);
                    }
                }
            }

            // shows right gender version of clothing
            var genderToShow = true;
            if (NetworkedPlayer.myPlayer != null && NetworkedPlayer.myPlayer.IsFemale())
            {
                genderToShow = false;
            }
            var parts = comparisonClothingParentTransform.GetComponentsInChildren<ClothingPart>();
            foreach (ClothingPart p in parts)
            {
                if (p.male != genderToShow)
                {
                    p.gameObject.SetActive(false);
                } else
                {
                    p.gameObject.SetActive(true);
                }
            }

            // Figure out how much to scale the root clothing object so that it fits inside the UI element
            Bounds bounds = new Bounds();
            bool firstRound = true;
            foreach (MeshRenderer mesh in meshes)
            {
                if (!mesh.gameObject.activeSelf)
                {
                    continue;
                }
                if (firstRound)
                {
                    bounds = mesh.bounds;
                    firstRound = false;
                }
                else
                {
                    bounds.Encapsulate(mesh.bounds);
                }
            }
            meshes.Clear();

            // calc offset to move (needed in case something is not centered)
            var offset = comparisonCenterTransform.position - bounds.center;
            comparisonClothingParentTransform.position = comparisonClothingParentTransform.position + offset;

            float maxSize = comparisonRightLimit.position.x - comparisonLeftLimit.position.x;
            float maxHeight = comparisonTopLimit.position.y - comparisonBottomLimit.position.y;

            float scale = 1.0f;

            if (bounds.size.x > maxSize)
            {
                scale = maxSize / bounds.size.x;
            }

            if (bounds.size.y * scale > maxHeight)
            {
                scale *= (maxHeight / (bounds.size.y * scale));
            }

            if (scale == 1.0f)
            {
                if (bounds.size.x < maxSize && bounds.size.y * (maxSize / bounds.size.x) <= maxHeight)
                {
                    scale = maxSize / bounds.size.x;
                }

                if (bounds.size.y * scale < maxHeight && bounds.size.x * scale * (maxHeight / (bounds.size.y * scale)) <= maxSize)
                {
                    scale *= (maxHeight / (bounds.size.y * scale));
                }
            }

            comparisonClothingParentTransform.SetParent(comparisonScalerTransform, true);
            comparisonScalerTransform.localScale = Vector3.one * scale;

            if (forPickup.descriptor.type == Clothing.Type.BACKPACK)
            {
                comparisonScalerTransform.localRotation = Quaternion.Euler(0, 180, 0);
            }

            Util.SetLayerRecursively(comparisonClothingParentTransform.gameObject, LayerMask.NameToLayer("UI"));

            if ((int)forPickup.descriptor.rarity < rarityColors.Length)
            {
                comparisonBackgroundImage.color = rarityColors[(int)forPickup.descriptor.rarity];
            }

            // Each stat of the pickup is compared with the equipped descriptor. With nothing
            // equipped, any positive pickup stat shows as higher.
            SetStatVisual(armorStatImages, currentDescriptor == null ? 0.0f : currentDescriptor.armorStat, forPickup.descriptor.armorStat);
            SetStatVisual(speedStatImages, currentDescriptor == null ? 0.0f : currentDescriptor.speedStat, forPickup.descriptor.speedStat);
            SetStatVisual(visibilityStatImages, currentDescriptor == null ? 0.0f : currentDescriptor.visibilityStat, forPickup.descriptor.visibilityStat);
            SetStatVisual(capacityStatImages, currentDescriptor == null ? 0.0f : currentDescriptor.capacityStat, forPickup.descriptor.capacityStat);
            SetStatVisual(healthStatImages, currentDescriptor == null ? 0.0f : currentDescriptor.healthStat, forPickup.descriptor.healthStat);
            SetStatVisual(grenadeStatImages, currentDescriptor == null ? 0.0f : currentDescriptor.grenadeStat, forPickup.descriptor.grenadeStat);
        }

        // Reached both when clearing and after a full comparison build.
        currentComparisonPickup = forPickup;
    }

    private void SetStatVisual(Image[] withImages, float oldStat, float newStat)
    {
        // The marker images are switched so that exactly one of the three is enabled. For example,
        // an old stat of 2 and a new stat of 3 enables only image 0.
        if (withImages.Length != 3) { return; }

        if (newStat > oldStat)
        {
            withImages[0].enabled = true;
            withImages[1].enabled = false;
            withImages[2].enabled = false;
        }
        else if (newStat < oldStat)
        {
            withImages[0].enabled = false;
            withImages[1].enabled = true;
            withImages[2].enabled = false;
        }
        else
        {
            withImages[0].enabled = false;
            withImages[1].enabled = false;
            withImages[2].enabled = true;
        }
    }

    public void SelectComparedClothing(ClothingPickup referencePickup)
    {
        // send a pickup (in other words equip) of the compared clothing to the masterclient
        if (currentComparisonPickup != null && currentComparisonPickup == referencePickup && NetworkedPlayer.myPlayer != null)
        {
            // Only the pickup currently being compared can be picked up. The RPC goes to the
            // master client with the local player's view id.
            currentComparisonPickup.photonView.RPC("PickUp", PhotonTargets.MasterClient, NetworkedPlayer.myPlayer.photonView.viewID);
        }
    }

    void Update()
    {
        if (flash.alpha != 0.0f)
        {
            // Each frame the alpha moves 5 × deltaTime of the way toward 0. At 60 fps that is
            // about 8% of the remaining alpha per frame.
            flash.alpha = Mathf.Lerp(flash.alpha, 0.0f, 5.0f * Time.deltaTime);
        }
    }
}
