/*
 * Colorize tints the main image with the given color and the dark image at 60% of that color,
 * keeping each image's own alpha, and writes the player name into the label.
 */
using UnityEngine;

using UnityEngine.UI;

public class SpawnMarker : MonoBehaviour
{
    [SerializeField] Image mainImage;
    [SerializeField] Image darkImage;
    [SerializeField] Text nameText;

    public void Colorize(Color color, string playerName)
    {
        // Reset the color of our existing image
        mainImage.color = new Color(color.r, color.g, color.b, mainImage.color.a);

        darkImage.color = new Color(color.r * 0.6f, color.g * 0.6f, color.b * 0.6f, darkImage.color.a);

        nameText.text = playerName;
    }
}
