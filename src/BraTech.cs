/*
 * Tints all child MeshRenderers, inactive ones included, with one color and returns the material
 * they share. OnDestroy destroys each child renderer's material.
 */
using UnityEngine;

public class BraTech : MonoBehaviour
{
    public Material Colorize(Color color)
    {
        Material material = null;

        foreach (MeshRenderer renderer in GetComponentsInChildren<MeshRenderer>(true))
        {
            if (material != null)
            {
                // Reusing the first tinted instance avoids making one material copy per renderer.
                renderer.sharedMaterial = material;
            }
            else
            {
                renderer.material.color = color;
                material = renderer.material;
            }
        }

        return material;
    }

    void OnDestroy()
    {
        foreach (MeshRenderer renderer in GetComponentsInChildren<MeshRenderer>(true))
        {
            Destroy(renderer.material);
        }
    }
}
