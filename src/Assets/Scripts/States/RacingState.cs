/*
 * Builds a race scene from the current mode, level, track and car selection, then runs the race's
 * flow until it hands off to the next menu state. Start updates save data and spawns the player's
 * car with per-track and per-car materials, decals, a shadow, the control HUD and controller, the
 * cameras, the skydome and an optional weather effect. Progress then moves through handlers
 * registered by name on EventsManager and HudEventsManager: car ready, fade-out, an optional HUD
 * tutorial, race prepare, then finish or failure, result banners, ads, the result screen and a
 * fade-in. That fade-in sets stateEnd, and Update then picks the next state by mode and destroys
 * this component. The weather effect is parented to whichever camera is active, and is re-parented
 * whenever the camera changes.
 */
using UnityEngine;
using System.Xml.Serialization;
using UnityEngine.Advertisements;

public class RacingState : MonoBehaviour
{
	/// <summary>
	/// Dispatched on HudEventsManager when the race status moves to prepare, either directly after
	/// the fade-out or after the basic HUD tutorial.
	/// </summary>
	public const string PrepareStarted = "OnRacingPrepared";
	/// <summary>
	/// Listened for only after a finished race, to start the follow camera's rotate mode.
	/// </summary>
	public const string RotateCameraStart = "OnRotateCameraStart";
    /// <summary>
    /// Seconds to wait after a finish or failure. In the failed case, Update counts this down
    /// before it accepts a key press or touch.
    /// </summary>
    private const float EndDelay = 3.0f;

	/// <summary>
	/// Car IDs unlocked by _checkUnlockCar. A negative saved status counts as locked, and
	/// CarStatusUnlocked is the value written to unlock.
	/// </summary>
	private const int CarImpressID = 2;
	private const int CarFocusID = 3;
	private const int CarStatusUnlocked = 0;

	/// <summary>
	/// Copied to TheGame at Start. On a new championship it is also stored as the saved
	/// championship rank, but only when testRun is false.
	/// </summary>
	public int totalRanking = 0;
	/// <summary>
	/// Skips save-data writes in Start. If no car is selected, Start returns before any car or HUD
	/// setup; otherwise only the follow camera is used.
	/// </summary>
	public bool testRun = false;

	private GameCar gameCar;
	private CarCameraFollow camFollow;
	private CarCameraFront camFront;
	private Skydome sky;
	private GameObject controlHUD;
	private GameObject controller;
	private GameObject speedoMeter;
	private GameObject resultScreenGO;
	/// <summary>
	/// When true, the next Update leaves the race. It is set by OnLoadingInEnded or by the Start
	/// error paths.
	/// </summary>
	private bool stateEnd = false;
	/// <summary>
	/// Gates the tap or key press that leaves the race after a failure.
	/// </summary>
	private bool allowInputs = false;
    /// <summary>
    /// Positive while the post-race wait is running; -1 marks it as elapsed or aborted.
    /// </summary>
    private float endDelay = 0.0f;
	/// <summary>
	/// Mode, level and track captured in Start; the finish and fail handlers use them as the
	/// ScoresManager key.
	/// </summary>
	private int gameMode = 0;
	private int gameLevel = 0;
	private int currTrack = 0;
	private bool weatherTrack = false;
	private GameObject effectWeather = null;
	private ParticleSystem[] weatherParticles = null;
	/// <summary>
	/// The weather prefab's own local offset, captured once. It is reapplied every time the effect
	/// is re-parented to a camera.
	/// </summary>
	private Vector3 weatherPos = Vector3.zero;

    void OnRotateCameraStart(Component sender)
    {
		if (null != camFollow)
		{
			camFollow.StartRotateMode();
		}
        // Inputs are enabled here only while the post-race delay is still positive.
        if (endDelay > 0.0f)
        {
            allowInputs = true;
        }
	}

    /// <summary>
    /// Forces the follow camera on and carries the weather effect over to it, so the effect stays
    /// visible after the front camera is disabled.
    /// </summary>
    void RaceFinishedEvent(Component sender)
    {
		if (null != camFollow)
		{
			camFollow.SetEnable(true);
		}
		if (null != camFront)
		{
			camFront.SetEnable(false);
		}
		if (weatherTrack && null != effectWeather)
		{
      	   	// World position and rotation are reset before parenting, then the local offset is
      	   	// restored. The effect therefore sits at weatherPos relative to the camera, whatever
      	   	// its previous parent was.
      	   	effectWeather.transform.position = Vector3.zero;
			effectWeather.transform.rotation = Quaternion.identity;
			effectWeather.transform.parent = camFollow.transform;
			effectWeather.transform.localPosition = weatherPos;
			effectWeather.transform.localRotation = Quaternion.identity;
         	weatherParticles = effectWeather.GetComponentsInChildren<ParticleSystem>();
		}

		// Stops the AI cars before the end-of-race wait starts.
		CarAIManager.Instance.FinishedRacing();

		endDelay = EndDelay;

		// SFX - race finish
		AudioManager.Instance.PlayClip("Audios/SFX/UI/30_racefinish_environment", Vector3.zero);

		// Music fade
		AudioManager.Instance.FadeMusic();

		// Status save for the played track
		if (ScoresManager.Instance().GetScore(gameMode, gameLevel, currTrack)._status == (int)TheGame.Level_Status.New)
		{
			// Only a track still marked New is promoted to Open and saved, so replays don't write
			// the scores again.
			ScoresManager.Instance().SetStatus(gameMode, gameLevel, currTrack, (int)TheGame.Level_Status.Open);
			ScoresManager.Instance().Save();
		}

		// Events
		EventsManager.Instance.AddListener(this, RotateCameraStart);
		HudEventsManager.Instance.AddListener(this, "OnRaceResultBannersEnded");
    }

