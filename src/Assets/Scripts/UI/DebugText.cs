using UnityEngine;

// On-screen debug line. print keeps the latest text (screens call it every frame, so it
// does not go to the log); log writes the line to the log as well.
public class DebugText : Singleton<DebugText>
{
	private string _text = string.Empty;

	public void print(string text)
	{
		_text = text;
	}

	public void log(string text)
	{
		_text = text;
		Debug.Log(text);
	}
}
