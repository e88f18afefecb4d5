using UnityEngine;

// The game's managers : one instance each, made on first use on a GameObject named after
// the class and kept across scene loads (a second one destroys itself), like TheGame.
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
	public static T Instance
	{
		get
		{
			if (!_instance)
			{
				GameObject container = new GameObject();
				container.name = typeof(T).Name;
				container.AddComponent(typeof(T));
			}

			return _instance;
		}
	}
	private static T _instance = null;

	protected virtual void Awake()
	{
		if (_instance && !object.ReferenceEquals(_instance, this))
		{
			Destroy(gameObject);
			return;
		}

		_instance = (T)this;
		DontDestroyOnLoad(gameObject);
	}
}