    /// <summary>
    /// Same camera and weather switch as a finish. Inputs are allowed at once, but Update still
    /// waits out endDelay before it reads them.
    /// </summary>
    void RaceFailedEvent(Component sender)
    {
		if (null != camFollow)
		{
			camFollow.SetEnable(true);
		}
		if (null != camFront)
		{
			camFront.SetEnable(false);
		}
		if (weatherTrack && null != effectWeather)
		{
        	effectWeather.transform.position = Vector3.zero;
			effectWeather.transform.rotation = Quaternion.identity;
			effectWeather.transform.parent = camFollow.transform;
			effectWeather.transform.localPosition = weatherPos;
			effectWeather.transform.localRotation = Quaternion.identity;
        	weatherParticles = effectWeather.GetComponentsInChildren<ParticleSystem>();
		}

		CarAIManager.Instance.FinishedRacing();

        endDelay = EndDelay;
		allowInputs = true;

		// SFX - crowd groans
		AudioManager.Instance.PlayClip("Audios/SFX/UI/18_crowdgroans", Vector3.zero);

		// Music fade
		AudioManager.Instance.FadeMusic();

		// Status save for the played track
		if (ScoresManager.Instance().GetScore(gameMode, gameLevel, currTrack)._status == (int)TheGame.Level_Status.New)
		{
			ScoresManager.Instance().SetStatus(gameMode, gameLevel, currTrack, (int)TheGame.Level_Status.Open);
			ScoresManager.Instance().Save();
		}

		// Events
		HudEventsManager.Instance.AddListener(this, "OnRaceResultFailedEnded");
    }

	/// <summary>
	/// Shows a Unity ad when one is ready, then loads and sets up the result screen. If the prefab
	/// fails to load, no close listener is registered.
	/// </summary>
	void OnRaceResultBannersEnded(Component sender)
	{
		// Unity Ads
		if (Advertisement.IsReady())
		{
			Debug.Log("Unity Ads is showing...");
			Advertisement.Show();
		}
		else
		{
			Debug.LogWarning("Unity Ads not ready !!");
		}

		// Result Screen
		GameObject screenPref = (GameObject)Resources.Load("Prefabs/UI/RaceResultScreen");
		if (null != screenPref)
		{
			resultScreenGO = (GameObject)GameObject.Instantiate(screenPref);
			if (null != resultScreenGO)
			{
				RaceResultScreen screen = resultScreenGO.GetComponentInChildren<RaceResultScreen>();
				if (null != screen)
				{
					screen.Setup();
				}

				// Closing the result screen leads to the fade-in that ends the state.
				HudEventsManager.Instance.AddListener(this, "OnRaceResultScreenClosed");
			}
		}
	}

	/// <summary>
	/// Only the ad step runs here; the failure path leaves through Update.
	/// </summary>
	void OnRaceResultFailedEnded(Component sender)
	{
		// Unity Ads
		if (Advertisement.IsReady())
		{
			Debug.Log("Unity Ads is showing...");
			Advertisement.Show();
		}
		else
		{
			Debug.LogWarning("Unity Ads not ready !!");
		}
	}

    void OnRaceResultScreenClosed(Component sender)
    {
		// The listener is added before the fade starts, so the fade's completion event is not
		// missed.
		HudEventsManager.Instance.AddListener(this, "OnLoadingInEnded");
        LoadingFader.Instance.StartFadeIn(false, false, false);
    }

    /// <summary>
    /// Pause-menu choice: switches to the follow camera and points the skydome and weather effect
    /// at it. The front-camera handler mirrors this.
    /// </summary>
    void PauseUseCameraFollow(Component sender)
    {
		if (null != camFront)
		{
			camFront.SetEnable(false);
		}
		if (null != camFollow)
		{
			camFollow.SetEnable(true);
		}
		if (null != sky)
		{
        	sky.cam = camFollow.camera;
		}

		if (weatherTrack && null != effectWeather)
		{
        	effectWeather.transform.position = Vector3.zero;
			effectWeather.transform.rotation = Quaternion.identity;
			effectWeather.transform.parent = camFollow.transform;
			effectWeather.transform.localPosition = weatherPos;
			effectWeather.transform.localRotation = Quaternion.identity;
        	weatherParticles = effectWeather.GetComponentsInChildren<ParticleSystem>();
		}
    }

    void PauseUseCameraFront(Component sender)
    {
		if (null != camFollow)
		{
			camFollow.SetEnable(false);
		}
		if (null != camFront)
		{
			camFront.SetEnable(true);
		}
		if (null != sky)
		{
        	sky.cam = camFront.camera;
		}

		if (weatherTrack && null != effectWeather)
		{
        	effectWeather.transform.position = Vector3.zero;
			effectWeather.transform.rotation = Quaternion.identity;
			effectWeather.transform.parent = camFront.transform;
			effectWeather.transform.localPosition = weatherPos;
			effectWeather.transform.localRotation = Quaternion.identity;
        	weatherParticles = effectWeather.GetComponentsInChildren<ParticleSystem>();
		}

    }

