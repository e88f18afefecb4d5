/*
 * Path point that learns its index from the scene's "Path" PathManager at Start and reports cars
 * entering its trigger. Entry by a mesh collider whose object name contains "CarAI" raises an AI
 * event, and "GameCar" raises one on both the game and HUD event managers.
 */
using UnityEngine;
using System;

public class PathObj : MonoBehaviour 
{
	public const int PO_Normal = 1; // Normal path point

	public int	  type = 0;
	public string typeName ;
	public int    value1 = 0;
	public int    value2 = 0;
	public int    value3 = 0;
	public string valueText;

	[HideInInspector]public int    pathID = -1;
	[HideInInspector]public string collidName = string.Empty ;

	void Start () 
	{
		PathManager path = (PathManager)Helpers.GetComponentByName("Path", typeof(PathManager));
		if(path)
		{
			pathID = path.GetIndex(transform);
		}
		if(pathID<0) Debug.Log("Path object not found...");

		// Overrides any value set for type in the inspector.
		type = PO_Normal ;
	}

	void OnTriggerEnter(Collider colOther)
	{
		if (colOther.collider.GetType() != typeof(MeshCollider))
			return;

		collidName = colOther.name ;
		// Both checks run, so a name containing both strings fires all three dispatches.
		if (collidName.Contains("CarAI")) {
			EventsManager.Instance.Dispatch (this, "AI_EnterPathObj");
		}

		if (collidName.Contains("GameCar")) {
			EventsManager.Instance.Dispatch (this, "EnterPathObj");
			HudEventsManager.Instance.Dispatch (this, "EnterPathObj");
		}
	}

	void OnTriggerStay(Collider colOther)
	{
	}

	void OnTriggerExit(Collider colOther)
	{
	}
}
