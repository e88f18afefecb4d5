/*
 * Drives per-wheel surface effects and ground contact for a car. Start sizes the ground check from
 * the wheel's collider, finds the car Rigidbody two levels up and polls _checkGrounded on a timer;
 * that method casts a ray down to set grounded and switches smoke or mud emission when
 * landMaterial (written by TrackMaterialObj triggers) changes. PrepareTrackEffect must run first:
 * it creates both particle systems under a wheel object and subscribes to drift, retire, pause and
 * resume events. UpdateTrackEffect, called from outside, ramps particle size with drifting and
 * scales particle speed with car speed, while FixedUpdate adds extra downward force while
 * airborne.
 */
using UnityEngine;

public class Wheel : MonoBehaviour 
{
	public SphereCollider cldr;
	/// <summary>
	/// Extra fraction of the radius added to the ground-contact distance computed in Start.
	/// </summary>
	public float faultFactor;
	/// <summary>
	/// One of the TrackMaterials codes, set by TrackMaterialObj triggers; Start resets it to -1,
	/// which matches no switch case.
	/// </summary>
	public int landMaterial;

	/// <summary>
	/// Material held before the latest trigger; _checkGrounded reapplies emission only when this
	/// differs from landMaterial, then syncs the two.
	/// </summary>
	[HideInInspector]
	public int lastMaterial;
	[HideInInspector]
	public bool grounded;
	[HideInInspector]
	public float downForce;
	/// <summary>
	/// Ray distance below which the wheel counts as grounded.
	/// </summary>
	[HideInInspector]
	public float wheelSize;

	private Rigidbody rigBody;
	/// <summary>
	/// Distance of the last downward ray hit; it keeps its old value when the ray hits nothing.
	/// </summary>
	[HideInInspector]
	public float rayDist = 1.0f;
	private Ray rayHit;
	/// <summary>
	/// Set only once both particle systems exist; gates pause, resume and retire handling and
	/// emission switching in _checkGrounded.
	/// </summary>
	private bool checkMaterial;
	private bool drifting;
	/// <summary>
	/// Multiplier on the base particle size, ramped between 0.75 and 1.3 by UpdateTrackEffect.
	/// </summary>
	private float scaleFactor = 1.0f;
	/// <summary>
	/// Base start speeds and sizes read from the prefabs and multiplied every UpdateTrackEffect
	/// call.
	/// </summary>
	private float speedSmoky = 1.0f;
	private float speedMuddy = 1.0f;
	private float sizeSmoky = 0.0f;
	private float sizeMuddy = 0.0f;
	private GameObject wheelObject;
	private GameObject psSmoky;
	private GameObject psMuddy;
	
	/// <summary>
	/// Turns on smoke for Concrete or Sandy and mud for Muddy or Snowy; any other value leaves
	/// emission as it is.
	/// </summary>
	private void _checkParticleEmission() 
	{
		switch(landMaterial) 
		{
			case TrackMaterials.Concrete:
			case TrackMaterials.Sandy:
				if (!psSmoky.particleSystem.enableEmission)
					psSmoky.particleSystem.enableEmission = true;
				break;
			case TrackMaterials.Muddy:
			case TrackMaterials.Snowy:
				if (!psMuddy.particleSystem.enableEmission)
					psMuddy.particleSystem.enableEmission = true;
				break;
		}
	}
	
	/// <summary>
	/// Each drift event sets drifting and starts the matching emission; the size ramp follows in
	/// UpdateTrackEffect.
	/// </summary>
	private void OnLeftDrifting(Component sender) 
	{
		drifting = true;
		_checkParticleEmission();
	}

	private void OnRightDrifting(Component sender) 
	{
		drifting = true;
		_checkParticleEmission();
	}

	private void OnChangeLeftDrifting(Component sender) 
	{
		drifting = true;
		_checkParticleEmission();
	}

	private void OnChangeRightDrifting(Component sender) 
	{
		drifting = true;
		_checkParticleEmission();
	}

