/*
 * Drives the championship track-picker screen. Start takes the level and first track either from
 * TheGame (when the save reports renew) or from the saved champion level and TheGame's current
 * track. It clamps the track into [minID, trackCount-1] and runs the four refresh helpers in
 * order. Arrow taps step trackID and rerun the same sequence: _updateCurrTrackInfo must come
 * before _refreshArrowsColor because it sets trackStatus, and _refreshTrackDetails before
 * _refreshTrackIcon because it sets mirrorTrack. Back and Next store the choice in TheGame and
 * lock input, and Update leaves the state half a second later.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ChampTrackInfo : MonoBehaviour {
	// ===================
	// public;
	public string		filePath = string.Empty;
	
	public TextAsset	settingText;
	public GameObject	trackLayout;
	public GameObject	trackDetails;
	public GameObject 	iconLocked;
	public GameObject 	newPostNote;
	public GameObject  	labelMirror;
	public ButtonBasic	arrowLeft;
	public ButtonBasic	arrowRight;
	public ButtonBasic 	buttonBack;
	public ButtonBasic	buttonNext;
	public TextMesh 	textChampRank;
	public TextMesh 	textButtonNext;
	public TextMesh 	textBestTimes;
	public TextMesh	 	textClass;
	public TextMesh	 	textPoints;

	// ===================
	// private;
	private TheGame._TrackData 
						currInfo;
	private Dictionary<string, string> 
						objDict;
	private Vector3		inputPos;
	
	private	int			gameLevel;
	/// <summary>
	/// Index into gameLevel's track list; Back sets it to -1, and Update reads that sign to choose
	/// where to go.
	/// </summary>
	private int			trackID;
	private int 		trackCount;
	/// <summary>
	/// A TheGame.Level_Status value cast to int, written only by _updateCurrTrackInfo.
	/// </summary>
	private int         trackStatus;
	
	/// <summary>
	/// Once true, Update counts smallDelay down and then leaves the state.
	/// </summary>
	private bool		stateEnd;
	/// <summary>
	/// These flags mark trackID sitting on its lower or upper bound and drive the arrow enable
	/// states.
	/// </summary>
	private bool		isMin;
	private bool		isMax;
	/// <summary>
	/// Set by _refreshTrackDetails from the scene-name suffix and read by _refreshTrackIcon to flip
	/// the layout.
	/// </summary>
	private bool		mirrorTrack;
	
	private float		smallDelay;
	
	// ===================
	void _refreshArrowsColor () {
		// track switching arrows;
		if (arrowLeft && arrowRight) {
			if (isMin) {
				arrowLeft.SetEnable (false);
			}
			else {
				arrowLeft.SetEnable (true);
			}
			if (isMax) {
				arrowRight.SetEnable (false);
			}
			else {
				arrowRight.SetEnable (true);
			}
			
			// next button;
			if (iconLocked) {
				// New and Open tracks may go on to car select. Finished and every other status
				// disable Next and dim its label to 30% alpha; only statuses other than Finished
				// show the lock icon.
				if (trackStatus == (int)TheGame.Level_Status.New ||
					trackStatus == (int)TheGame.Level_Status.Open) {
					iconLocked.SetActive (false);
					buttonNext.SetEnable (true);
					textButtonNext.text = "CAR SELECT";
					Color c = textButtonNext.color;
					c.a = 1f;
					textButtonNext.color = c;
				}
				else if (trackStatus == (int)TheGame.Level_Status.Finished) {
					iconLocked.SetActive (false);
					buttonNext.SetEnable (false);
					textButtonNext.text = "FINISHED";
					Color c = textButtonNext.color;
					c.a = 0.3f;
					textButtonNext.color = c;
				}
				else {
					iconLocked.SetActive (true);
					buttonNext.SetEnable (false);
					textButtonNext.text = "LOCKED";
					Color c = textButtonNext.color;
					c.a = 0.3f;
					textButtonNext.color = c;
				}
			}
		}
	}
	
	// ===================
	void _refreshTrackIcon () {
		if (trackLayout) {
			if (trackLayout.renderer) {
				// load track material;
				TheGame._TrackData d = new TheGame._TrackData ();
				// GetTrackData fills d by ref for the current level and track.
				TheGame.Instance.GetTrackData (gameLevel, trackID, ref d);
				string resPath = "Materials/UI/" + d.icon;
				Material mtl = Resources.Load (resPath) as Material;
				if (mtl) {
					// Every material slot receives the same loaded material; if the load returns
					// null, the renderer keeps its previous materials.
					Material[] mtls = new Material[trackLayout.renderer.materials.Length];
					for (int i = 0; i < trackLayout.renderer.materials.Length; i++) {
						mtls[i] = mtl;
					}
					trackLayout.renderer.materials = mtls;
				}
				
				// set text;
				if (d.scene.Contains (TheGame.KSceneNameNormal)) {
					textClass.text = "CLASS 2";
				}
				else if (d.scene.Contains (TheGame.KSceneNameHard)) {
					textClass.text = "CLASS 3";
				}
				else if (d.scene.Contains (TheGame.KSceneNameSuper)) {
					textClass.text = "CLASS 3";
				}
				else {
					textClass.text = "CLASS 1";
				}
				ScoresManager._score bestScore = ScoresManager.Instance().GetScore (TheGame.GameMode_Champ, gameLevel, trackID);
				textPoints.text = "Total RP : " + bestScore._coins.ToString ();
			}
			
			// A mirrored track is drawn with a negative y scale. The sign checks make this
			// repeatable: y = 1 becomes -1 when mirrored, and another refresh leaves it at -1.
			Vector3 v = trackLayout.transform.localScale;
			if (mirrorTrack) {
				if (v.y > 0f) {
					v.y *= -1f;
				}
			}
			else {
				if (v.y < 0f) {
					v.y *= -1f;
				}
			}
			trackLayout.transform.localScale = v;
		}
	}
	
	// ===================
	void _refreshTrackDetails () {
		if (trackDetails && trackDetails.renderer) {
			// load track material;
			TheGame._TrackData d = new TheGame._TrackData ();
			TheGame.Instance.GetTrackData (gameLevel, trackID, ref d);
			// Reset on every call so a non-mirrored track clears the flag. Scenes whose name ends
			// in "_m" count as mirrored.
			mirrorTrack = false;
			if (d.scene.EndsWith ("_m")) {
				mirrorTrack = true;
			}
			
			string resPath = "Materials/UI/" + d.details;
			Material mtl = Resources.Load (resPath) as Material;
			if (mtl) {
				Material[] mtls = new Material[trackDetails.renderer.materials.Length];
				for (int i = 0; i < trackDetails.renderer.materials.Length; i++) {
					mtls[i] = mtl;
				}
				trackDetails.renderer.materials = mtls;
			}
		}
		
		// mirror label;
		if (mirrorTrack) {
			labelMirror.SetActive (true);
		}
		else {
			labelMirror.SetActive (false);
		}
	}
	
	// ===================
	void _enableButtons () {
		arrowLeft.allowInputs = true;
		arrowRight.allowInputs = true;
		buttonBack.allowInputs = true;
		buttonNext.allowInputs = true;
	}
	
	// ===================
	void _disableButtons () {
		buttonBack.allowInputs = false;
		buttonNext.allowInputs = false;
		arrowLeft.allowInputs = false;
		arrowRight.allowInputs = false;
	}
	
	// ===================
	void _updateCurrTrackInfo () {
		// On renew, saved statuses are ignored: only the first playable track (1 on Easy, 0
		// otherwise) is New, and later ones are Locked. For example, Easy with trackID 2 gives
		// Locked.
		if (GameSaveData.Instance().IsRenew()) {
			int minID = gameLevel == TheGame.GameLevel_Easy ? 1 : 0;
			if (trackID <= minID) {
				trackStatus = (int)TheGame.Level_Status.New;
			}
			else {
				trackStatus = (int)TheGame.Level_Status.Locked;
			}
		}
		else {
			trackStatus = GameSaveData.Instance().GetTrackStatus (trackID);
		}
		
		if (trackStatus == (int)TheGame.Level_Status.New) {
			newPostNote.SetActive (true);
		}
		else {
			newPostNote.SetActive (false);
		}
		
		// times;
		if (textBestTimes) {
			textBestTimes.text = string.Empty;
			
			if (GameSaveData.Instance().IsRenew()) {
				textBestTimes.text += "--:--:--";
				textBestTimes.text += "\n\n";
				textBestTimes.text += "--:--:--";
			}
			else {
				ScoresManager._score s = ScoresManager.Instance().GetScore (TheGame.GameMode_Champ, gameLevel, trackID);
				// The best lap is the smallest of the three stored lap times.
				float bestLap = s._time1;
				if (s._time2 < bestLap) {
					bestLap = s._time2;
				}
				if (s._time3 < bestLap) {
					bestLap = s._time3;
				}
				// Times are stored in seconds and converted through milliseconds.
				TimeSpan ts = TimeSpan.FromMilliseconds (bestLap*1000f);
				TimeSpan tf = TimeSpan.FromMilliseconds (s._timeTotal*1000f);
				// Times show only when the total exceeds 10 seconds; a zero total falls through to
				// the dashes.
				if (tf.TotalSeconds > 10f) {
					textBestTimes.text += string.Format("{0:00}:", ts.Minutes);
					textBestTimes.text += string.Format("{0:00}:", ts.Seconds);
					// Milliseconds / 10 gives hundredths, so 83.456 s prints as 01:23:45.
					textBestTimes.text += string.Format("{0:00}",  ts.Milliseconds / 10);
					textBestTimes.text += "\n\n";
					textBestTimes.text += string.Format("{0:00}:", tf.Minutes);
					textBestTimes.text += string.Format("{0:00}:", tf.Seconds);
					textBestTimes.text += string.Format("{0:00}",  tf.Milliseconds / 10);
				}
				else {
					textBestTimes.text += "--:--:--";
					textBestTimes.text += "\n\n";
					textBestTimes.text += "--:--:--";
				}
			}
		}
	}
	
	// ===================
	void ChampTrackLeftButton_Tap (Component sender) {
		// Clamps at minID. For example, Easy with trackID 2 steps to 1, which equals minID, so
		// isMin becomes true.
		trackID--;
		isMax = false;
		int minID = gameLevel == TheGame.GameLevel_Easy ? 1 : 0;
		if (trackID <= minID) {
			if (!isMin) {
				isMin = true;
			}
			trackID = minID;
		}
		_updateCurrTrackInfo ();
		_refreshArrowsColor ();
		_refreshTrackDetails ();
		_refreshTrackIcon ();
	}
	
	// ===================
	void ChampTrackRightButton_Tap (Component sender) {
		// Clamps at the last index. With trackCount 5, a tap from 4 gives 5, which is clamped back
		// to 4 with isMax true.
		trackID++;
		isMin = false;
		if (trackID >= (trackCount-1)) {
			if (!isMax) {
				isMax = true;
			}
			trackID = (trackCount-1);
		}
		_updateCurrTrackInfo ();
		_refreshArrowsColor ();
		_refreshTrackDetails ();
		_refreshTrackIcon ();
	}
	
	// ===================
	void ChampTrackBackButton_Tap (Component sender) {
		// Clearing the track in TheGame makes Update route back to the start menu instead of car
		// select.
		trackID = -1; // no track selected;
		TheGame.Instance.SetTrack (trackID);
		stateEnd = true;
		smallDelay = 0.5f;
		_disableButtons ();
	}
	
	// ===================
	void ChampTrackNextButton_Tap (Component sender) {
		TheGame.Instance.SetTrack (trackID);  
		stateEnd = true;
		smallDelay = 0.5f;
		_disableButtons ();
	}
	
	//===================0
	void Awake () {
	}
	
	//===================0
	void Start () {
		stateEnd = false;
		
		// Renew starts from TheGame's level and the first playable track; otherwise the saved
		// level and TheGame's current track are used.
		if (GameSaveData.Instance().IsRenew()) {
			gameLevel = TheGame.Instance.GetChampLevel();
			trackID = gameLevel == TheGame.GameLevel_Easy ? 1 : 0;
		}
		else {
			gameLevel = GameSaveData.Instance().GetChampLevel();
			trackID = TheGame.Instance.GetTrackID();
		}
		
		// track limit;
		trackCount = TheGame.Instance.GetTrackDataCount (gameLevel);
		int minID = gameLevel == TheGame.GameLevel_Easy ? 1 : 0;
		// For example, with trackCount 5 and a stored trackID of 7, trackID becomes 4 and isMax is
		// true.
		if (trackID < minID) {
			trackID = minID;
		}
		if (trackID >= trackCount) {
			trackID = (trackCount - 1);
		}
		
		isMin = (trackID <= minID);
		isMax = (trackID >= (trackCount-1)); 
		
		_updateCurrTrackInfo ();
		_refreshArrowsColor ();
		_refreshTrackDetails ();
		_refreshTrackIcon ();
		
		// menus;
		if (TheGame.Instance.GetTrackID () > -1 &&
			TheGame.Instance.GetCarID() > -1) {
			// When both a track and a car are already set, the loading cover fades out and buttons
			// stay locked until OnLoadingOutEnded.
			LoadingFader.Instance.StartFadeOut();
			HudEventsManager.Instance.AddListener (this, "OnLoadingOutEnded");
		}
		else {
			// Otherwise the cover is dropped at once and input is allowed immediately.
			LoadingFader.Instance.HideAll();
			_enableButtons ();
		}
		AudioManager.Instance.PlayTitle ("Menu"); // after fader;
		
		// Each tap handler is registered with HudEventsManager under its own method name.
		HudEventsManager.Instance.AddListener (this, "ChampTrackLeftButton_Tap");
		HudEventsManager.Instance.AddListener (this, "ChampTrackRightButton_Tap");
		HudEventsManager.Instance.AddListener (this, "ChampTrackBackButton_Tap");
		HudEventsManager.Instance.AddListener (this, "ChampTrackNextButton_Tap");
	}
	
	//===================0
	void Update () {
		if (stateEnd) {
			smallDelay -= Time.deltaTime;
			if (smallDelay < 0) {
				// A non-negative track goes on to car select; -1 from Back also clears the car
				// before returning to the start menu.
				if (trackID >= 0) {
					StateManager.Instance.Goto ("ChampionCarSelect", "loading", false);
				}
				else {
					TheGame.Instance.SetTrack (-1);
					TheGame.Instance.SetCar (-1);
					StateManager.Instance.Goto ("ChampionStartMenu", "loading", false);
				}
				// Destroying this component stops further Update calls, so the transition fires
				// once.
				Destroy (this);
			}
		}
		else {
			DebugText.Instance.print ("curr. track : " + trackID.ToString ());
		}
	}
	
	// ===================
	void OnLoadingOutEnded (Component sender) {
		// Input unlocks only after the fade-out that Start began has ended.
		_enableButtons ();
	}
}
