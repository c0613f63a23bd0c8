/*
 * Press fires the onClick event of a Button on the same GameObject, if one exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackButton : MonoBehaviour
{
    public int priority;
    public virtual void Press()
    {
        var button = this.GetComponent<Button>();
        if (button != null)
            if (button.onClick != null)
                button.onClick.Invoke();
    }
}
