/*
 * Shakes a camera by offsetting its local position and rotation with Perlin noise around the pose
 * captured in Awake, then restores that pose. Shake starts a coroutine unless AR mode is on.
 * Strength is clamped to 0–1 and scales the serialized maxima. The settle curve, sampled at the
 * elapsed fraction of the duration, scales each frame's offset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    [SerializeField]
    private Transform cameraTransform;
    [SerializeField]
    private float maxLocalTranslation;
    [SerializeField]
    private float maxLocalRotation;
    [SerializeField]
    private AnimationCurve settleCurve;

    private Vector3 defaultPosition;
    private Quaternion defaultRotation;

    private void Awake()
    {
        // The rest pose is read once, so any later change to the camera's local pose is
        // overwritten when a shake finishes.
        defaultPosition = cameraTransform.localPosition;
        defaultRotation = cameraTransform.localRotation;
    }

    public void Shake(float strength, float duration)
    {
        if (GameController.arMode)
        {
            return;
        }

        StartCoroutine(shake(strength, duration));
    }

    private IEnumerator shake(float strength, float duration)
    {
        if (GameController.arMode)
        {
            yield break;
        }

        // For example, strength 0.5 with maxLocalTranslation 0.2 allows offsets of up to 0.1 per
        // axis, and any strength above 1 acts as 1.
        float maxTranslation = Mathf.Lerp(0, maxLocalTranslation, Mathf.Clamp01(strength));
        float maxRotation = Mathf.Lerp(0, maxLocalRotation, Mathf.Clamp01(strength));

        float starttime = Time.time;
        float endtime = Time.time + duration;

        // Random seeds give each axis, and each shake, a different noise path.
        Vector3 positionSeedFactors = new Vector3(Random.Range(0f, 100f), Random.Range(0f, 100f), Random.Range(0f, 100f));
        Vector3 rotationSeedFactors = new Vector3(Random.Range(0f, 100f), Random.Range(0f, 100f), Random.Range(0f, 100f));

        float momentaryStrength;

        while (Time.time < endtime)
        {
            momentaryStrength = settleCurve.Evaluate(Mathf.InverseLerp(starttime, endtime, Time.time));

            // Perlin noise sampled at 20 times the game time gives roughly 0–1, which is mapped to
            // the range from minus max to plus max.
            cameraTransform.localPosition = defaultPosition + new Vector3(
				momentaryStrength * Mathf.Lerp(-maxTranslation, maxTranslation, Mathf.PerlinNoise(positionSeedFactors.x + Time.time * 20, 0)),
				momentaryStrength * Mathf.Lerp(-maxTranslation, maxTranslation, Mathf.PerlinNoise(positionSeedFactors.y + Time.time * 20, 0)),
				momentaryStrength * Mathf.Lerp(-maxTranslation, maxTranslation, Mathf.PerlinNoise(positionSeedFactors.z + Time.time * 20, 0)));

            cameraTransform.localRotation = Quaternion.Euler(
				momentaryStrength * Mathf.Lerp(-maxRotation, maxRotation, Mathf.PerlinNoise(rotationSeedFactors.x + Time.time * 20, 0)),
				momentaryStrength * Mathf.Lerp(-maxRotation, maxRotation, Mathf.PerlinNoise(rotationSeedFactors.y + Time.time * 20, 0)),
				momentaryStrength * Mathf.Lerp(-maxRotation, maxRotation, Mathf.PerlinNoise(rotationSeedFactors.z + Time.time * 20, 0))) * defaultRotation;

            yield return new WaitForEndOfFrame();
        }

        cameraTransform.localPosition = defaultPosition;
        cameraTransform.localRotation = defaultRotation;
    }
}
