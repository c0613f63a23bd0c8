/*
 * Static flags record whether any capture and whether a good capture has happened, and they are
 * cleared when the instance wakes. SaveCapture copies a RenderTexture into a new Texture2D held by
 * the last-awakened instance.
 */
using UnityEngine;

// Keeps track of the currently captured texture.
// This object, once created, remains persistent across scene loads.
public class CaptureManager : MonoBehaviour
{
    static CaptureManager cm;

    static bool hasCapture;
    static bool hasGoodCapture;

    [SerializeField]
    private Texture2D lastCapture;

    private void Awake()
    {
        DontDestroyOnLoad (gameObject);
        cm = this;
        Reset();
    }

    public static void Reset()
    {
        hasCapture = hasGoodCapture = false;
    }

    public static void Captured()
    {
        hasCapture = true;
    }

    public static void CapturedGood()
    {
        hasCapture = hasGoodCapture = true;
    }

    public static bool HasCapture()
    {
        return hasCapture;
    }

    public static bool HasGoodCapture()
    {
        return hasGoodCapture;
    }

    public static void SaveCapture(RenderTexture target)
    {
        // Nothing happens before any instance has woken, or when no source texture is given.
        if (cm == null || target == null)
        {
            return;
        }

        if (cm.lastCapture != null)
        {
            // The previous texture is destroyed first so that repeated saves don't pile up
            // textures.
            Destroy (cm.lastCapture);
        }

        cm.lastCapture = new Texture2D(target.width, target.height, TextureFormat.ARGB32, true);
        var rect = new Rect(0, 0, target.width, target.height);
        // ReadPixels reads from the active render target, so the target is set first and cleared
        // after Apply.
        RenderTexture.active = target;

        cm.lastCapture.ReadPixels(rect, 0, 0, true);
        cm.lastCapture.Apply();
        RenderTexture.active = null;
    }
}
