/*
 * Test scene driver: pairs heads with bodies, plays the walk trigger and spins every body. Two
 * endless coroutines run alongside each other, one putting random clothing on every body and one
 * switching the heads between their shooting and normal looks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ClothingTester : MonoBehaviour
{


    [SerializeField] private Head[] heads;
    [SerializeField] private Body[] bodies;
    [SerializeField] private Clothing[] clothing;

    // Use this for initialization
    void Start()
    {
        // heads[i] is attached to bodies[i], so bodies needs at least as many entries as heads.
        for (int i = 0; i < heads.Length; i++)
        {
            bodies[i].SetHead(heads[i]);
            bodies[i].GetComponent<Animator>().SetTrigger("walk");
        }

        StartCoroutine(TestClothing());
        StartCoroutine(Chomp());
    }


    // Update is called once per frame
    void Update()
    {
        foreach (Body b in bodies)
        {
            // The angle comes from Time.time, so every body faces the same way and makes a full
            // turn every 18 seconds.
            b.transform.rotation = Quaternion.Euler(Vector3.up * Time.time * 20.0f);
        }
    }

    IEnumerator TestClothing()
    {
        while (true)
        {
            yield return new WaitForSeconds(.2f);
            // Every 0.2 s there is a 10% chance to clear all clothing before the next item is
            // added.
            if (Random.Range(0f, 1f) < .1f)
            {
                foreach (Body b in bodies)
                {
                    b.ClearClothing();
                }
            }
            var index = Random.Range(0, clothing.Length);
            foreach (Body b in bodies)
            {
                // One random prefab index is chosen per tick, and each body gets its own active
                // copy of it.
                Clothing newClothing = Instantiate(clothing[index]);
                newClothing.gameObject.SetActive(true);
                b.RigClothing(newClothing, true, true);
            }
        }
    }

    IEnumerator Chomp()
    {
        while (true)
        {
            // Each head spends one second in the shooting look and then one second in the normal
            // look.
            yield return new WaitForSeconds(1.0f);
            foreach (var h in heads)
            {
                h.ShowShootingHead();
            }
            yield return new WaitForSeconds(1.0f);
            foreach (var h in heads)
            {
                h.ShowNormalHead();
            }
        }
    }
}
