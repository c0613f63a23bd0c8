/*
 * One card in the head panel showing a live 3D head. It hides its contents while scrolled far from
 * view, and a click on an unlocked head saves the choice, refreshes the soldier stand and closes
 * the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HeadPanelEntry : MonoBehaviour {
  [SerializeField] private Transform headModelParent;
  [SerializeField] private GameObject lockObject;
  [SerializeField] private Text lockText;
  [SerializeField] private HeadPanel headPanel;

  [SerializeField] private GameObject selectedImage;

  [SerializeField] private RectTransform scrollRect;

  [SerializeField] private GameObject contents;
  [SerializeField] private Image mainImage;

  private string id = string.Empty;

  private bool locked = false;

  private int index;

  /// <summary>
  /// Cached x position, so the visibility test runs only after the card moves.
  /// </summary>
  private float lastX;

  private bool shouldShow;

  private void Update() {
    if (lastX != transform.position.x) {
      // Shown while within 0.6 widths of the scroll rect's pivot. Example: at width 1000, the card
      // shows within 600 units.
      shouldShow = Mathf.Abs(scrollRect.InverseTransformPoint(transform.position).x) <= scrollRect.rect.width * 0.6f;
      if (shouldShow != contents.activeSelf) {
        contents.SetActive(shouldShow);
        mainImage.enabled = shouldShow;
      }
      lastX = transform.position.x;
    }
  }

  /// <summary>
  /// Destroys the whole card if the head cannot be created. The panel still counted that index.
  /// </summary>
  public void Populate(string headId, int index) {
    this.index = index;

    Head head = Head.Create(headId);
    if (head == null) {
      Destroy(gameObject);
      return;
    }
    head.transform.SetParent(headModelParent);
    head.transform.localPosition = Vector3.zero;
    head.transform.localRotation = Quaternion.Euler(Vector3.up * 15);
    head.transform.localScale = Vector3.one;


    // Shadows are turned off and the UI layer is set on the head so it renders with the UI.
    MeshRenderer[] meshes = GetComponentsInChildren<MeshRenderer>();
    foreach (MeshRenderer mr in meshes) {
      mr.receiveShadows = false;
      mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
    }
    Util.SetLayerRecursively(head.gameObject, LayerMask.NameToLayer("UI"));

    if (head.IsUnlocked()) {
      lockObject.SetActive(false);
      locked = false;
    } else {
      lockObject.SetActive(true);
      locked = true;
    }

    this.id = headId;

    if (string.Equals(Head.SelectedHeadId(), headId)) {
      Select();
      // Select shows the shooting head at once, but Head.Start runs later and switches to the
      // normal head. The coroutine shows the shooting head again after the frame ends.
      StartCoroutine(switchHead(true));
    } else {
      Deselect();
    }
  }

  public void OnButtonPressed() {
    if (!locked && !string.IsNullOrEmpty(id)) {

      // Writes the same key as Head.Select, whose unlocked check is covered by the locked test
      // above.
      PlayerPrefs.SetString("selectedHead", id);

      SoldierStand.Instance().Repopulate();

      SoundManager.PlaySound2D(GameSound.PerkSelect_Other);

      // Disabling the panel runs its Depopulate, which schedules every entry, this one included,
      // for destruction. The next opening rebuilds the list with the new selection.
      headPanel.gameObject.SetActive(false);

      // Deselect all other ones
      HeadPanelEntry[] entries = headPanel.GetComponentsInChildren<HeadPanelEntry>();
      foreach (HeadPanelEntry h in entries)
        h.Deselect();

      Select();
    } else
      SoundManager.PlaySound2D(GameSound.Menu_Error);
  }

  /// <summary>
  /// Also scrolls the panel to this card's index.
  /// </summary>
  public void Select() {
    selectedImage.SetActive(true);
    SwitchHead(true);
    headPanel.ScrollToIndex(index);
  }

  public void Deselect() {
    selectedImage.SetActive(false);
    SwitchHead(false);
  }

  private void SwitchHead(bool shooting) {
    Head head = GetComponentInChildren<Head>();
    if (head != null) {
      if (shooting) {
        head.ShowShootingHead();
      } else {
        head.ShowNormalHead();
      }
    }
  }

  private IEnumerator switchHead(bool shooting) {
    yield return new WaitForEndOfFrame();

    Head head = GetComponentInChildren<Head>();
    if (head != null) {
      if (shooting) {
        head.ShowShootingHead();
      } else {
        head.ShowNormalHead();
      }
    }
  }
}
