/*
 * Runs the in-race HUD. Each frame it shows the check time and sends touch or mouse input to a
 * raycast against the pause button. It also fades the drift icons as the car drifts, and swaps the
 * HUD for a finished or failed banner when the race ends. Its methods talk through EventsManager
 * and HudEventsManager: handlers are registered by name in Start, and further listeners are added
 * when the pause menu or a banner appears. The flags raceEnded, raceFailed and tutorActive decide
 * what Update does. When the tutorial bit is not yet set, a tutorial overlay blocks input until
 * OnTutorExEnded clears tutorActive.
 */
using UnityEngine;
using System.Collections.Generic;

public class ControllerHUD : MonoBehaviour {
	
	/// <summary>
	/// Assigned from outside. Here it is only read to print carSteerWheel on the touch path.
	/// </summary>
	[HideInInspector] public ControllerPanel controller;
	
	private GameObject      raceTimeInfoObj = null;
	private RaceTimeInfo    raceTimeInfo = null;
	private Camera  		inputCam = null;
	
	private TextMesh 		txtCheckTime = null;
	private GameObject 		txtRaceDone = null;
	private GameObject      driftLeftIcon = null;
	private GameObject      driftRightIcon = null;
	
	private GameObject		raceCheat = null;
	
	private GameObject		labelContinue = null;
	private GameObject		tutorEx = null;
	
	private PauseMenu		pauseMenu = null;	
	
	private bool  			raceEnded = false;
	private bool			raceFailed = false;
	
	/// <summary>
	/// Held touches keyed by fingerId: a Began phase adds one, Moved updates it, and Ended or
	/// Canceled removes it. The list is cleared when no finger is down or when the pause menu
	/// opens.
	/// </summary>
	private Dictionary <int,Touch> touchList = new Dictionary<int,Touch> ();
	
	private bool tutorActive = false;
	
	/// <summary>
	/// Shows the pause menu, announces the pause on the HUD bus, then listens for PauseMenuEnded to
	/// learn how the menu was closed. The pause paths below repeat this same sequence inline.
	/// </summary>
	public void ShowPauseMenu() {
		_createPauseMenu();
		pauseMenu.Show(true);
		HudEventsManager.Instance.Dispatch(this,"OnGamePauseEvent");
		
		// wait the end of menu
		HudEventsManager.Instance.AddListener(this,"PauseMenuEnded");
	}
	
	private void _createPauseMenu() {
		// Returns early once a menu exists, so the prefab is instantiated at most once and later
		// calls reuse it.
		if(pauseMenu) {
			return;
		}
		GameObject pmPrefab = (GameObject)Resources.Load("Prefabs/UI/PauseMenu");
		if(pmPrefab) {
			GameObject pmObj = (GameObject)GameObject.Instantiate(pmPrefab);
			if(pmObj) {
				pauseMenu = (PauseMenu)pmObj.GetComponent(typeof(PauseMenu));
				if(pauseMenu) {
					// A new menu starts hidden, so the caller decides when it appears.
					pauseMenu.Show(false);
				}
			}
		}
	}

	#region ---DELEGATES
	
	// "PauseMenuEnded"
	private void PauseMenuEnded(Component sender) {
		PauseMenu pmScript = (PauseMenu)sender;
		if(pmScript) {			
			// goRetire is read before the menu is hidden. Retiring is sent on the game bus, while
			// resuming is sent on the HUD bus.
			bool goRetire = pmScript.goRetire;
			pmScript.Show(false);
			if(goRetire) {
				// post event
				EventsManager.Instance.Dispatch(this,"RaceGoRetireEvent");
			} else {
				HudEventsManager.Instance.Dispatch(this,"OnGameResumeEvent");
			}
		}
	
	}
	
