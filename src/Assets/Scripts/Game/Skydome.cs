using UnityEngine;

// The sky around the race: stays centred on the camera in use, so it is never reached.
public class Skydome : MonoBehaviour
{
	public Camera cam = null;

	void LateUpdate()
	{
		if (cam)
		{
			transform.position = cam.transform.position;
		}
	}
}