	/// <summary>
	/// Only Concrete smoke depends on drifting; Sandy keeps smoking, as UpdateTrackEffect enables
	/// it whether drifting or not.
	/// </summary>
	private void OnDisableDrifting(Component sender) 
	{
		drifting = false;

		if(landMaterial == TrackMaterials.Concrete)
			psSmoky.particleSystem.enableEmission = false;
	}

	/// <summary>
	/// Pausing and resuming act only after PrepareTrackEffect built both systems.
	/// </summary>
	private void OnGamePauseEvent(Component sender) 
	{
		if(checkMaterial) 
		{
			if(psSmoky)
				psSmoky.particleSystem.Pause();

			if(psMuddy)
				psMuddy.particleSystem.Pause();
		}
	}
	
	private void OnGameResumeEvent(Component sender) 
	{
		if(checkMaterial)
		{
			if(psSmoky)
				psSmoky.particleSystem.Play();

			if(psMuddy)
				psMuddy.particleSystem.Play();
		}
	}

	/// <summary>
	/// Restarts both systems on the retire event, the same way as resuming.
	/// </summary>
	private void RaceGoRetireEvent(Component sender) 
	{
		if(checkMaterial) 
		{
			if(psSmoky)
				psSmoky.particleSystem.Play();

			if(psMuddy)
				psMuddy.particleSystem.Play();
		}
	}
	
	public void PushForce(float massVal, Rigidbody rigBody) 
	{
	}

	/// <summary>
	/// Does nothing for a null wheelObj. Each prefab is instantiated only while its field is null,
	/// so a repeat call reuses the systems; they sit at the wheel object's origin, are started and
	/// left with emission off, so later code only toggles emission instead of restarting them.
	/// </summary>
	public void PrepareTrackEffect(GameObject wheelObj)
	{
		if(wheelObj) 
		{
			drifting = false;
			scaleFactor = 1.0f;
			wheelObject = wheelObj;
		
			if(null == psSmoky) 
			{
				GameObject smokyResource = (GameObject)Resources.Load("Prefabs/Effects/TrackSmoky");
				if(smokyResource) 
				{
					psSmoky = (GameObject)Object.Instantiate(smokyResource);
					if(psSmoky) 
					{
						psSmoky.name = wheelObject.name + "_smoky";
						// Prefab values become the baselines that carSpeedFactor and scaleFactor
						// multiply.
						speedSmoky = psSmoky.particleSystem.startSpeed;
						sizeSmoky = psSmoky.particleSystem.startSize;
						psSmoky.transform.parent = wheelObject.transform;
						psSmoky.transform.localPosition = Vector3.zero;
						// keep playing.
						psSmoky.particleSystem.Play();
						psSmoky.particleSystem.enableEmission = false;
					}
				}
			}
			
			if(null == psMuddy) 
			{
				GameObject muddyResource = (GameObject)Resources.Load("Prefabs/Effects/TrackMuddy");
				if(muddyResource) 
				{
					psMuddy = (GameObject)Object.Instantiate(muddyResource);
					if(psMuddy) 
					{
						psMuddy.name = wheelObject.name + "_muddy";
						speedMuddy = psMuddy.particleSystem.startSpeed;
						sizeMuddy = psMuddy.particleSystem.startSize;
						psMuddy.transform.parent = wheelObject.transform;
						psMuddy.transform.localPosition = Vector3.zero;
						// keep playing.
						psMuddy.particleSystem.Play();
						psMuddy.particleSystem.enableEmission = false;
					}
				}
			}
			
			// check active objects.
			if(psSmoky && psMuddy) 
			{
				// The registered strings are the names of this class's handler methods.
				checkMaterial = true;
				EventsManager.Instance.AddListener(this, "OnLeftDrifting");
				EventsManager.Instance.AddListener(this, "OnRightDrifting");
				EventsManager.Instance.AddListener(this, "OnChangeLeftDrifting");
				EventsManager.Instance.AddListener(this, "OnChangeRightDrifting");
				EventsManager.Instance.AddListener(this, "OnDisableDrifting");
				EventsManager.Instance.AddListener(this, "RaceGoRetireEvent");
				HudEventsManager.Instance.AddListener(this, "OnGamePauseEvent");
				HudEventsManager.Instance.AddListener(this, "OnGameResumeEvent");
			}
		}
	}
	
