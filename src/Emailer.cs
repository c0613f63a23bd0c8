/*
 * Opens the device mail client with a preset subject and a body that has the device model and
 * operating system appended.
 */
using UnityEngine;

public class Emailer : MonoBehaviour 
{

	[SerializeField]
	string subject;

	[SerializeField]
	string body;

	public static Emailer emailer = null;
	public static Emailer Instance()
	{
		return emailer;
	}

	void Awake()
	{
		if(emailer == null)
		{
			emailer = this;
		}
	}

	public void SendEmail()
	{
		string recipient = "support@studio-mail.example";
		string em_subject = MyEscapeURL(subject);
		string em_body = MyEscapeURL(body + "\n\nDevice Info:\n" + SystemInfo.deviceModel + "\n" + SystemInfo.operatingSystem);
		
		Application.OpenURL("mailto:" + recipient + "?subject=" + em_subject + "&body=" + em_body);
	}

	string MyEscapeURL (string url)
	{
		// EscapeURL encodes spaces as '+', which a mailto link would show literally, so they are
		// turned into %20.
		return WWW.EscapeURL(url).Replace("+","%20");
	}
}
