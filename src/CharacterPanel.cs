/*
 * Builds a horizontally scrolling list of character entries, one instantiated per head entry from
 * PrefabFactory, spread over several frames while a loading cover and fill bar show progress.
 * OnEnable starts the Populate coroutine through a Job unless the list is already built, and
 * OnDisable calls Depopulate, which kills any running job and destroys the created entries. The
 * populated flag and populateJob together tell whether there is anything to tear down.
 * ScrollToIndex turns an entry index into a normalized scroll position and is also called by
 * entries when they are selected.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class CharacterPanel : MonoBehaviour
{
    [SerializeField]
    private Transform entryParent;
    [SerializeField]
    private CharacterPanelEntry entryProto;
    [SerializeField]
    private Button dismissButton;
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private Image loadingBar;
    [SerializeField]
    private GameObject loadingCover;

    private bool populated;

    private int totalIndices;

    private Job populateJob;

    private void Awake()
    {
        // The prototype stays hidden and is only cloned; Depopulate skips it so it can be cloned
        // again.
        entryProto.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        if (!populated)
        {
            // Killing an earlier job keeps two coroutines from adding entries at the same time.
            if (populateJob != null)
                populateJob.Kill();
            populateJob = new Job(Populate(), true);
        }
    }

    private void OnDisable()
    {
        Depopulate();
    }

    private IEnumerator Populate()
    {
        loadingCover.SetActive(true);
        loadingBar.fillAmount = 0;
        // Dismissing is blocked until Populate has finished.
        dismissButton.enabled = false;

        var headEntries = PrefabFactory.Instance().headEntries;
        var currentIndex = 0;

        // ScrollToIndex relies on this count, which includes head entries whose panel entry later
        // destroys itself.
        totalIndices = headEntries.Length;

        for (var i = 0; i < headEntries.Length; i++)
        {
            var entry = Instantiate(entryProto, entryParent);
            entry.gameObject.SetActive(true);
            entry.Populate(headEntries[i].id, i);

            // Stays 0 if no head matches the selected id.
            if (string.Equals(Head.SelectedHeadId(), headEntries[i].id))
                currentIndex = i;

            // With a single head the bar is full at once.
            loadingBar.fillAmount = headEntries.Length > 1 ? (float)i/(headEntries.Length - 1) : 1f;

            // Every 2 characters, we do this!
            if (i%2 == 0)
                yield return new WaitForEndOfFrame();
        }

        // Lets the added entries go through a frame before the scroll position is set.
        yield return new WaitForEndOfFrame();

        ScrollToIndex(currentIndex);

        yield return new WaitForEndOfFrame();

        loadingCover.SetActive(false);
        dismissButton.enabled = true;
        // Set only at the very end, so a disable before this point is still caught by the
        // populateJob check.
        populated = true;
    }

    /// <summary>
    /// Indices 0 and 1 map to 0, the last two to 1, and the rest linearly from 2 to totalIndices-3;
    /// with totalIndices 10, index 5 gives (5-2)/(7-2) = 0.6.
    /// </summary>
    public void ScrollToIndex(int index)
    {
        // Snap to ends.
        if (index <= 1)
            scrollRect.horizontalNormalizedPosition = 0;
        else if (index >= totalIndices - 2)
            scrollRect.horizontalNormalizedPosition = 1;
        else
            scrollRect.horizontalNormalizedPosition = Mathf.Lerp(0, 1, Mathf.InverseLerp(2, totalIndices - 3, index));

        // Clearing velocity stops scroll inertia from carrying the view past the position just
        // set.
        scrollRect.velocity = Vector2.zero;
    }

    public void Depopulate()
    {
        // A job still running is stopped too, and its partial entries removed.
        if (populated || populateJob != null)
        {
            if (populateJob != null)
                populateJob.Kill();
            populateJob = null;

            // Walks the entries' parent and destroys each clone; the prototype is kept.
            foreach (Transform t in entryParent)
            {
                if (t != entryProto.transform && t != entryParent)
                    Destroy(t.gameObject);
            }

            populated = false;
        }
    }

    public float HorizontalNormalizedPosition()
    {
        return scrollRect.horizontalNormalizedPosition;
    }
}
