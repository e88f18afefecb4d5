// Stands in for the Android Native billing plugin (SA_Singleton<T>): the plugin's
// MonoBehaviour singleton base, made on first use on its own kept GameObject.
using UnityEngine;

public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance = null;

	public static T instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject();
				go.name = typeof(T).Name;
				_instance = go.AddComponent(typeof(T)) as T;
				DontDestroyOnLoad(go);
			}
			return _instance;
		}
	}
}
