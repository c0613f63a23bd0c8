/*
 * An empty MonoBehaviour; attached to an object, it does nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MatchOverMPEnable : MonoBehaviour
{
    
}