    /// <summary>
    /// Rebuilds the controller panel from the saved config. The old panel's listeners are removed
    /// and the panel is destroyed immediately, then a prefab matching the control mode is spawned
    /// and wired to the HUD, the speedometer and the car, as in Start.
    /// </summary>
    void PauseChangeControl(Component sender)
    {
        TheGame._Config _gConfig = TheGame.Instance.GetConfig();
        GameObject pref;

        // Delete current controller
		if (null != controller)
		{
            ControllerPanel _panel = (ControllerPanel)controller.GetComponent(typeof(ControllerPanel));
            _panel.RemoveListeners();
			// A destroyed Unity object compares equal to null. If no control mode matches below,
			// the relocation block is skipped.
			Object.DestroyImmediate(controller);
		}

        // Load a new controller
        if (_gConfig.controller == TheGame.Control_AcceleRotate)
        {
            // Mobile (Accelerometer)
            pref = (GameObject)Resources.Load("Prefabs/UI/ControllerPanel_Mobile");
            if (null != pref)
            {
                controller = (GameObject)GameObject.Instantiate(pref);
            }
        }
        else if (_gConfig.controller == TheGame.Control_AcceleStatic)
        {
            // Mobile (Rotational Disk)
            pref = (GameObject)Resources.Load("Prefabs/UI/ControllerPanel_Mobile");
            if (null != pref)
            {
                controller = (GameObject)GameObject.Instantiate(pref);
            }
        }
        else if (_gConfig.controller == TheGame.Control_SliderPad)
        {
            // Mobile Slider (SliderPad)
            pref = (GameObject)Resources.Load("Prefabs/UI/ControllerPanel_SliderPad");
            if (null != pref)
            {
                controller = (GameObject)GameObject.Instantiate(pref);
            }
        }
        else if (_gConfig.controller == TheGame.Control_VirtualPad)
        {
            // Desktop (Keyboard)
            pref = (GameObject)Resources.Load("Prefabs/UI/ControllerPanel");
            if (null != pref)
            {
                controller = (GameObject)GameObject.Instantiate(pref);
            }
        }

        // Relocate the Controller to the main Control HUD
        if (null != controller)
        {
            controller.name = "ControllerPanel";
            controller.transform.parent = controlHUD.transform;
            controller.transform.localPosition = Vector3.zero;

            ControllerHUD _hud = (ControllerHUD)controlHUD.GetComponent(typeof(ControllerHUD));
            ControllerPanel _panel = (ControllerPanel)controller.GetComponent(typeof(ControllerPanel));
            _hud.controller = _panel;

            // The car is found by the name "GameCar" that Start gives it.
            GameCar _car = (GameCar)Helpers.GetComponentByName("GameCar", typeof(GameCar));
            if (null != _car)
            {
                GameObject sp = Helpers.GetGameObjectInChild(controlHUD, "SpeedoMeter");
                SpeedoMeter _sm = (SpeedoMeter)sp.GetComponent(typeof(SpeedoMeter));
 		        if (null != _sm)
 		        {
					_sm.car = _car;
					_sm.gear = _car.gear;
 		        }
 		        
                GameObject go = Helpers.GetGameObjectInChild(controlHUD, "InputCamera");
                _panel.inputCam = go.camera;
                _car.SetController(_panel);
            }
        }
    }

    int _checkUnlockCarPainting()
    {
        return 0;
    }

    /// <summary>
    /// Runs at the end of a championship finished in the top three. The saved championship level
    /// picks which car may unlock: Hard unlocks CarImpressID and Super unlocks CarFocusID. It
    /// unlocks only if the saved status is negative, records an unlock message, and returns 1 when
    /// something was unlocked, else 0.
    /// </summary>
    int _checkUnlockCar()
    {
        int ret = 0;
        int _level = GameSaveData.Instance().GetChampLevel();

        // Car check
        if (_level == TheGame.GameLevel_Hard)
        {
            int _carStatus = GameSaveData.Instance().GetCarStatus(CarImpressID);
            if (_carStatus < 0)
            {
                GameSaveData.Instance().SetCarStatus(CarImpressID, CarStatusUnlocked);
                TheGame.Instance.SetUnlockData("- Car S.I.");
                ret++;
            }
        }
        else
        if (_level == TheGame.GameLevel_Super)
        {
            int _carStatus = GameSaveData.Instance().GetCarStatus(CarFocusID);
            if (_carStatus < 0)
            {            
                GameSaveData.Instance().SetCarStatus(CarFocusID, CarStatusUnlocked);
                TheGame.Instance.SetUnlockData("- Car F.F.");
                ret++;
            }
        }

        return ret;
    }

    /// <summary>
    /// Replaces one slot of the renderer's material array. Unity's materials getter returns a copy,
    /// so a new array with the other slots kept must be assigned back. Example: with two materials
    /// and matId 1, slot 0 is kept and slot 1 becomes the loaded material. A matId at or past the
    /// array length changes nothing.
    /// </summary>
    void _changeMaterial(ref GameObject gObj, int matId, string strMat)
    {
        if (gObj.renderer && gObj.renderer.materials.Length > matId)
        {
            Material mat = (Material)Resources.Load(strMat);
            Material[] mats = new Material[gObj.renderer.materials.Length];
            // Back up old shared materials
            for (int i = 0; i < gObj.renderer.materials.Length; i++)
            {
                mats[i] = gObj.renderer.materials[i];
            }
            mats[matId] = mat;
            gObj.renderer.materials = mats;
        }
    }

