/*
 * Queues kill notices and shows them one at a time through an animator. Enqueue and
 * EnqueueBoundsDeath add entries and drop any that lack a name. Update takes the next entry only
 * when the animator's base layer is idle. It then fills the killer, killee and verb texts, tints
 * them when the local player's name matches either name, and fires the On trigger to play the
 * notice.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class DeathMessageQueue : MonoBehaviour
{
    public struct KillInfo
    {
        public string killerName;
        public string killeeName;
        /// <summary>
        /// Marks a death from leaving the play area; such entries carry an empty killer name.
        /// </summary>
        public bool boundsDeath;
        public KillInfo(string killerName, string killeeName, bool boundsDeath = false)
        {
            this.killerName = killerName;
            this.killeeName = killeeName;
            this.boundsDeath = boundsDeath;
        }
    }

    [SerializeField] private Animator animator;
    [SerializeField] private Text killerText;
    [SerializeField] private Text killeeText;
    [SerializeField] private Text killedText;

    private Queue<KillInfo> queue = new Queue<KillInfo>();

    void Update()
    {
        if(queue.Count > 0)
        {
            // Waiting for the idle state keeps a notice that is still playing from being
            // overwritten, so one entry is shown per return to idle.
            if(animator.GetCurrentAnimatorStateInfo(0).IsName("DeathMessage_Idle"))
            {
                var info = queue.Dequeue();

                // kill info or suicide info
                if(info.boundsDeath)
                {
                    if(killedText != null)
                    {
                        killedText.text = Localizer.String("gr_168");
                    }
                    killeeText.text = string.Format("{0}", info.killeeName);
                    // With no killer, the killer slot shows a fixed label instead.
                    killerText.text = string.Format(" {0} ", "非安全区");
                }
                else
                {
                    if(killedText != null)
                    {
                        killedText.text = Localizer.String("gr_168", true);
                    }
                    killerText.text = string.Format(" {0}", info.killerName);
                    killeeText.text = string.Format("{0} ", info.killeeName);
                }

                // set highlight color if mine
                if(info.killerName == PhotonNetwork.playerName || info.killeeName == PhotonNetwork.playerName)
                {
                    // Both colors are set on every pass, so one notice's highlight does not carry
                    // over to the next.
                    killerText.color = new Color32(0xCC, 0xFF, 0xFF, 255);
                    killeeText.color = new Color32(0xCC, 0xFF, 0xFF, 255);
                }
                else
                {
                    killerText.color = Color.white;
                    killeeText.color = Color.white;
                }

                animator.SetTrigger("On");
            }
        }
    }

    public void Enqueue(string killerName, string killeeName)
    {
        if(string.IsNullOrEmpty(killerName) || string.IsNullOrEmpty(killeeName))
        {
            return;
        }
        queue.Enqueue(new KillInfo(killerName, killeeName));
    }

    public void EnqueueBoundsDeath(string playerName)
    {
        if(string.IsNullOrEmpty(playerName))
        {
            return;
        }
        queue.Enqueue(new KillInfo(string.Empty, playerName, true));
    }
}
