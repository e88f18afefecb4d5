/*
 * Runs the title screen. Start resets the game's race status, car, track and mode, spawns one of
 * five title car prefabs, starts the loading fade-out and plays the menu music. Buttons stay
 * disabled, and the tap handlers are registered only when the fade-out ends. A start or options
 * tap records the target state and a short delay and then disables input. Update counts that delay
 * down, switches state and destroys this component.
 */
using UnityEngine;

public class Title : MonoBehaviour {
	private const int GoGameSelect = 1;
	private const int GoOptions = 2;
	
	private const string ITEM_ENCODE = "ITEM_ENCODE_KEY_PLACEHOLDER";

	public GameObject startButton;
	public Animator tapToStartAnim;
	public ButtonBasic buttonOptions;
	public ButtonBasic buttonStart;
	public ButtonBasic buttonTerms;
	public TextMesh txtDalrovik;
	public TextMesh txtTerms;
	public TextMesh txtVersion;

	private GameObject titleCar;
	private Vector3 inputPos;
	private int stateToGo;
	private bool stateEnd;
	private float smallDelay;
	private bool restartTutor;
	
	void TitleButtonConfig_Tap(Component sender)
	{
		TheGame.Instance.PlayTouched(0,0);
		stateToGo = GoOptions;
		stateEnd = true;
		// A 0.33 s delay before leaving for the options menu; the start tap uses 1.0 s, during
		// which its trigger animation plays.
		smallDelay = 0.33f;
		_disableInputs();
	}

	void TitleButtonShop_Tap(Component sender)
	{
	}
	
	void TitleButtonTap2Start_Tap(Component sender)
	{
		TheGame.Instance.PlayTouched(0,0);
		if(tapToStartAnim)
		{
			tapToStartAnim.Play("titleTap2Start_trigger");
		}
		stateToGo = GoGameSelect;
		stateEnd = true;
		smallDelay = 1.00f;
		_disableInputs();
	}
	
	void ButtonTerms_Tap(Component sender)
	{
		Application.OpenURL("http://games.example/dustyanddirt/terms_of_service.html");
	}

	void _enableInputs()
	{
		buttonOptions.allowInputs = true;
		buttonStart.allowInputs = true;
		buttonTerms.allowInputs = true;
	}
	
	void _disableInputs()
	{
		buttonOptions.allowInputs = false;
		buttonStart.allowInputs = false;
		buttonTerms.allowInputs = false;
	}

	void Awake() 
	{ 
	}
	
	// Use this for initialization
	void Start () 
	{
		EventsManager.Instance.RemoveRedundancies();
		HudEventsManager.Instance.RemoveRedundancies();

		stateToGo = 0;
		stateEnd = false;
		
		// Returns the shared game state to no car, no track and mode 0 before any menu choice is
		// made.
		TheGame.Instance.SetRaceStatus(TheGame.__RaceStatus.Ready);
		TheGame.Instance.SetCar(-1);
		TheGame.Instance.SetTrack(-1);
		TheGame.Instance.SetMode(0);
	
		// open random iconic car
		string titleCarPath = "Prefabs/Cars/";

		// During the tutorial the title car is always the same prefab; otherwise one of five is
		// picked at random.
		if(TheGame.Instance.IsTutorActive())
		{
			titleCarPath += "TitleMinicR01";
		}
		else
		{
			// which one?
			int which = Helpers.RandomInt(0,5);
			// Any roll above 4 is clamped to 4, and 0 or any other unmatched roll falls through to
			// the last branch.
			if(which > 4) { which = 4; }
			
			if(which == 1)
			{
				titleCarPath += "TitleMartiniR01";
			}
			else if(which == 2)
			{
				titleCarPath += "TitleInfinionR01";
			}
			else if(which == 3)
			{
				titleCarPath += "TitleFocusR01";
			}
			else if(which == 4)
			{
				titleCarPath += "TitleStratoR01";
			}
			else
			{
				titleCarPath += "TitleMinicR01";
			}
		}
	
		// load title car
		GameObject titleCarPrefab = (GameObject)Resources.Load(titleCarPath);
		// The instance is kept in titleCar, and this script does not destroy it.
		titleCar = (GameObject)Instantiate(titleCarPrefab);
		
		///////////////
		// FADE OUT //
		/////////////
		LoadingFader.Instance.StartFadeOut();
		// Inputs stay disabled and the tap listeners stay unregistered until OnLoadingOutEnded
		// fires after the fade.
		HudEventsManager.Instance.AddListener(this, "OnLoadingOutEnded");

		/////////////////
		// PLAY SOUND //
		///////////////
		AudioManager.Instance.PlayTitle("Menu");
		
		/////////////////////
		// UPDATE BUTTONS //
		///////////////////
		_disableInputs();

		// enable banner ads
		AdmobManager.Instance.ShowBanner();
	}
	
	// Update is called once per frame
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
				if(stateToGo == GoGameSelect)
				{
					// Advances the tutorial only while it has not yet reached the B02_GoSingle
					// step.
					if(TheGame.Instance.IsTutorActive() && TheGame.Instance.GetTutorID() < (int)TutorialEnums.TTBase.B02_GoSingle)
					{
						TheGame.Instance.GoNextTutor();
					}
					
					if(restartTutor)
					{
						TheGame.Instance.SetTutorID((int)TutorialEnums.TTBase.B02_GoSingle);
						TheGame.Instance.ResetTutorExID();
						TheGame.Instance.SaveConfig();
					}
					
					StateManager.Instance.Goto(CONST.States.GameSelection, "loading", false);
					// Destroy(this) removes only this component, which stops Update from issuing
					// the state change again.
					Destroy(this);
				}
				else if( stateToGo == GoOptions )
				{
					StateManager.Instance.Goto(CONST.States.OptionsMenu, "loading", false);
					Destroy(this);
				}
				else
				{
					// With no target state, the countdown ends and input is given back.
					smallDelay = 0.0f;
					stateEnd = false;
					_enableInputs();
				}
			}
			return;
		}
	}
	
	/// <summary>
	/// Tap listeners are registered here and not in Start, so taps made during the fade-out reach
	/// no handler.
	/// </summary>
	void OnLoadingOutEnded(Component sender)
	{
		_enableInputs();
		HudEventsManager.Instance.AddListener(this, "TitleButtonConfig_Tap");
		HudEventsManager.Instance.AddListener(this, "TitleButtonShop_Tap");
		HudEventsManager.Instance.AddListener(this, "TitleButtonTap2Start_Tap");
		HudEventsManager.Instance.AddListener(this, "ButtonTerms_Tap");
	}
}
