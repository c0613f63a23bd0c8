/*
 * Pooled popup that shows one icon for a health, grenade or ammo gain, writes the amount into
 * every child Text, and plays the Grab animation. After three seconds it hides all icons and
 * returns itself to the object pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AmmoPickupUI : MonoBehaviour
{
    public enum IndicatorType
    {
        HEALTH,
        GRENADE,
        SMG,
        SHOTGUN,
        RIFLE
    }

    [SerializeField]
    private GameObject health;
    [SerializeField]
    private GameObject grenade;
    [SerializeField]
    private GameObject smg;
    [SerializeField]
    private GameObject shotgun;
    [SerializeField]
    private GameObject rifle;

    /// <summary>
    /// Icons are hidden first so exactly one shows, matching the given type.
    /// </summary>
    public void Indicate(IndicatorType type, int amount)
    {
        health.SetActive(false);
        grenade.SetActive(false);
        smg.SetActive(false);
        shotgun.SetActive(false);
        rifle.SetActive(false);

        switch (type)
        {
            case IndicatorType.HEALTH:
                health.SetActive(true);
                break;
            case IndicatorType.GRENADE:
                grenade.SetActive(true);
                break;
            case IndicatorType.SMG:
                smg.SetActive(true);
                break;
            case IndicatorType.SHOTGUN:
                shotgun.SetActive(true);
                break;
            case IndicatorType.RIFLE:
                rifle.SetActive(true);
                break;
        }

        foreach (Text text in GetComponentsInChildren<Text>())
        {
            // An amount of 30 is shown as "+30" in every child label.
            text.text = $"+{amount}";
        }

        // Fires the trigger on the first Animator found among the children.
        GetComponentInChildren<Animator>().SetTrigger("Grab");

        StartCoroutine(WaitThenRecycle(3f));
    }

    /// <summary>
    /// Icons are cleared before the object goes back to the pool so a reused instance starts blank.
    /// </summary>
    private IEnumerator WaitThenRecycle(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        health.SetActive(false);
        grenade.SetActive(false);
        smg.SetActive(false);
        shotgun.SetActive(false);
        rifle.SetActive(false);
        ObjectPoolManager.DestroyPooled(gameObject);
    }
}
