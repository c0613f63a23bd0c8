/*
 * Head cosmetic with two models, normal and shooting, of which only one is active at a time. The
 * chosen head id and swatch index are stored in PlayerPrefs, and Create builds a Head from the
 * prefab factory.
 */
using UnityEngine;

public class Head : BodyPart {
  [SerializeField] private GameObject headModel_normal;
  [SerializeField] private GameObject headModel_shooting;

  [SerializeField] public Color skinColor;
  [SerializeField] public bool male;

  /// <summary>
  /// When set, Start leaves the active model alone. Otherwise Start switches to the normal head,
  /// overriding any earlier ShowShootingHead.
  /// </summary>
  [HideInInspector] public bool skipNormalStart;

  protected override void Start() {
    base.Start();
    if (!skipNormalStart)
      ShowNormalHead();
  }

  /// <summary>
  /// Returns null when the model is unassigned.
  /// </summary>
  public Transform NormalTransform() {
    if (headModel_normal == null)
      return null;
    return headModel_normal.transform;
  }

  public Transform ShootingTransform() {
    if (headModel_shooting == null)
      return null;
    return headModel_shooting.transform;
  }

  public void ShowNormalHead() {
    headModel_normal.SetActive(true);
    headModel_shooting.SetActive(false);
  }

  public void ShowShootingHead() {
    headModel_normal.SetActive(false);
    headModel_shooting.SetActive(true);
  }

  /// <summary>
  /// Locked heads are refused with false. Otherwise the id is stored under the same key that
  /// SelectedHeadId reads.
  /// </summary>
  public override bool Select() {
    if (!unlocked)
      return false;

    PlayerPrefs.SetString("selectedHead", id);
    return true;
  }

  /// <summary>
  /// Falls back to the game's default head id when none was ever chosen.
  /// </summary>
  public static string SelectedHeadId() {
    if (PlayerPrefs.HasKey("selectedHead")) {
      return PlayerPrefs.GetString("selectedHead");
    } else
      return GameController.defaultHeadId;
  }

  public static int SelectedHeadSwatchId() {
    if (PlayerPrefs.HasKey("headSwatch")) {
      return PlayerPrefs.GetInt("headSwatch");
    } else
      return 0;
  }

  /// <summary>
  /// Null when the factory returns nothing or the object has no Head.
  /// </summary>
  public static Head Create(string id) {
    Head head = null;
    GameObject item = PrefabFactory.Instance().CreateHeadPrefab(id);
    if (item != null) {
      head = item.GetComponent<Head>();
      if (head != null) {
        return head;
      }
    }
    return head;
  }

  public static void SetSelectedHeadSwatch(int i) {
    PlayerPrefs.SetInt("headSwatch", i);
  }
}
