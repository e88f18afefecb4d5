/*
 * Drives a four-gear engine sound from the car's speed. SetCar builds the gear ranges from the
 * car's MaxAccelerate, and it must run before Start when the follow camera style is set, because
 * Start then reads gameCar. SetSpeed takes the speed and turns it into a 0–1 fraction of the
 * current gear's top. Before SetStarted, Update revs the pitch from the accelerator. After
 * SetStarted, and while the car is landed, it shifts gears and smooths the value that SpeedScalar
 * reports. Events start the engine sound and track the accelerator.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class CarGear : MonoBehaviour
{
	public		TextAsset	settingFile;
	[HideInInspector]
	public		float		sfxScaler;
				/// <summary>
				/// This is the reference camera distance used to scale the sound effects in follow
				/// style.
				/// </summary>
				const float	BaseDistToCar = 6.0f;
	
				GameCar		gameCar;
				bool		bStarted = false,
							bAccelerate = false,
							bLanded;
				float		scalar,
							speed,
							scalarLast,
							pitchBase;
				int			current;
	/// <summary>
	/// Below min, releasing the accelerator shifts down. At max the scalar is full, and in top gear
	/// max is also the speed cap. Above trigger, accelerating shifts up.
	/// </summary>
	public struct gearSection
	{
		public float max;
		public float min;
		public float trigger;
		
		public gearSection(float _min, float _max, float _trig)
		{
			min		= _min;
			max		= _max;
			trigger	= _trig;
		}
	};
	
				List<gearSection>	gearBox = new List<gearSection>();
				gearSection			gearCurrent;
	
	public void SetStarted(bool started)
	{
		bStarted	= started;
		scalar		= 0f;
		scalarLast	= 0f;
	    speed		= 0f;
	}
	
	public bool IsStarted()
	{
		return bStarted;
	}
	
	public int CurrentGear()
	{
		return current + 1;
	}

	public float CurrentSpeed()
	{
		return speed;
	}
	
	public float CurrentMax()
	{
		return gearCurrent.max;
	}
	
	public void SetCar(GameCar car)
	{
		gameCar = car;
		gearBox.Clear();
		
		// For example, MaxAccelerate 33 gives shiftPoint 10 and shiftPoint2 about 7.76. The gears
		// then span 0–10, 7.76–17.76, 15.53–25.53 and 23.29–33, with up-shift triggers at 7.76,
		// 15.53, 23.29 and 33. Each trigger equals the next gear's min.
		float maxSpeedSec = gameCar.MaxAccelerate;
		
		float	shiftPoint		= maxSpeedSec / 3.3f,
				shiftPoint2		= maxSpeedSec / 4.25f;
		gearSection gear;
		
		float _min		= 0;
		float _max		= shiftPoint;
		float _trig		= shiftPoint2;
	    gear			= new gearSection(_min, _max, _trig);
		gearBox.Add(gear);

		_min		= shiftPoint2;
		_max		= shiftPoint + shiftPoint2;
		_trig		= shiftPoint2 * 2.0f;
	    gear			= new gearSection(_min, _max, _trig);
		gearBox.Add(gear);

		_min		= shiftPoint2 * 2.0f;
		_max		= shiftPoint + shiftPoint2 + shiftPoint2;
		_trig		= shiftPoint2 * 3.0f;
	    gear			= new gearSection(_min, _max, _trig);
		gearBox.Add(gear);
		
		_min		= shiftPoint2 * 3.0f;
		_max		= maxSpeedSec;
		_trig		= maxSpeedSec;
	    gear			= new gearSection(_min, _max, _trig);
		gearBox.Add(gear);
		
		scalar		= 0f;
		scalarLast	= 0f;
		current		= 0;
		gearCurrent	= gearBox[current];
	}
	
	/// <summary>
	/// The scalar is speed over the current gear's max, capped at 1. Results under 0.01, including
	/// negative speeds, keep the previous scalar. For example, speed 5 in the first gear of the
	/// example gives 0.5.
	/// </summary>
	public void SetSpeed(float speedNew)
	{
		speed		= speedNew;
		
		float	scalPrev = scalar;
				scalar = speed / gearCurrent.max;
		if(scalar > 1f)
			scalar		= 1f;
		
		if(scalar < 0.01f)
			scalar		= scalPrev;
	}
	
	public int GetMPH()
	{
		// The speed is scaled by 7.81 and rounded to the nearest whole number by adding 0.5 and
		// flooring, so speed 10 gives 78. GetKMPH multiplies by a further 1.6.
		float	mph		= speed * 7.81f;
		
		mph				= mph + 0.5f;
		return (int)Math.Floor(mph);
	}
	
	public int GetKMPH()
	{
		float	kmph	= speed * 7.81f * 1.6f;
		
		kmph			= kmph + 0.5f;
		return (int)Math.Floor(kmph);
	}

	public void SetLanded(bool landed)
	{
		bLanded			= landed;
	}
	
	public float SpeedScalar()
	{
		return scalarLast;
	}
	
    void PauseChangedVol(Component sender)
    {
		if(gameObject.audio)
			gameObject.audio.volume	= TheGame.Instance.GetVolSFX() * sfxScaler;
    }
	
	void OnCarReady(Component sender)
	{
		if(gameObject.audio)
		{
			gameObject.audio.volume		= TheGame.Instance.GetVolSFX() * sfxScaler;
			gameObject.audio.Play();
		}
		else
		{
			Debug.LogError("CarGear - Start : engine sound NOT valid !");
		}
	}
	
	void CarAccelDown(Component sender)
	{
		bAccelerate		= true;
	}
	
	void CarAccelUp(Component sender)
	{
		bAccelerate		= false;
	}
	
	void CarBrakeDown(Component sender)
	{}
	
	void CarBrakeUp(Component sender)
	{}

	
	
	// Use this for initialization
	void Start()
	{
		speed 			= 0f;
		pitchBase		= 1.0f;
		bStarted		= false;
		bAccelerate		= false;
		bLanded			= false;
		sfxScaler		= TheGame.Instance.GetVolSFX();
		
		TheGame._Config cfgGame = TheGame.Instance.GetConfig();
		// In follow style the scaler becomes the car's camera distance over 6, so a distance of 9
		// gives 1.5. This replaces the SFX volume read just above.
		if(cfgGame.camStyle == TheGame.CameraStyle_Follow)
			sfxScaler	= gameCar.cameraDistance / BaseDistToCar;
	
		HudEventsManager.Instance.AddListener(this, "PauseChangedVol");
		EventsManager.Instance.AddListener(this, "OnCarReady");
		EventsManager.Instance.AddListener(this, "CarAccelDown");
		EventsManager.Instance.AddListener(this, "CarAccelUp");
		EventsManager.Instance.AddListener(this, "CarBrakeDown");
		EventsManager.Instance.AddListener(this, "CarBrakeUp");
	}
	
	
	// Update is called once per frame
	void Update()
	{
		// Before the start, the engine revs. The scalar rises at 3.3 per second while
		// accelerating, taking about 0.3 s from 0 to 1, falls at the same rate when released, and
		// snaps to 0 below 0.01.
		if(!bStarted)
		{
			if(bAccelerate)
			{
				scalar			+= 3.3f * Time.deltaTime;
				if(scalar > 1f)
					scalar 		= 1f;
			}
			else
			{
				if(scalar > 0.01f)
					scalar 		-= 3.3f * Time.deltaTime;
				
				if(scalar < 0.01f)
					scalar 		= 0f;
			}
			
			
			scalarLast			= scalar;
			// Pitch runs from 1.5 at scalar 0 to 2.5 at full scalar.
			audio.pitch 		= pitchBase + scalar + 0.5f;
			
			return;
		}
		// While the car is airborne there is no smoothing or shifting, and the pitch still follows
		// the scalar.
		if(bLanded)
		{
			// scalarLast moves toward scalar by deltaTime per frame and snaps to it once within
			// 0.0133. It stays between 0.01 and 0.99.
			float absLast		= System.Math.Abs(scalar - scalarLast);
			
			if(absLast > 0.0133f)
			{
				if(scalarLast < scalar)
					scalarLast		+= Time.deltaTime;
				else
					scalarLast		-= Time.deltaTime;
			}
			else
			{
				scalarLast		= scalar;
			}
			
			if(scalarLast > 0.99f)
				scalarLast		= 0.99f;
			
			if(scalarLast < 0.01f)
				scalarLast		= 0.01f;
			
			
			bool biggest = false;
			if(bAccelerate)
			{
				// This shifts at most one gear per frame. Passing the top gear's trigger, which
				// equals its max, clamps to gear 4 and sets biggest, and then speed is capped at
				// that max.
				if(speed > gearCurrent.trigger && bStarted)
				{
					current++;
				    if (current >= gearBox.Count)
				    {
				        current	= gearBox.Count - 1;
				        biggest	= true;
				    }
					gearCurrent	= gearBox[current];
					
					// After a shift, scalarLast jumps straight to scalar instead of easing toward
					// it.
					scalarLast		= scalar;
				}
			}
			else
			{
				// While the accelerator is released, this shifts down one gear per frame whenever
				// speed is below the gear's min. First gear's min is 0, so it only drops lower for
				// negative speeds, and then the clamp keeps it at first gear.
				if(speed < gearCurrent.min)
				{
					current--;
				    if(current < 0)
				        current 		= 0;
					gearCurrent 		= gearBox[current];
					
					scalarLast		= scalar;
				}
			}
			
			if(biggest)
			{
				if(speed > gearCurrent.max)
				    speed 				= gearCurrent.max;
			}
		}
		audio.pitch 		= pitchBase + scalar + 0.5f;
	}
}
