/*
 * Tags a trigger volume with a track surface and reports cars and wheels that enter it.
 * TrackMaterials holds the surface codes; Start turns typeName into one of them, defaulting to
 * Concrete, and OnTriggerEnter either dispatches an event for a car mesh collider or writes the
 * code into a wheel.
 */
using UnityEngine;
using System;

public class TrackMaterials
{
	public const int Concrete = 0;
	public const int Sandy = 1;
	public const int Muddy = 2;
	public const int Snowy = 3;
	public const int Watery = 4;
	public TrackMaterials() {}
}

public class TrackMaterialObj : MonoBehaviour {
	
	public const string TrackMaterialEnter  = "OnTrackMaterialEnter";
	
	public string typeName;
	[HideInInspector]
	public int type;

	// Use this for initialization
	void Start () {
		type = TrackMaterials.Concrete;
		// Checks run in order, so a later match wins over an earlier one.
		if (typeName.StringMatched("Sandy", true))
			type = TrackMaterials.Sandy;
		if (typeName.StringMatched("Muddy", true))
			type = TrackMaterials.Muddy;
		if (typeName.StringMatched("Snowy", true))
			type = TrackMaterials.Snowy;
		if (typeName.StringMatched("Watery", true))
			type = TrackMaterials.Watery;
	}
	
	// Update is called once per frame
	void Update () {
	}

	void OnTriggerEnter(Collider other) {
		if (typeof(MeshCollider)  == other.collider.GetType()) {
			if (other.collider.name.Contains("GameCar")) {
				EventsManager.Instance.Dispatch(this, TrackMaterialEnter);
			}
		}
		else if (typeof(SphereCollider) == other.collider.GetType()) {
			// Saving the old code first lets Wheel see that the surface changed.
			Wheel wheel = (Wheel)other.gameObject.GetComponent(typeof(Wheel));
			if (wheel != null)
			{
				wheel.lastMaterial = wheel.landMaterial;
				wheel.landMaterial = type;
			}
		}
	}
	
	void OnTriggerExit(Collider other) {
	}
}
