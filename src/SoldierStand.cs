/*
 * Builds the menu soldier from the currently selected head, clothing and default gun, and rebuilds
 * it every time the stand is enabled. Repopulate first clears everything under bodyParent. It then
 * creates the head and a body that matches it, and parents the body at bodyParent's origin. Next
 * it rigs one item for each clothing slot that has a selection, plus the default gun. Finally a
 * coroutine moves the whole body to the UI_World layer. The static instance is set in Awake, so
 * Instance returns null before then and afterwards returns the most recently awakened stand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


// SoldierStand holds the menu soldier and maintains the customization we show him in the stand.
// The Soldier Stand MUST be initialized prior to the Main Menu!
public class SoldierStand : MonoBehaviour
{
    [SerializeField] Transform bodyParent;

    #region Singleton Pattern
    static SoldierStand _instance;
    public static SoldierStand Instance()
    {
        return _instance;
    }
    void Awake()
    {
        _instance = this;
        // Survives scene loads, so the stand and its soldier stay valid after the scene changes.
        DontDestroyOnLoad(gameObject);
    }
    #endregion
    #region Unity Routines
    void OnEnable()
    {
        Repopulate();
    }
    public void Repopulate()
    {
        // Get rid of all the old junk.
        var allClothing = bodyParent.GetComponentsInChildren<Clothing>();
        // Clothing is recycled first, and then every direct child of bodyParent is destroyed.
        foreach (var c in allClothing)
        {
            if (c != bodyParent)
            {
                c.Recycle();
            }
        }
        // Iterating a Transform gives only its direct children. Deeper objects are destroyed along
        // with their parent.
        foreach (Transform t in bodyParent)
        {
            if (t != bodyParent)
            {
                Destroy(t.gameObject);
            }
        }

        // The head is created first because its male flag decides which body is created.
        var head = Head.Create(Head.SelectedHeadId());

        var body = Body.Create(head.male);
        var animator = body.GetComponentInChildren<Animator>();
        animator.SetTrigger("Menu");
        body.transform.SetParent(bodyParent);
        // With a zeroed local transform, the body sits exactly at bodyParent's origin with
        // bodyParent's orientation.
        body.transform.localScale = Vector3.one;
        body.transform.localPosition = Vector3.zero;
        body.transform.localRotation = Quaternion.identity;
        body.RigHead(head);
        body.RigAimUpPivot();

        // build the player
        var hat = Clothing.SelectedClothingId(Clothing.Type.HAT);
        // A null or empty id means nothing is selected for that slot, so the slot is skipped. The
        // four slots below follow the same rule.
        if (!string.IsNullOrEmpty(hat))
        {
            Clothing clothing = PrefabFactory.Instance().CreateClothingPrefab(hat).GetComponent<Clothing>();
            body.RigClothing(clothing, addFoliagePenetrator: true, dropCurrent: false);
        }

        var mask = Clothing.SelectedClothingId(Clothing.Type.MASK);
        if (!string.IsNullOrEmpty(mask))
        {
            Clothing clothing = PrefabFactory.Instance().CreateClothingPrefab(mask).GetComponent<Clothing>();
            body.RigClothing(clothing, addFoliagePenetrator: true, dropCurrent: false);
        }

        var shirt = Clothing.SelectedClothingId(Clothing.Type.SHIRT);
        if (!string.IsNullOrEmpty(shirt))
        {
            Clothing clothing = PrefabFactory.Instance().CreateClothingPrefab(shirt).GetComponent<Clothing>();
            body.RigClothing(clothing, addFoliagePenetrator: true, dropCurrent: false);
        }

        var pants = Clothing.SelectedClothingId(Clothing.Type.PANTS);
        if (!string.IsNullOrEmpty(pants))
        {
            Clothing clothing = PrefabFactory.Instance().CreateClothingPrefab(pants).GetComponent<Clothing>();
            body.RigClothing(clothing, addFoliagePenetrator: true, dropCurrent: false);
        }

        var shoes = Clothing.SelectedClothingId(Clothing.Type.SHOES);
        if (!string.IsNullOrEmpty(shoes))
        {
            Clothing clothing = PrefabFactory.Instance().CreateClothingPrefab(shoes).GetComponent<Clothing>();
            body.RigClothing(clothing, addFoliagePenetrator: true, dropCurrent: false);
        }

        // The stand always shows the default gun, not a selected one.
        var gunDescriptor = Gun.DefaultDescriptor();
        var gun = Gun.CreateFromDescriptor(gunDescriptor);
        body.RigGun(gun);

        // .... change to the menu scene layer.
        StartCoroutine(WaitThenChangeLayer(body));
    }


    /// <summary>
    /// The layer change waits until the end of the current frame, after that frame has rendered,
    /// and is then applied to the body and all of its children.
    /// </summary>
    IEnumerator WaitThenChangeLayer(Body b)
    {
        yield return new WaitForEndOfFrame();
        Util.SetLayerRecursively(b.gameObject, LayerMask.NameToLayer("UI_World"));
    }

    // Update is called once per frame
    void Update()
    {

    }
    #endregion
}
