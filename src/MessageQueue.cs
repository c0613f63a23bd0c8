using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows on-screen match messages one at a time, each for its own duration, in the order they
/// came in.
/// </summary>
public class MessageQueue : MonoBehaviour
{
	private struct Message
	{
		public string text;
		public float duration;
	}

	[SerializeField]
	private GameObject messageObject;
	[SerializeField]
	private Text messageText;

	private Queue<Message> queue = new Queue<Message>();

	private bool showing;
	private float hideTime;

	void Awake()
	{
		if (messageObject != null)
		{
			messageObject.SetActive(false);
		}
	}

	/// <summary>
	/// Empty texts are dropped; a duration of zero or less still shows the message for one frame.
	/// </summary>
	public void Enqueue(string text, float duration)
	{
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		queue.Enqueue(new Message { text = text, duration = duration });
	}

	void Update()
	{
		if (showing && Time.time >= hideTime)
		{
			showing = false;
			if (messageObject != null)
			{
				messageObject.SetActive(false);
			}
		}

		if (!showing && queue.Count > 0)
		{
			Message message = queue.Dequeue();
			if (messageText != null)
			{
				messageText.text = message.text;
			}
			if (messageObject != null)
			{
				messageObject.SetActive(true);
			}
			showing = true;
			hideTime = Time.time + message.duration;
		}
	}
}
