/*
 * Fills a horizontal scroll list with one entry per head prefab, a few per frame, inside a Job.
 * Meanwhile a loading cover and progress bar are shown and the dismiss button is disabled. Once
 * the list is built, it scrolls to the selected head. Disabling the panel tears the list down, so
 * every opening rebuilds it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class HeadPanel : MonoBehaviour {
  [SerializeField] private Transform entryParent;
  [SerializeField] private HeadPanelEntry entryProto;
  [SerializeField] private Button dismissButton;
  [SerializeField] private ScrollRect scrollRect;
  [SerializeField] private Image loadingBar;
  [SerializeField] private GameObject loadingCover;

  /// <summary>
  /// True only after Populate has finished. Depopulate resets it.
  /// </summary>
  private bool populated = false;

  private int totalIndices;

  private Job populateJob = null;

  private void Awake() {
    // The prototype stays inactive so that only its clones show.
    entryProto.gameObject.SetActive(false);
  }

  private void OnEnable() {
    if (!populated) {
      // Kills a job that is still running before starting a new one.
      if (populateJob != null)
        populateJob.Kill();

      populateJob = new Job(Populate(), true);
    }
  }

  private void OnDisable() {
    Depopulate();
  }

  IEnumerator Populate() {
    loadingCover.SetActive(true);
    loadingBar.fillAmount = 0f;
    dismissButton.enabled = false;
    PrefabFactory.PrefabEntry[] entries = PrefabFactory.Instance().headEntries;

    int selectedIndex = 0;
    totalIndices = entries.Length;

    for (int i = 0; i < entries.Length; i++) {
      HeadPanelEntry clone = Instantiate(entryProto, entryParent);
      clone.gameObject.SetActive(true);
      clone.Populate(entries[i].id, i);
      if (string.Equals(Head.SelectedHeadId(), entries[i].id))
        selectedIndex = i;

      // Example: with 5 entries, i = 2 fills 2/4 = 0.5. A single entry fills 1.
      loadingBar.fillAmount = entries.Length > 1 ? (float)i / (entries.Length - 1) : 1f;
      // Yields after i = 0, 2, 4 and so on, so the first frame builds one entry and later frames
      // two each.
      if (i % 2 == 0)
        yield return new WaitForEndOfFrame();
    }

    // The scroll is applied a frame after the last entry is created.
    yield return new WaitForEndOfFrame();

    // Scroll to selected one
    ScrollToIndex(selectedIndex);

    yield return new WaitForEndOfFrame();

    loadingCover.SetActive(false);
    dismissButton.enabled = true;
    populated = true;
  }

  /// <summary>
  /// Example with 10 entries: indices 0 and 1 map to 0, indices 8 and 9 map to 1, and index 5 maps
  /// to InverseLerp(2, 7, 5) = 0.6.
  /// </summary>
  public void ScrollToIndex(int index) {
    if (index <= 1)
      scrollRect.horizontalNormalizedPosition = 0;
    else if (index >= totalIndices - 2)
      scrollRect.horizontalNormalizedPosition = 1;
    else
      scrollRect.horizontalNormalizedPosition = Mathf.Lerp(0, 1, Mathf.InverseLerp(2f, totalIndices - 3, index));

    // Clears any scroll momentum so the jump stays where it was set.
    scrollRect.velocity = Vector2.zero;
  }

  public void Depopulate() {
    // A job still running is stopped too, and its partial entries removed.
    if (populated || populateJob != null) {
      if (populateJob != null)
        populateJob.Kill();
      populateJob = null;

      // Remove existing entries
      foreach (Transform t in entryParent) {
        // The prototype is kept so the list can be rebuilt. Destroy is deferred, so the loop is
        // not changed while it iterates.
        if (t != entryProto.transform && t != entryParent)
          Destroy(t.gameObject);
      }
      populated = false;
    }
  }

  public float HorizontalNormalizedPosition() {
    return scrollRect.horizontalNormalizedPosition;
  }
}
