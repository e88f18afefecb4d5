/*
 * Keeps a flat shadow under a car. Update copies the car's x and z every frame. TimedProcess runs
 * about 15 times a second from Start and casts a ray down up to 30 units. When it hits a collider
 * named "Base", it sets the shadow's height to that point plus distFromGround and turns it to the
 * car's heading. Start also sizes the shadow from the car's shadowSize and registers it with the
 * car's CarAI. Remove stops the timer and destroys the shadow.
 */
using UnityEngine;

public class CarShadow : MonoBehaviour
{
	public		Transform	car;
	public		float		distFromGround;
	
	private		bool		isReady;
	private		float		distFactor;
	
	public void Remove()
	{
		CancelInvoke();
		
		isReady				= false;
		DestroyObject(gameObject);
		Destroy(this);
	}
	
	void TimedProcess()
	{
		if(isReady)
		{
			RaycastHit hit;
			
			Ray ray				= new Ray(car.position, Vector3.down);
			
			if(Physics.Raycast(ray, out hit, 30.0f))
			{
				if(hit.collider.name == "Base")
				{
					Vector3 pos				= car.position;
					Vector3	dirRot			= car.rotation.eulerAngles;
					
					// The hit distance over 4.5 is capped at 1, so a distance of 2.25 gives 0.5.
					distFactor				= hit.distance/4.5f;
					
					if(distFactor > 1.0f)
						distFactor			= 1.0f;
					
					pos.y					+= -(hit.distance);
					pos.y					+= distFromGround;
					
					transform.position      = pos;
					
					// q1 spins the shadow by the car's negated yaw about z. q2 then tips it 90
					// degrees about x, so the spin ends up around the vertical and the shadow lies
					// flat.
					Quaternion q1			= Quaternion.AngleAxis(-dirRot.y, Vector3.forward);
					
					Quaternion q2			= Quaternion.AngleAxis(90, Vector3.right);
					transform.localRotation = q2 * q1;
				}
			}
		}
	}
	
	// Use this for initialization
	void Start()
	{
		isReady				= false;
		if(car)
		{
			isReady					= true;
			
			GameCar gcar 				= car.gameObject.GetComponent<GameCar>();
			if(gcar)
			{
				// Only x and y come from shadowSize, and z stays 1.
				Vector3 scalOrigin		= Vector3.one;
						scalOrigin.x	= gcar.shadowSize.x;
						scalOrigin.y	= gcar.shadowSize.y;
				transform.localScale	= scalOrigin;
			}
			
			CarAI carAI 				= (CarAI)car.gameObject.GetComponent(typeof(CarAI));
			if(carAI)
			{
				carAI.carShadow			= this;
			}
			
			// An interval of 0.0667 s gives about 15 height updates per second, while the
			// horizontal follow in Update runs every frame.
			InvokeRepeating("TimedProcess", 0.0f, 0.0667f);
		}
	}
	
	
	// Update is called once per frame
	void Update()
	{
		if(isReady)
		{
			Vector3	pos		= car.position;
			Vector3 cPos	= transform.position;
					cPos.x	= pos.x;
					cPos.z	= pos.z;
			transform.position	= cPos;
		}
	}
	
	void OnDestroy()
	{
		CancelInvoke();
	}
}
