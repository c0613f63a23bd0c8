/*
 * Plays game sounds by looking each GameSound up in a serialized list and firing it as a one-shot
 * on a shared 2D source. When a FollowPlayer exists, positional sounds become 2D sounds whose
 * volume depends on distance. A second source plays either the menu music or a wind loop.
 * StopMenuMusic only sets a flag; Update then lowers that source's volume until it reaches zero,
 * stops it and restores the volume to 0.3. The static methods reach the instance through a field
 * set in Awake, so a SoundManager must have awoken before they are called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
	/// <summary>
	/// One inspector row maps a GameSound to its clip. Lookups stop at the first matching row.
	/// </summary>
	[Serializable]
	public class GameSoundEntry
	{
		public GameSound gameSound;
		public AudioClip soundClip;
	}

	[SerializeField] List<GameSoundEntry> soundDict;
	[SerializeField] AudioSource audioSource2D;
	[SerializeField] AudioSource menuMusic;
	[SerializeField] AudioClip music;
    [SerializeField] AudioClip wind;
	[SerializeField] float attenuationFalloffStart;
	[SerializeField] float attenuationFalloffEnd;
	[SerializeField] AnimationCurve attenuationFalloffCurve;

	/// <summary>
	/// True while Update is fading the music source out.
	/// </summary>
	bool fading;

	static SoundManager soundManager;

	void Awake() 
	{
		DontDestroyOnLoad(gameObject);
		soundManager = this;
	}

	public static void PlaySoundAt(GameSound sound, Vector3 pos, float vol = 1f)
	{
		// A volume of zero or less plays nothing.
		if (vol <= 0f)
		{
			return;
		}

		var follower = FollowPlayer.Instance();
		if (follower != null)
		{
			// With a follower, the sound plays flat, scaled by its horizontal distance from the
			// follower rather than placed in 3D.
			PlaySound2D(sound, soundManager.Attenuate(follower.transform.position, pos) * vol);
		}
		else
		{
			// Without a follower, the sound falls back to Unity's positional one-shot at pos.
			foreach (var entry in soundManager.soundDict)
			{
				if (entry.gameSound == sound)
				{
					AudioSource.PlayClipAtPoint(entry.soundClip, pos, vol);
					return;
				}
			}
		}
	}

	float Attenuate(Vector3 listenerPos, Vector3 soundPos)
	{
		// Only x and z are measured, so a difference in height never lowers the volume.
		var diff = Vector2.Distance(new Vector2(listenerPos.x, listenerPos.z), new Vector2(soundPos.x, soundPos.z));
		if (diff < attenuationFalloffStart)
		{
			return 1f;
		}
		if (diff > attenuationFalloffEnd)
		{
			return 0f;
		}
		// Between the bounds, distance maps to 0..1. For example, with start 10 and end 30, a
		// distance of 20 evaluates the curve at 0.5.
		return attenuationFalloffCurve.Evaluate(Mathf.InverseLerp(attenuationFalloffStart, attenuationFalloffEnd, diff));
	}

	#region ***** Static Routines *****
	public void PlayMenuSound(bool forward)
	{
		if (forward)
		{
			SoundManager.PlaySound2D(GameSound.Menu_Forward);
		}
		else
		{
			SoundManager.PlaySound2D(GameSound.Menu_Back);
		}
    }

    public void PlayMenuError()
    {
		SoundManager.PlaySound2D(GameSound.Menu_Error);
    }

    public static void PlayMenuSoundStatic(bool forward)
	{
		// This null check lets the method be called before any SoundManager has awoken.
		if (soundManager != null)
		{
			soundManager.PlayMenuSound(forward);
		}
	}

	public static void PlaySound2D(GameSound sound, float vol = 1f)
    {
        if (vol <= 0f)
        {
            return;
        }

        foreach (var entry in soundManager.soundDict)
		{
			if (entry.gameSound == sound)
			{
				// Turning loop off lets a clip started by PlayLoop2D end after its current pass,
				// while the one-shot plays over it.
				soundManager.audioSource2D.loop = false;
				soundManager.audioSource2D.PlayOneShot(entry.soundClip, vol);
				return;
			}
		}
	}

    public static void PlayLoop2D(GameSound sound, float vol = 1f)
    {
        foreach (var entry in soundManager.soundDict)
        {
            if (entry.gameSound == sound)
            {
                // The clip replaces the 2D source's main clip, so StopSound2D ends it.
                soundManager.audioSource2D.loop = true;
                soundManager.audioSource2D.clip = entry.soundClip;
                soundManager.audioSource2D.Play();
                return;
            }
        }
    }

    public static void StopSound2D()
    {
        if (soundManager.audioSource2D.isPlaying)
        {
            soundManager.audioSource2D.Stop();
        }
    }

    public static void StopMenuMusic()
	{
		soundManager.fading = true;
	}

	public static void PlayMenuMusic()
	{
		// The clip is swapped even if music is already playing; Play is only called when the
		// source is silent. Cancels any fade in progress so the music is not stopped.
		soundManager.fading = false;
		soundManager.menuMusic.clip = soundManager.music;
		// Music has to be playing.
		if (!soundManager.menuMusic.isPlaying)
		{
			soundManager.menuMusic.Play();
		}
	}

	// WIND!
	public static void PlayWindLoop()
	{
		soundManager.fading = false;
		soundManager.menuMusic.clip = soundManager.wind;
		// Music has to be playing.
		if (!soundManager.menuMusic.isPlaying)
		{
			soundManager.menuMusic.Play();
		}
	}
	#endregion

	#region ***** Unity Overrides *****
	void Update()
	{
		if (fading)
		{
			// Volume drops by 1 per second. Starting from 0.3, it reaches zero in about 0.3
			// seconds.
			menuMusic.volume -= Time.deltaTime;
			if (menuMusic.volume <= 0f)
			{
				menuMusic.Stop();
				// Restores the 0.3 level so the next music or wind played on this source is
				// audible.
				menuMusic.volume = 0.3f;
				fading = false;
			}
		}
	}
	#endregion
}