	public void StopTrackEffect() 
	{
		if(psSmoky)
			psSmoky.particleSystem.Stop();

		if(psMuddy)
			psMuddy.particleSystem.Stop();
	}
	
	/// <summary>
	/// Expects psSmoky and psMuddy to exist, as created by PrepareTrackEffect. Directions shorter
	/// than 0.1 are ignored so a near-zero vector never becomes the wheel's forward.
	/// </summary>
	public void UpdateTrackEffect(Vector3 newDir, float carSpeedFactor) 
	{
		if(newDir.magnitude < 0.1f)
			return;
		
		// keep wheel direction.
		if(wheelObject)
			wheelObject.transform.forward = newDir;

		// Example with deltaTime 0.02: drifting from 1.0 adds 0.4 to reach 1.4, which exceeds 1.31
		// and clamps to 1.3; released from 1.3 it drops 0.6 to 0.7, below 0.74, and clamps to
		// 0.75.
		if (drifting) 
		{
			if (scaleFactor < 1.29f) 
			{
				scaleFactor += 20.0f * Time.deltaTime;
				if (scaleFactor > 1.29f + Time.deltaTime)
					scaleFactor = 1.3f;
			}
		}
		else if (scaleFactor > 0.76f) 
		{
			scaleFactor -= 30.0f * Time.deltaTime;
			if (scaleFactor < 0.76f - Time.deltaTime)
				scaleFactor = 0.75f;
		}
		
		// scale speed.
		if (carSpeedFactor < 0.1333f) 
		{
			// Below a speed factor of 0.1333 both emissions are switched off, grounded or not.
			if(psSmoky.particleSystem.enableEmission)
				psSmoky.particleSystem.enableEmission = false;
			if(psMuddy.particleSystem.enableEmission)
				psMuddy.particleSystem.enableEmission = false;
		}
		else 
		{
			// Airborne wheels keep their current emission here, since _checkGrounded turns it off.
			// Each surface picks one system and tints it; Sandy smokes without drifting, Concrete
			// only while drifting.
			if(grounded) 
			{
				switch(landMaterial) 
				{
					case TrackMaterials.Concrete:
						if(psSmoky.particleSystem.isStopped)
							psSmoky.particleSystem.Play();
						
						psSmoky.particleSystem.startColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
						if (drifting) 
							psSmoky.particleSystem.enableEmission = true;
						else
							psSmoky.particleSystem.enableEmission = false;
						psMuddy.particleSystem.enableEmission = false;
						break;
					case TrackMaterials.Sandy:
						if(psSmoky.particleSystem.isStopped)
							psSmoky.particleSystem.Play();
						
						psSmoky.particleSystem.startColor = new Color(0.84f, 0.76f, 0.57f, 1.0f);
						psSmoky.particleSystem.enableEmission = true;
						psMuddy.particleSystem.enableEmission = false;
						break;
					case TrackMaterials.Muddy:
						if(psMuddy.particleSystem.isStopped)
							psMuddy.particleSystem.Play();
						
						psMuddy.particleSystem.startColor = new Color(0.5f, 0.4f, 0.24f, 1.0f);
						psMuddy.particleSystem.enableEmission = true;
						psSmoky.particleSystem.enableEmission = false;
						break;
					case TrackMaterials.Snowy:
						if(psMuddy.particleSystem.isStopped)
							psMuddy.particleSystem.Play();
						
						psMuddy.particleSystem.startColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
						psMuddy.particleSystem.enableEmission = true;
						psSmoky.particleSystem.enableEmission = false;
						break;
					case TrackMaterials.Watery:
						if(psMuddy.particleSystem.isStopped)
							psMuddy.particleSystem.Play();
						
						psMuddy.particleSystem.startColor = new Color(0.43f, 0.47f, 0.47f, 1.0f);
						psMuddy.particleSystem.enableEmission = true;
						psSmoky.particleSystem.enableEmission = false;
						break;	
				}
			}
			
			// Example: a base speed of 5 at factor 0.5 gives a start speed of 2.5.
			psSmoky.particleSystem.startSpeed = speedSmoky * carSpeedFactor;
			psMuddy.particleSystem.startSpeed = speedMuddy * carSpeedFactor;
		}
		
		// Size follows scaleFactor even while emission is off.
		psSmoky.particleSystem.startSize = sizeSmoky * scaleFactor;
		psMuddy.particleSystem.startSize = sizeMuddy * scaleFactor;
	}
		
