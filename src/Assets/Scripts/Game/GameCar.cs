/*
 * Simulates a player race car on a rigidbody: control events set flags in moves[], Update turns
 * those flags into a scalar speed and a steerWheel value, and FixedUpdate turns those into forces,
 * yaw torque and a drift blend along moveDir. Start subscribes to waypoint, countdown and surface
 * events, RaceCountDone subscribes to the control events, and the first contact with a collider
 * named "Base" runs _startPreparations, which starts TimedProcesses every 0.1 s for ranking
 * against CarAI cars and wheel effects. State shared across these paths includes speed,
 * steerWheel, driftTrigger, driftValue, jumping/landed and the current waypoint. The two audio
 * sources are swapped by OnTrackMaterialEnter as the surface type changes.
 */
using UnityEngine;
using System;

public class GameCar : MonoBehaviour
{
	// Events
	public const string OnCarReady = "OnCarReady";
	/// <summary>
	/// Event names passed to EventsManager.Instance.Dispatch with this car as sender:
	/// OnOneLapFinish from _markPathObject, the left/right drifting names when a drift starts, the
	/// change names on every physics step while a drift lasts, and OnDisableDrifting whenever a
	/// drift is cancelled.
	/// </summary>
	public const string OnOneLapFinish = "OnOneLapFinish";
	public const string OnAllLapsFinish = "OnAllLapsFinish";
	public const string OnLeftDrifting = "OnLeftDrifting";
	public const string OnRightDrifting = "OnRightDrifting";
	public const string OnChangeLeftDrifting = "OnChangeLeftDrifting";
	public const string OnChangeRightDrifting = "OnChangeRightDrifting";
	public const string OnDisableDrifting = "OnDisableDrifting";
	
	// Material tweaks page 1
	private const float AccelAddMax = 4.5f;
	/// <summary>
	/// flipDelay counts down from this value while the car's up vector has y below 0.5; when it
	/// passes zero FixedUpdate teleports the car back onto a waypoint and restores the countdown.
	/// </summary>
	private const float FlipDelayMax = 3f;			// duration of flip over -> right-side-up
	/// <summary>
	/// steerWheel is clamped to ±0.5 in Update, so SteeringFactor (steerWheel / 0.5) spans -1..1
	/// and every drift threshold is written against that range.
	/// </summary>
	private const float SteerWheelMax = 0.5f;
		
	// for log & understanding only, NOT modifiable
	private const int MoveLeft = 0; 				// index to moves[] array
	private const int MoveRight = 1; 				// index to moves[] array
	private const int MoveForw = 2; 				// index to moves[] array
	private const int MoveBack = 3; 				// index to moves[] array
	/// <summary>
	/// Length of moves[]; Start clears every slot by looping up to this count.
	/// </summary>
	private const int MoveMax  = 4;
	
	/// <summary>
	/// Checks such as driftTrigger &gt; DriftNone or 0 &lt; driftTrigger depend on DriftNone being
	/// the smallest state value.
	/// </summary>
	private const int DriftNone = 0;
	private const int DriftLeft = 1;
	private const int DriftRight = 2;
	private const int DriftEnd = 4;
	
	// For drawing skid
	private const float TrackMaterialAffectTime = 5f;
	
	// Public Variables
	public bool runOnMobile = false;
	
	/// <summary>
	/// Copied from the rigidbody at the end of every FixedUpdate; _processWheelEffects and the
	/// gizmo rays read it.
	/// </summary>
	public Vector3 pos;
	public Vector3 groundPoint;
	/// <summary>
	/// Applied to rigidbody.centerOfMass once in Start.
	/// </summary>
	public Vector3 centerOfMass;
	
	// All wheels
	public GameObject wheel_fl, wheel_fr, wheel_rl, wheel_rr;
	/// <summary>
	/// Wheel components whose grounded flags decide jumping, landing and steerWheelsHang;
	/// landMaterial is read from the two left wheels, and the rear pair also drive the track
	/// effects.
	/// </summary>
	public Wheel wheelCol_fl, wheelCol_fr, wheelCol_rl, wheelCol_rr;
	
	// Car Setting
	public float MaxAccelerate;
	/// <summary>
	/// Lower bound applied to speed when on the ground; a negative value allows reversing down to
	/// it.
	/// </summary>
	public float MaxBrake;
	public float AccelSpeed;
	public float BrakeSpeed;
	/// <summary>
	/// On desktop, the rate per second at which a held pad moves steerWheel; on mobile, a
	/// multiplier on controlPanel.carSteerWheel.
	/// </summary>
	public float SteerSpeed;
	/// <summary>
	/// Slerp fraction per physics step for momentDir toward moveDir, scaled by (2 -
	/// currSpeedFactor), so at higher speed the momentum lags further behind the heading.
	/// </summary>
	public float SteerMomentum;
	/// <summary>
	/// Rudder torque equals rigidbody.mass * 3 * SteerSensitive * steering amount *
	/// controllerSteer.
	/// </summary>
	public float SteerSensitive;
	/// <summary>
	/// A drift can start only while |steerFactor| exceeds this value.
	/// </summary>
	public float DriftSensitive;  // the range is 0 ~ 0.5f
	/// <summary>
	/// A drift can start or keep growing only while currSpeedFactor (|speed| / MaxAccelerate)
	/// exceeds this value.
	/// </summary>
	public float DriftSpeedTrigger;
	/// <summary>
	/// Seconds the steering has to stay past DriftSensitive at drift speed before the drift begins;
	/// steerDriftDelay is reset to it whenever a drift ends or the wheel returns near center.
	/// </summary>
	public float SteerDriftTime;
	/// <summary>
	/// Per-second growth of driftValue while steering further into the drift, scaled by
	/// currSpeedFactor.
	/// </summary>
	public float DriftSteerObserve;
	/// <summary>
	/// Per-second loss of driftValue while steering against the drift.
	/// </summary>
	public float DriftSteerReverve;
	/// <summary>
	/// Per-second speed loss, scaled by currSpeedFactor, while steering hard without drifting.
	/// </summary>
	public float SteerSpeedDown;
	/// <summary>
	/// Multiplier on the speed lost on each physics step in proportion to driftValue.
	/// </summary>
	public float DriftSpeedDown;
	/// <summary>
	/// When set, steering outside a drift is scaled by SpeedInvFactor(SteerAffactVal), which
	/// weakens steering as speed rises.
	/// </summary>
	public bool SteerAffactor;
	public float SteerAffactVal;
	/// <summary>
	/// Upper clamp for driftValue in FixedUpdate and the divisor for skid volume.
	/// </summary>
	public float DriftingMax;
	
	// Variables for car model
	public GameObject carDummy, carBody, carWheelFL, carWheelFR, carWheelRL, carWheelRR;
	/// <summary>
	/// redLights follows the brake button; headLights is switched on only on tracks whose scene
	/// name contains "City".
	/// </summary>
	public GameObject redLights, headLights, decalPref;
	/// <summary>
	/// Found in the child "GearBox" if unassigned; it is given the car, the landed state and speed
	/// every frame, and IsStarted chooses between the simple and full driving model.
	/// </summary>
	public CarGear gear;
	
	// Skidding Marks
	public WheelTrail wheelTrail_fl, wheelTrail_fr, wheelTrail_rl, wheelTrail_rr;
	
	// Variables for car's shadow
	public Vector2 shadowSize;
	
	// Camera to follow
	public float cameraDistance;
	public GameObject camFront, camFollow;
	
	// Indicate the car ID and class
	[HideInInspector]
	public int CarID, CarClass;
	
	// If the car can jump and jumping state
	private bool landed = false;
	/// <summary>
	/// Set while the car is tilted past the upside-down threshold; while it is set, thrust and
	/// braking are not applied to speed.
	/// </summary>
	private bool flipOver = false;
	/// <summary>
	/// While set, moveDir is not refreshed from the body, so steering keeps the last ground
	/// heading; it is set when a front wheel leaves the ground and cleared when one touches "Base".
	/// </summary>
	private bool steerWheelsHang = false;
	/// <summary>
	/// True between a stay and an exit on a "Wall" collider; it adds momentum catch-up, multiplies
	/// steering by steerAddon and strengthens the wall push.
	/// </summary>
	private bool stickOnWall = false;
	private int driftTrigger = DriftNone;
	/// <summary>
	/// Signed count of waypoints advanced, compared with each CarAI.pathCount for ranking and for
	/// deactivating cars far behind.
	/// </summary>
	private int pathCount = 0;
	/// <summary>
	/// -1 until _startPreparations loads the starting rank.
	/// </summary>
	private int rankCurr = -1;
	
	private int trackType = TrackMaterials.Concrete;
	/// <summary>
	/// 0 until the first "Base" contact runs _startPreparations, then 1; the landing bump sound
	/// only plays at 1.
	/// </summary>
	private int status = 0;
	
	// Car status
	private float accel = 0f;
	private float brake = 0f;
	/// <summary>
	/// Scalar speed along the blended direction; negative while reversing.
	/// </summary>
	private float speed = 0f;
	/// <summary>
	/// |speed| / 1.5 capped at 1; it scales steering torque and yaw, so the car turns weakly below
	/// 1.5 units of speed.
	/// </summary>
	private float accelFactor = 0f;
		
	// Material tweaks page 1
	private float accelAdd = AccelAddMax;
	/// <summary>
	/// Multiplier on thrust that decays from 4.5 to 1 while accelerating forward, giving a strong
	/// pull from low speed; it is recomputed from speed whenever the gas is released or the brake
	/// pressed.
	/// </summary>
	private float flipDelay = FlipDelayMax;	// duration of flip over -> right-side-up
	private float steerAddon = 5f;				//  for GOOD simulation
	/// <summary>
	/// Set equal to MaxAccelerate in Start; StablizerSpeedFactor interpolates from 1 up to it.
	/// </summary>
	private float antiRollMax;
	private float steerWheel =0f;
	private float steerDriftDelay = 0f;
	private float steerFactor = 0f;
	/// <summary>
	/// Cosine of the angle between momentDir and moveDir, refreshed every physics step; 1 means no
	/// slide.
	/// </summary>
	private float momentDot = 1f;			// for skid marks
	private float wheelRoll = 0f;
	private float currSpeedFactor =0f;
	private float driftBonus = 0f;
	private float driftBonusLast = 0f;
	/// <summary>
	/// Distance to targetPos, refreshed every 0.1 s by TimedProcesses and compared with
	/// CarAI.distToNext when the two cars have equal pathCount.
	/// </summary>
	private float distToNext = 99f;
	/// <summary>
	/// 0 outside a drift; it weights the sideways driftDir in the direction blend in FixedUpdate.
	/// </summary>
	private float driftValue = 0f;
	/// <summary>
	/// A value of -1 or below means no material change is pending; positive values count down only
	/// while drifting.
	/// </summary>
	private float trackMatTime = -1f;		// for draw skid
	/// <summary>
	/// Multiplier on rudder torque chosen from the controller setting: 0.6667, 1.5 or 1.
	/// </summary>
	private float controllerSteer = 1f;
	
