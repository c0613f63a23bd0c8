/*
 * Renders objectToRender into a PNG file. The main camera is made orthographic, limited to a
 * bottom-left viewport of imageWidth by imageHeight pixels and pointed at the object's renderer
 * bounds. After the frame ends, those pixels are read back, pixels matching the background are
 * given zero alpha, and the file is written one folder above Application.dataPath. The camera
 * keeps these settings afterwards.
 */
using System;
using UnityEngine;
using System.Collections;

public class ObjectToBillboard : MonoBehaviour
{
    public GameObject objectToRender;
    public int imageWidth = 128;
    public int imageHeight = 128;

    private void Start()
    {
        if (objectToRender)
            StartCoroutine(ConvertToImage());
    }

    IEnumerator ConvertToImage()
    {
        Camera camera = Camera.main;
        camera.orthographic = true;
        float texWidth = imageWidth;
        texWidth /= Screen.width;
        float texHeight = imageHeight;
        texHeight /= Screen.height;
        // Viewport rects are fractions of the screen, so 128 pixels on a 1280-wide screen gives a
        // width of 0.1.
        camera.rect = new Rect(0, 0, texWidth, texHeight);
        Bounds b = objectToRender.GetComponent<Renderer>().bounds;
        camera.transform.position = b.center;
        camera.transform.position = new Vector3(
            camera.transform.position.x,
            camera.transform.position.y + 20 * Mathf.Sin(camera.transform.rotation.x),
            camera.transform.position.z - 10 * Mathf.Cos(camera.transform.rotation.x));
        camera.nearClipPlane = 0.1f;
        camera.farClipPlane = -camera.transform.position.z + 10 + b.max.z;
        // orthographicSize is half the visible height, so it takes half the larger of the bounds'
        // height and width plus 1% margin; bounds 4 wide and 2 tall give 2.02.
        camera.orthographicSize = 1.01f *
                                  Mathf.Max((b.max.y - b.min.y) / 2f, (b.max.x - b.min.x) / 2f);
        // Waiting for the end of the frame lets the camera finish rendering, so ReadPixels copies
        // this framing and not the previous frame.
        yield return new WaitForEndOfFrame();

        //grab clipping rectangle, where the lens was for use when we take our screenshot
        Texture2D image = new Texture2D(imageWidth, imageHeight, TextureFormat.RGB24, false);
        // ReadPixels copies from the bottom-left of the current render target, which is where the
        // viewport rect placed the image.
        image.ReadPixels(new Rect(0, 0, imageWidth, imageHeight), 0, 0);
        image.Apply();

        //some quick cleanup of the imported alpha channel
        Color clear = camera.backgroundColor;
        Color newClear = clear;
        newClear.a = 0;
        // A pixel counts as background when its red component equals the background's red.
        for (int i = 0; i < imageHeight; i++)
            for (int j = 0; j < imageWidth; j++)
                if (image.GetPixel(j, i).r == clear.r)
                    image.SetPixel(j, i, newClear);
        image.Apply();

        //save screenshot as PNG file
        byte[] bytes = image.EncodeToPNG();
        UnityEngine.Object.Destroy(image);
        string filename = objectToRender.name + ".png";
        // The file is named after the object.
        System.IO.File.WriteAllBytes(Application.dataPath + "/../" + filename, bytes);
    }
}
