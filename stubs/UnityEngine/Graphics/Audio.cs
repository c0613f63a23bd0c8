// Stand-in for UnityEngine.AudioSource, AudioClip, AudioListener (the master volume) and ParticleSystem: clips, volume and playing state on the simulated clock; no sound, no particles.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, length = (float)lengthSamples / frequency };
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public AudioClip lastOneShot;
		bool playing;
		float clipEnd, oneShotEnd = -1f;

		public bool isPlaying { get { return (playing && (loop || Time.time < clipEnd)) || Time.time < oneShotEnd; } }

		public void Play()
		{
			playing = clip != null;
			clipEnd = Time.time + (clip != null ? clip.length : 0f);
		}

		public void Stop()
		{
			playing = false;
			oneShotEnd = -1f;
		}

		/// <summary>
		/// volumeScale is ignored in this stub, while Unity scales the one-shot's loudness by it.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null)
			{
				lastOneShot = clip;
				oneShotEnd = Mathf.Max(oneShotEnd, Time.time + clip.length);
			}
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			if (clip != null)
			{
				GameObject go = new GameObject("One shot audio");
				go.transform.position = position;
				AudioSource s = go.AddComponent<AudioSource>();
				s.clip = clip;
				s.volume = volume;
				s.Play();
				Destroy(go, clip.length);
			}
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying;

		public void Play()
		{
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
			{
				p.isPlaying = true;
			}
		}

		public void Stop()
		{
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
			{
				p.isPlaying = false;
			}
		}

		/// <summary>
		/// Clear does nothing in this stub, while Unity removes all live particles.
		/// </summary>
		public void Clear() { }
	}
}