	/// <summary>
	/// Update reads carSteerWheel from this every frame when runOnMobile is set and the car is on
	/// the ground, so SetController has to be called before that.
	/// </summary>
	private ControllerPanel controlPanel = null;
	
	// anim
	private CarAnime.CarAnimState animCurr;
	private string animName;
	
	// Way points vectors
	// Important to determine if the car can drift
	private Vector3 moveDir = Vector3.forward;
	/// <summary>
	/// Lags behind moveDir through Slerp; the gap between them is the slide that SkidMarking and
	/// momentDot measure.
	/// </summary>
	private Vector3 momentDir = Vector3.forward;
	private Vector3 upDir = Vector3.up;
	/// <summary>
	/// Sideways unit vector during a drift, recomputed from moveDir every physics step.
	/// </summary>
	private Vector3 driftDir = Vector3.zero;

	//
	private PathManager pathMgr = null;
	/// <summary>
	/// Last waypoint accepted by _markPathObject; used for lap checks, the next target and
	/// flip/fall respawns.
	/// </summary>
	private PathObj pathObjThis = null;
	private PathObj pathObjLast = null;
	
	// Buttons status
	private bool[] moves = new bool[MoveMax];
	/// <summary>
	/// Allows a single OnOneLapFinish per pass over waypoint 0; it is re-armed once the car reaches
	/// a waypoint with ID above 0.
	/// </summary>
	private bool checkPathNeeded = true;
	/// <summary>
	/// Inputs that press gas, brake or steering are ignored while this is true; it is cleared only
	/// when all four wheels are grounded on "Base".
	/// </summary>
	private bool jumping = true;    // init state: on air
	/// <summary>
	/// Makes the stop-time camera event fire once.
	/// </summary>
	private bool totalStop = false;
	
	/// <summary>
	/// Position at the previous _processWheelEffects call, used to get the travel direction since
	/// then.
	/// </summary>
	private Vector3 effDir = Vector3.forward;
	private Vector3 tempVec3 = Vector3.zero;
	private Vector3 targetPos = Vector3.zero;
	
	// For messy works
	private AudioSource auTireSkid = null;
	private AudioSource auTireRolls = null;
	
	// Refactory for replay functions
	public void SetDriftBonus(float bonus)
	{
		// The previous bonus is kept in driftBonusLast before it is overwritten.
		driftBonusLast = driftBonus;  // backup
		driftBonus = bonus;
	}
	
	public void SetController(ControllerPanel controller)
	{
		controlPanel = controller;
	}
	
	public bool SkidMarking()
	{
		// Returns true once momentDir and moveDir diverge enough that their cosine drops to 0.9875
		// or less; aligned vectors give 1 and no skid.
		if (momentDot > 0.9875f)  // 20 degree
			return false;
		return true;
	}
	
	public bool IsDrifting()
	{
		return !(driftTrigger == DriftNone);
	}
	
	public bool IsLanded()
	{
		// Touching "Base" sets landed, but jumping clears only with all four wheels grounded, so
		// both must agree.
		return landed && !jumping;
	}
	
	public Vector3 GetMoveDir()
	{
		return moveDir;
	}
	
	public float GetDriftValue()
	{
		return driftValue;
	}
	
	public float GetDriftBonus()
	{
		return driftBonus;
	}
	
	public int GetMaxMPH()
	{
		// Example: MaxAccelerate 10 gives (int)78.1 = 78; the km variant multiplies by 1.6 more,
		// (int)124.96 = 124, truncating rather than rounding.
		return (int)(MaxAccelerate * 7.81f);
	}
	
	public int GetMaxKMPH()
	{
		return (int)(MaxAccelerate * 7.81f * 1.6f);
	}
	
	public int GetMPH()
	{
		// Negative while reversing; the int cast truncates toward zero.
		return (int)(speed * 7.81f);
	}
	
	public int GetKMPH()
	{
		return (int)(speed * 7.81f * 1.6f);
	}
	
	public float GetSpeed()
	{
		return speed;
	}
	
	public float GetSpeedFactor()
	{
		return currSpeedFactor;
	}
	
	public float GetSpeedWindFactor()
	{
		// Computed from the live speed, unlike GetSpeedFactor, whose value is only refreshed every
		// 0.1 s.
		return Math.Abs(speed)/MaxAccelerate;
	}

	public int GetCurrRanking()
	{
		return rankCurr;
	}
	
	public int SetCurrRanking(int rank)
	{
		// Returns the rank that was just stored.
		return rankCurr = rank;
	}

//=============================================================================
// Gesture Handle
	
	private void RaceCountDone(Component sender)
	{
		// Control listeners are only added when the countdown ends, so presses before the start
		// have no handler; each name matches a method of this class.
		EventsManager.Instance.AddListener(this,"CarAccelDown");
		EventsManager.Instance.AddListener(this,"CarAccelUp");
		EventsManager.Instance.AddListener(this,"CarBrakeDown");
		EventsManager.Instance.AddListener(this,"CarBrakeUp");
		
		// Pad steering events drive steering on desktop, and on mobile only with the virtual pad;
		// otherwise mobile steering comes from controlPanel in Update.
		if(!runOnMobile)
		{
			EventsManager.Instance.AddListener(this, "CarPadLeftDown");
			EventsManager.Instance.AddListener(this, "CarPadLeftUp");
			EventsManager.Instance.AddListener(this, "CarPadRightDown");
			EventsManager.Instance.AddListener(this, "CarPadRightUp");
		}
		else
		{
			if(TheGame.Instance.UseVirtualPad())
			{
				EventsManager.Instance.AddListener(this, "CarPadLeftDown");
				EventsManager.Instance.AddListener(this, "CarPadLeftUp");
				EventsManager.Instance.AddListener(this, "CarPadRightDown");
				EventsManager.Instance.AddListener(this, "CarPadRightUp");
			}
		}
		
		EventsManager.Instance.AddListener(this, "RaceFinishedEvent");
		EventsManager.Instance.AddListener(this, "RaceGoRetireEvent");
		
		//
		HudEventsManager.Instance.AddListener(this, "PauseChangedVol");
		HudEventsManager.Instance.AddListener(this, "OnGamePauseEvent");
		HudEventsManager.Instance.AddListener(this,"OnGameResumeEvent");
		
		//
		if(gear)
			gear.SetStarted(true);
		// Speed restarts from zero once the gear is started, so the full model in Update begins at
		// rest.
		speed = 0f;
	}
	
	private void CarAccelDown(Component sender)
	{
		// A press while airborne is dropped, but releases always clear the flag, so a button never
		// stays stuck on.
		if (!jumping)
			moves[MoveForw] = true;
	}
	
	private void CarAccelUp(Component sender)
	{
		moves[MoveForw] = false;
	}
	
	private void CarBrakeDown(Component sender)
	{
		if (!jumping)
			moves[MoveBack] = true;
		
		// Brake lights follow the brake button regardless of jumping.
		if (redLights)
			redLights.SetActive(true);
	}
	
	private void CarBrakeUp(Component sender)
	{
		moves[MoveBack] = false;
		if (redLights)
			redLights.SetActive(false);
	}
	
	private void CarPadLeftDown(Component sender)
	{
		if (!jumping)
			moves[MoveLeft] = true;
	}
	
	private void CarPadLeftUp(Component sender)
	{
		moves[MoveLeft] = false;
	}
	
	private void CarPadRightDown(Component sender)
	{
		if (!jumping)
			moves[MoveRight] = true;
	}
	
	private void CarPadRightUp(Component sender)
	{
		moves[MoveRight] = false;
	}
	
	private void CarDropEnds(Component sender)
	{
		CarAnime anime = (CarAnime)sender;
		if (anime)
		{
		}
	}
	
	private void _markPathObject(PathObj pObj)
	{
		// Decides how far the car advanced: the first waypoint seen counts one; ID 0 is accepted
		// only when coming from the last ID; any other ID at most two ahead of the current one,
		// backward moves included, adds the signed difference (current 5, enter 3 gives -2);
		// larger jumps are ignored.
		if(null == pathObjThis)
		{
			pathObjThis = pObj;
			++pathCount;
		}
		else if (pObj != pathObjThis)
		{
			// need to check lap counter
			if ( pObj.pathID == 0 )  // on the first way point
			{
				if ( pathObjThis.pathID == pathMgr.GetCount()-1) // that must be the 'source' way point
				{
					++pathCount;
					pathObjLast = pathObjThis;
					pathObjThis = pObj;
				}
			}
			else if ( pObj.pathID <= pathObjThis.pathID + 2 ) // wrong move or missed exception !
			{
				pathCount += pObj.pathID - pathObjThis.pathID;
				pathObjLast = pathObjThis;
				pathObjThis = pObj;
			}
				
			// set target position
			int targetID = pathObjThis.pathID+1;
			// The next target wraps to waypoint 0 after the last one; example with 10 waypoints,
			// current 9 gives target 10, which becomes 0.
			if ( targetID >= pathMgr.GetCount() )
				targetID = 0;
				
			PathObj targetPathObj = pathMgr.GetObjectByID(targetID);
			if ( null != targetPathObj )
				targetPos = targetPathObj.transform.position;
		}
		
		// check if one lap reach
		if (pathObjLast && pathObjThis)
		{
			// This car is going to next lap?
			if (pathObjThis.pathID == 0 && pathObjLast.pathID == pathMgr.GetCount()-1)
			{
				if (checkPathNeeded && pathObjLast.pathID > pathObjThis.pathID)
				{
					// The lap event fires on the last-to-first crossing only when pathCount is a
					// whole multiple of the waypoint count; example with 10 waypoints, pathCount
					// 20 gives remainder 0 and dispatches, then checkPathNeeded blocks repeats
					// until a waypoint above 0 is reached.
					int lapRemainder = pathCount % pathMgr.GetCount();
					if (0==lapRemainder)   // maybe not working under 'TrackTest'
					{
						EventsManager.Instance.Dispatch(this, OnOneLapFinish);
						checkPathNeeded = false;
					}
				}
			}
			else if (pathObjThis.pathID > 0 && !checkPathNeeded)  // not first opint any more
				checkPathNeeded = true;
		}
	}
	
	private void EnterCheckPoint(Component sender)
	{
		// Check points, lap points and ordinary waypoints all go through the same counting.
		_markPathObject((PathObj)sender);
	}
	
	private void EnterLapPoint(Component sender)
	{
		_markPathObject((PathObj)sender);
	}
	
	// Check way points
	private void EnterPathObj(Component sender)
	{
		// First
		_markPathObject((PathObj)sender);
		
		// Second
		int tooFarGap = pathMgr.GetCount()/3;
		// AI cars more than a third of the waypoint count behind the player are deactivated;
		// example with 30 waypoints the gap is 10, so player pathCount 25 against an AI at 14
		// (difference 11) deactivates that AI.
		for (int i=0;i<CarAIManager.Instance.Count;++i)
		{
			CarAI car = CarAIManager.Instance.GetCar(i);
			if (car && !car.deactivate && pathCount - car.pathCount > tooFarGap) // too far
				car.deactivate = true;
		}
	}
	
