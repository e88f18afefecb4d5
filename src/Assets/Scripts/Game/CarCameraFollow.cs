/*
 * Moves a chase camera behind a car on each physics step. Start checks the game config to decide
 * whether this camera and its audio listener are live, finds the car if none was assigned, places
 * the first chase position and subscribes to the drifting events. FixedUpdate has two modes. After
 * StartRotateMode it circles the car sideways. Otherwise it eases toward a point behind the car at
 * a rate that the drifting flag lowers or raises, then it may roll the view from the accelerometer
 * or the arrow keys.
 */
using UnityEngine;


public class CarCameraFollow : MonoBehaviour
{
	public  float chaseDistance;
	public  float chaseOffsetY;
	public  float targetOffsetY;
	public  float targetOffsetZ;
	public  float positionDamping;
	public  float	delayRunning;
	public  float	delayDrifting;
	public  Transform car;
	public	bool	useAccelerometer;
	public	bool	simAccelerometer;
	    	/// <summary>
	    	/// pos is the smoothed camera position carried from one step to the next. targetDir is
	    	/// the smoothed unit direction from the car to the camera, and targetPos is the
	    	/// smoothed look-at point.
	    	/// </summary>
	    	Vector3 pos,
					targetDir = Vector3.forward * -1,
					targetPos = Vector3.zero,
					rot = Vector3.zero;
	private	float	rotZ,
					velo,
					factorWave = 1.0f,
					endWave;
	private bool	isActive;
	private	bool	carIsReady,
					carDrifting;
	private		bool	finishRotate;
	private		float	chaseDelay;

	/// <summary>
	/// The drifting events only set a flag. FixedUpdate turns that flag into a gradual change of
	/// chaseDelay.
	/// </summary>
	void OnLeftDrifting(Component sender) { carDrifting = true; }
	void OnRightDrifting(Component sender) { carDrifting = true; }
	void OnDisableDrifting(Component sender) { carDrifting = false; }

	/// <summary>
	/// Nothing here clears finishRotate, so once it is set the camera stays in circling mode.
	/// </summary>
	public void StartRotateMode() 
	{
		if (!finishRotate)
			finishRotate = true;
	}


	/// <summary>
	/// Besides switching the camera and its listener, this takes the car's cameraDistance when it
	/// is above 1. Values of 1 or less keep the chaseDistance set in the inspector.
	/// </summary>
	public void SetEnable(bool bEnable)
	{
		isActive = bEnable;
		AudioListener al = (AudioListener)gameObject.camera.GetComponent(typeof(AudioListener));
		if(al)
			al.enabled = isActive;
		gameObject.camera.enabled = isActive;

		GameCar gcar = (GameCar)car.gameObject.GetComponent(typeof(GameCar));
		if(gcar)
		{
			if(gcar.cameraDistance > 1.0f)
				chaseDistance = gcar.cameraDistance;
		}
	}

	public bool IsEnabled()
	{
		return isActive;
	}

	// Use this for initialization
	void Start()
	{
		TheGame._Config cfgGame = TheGame.Instance.GetConfig();
		if(cfgGame.camStyle == TheGame.CameraStyle_Follow)
			isActive = true;
		else
			isActive = false;
		
		AudioListener al = (AudioListener)gameObject.camera.GetComponent(typeof(AudioListener));
		if(al)
			al.enabled = isActive;
		gameObject.camera.enabled = isActive;
		
		if(null == car)
		{
			GameObject objCar = Helpers.GetGameObjByName("GameCar");
			if(objCar)
			{
				GameCar gcar = objCar.GetComponent<GameCar>();
				if(gcar)
				{
					if(gcar.cameraDistance > 1.0f)
						chaseDistance = gcar.cameraDistance;
				}
				
			    car = objCar.transform;
			}
		}
		
		if(car)
		{
			targetDir = car.forward * -1.0f;
			targetPos = car.position;
			
			// This uses the same formula as FixedUpdate, so the first Lerp starts behind the car
			// and not from the world origin.
			pos = car.position + targetDir * chaseDistance;
			pos.y += chaseOffsetY;
		}
		
		carDrifting		= false;
		chaseDelay		= delayRunning;
		EventsManager.Instance.AddListener(this, "OnLeftDrifting");
		EventsManager.Instance.AddListener(this, "OnRightDrifting");
		EventsManager.Instance.AddListener(this, "OnDisableDrifting");
	}
	

