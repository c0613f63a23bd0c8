using UnityEngine;

/// <summary>
/// One animation clip of the match that the game's code waits for. The Animator stand-in plays
/// nothing, so this does what the clip does: when its trigger is set on the Animator beside it,
/// the Animator is in the clip's state for the clip's length; then the clip's event calls its
/// function on the object (as an AnimationEvent does) and the Animator goes back to idle.
/// </summary>
public class Clip : MonoBehaviour
{
	public string trigger;
	public string state;
	public string idle;
	public float length;
	public string endEvent;

	Animator animator;
	float endTime = -1f;

	void Awake()
	{
		animator = GetComponent<Animator>();
		if (!string.IsNullOrEmpty(idle))
		{
			animator.Play(idle);
		}
	}

	void Update()
	{
		if (animator.GetBool(trigger))
		{
			animator.SetBool(trigger, false);
			animator.Play(state);
			endTime = Time.time + length;
		}
		if (endTime >= 0f && Time.time >= endTime)
		{
			endTime = -1f;
			animator.Play(idle ?? "");
			if (!string.IsNullOrEmpty(endEvent))
			{
				gameObject.SendMessage(endEvent, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// Puts a clip on an object that has an Animator (one is added if it has none).
	/// </summary>
	public static Clip Add(GameObject go, string trigger, float length, string endEvent, string state = null, string idle = null)
	{
		if (go.GetComponent<Animator>() == null)
		{
			go.AddComponent<Animator>();
		}
		Clip clip = go.AddComponent<Clip>();
		clip.trigger = trigger;
		clip.length = length;
		clip.endEvent = endEvent;
		clip.state = state ?? trigger;
		clip.idle = idle;
		return clip;
	}
}

/// <summary>
/// A slot's take button is shown while its Animator's "Active" flag is on (the slot sets it while
/// a pickup is compared), as the button's Active clip shows it.
/// </summary>
public class ShownWhileActive : MonoBehaviour
{
	public GameObject button;

	void Update()
	{
		bool active = button.GetComponent<Animator>().GetBool("Active");
		if (button.activeSelf != active)
		{
			button.SetActive(active);
		}
	}
}
