/*
 * Runs the championship car-picking screen. Start reads the car list and the saved championship
 * car and paint, clamps them, builds the spinning display car and registers the tap handlers with
 * HudEventsManager by method name. The left and right arrows move carID past cars whose saved
 * status is below 1 and rebuild the model and paint button. The paint button cycles through the
 * unlocked paints of that car. Back and Next both finish in Update once stateEnd is set: Back sets
 * it at once, while Next first stores the choice in GameSaveData and waits for OnLoadingInEnded.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChampCarSelection : MonoBehaviour
{	
	public TextAsset settingText;	

	public GameObject carLayout;
	public GameObject carDetails;

	public GameObject carShowBase;
	public GameObject carShadow;
	
	public ButtonBasic arrowLeft;
	public ButtonBasic arrowRight;
	
	public ButtonBasic buttonBack;
	public ButtonBasic buttonNext;
	public ButtonBasic buttonCarPaint;

	public TextMesh textButtonStart;
	public TextMesh textLockedInfo;
	public TextMesh textCarClass;
	
	public GameObject iconLocked;
	public GameObject newPostNote;

	/// <summary>
	/// Data of the car at carList[carID]. _refreshShowCar reads its icon, details and level, so it
	/// must be updated before that call.
	/// </summary>
	private TheGame._CarData currInfo;
	private List<TheGame._CarData> carList;	
	private Dictionary<string, string> objDict;
	private GameObject showCar;
	

	/// <summary>
	/// Rotation step reused every frame; only y is ever set, so the show base spins about its y
	/// axis.
	/// </summary>
	private Vector3 localRot = Vector3.zero;
	
	private Vector3 inputPos;
	
	/// <summary>
	/// Index into carList and into the saved car statuses. Back sets it to -1 so that Update
	/// returns to the track info screen instead of loading the race.
	/// </summary>
	private int carID;
	private int paintID;
	
	/// <summary>
	/// Set at once by Back, or by OnLoadingInEnded after Next. From then on Update only counts
	/// smallDelay down and then switches state.
	/// </summary>
	private bool stateEnd;
	private bool isMin;
	private bool isMax;

	private float smallDelay;
	
	public string filePath = string.Empty;

	// Logic
	void _refreshArrowsColor()
	{
		textLockedInfo.text = string.Empty;

		if( iconLocked )
		{
			iconLocked.SetActive( false );	
		}
		
		int carStatus = 0;
		int availableCount = 0;
		int carLeftCount = 0;
		
		// A car counts as available when its saved status is above 0; only available cars before
		// carID add to carLeftCount.
		for( int index = 0; index < TheGame.Instance.GetCarDataCount(); index++ )
		{
			carStatus = GameSaveData.Instance().GetCarStatus( index );

			if( carStatus > 0 )
			{
				availableCount++;
				if( index < carID ) carLeftCount++;
			}
		}
		
		// With one unlocked car or none there is nowhere to move, so both arrows are disabled.
		if( availableCount <= 1 )
		{
			isMin = true;
			isMax = true;
		}
		else
		{
			isMin = ( carLeftCount <= 0 );
			isMax = ( carLeftCount >= availableCount - 1 );
			
			if( !isMax )
			{
				isMax = ( availableCount <= 1 );
			}
		}
		
		if( isMin )
		{
			arrowLeft.SetEnable( false );
		}
		else
		{
			arrowLeft.SetEnable( true );
		}
		
		if( isMax )
		{
			arrowRight.SetEnable( false );
		}
		else
		{
			arrowRight.SetEnable( true );
		}
	}

	/// <summary>
	/// Shows the paint button only when the current car has more than one unlocked paint, since a
	/// single paint leaves nothing to cycle to.
	/// </summary>
	void _checkCarPaintings()
	{
		if( buttonCarPaint )
		{
			int checkCount = 0;

			for( int index = 0; index < GameSaveData.PaintTotal; index++ )
			{
				int paintStatus = GameSaveData.Instance().GetCarPaintStatus( carID, index );

				if( paintStatus > 0 )
				{
					checkCount++;
				}
			}

			if( checkCount > 1 )
			{
				buttonCarPaint.gameObject.SetActive( true );
			}
			else
			{
				buttonCarPaint.gameObject.SetActive( false );
			}
		}
	}
	
	/// <summary>
	/// Fills every material slot of the renderer with the one material loaded from strMat, keeping
	/// the slot count unchanged.
	/// </summary>
	void _changeMaterial( ref GameObject gObj, string strMat )
	{
		if( gObj.renderer )
		{
			Material mat = ( Material ) Resources.Load( strMat );
			Material[] mats = new Material[ gObj.renderer.materials.Length ];
			
			for( int index = 0; index < gObj.renderer.materials.Length; index++ )
			{
				mats[ index ] = mat;
			}
			
			// Assigning a whole new array is what applies the change, because reading
			// Renderer.materials returns a copy.
			gObj.renderer.materials = mats;
		}
	}
	
	/// <summary>
	/// Instantiates the decal prefab as a child of the shown car at zero local offset and rotation.
	/// It is kept in decalPref so that the next paint refresh can destroy it.
	/// </summary>
	void _addDecalsToCar( ref ShowCar showCar, string strDecal )
	{
		if( showCar )
		{
			GameObject decalGObj = ( GameObject ) Resources.Load( strDecal );
			if( decalGObj )
			{
				showCar.decalPref = ( GameObject ) Instantiate( decalGObj );
				if( showCar.decalPref )
				{
					showCar.decalPref.transform.parent = showCar.gameObject.transform;
					showCar.decalPref.transform.localPosition = Vector3.zero;
					showCar.decalPref.transform.localRotation = Quaternion.identity;
				}
			}
		}
	}
	
	/// <summary>
	/// Applies paint paintID only when that paint is unlocked; otherwise the model keeps its
	/// current look. The body material changes only for a path containing "Materials". Any previous
	/// decal is removed before a new one is added from a path containing "Prefabs", so a paint
	/// without such a path leaves the car with no decal.
	/// </summary>
	void _refreshCarPainting()
	{
		int paintState = GameSaveData.Instance().GetCarPaintStatus( carID, paintID );
		
		if( paintState > 0 )
		{
			TheGame._PaintData paintData = TheGame.Instance.GetCarPaint( carID, paintID );
			
			string matPath = paintData.material;
			string decPath = paintData.prefab;
			
			ShowCar showObj = showCar.GetComponent<ShowCar>();
			if( showObj )
			{
				if( matPath.Contains( "Materials" ) )
				{
					_changeMaterial( ref showObj.carBody, matPath );
				}
				
				if( showObj.decalPref )
				{
					DestroyObject( showObj.decalPref );
				}
				
				if( decPath.Contains( "Prefabs" ) )
				{
					_addDecalsToCar( ref showObj, decPath );
				}
			}
		}
	}
	
	/// <summary>
	/// Advances paintID to the next unlocked paint of the current car and wraps to 0 past the end.
	/// Example: PaintTotal 4, paintID 1, and only paint 3 unlocked above it, so 2 is skipped and 3
	/// is chosen. The next tap reaches 4 and wraps to 0 without checking that paint's status.
	/// </summary>
	private void ChampCarPaintButton_Tap(Component sender)
	{
		while( paintID < GameSaveData.PaintTotal )
		{
			paintID++;

			// disable-mode
			if( paintID >= GameSaveData.PaintTotal )
			{
				paintID = 0;
				break;
			}
			// skip invalid
			else if( GameSaveData.Instance().GetCarPaintStatus( carID, paintID ) > 0 )
			{
				break;
			}
		}
		_refreshCarPainting();
	}
	
	/// <summary>
	/// Moves carID down to the nearest car with status 1 or more. If no such car exists below,
	/// carID returns to its previous value and nothing is rebuilt.
	/// </summary>
	private void ChampCarLeftButton_Tap(Component sender)
	{
		{
			int prevSelected = carID;
			carID--;
			
			int carStatus = GameSaveData.Instance().GetCarStatus( carID );
			
			while( carStatus < 1 )
			{
				carID--;
				
				if( carID < 0 )
				{
					carID = prevSelected;
					break;
				}
				
				carStatus = GameSaveData.Instance().GetCarStatus( carID );
			}
			
			_refreshArrowsColor();
			currInfo = carList[ carID ];
	
			// Only an actual change of car resets the paint to 0 and rebuilds the model and the
			// paint button.
			if( prevSelected != carID )
			{
				paintID = 0;

				_refreshShowCar();
				_checkCarPaintings();
			}
		}		
	}
	
	/// <summary>
	/// Mirror of the left arrow: steps up until it finds an unlocked car or reaches the end of the
	/// car data.
	/// </summary>
	private void ChampCarRightButton_Tap(Component sender)
	{
		{
			int prevSelected = carID;
			carID++;
			
			int carStatus = GameSaveData.Instance().GetCarStatus( carID );
			
			while( carStatus < 1 )
			{
				carID++;
				
				if( carID >= TheGame.Instance.GetCarDataCount() )
				{
					carID = prevSelected;
					break;
				}
				
				carStatus = GameSaveData.Instance().GetCarStatus( carID );
			}
			
			_refreshArrowsColor();
			currInfo = carList[ carID ];
	
			if( prevSelected != carID )
			{
				paintID = 0;
				_refreshShowCar();
				_checkCarPaintings();
			}
		}	
	}
	
	/// <summary>
	/// Disables input and marks the exit with carID -1, so after 0.33 s Update goes back to the
	/// track info screen.
	/// </summary>
	private void ChampCarBackButton_Tap(Component sender)
	{
		_disableButtons();

		carID = -1;
		paintID = 0;

		stateEnd = true;
		smallDelay = 0.33f;
	}
	
	/// <summary>
	/// Commits the chosen car and paint to TheGame and to the championship save slots, then starts
	/// the loading fade. Update only starts counting down the 1.333 s delay after OnLoadingInEnded
	/// sets stateEnd.
	/// </summary>
	private void ChampCarNextButton_Tap(Component sender)
	{
		_disableButtons();
		
		TheGame.Instance.SetCar( carID );
		TheGame.Instance.SetPaint( paintID );
		
		GameSaveData.Instance().SetChampLevel( TheGame.Instance.GetChampLevel() );
		GameSaveData.Instance().SetChampTrack( TheGame.Instance.GetTrackID() );
		GameSaveData.Instance().SetChampCar( carID );
		GameSaveData.Instance().SetChampPaint( paintID );

		// check renew !
		if( GameSaveData.Instance().IsRenew() )
		{
			ScoresManager.Instance().ResetScores( TheGame.GameMode_Champ, TheGame.Instance.GetChampLevel() );
			ScoresManager.Instance().Save();
			
			GameSaveData.Instance().ApplyRenew();
		}
		
		smallDelay = 1.333f;

		HudEventsManager.Instance.AddListener( this, "OnLoadingInEnded" );
		LoadingFader.Instance.StartFadeIn( 
			false, // doCoroutine
			true,  // doCar
			true   // doTips
			);

		CarAIManager.Instance.Clear();
	}

	/// <summary>
	/// When the part's renderer has more than one material, puts the white car material in the
	/// second slot and keeps the first.
	/// </summary>
	private void _hideCarDarkenLayer( ref GameObject _carObj )
	{
		if( _carObj && _carObj.renderer )
		{
			Material _whiteMaterial = (Material)Resources.Load( "Materials/Car/CarCleanWhite" );

			if( _carObj.renderer.materials.Length > 1 )
			{
				Material[] _materials = _carObj.renderer.materials;
				_materials[ 0 ] = _carObj.renderer.materials[ 0 ];
				_materials[ 1 ] = _whiteMaterial;

				_carObj.renderer.materials = _materials;
			}
		}
	}

	/// <summary>
	/// Replaces the displayed car with a new instance of "Prefabs/Cars/" plus currInfo.icon,
	/// parented to the show base so that it spins with it.
	/// </summary>
	private void _refreshShowCar()
	{	
		string _fullPath = "Prefabs/Cars/" + currInfo.icon;

		if( showCar )
		{
			DestroyObject( showCar );
		}
		
		GameObject _carPref = ( GameObject )Resources.Load( _fullPath );

		if( _carPref )
		{
			showCar = ( GameObject )Instantiate( _carPref );
			
			if( showCar )
			{				
				// Keeps the prefab's own local height and zeroes x and z to centre the car on the
				// base.
				Vector3 _pos = showCar.transform.localPosition;
				_pos.x = 0f;
				_pos.z = 0f;

				showCar.transform.parent = carShowBase.transform;
				showCar.transform.localPosition = _pos;
				showCar.transform.localRotation = Quaternion.identity;
				
				if( carShadow )
				{
					ShowCar _showCar = showCar.GetComponent< ShowCar >();
					
					if( _showCar )
					{
						// The shadow takes x and y from the car's shadowSize and keeps z at 1.
						Vector3 _shadowSize = Vector3.one;
						_shadowSize.x = _showCar.shadowSize.x;
						_shadowSize.y = _showCar.shadowSize.y;
						carShadow.transform.localScale = _shadowSize;

						_hideCarDarkenLayer( ref _showCar.carBody );
						_hideCarDarkenLayer( ref _showCar.carWheelFL );
						_hideCarDarkenLayer( ref _showCar.carWheelFR );
						_hideCarDarkenLayer( ref _showCar.carWheelRL );
						_hideCarDarkenLayer( ref _showCar.carWheelRR );
					}
				}
			}
		
			if( carDetails )
			{
				_fullPath = "Materials/UI/" + currInfo.details;

				Material _detailsMaterial = ( Material )Resources.Load( _fullPath );
				Material[] materials = new Material[ carDetails.renderer.materials.Length ];
				
				for( int index = 0; index < carDetails.renderer.materials.Length; index++ )
				{
					materials[ index ] = _detailsMaterial;
				}
				
				carDetails.renderer.materials = materials;
			}
		}
		
		// The new-car note appears only for status exactly 1, whereas the arrows treat any status
		// above 0 as available.
		if( GameSaveData.Instance().GetCarStatus( carID ) == 1 )
		{
			newPostNote.SetActive( true );
		}
		else
		{
			newPostNote.SetActive( false );
		}
		
		if( textCarClass )
		{
			textCarClass.text = "Class " + currInfo.level.ToString();
		}
	}

	void _enableButtons()
	{
		arrowLeft.allowInputs 	= true;
		arrowRight.allowInputs 	= true;
		buttonBack.allowInputs 	= true;
		buttonNext.allowInputs 	= true;
		buttonCarPaint.allowInputs 	= true;
	}
	
	void _disableButtons()
	{
		arrowLeft.allowInputs 	= false;
		arrowRight.allowInputs 	= false;
		buttonBack.allowInputs 	= false;
		buttonNext.allowInputs	= false;
		buttonCarPaint.allowInputs 	= false;
	}
	
	void _prepareToRace()
	{
		TheGame.Instance.SetCar( carID );
		TheGame.Instance.SetRaceStatus( TheGame.RacePrepare );
	}

	/// <summary>
	/// Order matters here. carID is clamped into the list range and currInfo is set before
	/// _refreshShowCar reads it, and the paint is applied only after the model exists. A saved car
	/// or paint below 0 falls back to 0.
	/// </summary>
	void Start()
	{
		carList = new List<TheGame._CarData>();
		if( !TheGame.Instance.GetCarDataList( ref carList ) )
		{
			Debug.LogError( "CarSelection : Startup get car data list error !" );
		}
		
		smallDelay = 0.0f;		
		stateEnd = false;
		
		paintID = GameSaveData.Instance().GetChampPaint();
		if( paintID < 0 ) paintID = 0;
		
		carID = GameSaveData.Instance().GetChampCar();
		if( carID < 0 ) carID = 0;
		if( carID > carList.Count-1 ) carID = carList.Count-1;
		_refreshArrowsColor();
		
		currInfo = carList[ carID ];
		
		_refreshShowCar();

		_checkCarPaintings();
		_refreshCarPainting();
		
		if( carShowBase )
		{
			int champLevel = TheGame.Instance.GetChampLevel();
			int champTrack = TheGame.Instance.GetTrackID(); 
			
			TheGame._TrackData trackData = new TheGame._TrackData();
			TheGame.Instance.GetTrackData( champLevel, champTrack, ref trackData );
			
			// The show base material is chosen by the status of the current championship track.
			string showbasePath = "Materials/UI/showbase_" + trackData.status;
			
			if( carShowBase.renderer )
			{
				Material showbaseMaterial = ( Material ) Resources.Load( showbasePath );
				Material[] materials = new Material[ carShowBase.renderer.materials.Length ];
				
				for( int index = 0; index < carShowBase.renderer.materials.Length; index++ )
				{
					materials[ index ] = showbaseMaterial;
				}
				
				carShowBase.renderer.materials = materials;
			}
			
			// Turns the base by one frame's worth in Start; Update then turns it by 10 degrees per
			// second.
			localRot.y = Time.deltaTime;
			carShowBase.transform.Rotate( localRot );
		}
		
		// The listener strings are the names of the tap handler methods in this class.
		HudEventsManager.Instance.AddListener( this, "ChampCarLeftButton_Tap" );
		HudEventsManager.Instance.AddListener( this, "ChampCarRightButton_Tap" );
		HudEventsManager.Instance.AddListener( this, "ChampCarBackButton_Tap" );
		HudEventsManager.Instance.AddListener( this, "ChampCarNextButton_Tap" );
		
		HudEventsManager.Instance.AddListener( this, "ChampCarPaintButton_Tap" );
		
		_enableButtons();
	}
	
	/// <summary>
	/// While stateEnd is set, Update only counts the delay down. It then switches to RaceLoad, or
	/// for carID -1 clears the car in TheGame and goes to ChampionTrackInfo. Destroy(this) removes
	/// only this component, so the switch happens once.
	/// </summary>
	void Update()
	{
		if( stateEnd )
		{
			smallDelay -= Time.deltaTime;
			if( smallDelay < 0.0f )
			{
				if( carID >= 0 )
				{
					StateManager.Instance.Goto( "RaceLoad", "loading", false );
				}
				else
				{
					TheGame.Instance.SetCar( -1 );
					StateManager.Instance.Goto( "ChampionTrackInfo", "loading", false );
				}
				
				Destroy(this);
			}
			return;
		}
		
		if( carShowBase )
		{
			// 10 degrees per second about y, scaled by deltaTime so the speed does not depend on
			// frame rate.
			localRot.y = 10.0f * Time.deltaTime;
			carShowBase.transform.Rotate( localRot );
			
			DebugText.Instance.print( localRot.ToString() );
		}
		
		DebugText.Instance.print( "curr. car : " + carID.ToString() );
	}

	#region EVENT_HANDLERS
	
	/// <summary>
	/// Called when the loading fade-in started by Next has ended; it lets Update begin the
	/// countdown.
	/// </summary>
	private void OnLoadingInEnded(Component sender)
	{
		stateEnd = true;
	}
	
	#endregion
}
