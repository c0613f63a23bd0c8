/*
 * A button that starts picking up the health pickup currently offered by its parent HealthSlot.
 * OnPress refuses when the local player has no health pack space: it plays an error sound and
 * flashes the full indicator. Otherwise it records the slot's current comparison pickup and starts
 * the fill, press and pickup animations. SelectComparedHealthPickup later hands that recorded
 * pickup back to the slot, which acts only if it is still the one on offer.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;

public class HealthPickupComparisonButton : MonoBehaviour
{

    [SerializeField]
    private GameObject selectionFill;

    [SerializeField]
    private Image fullAmmo;

    private HealthPickup comparedPickup;

    private Animator radialFill;

    private void Awake()
    {
        this.radialFill = this.selectionFill.GetComponentInChildren<Animator>();
        this.fullAmmo.enabled = false;
    }

    public void OnPress()
    {
        if (!NetworkedPlayer.myPlayer.HasHealthPackSpace())
        {
            SoundManager.PlaySound2D(GameSound.Menu_Error);
            StartCoroutine(Flicker(this.fullAmmo));
            return;
        }

        this.radialFill.SetTrigger("Fill");

        HealthSlot healthSlot = this.GetComponentInParent<HealthSlot>();

        if (healthSlot != null)
        {
            // Snapshot taken at press time, so the slot can tell if the offered pickup changed
            // before selection completes.
            this.comparedPickup = healthSlot.currentComparisonPickup;
        }

        this.GetComponent<Animator>().SetTrigger("Press");

        // animated
        if (NetworkedPlayer.myPlayer != null)
        {
            NetworkedPlayer.myPlayer.photonView.RPC("PickupOtherAnim", PhotonTargets.All);
        }
    }

    public void SelectComparedHealthPickup()
    {
        this.GetComponent<Animator>().SetBool("Active", false);
        this.radialFill.SetBool("Active", false);

        HealthSlot healthSlot = this.GetComponentInParent<HealthSlot>();

        if (healthSlot != null)
        {
            healthSlot.SelectComparedHealthPickup(this.comparedPickup);
        }
    }

    public void Deactivate()
    {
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