    /// <summary>
    /// Spawns the decal prefab and stores it on the car. It is parented to carBody with zero local
    /// offset and rotation, so it follows the body.
    /// </summary>
    void _addDecalsToCar(ref GameCar gameCar, string strDecal)
    {
        if (null != gameCar)
        {
		    GameObject decPref = (GameObject)Resources.Load(strDecal);
		    if (null != decPref)
		    {
 		        gameCar.decalPref = (GameObject)GameObject.Instantiate(decPref);
                if (null != gameCar.decalPref)
                {
					gameCar.decalPref.transform.parent = gameCar.carBody.transform;
					gameCar.decalPref.transform.localPosition = Vector3.zero;
					gameCar.decalPref.transform.localRotation = Quaternion.identity;
                }
		    }
        }
    }

    /// <summary>
    /// Picks the racing music from mode, level and track ID. In Challenge mode, IDs 0–1 play
    /// Racing01, 2–3 Racing02 and 4 or more Racing03. For Easy to Super, ID 2 plays Racing02 and 3
    /// or more Racing03. For Extra, ID 4 still plays Racing02 and Racing03 starts at 5. Any other
    /// level plays Racing01.
    /// </summary>
    void _checkRacingMusic(int _gLevel)
    {
        if (TheGame.Instance.GetMode() == TheGame.GameMode_Challenge)
        {
            if (TheGame.Instance.GetTrackID() >= 4) // 5th track
            {
                AudioManager.Instance.PlayTitle("Racing03");
            }
            else
            if (TheGame.Instance.GetTrackID() >= 2) // 3rd track
            {
                AudioManager.Instance.PlayTitle("Racing02");
            }
            else // 1st and 2nd tracks
            {
                AudioManager.Instance.PlayTitle("Racing01");
            }
        }
        else
        {
            switch (_gLevel)
            {
                case TheGame.GameLevel_Easy:
                case TheGame.GameLevel_Normal:
                case TheGame.GameLevel_Hard:
                case TheGame.GameLevel_Super:
                    if (TheGame.Instance.GetTrackID() > 2) // 4th track
                    {
                        AudioManager.Instance.PlayTitle("Racing03");
                    }
                    else
                    if (TheGame.Instance.GetTrackID() > 1) // 3rd track
                    {
                        AudioManager.Instance.PlayTitle("Racing02");
                    }
                    else // 1st and 2nd tracks
                    {
                        AudioManager.Instance.PlayTitle("Racing01");
                    }
                    break;
                case TheGame.GameLevel_Extra:
                    if (TheGame.Instance.GetTrackID() > 4) // 6th track
                    {
                        AudioManager.Instance.PlayTitle("Racing03");
                    }
                    else
                    if (TheGame.Instance.GetTrackID() > 2) // 4th track
                    {
                        AudioManager.Instance.PlayTitle("Racing02");
                    }
                    else // 1st to 3rd tracks
                    {
                        AudioManager.Instance.PlayTitle("Racing01");
                    }
                    break;
                default :
                    AudioManager.Instance.PlayTitle("Racing01");
                    break;
            }
        }
	}