	private void OnRaceResultBannersEnded(Component sender) {
		// Runs once the finished banner is done and starts the camera rotation.
		EventsManager.Instance.Dispatch(this,"OnRotateCameraStart");
	}
	private void OnRaceResultFailedEnded(Component sender) {
		// Acts only after a failed race, by adding the tap-to-continue label to the HUD.
		if(raceFailed) {
			if(null == labelContinue) {
				GameObject continuePrefab = (GameObject)Resources.Load("Prefabs/UI/UI_Label_Tap2Continue");
				if(continuePrefab) {
					labelContinue = (GameObject)GameObject.Instantiate(continuePrefab);
				}
			}
			if(labelContinue) {
				Vector3 labelPos = labelContinue.transform.localPosition;
				// Setting transform.parent keeps the world position, so the prefab's local
				// position is saved and restored to keep its offset relative to this HUD.
				labelContinue.transform.parent = this.gameObject.transform;
				labelContinue.transform.localPosition = labelPos;
			}
		}
	}
	
	private void RaceFinishedEvent(Component sender) {
		// finished and failed share txtRaceDone, so the first result event creates the banner and
		// a later one never adds a second.
		if(null == txtRaceDone) {
			GameObject doneText = (GameObject)Resources.Load("Prefabs/UI/hud_word_finished");
			if(doneText) {
				txtRaceDone = (GameObject)GameObject.Instantiate(doneText);
				if(null == txtRaceDone) {
					Debug.LogWarning("ControllerHUD : load FINISHED failed...");
				} else {
					txtRaceDone.transform.parent = this.gameObject.transform;
					Vector3 tPos = Vector3.zero;
					// The banner sits at local (0, 1, -3), one unit above the HUD origin.
					tPos.y++; tPos.z = -3.0f;
					txtRaceDone.transform.localPosition = tPos;              
					HudEventsManager.Instance.AddListener(this,"OnRaceResultBannersEnded");
				}
			}
		}
		GameObject sp = Helpers.GetGameObjectInChild(this.gameObject,"SpeedoMeter");
		if(sp) {
			sp.SetActive(false);
		}
		GameObject pb = Helpers.GetGameObjectInChild(this.gameObject,"PauseButton");
		if(pb) {
			pb.SetActive(false);
		}
		// With raceEnded set, Update stops rewriting the check time, so the text blanked here
		// stays empty.
		raceTimeInfoObj.SetActive(false);
		driftLeftIcon.SetActive(false);
		driftRightIcon.SetActive(false);
		txtCheckTime.text = string.Empty;
		raceEnded = true;	
		raceFailed = false;	
	}

	private void RaceFailedEvent(Component sender) {
		if(null == txtRaceDone) {
			GameObject failText = (GameObject)Resources.Load("Prefabs/UI/hud_word_failed");
			if(failText) {
				txtRaceDone = (GameObject)GameObject.Instantiate(failText);
				if(null == txtRaceDone) {
					Debug.LogWarning("ControllerHUD : load FAILED failed...");
				} else {
					txtRaceDone.transform.parent = this.gameObject.transform;
					Vector3 tPos = Vector3.zero;
					tPos.y++; tPos.z = -3.0f;
					txtRaceDone.transform.localPosition = tPos;              
					HudEventsManager.Instance.AddListener(this,"OnRaceResultFailedEnded");
				}
			}
		}
		raceEnded = true;	
		// raceFailed lets OnRaceResultFailedEnded show the continue label. Unlike the finished
		// path, the rest of the HUD is left visible.
		raceFailed = true;
	}
	private void RaceTimeOutEvent(Component sender) {
	}
	
	#endregion
	
