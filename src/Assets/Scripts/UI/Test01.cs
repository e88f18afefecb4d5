using UnityEngine;

/// <summary>
/// Test scene component; it only logs that the scene started.
/// </summary>
public class Test01 : MonoBehaviour {
	
	// Use this for initialization
	void Start () 
	{
		DebugText.Instance.log("Scene - Test01 started.");
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
