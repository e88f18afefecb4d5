// Stands in for the Android Native billing plugin (AndroidMessage): the native message
// popup; here the message is logged.
using UnityEngine;

public class AndroidMessage
{
	public string title;
	public string message;

	public static AndroidMessage Create(string title, string message)
	{
		AndroidMessage msg = new AndroidMessage();
		msg.title = title;
		msg.message = message;
		Debug.Log("AndroidMessage : " + title + " : " + message);
		return msg;
	}
}
