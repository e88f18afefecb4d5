/*
 * Runs the mode-selection menu: it registers tap handlers with HudEventsManager, and each handler
 * records a destination in gameMode or stateValue, locks the buttons and starts a short countdown
 * that Update turns into a StateManager.Goto call before removing the component. Start decides
 * whether input opens at once or only after a fade-out. It may also stack a tutorial question box
 * and an unlock box over the menu, and each of these reopens the buttons when it is answered.
 * While a tutorial runs, taps are filtered by the current tutorial ID, so only the highlighted
 * mode can be chosen; Start also paces ads through a shared counter and blinks the title prompt.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameSelection : MonoBehaviour
{
	/// <summary>
	/// Destinations stored in stateValue; Update reads them only when gameMode is below 1, that is
	/// after the back, shop or more-points taps have set it to -1.
	/// </summary>
	private const int GoTitle = 1;
	private const int GoShop = 2;
	private const int GoGame = 3;
	private const int GoIAP = 4;
	
	public TextAsset		settingText;
	public GameObject		gameLayout;
	public GameObject		gameSidebar;

	// - buttons
	public ButtonBasic		buttonChamp;
	public ButtonBasic		buttonSingle;
	public ButtonBasic		buttonChallenge;
	public ButtonBasic		buttonGoBack;

	public ButtonBasic		buttonShop;
	public ButtonBasic		buttonMoreRPs;
	public ButtonBasic		buttonCheat;

	// - texts
	public TextMesh			textSelectMode	= null;
	public TextMesh			textSelectInfo	= null;
	public TextMesh			textTitleCoins	= null;
	public TextMesh			textOwnCoins	= null;
	public TextMesh			textMoreRPs		= null;

	// - others
	public string			filePath = string.Empty;
	public List<GameObject>	tutorIndexList	= null;

	// - private
	private GameObject				tutorIndexCurr	= null;
	private GameObject				tutorIndicator	= null;
	private UIMessageBox			tutorMsgBox		= null;
	private UIUnlockBox				unlockBox		= null;

	/// <summary>
	/// Half-second timers for the blinking underscore in the mode prompt; whichever one is positive
	/// is counting down while the other sits at -1.
	/// </summary>
	private float					promptShow;
	private float					promptHide;
	private List<_gameInfo>			gameList;
	private Dictionary<string,string>objDict;
	private int						gameMode;
	private bool					tutorActive;

	/// <summary>
	/// stateEnd starts the exit countdown in Update, smallDelay is the number of seconds left
	/// before the scene change, and stateValue picks the destination when no game mode was chosen.
	/// </summary>
	private bool					stateEnd;
	private int						stateValue;
	private float					smallDelay;

	private AudioClip				sfxClip			= null;

	/// <summary>
	/// The constructor fills only the title; the other strings start empty and unlocked starts
	/// false.
	/// </summary>
	public	struct		_gameInfo
	{
		public string	title;
		public string	icon;
		public string	details;
		public string	prefName;
		public bool		unlocked;
		public	_gameInfo(string	iTitle)
		{
			title		= iTitle;
			icon		= string.Empty;
			details		= string.Empty;
			prefName	= string.Empty;
			unlocked	= false;
		}
	};

	/// <summary>
	/// During a tutorial only the single-mode button is reopened, so every other button stays
	/// locked from the last _disableButtons call.
	/// </summary>
	private	void	_enableButtons()
	{
		if(true==tutorActive)
		{
			buttonSingle.allowInputs	= true;
		}
		else
		{
			buttonChamp.allowInputs			= true;
			buttonSingle.allowInputs		= true;
			buttonChallenge.allowInputs		= true;
			buttonGoBack.allowInputs		= true;
			buttonShop.allowInputs			= true;
			buttonMoreRPs.allowInputs		= true;
		}
	}

	private	void	_disableButtons()
	{
		buttonChamp.allowInputs			= false;
		buttonSingle.allowInputs		= false;
		buttonChallenge.allowInputs		= false;
		buttonGoBack.allowInputs		= false;
		buttonShop.allowInputs			= false;
		buttonMoreRPs.allowInputs		= false;
	}

	private	void	_refreshArrowsColor()
	{
		if(null!=buttonChamp && null!=buttonSingle && null!=buttonChallenge)
		{
		}
	}

	/// <summary>
	/// In a tutorial the tap is ignored unless the current step is B06_GoChampion, and a matching
	/// tap advances the tutorial before the mode is set. The 0.5 s delay leaves room for the click
	/// sound before Update leaves for ChampionStartMenu.
	/// </summary>
	private	void GameButtonChamp_Tap(Component sender)
	{
		if(true==tutorActive)
		{
			if((int)TutorialEnums.TTBase.B06_GoChampion!=TheGame.Instance.GetTutorID())
			{
				return;
			}
			TheGame.Instance.GoNextTutor();
		}

		if(null!=sfxClip)
		{
			AudioManager.Instance.PlayClip(sfxClip, Vector3.zero);
		}
		gameMode	= TheGame.GameMode_Champ;
		TheGame.Instance.SetMode(TheGame.GameMode_Champ);

		stateEnd	= true;
		stateValue	= GoGame;
		smallDelay	= 0.5f;
		_disableButtons();
	}

	/// <summary>
	/// Same flow as the champion tap, gated on the B02_GoSingle step, and Update then leads to
	/// TrackSelection.
	/// </summary>
	private	void GameButtonSingle_Tap(Component sender)
	{
		if(true==tutorActive)
		{
			if((int)TutorialEnums.TTBase.B02_GoSingle!=TheGame.Instance.GetTutorID())
			{
				return;
			}
			TheGame.Instance.GoNextTutor();
		}

		if(null!=sfxClip)
		{
			AudioManager.Instance.PlayClip(sfxClip, Vector3.zero);
		}
		gameMode	= TheGame.GameMode_Single;
		TheGame.Instance.SetMode(TheGame.GameMode_Single);

		stateEnd	= true;
		stateValue	= GoGame;
		smallDelay	= 0.5f;
		_disableButtons();
	}
	
	/// <summary>
	/// Does not set stateEnd itself. It starts a fade-in and waits for OnLoadingInEnded, which
	/// zeroes the delay and starts the exit, so the scene changes only after the fade has finished.
	/// </summary>
	private	void GameButtonChallenge_Tap(Component sender)
	{
		if(true==tutorActive)
		{
			return;
		}

		if(null!=sfxClip)
		{
			AudioManager.Instance.PlayClip(sfxClip, Vector3.zero);
		}
		gameMode	= TheGame.GameMode_Challenge;
		TheGame.Instance.SetMode(TheGame.GameMode_Challenge);

		stateValue	= GoGame;
		smallDelay	= 0.5f;
		_disableButtons();

		LoadingFader.Instance.Rewind();
		LoadingFader.Instance.StartFadeIn(false, false, false);
		HudEventsManager.Instance.AddListener(this, "OnLoadingInEnded");
	}

	/// <summary>
	/// gameMode -1 sends Update into the stateValue branch, here GoTitle after 0.33 s, and
	/// SetMode(0) clears the mode held by TheGame.
	/// </summary>
	private	void GameButtonBack_Tap(Component sender)
	{
		gameMode	= -1;
		TheGame.Instance.SetMode(0);

		stateEnd	= true;
		stateValue	= GoTitle;
		smallDelay	= 0.33f;
		_disableButtons();
	}

	/// <summary>
	/// Blocked during a tutorial; the screen and the music fade during the 0.65 s delay before
	/// Update goes to ShopMainMenu.
	/// </summary>
	private	void GameButtonShop_Tap(Component sender)
	{
		if(true==tutorActive)
		{
			return;
		}
		
		gameMode	= -1;
		TheGame.Instance.SetMode(0);

		stateEnd	= true;
		stateValue	= GoShop;
		smallDelay	= 0.65f;
		_disableButtons();

		LoadingFader.Instance.Rewind();
		LoadingFader.Instance.StartFadeIn(false, false, false);
		AudioManager.Instance.FadeMusic();
	}

	/// <summary>
	/// Blocked during a tutorial; the fader and the music fade while smallDelay runs out, and
	/// Update then goes to IAPMenu.
	/// </summary>
	private	void GameButtonMoreRP_Tap(Component sender)
	{
		if(true==tutorActive)
		{
			return;
		}
		
		gameMode	= -1;
		TheGame.Instance.SetMode(0);

		stateEnd	= true;
		stateValue	= GoIAP;
		_disableButtons();

		LoadingFader.Instance.Rewind();
		LoadingFader.Instance.StartFadeIn(true, false, true);
		AudioManager.Instance.FadeMusic();
	}

	private	void _turnOffTutorials()
	{
		foreach(GameObject go in tutorIndexList)
		{
			go.SetActive(false);
		}
	}

	/// <summary>
	/// Chooses the tutorial marker from the current tutorial ID. The object in tutorIndexList whose
	/// name matches the step is kept and all others are hidden. A matched marker gets a
	/// TutorialIndicator prefab placed at its origin and sets tutorActive; with no match,
	/// tutorActive stays false even while TheGame reports a tutorial.
	/// </summary>
	private	void _checkTutorial()
	{
		tutorActive		= false;

		if(true == TheGame.Instance.IsTutorActive())
		{
			// Tutorial runs are forced onto the easy level and track 0.
			TheGame.Instance.SetLevel(TheGame.GameLevel_Easy);
			TheGame.Instance.SetTrack(0);

			if((int)TutorialEnums.TTBase.B02_GoSingle==TheGame.Instance.GetTutorID())
			{
				//	single
				foreach(GameObject go in tutorIndexList)
				{
					if(go.name=="B02_GoSingle")
					{
						tutorIndexCurr	= go;
					}
					else
					{
						go.SetActive(false);
					}
				}
			}
			else if((int)TutorialEnums.TTBase.B06_GoChampion==TheGame.Instance.GetTutorID())
			{
				//	champion
				foreach(GameObject go in tutorIndexList)
				{
					if(go.name=="B06_GoChampion")
					{
						tutorIndexCurr	= go;
					}
					else
					{
						go.SetActive(false);
					}
				}
			}

			if(tutorIndexCurr)
			{
				tutorIndexCurr.SetActive(true);

				GameObject		prefab	= (GameObject)Resources.Load("Prefabs/UI/TutorialIndicator");
				tutorIndicator			= (GameObject)GameObject.Instantiate(prefab);
				tutorIndicator.transform.parent	= tutorIndexCurr.transform;
				tutorIndicator.transform.localPosition	= Vector3.zero;
				tutorIndicator.transform.localRotation	= Quaternion.identity;
			
				tutorActive	= true;
			}
		}
		else
		{
			foreach(GameObject go in tutorIndexList)
			{
				go.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Handles the answer to the tutorial question. Decision 1 sets the tutorial to the
	/// B02_GoSingle step, saves it and shows that step's marker. Any other answer stores status 99,
	/// the value the options screen toggles against 0, and opens all buttons.
	/// </summary>
	private	void	OnMessageBoxButtonTapped(Component sender)
	{
		UIMessageBox	mb	= (UIMessageBox)sender;

		if(null!=mb)
		{
			if( 1==mb.decision)
			{
				TheGame.Instance.SetTutorID((int)TutorialEnums.TTBase.B02_GoSingle);
				TheGame.Instance.SaveConfig();

				_checkTutorial();
				_enableButtons();
			}
			else
			{
				TheGame.Instance.SetTutorStatus(99);
				TheGame.Instance.SaveConfig();
				_enableButtons();
			}
		}
	}

	/// <summary>
	/// Creates the message box from its prefab on first use and reuses it afterwards; input stays
	/// locked until OnMessageBoxButtonTapped handles the answer.
	/// </summary>
	private	void	_askingTutorial()
	{
        if( null== tutorMsgBox )
        {
            GameObject     prefab  = (GameObject)Resources.Load("Prefabs/UI/UIMessageBox");

            if(null!=prefab)
            {
                GameObject obj = (GameObject)GameObject.Instantiate(prefab);
                if(null!=obj)
                {
                    tutorMsgBox		= (UIMessageBox)obj.GetComponent(typeof(UIMessageBox));
                    if(null!=tutorMsgBox)
                    {
                        tutorMsgBox.SetStyle(2);
                        tutorMsgBox.Show(false);
                    }
                }
            }
        }

		tutorMsgBox.SetContent("Do you want to try\nthe Tutorial track ?");
		tutorMsgBox.Show(true);

		HudEventsManager.Instance.AddListener(this, "OnMessageBoxButtonTapped");

		_disableButtons();
	}

	void	Awake() 
	{
	}
	
	void	Start()
	{
		// The exit countdown starts off, and gameMode -1 means no mode has been chosen yet.
		smallDelay	= 0.5f;
		stateEnd	= false;
		stateValue	= 0;

		gameMode			= -1;
		promptShow			= 0.5f;
		promptHide			= -1f;
		textSelectMode.text	= "Select Mode_";
		textSelectInfo.text	= "Tap mode title\nto start";
		textTitleCoins.text	= "Rally Points:\n";
		textOwnCoins.text	= GameSaveData.Instance().GetCoins().ToString();
		textMoreRPs.text	= "GET MORE\nPOINTS";

		_refreshArrowsColor();

		HudEventsManager.Instance.AddListener(this, "GameButtonChamp_Tap");
		HudEventsManager.Instance.AddListener(this, "GameButtonSingle_Tap");
		HudEventsManager.Instance.AddListener(this, "GameButtonChallenge_Tap");
		HudEventsManager.Instance.AddListener(this, "GameButtonBack_Tap");
		HudEventsManager.Instance.AddListener(this, "GameButtonShop_Tap");
		HudEventsManager.Instance.AddListener(this, "GameButtonMoreRP_Tap");

		if(null!=gameObject.audio)
		{
			sfxClip	= gameObject.audio.clip;
		}

		// Coming back from Title, TrackSelection or ChampionStartMenu opens the menu at once. From
		// any other state the buttons stay locked until the fade-out ends and OnLoadingOutEnded
		// runs.
		if(  "Title"==StateManager.Instance.GetPrevState()
		  || "TrackSelection"==StateManager.Instance.GetPrevState()
		  || "ChampionStartMenu"==StateManager.Instance.GetPrevState()
		  )
		{
			LoadingFader.Instance.HideAll();
			_enableButtons();
		}
		else
		{
			_disableButtons();
			
			LoadingFader.Instance.Rewind();
			LoadingFader.Instance.StartFadeOut();
			HudEventsManager.Instance.AddListener(this, "OnLoadingOutEnded");
		}

		// All tutorial markers start hidden; one is shown later through _checkTutorial only if the
		// player accepts the tutorial question.
		_turnOffTutorials();

		if(true == TheGame.Instance.IsTutorActive())
		{
			_askingTutorial();
		}

		// The unlock box appears only when no tutorial marker is active. Its data is cleared right
		// after reading, so it shows once, and OnUIUnlockBoxEnded reopens the buttons.
		if(false==tutorActive && true==TheGame.Instance.HasUnlockData())
		{
			_disableButtons();

            GameObject      prefab  = (GameObject)Resources.Load("Prefabs/UI/UIUnlockBox");
			GameObject		obj		= (GameObject)GameObject.Instantiate(prefab);
			if(null!=obj)
			{
				unlockBox	= obj.GetComponent<UIUnlockBox>();
			}

			TheGame._UnlockData		resData	= TheGame.Instance.GetUnlockData();
			unlockBox.Show();
			unlockBox.SetContext(resData.context);
			TheGame.Instance.ClearUnlockData();

			HudEventsManager.Instance.AddListener(this, "OnUIUnlockBoxEnded");
		}

		// Outside tutorials, AdsCount drops by one per visit; once it falls below 0 it is reset to
		// Helpers.RandomInt(1, 5) and an ad is shown if one is ready. For example, AdsCount 0
		// becomes -1, so that visit resets the counter and tries an ad.
		if(false==TheGame.Instance.IsTutorActive())
		{
			TheGame.AdsCount--;
			if(TheGame.AdsCount < 0)
			{
				TheGame.AdsCount	= Helpers.RandomInt(1, 5);
				if(UnityEngine.Advertisements.Advertisement.IsReady())
				{
					UnityEngine.Advertisements.Advertisement.Show();
				}
			}
		}

		AudioManager.Instance.PlayTitle("Menu");
	}

	void	Update() 
	{
		// While exiting only the countdown runs and the prompt blink stops.
		if(true==stateEnd)
		{
			smallDelay	-= Time.deltaTime;
			if(smallDelay < 0.0f)
			{
				// A gameMode below 1, such as the -1 set by back, shop and more-points, routes by
				// stateValue; a chosen mode saves the config and goes to that mode's start screen.
				if(1>gameMode)
				{
					LoadingFader.Instance.Rewind();
				
					if(GoTitle==stateValue)
					{
						StateManager.Instance.Goto("Title", "loading", false);
					}
					else if(GoShop==stateValue)
					{
						StateManager.Instance.Goto("ShopMainMenu", "loading", false);
					}
					else if(GoIAP==stateValue)
					{
						StateManager.Instance.Goto("IAPMenu", "loading", false);
					}
				}
				else if(TheGame.GameMode_Champ==gameMode)
				{
					TheGame.Instance.SaveConfig();
					StateManager.Instance.Goto("ChampionStartMenu", "loading", false);
				}
				else if(TheGame.GameMode_Single==gameMode)
				{
					TheGame.Instance.SaveConfig();
					StateManager.Instance.Goto("TrackSelection", "loading", false);
				}
				else if(TheGame.GameMode_Challenge==gameMode)
				{
					TheGame.Instance.SaveConfig();
					StateManager.Instance.Goto("ChallengeStartMenu", "loading", false);
				}

				// Removing the component stops Update from issuing Goto again on later frames.
				Destroy(this);
			}
			return;
		}

		// The two timers hand over to each other when they drop below 0.01. With both at 0.5 s,
		// the underscore shows for about half a second, disappears for half a second, and the
		// cycle repeats.
		if(promptShow>0.0f)
		{
			promptShow	-= Time.deltaTime;
			if(promptShow<0.01f)
			{
				promptShow	= -1.0f;
				promptHide	= 0.5f;
				textSelectMode.text	= "Select Mode";
			}
		}
		if(promptHide>0.0f)
		{
			promptHide	-= Time.deltaTime;
			if(promptHide<0.01f)
			{
				promptHide	= -1.0f;
				promptShow	= 0.5f;
				textSelectMode.text	= "Select Mode_";
			}
		}

		DebugText.Instance.print("curr. game : "+gameMode);
	}

	/// <summary>
	/// Keeps input locked while the tutorial question box is still open, so the box's answer
	/// handler decides when the buttons reopen.
	/// </summary>
	void	OnLoadingOutEnded(Component sender)
	{
		if(null!=tutorMsgBox && true==tutorMsgBox.gameObject.activeSelf)
		{
			return;	// the tutorial question waits for its answer
		}
		_enableButtons();
	}

	/// <summary>
	/// Ends the challenge fade-in; the zero delay makes Update change scene on the next frame.
	/// </summary>
	private	void	OnLoadingInEnded(Component sender)
	{
		smallDelay	= 0.0f;
		stateEnd	= true;
	}

	private	void	OnUIUnlockBoxEnded(Component sender)
	{
		_enableButtons();
	}
}