	// Use this for initialization
	void Start () {
		if(null == raceTimeInfo) {
			raceTimeInfoObj = Helpers.GetGameObjectInChild(this.gameObject,"RaceTimeInfo");
			if(raceTimeInfoObj) {
				raceTimeInfo = raceTimeInfoObj.GetComponentInChildren<RaceTimeInfo>();
			}
			
		}
		driftLeftIcon = Helpers.GetGameObjectInChild(this.gameObject,"Drift2Left");
		driftRightIcon = Helpers.GetGameObjectInChild(this.gameObject,"Drift2Right");
		if(driftLeftIcon) {
			// Both drift icons start fully transparent. The drift events later raise their alpha.
			driftLeftIcon.renderer.materials[0].color = new Color(1.0f,1.0f,1.0f,0.0f);
			
			// catch drifting event
			EventsManager.Instance.AddListener(this,"OnChangeLeftDrifting");
			EventsManager.Instance.AddListener(this,"OnLeftDrifting");
		}
		
		if(driftRightIcon) {
			driftRightIcon.renderer.materials[0].color = new Color(1.0f,1.0f,1.0f,0.0f);
			
			// events
			EventsManager.Instance.AddListener(this,"OnChangeRightDrifting");
			EventsManager.Instance.AddListener(this,"OnRightDrifting");
		}
		GameObject cto = Helpers.GetGameObjectInChild(this.gameObject,"CheckTimeCount");
		txtCheckTime = (TextMesh)cto.GetComponent(typeof(TextMesh));
		if(txtCheckTime == null) {
			Debug.Log("warning : TextMesh - txtCheckTime not found...");
		}
		
		// inputs zones
		GameObject objInputCam = Helpers.GetGameObjectInChild(this.gameObject,"InputCamera");
		if(objInputCam) {
			inputCam = objInputCam.camera;
		}
		
		// 1ST tutorial - show speedometer
		int tutorExID = TheGame.Instance.GetTutorExID();
		// A clear E03_ShowRaceHUD bit in the tutorial ID means this overlay has not been shown
		// yet. If the bit is set, the whole block is skipped and tutorActive stays false.
		if( (tutorExID & (int)TutorialEnums.TTEx.E03_ShowRaceHUD) == 0) {
			if(null == this.tutorEx) {
				GameObject tutObj = (GameObject)Resources.Load("Prefabs/UI/TutorialExOverlay");
				this.tutorEx = (GameObject)GameObject.Instantiate(tutObj);
			}
			TutorialExOverlay exOverlay = this.tutorEx.GetComponent<TutorialExOverlay>();
			if(exOverlay) {
				exOverlay.Show(TutorialEnums.TTEx.E03_ShowRaceHUD);
				// Input on the overlay stays off until OnTutorShowBasicHUD turns it on.
				exOverlay.allowInputs = false;
				
				HudEventsManager.Instance.AddListener(this,"OnTutorShowBasicHUD");
				HudEventsManager.Instance.AddListener(this,"OnTutorExEnded");
			}
			tutorActive = true;
		}
		
		raceEnded = false;
		raceFailed = false;
		
		// Each string matches a method name in this class, so renaming a handler means changing
		// its string too.
		EventsManager.Instance.AddListener(this,"OnDisableDrifting");
		
		// delegates sur des events - RaceResult
		EventsManager.Instance.AddListener(this,"RaceFinishedEvent");		
		EventsManager.Instance.AddListener(this,"RaceFailedEvent");
		
		HudEventsManager.Instance.AddListener(this,"OnChangeController");
	}
	
	// Update is called once per frame
	void Update () {
		
		// While paused, neither the check time nor any input is processed.
		if(TheGame.Instance.IsPaused()) {
			return;
		}
		
		if(!raceEnded && raceTimeInfo) {
			// "{0:00}" pads to two digits, so 7 shows as "07" and 123 stays "123".
			string checkTime = string.Format("{0:00}",raceTimeInfo.GetCheckTime());
			txtCheckTime.text = checkTime;
		}
		// During the tutorial the check time still updates, but input is ignored.
		if(tutorActive) {
			return;
		}
		// waiting the start of the race
		if(TheGame.Instance.RaceIsStarted()) {
			if(TheGame.Instance.IsRunningMobile()) {
				_handleTouchesInputs();
			} else {
				_handleKeyboardInputs();			
			}
		} else if(TheGame.Instance.GetRaceStatus() == TheGame.RacePrepare) {
			if(TheGame.Instance.IsRunningMobile()) {
				_handleTouchesInputs();
			} else {
				_handleKeyboardInputs();			
			}			
		} 
	}
	