	void Start()
	{
		// -1 means no car; checked after GetCarID below.
		int _carID = -1;
		int _paintID = 0;
        // Set whenever save data changes in Start, so one Save at the end covers the track-open
        // and car-used updates.
        bool _newCarStatus = false;
		string _strMat = string.Empty,
			   _strDecal = "None",
			   _strWeather = string.Empty;
		
		// Check in what mode is playing
		gameMode = TheGame.Instance.GetMode();

		// Check level
		if (TheGame.Instance.GetMode() == TheGame.GameMode_Champ)
		{
			// Championship races key scores by championship level; other modes use the general
			// level.
			gameLevel = TheGame.Instance.GetChampLevel();
		}
		else
		{
			gameLevel = TheGame.Instance.GetLevel();
		}

		// Check track played
		currTrack = TheGame.Instance.GetTrackID();

		// Config init
		if (!testRun)
		{
			TheGame.Instance.SetTotalRank(totalRanking);

			// Save Data
			if (TheGame.Instance.GetMode() == TheGame.GameMode_Champ)
			{
                // Only a fresh championship resets the saved rank and drift bonus; later
                // championship races keep them.
                if (TheGame.Instance.IsChampNewGame())
                {
			        GameSaveData.Instance().SetChampRank(totalRanking);
			        GameSaveData.Instance().SetChampDriftBonus(0);
                }
			}
			else
			if (TheGame.Instance.GetMode() == TheGame.GameMode_Single)
			{
				// In Single mode, the first play of a New track opens it.
				int _status = GameSaveData.Instance().GetTrackStatus(currTrack);
				if (_status == (int)TheGame.Level_Status.New)
				{
					GameSaveData.Instance().SetTrackStatus(currTrack, (int)TheGame.Level_Status.Open);
					_newCarStatus = true;
				}
			}
			else
			if (TheGame.Instance.GetMode() == TheGame.GameMode_Challenge)
			{
                // nothing...
			}
		}

		// AudioManager
		AudioManager.Instance.AddSound("tireskid_concrete", "Prefabs/Audios/sfx_tireskid_concrete");
		AudioManager.Instance.AddSound("tireskid_sandy", "Prefabs/Audios/sfx_tireskid_sandy");
		AudioManager.Instance.AddSound("tireskid_snowy", "Prefabs/Audios/sfx_tireskid_snowy");
		AudioManager.Instance.AddSound("tireroll_sandy", "Prefabs/Audios/sfx_tireroll_sandy");
		AudioManager.Instance.AddSound("carbump01", "Prefabs/Audios/sfx_carbump01");
		AudioManager.Instance.AddSound("carbump02", "Prefabs/Audios/sfx_carbump02");
		AudioManager.Instance.AddSound("carbump03", "Prefabs/Audios/sfx_carbump03");

		// Spawn Car
		_carID = TheGame.Instance.GetCarID();
        _paintID = TheGame.Instance.GetPaintID();
        _strDecal = string.Empty;
		// With no car, a test run returns before any setup or listener registration. A normal run
		// sets stateEnd and endDelay to -1 so the next Update leaves the race.
		if (_carID < 0)
		{
           if (testRun)
           {
              Debug.LogWarning("RacingState : Test Run started !");
              return;
           }
           else
           {
        		Debug.LogError("RacingState : GetCarID no car-ID found");
        		Debug.LogError("RacingState : State going QUIT...");
        		stateEnd = true;
                endDelay = -1.0f;
        		return;
           }
		}

		// Save data update
        if (GameSaveData.Instance().GetCarStatus(_carID) == (int)GameSaveData._CarData_Status.AVAILABLE)
        {
            GameSaveData.Instance().SetCarStatus(_carID, (int)GameSaveData._CarData_Status.USED);
            _newCarStatus = true;
        }

		TheGame._CarData carData = TheGame.Instance.GetCarData(TheGame.Instance.GetCarID());
		string strPref = "Prefabs/Cars/" + carData.prefab;
		Object pref = Resources.Load(strPref);
		GameObject car = (GameObject)GameObject.Instantiate(pref);
		// The name matters: Start, PauseChangeControl and OnCarReady later find the car by
		// "GameCar".
		car.name = "GameCar";
		// Set a default position (to be overwritten).
		car.transform.position = new Vector3(0.0f, 1.0f, -5.0f);

        gameCar = (GameCar)Helpers.GetComponentByName("GameCar", typeof(GameCar));
		gameCar.CarID = _carID;
		gameCar.CarClass = carData.level;

		// Paint
		TheGame._PaintData paintData = TheGame.Instance.GetCarPaint(_carID, _paintID);
		_strMat = paintData.material;
        _strDecal = paintData.prefab;

		// Check if the track need a new material
		int _trackID = TheGame.Instance.GetTrackID();
		// Championship track data is looked up by championship level and track; other modes use
		// the track ID alone. If the lookup fails, there is no weather and no track-tinted body
		// material.
		TheGame._TrackData trackData = new TheGame._TrackData();
        bool _retTD = false;
        if (TheGame.Instance.GetMode() == TheGame.GameMode_Champ)
        {
            _retTD = TheGame.Instance.GetTrackData(TheGame.Instance.GetChampLevel(), _trackID, ref trackData);
        }
        else
        {
             _retTD = TheGame.Instance.GetTrackData(_trackID, ref trackData);
        }

        if (_retTD)
        {
			// Weather only on scenes whose names contain "Snow" or "Industrial". Contains is
			// case-sensitive, so the snow intensity checks look for lowercase "normal", "hard" or
			// "super". Industrial is checked last, so it wins if both names appear.
			weatherTrack = trackData.scene.Contains("Snow") || trackData.scene.Contains("Industrial");
            if (weatherTrack)
            {
				if (trackData.scene.Contains("Snow"))
				{
	                if (trackData.scene.Contains("normal"))
    	            {
						_strWeather = "Prefabs/Effects/EffectSnowNormal";
    	            }
        	        else 
					if (trackData.scene.Contains("hard") || trackData.scene.Contains("super"))
					{
						_strWeather = "Prefabs/Effects/EffectSnowHard";
					}
				}
				if (trackData.scene.Contains("Industrial"))
				{
					_strWeather = "Prefabs/Effects/EffectRainDrops";
				}

				var efPref = Resources.Load(_strWeather) as GameObject;
				if (null != efPref)
				{
					effectWeather = GameObject.Instantiate(efPref) as GameObject;
					// The offset is read before any re-parenting, so it is the prefab's own local
					// offset.
					weatherPos = effectWeather.transform.localPosition;
				}
			}

			// Only paint materials whose path contains "Materials" get a scene suffix on body slot
			// 0, and the first match wins. Example: a path P on a scene containing both "Snow" and
			// "City" becomes P + "_snowy".
			if (_strMat.Contains("Materials"))
			{
				if (trackData.scene.Contains("Snow"))
				{
					_strMat += "_snowy";
				}
				else 
				if (trackData.scene.Contains("Wastepark"))
				{
					_strMat += "_sunset";
				}
				else
				if (trackData.scene.Contains("City"))
				{
					_strMat += "_night";
				}
				else
				if (trackData.scene.Contains("Mountain"))
				{
					_strMat += "_mountain";
				}
				else
				{
					_strMat += "_days";
				}

				_changeMaterial(ref gameCar.carBody, 0, _strMat);
			}
		}

        // Car Paint Mat
        _strMat = string.Empty;
		// Body slot 1 gets a per-car material for car IDs 0 to 4, separate from the tinted slot 0.
		switch (_carID)
		{
			case 0:
				_strMat = "Materials/Car/minicr01_clean";
				break;
			case 1:
				_strMat = "Materials/Car/martinir01_clean";
				break;
			case 2:
				_strMat = "Materials/Car/impressr01_clean";
				break;
			case 3:
				_strMat = "Materials/Car/focusr01_clean";
				break;
			case 4:
				_strMat = "Materials/Car/strator01_clean";
				break;
		}
		_changeMaterial(ref gameCar.carBody, 1, _strMat);

		// Car Decals
		if (_strDecal.Contains("Prefabs"))
		{
            _addDecalsToCar(ref gameCar, _strDecal);
		}

		// set mobile info
		gameCar.runOnMobile = TheGame.Instance.IsRunningMobile();

		// shadows
		Object shaPref = Resources.Load("Prefabs/Effects/ShadowQuad");
		GameObject shadow = (GameObject)GameObject.Instantiate(shaPref);
		shadow.name = "CarShadow";

		// The shadow is found again by the name just set and told to track the car.
		CarShadow carShadow = (CarShadow)Helpers.GetComponentByName("CarShadow", typeof(CarShadow));
		carShadow.car = car.transform;

		// HUD
		pref = Resources.Load("Prefabs/UI/ControllerHUD");
		controlHUD = (GameObject)GameObject.Instantiate(pref);
		controlHUD.name = "ControllerHUD";

		// Controller
        if ((TheGame.Instance.UseAcceleRotate() || TheGame.Instance.UseAcceleStatic()))
        {
			pref = Resources.Load("Prefabs/UI/ControllerPanel_Mobile");
			controller = (GameObject)GameObject.Instantiate(pref);
			controller.name = "ControllerPanel";

			GameObject spd = Helpers.GetGameObjectInChild(controlHUD, "SpeedoMeter");
		    SpeedoMeter _sm = (SpeedoMeter)spd.GetComponent(typeof(SpeedoMeter));
		    if (null != _sm)
		    {
		        _sm.car = gameCar;
		        _sm.gear = gameCar.gear;
		    }
	    }
		else
		if (TheGame.Instance.UseSliderPad())
		{
			pref = Resources.Load("Prefabs/UI/ControllerPanel_SliderPad");
			controller = (GameObject)GameObject.Instantiate(pref);
			controller.name = "ControllerPanel";

			GameObject spd = Helpers.GetGameObjectInChild(controlHUD, "SpeedoMeter");
		    SpeedoMeter _sm = (SpeedoMeter)spd.GetComponent(typeof(SpeedoMeter));
		    if (null != _sm)
		    {
		        _sm.car = gameCar;
		        _sm.gear = gameCar.gear;
		    }
		}
		else
		if (TheGame.Instance.UseVirtualPad())
		{
			pref = Resources.Load("Prefabs/UI/ControllerPanel");
			controller = (GameObject)GameObject.Instantiate(pref);
			controller.name = "ControllerPanel";

			GameObject spd = Helpers.GetGameObjectInChild(controlHUD, "SpeedoMeter");
		    SpeedoMeter _sm = (SpeedoMeter)spd.GetComponent(typeof(SpeedoMeter));
		    if (null != _sm)
		    {
		        _sm.car = gameCar;
		        _sm.gear = gameCar.gear;
		    }
		}
		else
		{
			Debug.LogError("RacingState : No Controller found !!!");
    		Debug.LogError("RacingState : State going QUIT...");
    		stateEnd = true;
            endDelay = -1.0f;
    		return;
		}
		controller.transform.parent = controlHUD.transform;
		controller.transform.localPosition = Vector3.zero;

        // Config
        ControllerHUD _hud = (ControllerHUD)controlHUD.GetComponent(typeof(ControllerHUD));
        ControllerPanel _panel = (ControllerPanel)controller.GetComponent(typeof(ControllerPanel));
        _hud.controller = _panel;

		GameObject go = Helpers.GetGameObjectInChild(controlHUD, "InputCamera");
		_panel.inputCam = go.camera;
		gameCar.SetController(_panel);

	    // Camera
	    camFollow = (CarCameraFollow)Helpers.GetComponentByName("CarCameraFollow", typeof(CarCameraFollow));
	    camFront = (CarCameraFront)Helpers.GetComponentByName("CarCameraFront", typeof(CarCameraFront));

		// skydome
		sky = (Skydome)Helpers.GetComponentByName("Skydome", typeof(Skydome));

		// Test Run or Normal GamePlay
		TheGame._Config _gConfig = TheGame.Instance.GetConfig();
		// A test run always uses the follow camera and gives the front camera no car target; the
		// weather effect is not attached to a camera here.
		if (testRun)
		{
			GameObject _gObj = Helpers.GetGameObjByName("GameCar");
			camFollow.car = _gObj.transform;
			camFollow.SetEnable(true);
			camFront.SetEnable(false);
			sky.cam = camFollow.camera;
		}
		else
		{
			GameObject _gObj = Helpers.GetGameObjByName("GameCar");
			camFollow.car = _gObj.transform;
			camFront.car = _gObj.transform;

            // The saved camera style picks the starting camera. The skydome and weather effect are
            // pointed at it so they render from the active view.
            if (_gConfig.camStyle == TheGame.CameraStyle_Follow)
            {
				camFollow.SetEnable(true);
				camFront.SetEnable(false);
				if (null != sky)
				{
		        	sky.cam = camFollow.camera;
				}

				if (null != effectWeather)
				{
		           	effectWeather.transform.position = Vector3.zero;
					effectWeather.transform.rotation = Quaternion.identity;
					effectWeather.transform.parent = camFollow.transform;
					effectWeather.transform.localPosition = weatherPos;
					effectWeather.transform.localRotation = Quaternion.identity;
            		weatherParticles = effectWeather.GetComponentsInChildren<ParticleSystem>();
				}
			}
			else
			{
				camFront.SetEnable(true);
				camFollow.SetEnable(false);
				if (null != sky)
				{
		        	sky.cam = camFront.camera;
				}

				if (null != effectWeather)
				{
		           	effectWeather.transform.position = Vector3.zero;
					effectWeather.transform.rotation = Quaternion.identity;
					effectWeather.transform.parent = camFront.transform;
					effectWeather.transform.localPosition = weatherPos;
					effectWeather.transform.localRotation = Quaternion.identity;
            		weatherParticles = effectWeather.GetComponentsInChildren<ParticleSystem>();
				}
			}
		}

        if (_newCarStatus)
        {
             // Save Data
            GameSaveData.Instance().Save();
         }

		// music
        _checkRacingMusic(gameLevel);

		// Events
        EventsManager.Instance.AddListener(this, "OnCarReady");
		HudEventsManager.Instance.AddListener(this, "PauseUseCameraFollow");
		HudEventsManager.Instance.AddListener(this, "PauseUseCameraFront");
		HudEventsManager.Instance.AddListener(this, "PauseChangeControl");
		HudEventsManager.Instance.AddListener(this, "PauseMenuEnded");

		// Normal setup ends with both flags cleared. The error paths returned earlier with
		// stateEnd still true.
		stateEnd = false;
		allowInputs = false;
	}

