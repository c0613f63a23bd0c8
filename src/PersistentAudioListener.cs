/*
 * Keeps the listener object alive across scene loads and lets any code move it; Move does nothing
 * before an instance has woken.
 */
using UnityEngine;

public class PersistentAudioListener : MonoBehaviour {
    static PersistentAudioListener pal;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        pal = this;
    }

    public static void Move(Vector3 pos)
    {
        if (pal == null) { return; }
        pal.transform.position = pos;
    }
}
