/*
 * One entry in the character panel that shows a frozen preview of a body wearing the given head.
 * Populate rigs the head onto a body, places it under bodyModelParent, turns off shadows, moves it
 * to the UI layer and disables its animators, then sets the lock state from the head. Pressing the
 * button on an unlocked entry stores its id under the selectedHead preference, refreshes the
 * soldier stand, hides the panel, deselects every entry and selects this one. Select and Deselect
 * toggle the highlight and the head's shooting or normal look, and Select also scrolls the panel.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class CharacterPanelEntry : MonoBehaviour
{
    [SerializeField]
    private Transform bodyModelParent;
    [SerializeField]
    private GameObject lockObject;
    [SerializeField]
    private Text lockText;
    [SerializeField]
    private CharacterPanel characterPanel;
    [SerializeField]
    private GameObject selectedImage;
    [SerializeField]
    private RectTransform scrollRect;
    [SerializeField]
    private GameObject contents;
    [SerializeField]
    private Image mainImage;

    private bool locked;
    /// <summary>
    /// Stays empty when Populate bails out early, and OnButtonPressed then refuses the press.
    /// </summary>
    private string id = "";

    /// <summary>
    /// Passed to CharacterPanel.ScrollToIndex when this entry is selected.
    /// </summary>
    private int index;

    public void Populate(string headId, int index)
    {
        this.index = index;

        var head = Head.Create(headId);

        if (head == null)
        {
            // Prefabs aren't defined, so we shouldn't have this entry at all.
            Destroy(gameObject);
            return;
        }

        // The body is picked by the head's male flag; if it cannot be made the head is destroyed
        // too so it is not left behind.
        var body = Body.Create(head.male);
        if (body == null)
        {
            Destroy(head.gameObject);
            Destroy(gameObject);
            return;
        }

        body.RigHead(head);

        body.transform.SetParent(bodyModelParent);
        body.transform.localPosition = Vector3.zero;
        // Turned -15 degrees on the Y axis for the preview.
        body.transform.localRotation = Quaternion.Euler(0, -15, 0);
        body.transform.localScale = Vector3.one;

        // Searches the whole entry, so the newly parented body's renderers are included.
        var meshRenderers = GetComponentsInChildren<MeshRenderer>();
        foreach (var meshRenderer in meshRenderers)
        {
            meshRenderer.receiveShadows = false;
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        Util.SetLayerRecursively(body.gameObject, LayerMask.NameToLayer("UI"));

        var animators = body.GetComponentsInChildren<Animator>();
        foreach (var animator in animators)
        {
            // With animators off, the preview keeps a fixed pose.
            animator.enabled = false;
        }

        if (head.IsUnlocked())
        {
            lockObject.SetActive(false);
            locked = false;
        }
        else
        {
            lockObject.SetActive(true);
            locked = true;
        }

        // Assigned only after every step succeeded.
        this.id = headId;

        if (string.Equals(Head.SelectedHeadId(), headId))
        {
            Select();

            // Re-applies the shooting head after the end of the frame, besides the immediate call
            // made by Select.
            StartCoroutine(switchHead(true));
        }
        else
            Deselect();
    }

    public void OnButtonPressed()
    {
        // Locked or unpopulated entries only play the error sound.
        if (!locked && !string.IsNullOrEmpty(id))
        {
            PlayerPrefs.SetString("selectedHead", id);
            SoldierStand.Instance().Repopulate();

            SoundManager.PlaySound2D(GameSound.Menu_Switch, 1);

            // Hiding the panel runs its OnDisable, which destroys the entries, this one included;
            // Destroy is deferred, so the rest of this method still runs.
            characterPanel.gameObject.SetActive(false);
            CurrencyUI.Instance().transform.GetChild(0).gameObject.SetActive(true);

            MenuCharacter.Instance().CheckDoTutorial();

            var entries = characterPanel.GetComponentsInChildren<CharacterPanelEntry>();
            foreach (var entry in entries)
            {
                entry.Deselect();
            }

            Select();
        }
        else
        {
            SoundManager.PlaySound2D(GameSound.Menu_Error, 1);
            return;
        }
    }

    public void Select()
    {
        selectedImage.SetActive(true);
        SwitchHead(true);
        // Keeps the selected entry in view.
        characterPanel.ScrollToIndex(index);
    }

    public void Deselect()
    {
        selectedImage.SetActive(false);
        SwitchHead(false);
    }

    /// <summary>
    /// Acts on the first Head found under this entry and does nothing if there is none.
    /// </summary>
    private void SwitchHead(bool shooting)
    {
        var head = GetComponentInChildren<Head>();

        if (head != null)
        {
            if (shooting)
                head.ShowShootingHead();
            else
                head.ShowNormalHead();
        }
    }

    /// <summary>
    /// Same as SwitchHead, but runs only after the current frame ends.
    /// </summary>
    IEnumerator switchHead(bool shooting)
    {
        yield return new WaitForEndOfFrame();
        
        Head head = GetComponentInChildren<Head>();

        if(head != null)
        {
            if (shooting)
                head.ShowShootingHead();
            else
                head.ShowNormalHead();
        }
    }
}
