/*
 * Switches between a regular and a Christmas look by activating one assigned object and
 * deactivating the other; either object may be unassigned and is then skipped.
 */
using UnityEngine;

public class ChristmasObject : MonoBehaviour
{
    [SerializeField]
    private GameObject regularObj;
    [SerializeField]
    private GameObject xmasObj;

    private void Start()
    {
    }

    public void MakeChristmas()
    {
        if(xmasObj != null)
            xmasObj.SetActive(true);

        if (regularObj != null)
            regularObj.SetActive(false);
    }

    public void MakeRegular()
    {
        if(xmasObj != null)
            xmasObj.SetActive(false);

        if (regularObj != null)
            regularObj.SetActive(true);
    }
}
