/*
 * Join-by-code panel. Input is forced to upper case, the join button stays covered until
 * LobbyManager accepts the code, and a valid clipboard code is filled in on enable or by Paste.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameCodePanel : MonoBehaviour 
{
	[SerializeField]
	GameObject buttonCover;

	[SerializeField]
	InputField input;

	public void OnValueChanged(string gameCode)
	{
		string up = gameCode.ToUpper();
		if(!string.Equals(gameCode, up))
		{
			// Setting the text raises OnValueChanged again with the upper-case string, and that
			// second call updates the cover.
			input.text = up;
		}
		else 
		{
			buttonCover.SetActive(!LobbyManager.Instance().IsValidGameLobbyId(gameCode));
		}
	}

	public void OnEndEdit(string gameCode)
	{
		buttonCover.SetActive(!LobbyManager.Instance().IsValidGameLobbyId(gameCode));
	}

	void OnEnable()
	{
		if(LobbyManager.Instance().IsValidGameLobbyId(UniClipboard.GetText()))
		{
			input.text = UniClipboard.GetText();
		}
	}

	public void Join()
	{
		LobbyManager.Instance().TryGameLobby(input.text);
	}

	public void Paste()
	{
		if(LobbyManager.Instance().IsValidGameLobbyId(UniClipboard.GetText()))
		{
			input.text = UniClipboard.GetText();
		}
	}
}
