using UnityEngine;

public class SkinPart : MonoBehaviour
{
    #region Public Methods
    // Makes every part of this piece of clothing a specific color for the player.
    public Material Colorize(Color color)
    {
        Material shareMaterial = null;
        foreach (var r in GetComponentsInChildren<MeshRenderer>(true))
        {
            // Only the first renderer asks the factory for a material; every later child reuses
            // that one, so all parts end up sharing a single instance.
            if (shareMaterial != null)
            {
                // Share the material so we don't hit Unity's internal material creation limit.
                Destroy(r.material);
                r.sharedMaterial = shareMaterial;
            }
            else
            {
                // Find out if there's an EXACT mathcing problem.
                shareMaterial = PrefabFactory.Instance().SkinMaterial(color, r.material);
                // Reading r.material makes a per-renderer copy, so it is destroyed before swapping
                // in the shared one to keep copies from piling up.
                Destroy(r.material);

                // And then apply that material to the renderer. Cut down on draw calls.
                r.sharedMaterial = shareMaterial;
            }
        }

        // Returns null when the piece has no mesh renderers, including inactive ones.
        return shareMaterial;
    }

    /// <summary>
    /// Same swap as Colorize, but with a material the caller supplies, so no factory lookup is
    /// done.
    /// </summary>
    public void ShareMaterial(Material sharedMaterial)
    {
        // Find EVERY mesh renderer that's part of us.
        foreach (var r in GetComponentsInChildren<MeshRenderer>(true))
        {
            // Share the material so we don't hit Unity's internal material creation limit.
            Destroy(r.material);
            r.sharedMaterial = sharedMaterial;
        }
    }
    #endregion

    #region Unity Encapsulation
    void OnDestroy()
    {
    }
    #endregion
}
