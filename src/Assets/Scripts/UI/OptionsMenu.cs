/*
 * Runs the options screen: each button cycles one setting in cfgSet, the config read from TheGame
 * at Start, and swaps its own material to show the new value. Start sets every button's material
 * from the config, registers the tap handlers and opens input. The back tap writes cfgSet through
 * SetConfig and SaveConfig and returns to Title after 0.3 s, while the credits tap goes to
 * CreditsPage without writing it. The sound and music taps also apply the new volumes to
 * AudioManager at once.
 */
using UnityEngine;


public class OptionsMenu : MonoBehaviour
{
	// - internal
	public ButtonBasic		buttonBack		= null;
	public ButtonBasic		buttonReset		= null;
	public ButtonBasic		buttonControls	= null;
	public ButtonBasic		buttonSensitives= null;
	public ButtonBasic		buttonSounds	= null;
	public ButtonBasic		buttonMusics	= null;
	public ButtonBasic		buttonTutor		= null;
	public ButtonBasic		buttonSpdMeter	= null;
	public ButtonBasic		buttonCameras	= null;

	/// <summary>
	/// Changed by every tap and written back to TheGame only on the back path in Update.
	/// </summary>
	private	TheGame._Config	cfgSet;

	private	bool		stateEnd;
	/// <summary>
	/// When the exit countdown in smallDelay ends, goCredits picks CreditsPage instead of Title.
	/// </summary>
	private	bool		goCredits;
	private	float		smallDelay;

	void	_enableInputs()
	{
		buttonBack.allowInputs			= true;
		buttonReset.allowInputs			= true;
		buttonControls.allowInputs		= true;
		buttonSensitives.allowInputs	= true;
		buttonSounds.allowInputs		= true;
		buttonMusics.allowInputs		= true;
		buttonTutor.allowInputs			= true;
		buttonSpdMeter.allowInputs		= true;
		buttonCameras.allowInputs		= true;
	}

	void	_disableInputs()
	{
		buttonBack.allowInputs			= false;
		buttonReset.allowInputs			= false;
		buttonControls.allowInputs		= false;
		buttonSensitives.allowInputs	= false;
		buttonSounds.allowInputs		= false;
		buttonMusics.allowInputs		= false;
		buttonTutor.allowInputs			= false;
		buttonSpdMeter.allowInputs		= false;
		buttonCameras.allowInputs		= false;
	}

	private	void	OptionsButtonBack_Tap(Component sender)
	{
		smallDelay		= 0.3f;
		stateEnd		= true;
		_disableInputs();
	}
	
	private	void	OptionsButtonCredits_Tap(Component sender)
	{
		goCredits		= true;
		smallDelay		= 0.3f;
		stateEnd		= true;
		_disableInputs();
	}

	/// <summary>
	/// Cycles AcceleRotate, AcceleStatic, SliderPad and back to AcceleRotate, and any other stored
	/// value also lands on AcceleRotate. Materials 00, 01 and 02 follow that order, the same as in
	/// Start.
	/// </summary>
	private void OptionsButtonControls_Tap(Component sender)
	{
		if(TheGame.Control_AcceleRotate==cfgSet.controller)
		{
			cfgSet.controller		= TheGame.Control_AcceleStatic;
			buttonControls.SetMaterial("Materials/UI/ui_options_control_01");
		}
		else if(TheGame.Control_AcceleStatic==cfgSet.controller)
		{
			cfgSet.controller		= TheGame.Control_SliderPad;
			buttonControls.SetMaterial("Materials/UI/ui_options_control_02");
		}
		else
		{
			cfgSet.controller		= TheGame.Control_AcceleRotate;
			buttonControls.SetMaterial("Materials/UI/ui_options_control_00");
		}
	}

	/// <summary>
	/// Toggles between Follow and Front; any value other than Follow becomes Follow.
	/// </summary>
	private void OptionsButtonCameras_Tap(Component sender)
	{
		if(TheGame.CameraStyle_Follow==cfgSet.camStyle)
		{
			cfgSet.camStyle		= TheGame.CameraStyle_Front;
			buttonCameras.SetMaterial("Materials/UI/ui_options_camera_02");
		}
		else
		{
			cfgSet.camStyle		= TheGame.CameraStyle_Follow;
			buttonCameras.SetMaterial("Materials/UI/ui_options_camera_01");
		}
	}

