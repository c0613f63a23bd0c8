/*
 * Lets a comparison button hand the clothing pickup its parent ClothingSlot is comparing back to
 * that slot. OnPress stores the pickup, plays the press animation and broadcasts a pickup
 * animation. SelectComparedClothing turns the button and its radial fill inactive and passes the
 * stored pickup to the slot, so it relies on an earlier press.
 */
using UnityEngine;

public class ClothingComparisonButton : MonoBehaviour {
    private ClothingPickup comparedPickup;

    [SerializeField]
    private GameObject selectionFill;
    private Animator radialFill;

    private void Awake() {
        radialFill = selectionFill.GetComponentInChildren<Animator>();
    }

    public void OnPress() {
        ClothingSlot clothingSlot = GetComponentInParent<ClothingSlot>();
        if (clothingSlot != null) {
            // Stored at press time; SelectComparedClothing later passes this stored value, not the
            // slot's current one.
            comparedPickup = clothingSlot.currentComparisonPickup;
        }

        GetComponent<Animator>().SetTrigger("Press");
        if (NetworkedPlayer.myPlayer != null) {
            NetworkedPlayer.myPlayer.photonView.RPC("PickupOtherAnim", PhotonTargets.All);
        }
    }

    public void SelectComparedClothing() {

        GetComponent<Animator>().SetBool("Active", false);
        radialFill.SetBool("Active", false);
        ClothingSlot clothingSlot = GetComponentInParent<ClothingSlot>();
        if (clothingSlot != null) {
            clothingSlot.SelectComparedClothing(comparedPickup);
        }
    }

    public void Deactivate() {

    }
}