	private void RaceFinishedEvent(Component sender)
	{
		// Clears inputs and the throttle state, and CancelInvoke stops the repeating
		// TimedProcesses so ranking stops updating after the finish.
		moves[MoveLeft] = false; moves[MoveRight] = false;
		moves[MoveForw] = false; moves[MoveBack] = false;
		
		steerWheel = 0f;
		accel = 0f;
		brake = 0f;
		
		CancelInvoke();
	}
	
	private void RaceGoRetireEvent(Component sender)
	{
		// Marking the race failed sends Update into its coasting branch; the body is made
		// non-kinematic so it keeps moving if it was frozen by a pause.
		moves[MoveLeft] = false; moves[MoveRight] = false;
		moves[MoveForw] = false; moves[MoveBack] = false;
		
		TheGame.Instance.SetPause(false);
		TheGame.Instance.SetRaceStatus(TheGame.RaceFailed);
		EventsManager.Instance.Dispatch(this, "RaceFailedEvent");

		
		if(rigidbody)
			rigidbody.isKinematic = false;
		
		if(carDummy.animation)
			carDummy.animation.Play();
	}
	
	private float SpeedFactor()
	{
		return currSpeedFactor;
	}
	
	private float SpeedInvFactor(float addValue)
	{
		// Example: speed 5, MaxAccelerate 10, addValue 0.2 gives 1 - 0.5 + 0.2 = 0.7; the result
		// exceeds 1 only when addValue is larger than the speed ratio.
		float fRet = 1f - Math.Abs(speed)/MaxAccelerate;
		fRet += addValue;		// for RoadHog
		return fRet;
	}
	
	private float SteeringFactor()
	{
		// Maps steerWheel from ±0.5 to ±1.
		return steerWheel/SteerWheelMax;
	}
	
	private float StablizerSpeedFactor()
	{
		float fOrgVal = Math.Abs(speed)/MaxAccelerate;
		// Example: speed 5, MaxAccelerate 10 (so antiRollMax 10) gives 1 + 0.5 * 9 = 5.5.
		float fRet = 1f + fOrgVal * (antiRollMax - 1f);
		return fRet;
	}
	
	private void CheckCarAnimations()
	{
		// for Idle or Running animation
		if(gear.IsStarted())
		{
			if (carDummy.animation)
			{
				if ( speed > 0.1f || speed < -0.1f ) // -36(mph) ~ 21(mph)
				{
					// A clip is played only if it is not already enabled, so calling this every
					// physics step does not restart it.
					if ( carDummy.animation["running"] && !carDummy.animation["running"].enabled)
						carDummy.animation.Play("running");
				}
				else  // speed very near to zero
				{
					if ( carDummy.animation["idle"] && !carDummy.animation["idle"].enabled)
						carDummy.animation.Play("idle");
				}
			}
		}
		else
		{
			if (carDummy.animation["idle"] && !carDummy.animation["idle"].enabled)
				carDummy.animation.Play("idle");
		}
	}
	
	private void _wheelsModelRolling()
	{
	    // for wheels rotate			
		float wheelSteer = 0f;
		
		// Mobile uses the analog steerWheel; desktop uses a fixed ±0.35 per held pad, and right
		// wins when both are held because it is checked second.
		if(TheGame.Instance.IsRunningMobile())
		{
			wheelSteer = steerWheel;
			
			if ( speed < 0f)
				wheelSteer *= -1f;
		}
	    else		
		{
			if (moves[MoveLeft])
			{
				wheelSteer = -0.35f;
				if ( speed < 0f)
					wheelSteer *= -1f;
			}
			
		    if (moves[MoveRight])
			{
				wheelSteer = 0.35f;
		        if ( speed < 0f)  // backing !!
					wheelSteer *= -1f;
			}
		}

		// validation
		if(wheelSteer>0.35f) wheelSteer = 0.35f;
		if(wheelSteer<-0.35f) wheelSteer = -0.35f;
		
	    // Adds speed * 2π degrees per physics step and wraps by jumping to 0 or 359 rather than by
	    // modulo; example speed 10 adds about 62.8 degrees.
	    wheelRoll += speed * 2f * Mathf.PI;
	    if (wheelRoll>359f) {wheelRoll = 0f;}
	    if (wheelRoll<0f) {wheelRoll = 359f;}
		
	    // The front wheels use steerRot * rollRot, so each wheel is rolled about its axle and then
	    // turned about up.
	    Quaternion rollRot = Quaternion.AngleAxis(wheelRoll, Vector3.right);
	    
		if(wheel_fl)
		{
			// Example: wheelSteer 0.35 gives 0.7 rad, about 40.1 degrees of yaw.
			float steerAngle = wheelSteer * 2f * Mathf.Rad2Deg;
			if ( speed < 0f) steerAngle *= -1f;
			Quaternion steerRot = Quaternion.AngleAxis(steerAngle, Vector3.up);
			wheel_fl.transform.localRotation = steerRot * rollRot;
		}
		
		if(wheel_fr)
		{
			float steerAngle = wheelSteer * 2f * Mathf.Rad2Deg;
			if ( speed < 0f) steerAngle *= -1f;
			Quaternion steerRot = Quaternion.AngleAxis(steerAngle, Vector3.up);
			wheel_fr.transform.localRotation = steerRot * rollRot;
		}
		
		if(wheel_rl)	wheel_rl.transform.localRotation = rollRot;
		if(wheel_rr)	wheel_rr.transform.localRotation = rollRot;
	}

//-------------------------------------------------------------------------
// Utilities
	private void _checkWayPoint()
	{
	}
	
	private void _disableDrifting()
	{
		// Ends any drift, resets the hold timer and aligns driftDir with the heading, then
		// dispatches OnDisableDrifting; it does nothing if no drift is active.
		if (driftTrigger > DriftNone)
		{
			steerDriftDelay = SteerDriftTime;
			driftValue = 0f;
			driftTrigger = DriftNone;
			driftDir = moveDir;
			
			if (auTireSkid && auTireSkid.isPlaying)
				auTireSkid.Stop();
			
			EventsManager.Instance.Dispatch(this, OnDisableDrifting);
		}
	}
	
	private bool _checkIfDriftLazy()
	{
		// Ends the drift once driftValue has decayed below this threshold and returns true;
		// callers dispatch OnDisableDrifting themselves on true.
		if(driftValue < 0.01333f)   // 0.2f / 15
		{
			driftValue = 0f;
			steerDriftDelay = SteerDriftTime;
			driftTrigger = DriftNone;
			driftDir = Vector3.zero;
			
			if (auTireSkid && auTireSkid.isPlaying)
				auTireSkid.Stop();
			
			return true;
		}
		return false;
	}
	
	private int _processWheelEffects()		// return wheelTrailIndex;
	{
		// setup backup param required if computation under game
		Vector3 effSpeed = pos - effDir;
		// effDir holds pos from the previous call about 0.1 s earlier, so this is the direction
		// travelled since then; with no movement Normalize yields a zero vector.
		effSpeed.Normalize();

		// filmway mark
		wheelCol_rl.UpdateTrackEffect(effSpeed, currSpeedFactor);
		wheelCol_rr.UpdateTrackEffect(effSpeed, currSpeedFactor);
		
		// update effDir
		effDir = pos;
		
		return -1;
	}
	
	private void _resetSettings()
	{
		// Zeroes the motion values and all input flags in one place.
		speed	= 0f;
		accel	= 0f;
		brake	= 0f;
		
		wheelRoll = 0f;
		steerWheel = 0f;
		steerFactor = 0f;
		driftValue = 0f;
		 
		moves[MoveLeft] = false;
		moves[MoveRight] = false;
		moves[MoveForw] = false;
		moves[MoveBack] = false;
	}
	
	private bool _autoSlowDown(float speedDownVal)
	{
		// Coasts the car down during race end states: drift and steering decay by 1 per second and
		// speed moves toward zero by speedDownVal per second; it returns false after zeroing
		// everything once |speed| falls below 0.05, and true while still moving.
		if (auTireSkid && auTireSkid.isPlaying)
			auTireSkid.Stop();
		
		if(0f < driftValue)
		{
			driftValue -= Time.deltaTime;
			if(driftValue < Time.deltaTime)
			{
				driftValue = 0f;
				driftTrigger = DriftNone;
			}
		}		
									
		if (0.01f < steerWheel)
		{
			steerWheel -= Time.deltaTime;
			// Snaps to zero once less than a frame's decrement remains, so the wheel does not
			// overshoot to the other side.
			if (steerWheel < Time.deltaTime) steerWheel = 0f;
		}
		else if (-0.01f > steerWheel)
		{
			steerWheel += Time.deltaTime;
			if (0f < steerWheel) steerWheel = 0f;
		}
									
		// for tireroll
		if (0.0667f < speed && 1f > speed)
		{
			// The rolling sound and rear track effects stop while speed is between 0.0667 and 1.
			if (auTireRolls && auTireRolls.isPlaying)
				auTireRolls.Stop();

			wheelCol_rl.StopTrackEffect();
			wheelCol_rr.StopTrackEffect();
		}

	    // time based process
		if(0.0166f < speed)
		{
			// Example: speedDownVal 3.3 with a 0.02 s frame removes 0.066 per frame, so coasting
			// down from 10 takes about 150 frames.
			speed -= speedDownVal * Time.deltaTime;
		}
        else if ( -0.0166f > speed)
		{
		    speed += speedDownVal * Time.deltaTime;
        }
				
        if ( Math.Abs(speed) < 0.05f )
        {
            animName = "idle";
			carDummy.animation.Play(animName);
						
			// totalStop makes OnRotateCameraStart fire once, even though this stop branch runs on
			// every later frame.
			if (!totalStop)
			{
				totalStop = true;
				EventsManager.Instance.Dispatch(this, "OnRotateCameraStart");
			}
						
			if (redLights)
				redLights.SetActive(false);
						
			speed = 0f;
			accel = 0f;
			brake = 0f;
			steerWheel = 0f;
			steerFactor = 0f;

           return false;
        }
		
		return true;
	}

	private void _swapRanking(ref CarAI _car)
	{
		// Exchanges rank numbers with the AI car and pushes the new rank to TheGame for the label.
		int rankTmp = _car.rank;
		_car.rank = rankCurr;
		rankCurr = rankTmp;
		
		TheGame.Instance.SetRank(rankCurr);  // for ranking label refresh
		EventsManager.Instance.Dispatch(this, "OnRankingChanged");
	}
	
