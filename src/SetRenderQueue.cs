/*
 * Sets every material on this object's Renderer to one render queue value, 3000 unless changed,
 * once when the component wakes.
 */
using UnityEngine;

[AddComponentMenu("Rendering/SetRenderQueue")]
public class SetRenderQueue : MonoBehaviour
{
    [SerializeField] protected int queue = 3000;

    protected void Awake()
    {
        Material[] materials = GetComponent<Renderer>().materials;
        foreach (Material mat in materials)
        {
            mat.renderQueue = queue;
        }
    }
}
