/*
 * Every frame, blends the color of each Text and Image on this object between colorA and colorB,
 * following a sine wave over time.
 */
using UnityEngine;
using UnityEngine.UI;

public class SinColor : MonoBehaviour
{
    [SerializeField] Color colorA;
    [SerializeField] Color colorB;
    [SerializeField] float speed;

    // Update is called once per frame
    void Update()
    {
        foreach (Text t in GetComponents<Text>())
        {
            // Sine runs from -1 to 1, so adding 1 and halving gives a 0..1 blend. A sine of 0
            // gives the midpoint.
            t.color = Color.Lerp(colorA, colorB, (Mathf.Sin(speed * Time.time) + 1) * 0.5f);
        }
        foreach (Image img in GetComponents<Image>())
        {
            img.color = Color.Lerp(colorA, colorB, (Mathf.Sin(speed * Time.time) + 1) * 0.5f);
        }
    }

    public void ChangeColors(Color a, Color b) {
        colorA = a;
        colorB = b;
    }
}