	void Update()
	{
		// State End
		if (stateEnd)
		{
       		// Leaving the race: reset the race status, then choose the next state by mode.
       		TheGame.Instance.SetRaceStatus(TheGame.__RaceStatus.Ready);

			if (TheGame.Instance.GetMode() == TheGame.GameMode_Champ)
			{
				int _track = GameSaveData.Instance().GetChampTrack();
				int _total = TheGame.Instance.GetTrackDataCount(GameSaveData.Instance().GetChampLevel());
				// The championship is over once the saved track index reaches the level's track
				// count. Example: with 5 tracks, index 5 returns to the start menu, while index 3
				// goes to the next track's info. A finish in the top three also checks unlocks and
				// saves only if something unlocked.
				if (_track >= _total)
				{
					int _newStatus = 0;
					if (TheGame.Instance.GetRank() <= 3)
					{
						_newStatus += _checkUnlockCarPainting();
						_newStatus += _checkUnlockCar();
						if (_newStatus > 0)
						{
							GameSaveData.Instance().Save();
						}
					}

					// No more line to play in this mode : Go back to the menu
    				StateManager.Instance.Goto("ChampionStartMenu", "loading", false);
				}
				else
				{
					// Still have path to finish : Go to the next level
					LoadingFader.Instance.Rewind();
    				StateManager.Instance.Goto("ChampionTrackInfo", "loading", false);
				}
			}
			else
			if (TheGame.Instance.GetMode() == TheGame.GameMode_Single)
			{
				LoadingFader.Instance.Rewind();

				// Is TUTOR mode active ?
				if (TheGame.Instance.IsTutorActive())
				{
					// Tutorial status 99 is set before returning to game selection instead of
					// track selection.
					TheGame.Instance.SetTutorStatus(99);
					StateManager.Instance.Goto("GameSelection", "loading", false);
				}
                else
                {
                    StateManager.Instance.Goto("TrackSelection", "loading", false);
                }
			}
			else
			if (TheGame.Instance.GetMode() == TheGame.GameMode_Challenge)
			{
                LoadingFader.Instance.Rewind();
    			StateManager.Instance.Goto("ChallengeStartMenu", "loading", false);
			}

			// SaveConfig
			TheGame.Instance.SaveConfig();

			// Remove State
			DestroyObject(this);

			// Release Audios
			AudioManager.Instance.CleanSoundList();

			return;
		}

		// Check status race
		if (TheGame.Instance.RaceIsStarted())
		{
		}
		else
		if (TheGame.Instance.RaceIsFailed())
		{
            // Countdown after failure: each frame subtracts deltaTime, and once less than one
            // frame's worth remains it snaps to -1. Example: 3.0 seconds at 60 fps lasts about 180
            // frames. Returning while waiting also skips the weather update.
            if (endDelay > 0.0f)
            {
                endDelay -= Time.deltaTime;
                if (endDelay < Time.deltaTime)
                {
                    endDelay = -1.0f;
                }
                return;
            }

			if (allowInputs)
			{
				bool bPressed = false;

				// On mobile, any touch in its Began phase counts; on desktop, any held key counts.
				if (TheGame.Instance.IsRunningMobile())
				{
				    for (int i = 0; i < Input.touches.Length; i++)
				    {
				        Touch _t = Input.touches[i];
				        if (_t.phase == TouchPhase.Began)
				        {
				            bPressed = true;
				            break;
				        }
				    }
				}
				else if (Input.anyKey)
				{
					bPressed = true;
				}

				if (bPressed)
				{
					// Cleared first so the fade-in and its listener start only once.
					// OnLoadingInEnded then sets stateEnd.
					allowInputs = false;
					HudEventsManager.Instance.AddListener(this, "OnLoadingInEnded");
		            LoadingFader.Instance.StartFadeIn(false, false, false);

		            AudioManager.Instance.FadeMusic();
				}
			}
		}
		else
		if (TheGame.Instance.RaceIsTimeOut())
		{
		}
		else
		if (TheGame.Instance.RaceIsFinished())
		{
		}

		// Speed weather Factors
		if (weatherTrack && null != effectWeather && null != weatherParticles)
		{
			// Tilts the weather effect with speed: wind factor × 90 gives a pitch capped at 80
			// degrees, and particle playback runs at 1 + factor. Example: factor 0.5 gives 45° and
			// 1.5× speed; factor 1.0 gives 90, clamped to 80.
			float _speedFactor = 90.0f;
			float _val = gameCar.GetSpeedWindFactor() * _speedFactor;
			if (_val > 80.0f)
			{
				_val = 80.0f;
			}
		   	effectWeather.transform.localRotation = Quaternion.Euler(_val, 0.0f, 0.0f);
		   	for (int i = 0; i < weatherParticles.Length; i++)
		   	{
		   		weatherParticles[i].playbackSpeed = 1.0f + gameCar.GetSpeedWindFactor();
		   	}
		}
	}