	private void _startPreparations()
	{
		// check if this race is kind of championship
		if (TheGame.Instance.GetMode() == TheGame.GameMode_Champ)
		{
			// Championship races carry the rank and drift bonus over from saved data; other modes
			// start from the total rank and a zero bonus.
			rankCurr = GameSaveData.Instance().GetChampRank();
			driftBonus = GameSaveData.Instance().GetChampDriftBonus();
		}
		else
		{
			rankCurr = TheGame.Instance.GetTotalRank();
			driftBonus = 0f;
		}
		
		driftBonusLast = driftBonus;
					
		TheGame.Instance.SetRank(rankCurr);
					
		// Setup head lights for city tracks
		TheGame._TrackData trackData = new TheGame._TrackData();
		if (TheGame.Instance.GetMode() == TheGame.GameMode_Champ)
			TheGame.Instance.GetTrackData(TheGame.Instance.GetChampLevel(), TheGame.Instance.GetTrackID(), ref trackData);
		else
			TheGame.Instance.GetTrackData(TheGame.Instance.GetTrackID(), ref trackData);
		// Headlights switch on only when the track's scene name contains "City" and headLights is
		// assigned.
		if (trackData.scene.Contains("City") && null != headLights)
			headLights.SetActive(true);
		
		// broadcast event
		EventsManager.Instance.Dispatch(this, "OnRankingChanged");			
		EventsManager.Instance.Dispatch(this, GameCar.OnCarReady);
		
		// Runs TimedProcesses immediately and then every 0.1 s until a CancelInvoke in one of the
		// race end paths.
		InvokeRepeating("TimedProcesses",0,.1f);
	}
	
	private void _changeCarDirtMaterial()
	{
		// Builds a resource path from a per-car prefix and a surface suffix; example carID 2 on
		// sand loads "Materials/Car/impressr01_sandy"; unknown car IDs and surfaces other than
		// sandy, muddy and snowy return with no change.
		int carID = TheGame.Instance.GetCarID();
		string materialName = "Materials/Car/";
		
		if (carID == 0)
			materialName += "minicr01_";
		else if (carID == 1)
			materialName += "martinir01_";
		else if (carID == 2)
			materialName += "impressr01_";
		else if (carID == 3)
			materialName += "focusr01_";
		else if (carID == 4)
			materialName += "strator01_";
		else
			return;
				
		if(trackType == TrackMaterials.Sandy)
			materialName += "sandy";
		else if(trackType == TrackMaterials.Muddy)
			materialName += "muddy";
		else if(trackType == TrackMaterials.Snowy)
			materialName += "snowy";
		else
			return;	
				
		if( carBody.renderer && carBody.renderer.materials.Length >= 2)
		{				
			Material mat = (Material)Resources.Load(materialName);
						
			// The materials getter hands back an array, so the edited array has to be assigned
			// back; slot 1 is replaced and slot 0 kept, which is why two slots are required.
			Material[] newMats = carBody.renderer.materials;
			newMats[0] = carBody.renderer.materials[0];  // base material keep
			newMats[1] = mat;  // new material load
			carBody.renderer.materials = newMats;
		}
	}
	
	private void _checkTrackMaterialsDecal()
	{	
		// Called from Update only while on the ground; the pending countdown runs only during a
		// drift, and the material swap happens when less than one frame's time is left.
		if(driftTrigger != DriftNone)
		{
			if(trackMatTime > 0f)
			{
				trackMatTime -= Time.deltaTime;
				if(trackMatTime < Time.deltaTime)
				{
					_changeCarDirtMaterial();
				}
			}
		}
	}
	
	//
	private void TimedProcesses()
	{		
		// Cached here every 0.1 s; Update and FixedUpdate read this cached value, so their speed
		// ratio can lag the live speed by up to one tick.
		currSpeedFactor = Math.Abs(speed)/MaxAccelerate;
		
		distToNext = Vector3.Distance(this.transform.position, targetPos);
		
		// Setup rank & current status
		if(TheGame.Instance.GetRaceStatus() == TheGame.RaceStarted)
		{
			// Ranking: a higher pathCount means ahead; with equal counts the car nearer its next
			// waypoint is ahead, and ranks swap when the order disagrees. Example: same count,
			// player 20 from target and rank 3, AI 35 and rank 2, so they swap to player 2 and AI
			// 3; equal distances change nothing.
			for (int i=0;i<CarAIManager.Instance.Count;++i)
			{
				CarAI car = CarAIManager.Instance.GetCar(i);
				if (car)
				{
					// car from same lap cycle
					if (pathCount == car.pathCount)
					{
						if (distToNext < car.distToNext) // other drivers has been go beyond me
						{
							if (car.rank < rankCurr)
								_swapRanking(ref car);
						}
						else if (distToNext > car.distToNext)  // You are cruising beyond ?
						{
							if (rankCurr < car.rank)
								_swapRanking(ref car);
						}
					}
					else if (pathCount > car.pathCount)  // your car in front of
					{
						if (car.rank < rankCurr) _swapRanking(ref car);
					}
					else if (pathCount < car.pathCount)					//  behind you
					{
						if (car.rank > rankCurr) _swapRanking(ref car);
					}
				}
			}
		}
		
		// Check track onHere
		_processWheelEffects();
		
		// Check wheels fly
		if (!steerWheelsHang)
		{
			// A front wheel leaving the ground freezes moveDir until OnCollisionStay sees a front
			// wheel on "Base" again.
			if(!wheelCol_fl.grounded || !wheelCol_fr.grounded)
				steerWheelsHang = true;
		}
	}
	
	// Editor utility
	void OnDrawGizmos()
	{	
		// A duration of 0 draws each ray for one frame; the red ray's length scales with
		// driftValue, so it vanishes outside drifts.
		Debug.DrawRay(pos,moveDir, Color.blue, 0f, false);
		Debug.DrawRay(pos,momentDir, Color.yellow, 0f, false);
		Debug.DrawRay(pos,driftDir * driftValue, Color.red, 0f, false);
	}
//-------------------------------------------------------------------------
// MonoBehaviour methods

	void Start()
	{
		// Start clears the driving state, finds the gear, path and sounds, places the car on the
		// start waypoint and subscribes to the early events.
		for (int i=0;i<MoveMax;++i)
			moves[i] = false;
		
		accel = 0f;
		steerFactor = 0f;
		driftTrigger = DriftNone;
		driftValue = 0f;
		wheelRoll = 0f;
		flipDelay = FlipDelayMax;
		
		steerDriftDelay = SteerDriftTime;
		
		// re-sync vectors
		pos = transform.position;
		moveDir = transform.forward;
		momentDir = moveDir;
		
		// StablizerSpeedFactor then ranges from 1 at rest to MaxAccelerate at top speed.
		antiRollMax = MaxAccelerate;
		
		// The car begins airborne with hanging steer wheels, so inputs and heading updates wait
		// for a full landing.
		landed = false;
		jumping = true;
		steerWheelsHang = true;
		flipOver = false;
		totalStop = false;
		controllerSteer = 1f;
		
		if (null == gear)
		{
			// When no gear is assigned, a child named "GearBox" is looked up and expected to hold
			// a CarGear.
			GameObject gearBox = Helpers.GetGameObjectInChild(gameObject, "GearBox");
			gear = gearBox.GetComponent<CarGear>();
		}
		
		// Setup gear
		if (gear)
		{
			gear.SetCar(this);
			gear.SetLanded(landed);
		}
		
		// for car's mass center based on car class
		if (rigidbody)
			rigidbody.centerOfMass = centerOfMass;
		
		// for Idle animation
		if (carDummy.animation)
		{
			// for Running animation
			if (carDummy.animation["running"])
			{
				// Playback speeds per clip; 1 is normal rate.
				carDummy.animation["running"].speed = 5f;
			}
			
			// for Idle animation
			if (carDummy.animation["idle"])
			{
				carDummy.animation["idle"].speed = 0.667f;
			}

			// for drift left to center
			if (carDummy.animation["left2center"])
			{
				carDummy.animation["left2center"].speed = 0.33f;
			}

			// for drift right to center
			if (carDummy.animation["right2center"])
			{
				carDummy.animation["right2center"].speed = 0.33f;
			}
			
			// for land drop
			if (carDummy.animation["drop"])
			{
				carDummy.animation["drop"].speed = 0.133f;
			}
			
			// for jumping
			if (carDummy.animation["jump"])
			{
				carDummy.animation["jump"].speed = 0.667f;
			}
			
			animCurr = CarAnime.CarAnimState.CAS_Idle;
			animName = "idle";
			carDummy.animation.Play(animName);
		}

		moves[MoveLeft] = false;
		moves[MoveRight] = false;
		moves[MoveForw] = false;
		moves[MoveBack] = false;
		
		// Setup up skid marks, only if drifting matters
		if (wheelTrail_fl) wheelTrail_fl.SetWheel(wheelCol_fl);
		if (wheelTrail_fr) wheelTrail_fr.SetWheel(wheelCol_fr);
		if (wheelTrail_rl) wheelTrail_rl.SetWheel(wheelCol_rl);
		if (wheelTrail_rr) wheelTrail_rr.SetWheel(wheelCol_rr);
		
		// Backtire effects
		wheelCol_rl.PrepareTrackEffect(Helpers.GetGameObjByName("effectRL"));
		wheelCol_rr.PrepareTrackEffect(Helpers.GetGameObjByName("effectRR"));
		
		// Setup lights environment
		if (redLights)
			redLights.SetActive(false);
		
		if (headLights)
			headLights.SetActive(false);
		
		// way point manager finding
		pathMgr = (PathManager)Helpers.GetComponentByName("Path", typeof(PathManager));
		if (null == pathMgr)
		{
			Debug.LogError("Path not found !");
		}
		else
		{
			// The car is placed at the start waypoint with y forced to 2 and given that waypoint's
			// forward.
			pathObjThis = pathMgr.GetStartObject();
			Vector3 posPath = pathObjThis.transform.position;
			posPath.y = 2f;   // HARD CODING !!!
			transform.position = posPath;
			transform.forward = pathObjThis.transform.forward;
		}
		
		// read config file and 
		TheGame._Config config = TheGame.Instance.GetConfig();
		// Accelerometer steering is damped to 0.6667 and slider-pad steering boosted to 1.5; other
		// controllers use 1. OnGameResumeEvent repeats this mapping.
		if 		(config.controller == TheGame.Control_AcceleRotate)
			controllerSteer = 0.6667f;
		else if (config.controller == TheGame.Control_SliderPad)
			controllerSteer = 1.5f;
		else
			controllerSteer = 1f;
		
		// Setup  nasty sound initial
		GameObject objSnd = AudioManager.Instance.GetSound("tireskid_concrete");
		// The skid source is parented to the car at zero offset so it follows the car.
		if (objSnd)
		{
			auTireSkid = objSnd.audio;
			auTireSkid.transform.parent = this.transform;
			auTireSkid.transform.localPosition = Vector3.zero;
			auTireSkid.volume = TheGame.Instance.GetVolSFX();
		}
		//
		checkPathNeeded = true;
		
		//
		EventsManager.Instance.AddListener(this,"EnterPathObj");
		// The control events are subscribed later, in RaceCountDone.
		EventsManager.Instance.AddListener(this,"RaceCountDone");
		
		EventsManager.Instance.AddListener(this,"OnTrackMaterialEnter");

	}
	
