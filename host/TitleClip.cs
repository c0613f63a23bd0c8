using UnityEngine;

/// <summary>
/// The title animation's clip: at its keyframes it raises the events that the clip calls on
/// TitleAnim in the editor (the bang, the music, the windows fading in, the rate-us prompt) and
/// ends with DoStartStuff, the title's last event.
/// </summary>
public class TitleClip : MonoBehaviour
{
	float time;
	int next;

	static readonly float[] keys = { 0.4f, 0.6f, 1.2f, 1.6f, 2f };

	void Update()
	{
		time += Time.deltaTime;
		TitleAnim title = GetComponent<TitleAnim>();
		while (next < keys.Length && time >= keys[next])
		{
			switch (next++)
			{
				case 0: title.ShotgunBang(); break;
				case 1: title.PlayMusic(); break;
				case 2: transform.localScale = Vector3.one; title.AlertWindowOn(); break;
				case 3: title.RateUsPrompt(); break;
				case 4: title.DoStartStuff(); enabled = false; break;
			}
		}
	}
}