	/// <summary>
	/// Runs once the car is ready: starts the fade-out, prepares the AI rankings and then listens
	/// for the race's end.
	/// </summary>
	void OnCarReady(Component sender)
	{
		HudEventsManager.Instance.AddListener(this, "OnLoadingOutEnded");
		LoadingFader.Instance.StartFadeOut();

		CarAIManager.Instance.PrepareRankings();

        // TRACK and GPRIX modes Total-Rank register
        if (TheGame.Instance.GetMode() == TheGame.GameMode_Single || TheGame.Instance.GetMode() == TheGame.GameMode_Challenge)
        {
            // In Single and Challenge modes, the total equals the AI count plus the player, and
            // the player starts last. Example: 5 AI cars give a total of 6 and a starting rank of
            // 6. The dispatch tells listeners about the new rank.
            TheGame.Instance.SetTotalRank(CarAIManager.Instance.Count+1);

            GameObject gCar = Helpers.GetGameObjByName("GameCar");
            if (null != gCar)
			{
                GameCar _car = gCar.GetComponent<GameCar>();
                if (null != _car)
                {
			        _car.SetCurrRanking(CarAIManager.Instance.Count + 1);
			        EventsManager.Instance.Dispatch(_car, "OnRankingChanged");
                }
            }
        }

		// Finish and fail handlers are registered only after the car is ready.
		EventsManager.Instance.AddListener(this, "RaceFinishedEvent");
		EventsManager.Instance.AddListener(this, "RaceFailedEvent");

        // Clear the new-game flag once the first championship race is ready,
        // so the intro camera handling is not repeated on the following races.
        if (TheGame.Instance.IsChampNewGame())
        {
            TheGame.Instance.SetChampNewGame(false);
        }
	}

