/*
 * Runs the championship start menu. Start checks for a save, fills the Continue panel from the
 * saved level and track, shows the level label, may open a tutorial overlay, and registers tap
 * handlers. New, Continue and Back set decision and stateEnd, and Update waits half a second
 * before going to the track screen or back to game selection. When a save exists, New first asks
 * for confirmation in a message box whose reply arrives in OnMessageBoxButtonTapped. The Level
 * button cycles champLevel through the levels that the unlock bits allow. Input stays locked until
 * the fader, the unlock popup or the tutorial overlay has finished.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChampionStartMenu : MonoBehaviour {
	// ===================
	// public;
	public ButtonBasic 			buttonNew;
	public ButtonBasic 			buttonContinue;
	public ButtonBasic 			buttonBack;
	
	public ButtonBasic 			buttonLevel;
	
	public GameObject			textContTitle;
	public TextMesh 			textChampLevel;
	public TextMesh 			textContLevel;
	public TextMesh 			textContInfo;
	
	public GameObject           finishNote;
	
	/// <summary>
	/// Every entry is hidden in Start.
	/// </summary>
	public List<GameObject>		tutorIndexList;

	// ===================
	// private;
	private GameObject			tutorEx;
	private GameObject			tutorIndexCurr;
	private GameObject			tutorIndicator;
	
	/// <summary>
	/// While true, Back, Continue and Level taps return early and _enableButtons unlocks only New;
	/// _checkTutorial resets it to false.
	/// </summary>
	private bool 				tutorActive;
	private bool				stateEnd;
	/// <summary>
	/// True when the save data is not fresh. It decides whether New asks for confirmation and
	/// whether Continue is usable.
	/// </summary>
	private bool				hasSave;
	private float				smallDelay;
	/// <summary>
	/// The level a new game starts on. It begins at the saved level and is changed by the Level
	/// button.
	/// </summary>
	private int					champLevel;
	private int	 				decision; // 0:back, 1:new, 2:contin;
	
	/// <summary>
	/// Created on first need by _createMsgBox and reused afterwards.
	/// </summary>
	private UIMessageBox		msgBox;
	private UIUnlockBox			unlockBox;
	
	// ===================
	void _createMsgBox () {
		// Returning early keeps a single box alive across repeated New taps.
		if (msgBox) {
			return;
		}
		GameObject o = Resources.Load ("Prefabs/UI/UIMessageBox") as GameObject;
		if (o) {
			GameObject s = Instantiate (o) as GameObject;
			if (s) {
				msgBox = s.GetComponent (typeof(UIMessageBox)) as UIMessageBox;
				if (msgBox) {
					// Style 2 is applied, and the box stays hidden until New shows it.
					msgBox.SetStyle (2);
					msgBox.Show (false);
				}
			}
		}
	}
	
	// ===================
	void _enableButtons () {
		if (tutorActive) {
			buttonNew.allowInputs = true;
			return;
		}
		
		buttonBack.allowInputs = true;
		buttonNew.allowInputs = true;
		buttonContinue.allowInputs = true;
		buttonLevel.allowInputs = true;
	}
	
	// ===================
	void _disableButtons () {
		buttonBack.allowInputs = false;
		buttonNew.allowInputs = false;
		buttonContinue.allowInputs = false;
		buttonLevel.allowInputs = false;
	}
	
	// ===================
	void OnMessageBoxButtonTapped (Component sender) {
		// A box decision of 1 is the OK answer; anything else counts as cancel.
		UIMessageBox box = sender as UIMessageBox;
		if (box) {
			// OK;
			if (box.decision == 1) {
				// Setting renew makes ChampTrackInfo start from the first playable track and treat
				// later tracks as Locked instead of reading saved statuses.
				if (hasSave) {
					GameSaveData.Instance().SetRenew (true);
				}
				
				TheGame.Instance.SetChampLevel (champLevel);
				
				decision = 1; // new;
				stateEnd = true;
				smallDelay = 0.5f;
				_disableButtons ();
			}
			// cancel;
			else {
				// Cancel keeps the menu open and gives input back.
				stateEnd = false;
				smallDelay = 0.5f;
				_enableButtons ();
			}
		}
	}
	
	// ===================
	void ChampButtonBack_Tap (Component sender) {
		if (tutorActive) {
			return;
		}
		decision = 0; // back;
		stateEnd = true;
		smallDelay = 0.5f;
		_disableButtons ();
	}
	
	// ===================
	void ChampButtonNew_Tap (Component sender) {
		// tutorial;
		if (TheGame.Instance.IsTutorActive()) {
			// During the tutorial, only the B07 step accepts New; that step advances the tutorial
			// and then carries on as a normal tap.
			if (TheGame.Instance.GetTutorID() != (int)TutorialEnums.TTBase.B07_GoChampNew) {
				return;
			}
			else {
				TheGame.Instance.GoNextTutor ();
			}
		}
		
		_disableButtons ();
		// With a save, the player must confirm first. Without one, the game starts at once and the
		// chosen level is also written to the save.
		if (hasSave) {
			if (null == msgBox) {
				_createMsgBox ();
			}
			msgBox.Show (true);
			string msg = "Start a new game\n";
			msg += "(existing game will lost)\n";
			msg += "Are you sure ?";
			msgBox.SetContent (msg);
			HudEventsManager.Instance.AddListener (this, "OnMessageBoxButtonTapped");
		}
		else {
			decision = 1; // new;
			stateEnd = true;
			smallDelay = 0.5f;
			TheGame.Instance.SetChampLevel (champLevel);
			GameSaveData.Instance().SetChampLevel (champLevel);
		}
	}
	
	// ===================
	void ChampButtonContinue_Tap (Component sender) {
		if (tutorActive) {
			return;
		}
		
		_disableButtons ();
		if (hasSave) {
			// Continue uses the saved level, not the one currently shown on the Level button.
			int lvl = GameSaveData.Instance().GetChampLevel ();
			TheGame.Instance.SetChampLevel (lvl);
			
			decision = 2; // resume;
			stateEnd = true;
			smallDelay = 0.5f;
		}
	}
	
	// ===================
	void ChampButtonLevel_Tap (Component sender) {
		if (tutorActive) {
			return;
		}
		
		// Steps to the next level id and wraps to Easy once past the highest allowed level. With
		// no unlocks the highest is Normal. The Extreme bit allows Extra, or Super if Extra has no
		// tracks; the Super bit allows Super, or Hard; the Hard bit allows Hard, or Normal. The
		// highest bit is tested first. For example, with no unlocks, Normal + 1 wraps to Easy.
		int level = champLevel + 1;		
		int unlocks = GameSaveData.Instance().GetUnlocks ();
		
		if (unlocks == 0) {
			if (level > TheGame.GameLevel_Normal) {
				level = TheGame.GameLevel_Easy;
			}
		}
		else {
			if ((unlocks & TheGame.Unlock_ExtremeMode) > 0) {
				if (TheGame.Instance.GetTrackDataCount (TheGame.GameLevel_Extra) > 0) {
					if (level > TheGame.GameLevel_Extra) {
						level = TheGame.GameLevel_Easy;
					}
				}
				else {
					if (level > TheGame.GameLevel_Super) {
						level = TheGame.GameLevel_Easy;
					}
				}
			}
			else if ((unlocks & TheGame.Unlock_SuperMode) > 0) {
				if (TheGame.Instance.GetTrackDataCount (TheGame.GameLevel_Super) > 0) {
					if (level > TheGame.GameLevel_Super) {
						level = TheGame.GameLevel_Easy;
					}
				}
				else {
					if (level > TheGame.GameLevel_Hard) {
						level = TheGame.GameLevel_Easy;
					}
				}
			}
			else if ((unlocks & TheGame.Unlock_HardMode) > 0) {
				if (TheGame.Instance.GetTrackDataCount (TheGame.GameLevel_Hard) > 0) {
					if (level > TheGame.GameLevel_Hard) {
						level = TheGame.GameLevel_Easy;
					}
				}
				else {
					if (level > TheGame.GameLevel_Normal) {
						level = TheGame.GameLevel_Easy;
					}
				}
			}
		}
		
		champLevel = level;
		// Level ids without a case leave the label unchanged.
		switch (champLevel) {
			case TheGame.GameLevel_Easy:
				textChampLevel.text = "EASY";
				break;
			case TheGame.GameLevel_Normal:
				textChampLevel.text = "NORMAL";
				break;
			case TheGame.GameLevel_Hard:
				textChampLevel.text = "HARD";
				break;
			case TheGame.GameLevel_Super:
				textChampLevel.text = "SUPER";
				break;
			case TheGame.GameLevel_Extra:
				textChampLevel.text = "EXTRA";
				break;
		}
	}
	
	// ===================
	void OnTutorExEnded (Component sender) {
		// Once the overlay ends, the menu becomes usable.
		_checkTutorial ();
		_enableButtons ();
	}
	
	// ===================
	void _showTutorEx () {
		// disable all buttons;
		_disableButtons ();
		
		// Tutorial ids are bit flags. The overlay shows only while the E05 bit is clear, and
		// SetTutorExID records it so the overlay is not shown again.
		int tutor = TheGame.Instance.GetTutorExID();
		if ((tutor & (int)TutorialEnums.TTEx.E05_ShowChampNew) == 0) {
			// create tutorial overlay;
			if (null == tutorEx) {
				// The overlay prefab is instantiated once and reused if this runs again.
				GameObject o = Resources.Load ("Prefabs/UI/TutorialExOverlay") as GameObject;
				tutorEx = Instantiate (o) as GameObject;
			}
			TutorialExOverlay t = tutorEx.GetComponent <TutorialExOverlay> ();
			if (t) {
				t.Show (TutorialEnums.TTEx.E05_ShowChampNew);
				TheGame.Instance.SetTutorExID((int)TutorialEnums.TTEx.E05_ShowChampNew);
				HudEventsManager.Instance.AddListener (this, "OnTutorExEnded");
			}
		}
		else {
			// When the overlay was already seen, the menu is unlocked directly.
			_checkTutorial ();
			_enableButtons ();
		}
	}
	
	// ===================
	void _checkTutorial () {
		tutorActive = false;
	}
	
	//================
	void Awake () {
	}
	
	//================
	void Start () {
		// finish note;
		if (finishNote) {
			finishNote.SetActive (false);
		}
		
		// Any save that is not fresh counts as a save to continue.
		hasSave = !(GameSaveData.Instance().IsFreshNew());
		// Cleared here; Update sets it to true only for a new game.
		TheGame.Instance.SetChampNewGame (false);
		
		champLevel = GameSaveData.Instance().GetChampLevel ();
		
		// menu;
		if (!hasSave) {
			// With no save, Continue is disabled and its texts are dimmed to half alpha.
			buttonContinue.SetMaterial ("Materials/UI/ui_champion_continue_off");
			buttonContinue.SetEnable (false);
			textContInfo.text = "NO SAVE";
			textContLevel.text = string.Empty;
			Color c = textContInfo.color;
			c.a = 0.5f;
			textContInfo.color = c;
			if (textContTitle.renderer) {
				c = textContTitle.renderer.material.color;
				c.a = 0.5f;
				textContTitle.renderer.material.color = c;
			}
		}
		else {
			if (textContLevel) {
				if (champLevel == TheGame.GameLevel_Normal) {
					textContLevel.text = "[ NORMAL ]";
				}
				else if (champLevel == TheGame.GameLevel_Hard) {
					textContLevel.text = "[ HARD ]";
				}
				else if (champLevel == TheGame.GameLevel_Super) {
					textContLevel.text = "[ SUPER ]";
				}
				else if (champLevel == TheGame.GameLevel_Extra) {
					textContLevel.text = "[ EXTRA ]";
				}
				else {
					textContLevel.text = "[ EASY ]";
				}
			}
			
			// last played track;
			int track = GameSaveData.Instance().GetChampTrack ();
			// A saved track index at or past the level's track count means every track is done, so
			// Continue is turned off and the finish note appears.
			int trackCount = TheGame.Instance.GetTrackDataCount (champLevel);
			if (track >= trackCount) {
				if (finishNote) {
					finishNote.SetActive (true);
				}
				buttonContinue.SetMaterial ("Materials/UI/ui_champion_continue_off");
				buttonContinue.SetEnable (false);
				textContInfo.text = "FINISHED";
			}
			else {
				// Storing the saved track in TheGame lets ChampTrackInfo open on it when not
				// renewing.
				TheGame.Instance.SetTrack (track);
				buttonContinue.SetMaterial ("Materials/UI/ui_champion_continue");
				buttonContinue.SetEnable (true);
				Color c = textContInfo.color;
				c.a = 1f;
				textContInfo.color = c;
				if (textContTitle.renderer) {
					c = textContTitle.renderer.material.color;
					c.a = 1f;
					textContTitle.renderer.material.color = c;
				}
				string info = string.Empty;
				info += "Rank:" +  GameSaveData.Instance().GetChampRank();
				info += ", Track:";
				
				int champTrack = GameSaveData.Instance().GetChampTrack ();
				// A negative saved track is clamped to 0 for the title lookup only.
				if (champTrack < 0) {
					champTrack = 0;
				}
				TheGame._TrackData trackData = new TheGame._TrackData ();
				TheGame.Instance.GetTrackData (champLevel, champTrack, ref trackData);
				info += trackData.title;
				textContInfo.text = info;
			}
		}
		
		switch (champLevel) {
			case TheGame.GameLevel_Easy:
				textChampLevel.text = "EASY";
				break;
			case TheGame.GameLevel_Normal:
				textChampLevel.text = "NORMAL";
				break;
			case TheGame.GameLevel_Hard:
				textChampLevel.text = "HARD";
				break;
			case TheGame.GameLevel_Super:
				textChampLevel.text = "SUPER";
				break;
			case TheGame.GameLevel_Extra:
				textChampLevel.text = "EXTRA";
				break;
		}
		
		// system;
		stateEnd = false;
		decision = 0;
		// Tutorial indicators start hidden.
		foreach (GameObject o in tutorIndexList) {
			o.SetActive (false);
		}
		
		// tutorial;
		_showTutorEx ();
		
		// !!! finally :: menu, audio;
		AudioManager.Instance.PlayTitle ("Menu");
		
		HudEventsManager.Instance.AddListener (this, "ChampButtonBack_Tap");
		HudEventsManager.Instance.AddListener (this, "ChampButtonNew_Tap");
		HudEventsManager.Instance.AddListener (this, "ChampButtonContinue_Tap");
		HudEventsManager.Instance.AddListener (this, "ChampButtonLevel_Tap");
        if (StateManager.Instance.GetPrevState() == "GameSelection" ||
            StateManager.Instance.GetPrevState() == "ChampionTrackInfo") {
            // if from game selection go back, or from championship track back, no fader;
            LoadingFader.Instance.HideAll();
            _enableButtons ();
        }
        else {
            // Any other previous state fades the cover out, resets track and car, and waits for
            // OnLoadingOutEnded before any button works.
            LoadingFader.Instance.StartFadeOut();
            HudEventsManager.Instance.AddListener (this, "OnLoadingOutEnded");
            TheGame.Instance.SetTrack (-1);  // reset track;
            TheGame.Instance.SetCar (-1);  // reset car;
        }
	}

	// ===================
	void Update () {
		if (stateEnd) {
			smallDelay -= Time.deltaTime;
			if (smallDelay < 0) {
				// Decision 1 and decision 2 both open the track screen and differ only in the
				// new-game flag. Decision 0 clears track and car and returns to game selection.
				if (decision == 1) { // new;
					TheGame.Instance.SetChampNewGame (true);
					StateManager.Instance.Goto ("ChampionTrackInfo", "loading", false);
				}
				else if (decision == 2) { // resume;
					TheGame.Instance.SetChampNewGame (false);
					StateManager.Instance.Goto ("ChampionTrackInfo", "loading", false);
				}
				else {
					TheGame.Instance.SetChampNewGame (false);
					TheGame.Instance.SetTrack (-1);
					TheGame.Instance.SetCar (-1);
					StateManager.Instance.Goto ("GameSelection", "loading", false);
				}
				// Destroying the component stops Update, so the state change runs once.
				Destroy (this);
			}
		}
	}
	
	// ===================
	void OnUIUnlockBoxEnded (Component sender) {
		_enableButtons ();
	}
	
	// ===================
	void _checkUnlockPopup () {
		// A pending unlock is shown once in a popup and then cleared from TheGame. Buttons wait
		// for OnUIUnlockBoxEnded.
		if (TheGame.Instance.HasUnlockData ()) {
			_disableButtons ();
			// create unlock popup;
			GameObject o = Resources.Load ("Prefabs/UI/UIUnlockBox") as GameObject;
			GameObject s = (GameObject)Instantiate (o);
			if (s) {
				unlockBox = s.GetComponent <UIUnlockBox> ();
			}
			TheGame._UnlockData unlockData = TheGame.Instance.GetUnlockData();
			unlockBox.Show ();
			unlockBox.SetContext (unlockData.context);
			TheGame.Instance.ClearUnlockData ();
			HudEventsManager.Instance.AddListener (this, "OnUIUnlockBoxEnded");
		}
		else {
			_enableButtons ();
		}
	}

	// ===================
	void OnLoadingOutEnded (Component sender) {
		// After the fade, the unlock popup check decides when input unlocks.
		_checkUnlockPopup ();
	}
}
