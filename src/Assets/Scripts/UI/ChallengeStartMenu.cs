/*
 * Shows the challenges one page at a time, with itemButtons.Count slots per page. Each slot gets a
 * label from its challenge file string and a status sign prefab. The selected slot lists its
 * tracks and the next unfinished one, and sets the main button to Start, Continue or Locked.
 * challengeIdx holds the slot within the current page until Next turns it into an absolute
 * challenge index or Back sets it to -1. Start restores the last selection, builds the page and
 * then waits for the loading fade, possibly showing an unlock box, before enabling inputs.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChallengeStartMenu : MonoBehaviour
{
	private const string Sign_Disabled = "Prefabs/UI/UI_Signs_Disabled";
	private const string Sign_GreenLite = "Prefabs/UI/UI_Signs_GreenLite";
	private const string Sign_WIP = "Prefabs/UI/UI_Signs_WIP";
	private const string Sign_Done = "Prefabs/UI/UI_Signs_Done";
	private const string Sign_Bronze = "Prefabs/UI/UI_Signs_Bronze";
	private const string Sign_Silver = "Prefabs/UI/UI_Signs_Silver";
	private const string Sign_Gold = "Prefabs/UI/UI_Signs_Gold";

	public ButtonBasic buttonBack;
	public ButtonBasic buttonNext;
	
	public ButtonBasic buttonLeft;
	public ButtonBasic buttonRight;

	public List<ButtonBasic> itemButtons;
	public List<TextMesh> itemTexts;

	public List<GameObject> itemSigns;
	public List<GameObject> itemMarks;
	public GameObject markCurrent;

	public TextMesh textBtnNext;
	public TextMesh itemDetails;
	public TextMesh itemNext;

	public TextMesh pageText;
	public TextMesh warningText;

	/// <summary>
	/// Sign objects created for the current page; they are destroyed and the list is cleared on
	/// every page rebuild.
	/// </summary>
	private List<GameObject> itemStates;
	/// <summary>
	/// Status of each slot on the current page. It is filled by _checkPageButtonStatus and read by
	/// _refreshChallengeDetails; statuses that match no case stay 0.
	/// </summary>
	private List<int> itemStatus;

	private int itemsPerPage;
	private int pageCurrent;
	private int pageTotal;
	/// <summary>
	/// Slot within the current page, from 0 to itemsPerPage - 1, until Next adds the page offset or
	/// Back sets it to -1.
	/// </summary>
	private int challengeIdx;

	private bool stateEnd;
	private float endDelay;

	private UIUnlockBox unlockBox;

	private void _disableButtons()
	{
		buttonBack.allowInputs = false;
		buttonNext.allowInputs = false;
		buttonLeft.allowInputs = false;
		buttonRight.allowInputs = false;

		foreach( ButtonBasic item in itemButtons )
		{
			item.allowInputs = false;
		}
	}

	private void _enableButtons()
	{
		buttonBack.allowInputs = true;
		buttonNext.allowInputs = true;
		buttonLeft.allowInputs = true;
		buttonRight.allowInputs = true;

		foreach( ButtonBasic item in itemButtons )
		{
			item.allowInputs = true;
		}
	}

	/// <summary>
	/// Moves the shared highlight under the selected slot's mark and centres it there.
	/// </summary>
	private void _refreshChallengeID()
	{
		markCurrent.transform.parent = itemMarks[ challengeIdx].transform;
		markCurrent.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Builds the track list of the selected challenge. Finished tracks get "* ", the rest get "-
	/// ", and each gets a difficulty tag taken from the track name. The absolute index is
	/// itemsPerPage * pageCurrent + challengeIdx, for example 6 * 1 + 2 = 8.
	/// </summary>
	private void _refreshChallengeDetails()
	{
		itemNext.text = string.Empty;
	
		bool hasNext = false;
		bool hasNextSet = false;
		int trackIdx = 0;

		int challengeIdxCur = itemsPerPage * pageCurrent + challengeIdx;		
		List<string> trackNames = new List<string>();	

		bool hasDone = false;
		int doneCount = 0;
		string strNext = string.Empty;

		if( TheGame.Instance.GetChallengeTracks( challengeIdxCur, ref trackNames ) )
		{
			itemDetails.text = string.Empty;

			// The title of the first unfinished track becomes strNext. The tag of that same track
			// is appended to it once, guarded by hasNextSet.
			foreach( string trackName in trackNames )
			{
				int trackStatus = ChallengeSaveData.Instance().GetStatus( challengeIdxCur, trackIdx );

				TheGame._TrackData trackData = new TheGame._TrackData();
				TheGame.Instance.GetTrackData( trackName, ref trackData );

				if( trackStatus >= ChallengeSaveData.Status_Finished )
				{
					itemDetails.text += "* " + trackData.title;

					if( !hasDone )
					{
						hasDone = true;
					}

					doneCount++;
				}
				else
				{
					itemDetails.text += "- " + trackData.title;

					if( !hasNext )
					{
						strNext = trackData.title;
						hasNext = true;
					}
				}			
				
				if( Helpers.StringContains( trackName, "easy_" ) )
				{
					itemDetails.text += " (E)";

					if( strNext.Length > 0 )
					{
						if( !hasNextSet )
						{
							strNext += " (E)";
							hasNextSet = true;
						}
					}
				}
				else if( Helpers.StringContains( trackName, "normal_" ) )
				{
					itemDetails.text += " (N)";

					if( strNext.Length > 0 )
					{
						if( !hasNextSet )
						{
							strNext += " (N)";
							hasNextSet = true;
						}
					}
				}
				else if( Helpers.StringContains( trackName, "hard_" ) )
				{
					itemDetails.text += " (H)";

					if( strNext.Length > 0 )
					{
						if( !hasNextSet )
						{
							strNext += " (H)";
							hasNextSet = true;
						}
					}
				}
				else if( Helpers.StringContains( trackName, "super_" ) )
				{
					itemDetails.text += " (S)";

					if( strNext.Length > 0 )
					{
						if( !hasNextSet )
						{
							strNext += " (S)";
							hasNextSet = true;
						}
					}
				}
				else
				{
					itemDetails.text += " (X)";

					if( strNext.Length > 0 )
					{
						if( !hasNextSet )
						{
							strNext += " (X)";
							hasNextSet = true;
						}
					}
				}

				itemDetails.text += "\n";
				trackIdx++;
			}
		}

		// The Next line appears only when at least one track is finished and an unfinished one
		// remains; a challenge with nothing done yet shows none.
		if( hasDone && doneCount > 0 )
		{
			if( strNext.Length > 0 )
			{
				itemNext.text = "Next : \n  " + strNext;
			}
		}
		else
		{
			itemNext.text = string.Empty;
		}

		// GreenLite and any higher status other than WIP count as startable. A finished challenge
		// with no next track shows "finished". A status matching none of these branches leaves the
		// button as it was.
		if( itemStatus[ challengeIdx ] >= ChallengeSaveData.Status_GreenLite && itemStatus[ challengeIdx ] != ChallengeSaveData.Status_WIP )
		{
			if( itemStatus[ challengeIdx ] >= ChallengeSaveData.Status_Finished && itemNext.text.Length == 0 )
			{
				itemNext.text = "finished";
			}

			buttonNext.SetEnable( true );
			warningText.text = string.Empty;

			textBtnNext.text = "Start";
			Color textColor = textBtnNext.color;
			textColor.a = 1.0f;
			textBtnNext.color = textColor;
		}
		else if( itemStatus[ challengeIdx ] == ChallengeSaveData.Status_WIP )
		{
			buttonNext.SetEnable( true );
			warningText.text = string.Empty;

			textBtnNext.text = "CONTINUE";
			Color textColor = textBtnNext.color;
			textColor.a = 1.0f;
			textBtnNext.color = textColor;
		}
		else if( itemStatus[ challengeIdx ] == ChallengeSaveData.Status_Disabled )
		{
			buttonNext.SetEnable( false );
			warningText.text = "Finish tracks in\nChampionship to unlock";

			textBtnNext.text = "LOCKED";
			Color textColor = textBtnNext.color;
			textColor.a = 0.3f;
			textBtnNext.color = textColor;
		}
	}

	/// <summary>
	/// Rebuilds the current page. It sets the arrow states from pageCurrent, removes the old signs
	/// and resets every slot. It then fills up to itemsPerPage slots while the absolute index stays
	/// below the challenge count.
	/// </summary>
	private void _checkPageButtonStatus()
	{
		if( pageCurrent == 0 )
		{
			buttonLeft.SetEnable( false );
		}
		else
		{
			buttonLeft.SetEnable( true );
		}

		if( pageCurrent < ( pageTotal - 1 ) )
		{
			buttonRight.SetEnable( true );
		}
		else
		{
			buttonRight.SetEnable( false );
		}

		// status signals clear
		for( int index = 0; index < itemStates.Count; index++ )
		{
			// Unparenting detaches the sign immediately, whereas the destroy itself takes effect
			// later in the frame.
			itemStates[ index ].transform.parent = null;
			DestroyObject( itemStates[ index ] );
		}
		itemStates.Clear();

		int maxItems = itemButtons.Count;
		int maxChallenge = TheGame.Instance.GetChallengeCount();

		// reset buttons
		for( int index = 0; index < maxItems; index++ )
		{
			itemButtons[ index ].SetEnable( false );
			itemTexts[ index ].text = string.Empty;
			itemStatus[ index ] = 0;
		}
		
		int selectedIndex = itemsPerPage * pageCurrent + challengeIdx;

		for( int index = 0; index < itemsPerPage; index++ )
		{
			int currIndex = pageCurrent * itemsPerPage + index;
			
			if( currIndex >= maxChallenge )
			{
				break;
			}

			string challengeFile = TheGame.Instance.GetChallengeFile( currIndex );
			// The challenge file string is split on ':'. The first part is the label, and only
			// when there are exactly three parts is the second part added on a new line.
			string[] elements = challengeFile.Split( new char[] { ':' } );
			
			itemButtons[ index ].SetEnable( true );
			itemTexts[ index ].text = elements[ 0 ];

			if( elements.Length == 3 )
			{
				itemTexts[ index ].text += "\n" + elements[ 1 ];
			}			

			// details signal...
			GameObject stateGObj = null;
			int status = ChallengeSaveData.Instance().GetStatus( currIndex );

			// Each known status loads its sign and is stored for the slot. Any other status gets
			// the disabled sign and keeps slot status 0.
			switch( status )
			{
			case ChallengeSaveData.Status_Bronze:
				stateGObj = ( GameObject )Resources.Load( Sign_Bronze );
				itemStatus[ index ] = ChallengeSaveData.Status_Bronze;
				break;

			case ChallengeSaveData.Status_Silver:
				stateGObj = ( GameObject )Resources.Load( Sign_Silver );
				itemStatus[ index ] = ChallengeSaveData.Status_Silver;
				break;

			case ChallengeSaveData.Status_Gold:
				stateGObj = ( GameObject )Resources.Load( Sign_Gold );
				itemStatus[ index ] = ChallengeSaveData.Status_Gold;
				break;

			case ChallengeSaveData.Status_GreenLite:
				stateGObj = ( GameObject )Resources.Load( Sign_GreenLite );
				itemStatus[ index ] = ChallengeSaveData.Status_GreenLite;
				break;

			case ChallengeSaveData.Status_WIP:
				stateGObj = ( GameObject )Resources.Load( Sign_WIP );
				itemStatus[ index ] = ChallengeSaveData.Status_WIP;
				break;

			case ChallengeSaveData.Status_Finished:
				stateGObj = ( GameObject )Resources.Load( Sign_Done );
				itemStatus[ index ] = ChallengeSaveData.Status_Finished;
				break;

			default:
				stateGObj = ( GameObject )Resources.Load( Sign_Disabled );
				break;
			}

			if( stateGObj )
			{
				GameObject gObj = ( GameObject )Instantiate( stateGObj );
				gObj.name = "Sign_State_" + itemTexts[ index ].text;

				gObj.transform.parent = itemSigns[ index ].transform;
				gObj.transform.localPosition = Vector3.zero;
				gObj.transform.localScale = Vector3.one;

				itemStates.Add( gObj );
			}
		}
	}

	/// <summary>
	/// Sets the page defaults in Awake, before Start reads and adjusts them.
	/// </summary>
	void Awake()
	{
		pageCurrent = 0;
		pageTotal = 1;
		challengeIdx = 0;
	}

	// Use this for initialization
	void Start ()
	{
		TheGame.Instance.LoadChallengeData();
		ChallengeSaveData.Instance().refresh();

		// The page size follows the number of slot buttons.
		itemsPerPage = itemButtons.Count;

		itemStatus = new List<int>();
		for( int index = 0; index < itemButtons.Count; index++ )
		{
			itemStatus.Add( 0 );
		}

		itemStates = new List<GameObject>();
		// Example: 13 challenges with 6 slots give Ceiling(13 / 6) = 3 pages.
		pageTotal = ( int )System.Math.Ceiling( ( ( double )TheGame.Instance.GetChallengeCount() / ( double )itemsPerPage ) );

		// A saved challenge ID above 0 is split into page and slot by repeated subtraction; for
		// example, 14 with 6 slots gives page 2, slot 2. Otherwise TheGame's current ID is split
		// by / and %. With neither, the first slot of page 0 is used.
		challengeIdx = ChallengeSaveData.Instance().GetChallengeID();
		if( challengeIdx > 0 )
		{
			while( challengeIdx >= itemButtons.Count )
			{
				pageCurrent++;
				challengeIdx -= itemButtons.Count;
			}
		}
		else if( TheGame.Instance.GetChallengeID() > 0 )
		{
			pageCurrent = TheGame.Instance.GetChallengeID() / itemButtons.Count;
			challengeIdx = TheGame.Instance.GetChallengeID() % itemButtons.Count;
		}
		else
		{
			challengeIdx = 0;
		}

		// Coming from game selection, the buttons stay disabled until OnLoadingOutEnded. Coming
		// from car selection, the fader is hidden and inputs are enabled at once.
		string prevState = StateManager.Instance.GetPrevState();
		if( prevState == "GameSelection" )
		{
			_disableButtons();

			LoadingFader.Instance.StartFadeOut();
			HudEventsManager.Instance.AddListener( this, "OnLoadingOutEnded" );
		}
		else if( prevState == "CarSelection" )
		{
			LoadingFader.Instance.HideAll();
			_enableButtons();
		}
		else
		{
			LoadingFader.Instance.StartFadeOut();
			HudEventsManager.Instance.AddListener( this, "OnLoadingOutEnded" );
		}

		itemNext.text = string.Empty;
		// The page must be built before the details, because _refreshChallengeDetails reads the
		// itemStatus values filled here.
		_checkPageButtonStatus();

		_refreshChallengeID();
		_refreshChallengeDetails();

		pageText.text = string.Format( "{0:0}/{1:0}", ( pageCurrent + 1 ), pageTotal );

		HudEventsManager.Instance.AddListener( this, "ChallengeButtonBack_Tap" );
		HudEventsManager.Instance.AddListener( this, "ChallengeButtonNext_Tap" );

		HudEventsManager.Instance.AddListener( this, "ItemButton1_Tap" );
		HudEventsManager.Instance.AddListener( this, "ItemButton2_Tap" );
		HudEventsManager.Instance.AddListener( this, "ItemButton3_Tap" );
		HudEventsManager.Instance.AddListener( this, "ItemButton4_Tap" );
		HudEventsManager.Instance.AddListener( this, "ItemButton5_Tap" );
		HudEventsManager.Instance.AddListener( this, "ItemButton6_Tap" );

		HudEventsManager.Instance.AddListener( this, "ChallengeButtonLeft_Tap" );
		HudEventsManager.Instance.AddListener( this, "ChallengeButtonRight_Tap" );

		stateEnd = false;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// While stateEnd is set, endDelay counts down and then TheGame receives challengeIdx. A
		// value of -1 returns to game selection; any other value selects challenge mode and opens
		// car selection. Destroy(this) removes only this component, so the switch happens once.
		if( stateEnd )
		{
			endDelay -= Time.deltaTime;
			if( endDelay < 0.0f )
			{
				TheGame.Instance.SetChallenge( challengeIdx );

			    if ( challengeIdx < 0 )
		        {
				    StateManager.Instance.Goto( "GameSelection", "loading", false );
		        }
		        else
		        {
					TheGame.Instance.SetMode( TheGame.GameMode_Challenge );
					
				    StateManager.Instance.Goto( "CarSelection", "loading", false );
		        }
				
				Destroy(this);
				return;
			}
		}

		if( TheGame.Instance.IsRunningMobile() )
		{
			_handleTouchInputs();
		}
		else
		{
			_handleMouseInputs();
		}
	}

	void _handleMouseInputs()
	{
	}

	void _handleTouchInputs()
	{
		
	}

	/// <summary>
	/// Disables input, marks the exit with -1 and plays the loading fade-in. OnLoadingInEnded then
	/// sets stateEnd, and endDelay is left at its current value, which is zero unless it was set
	/// earlier.
	/// </summary>
	private void ChallengeButtonBack_Tap(Component sender)
	{
		_disableButtons();
		challengeIdx = -1;

		LoadingFader.Instance.Rewind();
		LoadingFader.Instance.StartFadeIn( false, false, false );
		HudEventsManager.Instance.AddListener( this, "OnLoadingInEnded" );
	}

	/// <summary>
	/// Converts the slot into an absolute index; for example, page 2 with 6 buttons and slot 3
	/// gives 15. Leaves after 0.33 s without a fade.
	/// </summary>
	private void ChallengeButtonNext_Tap(Component sender)
	{
		_disableButtons();
		
		int challengeOffset = pageCurrent * itemButtons.Count;		
		challengeIdx += challengeOffset;

		stateEnd = true;
		endDelay = 0.33f;
	}

	/// <summary>
	/// Steps one page back, clamped at 0. Only a real page change resets the selection to slot 0
	/// and rebuilds the page; the page text is rewritten either way.
	/// </summary>
	private void ChallengeButtonLeft_Tap(Component sender)
	{
		int prevCurrent = pageCurrent;

		pageCurrent--;
		if( pageCurrent <= 0 )
		{
			pageCurrent = 0;
		}

		if( prevCurrent != pageCurrent )
		{
			challengeIdx = 0;
			
			_checkPageButtonStatus();
			_refreshChallengeID();
			_refreshChallengeDetails();
		}

		pageText.text = string.Format( "{0:0}/{1:0}", ( pageCurrent + 1 ), pageTotal );
	}

	/// <summary>
	/// Steps one page forward, clamped at pageTotal - 1, with the same rebuild rule as the left
	/// button.
	/// </summary>
	private void ChallengeButtonRight_Tap(Component sender)
	{
		int prevCurrent = pageCurrent;

		pageCurrent++;
		if( pageCurrent >= pageTotal )
		{
			pageCurrent = ( pageTotal - 1 );
		}

		if( prevCurrent != pageCurrent )
		{
			challengeIdx = 0;

			_checkPageButtonStatus();
			_refreshChallengeID();
			_refreshChallengeDetails();
		}

		pageText.text = string.Format( "{0:0}/{1:0}", ( pageCurrent + 1 ), pageTotal );
	}

	/// <summary>
	/// Each item handler selects its fixed slot, 0 to 5, on the current page and redraws the
	/// highlight and the details.
	/// </summary>
	private void ItemButton1_Tap(Component sender)
	{
		challengeIdx = 0;

		_refreshChallengeID();
		_refreshChallengeDetails();
	}

	private void ItemButton2_Tap(Component sender)
	{
		challengeIdx = 1;

		_refreshChallengeID();
		_refreshChallengeDetails();
	}

	private void ItemButton3_Tap(Component sender)
	{
		challengeIdx = 2;

		_refreshChallengeID();
		_refreshChallengeDetails();
	}

	private void ItemButton4_Tap(Component sender)
	{
		challengeIdx = 3;

		_refreshChallengeID();
		_refreshChallengeDetails();
	}

	private void ItemButton5_Tap(Component sender)
	{
		challengeIdx = 4;

		_refreshChallengeID();
		_refreshChallengeDetails();
	}

	private void ItemButton6_Tap(Component sender)
	{
		challengeIdx = 5;
		
		_refreshChallengeID();
		_refreshChallengeDetails();
	}

	/// <summary>
	/// Raised when the unlock box closes; the inputs that were held disabled during it are enabled
	/// here.
	/// </summary>
	private void OnUIUnlockBoxEnded(Component sender)
	{
		_enableButtons();
	}	

	/// <summary>
	/// After the fade-out, a pending unlock is shown once in a UIUnlockBox and then cleared from
	/// TheGame, and inputs wait for OnUIUnlockBoxEnded. With nothing pending, inputs are enabled at
	/// once.
	/// </summary>
	private void OnLoadingOutEnded(Component sender)
	{
		if( TheGame.Instance.HasUnlockData() )
		{
			_disableButtons();

			GameObject unlockObj = ( GameObject )Resources.Load( "Prefabs/UI/UIUnlockBox" );
			GameObject instanceObj = ( GameObject )Instantiate( unlockObj );
			
			if( instanceObj )
			{
				unlockBox = instanceObj.GetComponent< UIUnlockBox >();
			}
			
			TheGame._UnlockData unlockData = TheGame.Instance.GetUnlockData();
			
			unlockBox.Show();
			unlockBox.SetContext( unlockData.context );

			TheGame.Instance.ClearUnlockData();
			
			HudEventsManager.Instance.AddListener( this, "OnUIUnlockBoxEnded" );
		}
		else
		{
			_enableButtons();
		}
	}
	
	/// <summary>
	/// Called when the fade started by Back ends; Update then performs the state switch.
	/// </summary>
	private void OnLoadingInEnded(Component sender)
	{
		stateEnd = true;
	}
}