	/// <summary>
	/// Runs on the InvokeRepeating timer set in Start. If the 100-unit ray misses, grounded keeps
	/// its previous value.
	/// </summary>
	private void _checkGrounded() 
	{
		rayHit.origin = transform.position;
		RaycastHit hitResult;
		if(Physics.Raycast(rayHit, out hitResult, 100.0f))
		{
			rayDist = hitResult.distance;
			grounded = rayDist < wheelSize;

			if(checkMaterial)
			{
				if(grounded) 
				{
					// TrackMaterialObj stores the old code in lastMaterial when it sets a new one,
					// so a surface change is applied here once and then recorded.
					if(lastMaterial != landMaterial)
					{
						lastMaterial = landMaterial;
						switch(landMaterial)
						{
							case TrackMaterials.Concrete:
								if(drifting) 
									psSmoky.particleSystem.enableEmission = true;
								psMuddy.particleSystem.enableEmission = false;
								break;
							case TrackMaterials.Sandy:
								psSmoky.particleSystem.enableEmission = true;
								psMuddy.particleSystem.enableEmission = false;
								break;
							case TrackMaterials.Muddy:
								psSmoky.particleSystem.enableEmission = false;
								psMuddy.particleSystem.enableEmission = true;
								break;
							case TrackMaterials.Snowy:
								psSmoky.particleSystem.enableEmission = false;
								psMuddy.particleSystem.enableEmission = true;
								break;
							case TrackMaterials.Watery:
								psSmoky.particleSystem.enableEmission = false;
								psMuddy.particleSystem.enableEmission = true;
								break;
						}
					}
				}
				else 
				{
					psSmoky.particleSystem.enableEmission = false;
					psMuddy.particleSystem.enableEmission = false;
				}
			}
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		// Without a collider nothing is set up and the wheel never polls.
		if(cldr) 
		{
			rayHit = new Ray(cldr.transform.position, Vector3.down);
			// Example: radius 0.5 and faultFactor 0.2 give 0.5 * 2 + 0.5 * 0.2 = 1.1.
			wheelSize = cldr.radius * 2.0f + cldr.radius * faultFactor;
			landMaterial = -1;
			
			// The Rigidbody is taken from the wheel's grandparent object.
			Transform parentTransform = transform.parent;
			if(parentTransform) 
			{
				parentTransform = parentTransform.parent;
				if(parentTransform) 
				{
					GameObject parentObject = parentTransform.gameObject;
					if(parentObject) 
					{
						rigBody = parentObject.rigidbody;
					}
				}
			}

			// Polling starts after 0.1 s and repeats every 0.0667 s, about 15 times a second, and
			// only when a Rigidbody was found.
			if(rigBody) 
				InvokeRepeating("_checkGrounded", 0.1f, 0.0667f);
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
	}

	void FixedUpdate()
	{
		// Pushes down at the wheel while airborne with 50 times gravity; with gravity of (0,
		// -9.81, 0) that is about -490.5 on y.
		if(rigBody && !grounded)
		{
			Vector3 gravityDir = Physics.gravity * 50.0f;
			rigBody.AddForceAtPosition(gravityDir, transform.position);
		}
	}

	void OnDestroy() 
	{
		// Stops the _checkGrounded polling.
		CancelInvoke();
	}
}
