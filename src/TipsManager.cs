/*
 * Shows localized tips one at a time in a text field, in random order, with an animator fading
 * each tip in and out. Awake loads the tip strings. OnEnable starts the cycling coroutine through
 * a Job, and OnDisable kills that job, so re-enabling starts again from a fresh shuffle. Each tip
 * stays up for up to nine seconds, or until Cycle is called. It then fades out, and the next tip
 * follows one second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TipsManager : MonoBehaviour
{

    [SerializeField] private Animator animator;
    [SerializeField] private Text tipsText;

    private string[] tips;
    private Job cycleJob = null;
    private bool cycle = false;
    void Awake()
    {
        this.tips = new string[] {
            Localizer.String("gr_113", false),
            Localizer.String("gr_114", false),
            Localizer.String("gr_115", false),
            Localizer.String("gr_116", false),
            Localizer.String("gr_117", false),
            Localizer.String("gr_118", false),
            Localizer.String("gr_119", false),
            Localizer.String("gr_120", false),
            Localizer.String("gr_121", false),
            Localizer.String("gr_122", false),
            Localizer.String("gr_123", false),
            Localizer.String("gr_124", false),
            Localizer.String("gr_125", false),
            Localizer.String("gr_126", false),
            Localizer.String("gr_127", false),
            Localizer.String("gr_128", false),
            Localizer.String("gr_129", false),
            Localizer.String("gr_130", false)
        };
    }

    void OnEnable()
    {
        if (cycleJob != null)
        {
            cycleJob.Kill();
        }
        // The coroutine gets a copy, so its in-place shuffle never reorders the tips field itself.
        cycleJob = new Job(CycleTips(new List<string>(tips)), true);
    }

    void OnDisable()
    {
        if (cycleJob != null)
        {
            cycleJob.Kill();
        }
        cycleJob = null;
    }

    IEnumerator CycleTips(List<string> tips)
    {
        if (tips == null || tips.Count == 0)
        {
            yield break;
        }

        // This is a Fisher–Yates shuffle: each position i swaps with a random index from i to the
        // end, since the int Random.Range excludes its max. With 3 tips, i=0 picks from 0..2, i=1
        // from 1..2, and i=2 swaps with itself.
        for (int i = 0; i < tips.Count; i++)
        {
            string temp = tips[i];
            int randIndex = Random.Range(i, tips.Count);
            tips[i] = tips[randIndex];
            tips[randIndex] = temp;
        }

        // The loop passes through the shuffled list ten times and then ends; with 18 tips that is
        // 180 tips shown.
        for (int i = 0; i < tips.Count * 10; i++)
        {
            ShowTip(tips[i % tips.Count]);
            float startTime = Time.time;
            float time = 9;
            // It waits frame by frame rather than for nine seconds at once, so a Cycle call can
            // end the current tip early.
            while (Time.time < (startTime + time) && !cycle)
            {
                yield return new WaitForEndOfFrame();
            }
            // Clearing the flag makes one Cycle call skip only the current tip.
            cycle = false;
            HideTip();
            yield return new WaitForSeconds(1);

        }
    }

    private void ShowTip(string tip)
    {
        // Random.Range(0, 2) returns 0 or 1, so each of the two localized prefixes is picked with
        // even odds.
        tipsText.text = string.Format("{0}: {1}", (Random.Range(0, 2) != 0 ? Localizer.String("gr_193", true) : Localizer.String("gr_112", true)), tip);
        animator.SetTrigger("Reset");
    }

    private void HideTip()
    {
        animator.SetTrigger("Fade");
    }

    public void Cycle()
    {
        cycle = true;
    }
}
