using UnityEngine;

// On-screen debug line. print keeps the latest text (screens call it every frame, so it
// does not go to the log); log writes the line to the log as well.
public class DebugText : MonoBehaviour
{
	public static DebugText Instance
	{
		get
		{
			if (!_instance)
			{
				_container = new GameObject();
				_container.name = "DebugText";
				DebugText added = _container.AddComponent(typeof(DebugText)) as DebugText;
				if (!_instance)
				{
					_instance = added;
				}
			}

			return _instance;
		}
	}
	private static DebugText _instance = null;
	private static GameObject _container = null;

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

	private void Awake()
	{
		if (_instance && !object.ReferenceEquals(_instance, this))
		{
			Destroy(gameObject);
			return;
		}

		_instance = this;
		DontDestroyOnLoad(gameObject);
	}
}