	void Update() 
	{
		if(TheGame.Instance.IsPaused())
			return;
	}
	
	void FixedUpdate() 
	{
		if(TheGame.Instance.IsPaused())
			return;

		if(car)
		{
			if(finishRotate)
			{
				// Circling mode moves the camera Time.deltaTime units per step along its forward
				// axis until it is within 0.06 of chaseDistance, and the same amount along its
				// right axis, while it keeps looking at the car.
				Vector3 dist = car.position - transform.position;
				float carDistance = dist.magnitude;
				float diff = 0.06f;
				Vector3 pos = transform.position;
				// move center
				if(carDistance > chaseDistance + diff)
				{
					pos += transform.forward * Time.deltaTime;
				}
				// move back
				if(carDistance < chaseDistance - diff)
				{
					pos -= transform.forward * Time.deltaTime;
				}
				// sled right
				pos += transform.right * Time.deltaTime;
				transform.LookAt(car.position);
				transform.position = pos;
			}
			else
			{
				// On each physics step chaseDelay moves 0.005 toward delayDrifting while drifting,
				// or back toward delayRunning otherwise, and is clamped at that bound. This
				// assumes delayDrifting is below delayRunning. For example, going from 0.2 to 0.1
				// takes 20 steps.
				if (carDrifting) 
				{
				chaseDelay -= 0.005f;	
					if(chaseDelay < delayDrifting)
					
						chaseDelay = delayDrifting;
				} 

				else 
				{

				chaseDelay += 0.005f;	

					if(chaseDelay > delayRunning)
					
						chaseDelay = delayRunning;
				}
				
				// Scaling y by 0.13333 before normalizing makes the camera follow little of the
				// car's pitch. For example, (0, 0.6, -0.8) becomes (0, 0.08, -0.8) and then about
				// (0, 0.0995, -0.995).
				Vector3 dir				= car.forward * -1.0f;
				dir.y					*= 0.13333f;
				dir.Normalize();
			
				// chaseDelay is the Slerp fraction for each step, so the smaller value used while
				// drifting makes the camera lag further behind the car's heading.
				targetDir				= Vector3.Slerp(targetDir, dir, chaseDelay);
				
				Vector3	tPos			= car.position + (targetDir * chaseDistance);
						tPos.y			+= chaseOffsetY;
				// positionDamping is also a fraction per step: 1 snaps the camera to tPos and 0
				// freezes it.
				pos						= Vector3.Lerp(pos, tPos, positionDamping);

				// The look point sits targetOffsetY above the car and targetOffsetZ ahead of it
				// along the flattened heading, because -dir points forward.
				Vector3 vPos			= car.position;
						vPos.x			+= (-dir.x) * targetOffsetZ;
						vPos.y			+= targetOffsetY;
						vPos.z			+= (-dir.z) * targetOffsetZ;
				targetPos				= Vector3.Slerp(targetPos, vPos, 0.6667f);
				
				transform.LookAt(targetPos);

				// Accelerometer tilt on x maps to -90 degrees of roll per unit, or the arrow keys
				// give ±15 degrees. SmoothDampAngle eases toward that angle over about 0.133 s,
				// and velo carries the damping speed between steps.
				if(TheGame.Instance.UseAcceleRotate())
				{
					rot		  = transform.localEulerAngles;
					float	rz = rot.z;
							rotZ = Input.acceleration.x * -90.0f;
							rotZ = Mathf.SmoothDampAngle(rz, rotZ, ref velo, 0.133f);
					rot.z	= rotZ;
					transform.localEulerAngles = rot;
				}
				
				else if(simAccelerometer)
				{
					rot		  = transform.localEulerAngles;
					float rz = rot.z;
					if(Input.GetKey(KeyCode.LeftArrow))
					{
						rotZ			  = 15.0f;
					}
					else if(Input.GetKey(KeyCode.RightArrow))
					{
						rotZ			  = -15.0f;
					}
					else
					{
						rotZ			  = 0f;
					}
					rotZ		  = Mathf.SmoothDampAngle(rz, rotZ, ref velo, 0.133f);
					rot.z		  = rotZ;
					transform.localEulerAngles = rot;	
				}
				// The smoothed position field is written to the transform only after the rotation
				// is set.
				transform.position	= pos;
			}
		}
	}
}
