/*
 * Fills a scrollable grid with starter clothing entries for one clothing type, spread over frames
 * by a job started on enable and torn down on disable. Population copies a hidden prototype entry
 * per item, updates a loading bar, scrolls to the top and then highlights the equipped item.
 * ScrollToIndex turns an entry index into a vertical scroll position, assuming three entries per
 * row. RemoveClothing unequips the type, refreshes the menu, clears highlights and hides the
 * panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ClothingPanel : MonoBehaviour {

    [SerializeField]
    public Clothing.Type clothingType;
    [SerializeField]
    private Transform entryParent;
    [SerializeField]
    private ClothingPanelEntry entryProto;
    [SerializeField]
    private Button dismissButton;
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private Image loadingBar;
    [SerializeField]
    private GameObject loadingCover;
    [SerializeField]
    private Transform removeButton;

    private bool populated = false;

    private Job populateJob = null;

    private int totalIndices;

    private void Awake() {
        // The prototype stays under the entry parent as a template; hiding it keeps it out of view
        // and out of the selected-entry search, which only sees active children.
        entryProto.gameObject.SetActive(false);
    }

    public void OnEnable() {
        if (!populated) {
            // A leftover job is killed first so two populate coroutines never add entries at once.
            if (populateJob != null) {
                populateJob.Kill();
            }
            populateJob = new Job(Populate(), true);
        }
    }

    public void OnDisable() {
        Depopulate();
    }

    private IEnumerator Populate() {
        loadingCover.SetActive(true);
        loadingBar.fillAmount = 0;
        dismissButton.enabled = false;

        var entries = PrefabFactory.Instance().StarterClothingEntries(clothingType);
        if (entries != null && entries.Length > 0) {
            totalIndices = entries.Length;
            for (int i = 0; i < entries.Length; i++) {
                ClothingPanelEntry entry = Instantiate(entryProto, entryParent);
                entry.gameObject.SetActive(true);
                entry.Populate(entries[i].id, i);
                // Progress fraction, e.g. with 5 entries, i = 2 gives 2 / 4 = 0.5 and the last
                // entry gives 1.
                loadingBar.fillAmount = i / ((float)entries.Length - 1);
                // After the first entry, yields every second entry, so at most two entries are
                // created per frame.
                if (i % 2 == 0) {
                    yield return new WaitForEndOfFrame();
                }
            }
            yield return new WaitForEndOfFrame();

            ScrollToIndex(0);

            yield return new WaitForEndOfFrame();
        }

        // Find the selected clothing
        string selected = Clothing.SelectedClothingId(clothingType);
        if (!string.IsNullOrEmpty(selected)) {
            // Passing false skips inactive children, including the hidden prototype.
            ClothingPanelEntry[] entriesInPanel = entryParent.GetComponentsInChildren<ClothingPanelEntry>(false);
            foreach (ClothingPanelEntry entry in entriesInPanel) {
                if (string.Equals(selected, entry.id)) {
                    entry.Select();
                    break;
                }
            }
        }

        loadingCover.SetActive(false);

        dismissButton.enabled = true;
        populated = true;
    }

    /// <summary>
    /// Example with 12 entries and index 4: index becomes 5, indexPos 1, totalIndicesPos 4; 1 is
    /// below 12 / 3 = 4, so the result is Lerp(0.75, 0.25, InverseLerp(1, 2, 1) = 0) = 0.75. Index
    /// 0 gives indexPos 0 and scrolls to the top.
    /// </summary>
    public void ScrollToIndex(int index) {
        index++;
        int indexPos = index / 3;
        int totalIndicesPos = Mathf.CeilToInt(totalIndices / 3f);

        if (indexPos <= 0) {
            scrollRect.verticalNormalizedPosition = 1;
        } else if (indexPos >= (totalIndices / 3)) {
            scrollRect.verticalNormalizedPosition = 0;
        } else {
            scrollRect.verticalNormalizedPosition = Mathf.Lerp(1 - (1f/totalIndicesPos), 1f / totalIndicesPos, Mathf.InverseLerp(1, totalIndicesPos - 2, indexPos));
        }

        // Clears any leftover scroll momentum so the set position holds.
        scrollRect.velocity = Vector2.zero;
    }

    /// <summary>
    /// Clears when populated or while the population job still runs. The prototype and the remove
    /// button share the entry parent and are kept.
    /// </summary>
    public void Depopulate() {
        if (populated || populateJob != null) {
            if (populateJob != null) {
                populateJob.Kill();
            }
            populateJob = null;

            // Destroy is deferred until the end of the frame, so children can be removed while the
            // parent is enumerated.
            foreach (Transform entryTr in entryParent) {
                if (entryTr != entryProto.transform && entryTr != entryParent && entryTr != removeButton) {
                    GameObject.Destroy(entryTr.gameObject);
                }
            }
            
            populated = false;
        }
    }

    public float HorizontalNormalizedPosition() {
        return scrollRect.horizontalNormalizedPosition;
    }

    public void RemoveClothing() {
        Clothing.DeselectClothing(clothingType);
        SoundManager.PlaySound2D(GameSound.Menu_Remove_Clothing, 1f);
        SoldierStand.Instance().Repopulate();
        CurrencyUI.Instance().transform.GetChild(0).gameObject.SetActive(true);
        MenuCharacter.Instance().CheckDoTutorial();

        ClothingPanelEntry[] clothingEntries = GetComponentsInChildren<ClothingPanelEntry>();
        foreach (ClothingPanelEntry clothingEntry in clothingEntries) {
            clothingEntry.Deselect();
        }

        // Deactivating runs OnDisable, which depopulates the entries.
        this.gameObject.SetActive(false);
    }
}
