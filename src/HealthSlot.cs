/*
 * Manages the health slot's UI: pickup count feedback, the comparison prompt for a nearby pickup,
 * pickup requests and using health. SetComparison records which pickup is on offer and drives
 * every child animator's Active flag. SelectComparedHealthPickup sends a PickUp request to the
 * master only for that same pickup. UseHealth asks the local player to heal and plays the cooldown
 * or error feedback.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthSlot : MonoBehaviour
{

    [SerializeField]
    private Animator radialAnimator;

    [SerializeField]
    private Animator cooldownAnimator;

    [HideInInspector]
    public HealthPickup currentComparisonPickup;

    /// <summary>
    /// Every Animator on this object and its children, collected once in Awake.
    /// </summary>
    private Animator[] animator;

    private int lastCount = 0;

    private void Awake()
    {
        animator = GetComponentsInChildren<Animator>();
    }

    /// <summary>
    /// Clears a full radial display. The equip sound plays only when the count rises above the
    /// previous call's count, e.g. 1 to 2 plays, 2 to 1 stays silent.
    /// </summary>
    public void Populate(int count)
    {
        if (this.radialAnimator != null)
        {
            if (this.radialAnimator.GetCurrentAnimatorStateInfo(0).IsName("RadialFull"))
            {
                this.radialAnimator.SetTrigger("Clear");
            }
        }

        if(count > 0 && count > lastCount)
        {
            SoundManager.PlaySound2D(GameSound.Gameplay_Equip_Weapon);
        }

        lastCount = count;
    }

    public void SetComparison(HealthPickup forPickup)
    {
        // A null pickup turns the prompt off, but only if a comparison was showing.
        if (forPickup == null)
        {
            //A ghost pickup disappeared. remove the comparison UI
            if (this.currentComparisonPickup != null)
            {
                foreach (Animator anim in this.animator)
                {
                    anim.SetBool("Active", false);
                }
            }
        }
        else
        {
            foreach (Animator anim in this.animator)
            {
                if (anim.GetBool("Active") == false)
                {
                    anim.SetBool("Active", true);
                }
            }
        }

        this.currentComparisonPickup = forPickup;
    }

    public void SelectComparedHealthPickup(HealthPickup referencePickup)
    {
        // Reference equality ensures the pickup pressed is still the one on offer; the request
        // goes to the master with the local player's view id.
        if (this.currentComparisonPickup != null && this.currentComparisonPickup == referencePickup)
        {
            if (NetworkedPlayer.myPlayer != null && NetworkedPlayer.myPlayer.HasHealthPackSpace())
            {
                this.currentComparisonPickup.photonView.RPC("PickUp", PhotonTargets.MasterClient, NetworkedPlayer.myPlayer.photonView.viewID);
            }
        }
    }

    public void UseHealth()
    {
        bool used = false;

        if (NetworkedPlayer.myPlayer != null)
        {
            used = NetworkedPlayer.myPlayer.UseHealth();
        }

        if (used)
        {
            this.cooldownAnimator.SetTrigger("Press");
        }
        else
        {
            // The error animation fires only from the idle cooldown state; the error sound plays
            // on every failure.
            if (this.cooldownAnimator.GetCurrentAnimatorStateInfo(0).IsName("CooldownIdle"))
            {
                cooldownAnimator.SetTrigger("Error");
            }
            SoundManager.PlaySound2D(GameSound.Menu_Error);
        }
    }
}