	/// <summary>
	/// Runs once per frame: pause returns at once; failed, finished and timed-out races coast down
	/// through _autoSlowDown and return; before the gear starts a simple gas-only model runs;
	/// otherwise gas, brake, steering, coasting, speed clamps and drift start are worked out in
	/// that order, and every path except pause ends by passing speed to the gear.
	/// </summary>
	void Update()
	{		
		//---------------------------------------------------------------------
		// check crazy situations first !
		if(TheGame.Instance.IsPaused())
		{
			return;
		}
		else if (TheGame.Instance.RaceIsFailed())
		{
			if(speed > 0.01f)
			{
				// Example: CarClass 3 gives 3.3 * 1.6667 = 5.5 per second; CarClass 1 gives a
				// negative value, so the floor of 3.3 applies.
				float fSlowDown = 3.3f * (CarClass-1.3333f);
				if(fSlowDown<3.3f) fSlowDown = 3.3f;
				
				// Once the car has stopped, the timed processes are cancelled.
				if(!_autoSlowDown(fSlowDown))
				{
					accel = 0f;
					brake = 0f;
					steerWheel = 0f;
					speed = 0f;
					CancelInvoke();
				}
			}
			gear.SetSpeed(speed);
			return;
		}
		
		// refactory again
		if(TheGame.Instance.RaceIsFinished())
		{
			// After the finish the rear track effects stop and the car coasts at the same
			// class-based rate as a failed race.
			wheelCol_rl.StopTrackEffect();
			wheelCol_rr.StopTrackEffect();
			
			float fSlowDown = 3.3f * (CarClass-1.3333f);
			if(fSlowDown<3.3f) fSlowDown = 3.3f;
			_autoSlowDown(fSlowDown);
			gear.SetSpeed(speed);
			return;
		}
		
		// When time runs out the car coasts at 2 per second and the race is marked failed once it
		// stops; if it was already stopped, the failure is marked at once, but only once.
		if(TheGame.Instance.RaceIsTimeOut())
		{
			if(speed > 0.01f)
			{
				if(!_autoSlowDown(2f))
				{
					accel = 0f;
					brake = 0f;
					steerWheel = 0f;
					speed = 0f;
					TheGame.Instance.SetRaceStatus(TheGame.RaceFailed);
					EventsManager.Instance.Dispatch(this, "RaceFailedEvent");
					CancelInvoke();
				}
			}
			else if (TheGame.Instance.GetRaceStatus() != TheGame.RaceFailed)
			{
				TheGame.Instance.SetRaceStatus(TheGame.RaceFailed);
				EventsManager.Instance.Dispatch(this, "RaceFailedEvent");
				CancelInvoke();
			}
			gear.SetSpeed(speed);
			return;
		}
		
		// Setup FORCE : acceleration or brake force
		//---------------------------------------------------------------------
		// : use simple car control if car model voted no effect now
		if (!gear.IsStarted())
		{
			// Before the gear starts, gas raises speed up to gear.CurrentMax() and releasing lets
			// it fall by BrakeSpeed per second to zero; there is no steering in this mode.
			if(moves[MoveForw])  // gas force !
			{
				speed += AccelSpeed * Time.deltaTime;
				if (speed > gear.CurrentMax()) speed = gear.CurrentMax();
				brake = 0f;
			}
			else if (0f < speed)
			{
				speed -= BrakeSpeed * Time.deltaTime;
				if (speed < 0.01f) speed = 0f;
			}
			
			gear.SetSpeed(speed);
			return;
		}
		
		// search speed factor setting first ...
		accelFactor = Math.Abs(speed) / 1.5f;
		// Example: speed 0.75 gives 0.5; any |speed| of 1.5 or more gives 1.
		if(accelFactor>1f) accelFactor = 1f;
		
		// machine gun
		if (moves[MoveForw])
		{
			if(speed > 0f)
			{
				// Example: accelAdd 4.5, accel 1, AccelSpeed 2 and a 0.02 s frame add 0.18 to
				// speed; from a stop or reverse, both factors jump to full, and once moving the
				// boost decays by 1 per second to 1.
				accelAdd -= Time.deltaTime;
				if(accelAdd < 1f) accelAdd = 1f;
				
				accel += Time.deltaTime; if(accel > 1f) accel = 1f;
			}
			else
			{
				accelAdd = AccelAddMax;
				accel = 1f;
			}
		
			// No thrust is applied while the car is upside down.
			if (!flipOver)
			{
				speed += accelAdd * accel * AccelSpeed * Time.deltaTime;
				brake = 0f;
			}
		}
		else if (DriftLeft == driftTrigger || DriftRight == driftTrigger)
		{
			// lazy
			driftValue -= Time.deltaTime;
			// Releasing the gas during a drift drains driftValue by 1 per second until the drift
			// ends.
			if(_checkIfDriftLazy())
			{
				EventsManager.Instance.Dispatch(this, OnDisableDrifting);
			}
		}
					
		// Braking also drains an active drift, ramps brake to 1 over a second and rebuilds
		// accelAdd from speed.
		if (moves[MoveBack])  // backspeed !!
		{
			// lazy
			if (DriftLeft == driftTrigger || DriftRight == driftTrigger)
			{
				driftValue -= Time.deltaTime;
				if(_checkIfDriftLazy())
				{
					EventsManager.Instance.Dispatch(this, OnDisableDrifting);
				}
			}
						
			// Example: brake 1, BrakeSpeed 2, 0.02 s frame removes (1 + 3) * 2 * 0.02 = 0.16;
			// braking continues into reverse, bounded by MaxBrake only when on the ground.
			brake += Time.deltaTime; if (brake > 1f) brake = 1f;
			accelAdd = (1f - speed/MaxAccelerate) * AccelAddMax;
			accel -= Time.deltaTime; if(accel < 0f) accel = 0f;
			
			if (!flipOver)
				speed -= (brake+3f) * BrakeSpeed * Time.deltaTime;
		}
		
		// STEERING  refactoring
		//---------------------------------------------------------------------
		// -- steering inherit from 'control panel', only for mobile
		//	  steering wheel no longer available since deleted !
		
		if(runOnMobile)
		{
			// Mobile steering is set directly from the panel value, inverted when reversing and
			// clamped to ±0.5; it is left unchanged while airborne.
			if(!jumping)
			{
				if(speed<0)
				{
					steerWheel = controlPanel.carSteerWheel * SteerSpeed;
					steerWheel *= -1f;
				}
				else
				{
					steerWheel = controlPanel.carSteerWheel * SteerSpeed;
				}
				
				if(steerWheel>SteerWheelMax) steerWheel = SteerWheelMax;
				if(steerWheel<-SteerWheelMax) steerWheel = -SteerWheelMax;
			}
		}
		else
		{			
			// Desktop steering ramps by SteerSpeed per second and is inverted when reversing;
			// holding both pads cancels out. Example: SteerSpeed 2 at 0.02 s per frame moves 0.04
			// per frame, reaching 0.5 in 0.25 s.
			if(moves[MoveLeft])
			{				
				if(speed < 0f)
				{
					steerWheel += SteerSpeed * Time.deltaTime;
					if (steerWheel > SteerWheelMax) steerWheel = SteerWheelMax;
				}
				else
				{
					steerWheel -= SteerSpeed * Time.deltaTime;
					if (steerWheel < -SteerWheelMax) steerWheel = -SteerWheelMax;
				}
			}
			
			if(moves[MoveRight])
			{
				if(speed < 0f)
				{
					steerWheel -= SteerSpeed * Time.deltaTime;
					if (steerWheel < -SteerWheelMax) steerWheel = -SteerWheelMax;
				}
				else
				{
					steerWheel += SteerSpeed * Time.deltaTime;
					if (steerWheel > SteerWheelMax) steerWheel = SteerWheelMax;
				}
			}
			
			// resetting
			if (!moves[MoveLeft] && !moves[MoveRight])
			{
				// With no pad held the wheel returns toward center at 1 per second, and the drift
				// hold timer restarts once it is within 0.1 of center.
				if (-0.01f > steerWheel)
				{
					steerWheel += Time.deltaTime;
					if (0f < steerWheel) steerWheel = 0f;
				}
				
				if (0.01f < steerWheel)
				{
					steerWheel -= Time.deltaTime;
					if (0f > steerWheel) steerWheel = 0f;
				}
				
				if (0.1f > Math.Abs(steerWheel))
				{
					steerDriftDelay = SteerDriftTime;
				}
			}
		}
		
		// slow according if no flow force
		if (!moves[MoveForw] && !moves[MoveBack])
		{
			// Coasting: example speed 5, MaxAccelerate 10 gives accelAdd 2.25; on the ground,
			// speed drops by 1 per second down to zero.
			accelAdd = (1f - speed/MaxAccelerate) * AccelAddMax;
			accel -= Time.deltaTime; if(accel < 0f) accel = 0f;
			
			if (!flipOver)
			{
				if(!jumping && landed && 0.01f<speed)
				{
					speed  -= Time.deltaTime;
					if(speed<0.01f) speed = 0f;
				}
				
				// this do special !
				if (0.01f > speed)
				{
					// At a stop or in reverse with no pedal, the leftover brake value decays and
					// eases speed back toward zero; once brake is gone, speed rises by 1 per
					// second and is clamped at zero.
					if (0.01f < brake)
					{
						brake -= Time.deltaTime;
						if (brake < 0.01f) brake = 0f;
					}
					
					if(0f < brake)
						speed += brake * Time.deltaTime;
					else
					{
						speed += Time.deltaTime;
						if (0f < speed) speed = 0f;
					}
				}
			}
		}

		// Setup STEERING vector BELOW !
		//---------------------------------------------------------------------
		bool isInDriftCondition = currSpeedFactor > DriftSpeedTrigger;
		
		// Speed is clamped to the MaxBrake..MaxAccelerate range only on the ground, and a drift
		// drains by 1 per second there while the speed ratio is at or below DriftSpeedTrigger.
		if (!jumping && landed)
		{
			// bounding limit !
			if (speed > MaxAccelerate) speed = MaxAccelerate;
			if (speed < MaxBrake) speed = MaxBrake;
			
			// when to delay
			if (DriftLeft == driftTrigger || DriftRight == driftTrigger)
			{
				if(!isInDriftCondition)
				{
					driftValue -= Time.deltaTime;
				}
			}
			
			// handle drawing materials
			_checkTrackMaterialsDecal();
		}
		else
		{
			// action in the air !
			speed -= 2f * Time.deltaTime;
			// In the air speed drops by 2 per second, and any value below 0.01, reverse speed
			// included, becomes zero.
			if(speed < 0.01f) speed = 0f;
		}
		
		// for skidding marks
		if (auTireSkid && DriftNone != driftTrigger && auTireSkid.isPlaying)
		{
			// 'drifting' value
			auTireSkid.volume = (driftValue / DriftingMax + 0.1f) * TheGame.Instance.GetVolSFX();
		}
		
		// Caculating driftting factor
		// re entry .......
		steerFactor = SteeringFactor();
		
		// A drift starts after steering past DriftSensitive at drift speed for SteerDriftTime
		// seconds; positive steerFactor selects DriftLeft and negative DriftRight. Example:
		// DriftSensitive 0.4 needs |steerWheel| above 0.2.
		if (DriftNone == driftTrigger)
		{
			bool isSteerInState = (Math.Abs(steerFactor) > DriftSensitive);
			
			if ( isSteerInState && isInDriftCondition)
			{
				steerDriftDelay -= Time.deltaTime;
				if (0.0133f > steerDriftDelay)
				{
					steerDriftDelay = 0f;
					// The seed is below _checkIfDriftLazy's threshold, so the drift survives only
					// if FixedUpdate grows driftValue before a gas release or a brake press checks
					// it.
					driftValue = 0.0013f;

					if (0f<steerFactor)
					{
						if (auTireSkid) auTireSkid.Play();
						
						driftTrigger = DriftLeft;
						driftBonusLast = driftBonus;
						EventsManager.Instance.Dispatch(this, OnLeftDrifting);
					}
					else
					{
						if (auTireSkid) auTireSkid.Play();
					
						driftTrigger = DriftRight;
						driftBonusLast = driftBonus;
						EventsManager.Instance.Dispatch(this, OnRightDrifting);
					}
									
					driftDir = Vector3.Cross(moveDir, Vector3.up) * steerFactor; // during right drift
					driftDir.Normalize();
				}
			}
		}
		else if (driftTrigger < DriftEnd)
		{
			// driftBonus accumulates the seconds spent in a left or right drift.
			driftBonus += Time.deltaTime;
		}
		
		// Now speed ready to go !
		
		gear.SetSpeed(speed);
	}
	
