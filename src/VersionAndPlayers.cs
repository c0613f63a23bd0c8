using UnityEngine;

using Text = UnityEngine.UI.Text;

public class VersionAndPlayers : MonoBehaviour
{
	[SerializeField]	private Text text			= null;

	private Job		cycleJob			= null;

	private Color	textOpaqueColor		= Color.white;
	private Color	textClearColor		= Color.white;
	private int		step				= 0;
	private float	timeout				= 0;
	private int		playerCount			= 0;

	private float	lastDebug			= 0;

	// object methods
	void Awake ()
	{
		// Keeps the inspector colour as the fade-in target, then starts transparent so the version
		// fades in.
		textOpaqueColor = text.color;
		textClearColor = new Color(text.color.r, text.color.g, text.color.b, 0);
		text.color = textClearColor;
	}

	void Update ()
	{
		switch (step)
		{
		case 0: //display the version
			text.text = Localizer.String("gr_17", true, Application.version);
			++step;
			break;

		case 1: // wait for version to finish fading in
			// Lerp only approaches the target, so this relies on Unity's approximate Color
			// equality to end the fade.
			if (text.color != textOpaqueColor)
			{
				text.color = Color.Lerp(text.color, textOpaqueColor, 5 * Time.deltaTime);
			}
			else
			{
				timeout = Time.time + 5;
				++step;
			}
			break;

		case 2: // wait for timeout to expire
			// Keeps the version showing and rechecks every 5 seconds until the client is online
			// and the count threshold is met.
			if (Time.time >= timeout)
			{
				playerCount = PhotonNetwork.countOfPlayers + 20;
				if (!PhotonNetwork.connectedAndReady || NetworkManagerWiz.IsInOfflineMode() ||
					playerCount < 100)
				{
					timeout = Time.time + 5;
				}
				else
				{
					++step;
				}
			}
			break;

		case 3: // wait for text to fade out
			// The fade stops at 0.05 alpha and snaps to clear, because Lerp never reaches zero.
			if (text.color.a > 0.05f)
			{
				text.color = Color.Lerp(text.color, textClearColor, 5 * Time.deltaTime);
			}
			else
			{
				text.color = textClearColor;
				++step;
			}
			break;

		case 4: // update text with number of players
			text.text = string.Format("{0} PLAYER{1} ONLINE", playerCount, playerCount != 1 ? "S" : string.Empty);
			++step;
			break;

		case 5: // wait for text to fade back in
			if (text.color != textOpaqueColor)
			{
				text.color = Color.Lerp(text.color, textOpaqueColor, 5 * Time.deltaTime);
			}
			else
			{
				timeout = Time.time + 5;
				++step;
			}
			break;

		case 6: // wait for timeout to expire
			if (Time.time >= timeout)
			{
				++step;
			}
			break;

		case 7: // wait for text to fade out
			if (text.color.a > 0.05f)
			{
				text.color = Color.Lerp(text.color, textClearColor, 5 * Time.deltaTime);
			}
			else
			{
				text.color = textClearColor;
				++step;
			}
			break;

		case 8: // recycle
			step = 0;
			break;
		}
	}
}