	#region inputs
	
	/// <summary>
	/// Returns false when a hit opens the pause menu, which tells the touch loop to stop. Otherwise
	/// it returns true.
	/// </summary>
	private bool _checkArrowsAndPaddles(int fingerID,Vector3 pos) {
		if(TheGame.Instance.RaceIsStarted()) {
			// check pause button
			Ray ray = this.inputCam.ScreenPointToRay(pos);
			// Casts from the input camera up to 100 units and looks for a collider named
			// "PauseButton".
			RaycastHit[] hitInfoList = Physics.RaycastAll(ray,100);
			foreach(RaycastHit hit in hitInfoList) {
				if(hit.collider.name == "PauseButton") {
					_createPauseMenu();
					pauseMenu.Show(true);
					HudEventsManager.Instance.Dispatch(this,"OnGamePauseEvent");
					// wait the end of menu
					HudEventsManager.Instance.AddListener(this,"PauseMenuEnded");
					// The touch loop breaks right after this false return, so it never steps
					// through touchList again after this clear.
					touchList.Clear();
					return false;
				}
			}
		}
		return true;
	}
	
	private void _handleTouchesInputs() {
		
		if(Input.touchCount == 0) {
			touchList.Clear();
		} else {
			foreach(Touch touch in Input.touches) {
				if(touch.phase == TouchPhase.Began) {
					// A repeated Began for a finger already tracked is ignored.
					if(touchList.ContainsKey(touch.fingerId)) {
						continue;
					}
					touchList.Add(touch.fingerId,touch);
				} else if(touch.phase == TouchPhase.Moved) {
					if(touchList.ContainsKey(touch.fingerId)) {
						touchList[touch.fingerId] = touch;
					}
				} else if((touch.phase == TouchPhase.Ended)||(touch.phase == TouchPhase.Canceled)) {
					if(touchList.ContainsKey(touch.fingerId)) {
						touchList.Remove(touch.fingerId);
					}
				}
			}
			foreach(Touch touch in touchList.Values) {
				// Every held touch is checked each frame, so a finger resting on the pause button
				// opens the menu.
				if(!_checkArrowsAndPaddles(touch.fingerId, (Vector3)(touch.position))) {
					break;
				}
			}
		}
		
		
		DebugText.Instance.print("steer : " + controller.carSteerWheel);
	}
	private void _handleKeyboardInputs() {
		// Q opens the pause menu only once the race has started. Either way it ends input handling
		// for the frame, so the mouse is not checked.
		if (Input.GetKeyDown(KeyCode.Q)) {
			if(TheGame.Instance.RaceIsStarted()) {
				_createPauseMenu();
				pauseMenu.Show(true);
				HudEventsManager.Instance.Dispatch(this,"OnGamePauseEvent");
				// wait the end of menu
				HudEventsManager.Instance.AddListener(this,"PauseMenuEnded");
				touchList.Clear();
			}
			return;
		}
		// A held left mouse button acts like finger 0.
		if(Input.GetMouseButton(0)) {
			Vector3 pos = Input.mousePosition;
			_checkArrowsAndPaddles(0, pos);
		}		
	}
	
	#endregion
	
	#region drifting events
	
	private void OnDisableDrifting(Component sender) {
		// Hides both drift icons by setting alpha to zero and leaves their colour unchanged.
		Color col = driftLeftIcon.renderer.materials[0].color;
		col.a = 0.0f;
		driftLeftIcon.renderer.materials[0].color = col;
		
		col = driftRightIcon.renderer.materials[0].color;
		col.a = 0.0f;
		driftRightIcon.renderer.materials[0].color = col;
	}
	
