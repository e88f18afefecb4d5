/*
 * Runs the track selection menu. It shows one track of the current difficulty level at a time,
 * with left and right arrows, a level button that cycles through the unlocked classes, and back
 * and next buttons. The fields gameLevel, trackID, trackCount, isMin, isMax, trackStatus and
 * mirrorTrack are shared across the helpers. Every change runs _updateCurrTrackInfo,
 * _refreshArrowsColor, _refreshTrackDetails and _refreshTrackIcon in that order, because each one
 * reads state that the one before it sets. While the tutorial is active, only Next accepts input.
 * Back and Next set a short delay, after which Update leaves for game selection or car selection
 * and destroys this component.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TrackSelection : MonoBehaviour {
	public TextAsset settingText;

	public GameObject trackLayout;
	public GameObject trackDetails;

	public GameObject iconLocked;
	public GameObject newPostNote;
	public GameObject iconRanking;
	public GameObject labelMirror;

	public ButtonBasic arrowLeft;
	public ButtonBasic arrowRight;
	public ButtonBasic buttonBack;
	public ButtonBasic buttonNext;
	public ButtonBasic buttonLevel;
	public TextMesh textGameMode;
	public TextMesh textButtonLevel;
	
	public TextMesh textRankCar;

	public TextMesh textButtonNext;
	public TextMesh textBestTimes;

	public TextMesh textClass;
	public TextMesh textPoints;

	public List<GameObject> tutorIndexList;
	
	GameObject tutorEx;
	GameObject tutorIndexCurr;
	GameObject tutorIndicator;
	
	private Vector3 inputPos;

	private int gameLevel;
	/// <summary>
	/// Clamped to 0..trackCount-1 while browsing. Only the back button writes -1, which tells
	/// Update to return to game selection.
	/// </summary>
	private int trackID;	// current track
	private int trackCount;	// max track to access
	/// <summary>
	/// Status of the shown track, taken from the single mode score table and compared against
	/// TheGame.Level_Status values.
	/// </summary>
	private int trackStatus;
	private int trackClearCarID;

	private bool tutorActive;
	
	private bool stateEnd;
	private bool isMin;
	private bool isMax;
	/// <summary>
	/// Set by _refreshTrackDetails from the scene name and read by _refreshTrackIcon to flip the
	/// layout.
	/// </summary>
	private bool mirrorTrack;
	private float smallDelay;
	
	/// <summary>
	/// Picks the bronze, silver or gold material for the rank icon, using bronze for any other
	/// value, and puts it into every material slot. It then shows the title of the car stored as
	/// having cleared the track, so trackClearCarID must already be set by _updateCurrTrackInfo.
	/// </summary>
	void _changeRankIconMaterial(int rankLevel)
	{
		if(iconRanking.renderer)
		{
			string materialPath = "Materials/UI/ui_champicon_bronze";
			if(rankLevel == (int)TheGame.Level_Status.ChampSilver)
			{
				materialPath = "Materials/UI/ui_champicon_silver";
			}
			else if(rankLevel == (int)TheGame.Level_Status.ChampGold)
			{
				materialPath = "Materials/UI/ui_champicon_gold";
			}
			Material matnew = (Material)Resources.Load(materialPath);
			Material[] mats = new Material[iconRanking.renderer.materials.Length];
			for (int ii = 0; ii < iconRanking.renderer.materials.Length; ii++) 
			{
				mats[ii] = matnew;
			}
			iconRanking.renderer.materials = mats;
		}
		TheGame._CarData car_info = TheGame.Instance.GetCarData(trackClearCarID);
		textRankCar.text = car_info.title;
	}
	
	void _refreshArrowsColor()
	{
		if(arrowLeft && arrowRight)
		{
			// refresh min & max
			if(isMin)
			{
				arrowLeft.SetEnable(false);
			}
			else
			{
				arrowLeft.SetEnable(true);
			}

			if(isMax)
			{ 				
				arrowRight.SetEnable(false);
			}
			else
			{
				arrowRight.SetEnable(true);
			}

			if(newPostNote)
			{
				newPostNote.SetActive(false);
			}

			if(iconRanking)
			{
				iconRanking.SetActive(false);
			}

			// The lock icon, the rank text and the Next button are updated only when iconLocked is
			// assigned.
			if(iconLocked)
			{
				// The rank car name is cleared on every refresh and filled again only when a
				// champion rank is shown.
				textRankCar.text = string.Empty;
				
				// Relies on the order of the status values: above Locked the track is playable,
				// New shows the new note, and above Finished one of the champion ranks applies.
				if(trackStatus > (int)TheGame.Level_Status.Locked)
				{
					if( trackStatus == (int)TheGame.Level_Status.New)
					{
						if(newPostNote)
						{
							newPostNote.SetActive(true);
						}
					}
					else if ( trackStatus > (int)TheGame.Level_Status.Finished)
					{
						iconRanking.SetActive(true);

						if (trackStatus == (int)TheGame.Level_Status.ChampBronze)
						{
							// BRONZE !
							_changeRankIconMaterial((int)TheGame.Level_Status.ChampBronze);
						}
						else if (trackStatus == (int)TheGame.Level_Status.ChampSilver)
						{
							// SILVER !
							_changeRankIconMaterial((int)TheGame.Level_Status.ChampSilver);
						}
						else if (trackStatus == (int)TheGame.Level_Status.ChampGold)
						{
							// GOLD !
							_changeRankIconMaterial((int)TheGame.Level_Status.ChampGold);
						}
					}
					iconLocked.SetActive(false);
					buttonNext.SetEnable(true);
					textButtonNext.text = "CAR SELECT";
					Color color_temp = textButtonNext.color;
					color_temp.a = 1.0f;
					textButtonNext.color = color_temp;	
				}
				else
				{
					// A locked track disables Next and dims its label to alpha 0.3.
					iconLocked.SetActive(true);
					buttonNext.SetEnable(false);
					textButtonNext.text = "LOCKED";	
					Color color_temp = textButtonNext.color;
					color_temp.a = 0.3f;
					textButtonNext.color = color_temp;
				}	
			}
		}
	}
	
	void _refreshTrackIcon()
	{
		if(trackLayout)
		{
			if(trackLayout.renderer)
			{
				TheGame._TrackData pTrackData = new TheGame._TrackData();
				TheGame.Instance.GetTrackData( gameLevel, trackID, ref pTrackData);
				string materialPath = "Materials/UI/" + pTrackData.icon;
				
				Material matnew = (Material)Resources.Load(materialPath);
				// If the material is not found, the previous materials stay, so the layout of the
				// track shown before remains visible.
				if(matnew)
				{
					Material[] mats = new Material[trackLayout.renderer.materials.Length];
					for (int ii = 0; ii < trackLayout.renderer.materials.Length; ii++) 
					{
						mats[ii] = matnew;
					}
					trackLayout.renderer.materials = mats;
				}
			}
			
			Vector3 vscale = trackLayout.transform.localScale;

			// Mirroring negates the y scale, and the sign checks keep repeated calls stable: y of
			// 1 becomes -1 once, stays -1 on the next call, and returns to 1 when mirroring is
			// off.
			if(mirrorTrack)
			{
				if(vscale.y > 0)
					vscale.y *= -1.0f;
			}
			else
			{
				if(vscale.y < 0)
					vscale.y *= -1.0f;
			}
			trackLayout.transform.localScale = vscale;
		}
	}
	
	void _refreshTrackDetails()
	{
		if(trackDetails && trackDetails.renderer)
		{
			TheGame._TrackData pTrackData = new TheGame._TrackData();
			TheGame.Instance.GetTrackData( gameLevel, trackID, ref pTrackData);
			// mirrorTrack is recomputed only when trackDetails and its renderer exist; otherwise
			// it keeps its previous value.
			mirrorTrack = false;
			// Scene names ending in _m are treated as mirrored tracks.
			if(pTrackData.scene.EndsWith("_m"))
			{
				mirrorTrack = true;
			}

			string materialPath = "Materials/UI/" + pTrackData.details;
			
			Material matnew = (Material)Resources.Load(materialPath);
			if(matnew)
			{
				Material[] mats = new Material[trackDetails.renderer.materials.Length];
				for (int ii = 0; ii < trackDetails.renderer.materials.Length; ii++) 
				{
					mats[ii] = matnew;
				}
				trackDetails.renderer.materials = mats;
			}
		}

		if(mirrorTrack)
		{
			labelMirror.SetActive(true);
		}
		else
		{
			labelMirror.SetActive(false);
		}
	}

	
	void _enableButtons()
	{
		// During the tutorial only Next is opened, so the arrows, the back button and the level
		// button stay locked.
		if(tutorActive)
		{
			buttonNext.allowInputs = true;
		}
		else
		{
			arrowLeft.allowInputs = true;
			arrowRight.allowInputs = true;
			buttonBack.allowInputs = true;
			buttonNext.allowInputs = true;
			buttonLevel.allowInputs = true;
		}
	}
	
	void _disableButtons()
	{
		arrowLeft.allowInputs = false;
		arrowRight.allowInputs = false;
		buttonBack.allowInputs = false;
		buttonNext.allowInputs = false;
		buttonLevel.allowInputs = false;
	}
	
	void _updateCurrTrackInfo()
	{
		// Track info, status and times are refreshed only in single mode; in other modes the
		// previous values stay.
		if(TheGame.Instance.GetMode() == TheGame.GameMode_Single)
		{
			ScoresManager._stage pCupScores;
			if(gameLevel == TheGame.GameLevel_Normal)
			{
				pCupScores = ScoresManager.Instance().SingleNormal;
			}
			else if(gameLevel == TheGame.GameLevel_Hard)
			{
				pCupScores = ScoresManager.Instance().SingleHard;
			}
			else if(gameLevel == TheGame.GameLevel_Super)
			{
				pCupScores = ScoresManager.Instance().SingleSuper;
			}
			else if(gameLevel == TheGame.GameLevel_Extra)
			{
				pCupScores = ScoresManager.Instance().SingleExtra;
			}
			else
			{
				// Any level not matched above reads the Easy score table.
				pCupScores = ScoresManager.Instance().SingleEasy;
			}
			
			///////////////////////////////
			    // INFO //
			///////////////////////////////
			trackStatus = pCupScores.scores[trackID]._status;
			trackClearCarID = pCupScores.scores[trackID]._carID;

			TheGame._TrackData pTrackData = new TheGame._TrackData();
			if(TheGame.Instance.GetTrackData( gameLevel, trackID, ref pTrackData))
			{
				if(pTrackData.scene.Contains(TheGame.KSceneNameNormal))
				{
					textClass.text = "CLASS 2";
				}
				else if (pTrackData.scene.Contains(TheGame.KSceneNameHard))
				{
					textClass.text = "CLASS 3";
				}
				else if (pTrackData.scene.Contains(TheGame.KSceneNameSuper))
				{
					// Super scenes get the same CLASS 3 label as Hard scenes, and anything
					// unmatched gets CLASS 1.
					textClass.text = "CLASS 3";
				}
				else
				{
					textClass.text = "CLASS 1";
				}

				ScoresManager._score pBest = pCupScores.scores[trackID];
				textPoints.text = "Track RP : " + pBest._coins.ToString();
			}
			
			if(textBestTimes)
			{
				textBestTimes.text = string.Empty;
				ScoresManager._score pBest = pCupScores.scores[trackID];

				// [best solo lap]
				float timeBest = pBest._time1;
				// The best lap is the smallest of the three recorded lap times.
				if ( pBest._time2 < timeBest ) {
					timeBest = pBest._time2;
				}
				if ( pBest._time3 < timeBest ) {
					timeBest = pBest._time3;
				}
				TimeSpan BestTime = TimeSpan.FromMilliseconds(timeBest*1000);
				TimeSpan TimeTotal = TimeSpan.FromMilliseconds(pBest._timeTotal*1000);
				// A total time of 10 s or less is treated as no record and shown as dashes.
				if(TimeTotal.TotalSeconds > 10)
				{
					textBestTimes.text += BestTime.Minutes.ToString("00")+":";
					textBestTimes.text += BestTime.Seconds.ToString("00")+":";
					// Times print as minutes:seconds:hundredths, so 83.456 s gives 01:23:45; whole
					// hours are not shown.
					textBestTimes.text += (BestTime.Milliseconds / 10).ToString("00");
					
					textBestTimes.text += "\n\n";
					
					textBestTimes.text += TimeTotal.Minutes.ToString("00")+":";
					textBestTimes.text += TimeTotal.Seconds.ToString("00")+":";
					textBestTimes.text += (TimeTotal.Milliseconds / 10).ToString("00");
				}
				else
				{
					textBestTimes.text += "--:--:--";
					
					textBestTimes.text += "\n\n";
					
					textBestTimes.text += "--:--:--";
				}
			}
		}
	}
	
	void TrackLeftButton_Tap(Component sender)
	{
		if(tutorActive)
			return;
		
		trackID --;
		isMax = false;
		int minID = 0;
		// Reaching index 0 sets isMin, which disables the left arrow. Moving left always clears
		// isMax.
		if(trackID <= minID)
		{
			if(!isMin)
			{
				isMin = true;
			}
			trackID = minID;
		}
		_updateCurrTrackInfo();
		_refreshArrowsColor();
		_refreshTrackDetails();
		_refreshTrackIcon();
	}
	
	void TrackRightButton_Tap(Component sender)
	{
		if(tutorActive)
			return;
		
		trackID ++;
		isMin = false;
		// With 5 tracks, moving from 3 to 4 reaches trackCount - 1, sets isMax and disables the
		// right arrow.
		if (trackID >= (trackCount - 1) )
		{
			if(!isMax)
			{
				isMax = true;
			}
			trackID = (trackCount - 1);
		}
		_updateCurrTrackInfo();
		_refreshArrowsColor();
		_refreshTrackDetails();
		_refreshTrackIcon();
	}
	
	void TrackBackButton_Tap(Component sender)
	{
		if(tutorActive)
		{
			return;
		}
		// -1 tells Update to go back to game selection instead of moving on to car selection.
		trackID = -1;
		stateEnd = true;
		smallDelay = 0.5f;
		_disableButtons();
	}
	
	void TrackNextButton_Tap(Component sender)
	{
		if(tutorActive)
		{
			// In the tutorial, Next works only at the B03_GoTutorTrack step, and it advances the
			// tutorial before the track is chosen.
			if(TheGame.Instance.GetTutorID() != (int)TutorialEnums.TTBase.B03_GoTutorTrack)
			{
				return;
			}
			TheGame.Instance.GoNextTutor();
		}
		
		TheGame.Instance.SetTrack(trackID);
		stateEnd = true;
		smallDelay = 0.5f;
		_disableButtons();
	}

	void TrackButtonLevel_Tap(Component sender)
	{
		if(tutorActive)
			return;
	
		// Moves to the next level and wraps to Easy past the highest allowed one. The cap comes
		// from the unlock bits, checked from Extreme down to Hard, and drops by one level when the
		// highest unlocked level has no tracks. For example, with only the hard unlock and hard
		// tracks present the order is Easy, Normal, Hard, Easy; with no unlocks it is Easy,
		// Normal, Easy.
		int nLevel = gameLevel + 1;
		
		// unlocks
		int nUnlock = GameSaveData.Instance().GetUnlocks();
		
		if (nUnlock == 0)
		{
			if(nLevel > TheGame.GameLevel_Normal)
			{
				nLevel = TheGame.GameLevel_Easy;
			}
		}
		else if((nUnlock & (TheGame.Unlock_ExtremeMode)) > 0 )
		{
			if(TheGame.Instance.GetTrackDataCount(TheGame.GameLevel_Extra) > 0)
			{
				if(nLevel > TheGame.GameLevel_Extra)
				{
					nLevel = TheGame.GameLevel_Easy;
				}
			}
			else
			{
				if(nLevel > TheGame.GameLevel_Super)
				{
					nLevel = TheGame.GameLevel_Easy;
				}
			}
		}
		else if((nUnlock & (TheGame.Unlock_SuperMode)) > 0 )
		{
			if(TheGame.Instance.GetTrackDataCount(TheGame.GameLevel_Super) > 0)
			{
				if(nLevel > TheGame.GameLevel_Super)
				{
					nLevel = TheGame.GameLevel_Easy;
				}
			}
			else
			{
				if(nLevel > TheGame.GameLevel_Hard)
				{
					nLevel = TheGame.GameLevel_Easy;
				}
			}
		}
		else if((nUnlock & (TheGame.Unlock_HardMode)) > 0 )
		{
			if(TheGame.Instance.GetTrackDataCount(TheGame.GameLevel_Hard) > 0)
			{
				if(nLevel > TheGame.GameLevel_Hard)
				{
					nLevel = TheGame.GameLevel_Easy;
				}
			}
			else
			{
				if(nLevel > TheGame.GameLevel_Normal)
				{
					nLevel = TheGame.GameLevel_Easy;
				}
			}
		}
		// The choice is also written to TheGame, so other screens see the new level.
		gameLevel = nLevel;
		TheGame.Instance.SetLevel(gameLevel);
		switch(nLevel)
		{
		case TheGame.GameLevel_Easy:
			textButtonLevel.text = TheGame.KClassEasyName;
			break;
		case TheGame.GameLevel_Normal:
			textButtonLevel.text = TheGame.KClassNormalName;
			break;
		case TheGame.GameLevel_Hard:
			textButtonLevel.text = TheGame.KClassHardName;
			break;
		case TheGame.GameLevel_Super:
			textButtonLevel.text = TheGame.KClassSuperName;
			break;
		case TheGame.GameLevel_Extra:
			textButtonLevel.text = TheGame.KClassExtraName;
			break;
		}
		
		// A level change starts again at the first track with the left arrow disabled.
		trackID = 0;
		isMin = true;
		isMax = false;
		
		trackCount = TheGame.Instance.GetTrackDataCount(nLevel);
		trackStatus = 0;
		
		_updateCurrTrackInfo();
		_refreshArrowsColor();
		_refreshTrackDetails();
		_refreshTrackIcon();
	}
	
	/// <summary>
	/// Called when the tutorial overlay ends; the buttons stay disabled from _showTutorEx until
	/// then.
	/// </summary>
	void OnTutorExEnded(Component sender)
	{
		_checkTutorial();
		_enableButtons();
	}
	
	void _showTutorEx()
	{
		_disableButtons();
		int nTutorExID = TheGame.Instance.GetTutorExID();
		// The E01_ShowTrackSelect bit of the tutorial ex ID records whether the overlay was shown.
		// It is set right after showing, so the overlay appears only once.
		if((nTutorExID & (int)TutorialEnums.TTEx.E01_ShowTrackSelect) == 0)
		{
			// The overlay instance is kept in tutorEx and reused on later calls.
			if(null == tutorEx)
			{
				GameObject gui_tutor_ex_Prefab = (GameObject)Resources.Load("Prefabs/UI/TutorialExOverlay");
				tutorEx = (GameObject) Instantiate(gui_tutor_ex_Prefab);
			}

			TutorialExOverlay tutor = tutorEx.GetComponent<TutorialExOverlay>();
			if(tutor)
			{
				tutor.Show(TutorialEnums.TTEx.E01_ShowTrackSelect);
				TheGame.Instance.SetTutorExID((int)TutorialEnums.TTEx.E01_ShowTrackSelect);

				HudEventsManager.Instance.AddListener(this, "OnTutorExEnded");
			}
		}
		else
		{
			// show manually
			_checkTutorial();
			_enableButtons();
		}
	}
	
	void _checkTutorial()
	{
		tutorActive = false;
		if(TheGame.Instance.IsTutorActive())
		{
			// At the B03_GoTutorTrack step, only the object named B03_GoTutorTrack is kept and the
			// others are hidden.
			if(TheGame.Instance.GetTutorID() == (int)TutorialEnums.TTBase.B03_GoTutorTrack)
			{
				foreach(GameObject nextObj in tutorIndexList)
				{
					if(nextObj.name == "B03_GoTutorTrack")
					{
						tutorIndexCurr = nextObj;
					}
					else
					{
						nextObj.SetActive(false);
					}
				}
			}
			
			// tutorActive becomes true only when a marker object is set, and the indicator prefab
			// is parented to that marker at zero offset.
			if(tutorIndexCurr)
			{
				tutorIndexCurr.SetActive(true);
				
				GameObject prefabTutorIndicator = (GameObject)Resources.Load("Prefabs/UI/TutorialIndicator");
				tutorIndicator = (GameObject)GameObject.Instantiate(prefabTutorIndicator);
				tutorIndicator.transform.parent = tutorIndexCurr.transform;
				tutorIndicator.transform.localPosition = Vector3.zero;
				tutorIndicator.transform.localRotation = Quaternion.identity;
				
				tutorActive = true;
			}
		}
		else
		{
			foreach(GameObject nextObj in tutorIndexList)
			{
				nextObj.SetActive(false);
			}
		}
	}
	
	void Start()
	{
		gameLevel = TheGame.Instance.GetLevel();
		trackCount = TheGame.Instance.GetTrackDataCount(gameLevel);
		
		stateEnd = false;
		
		trackStatus = 0;
		
		int minID = 0;
		
		trackID = TheGame.Instance.GetTrackID();
		// The stored track ID is clamped into 0..trackCount-1, so a stored -1 becomes 0.
		if(trackID < minID)
		{
			trackID = minID;
		}
		if( trackID >= trackCount )
		{
			trackID = trackCount - 1;
		}
		isMin = (trackID <= minID);
		isMax = (trackID >= (trackCount - 1) );

		_updateCurrTrackInfo();
		_refreshArrowsColor();
		_refreshTrackDetails();
		_refreshTrackIcon();
		
		switch(gameLevel)
		{
		case TheGame.GameLevel_Easy:
			textButtonLevel.text = TheGame.KClassEasyName;
			break;
		case TheGame.GameLevel_Normal:
			textButtonLevel.text = TheGame.KClassNormalName;
			break;
		case TheGame.GameLevel_Hard:
			textButtonLevel.text = TheGame.KClassHardName;
			break;
		case TheGame.GameLevel_Super:
			textButtonLevel.text = TheGame.KClassSuperName;
			break;
		case TheGame.GameLevel_Extra:
			textButtonLevel.text = TheGame.KClassExtraName;
			break;
		}

		/////////////////
		// FADE OUT //
		///////////////
		if(StateManager.Instance.GetPrevState() == CONST.States.GameSelection || StateManager.Instance.GetPrevState() == CONST.States.CarSelection)
		{
			// Coming back from game or car selection skips the fade and enables the buttons at
			// once; other entries wait for OnLoadingOutEnded.
			LoadingFader.Instance.HideAll();
			_enableButtons();
		}
		else
		{
			LoadingFader.Instance.StartFadeOut();
			HudEventsManager.Instance.AddListener(this, "OnLoadingOutEnded");
		}
		
		foreach(GameObject nextObj in tutorIndexList)
		{
			nextObj.SetActive(false);
		}
		// Runs after the fade branch, so it can disable the buttons enabled there until the
		// overlay ends.
		_showTutorEx();
		
		// SOUND //
		AudioManager.Instance.PlayTitle("Menu");
		
		// The tap handlers are registered last, after the first refresh has set up the track
		// state.
		HudEventsManager.Instance.AddListener(this, "TrackLeftButton_Tap");
		HudEventsManager.Instance.AddListener(this, "TrackRightButton_Tap");
		HudEventsManager.Instance.AddListener(this, "TrackBackButton_Tap");
		HudEventsManager.Instance.AddListener(this, "TrackNextButton_Tap");
		HudEventsManager.Instance.AddListener(this, "TrackButtonLevel_Tap");
	}
	
	void Update() 
	{ 
		/////////////////////
		// BUTTONS UPDATE //
		///////////////////
		if(stateEnd)
		{
			smallDelay -= Time.deltaTime;
			if(smallDelay < 0.0f)
			{
				// A trackID of -1 from the back button goes to game selection with the track
				// cleared; any other value goes on to car selection with the track that Next set.
				if(trackID >= 0)
				{
					StateManager.Instance.Goto(CONST.States.CarSelection, "loading", false);
				}
				else
				{
					TheGame.Instance.SetTrack(-1);
					StateManager.Instance.Goto(CONST.States.GameSelection, "loading", false);
				}
				// Destroying the component stops Update from issuing the transition again.
				Destroy(this);
			}
			return;
		}
		
		//////////////////////
		// UPDATE SELECT //
		//////////////////
		DebugText.Instance.print("curr. track : " + trackID.ToString());
	}
	
	void OnLoadingOutEnded(Component sender)
	{
		_enableButtons();
	}
}
