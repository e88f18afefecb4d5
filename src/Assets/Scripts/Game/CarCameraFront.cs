/*
 * A camera mounted on the car, live only when the configured camera style is not the follow style,
 * which is the opposite of the chase camera. Start attaches it under the car's child named
 * "CamFront" at offSet. FixedUpdate only rolls it from the accelerometer tilt or the arrow keys.
 */
using UnityEngine;


public class CarCameraFront : MonoBehaviour
{
	public  	Transform	car;
	public		Vector3		offSet;
	public		bool		useAccelerometer;
	public		bool		simAccelerometer;
				/// <summary>
				/// rot and velo carry the roll angles and the SmoothDampAngle speed from one
				/// physics step to the next.
				/// </summary>
				Vector3		pos, rot = Vector3.zero;
				float		rotZ, velo;
				bool		isActive;
				GameObject	parentObj;
	
	public void SetEnable(bool bEnable)
	{
		isActive = bEnable;
		AudioListener al = (AudioListener)gameObject.camera.GetComponent(typeof(AudioListener));
		if(al)
			al.enabled = isActive;
		gameObject.camera.enabled = isActive;
		
		// This re-parents only when Start found the mount and the camera is no longer under it,
		// and it restores the local offset.
		if(parentObj && transform.parent != parentObj.transform)
		{
			transform.parent		= parentObj.transform;
			transform.localPosition = offSet;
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
			isActive = false;
		else
			isActive = true;
		
		AudioListener al = (AudioListener)gameObject.camera.GetComponent(typeof(AudioListener));
		if(al)
			al.enabled = isActive;
		gameObject.camera.enabled = isActive;
		
		//find the parentnode in the car
		if(null == parentObj && car)
		{
			parentObj				= Helpers.GetGameObjectInChild(car.gameObject, "CamFront");
			if(parentObj)
			{
				transform.parent		= parentObj.transform;
				transform.localPosition = offSet;
			}
		}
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

		// Tilt maps to -30 degrees per unit of acceleration.x, a third of the chase camera's
		// factor. For example, a tilt of 0.5 aims at -15 degrees, the same as holding the right
		// arrow.
		if(TheGame.Instance.UseAcceleRotate())
		{
			rot		  = transform.localEulerAngles;
			float	rz = rot.z;
					rotZ = Input.acceleration.x * -30.0f;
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
	}
}