	/// <summary>
	/// Physics step: blends heading, momentum and drift into a velocity, applies steering yaw and
	/// torque, velocity and gravity forces, refreshes moveDir and pos, detects take-off, and
	/// teleports the car back to the track after a long flip or a fall below y = -50.
	/// </summary>
	void FixedUpdate()
	{	
		if(TheGame.Instance.IsPaused())
		{
			return;
		}
		
		CheckCarAnimations();

	    // the forward vector of the car
		// ... velocity can not be modified under 'kinematic' case
		Vector3 entityVelocity = new Vector3(0f, 0f, 0f);
		// This first value is replaced by the blended direction further down.
		Vector3 velocity = moveDir * speed;
		
		// Example: SteerMomentum 0.1 gives 0.2 at rest and 0.1 at full speed, so momentum catches
		// up with the heading more slowly when fast; touching a wall adds 0.25.
		float momentSpeed = (2f - currSpeedFactor) * SteerMomentum;
		
		if(stickOnWall) momentSpeed += 0.25f;
		momentDir = Vector3.Slerp(momentDir, moveDir, momentSpeed);
		momentDot = Vector3.Dot(momentDir,moveDir);
	
		bool isSteering;
		// Hard steering means |steerWheel| above 0.25 on mobile and above 0.49, nearly full lock,
		// on desktop.
		if (TheGame.Instance.IsRunningMobile())
			isSteering = Math.Abs(steerWheel)>0.25f;
		else
			isSteering = Math.Abs(steerWheel)>0.49f;
        
		//
		if (DriftNone == driftTrigger && isSteering && !stickOnWall && 0.2f < currSpeedFactor)
		{	// on the ground the steering causes the car to lose speed
			// Example: SteerSpeedDown 2 and currSpeedFactor 0.5 at 0.02 s remove 0.02 speed per
			// step.
			speed -= SteerSpeedDown * currSpeedFactor * Time.deltaTime;
		}
		
		if(0<driftTrigger && DriftEnd!=driftTrigger)  // with drifting
		{
			// driftValue is clamped to DriftingMax before it costs speed.
			if(driftValue > DriftingMax) driftValue = DriftingMax;
			
			// lose speed the more driftValue we have
			if(speed>1f)
			{
				// Example: driftValue 0.5 and currSpeedFactor 0.8 give 0.03924, multiplied by
				// DriftSpeedDown and removed on every physics step, since no deltaTime scaling is
				// applied.
				float speedDown = driftValue * currSpeedFactor * 0.0981f;
				
				speed -= speedDown * DriftSpeedDown;
			}
		}
		
		// get new direction...
		float driftEndAtFixed = 0.4f;
		// The drift thresholds are ±0.4 of steerFactor (±0.2 of steerWheel): steering past 0.4 the
		// opposite way drains the drift and may end it, while steering further the same way grows
		// it; the change event is sent every step while the drift remains.
		if (DriftNone != driftTrigger && DriftEnd != driftTrigger)
		{
			if (DriftLeft == driftTrigger) // drifting left
			{
				// For moveDir (0,0,1), the cross product with up is (-1,0,0), pointing to the
				// car's left; the right drift uses the negated vector.
				driftDir = Vector3.Cross(moveDir, Vector3.up); // during left drift
				driftDir.Normalize();

				if (!jumping)
				{
					// steering - reverve
					// steering + observe
					if	(steerFactor < -driftEndAtFixed)
					{
						driftValue -= DriftSteerReverve * Time.deltaTime;
						
						if(_checkIfDriftLazy())
						{
							EventsManager.Instance.Dispatch(this, OnDisableDrifting);
						}
					}
					else if (steerFactor > driftEndAtFixed)
					{
						driftValue += DriftSteerObserve * Time.deltaTime * currSpeedFactor; 
					}
					
					if(DriftNone != driftTrigger)
						EventsManager.Instance.Dispatch(this, OnChangeLeftDrifting);
				}
			}
			
			else if (DriftRight == driftTrigger) // drifting right
			{
				driftDir = Vector3.Cross(moveDir, Vector3.up) * -1f; // during right drift
				driftDir.Normalize();

				if (!jumping)
				{
					// steering - reverve
					if (steerFactor > driftEndAtFixed)
					{
						driftValue -= DriftSteerReverve * Time.deltaTime;
					
						if(_checkIfDriftLazy())
						{
							EventsManager.Instance.Dispatch(this, OnDisableDrifting);
						}
					}
					// steering + observe
					else if (steerFactor < -driftEndAtFixed)
					{
						driftValue += DriftSteerObserve * Time.deltaTime * currSpeedFactor;
					}
					 
					if(DriftNone != driftTrigger)
						EventsManager.Instance.Dispatch(this, OnChangeRightDrifting);
				}
			}
		}
		
		// mix momentum and drift direction ... 50% ~ 50% ??
		Vector3 finalDriftDir = (1f-driftValue) * momentDir + driftValue * driftDir;
		// Example: driftValue 0.3 gives 0.7 momentDir + 0.3 driftDir; averaging with momentDir
		// again halves the sideways share, so with no drift the car moves purely along momentDir.
		finalDriftDir.Normalize();
		
		Vector3 finalDir = (finalDriftDir * 0.5f) + (momentDir * 0.5f);
		velocity = finalDir * speed;
		
		// can't change control by hand while airborne
		float rudderFactor = rigidbody.mass * (3f * SteerSensitive);
		// Against a wall, steering is multiplied by steerAddon (5); outside a drift, SteerAffactor
		// further scales it by SpeedInvFactor, weakening it at speed.
		float finalFactor = stickOnWall ? (steerWheel * steerAddon) : steerWheel;
		
		if (SteerAffactor)  // is do acceleration ...
		{
			if (DriftLeft!=driftTrigger && DriftRight!=driftTrigger)
				finalFactor *= SpeedInvFactor(SteerAffactVal);
		}
		
		// Example: mass 1000, SteerSensitive 0.5, finalFactor 0.5 and controllerSteer 1 give a
		// rudder value of 750.
		rudderFactor = rudderFactor * (finalFactor) * controllerSteer;

		// if the car is only rolling, then it can roll a lot, else make it roll a little
		// note:currSpeedFactor == accelFactor
		// steering 
		if (isSteering)
		{
			// less control in air, less torque when turning
			if (accelFactor < 1f)
			{
				// Below |speed| 1.5, yaw is set directly to accelFactor * finalFactor * |speed|,
				// replacing the physics yaw; example speed 0.75 and finalFactor 0.5 give 0.1875
				// rad/s. Torque is added after that, scaled by accelFactor.
				Vector3 angularVelocity = Vector3.zero;
				angularVelocity.y = accelFactor * finalFactor * Math.Abs(speed);
				rigidbody.angularVelocity = angularVelocity;
			}
			
			rigidbody.AddRelativeTorque(0f, rudderFactor * accelFactor, 0f);
		}
		else if(!jumping)  // not steering force but still turning
		{
			// Without hard steering on the ground, yaw is set to finalFactor * accelFactor, so yaw
			// follows light steering and drops to zero when the wheel is centered.
			Vector3 angularVelocity = rigidbody.angularVelocity;
			angularVelocity.y = finalFactor * accelFactor;
			rigidbody.angularVelocity = angularVelocity;
		}

		// decrease angular velocity quickly !
		if(jumping)
		{
			// In the air, roll and pitch shrink by about 7% per step, yaw halves, and z is nudged
			// down by two thirds of a unit per second but never set below -0.25 by this nudge.
			Vector3 angularVel = rigidbody.angularVelocity;
			angularVel.x *= 0.933f;
			angularVel.y *= 0.5f;
			angularVel.z *= 0.933f;
			
			angularVel.z -= (Time.deltaTime * 0.6667f);
			if(angularVel.z < -0.25f) angularVel.z = -0.25f;
			
			rigidbody.angularVelocity = angularVel;
		}

		// responsible for resistance in the movement
		entityVelocity.x = velocity.x - (rigidbody.velocity.x * 0.3333f);
		entityVelocity.z = velocity.z - (rigidbody.velocity.z * 0.3333f);
		rigidbody.AddForce(entityVelocity, ForceMode.VelocityChange); // faster apply!

		// the torque that should be applied to the vehicle, into the rigidbody
		rigidbody.AddForce(velocity, ForceMode.Acceleration);

		// Apply gravity ? flying ...
		// drift up will do that
		// push down while airborne !
		if(rigidbody.useGravity)
		{
			// With a Force-mode push, grounded cars get Physics.gravity divided by mass as extra
			// acceleration, while airborne cars, pre-multiplied by mass, get a full extra gravity,
			// doubling their fall rate.
			Vector3 gforce = Physics.gravity;
			if(jumping)
				gforce *= rigidbody.mass;
			rigidbody.AddForce(gforce);
		}	
		
		// real move data ...
		upDir = rigidbody.transform.up;
		// The heading is the body's forward flattened onto the ground plane, frozen while a front
		// wheel hangs.
		if(!steerWheelsHang)
		{
			moveDir = rigidbody.transform.forward;
			moveDir.y = 0f;
			moveDir.Normalize();
		}
		
		// real position ...
		pos = rigidbody.transform.position;
			
		_wheelsModelRolling();
		
		// chk way-point
		_checkWayPoint();
		
		// transient jumping '<component colliding>' can not judged anymore
		// NO ANYMORE !!
		
		if (!jumping && !wheelCol_fl.grounded && !wheelCol_fr.grounded && !wheelCol_rl.grounded && !wheelCol_rr.grounded)
		{
			// The car counts as airborne only when all four wheels are off the ground;
			// OnCollisionStay clears this when all four touch "Base" again.
			jumping = true;
			
			if(carDummy.animation)
			{
				carDummy.animation.Play("jump");
			}
			
			if(auTireRolls && auTireRolls.isPlaying)
				auTireRolls.Stop();
			
			EventsManager.Instance.Dispatch(this, "OnStartJumping");
		}
			
		// for broken car case !
		if(upDir.y < 0.5f)
		{
			// flip car over ?
			if (!flipOver)
			{
			    flipOver = true;
			}
					
			// spining over the x so it stop 
			Vector3 angular = rigidbody.angularVelocity;
			// An up vector with y below 0.5 means a tilt of more than 60 degrees; pitch spin
			// decays by 10% per step while the countdown runs.
			angular.x *= 0.9f;
			rigidbody.angularVelocity = angular;
					
			// time stamp for truning over !
			flipDelay -= Time.deltaTime;
			if(flipDelay < 0f)
			{
			    //
			    rigidbody.isKinematic = true;
				
				// The body is made kinematic while teleported to the current waypoint's pose, or
				// raised by 1 unit in place when there is none, and made dynamic again with no
				// spin afterwards.
				if(pathObjThis)
				{
					moveDir = pathObjThis.transform.forward;
					rigidbody.transform.forward = moveDir;
					rigidbody.transform.up = pathObjThis.transform.up;
					rigidbody.transform.right = pathObjThis.transform.right;
					rigidbody.position = pathObjThis.transform.position;
				}
				else
				{
					// return to same position ...
					Vector3 vecBack = rigidbody.position;
					vecBack.y += 1f;
					rigidbody.transform.forward = moveDir;
					rigidbody.position = vecBack;
				}
					
			    // variables reset...
			    accelAdd = AccelAddMax;
			    // The same values as at startup are restored, and OnDisableDrifting is dispatched
			    // whether or not a drift was active.
			    flipDelay = FlipDelayMax;
			    speed = 0f;
			    brake = 0f;
			    steerWheel = 0f;
			    momentDir = moveDir;
			    driftTrigger = DriftNone;

			    steerFactor = 0f;
			    driftDir = Vector3.zero;
			    driftValue = 0f;

			    // turnover setup
			    flipOver = false;
			    landed = false;
				gear.SetLanded(false);
				
				if(auTireSkid && auTireSkid.isPlaying)
				{
					auTireSkid.Stop();
				}
				
				if(auTireRolls && auTireRolls.isPlaying)
				{
					auTireRolls.Stop();
				}
				
				EventsManager.Instance.Dispatch(this, OnDisableDrifting);
			    
				// off the physics
				rigidbody.isKinematic = false;
			    rigidbody.angularVelocity = Vector3.zero;   // but no force rotation ???
			}
		}
		else
		{
			// flipDelay is not restored here, so time spent upside down adds up across separate
			// flips until a reset happens.
			if(flipOver)
				flipOver = false;
		}
		
		// drop to the sea 
		if(pos.y < -50f)
		{
			//
			rigidbody.isKinematic = true;
			
			// Falling below y = -50 triggers the same reset; without a current waypoint the car is
			// placed 1 unit above the world origin.
			if(pathObjThis)
			{
				moveDir = pathObjThis.transform.forward;
				rigidbody.transform.forward = moveDir;
				rigidbody.transform.up = pathObjThis.transform.up;
				rigidbody.transform.right = pathObjThis.transform.right;
				rigidbody.position = pathObjThis.transform.position;
			}
			else
			{
				// return to same position ...
				Vector3 vecBack = Vector3.zero;
				vecBack.y += 1f;
				rigidbody.transform.forward = moveDir;
				rigidbody.position = vecBack;
			}
			
			// variables reset...
			accelAdd = AccelAddMax;
			flipDelay = FlipDelayMax;
			speed = 0f;
			brake = 0f;
			steerWheel = 0f;
			momentDir = moveDir;
			driftTrigger = DriftNone;

			steerFactor = 0f;
			driftDir = Vector3.zero;
			driftValue = 0f;

			flipOver = false;
			landed = false;
			gear.SetLanded(false);
			
			if(auTireSkid && auTireSkid.isPlaying)
			{
				auTireSkid.Stop();
			}
				
			if(auTireRolls && auTireRolls.isPlaying)
			{
				auTireRolls.Stop();
			}
			
			EventsManager.Instance.Dispatch(this, OnDisableDrifting);
			
			// off the physics
			rigidbody.isKinematic = false;
			rigidbody.angularVelocity = Vector3.zero;
		}
	}

