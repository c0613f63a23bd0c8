/*
 * Mirrors a slider's value into a static field, read in Awake and updated by OnValueChange.
 */
using UnityEngine;
using UnityEngine.UI;

public class MotionSmoothing : MonoBehaviour
{

    public static float value;

    void Awake()
    {
        value = GetComponent<Slider>().value;
    }

    public void OnValueChange(float val) 
    {
        value = val;
    }

}
