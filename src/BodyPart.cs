/*
 * Keeps a body part's unlocked flag, which Start loads from PlayerPrefs under the serialized id
 * and Unlock saves there as 1. CreateRandom spawns a random head through Head.Create and
 * PrefabFactory, turns shadows off on its renderers and moves it to the UI layer.
 */
using UnityEngine;

public class BodyPart : MonoBehaviour
{
    [SerializeField]
    protected string id; // Use this id to save current status
    protected bool unlocked;

    private void Awake()
    {
    }

    protected virtual void Start()
    {
        if (PlayerPrefs.HasKey(id)) {
            // PlayerPrefs stores no bools, so 1 means unlocked and any other saved int reads as
            // locked.
            unlocked = PlayerPrefs.GetInt(id) == 1;
        } else {
            unlocked = false;
        }
    }

    // Create a random body
    public static BodyPart CreateRandom()
    {
        BodyPart bodyPart = Head.Create(PrefabFactory.Instance().RandomHeadPrefabId());

        foreach (MeshRenderer renderer in bodyPart.GetComponentsInChildren<MeshRenderer>())
        {
            renderer.receiveShadows = false;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        // This is applied to the whole hierarchy so that child meshes also render on the UI layer.
        Util.SetLayerRecursively(bodyPart.gameObject, LayerMask.NameToLayer("UI"));
        bodyPart.name = "RandomBodyPart";

        return bodyPart;
    }

    public string Id()
    {
        return id;
    }

    public bool IsUnlocked()
    {
        return true;
    }

    public static bool IsUnlocked(string id)
    {
        return true;
    }

    public void Unlock()
    {
        unlocked = true;
        PlayerPrefs.SetInt(id, 1);
    }

    public virtual bool Select()
    {
        return false;
    }

    public Color GetGibsColor()
    {
        return Color.red;
    }

    public void StopAnimations()
    {
        Animator animator = gameObject.GetComponent<Animator>();
        if (animator != null)
        {
            animator.enabled = false;
        }
    }
}
