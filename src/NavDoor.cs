/*
 * Component exposing a start Transform that is assigned in the inspector.
 */
using UnityEngine;

public class NavDoor : MonoBehaviour
{
    [SerializeField] public Transform startTransform;
}