	void _updateFollowCamObj()
	{
	}
	
	bool _handleCollision_PushMe(Collision collidInfo, bool bWalls)
	{
	    // Returns true when the collision has contacts, after pushing the car along each contact
	    // normal with the vertical part removed: by 0.133 of the relative velocity for ordinary
	    // obstacles, or by (2 * fSpeed, plus 5 while stuck) * deltaTime for walls.
	    if ( collidInfo.contacts.Length > 0)
	    {
			float fSpeed = speed;
			// The push speed is at least 1, so a slow or reversing car is still pushed off.
			if(fSpeed < 1f) fSpeed = 1f;
			
	        foreach (ContactPoint contact in collidInfo.contacts)
	        {
				Vector3 normal = contact.normal;

				if (!bWalls)
				{
					normal.x *= collidInfo.relativeVelocity.x*0.133f;
					normal.y = 0f;
					normal.z *= collidInfo.relativeVelocity.z*0.133f;
					
					rigidbody.AddForce(normal, ForceMode.Force);
				}
				else // this is we need !
				{
					float fTmpSpeed = fSpeed + (stickOnWall ? 5f : 0f);
					normal.x *= (fSpeed + fTmpSpeed) * Time.deltaTime;
					normal.y = 0f;
					normal.z *= (fSpeed + fTmpSpeed) * Time.deltaTime;		// increase the force given to the car
					rigidbody.AddForce(normal, ForceMode.Force);

					if (!jumping)
					{
						float driftSpeedFactor = driftTrigger==DriftNone ? 0f : driftValue * fSpeed * 0.333f;
						
						// Head-on hits cost speed in proportion to how directly the car faces the
						// wall; example dot -1 with currSpeedFactor 0.8 removes 80% of speed.
						// Glancing contact only trims it slightly, and a drift adds driftValue *
						// fSpeed / 3 of extra loss.
						float bounceBack = Vector3.Dot(moveDir, contact.normal);
						if(bounceBack<0)
						{
							speed -= speed * (-bounceBack) * currSpeedFactor;
							speed -= driftSpeedFactor * currSpeedFactor;
						}
						else
						{
							speed -= 0.5f * Time.deltaTime * currSpeedFactor;
							speed -= driftSpeedFactor * currSpeedFactor;
						}
					}
					else if (!landed)
					{
						// simulation braking - smooth falls
						speed -= 0.5f * Time.deltaTime * currSpeedFactor;
					}
				}
			}

			return true;
		}
		
		return false;
	}
	
	void OnCollisionEnter(Collision collidInfo)
	{
		// Colliders are told apart by name: "Wall", "Base" (ground) and anything else.
		bool doSomething = false;
		
	    if (collidInfo.collider.name == "Wall")
		{
			_handleCollision_PushMe(collidInfo, true);
			
			// Hitting a wall ends any drift at once and costs one frame's worth of speed.
			if (DriftNone < driftTrigger)
			{
				speed -= Time.deltaTime;
				
				steerDriftDelay = SteerDriftTime;
				driftValue = 0;
				driftTrigger = DriftNone;						
				driftDir = moveDir;
			
				if (auTireSkid && auTireSkid.isPlaying)
					auTireSkid.Stop();
				
				EventsManager.Instance.Dispatch(this, OnDisableDrifting);
			}
			
			doSomething = true;
		}
	    else if (collidInfo.collider.name == "Base")
		{
			// firstly getting ready
			if(!landed)
			{
				// on the ground if you want to do more !?
				if(0 == status)
				{
					// setup the environment (for calling with rays !)
					this._startPreparations();
					// status moves from 0 to 1 on the first ground contact, so _startPreparations
					// (rank, headlights, OnCarReady and the timed processes) runs once per car.
					status = 1;
				}
				
				// landed is set on touch, but jumping stays set until all four wheels are grounded
				// in OnCollisionStay.
				landed = true;
				
				// tire sound on
				if(auTireRolls && TrackMaterials.Concrete < trackType && !auTireRolls.isPlaying)
				{
					// The rolling sound plays only when trackType's value is above Concrete's.
					auTireRolls.Play();
				}
				
				// A drift carried through a jump is cancelled on touchdown.
				if(jumping && DriftNone < driftTrigger)
				{
					steerDriftDelay = SteerDriftTime;
					driftValue = 0f;
					driftTrigger = DriftNone;
					driftDir = Vector3.zero;
					
					EventsManager.Instance.Dispatch(this, OnDisableDrifting);
				}
				
				// can steering !?
				gear.SetLanded(true);
				
				//
				EventsManager.Instance.Dispatch(this, "OnEndJumping");
			}
		}
		else
		{
			_handleCollision_PushMe(collidInfo, false);

			if(!jumping)
			{
				// Hitting other objects on the ground adds a downward push of one gravity's worth
				// of force to keep the car planted.
				Vector3 landingForce = Physics.gravity * rigidbody.mass;
				rigidbody.AddForce(landingForce, ForceMode.Force);
			}
			
			// when drifting ?
			if (DriftNone < driftTrigger)
			{
				speed -= Time.deltaTime;
				steerDriftDelay = SteerDriftTime;
				driftValue = 0f;
				driftTrigger = DriftNone;
				driftDir = moveDir;
			
				if (auTireSkid && auTireSkid.isPlaying)
					auTireSkid.Stop();
				if (auTireRolls && auTireRolls.isPlaying)
					auTireRolls.Stop();
				
				EventsManager.Instance.Dispatch(this, OnDisableDrifting);
			}
			
			doSomething = true;
		}
		
		if(doSomething)
		{
			// bounding angular velocity
			Vector3 velocityAngular = rigidbody.angularVelocity;
			// After a wall or obstacle hit, yaw is cut to a third and roll and pitch to two
			// thirds, so collisions do not spin the car.
			velocityAngular.x *= 0.6667f;
			velocityAngular.y *= 0.3333f;
			velocityAngular.z *= 0.6667f;
			rigidbody.angularVelocity = velocityAngular;
			
			// Range(0, 10) with ints returns 0..9, so each bump sound plays half the time.
			int tmpRnd = UnityEngine.Random.Range(0, 10);
			if (tmpRnd < 5)
				AudioManager.Instance.PlaySound("carbump02", transform.position);
			else
				AudioManager.Instance.PlaySound("carbump01", transform.position);
		}
	}
	
