// Part of the stand-in for the Unity engine: the Unity Ads service (UnityEngine.Advertisements); no ad is ever ready.
namespace UnityEngine.Advertisements
{
	public static class Advertisement
	{
		public static bool isSupported => true;

		public static void Initialize(string gameId, bool testMode)
		{
			Debug.Log("Advertisement.Initialize: " + gameId + (testMode ? " (test mode)" : ""));
		}

		public static bool IsReady()
		{
			return false;
		}

		public static void Show()
		{
			Debug.Log("Advertisement.Show: no ad is ready");
		}
	}
}
