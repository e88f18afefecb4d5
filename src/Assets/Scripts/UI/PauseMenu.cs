/*
 * Runs the in-race pause panel. It holds the game config in cfgSet, and each button event cycles
 * one setting, swaps that button's material and may announce the change through HudEventsManager.
 * Start reads the config, sets every button material to match, registers the handlers by name and
 * enables input. Show re-arms or hides the panel. Back and a confirmed Retire disable the buttons
 * and set stateEnd with a short smallDelay, and Update deactivates the object when that delay runs
 * out. goRetire records which of the two closed it, and Update also blinks the title's trailing
 * underscore.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour {
	
	public ButtonBasic  buttonBack;
	public ButtonTrigger buttonRetire;
	public ButtonBasic  buttonControls;
	public ButtonBasic  buttonSensitives;
	public ButtonBasic  buttonSounds;
	public ButtonBasic  buttonMusics;
	public ButtonBasic  buttonCameras;	
	public TextMesh     textTitle;
	public TextMesh     textRetire;
	
	/// <summary>
	/// Event names dispatched through HudEventsManager with this panel as sender.
	/// </summary>
	public const string PauseMenuEnded     = "PauseMenuEnded";
	public const string PauseUseCameraFollow = "PauseUseCameraFollow";
	public const string PauseUseCameraFront  = "PauseUseCameraFront";
	public const string PauseChangedVol    = "PauseChangedVol";
	public const string PauseChangeControl = "PauseChangeControl";
	
	/// <summary>
	/// Title text now shown; it alternates between having and not having the trailing underscore.
	/// </summary>
	private string strTitle = "Race Paused_";
	
	/// <summary>
	/// Config read in Start. Handlers change it and push it with SetConfig, and only the Back
	/// handler also calls SaveConfig.
	/// </summary>
	private TheGame._Config cfgSet;
	
	/// <summary>
	/// Blink timers: the two take turns being positive, and -1 marks the idle one.
	/// </summary>
	private float hideDelay = -1;
	private float showDelay = 0.5f;
	
	/// <summary>
	/// Set only by the confirmed Retire; cleared by Show(true) and by Back.
	/// </summary>
	[HideInInspector]
	public bool goRetire = false;
	
	/// <summary>
	/// Once stateEnd is set, Update counts smallDelay down and deactivates the panel when it goes
	/// negative.
	/// </summary>
	private bool  stateEnd = false;
	private float smallDelay;
	
	void _enableButtons() {
		
		buttonBack.allowInputs     = true;
		buttonRetire.allowInputs   = true;
		buttonControls.allowInputs = true;		
		
		buttonSensitives.allowInputs = true;
		buttonSounds.allowInputs   = true;
		buttonMusics.allowInputs   = true;
		buttonCameras.allowInputs  = true;
	}
	
	/// <summary>
	/// Blocks every button so no further tap lands while the panel is closing.
	/// </summary>
	void _disableButtons() {
		
		buttonBack.allowInputs     = false;
		buttonRetire.allowInputs   = false;
		buttonControls.allowInputs = false;
		buttonSensitives.allowInputs = false;
		buttonSounds.allowInputs   = false;
		buttonMusics.allowInputs   = false;
		buttonCameras.allowInputs  = false;
	}
	
	/// <summary>
	/// Show(true) resets the blink, the Retire label and the end state, then enables input and
	/// activates the panel. Show(false) deactivates at once, without dispatching PauseMenuEnded or
	/// saving the config.
	/// </summary>
	public void Show(bool bEnable) {
		
		if(bEnable) {
			strTitle  = "Race Paused_";
			hideDelay = -1;
			showDelay = 0.5f;			
			textTitle.text = strTitle;
			textRetire.text = "RETIRE";
			
			stateEnd  = false;
			goRetire  = false;
			smallDelay = 0.3f;
			
			_enableButtons();
			
			gameObject.SetActive(bEnable);
		}
		else {
			stateEnd  = true;
			smallDelay = -1;
			
			_disableButtons();
			
			gameObject.SetActive(bEnable);	
		}
	}
	
	/// <summary>
	/// Resume: closes after 0.33 s and clears goRetire, so listeners of PauseMenuEnded treat this
	/// as a resume.
	/// </summary>
	void PauseButtonBack_Tap(Component sender) {
		
		_disableButtons();
		buttonRetire.ResetTrigger();
		
		smallDelay = 0.33f;
		goRetire = false;
		stateEnd  = true;
		
		// The config is applied and saved before the dispatch, so listeners already see the final
		// settings.
		TheGame.Instance.SetConfig(cfgSet);
		TheGame.Instance.SaveConfig();
		HudEventsManager.Instance.Dispatch(this, PauseMenuEnded);     // Notify
	}
	
	/// <summary>
	/// The first tap only changes the label to ask for confirmation; the retire itself happens in
	/// PauseButtonRetire_Trigger.
	/// </summary>
	void PauseButtonRetire_Tap(Component sender) {
		textRetire.text = "RETIRE ?";
	}
	
	/// <summary>
	/// Confirmed retire: closes after 0.5 s with goRetire set. Unlike Back, it neither applies nor
	/// saves cfgSet.
	/// </summary>
	void PauseButtonRetire_Trigger(Component sender) {
		
		_disableButtons();
		
		goRetire = true;
		smallDelay = 0.5f;
		stateEnd  = true;
		
		HudEventsManager.Instance.Dispatch(this, PauseMenuEnded);     // Notify
	}
	
	/// <summary>
	/// Cycles AcceleRotate, then AcceleStatic, then SliderPad, then back to AcceleRotate; any other
	/// value becomes AcceleRotate. Material suffixes _00, _01 and _02 follow that order, as in
	/// Start.
	/// </summary>
	void PauseButtonControls_Tap(Component sender) {
		
		if(cfgSet.controller == TheGame.Control_AcceleRotate) {
			cfgSet.controller = TheGame.Control_AcceleStatic;
			buttonControls.SetMaterial("Materials/UI/ui_options_control_01");
		}
		else if(cfgSet.controller == TheGame.Control_AcceleStatic) {
			cfgSet.controller = TheGame.Control_SliderPad;
			buttonControls.SetMaterial("Materials/UI/ui_options_control_02");
		}
		else {
			cfgSet.controller = TheGame.Control_AcceleRotate;
			buttonControls.SetMaterial("Materials/UI/ui_options_control_00");
		}
		
		TheGame.Instance.SetConfig(cfgSet);		
		HudEventsManager.Instance.Dispatch(this, PauseChangeControl);     // Notify
	}
	
	/// <summary>
	/// Steps the sensitivity up and wraps past Sensitive_High to Sensitive_Low. Only cfgSet changes
	/// here, so the new value reaches SetConfig when Back runs.
	/// </summary>
	void PauseButtonSensitives_Tap(Component sender) {
		
		cfgSet.sensitive ++;
		if(cfgSet.sensitive > TheGame.Sensitive_High) {
			cfgSet.sensitive = TheGame.Sensitive_Low;
		}		
		
		if(cfgSet.sensitive == TheGame.Sensitive_Low) {
			buttonSensitives.SetMaterial("Materials/UI/ui_options_sensitive_00");
		}
		else if(cfgSet.sensitive == TheGame.Sensitive_High) {
			buttonSensitives.SetMaterial("Materials/UI/ui_options_sensitive_02");
		}
		else {
			buttonSensitives.SetMaterial("Materials/UI/ui_options_sensitive_01");	
		}
	}
	
	/// <summary>
	/// Any value other than Follow becomes Follow. The change is announced by event, and cfgSet is
	/// applied later by Back.
	/// </summary>
	void PauseButtonCameras_Tap(Component sender) {
		
		if(cfgSet.camStyle == TheGame.CameraStyle_Follow) {
			cfgSet.camStyle = TheGame.CameraStyle_Front;
			buttonCameras.SetMaterial("Materials/UI/ui_options_camera_02");
			// notify
			HudEventsManager.Instance.Dispatch(this, PauseUseCameraFront);
		}
		else {
			cfgSet.camStyle = TheGame.CameraStyle_Follow;
			buttonCameras.SetMaterial("Materials/UI/ui_options_camera_01");
			// notify
			HudEventsManager.Instance.Dispatch(this, PauseUseCameraFollow);
		}
	}
	
	void PauseButtonSounds_Tap(Component sender) {
		
		cfgSet.volSFX ++;
		if(cfgSet.volSFX > 2) {
			cfgSet.volSFX = 0;
		}
		
		if(cfgSet.volSFX == 0) {
			buttonSounds.SetMaterial("Materials/UI/ui_options_sfx_00");
		}
		else if(cfgSet.volSFX == 1) {
			buttonSounds.SetMaterial("Materials/UI/ui_options_sfx_01");	
		}
		else {
			buttonSounds.SetMaterial("Materials/UI/ui_options_sfx_02");	
		}
		
		// Levels 0 to 2 become volumes by dividing by 3, so level 1 gives 0.333 and level 2 about
		// 0.667.
		float _sfx = (float)cfgSet.volSFX / 3.0f;
		float _bgm = (float)cfgSet.volBGM / 3.0f;
		
		TheGame.Instance.SetConfig(cfgSet);
		AudioManager.Instance.SetVolumn(_sfx, _bgm);
		// Plays a sample clip so the player hears the new effects volume.
		AudioManager.Instance.PlayClip("Audios/SFX/UI/10_alert8", Vector3.zero);
		
		HudEventsManager.Instance.Dispatch(this, PauseChangedVol);     // Notify
	}
	
	/// <summary>
	/// Acts only when music goes from off (_lastVol 0) to on, because level 0 stopped the music.
	/// For Easy to Super, tracks 0–1 get Racing01, track 2 gets Racing02 and track 3 or more gets
	/// Racing03. For Extra, tracks 0–2 get Racing01, 3–4 get Racing02 and 5 or more get Racing03.
	/// </summary>
	void _checkRacingMusic(int _lastVol) {
		
		if(0 < cfgSet.volBGM && _lastVol == 0) {
			
			int _lvl = TheGame.Instance.GetLevel();
			// In championship mode the level comes from the save data instead.
			if(TheGame.Instance.GetMode() == TheGame.GameMode_Champ) {
				_lvl = GameSaveData.Instance().GetChampLevel();
			}
			
			switch(_lvl) {
			
			case TheGame.GameLevel_Easy:
			case TheGame.GameLevel_Normal:
			case TheGame.GameLevel_Hard:
			case TheGame.GameLevel_Super:
				if(TheGame.Instance.GetTrackID() > 2) {
					AudioManager.Instance.PlayTitle("Racing03");
				}
				else
				if(TheGame.Instance.GetTrackID() > 1) {
					AudioManager.Instance.PlayTitle("Racing02");
				}
				else {
					AudioManager.Instance.PlayTitle("Racing01");		
				}
				break;
			
			case TheGame.GameLevel_Extra:
				if(TheGame.Instance.GetTrackID() > 4) {
					AudioManager.Instance.PlayTitle("Racing03");
				}
				else
				if(TheGame.Instance.GetTrackID() > 2) {
					AudioManager.Instance.PlayTitle("Racing02");
				}
				else {
					AudioManager.Instance.PlayTitle("Racing01");		
				}
				break;
			
			default:
				AudioManager.Instance.PlayTitle("Racing01");		
				break;
			}
		}
	}
	
	void PauseButtonMusics_Tap(Component sender) {
		
		// The previous level is kept so an off-to-on change can be detected after wrapping.
		int _tmpVol = cfgSet.volBGM;
		cfgSet.volBGM ++;
		if(cfgSet.volBGM > 2) {
			cfgSet.volBGM = 0;
		}
		
		if(cfgSet.volBGM == 0) {
			buttonMusics.SetMaterial("Materials/UI/ui_options_bgm_00");
			// Level 0 stops the music outright; the volume alone is not relied on.
			AudioManager.Instance.StopMusic();
		}
		else if(cfgSet.volBGM == 1) {
			buttonMusics.SetMaterial("Materials/UI/ui_options_bgm_01");
		}
		else {
			buttonMusics.SetMaterial("Materials/UI/ui_options_bgm_02");	
		}
		
		float _sfx = (float)cfgSet.volSFX / 3.0f;
		float _bgm = (float)cfgSet.volBGM / 3.0f;
		
		TheGame.Instance.SetConfig(cfgSet);
		AudioManager.Instance.SetVolumn(_sfx, _bgm);
		
		// During a race (status above 0) race music restarts; otherwise menu music restarts, in
		// both cases only on off-to-on.
		if(TheGame.Instance.GetRaceStatus() > 0) {
			_checkRacingMusic(_tmpVol);
		}
		else if(0 < cfgSet.volBGM && _tmpVol == 0){
			AudioManager.Instance.PlayTitle("Menu");
		}
		
		HudEventsManager.Instance.Dispatch(this, PauseChangedVol);     // Notify
	}
	
	// Use this for initialization
	void Start () {
		
		stateEnd = false;
		goRetire = false;
		
		// Each material index matches the order the tap handlers cycle through. A volume other
		// than 1 or 2 shows the _00 image.
		cfgSet = TheGame.Instance.GetConfig();
		
		if(cfgSet.controller == TheGame.Control_AcceleRotate) {
			buttonControls.SetMaterial("Materials/UI/ui_options_control_00");
		}
		else if(cfgSet.controller == TheGame.Control_AcceleStatic) {
			buttonControls.SetMaterial("Materials/UI/ui_options_control_01");
		}
		else {
			buttonControls.SetMaterial("Materials/UI/ui_options_control_02");
		}
		
		if(cfgSet.sensitive == TheGame.Sensitive_Low) {
			buttonSensitives.SetMaterial("Materials/UI/ui_options_sensitive_00");
		}
		else if(cfgSet.sensitive == TheGame.Sensitive_High) {
			buttonSensitives.SetMaterial("Materials/UI/ui_options_sensitive_02");
		}
		else {
			buttonSensitives.SetMaterial("Materials/UI/ui_options_sensitive_01");	
		}
		
		if(cfgSet.camStyle == TheGame.CameraStyle_Follow) {
			buttonCameras.SetMaterial("Materials/UI/ui_options_camera_01");
		}
		else {
			buttonCameras.SetMaterial("Materials/UI/ui_options_camera_02");	
		}
		
		if(cfgSet.volSFX == 1) {
			buttonSounds.SetMaterial("Materials/UI/ui_options_sfx_01");
		}
		else if(cfgSet.volSFX == 2) {
			buttonSounds.SetMaterial("Materials/UI/ui_options_sfx_02");	
		}
		else {
			buttonSounds.SetMaterial("Materials/UI/ui_options_sfx_00");
		}
		
		if(cfgSet.volBGM == 1) {
			buttonMusics.SetMaterial("Materials/UI/ui_options_bgm_01");
		}
		else if(cfgSet.volBGM == 2) {
			buttonMusics.SetMaterial("Materials/UI/ui_options_bgm_02");	
		}
		else {
			buttonMusics.SetMaterial("Materials/UI/ui_options_bgm_00");
		}
		
		textRetire.text = "RETIRE";		
		
		// listen, control events		
		HudEventsManager.Instance.AddListener(this, "PauseButtonBack_Tap");
		// Each string must match a handler method name in this class.
		HudEventsManager.Instance.AddListener(this, "PauseButtonRetire_Tap");
		HudEventsManager.Instance.AddListener(this, "PauseButtonRetire_Trigger");
		HudEventsManager.Instance.AddListener(this, "PauseButtonControls_Tap");
		HudEventsManager.Instance.AddListener(this, "PauseButtonSensitives_Tap");
		HudEventsManager.Instance.AddListener(this, "PauseButtonSounds_Tap");
		HudEventsManager.Instance.AddListener(this, "PauseButtonMusics_Tap");
		HudEventsManager.Instance.AddListener(this, "PauseButtonCameras_Tap");
		
		_enableButtons();
	}
	
	// Update is called once per frame
	void Update () {
		
		// delay
		if(stateEnd) {
			// Returning after deactivation skips the blink for that frame.
			smallDelay -= Time.deltaTime;
			if(smallDelay < 0) {
				gameObject.SetActive(false);
				return;
			}
		}
		
		// Comparing with Time.deltaTime ends a phase a frame early instead of letting the timer go
		// negative. For example, 0.02 s left with a 0.016 s frame leaves 0.004, which is below
		// 0.016, so the title switches now.
		if(showDelay > 0) {
			showDelay -= Time.deltaTime;
			if(showDelay < Time.deltaTime) {
				strTitle  = "Race Paused";
				showDelay = -1;
				hideDelay = 0.5f;
				textTitle.text = strTitle;
			}
		}
		
		if(hideDelay > 0) {
			hideDelay -= Time.deltaTime;
			if(hideDelay < Time.deltaTime) {
				strTitle  = "Race Paused_";
				hideDelay = -1;				
				showDelay = 0.5f;
				textTitle.text = strTitle;
			}
		}		
	}
}
