/*
 * A button for taking a compared grenade pickup. OnPress plays the fill and press animations and
 * records the slot's current comparison pickup. SelectComparedGrenadePickup later hands that
 * recorded pickup to the parent GrenadeSlot. When the local player has no grenade space, a press
 * instead plays an error sound and flashes the full indicator.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class GrenadePickupComparisonButton : MonoBehaviour {

    private GrenadePickup comparedPickup;

    [SerializeField] private GameObject selectionFill;
    [SerializeField] private Image fullAmmo;

    private Animator radialFill;

    void Awake() {
        radialFill = selectionFill.GetComponentInChildren<Animator>();
        fullAmmo.enabled = false;
    }

    public void OnPress() {
        if (!NetworkedPlayer.myPlayer.HasGrenadeSpace())
        {
            SoundManager.PlaySound2D(GameSound.Menu_Error, 1f);
            StartCoroutine(Flicker(fullAmmo));
            return;
        }

        radialFill.SetTrigger("Fill");
        GrenadeSlot slot = GetComponentInParent<GrenadeSlot>();
        if (slot != null) {
            // The pickup is captured at press time, so a later change in the slot's comparison
            // does not change what gets selected.
            comparedPickup = slot.currentComparisonPickup;
        }

        GetComponent<Animator>().SetTrigger("Press");
        if (NetworkedPlayer.myPlayer != null) {
            NetworkedPlayer.myPlayer.photonView.RPC("PickupGunAnim", PhotonTargets.All);
        }
    }
    public void SelectComparedGrenadePickup() {
        // Clears both Active flags before handing over the captured pickup.
        GetComponent<Animator>().SetBool("Active", false);
        radialFill.SetBool("Active", false);
        GrenadeSlot slot = GetComponentInParent<GrenadeSlot>();
        if (slot != null) {
            slot.SelectComparedGrenadePickup(comparedPickup);
        }
    }
    public void Deactivate() {    
    }

    /// <summary>
    /// Shows the image for 0.2 seconds, then hides it again.
    /// </summary>
    private IEnumerator Flicker(Image flickerImg)
    {
        flickerImg.enabled = true;
        yield return new WaitForSeconds(0.2f);
        flickerImg.enabled = false;
    }
}
