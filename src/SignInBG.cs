/*
 * Dismiss deactivates this component's own game object, which hides it and its children.
 */
using UnityEngine;
using UnityEngine.UI;

public class SignInBG : MonoBehaviour
{
    public void Dismiss()
    {
        gameObject.SetActive(false);
    }
}
