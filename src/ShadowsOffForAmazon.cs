/*
 * Declares an empty component with no fields or methods, so attaching it has no effect of its own.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class ShadowsOffForAmazon : MonoBehaviour
{
}
