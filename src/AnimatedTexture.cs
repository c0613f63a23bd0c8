using UnityEngine;

public class AnimatedTexture : MonoBehaviour {

    [SerializeField]
    private Transform scaleObject;
    [SerializeField]
    private int uvAnimationTileX = 2;
    //Here you can place the number of columns of your sheet.
    [SerializeField]
    private int uvAnimationTileY = 2;
    //Here you can place the number of rows of your sheet.
    //(Here you must type 1 and not 0, because if you type 0 it will divide something by 0 somewhere and you will get an error)
    [SerializeField]
    private float scrollSpeed = 1f;

    private float framesPerSecond = 30f;
    
    void Update () {
        //Calculate index
        int index = (int) (Time.time * framesPerSecond);
        //Repeat when exhausting all cells
        index = index % (uvAnimationTileX * uvAnimationTileY);

        //Size of every cell
        Vector2 size = new Vector2(1.0f/uvAnimationTileX, 1.0f/uvAnimationTileY);

        // Only the U size is multiplied by this x scale; V keeps one cell height. The U offset
        // also scrolls constantly at scrollSpeed.
        float scale = scaleObject.transform.localScale.x;

        //split into horizontal and vertical index
        int uIndex = index % uvAnimationTileX;
        int vIndex = index / uvAnimationTileX;

        //build offset
        //v coordinate is the bottom of the image in opengl so we need to invert.
        Vector2 offset = new Vector2((uIndex * size.x) + (Time.time * scrollSpeed), 1.0f - size.y - vIndex * size.y);
        Vector2 finalSize = new Vector2(size.x * scale, size.y);

        // Renderer.material gives this renderer its own material instance, so other objects are
        // unaffected.
        GetComponent<Renderer>().material.SetTextureOffset("_MainTex", offset);
        GetComponent<Renderer>().material.SetTextureScale("_MainTex", finalSize);
    }
}