	// happy collision
	void OnCollisionStay(Collision collidInfo)
	{
	    if (collidInfo.collider.name == "Wall")
		{
			// While touching a wall, roll and pitch are cut to about 13% every contact step and,
			// on the ground, gravity is pushed again.
			if(!stickOnWall)
				stickOnWall = true;
			
			_handleCollision_PushMe(collidInfo, true);
			
			Vector3 angular = rigidbody.angularVelocity;
			angular.x *= 0.13333f;
			angular.z *= 0.13333f;
			rigidbody.angularVelocity = angular;
			
			// push way down while on the ground
			if(!jumping)
			{
				Vector3 gforce = Physics.gravity;
				gforce *= rigidbody.mass;
				rigidbody.AddForce(gforce);
			}
		}
	    else if (collidInfo.collider.name == "Base")
		{
			// wheel steering
			if (steerWheelsHang)
			{
				// A grounded front wheel re-enables heading updates in FixedUpdate.
				if(wheelCol_fl.grounded || wheelCol_fr.grounded)
					steerWheelsHang = false;
			}

			// landing !
	        if (jumping)
			{
				// if all 4 wheel on the ground, the car is not in the air anymore
				if (wheelCol_fl.grounded && wheelCol_fr.grounded && wheelCol_rl.grounded && wheelCol_rr.grounded)
				{
					// just first time touch the ground
					if(!landed)
					{
						// on the ground !!!!
						landed = true;
						// Landing completes only with all four wheels grounded; it clears jumping
						// and starts the drop animation.
						gear.SetLanded(true);
					}
					
					// now landed
					jumping = false;
					
					// trail marks changing upon the logic !
					bool condA = ( wheelCol_fl.landMaterial == TrackMaterials.Muddy ||
						wheelCol_fl.landMaterial == TrackMaterials.Snowy ||
						TrackMaterials.Watery == wheelCol_fl.landMaterial );
					
					// Only the two left wheels are sampled for muddy, snowy or watery ground.
					bool condB = ( wheelCol_rl.landMaterial == TrackMaterials.Muddy ||
						wheelCol_rl.landMaterial == TrackMaterials.Snowy ||
						TrackMaterials.Watery == wheelCol_rl.landMaterial );
					
					if(condA || condB)
					{
						// A pending material countdown longer than one frame is cut short on
						// landing: the dirty material is applied and the pending state cleared.
						if(trackMatTime > Time.deltaTime)
						{
							// skid-marks or texture changing, refrain from duplication
							trackMatTime = -1f;

							// draw the skid mark !!!
							_changeCarDirtMaterial();
						}
					}
					
					// The landing bump sound plays only after preparations have run.
					if (status == 1)
					{
						AudioManager.Instance.PlaySound("carbump03", this.transform.position);
					}
					
					if(carDummy.animation)
					{
						carDummy.animation.Play("drop");
					}
				}
			}
			else if (!landed)
			{
				// Ground contact without a jump in progress restores landed, for example after a
				// brief exit from "Base".
				landed = true;
				gear.SetLanded(true);
			}
		}
		else
		{
			_handleCollision_PushMe(collidInfo, false);
			
			// push way down while on the ground
			if(!jumping)
			{
				Vector3 gforce = Physics.gravity;
				gforce *= rigidbody.mass;
				rigidbody.AddForce(gforce);
			}
		}
		
		// clear vectors
		bool needUpdate = false;
		// Landed cars: upward velocity above 5 is cut to 10% (example 8 becomes 0.8), and roll or
		// pitch above 0.6667 is cut to 13.33%; airborne cars only have roll or pitch above 1 cut
		// to a third.
		tempVec3 = rigidbody.angularVelocity;
		
		if(landed)
		{
			// for the truck who is FULLY jumping !
			Vector3 vecV = rigidbody.velocity;
			if(5f<vecV.y)
			{
				vecV.y *= 0.1f;
				rigidbody.velocity = vecV;
			}
			
			if(0.6667f<Math.Abs(tempVec3.x))
			{
				needUpdate = true;
				tempVec3.x *= 0.1333f;
			}
			
			if(0.6667f<Math.Abs(tempVec3.z))
			{
				needUpdate = true;
				tempVec3.z *= 0.1333f;
			}
		}
		else // jumping
		{
			if(1f<Math.Abs(tempVec3.x))
			{
				needUpdate = true;
				tempVec3.x *= 0.333f;
			}
			
			if(1f<Math.Abs(tempVec3.z))
			{
				needUpdate = true;
				tempVec3.z *= 0.333f;
			}
		}
		
		if(needUpdate)
		{
			rigidbody.angularVelocity = tempVec3;
			tempVec3 = Vector3.zero;
		}
	}
	
    void OnCollisionExit(Collision collidInfo)
    {        
	    if (collidInfo.collider.name == "Wall")
		{
			if(stickOnWall)
				stickOnWall = false;
		}
		else if(collidInfo.collider.name == "Base")
		{
			// Leaving the ground drops the steering inputs but keeps gas and brake, and clears
			// landed on every exit.
			moves[MoveLeft] = false; moves[MoveRight] =false;
			
			// just once 
			landed = false;
			gear.SetLanded(false);
			
			Vector3 vecV = rigidbody.velocity;
			// Example: an upward velocity of 8 becomes about 1.07 when leaving the ground.
			if(5f<vecV.y)
			{
				vecV.y *= 0.1333f;
				rigidbody.velocity = vecV;
			}
			
			bool needUpdate = false;
			
			// fall back to state "!jump" ...
			tempVec3 = rigidbody.angularVelocity;
			
			// 75 ~ 250
			if (1.25f < tempVec3.x)
			{
				// Only positive roll or pitch above 1.25 is cut to a third; negative values are
				// left as they are.
				needUpdate = true;
				tempVec3.x *= 0.333f;
			}
			
			if (1.25f < tempVec3.z)
			{
				needUpdate = true;
				tempVec3.z *= 0.333f;
			}
			
			if (needUpdate)
			{
				rigidbody.angularVelocity = tempVec3;
				tempVec3 = Vector3.zero;
			}
		}
    }

	//-------------------------------------------------------------------------
	void OnGamePauseEvent(Component sender)
	{
		// The frozen body and stopped animation pair with Update and FixedUpdate returning early
		// while paused.
		if(rigidbody)
			rigidbody.isKinematic = true;
		
		if(carDummy.animation)
			carDummy.animation.Stop();
	}
	
	void OnGameResumeEvent(Component sender)
	{
		//read config file
		TheGame._Config config = TheGame.Instance.GetConfig();
		// The controller mapping is read again so a setting changed during the pause takes effect.
		if 		(config.controller == TheGame.Control_AcceleRotate)
			controllerSteer = 0.6667f;
		else if (config.controller == TheGame.Control_SliderPad)
			controllerSteer = 1.5f;
		else
			controllerSteer = 1f;
		
		if(rigidbody)
			rigidbody.isKinematic = false;
		
		if(carDummy.animation)
			carDummy.animation.Play();
	}
	
	private void PauseChangedVol(Component sender)
	{
		// Skid volume uses the same formula as Update, (driftValue / DriftingMax + 0.1) times the
		// effects volume.
		if(auTireRolls)
			auTireRolls.volume = gear.sfxScaler * TheGame.Instance.GetVolSFX();
		if(auTireSkid)
			auTireSkid.volume = (driftValue / DriftingMax + 0.1f) * TheGame.Instance.GetVolSFX();
	}

	
	private void OnTrackMaterialEnter(Component sender)
	{
		// Swaps the rolling and skid sound sources when the car enters a surface of a different
		// type and arms the dirty material countdown; entering the same type again does nothing.
		TrackMaterialObj obj = (TrackMaterialObj)sender;
		if(obj)
		{
			int nextType = obj.type;
			
			if(trackType != nextType)
			{
				if(nextType == TrackMaterials.Concrete)  // Asphalt
				{
					// Returning to concrete cancels any pending material change. auTireRolls
					// exists here, because trackType starts as Concrete and only a non-concrete
					// branch can have changed it, and those branches create the source.
					trackMatTime = -1f;
					
					auTireRolls.Stop();
					
					auTireSkid.Stop();
					
					GameObject pref = AudioManager.Instance.GetSound("tireskid_concrete");
					auTireSkid = pref.audio;
					auTireSkid.transform.parent = transform;
					auTireSkid.transform.localPosition = Vector3.zero;
					auTireSkid.volume = TheGame.Instance.GetVolSFX()
						* gear.sfxScaler;
					
					if(DriftNone != driftTrigger)
						auTireSkid.Play();
				}
				else if (nextType == TrackMaterials.Sandy)
				{					
					// Sand arms a 5 s countdown for the dirty material and loads the sandy skid; a
					// drift already in progress keeps its sound playing.
					trackMatTime = TrackMaterialAffectTime;
					
					// play A
					GameObject pref;
					if(null == auTireRolls)
					{
						pref = AudioManager.Instance.GetSound("tireroll_sandy");
						auTireRolls = pref.audio;
						auTireRolls.transform.parent = transform;
						auTireRolls.transform.localPosition = Vector3.zero;
					}
					else
					{
						auTireRolls.Stop();
					}
					auTireRolls.volume = TheGame.Instance.GetVolSFX() 
						* gear.sfxScaler;
					auTireRolls.Play();
					
					// stop B
					auTireSkid.Stop();
					
					// replace B
					pref = AudioManager.Instance.GetSound("tireskid_sandy");
					auTireSkid = pref.audio;
					auTireSkid.transform.parent = transform;
					auTireSkid.transform.localPosition = Vector3.zero;
					auTireSkid.volume = TheGame.Instance.GetVolSFX()
						* gear.sfxScaler;
					
					if(DriftNone != driftTrigger)
						auTireSkid.Play();	
				}
				else
				{					
					// Every other non-concrete surface arms half the countdown, 2.5 s, and loads
					// the snowy skid; the rolling sound source is the sandy one on every
					// non-concrete surface.
					trackMatTime = TrackMaterialAffectTime / 2;
					
					// play A
					GameObject pref;
					if(null == auTireRolls)
					{
						pref = AudioManager.Instance.GetSound("tireroll_sandy");
						auTireRolls = pref.audio;
						auTireRolls.transform.parent = transform;
						auTireRolls.transform.localPosition = Vector3.zero;
					}
					else
					{
						auTireRolls.Stop();
					}
					auTireRolls.volume = TheGame.Instance.GetVolSFX()
						* gear.sfxScaler;
					auTireRolls.Play();
					
					// stop B
					auTireSkid.Stop();
					
					// replace B
					pref = AudioManager.Instance.GetSound("tireskid_snowy");
					auTireSkid = pref.audio;
					auTireSkid.transform.parent = transform;
					auTireSkid.transform.localPosition = Vector3.zero;
					auTireSkid.volume = TheGame.Instance.GetVolSFX()
						* gear.sfxScaler;
					
					if(DriftNone != driftTrigger)
						auTireSkid.Play();	
				}
				
				// The type is stored last, so the comparison above ignores repeated entries into
				// the same surface type.
				trackType = nextType;
			}
		}
	}
}
