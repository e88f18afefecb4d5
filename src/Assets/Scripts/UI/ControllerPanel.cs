/*
 * Turns keyboard, mouse, touch and tilt input into car control events and a steering value. Start
 * must run first: it finds the pads for the chosen steering mode, dims them and registers for the
 * race-end events. Each Update clears the per-frame press flags and, while the race is started or
 * preparing, calls the touch or keyboard handler. Touch and mouse positions are raycast from
 * inputCam against pad colliders, which are told apart by name. Both handlers end in
 * _excuteControlFunctions, which dispatches a Down or Up event for every control.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ControllerPanel : MonoBehaviour {

	/// <summary>
	/// Analog steering, negative for left. The slider path keeps it in [-0.5, 0.5] and the
	/// accelerometer path in [-1, 1]. The keyboard path never changes it.
	/// </summary>
	public float carSteerWheel;
	public GameObject touchIndicator;
	[HideInInspector]
	public Camera	inputCam;
	[HideInInspector]
	public Vector3	carMoveDir = Vector3.forward;
	
	// private	
	private GameObject controller;
	private GameObject arrowLeft;
	private GameObject arrowRight;
	private GameObject sliderPad;
	private GameObject accelPad;
	private GameObject brakePad;
	private GameObject driftLeftIcon;
	private GameObject driftRightIcon;
	private GameObject sliderCenterPt;
	private bool	leftDown = false;
	private bool	rightDown = false;
	private bool	accelDown = false;
	private bool	brakeDown = false;
	/// <summary>
	/// Unlike the other press flags, this one outlives the per-frame reset while sliderTouchID
	/// names a finger.
	/// </summary>
	private bool	sliderDown = false;
	private Vector3	touchPos;
	/// <summary>
	/// Rest position of the indicator, captured in Start. The indicator is drawn offset from it
	/// along x by the steering value.
	/// </summary>
	private Vector3 sliderPos;
	/// <summary>
	/// Active touches keyed by fingerId. The touch handler keeps it across frames and replays every
	/// entry through the raycast.
	/// </summary>
	private Dictionary<int, Touch> touchList = new Dictionary<int, Touch>();
	/// <summary>
	/// -1 means no finger owns the slider. The mouse path claims it as finger 0.
	/// </summary>
	private	int		sliderTouchID = -1;
	
	/// <summary>
	/// Undoes the two AddListener calls made in Start.
	/// </summary>
	public void RemoveListeners() {
		EventsManager.Instance.RemoveListener(this, "RaceFinishedEvent");
		EventsManager.Instance.RemoveListener(this, "RaceFailedEvent");
	}
	
	/// <summary>
	/// Invoked by name through EventsManager. It zeroes steering and all input state and
	/// deactivates the controls, so they stop showing.
	/// </summary>
	void RaceFinishedEvent(Component sender) {
		carSteerWheel = 0.0f;
		
		leftDown = false;
		rightDown = false;
		accelDown = false;
		brakeDown = false;
		sliderDown = false;
		sliderTouchID = -1;
		touchList.Clear();

		if(arrowLeft) { arrowLeft.SetActive(false); }
		if(arrowRight) { arrowRight.SetActive(false); }
		if(sliderPad) { sliderPad.SetActive(false); };
		if(accelPad) { accelPad.SetActive(false); }
		if(brakePad) { brakePad.SetActive(false); }
		if(driftLeftIcon) { driftLeftIcon.SetActive(false); }
		if(driftRightIcon) { driftRightIcon.SetActive(false); }
		if(sliderCenterPt) { sliderCenterPt.SetActive(false); }	
	}
	void RaceFailedEvent(Component sender) {
		
		carSteerWheel = 0.0f;
		
		leftDown = false;
		rightDown = false;
		accelDown = false;
		brakeDown = false;
		sliderDown = false;
		sliderTouchID = -1;
		
		touchList.Clear();
		
		if(arrowLeft) { arrowLeft.SetActive(false); }
		if(arrowRight) { arrowRight.SetActive(false); }
		if(sliderPad) { sliderPad.SetActive(false); };
		if(accelPad) { accelPad.SetActive(false); }
		if(brakePad) { brakePad.SetActive(false); }
		if(driftLeftIcon) { driftLeftIcon.SetActive(false); }
		if(driftRightIcon) { driftRightIcon.SetActive(false); }
		if(sliderCenterPt) { sliderCenterPt.SetActive(false); }
	}
	
	/// <summary>
	/// Unlike the finish and fail handlers, this keeps sliderTouchID and leaves the controls
	/// visible.
	/// </summary>
	void RaceTimeOutEvent(Component sender) {
		carSteerWheel = 0.0f;
		
		leftDown = false;
		rightDown = false;
		accelDown = false;
		brakeDown = false;
		sliderDown = false;
		
		touchList.Clear();
	}
	
	// Use this for initialization
	void Start () {
			
		if(null == controller) {
			controller = this.gameObject; // Gameobject controller attach to this script
		}
		
		if(controller) {
			// Only one steering mode's objects are looked up, and the rest stay null. Every later
			// use null-checks them, so controls that are absent in a mode are skipped.
			if (TheGame.Instance.UseVirtualPad()) {
				arrowLeft = Helpers.GetGameObjByName("ArrowLeft");
				arrowRight = Helpers.GetGameObjByName("ArrowRight");
			}
			else if (TheGame.Instance.UseSliderPad()) {
				sliderPad = Helpers.GetGameObjectInChild(this.gameObject, "PadSteer");
				sliderCenterPt = Helpers.GetGameObjectInChild(this.gameObject, "PadSteerCenter");
				if(touchIndicator) {
					// Caches the rest position before hiding the indicator, so later offsets are
					// measured from it.
					sliderPos = touchIndicator.transform.localPosition;
					touchIndicator.SetActive(false);
				}
			}
		
			accelPad = Helpers.GetGameObjectInChild(this.gameObject, "PadAccel");
			brakePad= Helpers.GetGameObjectInChild(this.gameObject, "PadBrake");
		}
		
		// Half alpha is the released look; _excuteControlFunctions raises it to 1 while a control
		// is pressed.
		if(arrowLeft) {	arrowLeft.renderer.materials[0].color = new Color(1.0f, 1.0f, 1.0f, 0.5f); }
		if(arrowRight) { arrowRight.renderer.materials[0].color = new Color(1.0f, 1.0f, 1.0f, 0.5f); }
		if(sliderPad) { sliderPad.renderer.materials[0].color = new Color(1.0f, 1.0f, 1.0f, 0.5f); }
		if(accelPad) { accelPad.renderer.materials[0].color = new Color(1.0f, 1.0f, 1.0f, 0.5f); }
		if(brakePad) { brakePad.renderer.materials[0].color = new Color(1.0f, 1.0f, 1.0f, 0.5f); }
				
		carSteerWheel = 0.0f;
		
		leftDown = false;
		rightDown = false;
		accelDown = false;
		brakeDown = false;
		sliderDown = false;
		
		EventsManager.Instance.AddListener(this, "RaceFinishedEvent");
		EventsManager.Instance.AddListener(this, "RaceFailedEvent");
	}
	
	// Update is called once per frame
		
	void Update () {
		
		// While paused nothing is reset or dispatched, so listeners keep the last state they
		// received.
		if(TheGame.Instance.IsPaused()) {	
			return;
		}
		
		// reset controls
		leftDown = false;
		rightDown = false;
		accelDown = false;
		brakeDown = false;
		// Keeps the slider held between frames while its finger is down. This stops the steering
		// decay in the touch handler from running.
		if(sliderTouchID < 0) {
			sliderDown = false;
		}
		
		if(TheGame.Instance.RaceIsStarted()) {
			
			if (TheGame.Instance.IsRunningMobile()) {
				_handleTouchesInputs();
			}
			else {
				_handleKeyboardInputs();
			}
		}
		else {
			// Input is also read during the prepare phase. In every other non-started state no
			// control events are dispatched.
			if(TheGame.Instance.GetRaceStatus() == TheGame.RacePrepare) {
			
			if (TheGame.Instance.IsRunningMobile()) {
				_handleTouchesInputs();
			}
			else {
				_handleKeyboardInputs();
			}
			
			return;
			}
		}
	}
	
	private void _showDebugInfos() {
	}
	
	/// <summary>
	/// RaycastAll reports every collider within 100 units along the ray. Overlapping pads can
	/// therefore both register from one point.
	/// </summary>
	private void _checkArrowsAndPaddles(int fingerID, Vector3 pos) {
		
		Ray  workerRay = inputCam.ScreenPointToRay(pos);
		RaycastHit[] hit = Physics.RaycastAll(workerRay,100.0f);
		foreach (var h in hit) {		
			
			if(TheGame.Instance.UseVirtualPad()) {
				// LeftArror
				if(h.collider.name == "ArrowLeft") {
					leftDown = true;
				}
				else if(h.collider.name == "ArrowRight") {
					rightDown = true;
				}
			}
			else if(TheGame.Instance.UseSliderPad()) {
				// sliderPad
				if(h.collider.name == "PadSteer") {
					// On the first hit of a press, the slider is claimed for this finger if nobody
					// owns it, and the indicator is shown.
					if(!sliderDown) {
						if(sliderTouchID < 0) {
							sliderTouchID = fingerID;
						}
						sliderDown = true;
						if(touchIndicator) {
							touchIndicator.SetActive(true);
						}
					}
					
					// Maps texture u from [0,1] to steering. For example, u = 0.9 gives 0.4 × 1.2
					// = 0.48, while u = 1.0 gives 0.6, which is clamped to 0.5. The clamp
					// therefore engages below u ≈ 0.083 and above u ≈ 0.917.
					carSteerWheel = h.textureCoord.x - 0.5f;
					carSteerWheel *= 1.2f;
					if(carSteerWheel > 0.5f) { carSteerWheel = 0.5f; }
					if(carSteerWheel < -0.5f) { carSteerWheel = -0.5f; }
					
					// Dead zone: a steering value within ±0.0066 of centre sets neither arrow
					// flag.
					if(Math.Abs(carSteerWheel) > 0.00660f) {
						if(carSteerWheel < 0) {
							leftDown = true;
						}
						
						if(carSteerWheel > 0) {
							rightDown = true;
						}
					}
					
					if(touchIndicator)	{
						Vector3 c = sliderPos;
						// At full slider deflection (±0.5) the indicator moves ±1 local unit from
						// its rest position.
						c.x += ( 2.0f * carSteerWheel);
						DebugText.Instance.print("Indicator : " + c.ToString());
						touchIndicator.transform.localPosition = c;
					}
					
				}
			}
			
			// accelPad
			if(h.collider.name == "PadAccel") {
				accelDown = true;
			}
			// brakePad
			else if(h.collider.name == "PadBrake") {
				brakeDown = true;
			}
		}
		
	}
	
	/// <summary>
	/// Runs every handled frame and sends Down or Up for each of the four controls. Listeners get
	/// the current state each frame rather than only on changes.
	/// </summary>
	private void _excuteControlFunctions() {
		
		if(sliderDown) {
			if(sliderPad) { 
				Color c = sliderPad.renderer.materials[0].color;
				c.a = 1.0f;
				sliderPad.renderer.materials[0].color = c;
			}
		}
		else {
			if(sliderPad) {
				Color c = sliderPad.renderer.materials[0].color;
				c.a = 0.5f;
				sliderPad.renderer.materials[0].color = c;
			}
		}
		
		if(leftDown) {
			if(arrowLeft) {
				Color c = arrowLeft.renderer.materials[0].color;
				c.a = 1.0f;
				arrowLeft.renderer.materials[0].color = c;
			}
			EventsManager.Instance.Dispatch(this, "CarPadLeftDown");
		}
		else {
			if(arrowLeft) {
				Color c = arrowLeft.renderer.materials[0].color;
				c.a = 0.5f;
				arrowLeft.renderer.materials[0].color = c;
			}
			EventsManager.Instance.Dispatch(this, "CarPadLeftUp");
		}
		
		if(rightDown) {
			if(arrowRight) {
				Color c = arrowRight.renderer.materials[0].color;
				c.a = 1.0f;
				arrowRight.renderer.materials[0].color = c;
			}			
			EventsManager.Instance.Dispatch(this, "CarPadRightDown");
		}
		else {
			if(arrowRight) {
				Color c = arrowRight.renderer.materials[0].color;
				c.a = 0.5f;
				arrowRight.renderer.materials[0].color = c;
			}
			EventsManager.Instance.Dispatch(this, "CarPadRightUp");
		}
		
		if(accelDown) {
			if(accelPad) { 
				Color c = accelPad.renderer.materials[0].color;
				c.a = 1.0f;
				accelPad.renderer.materials[0].color = c;
			}
			EventsManager.Instance.Dispatch(this, "CarAccelDown");
		}
		else {
			if(accelPad) {
				Color c = accelPad.renderer.materials[0].color;
				c.a = 0.5f;
				accelPad.renderer.materials[0].color = c;
			}
			EventsManager.Instance.Dispatch(this, "CarAccelUp");
		}
		
		if(brakeDown) {
			if(brakePad) { 
				Color c = brakePad.renderer.materials[0].color;
				c.a = 1.0f;
				brakePad.renderer.materials[0].color = c;
			}			
			EventsManager.Instance.Dispatch(this, "CarBrakeDown");
		}
		else {
			if(brakePad) {
				Color c = brakePad.renderer.materials[0].color;
				c.a = 0.5f;
				brakePad.renderer.materials[0].color = c;
			}			
			EventsManager.Instance.Dispatch(this, "CarBrakeUp");
		}
		
		
	}
	
	private void _handleTouchesInputs() {
		
		// With no fingers down, the slider is released and the list emptied. This also clears
		// touches whose Ended phase was never seen.
		if(Input.touchCount == 0) {
			if(sliderTouchID != -1) {
				sliderTouchID = -1;
			}
			// reset slider
			if(sliderDown) {
				sliderDown = false;
				if(touchIndicator) {
					touchIndicator.SetActive(false);
				}
			}
			touchList.Clear();
		}
		else {
			// Stationary touches are not updated, so a held finger is raycast at its last stored
			// position.
			foreach(Touch t in Input.touches) {			
				if(t.phase == TouchPhase.Began) {
					if(!touchList.ContainsKey(t.fingerId)) {
						touchList.Add(t.fingerId, t);
						continue;
					}
				}
				else if(t.phase == TouchPhase.Moved) {
					if(touchList.ContainsKey(t.fingerId)) {
						touchList[t.fingerId] = t;
					}
				}
				else if(t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
					if(touchList.ContainsKey(t.fingerId)) {
						// Only lifting the finger that owns the slider releases it; other fingers
						// lifting leave steering held.
						if((TheGame.Instance.UseSliderPad()) && sliderTouchID == t.fingerId) {
							sliderTouchID = -1;
							sliderDown = false;
							if(touchIndicator) {
								touchIndicator.SetActive(false);
							}
						}
						touchList.Remove(t.fingerId);
					}
				}
			}
		}
		
		// Check accele touch first
		if(TheGame.Instance.UseAcceleRotate()||TheGame.Instance.UseAcceleStatic()) {
			// Tilt steering overwrites carSteerWheel before the pad raycasts. The ±0.00133 dead
			// zone decides whether a left or right flag is set.
			carSteerWheel = Mathf.Clamp(Input.acceleration.x, -1.0f, 1.0f);
			if(Math.Abs(carSteerWheel) > 0.00133f) {
				if(carSteerWheel < 0) {
					leftDown = true;
				}
				if(carSteerWheel > 0) {
					rightDown = true;
				}
			}
		}
		
		foreach(Touch t in touchList.Values) {
			_checkArrowsAndPaddles(t.fingerId, (Vector3)t.position);
		}
		
		_excuteControlFunctions();
		
		// check slider location
		if(TheGame.Instance.UseSliderPad()) {
			// When the slider is released, steering eases back at 1 unit per second. From 0.5 it
			// reaches 0 in 0.5 s, and the checks stop it from overshooting past zero.
			if(!sliderDown) {
				if(carSteerWheel > 0.001f) {
					carSteerWheel = carSteerWheel - Time.deltaTime;
					if(carSteerWheel < 0.0f) {
						carSteerWheel = 0.0f;
					}
				}
				else if(carSteerWheel < -0.001f) {
					carSteerWheel = carSteerWheel + Time.deltaTime;
					if(carSteerWheel > 0.0f) {
						carSteerWheel = 0.0f;
					}
				}
			}
		}
		
		DebugText.Instance.print("steer : " + carSteerWheel.ToString());
	}
	
	
	private void _handleKeyboardInputs() {
		
		// Arrow keys steer, X accelerates and Z brakes. These set flags only.
		if(Input.GetKey(KeyCode.LeftArrow)) { leftDown = true; }
		if(Input.GetKey(KeyCode.RightArrow)) { rightDown = true; }
		if(Input.GetKey(KeyCode.X)) { accelDown = true; }
		if(Input.GetKey(KeyCode.Z)) { brakeDown = true; }
		
		if(Input.GetMouseButton(0)) {
			
			Vector3 mpos = Input.mousePosition;
			// The mouse acts as finger 0, so it can claim the slider like a touch.
			_checkArrowsAndPaddles(0, mpos);
		}
		else {
			// Releasing the mouse frees the slider. carSteerWheel keeps its last value here,
			// because the decay runs only in the touch path.
			if(sliderDown) {
				sliderDown = false;
				sliderTouchID = -1;
				if(touchIndicator) {
					touchIndicator.SetActive(false);
				}
			}
		}

		_excuteControlFunctions();

	}
	
	/// <summary>
	/// On regaining focus mid-race, the flags and tracked touches are cleared so presses from
	/// before the switch do not persist.
	/// </summary>
	void OnApplicationFocus( bool focusStatus ) {
       if(focusStatus) {
			if(TheGame.Instance.RaceIsStarted()) {
				accelDown = false;
				brakeDown = false;
				leftDown = false;
				rightDown = false;
				sliderDown = false;
				touchList.Clear();
			}
		}
   	}
   	
   	void OnApplicationPause( bool pauseStatus ) {
       if(pauseStatus) {
			if(TheGame.Instance.RaceIsStarted()) {
				accelDown = false;
				brakeDown = false;
				leftDown = false;
				rightDown = false;
				sliderDown = false;
				touchList.Clear();
			}
		}
   	}
	
	/// <summary>
	/// Clears the same state as the focus and pause handlers, so no press carries across a pause.
	/// </summary>
	void OnGamePauseEvent(Component sender) {
		leftDown = false;
		rightDown = false;
		accelDown = false;
		brakeDown = false;
		sliderDown = false;
		touchList.Clear();
	}
	
	void OnGameResumeEvent(Component sender) {
		leftDown = false;
		rightDown = false;
		accelDown = false;
		brakeDown = false;
		sliderDown = false;
		touchList.Clear();
	}
}