	/// <summary>
	/// Steps the value up by one and wraps to Sensitive_Low once it passes Sensitive_High. The
	/// material is 00 for low, 02 for high and 01 for any other value.
	/// </summary>
	private void OptionsButtonSensitives_Tap(Component sender)
	{
		cfgSet.sensitive++;
		if(cfgSet.sensitive>TheGame.Sensitive_High)
		{
			cfgSet.sensitive	= TheGame.Sensitive_Low;
		}
	
		if(TheGame.Sensitive_Low==cfgSet.sensitive)
		{
			buttonSensitives.SetMaterial("Materials/UI/ui_options_sensitive_00");
		}
		else if(TheGame.Sensitive_High==cfgSet.sensitive)
		{
			buttonSensitives.SetMaterial("Materials/UI/ui_options_sensitive_02");
		}
		else
		{
			buttonSensitives.SetMaterial("Materials/UI/ui_options_sensitive_01");
		}
	}

	/// <summary>
	/// Cycles the level 0, 1, 2, 0. Volume is level/3, so levels 1 and 2 give about 0.33 and 0.67
	/// and full volume 1.0 is never reached. A sample clip plays so the new level can be heard.
	/// </summary>
	private void OptionsButtonSounds_Tap(Component sender)
	{
		cfgSet.volSFX++;
		if(cfgSet.volSFX>2)
		{
			cfgSet.volSFX	= 0;
		}

		if(0==cfgSet.volSFX)
		{
			buttonSounds.SetMaterial("Materials/UI/ui_options_sfx_00");
		}
		else if(1==cfgSet.volSFX)
		{
			buttonSounds.SetMaterial("Materials/UI/ui_options_sfx_01");
		}
		else
		{
			buttonSounds.SetMaterial("Materials/UI/ui_options_sfx_02");
		}

		float	vsfx	= cfgSet.volSFX/3.0f;
		float	vbgm	= cfgSet.volBGM/3.0f;
		AudioManager.Instance.SetVolumn(vsfx, vbgm);

		AudioManager.Instance.PlayClip("Audios/SFX/UI/11_checkpoint1", Vector3.zero);
	}

	private void OptionsButtonTutor_Tap(Component sender)
	{
		if(99==cfgSet.tutorStatus)
		{
			cfgSet.tutorStatus	= 0;
			buttonTutor.SetMaterial("Materials/UI/ui_options_tutor_01");
		}
		else
		{
			cfgSet.tutorStatus	= 99;
			buttonTutor.SetMaterial("Materials/UI/ui_options_tutor_00");
		}
	}

	/// <summary>
	/// Swaps the KMPH and MPH bits: XOR clears the bit already known to be set and OR sets the
	/// other one. With neither bit set the tap changes nothing, and Start shows that case with
	/// material 00.
	/// </summary>
	private void OptionsButtonSpdoMeter_Tap(Component sender)
	{
		if(0<(cfgSet.options&TheGame.AppOptions_SpdKMPH))
		{
			cfgSet.options	^=TheGame.AppOptions_SpdKMPH;
			cfgSet.options	|=TheGame.AppOptions_SpdMPH;
			buttonSpdMeter.SetMaterial("Materials/UI/ui_options_spdmeter_00");
		}
		else if(0<(cfgSet.options&TheGame.AppOptions_SpdMPH))
		{
			cfgSet.options	^=TheGame.AppOptions_SpdMPH;
			cfgSet.options	|=TheGame.AppOptions_SpdKMPH;
			buttonSpdMeter.SetMaterial("Materials/UI/ui_options_spdmeter_01");
		}
	}