	private void EnableDriftLeftIcon(Component sender) {
	}
	private void EnableDriftRightIcon(Component sender) {
	}	
	
	private void OnChangeLeftDrifting(Component sender) {
		GameCar gcScript = (GameCar)sender;
		if(gcScript) {
			// Alpha is 0.3 plus the car's drift value, so a drift of 0.5 gives 0.8.
			Color col = driftLeftIcon.renderer.materials[0].color;
			col.a = 0.3f+gcScript.GetDriftValue();
			driftLeftIcon.renderer.materials[0].color = col;
		}
	}
	private void OnChangeRightDrifting(Component sender) {
		GameCar gcScript = (GameCar)sender;
		if(gcScript) {
			Color col = driftRightIcon.renderer.materials[0].color;
			col.a = 0.3f+gcScript.GetDriftValue();
			driftRightIcon.renderer.materials[0].color = col;
		}
	}
	#endregion
	
	
	/// <summary>
	/// Sets up the tutorial's continue prompt on the overlay and then lets the overlay accept
	/// input.
	/// </summary>
	private void OnTutorShowBasicHUD(Component sender) {
		// show Tapp to Continue
		if(null == labelContinue) {
			GameObject continuePrefab = (GameObject)Resources.Load("Prefabs/UI/UI_Label_Tap2Continue");
			if(continuePrefab) {
				labelContinue = (GameObject)GameObject.Instantiate(continuePrefab);
			}
		}
		if(labelContinue) {
			Vector3 labelPos = labelContinue.transform.localPosition;
			Vector3 labelScale = labelContinue.transform.localScale;			
			// Here the label is parented to the tutorial overlay rather than the HUD, pulled to z
			// -1 and scaled to 3 by 2.5.
			labelContinue.transform.parent = tutorEx.transform;
			labelPos.z = -1.0f;
			labelScale.x = 3.0f; labelScale.y = 2.5f;
			labelContinue.transform.localPosition = labelPos;
			labelContinue.transform.localScale = labelScale;
		}
		// allow inputs
		TutorialExOverlay exOverlay = this.tutorEx.GetComponent<TutorialExOverlay>();
		if(exOverlay) {
			exOverlay.allowInputs = true;
		}
	}
	
	#region PAUSE
	
	void OnApplicationFocus(bool focusStatus) {
		// When focus returns during a started race, the pause menu opens instead of play carrying
		// on at once.
		if(focusStatus) {
			if(TheGame.Instance.RaceIsStarted()) {
				_createPauseMenu();
				pauseMenu.Show(true);
				HudEventsManager.Instance.Dispatch(this,"OnGamePauseEvent");
				// wait the end of menu
				HudEventsManager.Instance.AddListener(this,"PauseMenuEnded");
			}
		}
	}
	
	private void OnApplicationPause( bool pauseStatus ) {
		// Going into the background during a started race opens the pause menu, which stays up on
		// return.
		if(pauseStatus ) {
			if(TheGame.Instance.RaceIsStarted()) {
				_createPauseMenu();
				pauseMenu.Show(true);
				HudEventsManager.Instance.Dispatch(this,"OnGamePauseEvent");
				// wait the end of menu
				HudEventsManager.Instance.AddListener(this,"PauseMenuEnded");
			}
		}
	}
	
	#endregion
	
	private void OnTutorExEnded(Component sender) {
		if(tutorEx) {
			TutorialExOverlay exOverlay = this.tutorEx.GetComponent<TutorialExOverlay>();
			if(exOverlay) {
				// Hides the overlay, removes the continue label and sends
				// OnTutorShowBasicHUDEnded.
				exOverlay.Hide();
			}
		}
		GameObject.DestroyObject(this.labelContinue);
		// go to the end
		HudEventsManager.Instance.Dispatch(this,"OnTutorShowBasicHUDEnded");
		// Clearing this flag lets Update handle race input again.
		tutorActive = false;		
	}
}
