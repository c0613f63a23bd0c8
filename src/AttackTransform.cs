using UnityEngine;

/// <summary>
/// Marks a point that can be attacked, with a priority for picking between targets.
/// </summary>
public class AttackTransform : MonoBehaviour
{

    [SerializeField]
    public int priority; //0 is lowest priority target
}
