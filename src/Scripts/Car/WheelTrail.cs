/*
 * Shows this object's renderer as a skid trail only while its wheel is grounded and the car
 * reports skid marking; it starts hidden and toggles the renderer only when that condition
 * changes.
 */
using UnityEngine;

public class WheelTrail : MonoBehaviour 
{
	public GameCar car;
	public Wheel wheel;
	
	private bool actived;
	
	public void SetWheel(Wheel wheelObj) 
	{
		wheel = wheelObj;
		if(null == wheel)
			Debug.LogError("parse Wheel script from object failed...");
	}

	public void SetActive(bool active) 
	{
		actived = active;
		renderer.enabled = active;
	}
	
	// Use this for initialization
	void Start() 
	{
		actived = false;
		renderer.enabled = actived;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(wheel == null || car == null)
			return;
		
		if(wheel.grounded) 
		{
			if(car.SkidMarking()) 
			{
				if(!actived)
					SetActive(true);
			}
			else 
			{
				if(actived)
					SetActive(false);
			}
		}
		else 
		{
			if(actived)
				SetActive(false);
		}
	}
}