	/// <summary>
	/// Cycles the music level 0, 1, 2, 0, and level 0 stops the music. oldVol is kept so that the
	/// menu tune is restarted only on the step from 0 to 1.
	/// </summary>
	private void OptionsButtonMusics_Tap(Component sender)
	{
		int		oldVol	= cfgSet.volBGM;
		cfgSet.volBGM++;
		if(cfgSet.volBGM>2)
		{
			cfgSet.volBGM	= 0;
		}

		if(0==cfgSet.volBGM)
		{
			buttonMusics.SetMaterial("Materials/UI/ui_options_bgm_00");
			AudioManager.Instance.StopMusic();
		}
		else if(1==cfgSet.volBGM)
		{
			buttonMusics.SetMaterial("Materials/UI/ui_options_bgm_01");
		}
		else
		{
			buttonMusics.SetMaterial("Materials/UI/ui_options_bgm_02");
		}

		float	vsfx	= cfgSet.volSFX/3.0f;
		float	vbgm	= cfgSet.volBGM/3.0f;
		AudioManager.Instance.SetVolumn(vsfx, vbgm);
		if(0<cfgSet.volBGM && 0==oldVol)
		{
			AudioManager.Instance.PlayTitle("Menu");
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		// No fade-out on this screen; the fader is hidden at once.
		LoadingFader.Instance.HideAll();

		stateEnd		= false;

		// - obtain config settings
		cfgSet			= TheGame.Instance.GetConfig();
		
		if(TheGame.Control_AcceleRotate==cfgSet.controller)
		{
			buttonControls.SetMaterial("Materials/UI/ui_options_control_00");
		}
		else if(TheGame.Control_AcceleStatic==cfgSet.controller)
		{
			buttonControls.SetMaterial("Materials/UI/ui_options_control_01");
		}
		else
		{
			buttonControls.SetMaterial("Materials/UI/ui_options_control_02");
		}

		if(TheGame.Sensitive_Low==cfgSet.sensitive)
		{
			buttonSensitives.SetMaterial("Materials/UI/ui_options_sensitive_00");
		}
		else if(TheGame.Sensitive_High==cfgSet.sensitive)
		{
			buttonSensitives.SetMaterial("Materials/UI/ui_options_sensitive_02");
		}
		else
		{
			buttonSensitives.SetMaterial("Materials/UI/ui_options_sensitive_01");
		}

		if(TheGame.CameraStyle_Follow==cfgSet.camStyle)
		{
			buttonCameras.SetMaterial("Materials/UI/ui_options_camera_01");
		}
		else
		{
			buttonCameras.SetMaterial("Materials/UI/ui_options_camera_02");
		}
		
		// Volume levels other than 1 and 2 show the 00 material, for music as well as sound.
		if(1==cfgSet.volSFX)
		{
			buttonSounds.SetMaterial("Materials/UI/ui_options_sfx_01");
		}
		else if(2==cfgSet.volSFX)
		{
			buttonSounds.SetMaterial("Materials/UI/ui_options_sfx_02");
		}
		else
		{
			buttonSounds.SetMaterial("Materials/UI/ui_options_sfx_00");
		}

		if(1==cfgSet.volBGM)
		{
			buttonMusics.SetMaterial("Materials/UI/ui_options_bgm_01");
		}
		else if(2==cfgSet.volBGM)
		{
			buttonMusics.SetMaterial("Materials/UI/ui_options_bgm_02");
		}
		else
		{
			buttonMusics.SetMaterial("Materials/UI/ui_options_bgm_00");
		}

		if(99==cfgSet.tutorStatus)
		{
			buttonTutor.SetMaterial("Materials/UI/ui_options_tutor_00");
		}
		else
		{
			buttonTutor.SetMaterial("Materials/UI/ui_options_tutor_01");
		}

		// KMPH set shows material 01; anything else, MPH or neither bit, shows 00.
		if(0<(cfgSet.options&TheGame.AppOptions_SpdKMPH))
		{
			buttonSpdMeter.SetMaterial("Materials/UI/ui_options_spdmeter_01");
		}
		else
		{
			buttonSpdMeter.SetMaterial("Materials/UI/ui_options_spdmeter_00");
		}

		HudEventsManager.Instance.AddListener(this, "OptionsButtonBack_Tap");
		HudEventsManager.Instance.AddListener(this, "OptionsButtonCredits_Tap");
		HudEventsManager.Instance.AddListener(this, "OptionsButtonControls_Tap");
		HudEventsManager.Instance.AddListener(this, "OptionsButtonSensitives_Tap");
		HudEventsManager.Instance.AddListener(this, "OptionsButtonSounds_Tap");
		HudEventsManager.Instance.AddListener(this, "OptionsButtonMusics_Tap");
		HudEventsManager.Instance.AddListener(this, "OptionsButtonTutor_Tap");
		HudEventsManager.Instance.AddListener(this, "OptionsButtonSpdoMeter_Tap");
		HudEventsManager.Instance.AddListener(this, "OptionsButtonCameras_Tap");
		_enableInputs();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// During the exit countdown nothing else runs. When it ends, the component destroys itself
		// so that Goto is issued only once.
		if(true==stateEnd)
		{
			smallDelay	-= Time.deltaTime;
			if(smallDelay<0.0f)
			{
				if(true==goCredits)
				{
					LoadingFader.Instance.Rewind();
					StateManager.Instance.Goto("CreditsPage", "loading", false);
				}
				else
				{
					// The config is written and saved before leaving for Title.
					TheGame.Instance.SetConfig(cfgSet);
					TheGame.Instance.SaveConfig();
				
					LoadingFader.Instance.Rewind();
					StateManager.Instance.Goto("Title", "loading", false);
				}
				DestroyObject(this);
			}
			return;
		}
	}
}