	void OnLoadingInEnded(Component sender)
	{
		// Update acts on this at the start of the next frame.
		stateEnd = true;
	}

	void OnLoadingOutEnded(Component sender)
	{
		// The E03_ShowRaceHUD bit marks the basic HUD tutorial as seen. If it is clear, the
		// tutorial is shown first and race prepare waits for its end event.
		int _tutorExID = TheGame.Instance.GetTutorExID();
		if ((_tutorExID & (int)TutorialEnums.TTEx.E03_ShowRaceHUD) == 0)
		{
			HudEventsManager.Instance.Dispatch(this, "OnTutorShowBasicHUD");
			HudEventsManager.Instance.AddListener(this, "OnTutorShowBasicHUDEnded");
		}
		else
		{
			TheGame.Instance.SetRaceStatus(TheGame.RacePrepare);
			HudEventsManager.Instance.Dispatch(this, RacingState.PrepareStarted);
		}
	}

	void OnTutorShowBasicHUDEnded(Component sender)
	{
		if ((TheGame.Instance.GetTutorExID() & (int)TutorialEnums.TTEx.E03_ShowRaceHUD) == 0)
		{
			// The flag is written and the config saved only on the first view, so the tutorial is
			// not repeated.
			TheGame.Instance.SetTutorExID((int)TutorialEnums.TTEx.E03_ShowRaceHUD);
			TheGame.Instance.SaveConfig();
		}

		// Same prepare step as the no-tutorial path in OnLoadingOutEnded.
		TheGame.Instance.SetRaceStatus(TheGame.RacePrepare);
		HudEventsManager.Instance.Dispatch(this, RacingState.PrepareStarted);
	}
}
