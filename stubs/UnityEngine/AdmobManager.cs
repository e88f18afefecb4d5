// Stands in for the AdMob ad service (the game's banner ads): no ads here, ShowBanner only logs.
using UnityEngine;

public class AdmobManager
{
	public static AdmobManager Instance
	{
		get
		{
			if (null == _instance)
			{
				_instance = new AdmobManager();
			}
			return _instance;
		}
	}
	private static AdmobManager _instance = null;

	public void ShowBanner()
	{
		Debug.Log("AdmobManager : a banner ad would show here.");
	}
}
