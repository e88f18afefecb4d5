/*
 * Runs the shop scene. It shows one car model on a turntable and switches between the cars page
 * and the paints page. Page and status events become model changes and coloured warning text, and
 * dragging across the collider named ShopRollCarArea rotates the turntable. Start sets up cars
 * mode, shows a one-time garage tutorial if its flag bit is clear, and starts the fade-out.
 * Listeners are registered only when that fade ends with no tutorial up. The back button fades in,
 * and once that finishes Update moves to the GameSelection state.
 */
using UnityEngine;

public class ShopMainMenu : MonoBehaviour {

	/// <summary>
	/// These event names match the strings ShopCarsPage dispatches and the handler method names
	/// below.
	/// </summary>
	public const string ShopItemCanBuy="ItemCanBuy";
	public const string ShopCarOwned="CarOwned";
	public const string ShopItemOwned="ItemOwned";
	public const string ShopCarLocked="CarLocked";
	public const string ShopNotEnoughPoints="NotEnoughPoints";
	public const string ShopCarHide4HardMode="CarHidden4HardMode";
	public const string ShopCarHide4SuperMode="CarHidden4SuperMode";
	public const string ShopCarHide4Challenge10="CarHidden4Challenge10";
	public const string ShopCarHide4Challenge20="CarHidden4Challenge20";
	public const string ShopRefreshOwnedPoints="RefreshOwnedPoints";
	
	/// <summary>
	/// shopMode selects which page is live; a mode-switch tap does nothing when its mode is already
	/// current.
	/// </summary>
	private const int ShopMode_Cars=1;
	private const int ShopMode_Paints=2;
	
	// define button shutter
	public ButtonBasic buttonBack;
	
	public ButtonBasic buttonCars;
	public ButtonBasic buttonPaints;
	
	public GameObject arrowCars;
	public GameObject arrowPaints;
	
	public GameObject pageCars;
	public GameObject pagePaints;
		
	public TextMesh textOwnedPoints;
	public TextMesh textCarDetails;
	
	public TextMesh textItemName;
	public TextMesh textItemCost;
	public TextMesh textWarnings;
	
	public GameObject showRoomBase;
	public GameObject showCarShadow;
	
	public Camera inputCamera;
	
	private ShopCarsPage shopCars;
	private ShopPaintsPage shopPaints;
	private ShowCar showCar;
	private GameObject showCarDecal;

	private GameObject tutorEx;
	
	private int shopMode;
	private bool mouseDown;
	private bool rollCar;
	/// <summary>
	/// Turntable yaw in degrees, kept in 0..359 by the input handlers and reapplied whenever the
	/// model is rebuilt, so the angle survives car changes.
	/// </summary>
	private float baseRotateY=215.0f;
	private bool stateEnd;
	/// <summary>
	/// Blocks OnLoadingOutEnded while the tutorial overlay is shown; OnTutorExEnded clears it and
	/// calls OnLoadingOutEnded itself.
	/// </summary>
	private bool tutorActive;
	
	private Vector3 mousePos=Vector3.zero;
	private string carName=string.Empty;
	
	private void _disableButtons()
	{
		buttonBack.allowInputs=false;
		
		buttonCars.allowInputs=false;
		buttonPaints.allowInputs=false;
	}
	
	private void _enableButtons()
	{
		buttonBack.allowInputs=true;
		
		buttonCars.allowInputs=true;
		buttonPaints.allowInputs=true;
	}
	
	/// <summary>
	/// Swaps material slot 1 for CarCleanWhite and keeps slot 0; objects with one material or no
	/// renderer are left alone. The array is copied out, edited and assigned back because
	/// renderer.materials hands out a copy.
	/// </summary>
	private void _hideCarDarkenLayer(ref GameObject _carObj)
	{
		if ((_carObj) && (_carObj.renderer))
		{
			Material alphaMat=(Material)Resources.Load("Materials/Car/CarCleanWhite");
			if (_carObj.renderer.materials.Length>1)
			{
				Material []temp=_carObj.renderer.materials;
				temp[0]=_carObj.renderer.materials[0];
				temp[1]=alphaMat;
				_carObj.renderer.materials=temp;
			}
		}
	}
	
	/// <summary>
	/// Destroys the previous model and decal, then instantiates the prefab named by the car's icon
	/// under showRoomBase at the prefab's own height. It sizes the shadow from shadowSize and fills
	/// the name, cost and info text, which update even when the prefab fails to load.
	/// </summary>
	private void _changeShowCar(int carID)
	{
		if(showCar)
		{
			DestroyObject(showCar.gameObject);
			Destroy(showCar);
		}

		if (showCarDecal)
			DestroyObject(showCarDecal);
	
		// get car base prefab
		TheGame._CarData carData=TheGame.Instance.GetCarData(carID);
		
		string CarPath="Prefabs/Cars/"+carData.icon;
		
		GameObject carObj=(GameObject)Resources.Load(CarPath);
		if (carObj)
		{
			// change 3D model --------------------------
			GameObject go=(GameObject)Instantiate(carObj);
			
			showCar=(ShowCar)go.GetComponent(typeof(ShowCar));
			
			Vector3 pos=Vector3.zero;
			pos.y=go.transform.localPosition.y;
			
			go.transform.parent=showRoomBase.transform;			
			go.transform.localPosition=pos;
			go.transform.localRotation=Quaternion.identity;
			
			// Reapplying baseRotateY keeps the angle the user last dragged to.
			showRoomBase.transform.localEulerAngles=new Vector3(0.0f,baseRotateY,0.0f);
			
			Vector3 scale=Vector3.one;
			scale.x=showCar.shadowSize.x;
			scale.y=showCar.shadowSize.y;
			
			showCarShadow.transform.localScale=scale;
			
			int status=GameSaveData.Instance().GetCarStatus(carID);
			// Statuses 0 and 1 get the clean layer; -1 and -2 keep the prefab's darkened look.
			if (status>=0) {
				_hideCarDarkenLayer(ref showCar.carBody);
				_hideCarDarkenLayer(ref showCar.carWheelFL);
				_hideCarDarkenLayer(ref showCar.carWheelFR);
				_hideCarDarkenLayer(ref showCar.carWheelRL);
				_hideCarDarkenLayer(ref showCar.carWheelRR);
			}
			
		}
		
		carName=carData.title;
		textCarDetails.text=carName;
		textItemCost.text="R.P. needed : "+carData.price;
		
		textItemName.text=carData.info;
	}
	
	/// <summary>
	/// Fills every material slot of the body with the selected paint's material, replaces the
	/// decal, and updates the cost and name text. A car with status -1 returns before anything
	/// changes, including the name text.
	/// </summary>
	private void _changeShowCarPainting(int paintID)
	{
		if (GameSaveData.Instance().GetCarStatus(shopCars.carID)==(-1)) return; // locked car, op be abort
		
		if(showCar.carBody.renderer)
		{		
			TheGame._PaintData paintData=TheGame.Instance.GetCarPaint(shopCars.carID,shopPaints.paintID);
			
			Material paintMat=(Material)Resources.Load(paintData.material);
			
			Material []newMat=new Material[showCar.carBody.renderer.materials.Length];
			for (int i=0;i<showCar.carBody.renderer.materials.Length;i++)
				newMat[i]=paintMat;
			
			showCar.carBody.renderer.materials=newMat;
		
			string decalPath;
			decalPath=paintData.prefab;
			
			if (showCarDecal)
				DestroyObject(showCarDecal);
			
			// Only prefab paths containing "Car" are treated as decals; for any other path the old
			// decal is just removed.
			if (decalPath.Contains("Car")) // decal
			{
				GameObject decalObj=(GameObject)Resources.Load(decalPath);
				if (decalObj)
				{
					showCarDecal=(GameObject)Instantiate(decalObj);
					// Placed on the Carz layer and parented at the car's origin so it turns with
					// the turntable.
					showCarDecal.layer=LayerMask.NameToLayer("Carz");
					showCarDecal.transform.parent=showCar.gameObject.transform;
					showCarDecal.transform.localPosition=Vector3.zero;
					showCarDecal.transform.localRotation=Quaternion.identity;
				}			
			}			
			
			textItemCost.text="R.P. needed : "+paintData.price;
			
		}
		
		// Numbered from 1 with two digits: paintID 0 shows "Car decal. : 01", and paintID 11 shows
		// "12".
		textItemName.text=string.Format("Car decal. : {0:00}",paintID+1);
	}
	
	private void CarPageLeftDown(Component sender){
		// ShopCarsPage has already changed carID before dispatching, so the model is rebuilt for
		// the new car.
		_changeShowCar(shopCars.carID);
	}
	
	private void CarPageRightDown(Component sender){
		_changeShowCar(shopCars.carID);
	}
	
	private void PaintPageLeftDown(Component sender){
		_changeShowCarPainting(shopPaints.paintID);
	}
	
	private void PaintPageRightDown(Component sender){
		_changeShowCarPainting(shopPaints.paintID);
	}
	
	private void ShopButtonCars_Tap (Component sender){
		if(shopMode!=ShopMode_Cars)
		{
			shopMode=ShopMode_Cars;
			
			arrowCars.SetActive(true);
			arrowPaints.SetActive(false);
			
			pageCars.SetActive(true);
			pagePaints.SetActive(false);
			
			shopCars.Show();
			
			shopPaints.Hide();
			
			// Resetting paintID and rebuilding the model drops the paint preview and decal, so the
			// cars view shows the plain model.
			shopPaints.paintID=0;
			
			_changeShowCar(shopCars.carID);
			
			HudEventsManager.Instance.AddListener(this,"CarPageLeftDown");
			HudEventsManager.Instance.AddListener(this,"CarPageRightDown");
			
			HudEventsManager.Instance.RemoveListener(this,"PaintPageLeftDown");
			HudEventsManager.Instance.RemoveListener(this,"PaintPageRightDown");
		}
	}
	
	private void ShopButtonPaints_Tap (Component sender){
		if(shopMode!=ShopMode_Paints)
		{
			shopMode=ShopMode_Paints;
			
			arrowCars.SetActive(false);
			arrowPaints.SetActive(true);
			
			pageCars.SetActive(false);
			pagePaints.SetActive(true);
			
			// The paints page is given the current car before the preview paint is applied.
			shopPaints.Show(shopCars.carID);
			
			shopCars.Hide();
			
			_changeShowCarPainting(shopPaints.paintID);
			
			HudEventsManager.Instance.AddListener(this,"PaintPageLeftDown");
			HudEventsManager.Instance.AddListener(this,"PaintPageRightDown");
			
			HudEventsManager.Instance.RemoveListener(this,"CarPageLeftDown");
			HudEventsManager.Instance.RemoveListener(this,"CarPageRightDown");
		}
	}
	
	// callback
	private void ShopButtonBack_Tap (Component sender){
		// Leaving is deferred: the fade-in's end event sets stateEnd, and Update then changes
		// state.
		_disableButtons();
		
		AudioManager.Instance.FadeMusic();
		LoadingFader.Instance.StartFadeIn(false,false,false);
		HudEventsManager.Instance.AddListener(this,"OnLoadingInEnded");		
	}
	
	// callback
	private void ItemCanBuy(Component sender)
	{
		// Green marks a positive status and red a blocking one, in this and the handlers below.
		Color c=new Color(0.0f,1.0f,0.0f,1.0f);
		textWarnings.color=c;
		textWarnings.text="You have enough point\nto get this.";
	}
	
	private void CarOwned(Component sender)
	{
		Color c=new Color(0.0f,1.0f,0.0f,1.0f);
		textWarnings.color=c;
		textWarnings.text="\nYou have sponsored.";
	}

	private void ItemOwned(Component sender)
	{
		Color c=new Color(0.0f,1.0f,0.0f,1.0f);
		textWarnings.color=c;
		textWarnings.text="\nYou owned this.";
	}
	
	private void CarLocked(Component sender)
	{
		Color c=new Color(1.0f,0.0f,0.0f,1.0f);
		textWarnings.color=c;
		textWarnings.text="Car not yet sponsored !";
	}
	
	private void NotEnoughPoints(Component sender)
	{
		Color c=new Color(1.0f,0.0f,0.0f,1.0f);
		textWarnings.color=c;
		textWarnings.text="\nNot enough Rally points !";
	}
	
	private void CarHidden4HardMode(Component sender)
	{
		Color c=new Color(1.0f,0.0f,0.0f,1.0f);
		textWarnings.color=c;
		textWarnings.text="Unlock by finish\nChampionShip Hard Mode !";
	}
	
	private void CarHidden4SuperMode(Component sender)
	{
		Color c=new Color(1.0f,0.0f,0.0f,1.0f);
		textWarnings.color=c;
		textWarnings.text="Unlock by finish\nChampionShip Super Mode !";
	}
	private void CarHidden4Challenge10(Component sender)
	{
		Color c=new Color(1.0f,0.0f,0.0f,1.0f);
		textWarnings.color=c;
		textWarnings.text="Unlock by finish\nany 10 Challenges !";
	}
	
	private void CarHidden4Challenge20(Component sender)
	{
		Color c=new Color(1.0f,0.0f,0.0f,1.0f);
		textWarnings.color=c;
		textWarnings.text="Unlock by finish\nany 20 Challenges !";		
	}
	private void RefreshOwnedPoints(Component sender)
	{
		// Dispatched after a purchase, so the balance shows the coins just spent.
		textOwnedPoints.text=GameSaveData.Instance().GetCoins().ToString();
	}
	
	private void OnTutorExEnded(Component sender)
	{
		tutorActive=false;
		OnLoadingOutEnded(null);
	}
	
	/// <summary>
	/// Tests the E04_ShowGarage bit in the tutorial flags. When the bit is clear, it creates the
	/// overlay once, shows it and records the flag, leaving the buttons off until OnTutorExEnded.
	/// When it is set, the buttons are enabled at once, though listeners still wait for the fade to
	/// end.
	/// </summary>
	private void _showTutorEx()
	{
		tutorActive=false;
		
		_disableButtons();
		
		int tutorExID=TheGame.Instance.GetTutorExID();
		
		if((tutorExID&(int)TutorialEnums.TTEx.E04_ShowGarage)==0)
		{
			if(null==tutorEx)
			{
				GameObject tutorObj=(GameObject)Resources.Load("Prefabs/UI/TutorialExOverlay");
				tutorEx=(GameObject)Instantiate(tutorObj);
			}
					
			TutorialExOverlay tutorExScript=tutorEx.GetComponent<TutorialExOverlay>();
			// Without a TutorialExOverlay component, tutorActive stays false and the fade's end
			// enables the screen as usual.
			if (tutorExScript)
			{
				tutorActive=true;
				
				tutorExScript.Show(TutorialEnums.TTEx.E04_ShowGarage);
				TheGame.Instance.SetTutorExID((int)TutorialEnums.TTEx.E04_ShowGarage);
				
				HudEventsManager.Instance.AddListener(this,"OnTutorExEnded");
			}
		}
		else
		{
			_enableButtons();
		}			
	}
	
	// __________________________________________________________________________________________________
	void Start () 
	{						
		shopCars=(ShopCarsPage)pageCars.GetComponent(typeof(ShopCarsPage));
		shopPaints=(ShopPaintsPage)pagePaints.GetComponent(typeof(ShopPaintsPage));
				
		shopMode=ShopMode_Cars;
		
		arrowCars.SetActive(true);
		arrowPaints.SetActive(false);
		
		pageCars.SetActive(true);
		pagePaints.SetActive(false);
		
		shopPaints.Hide();
		
		Color c=new Color(0.0f,1.0f,0.0f,1.0f);
		textWarnings.color=c;
		textWarnings.text="\nYou have sponsored.";
		
		textOwnedPoints.text=GameSaveData.Instance().GetCoins().ToString();
		
		_changeShowCar(shopCars.carID);
		
		// The buttons stay off until OnLoadingOutEnded runs or the tutorial ends.
		_disableButtons();
		stateEnd=false;
		
		// This must run before the fade-out starts, so tutorActive is already set when
		// OnLoadingOutEnded arrives.
		_showTutorEx();
		
		AudioManager.Instance.PlayTitle("Shopping");
		
		LoadingFader.Instance.StartFadeOut();
		HudEventsManager.Instance.AddListener(this,"OnLoadingOutEnded");
	}
	
	// Update is called once per frame
	void Update () {
		// Reached once the back fade-in has finished; only this component is destroyed, not its
		// GameObject.
		if(stateEnd)
		{			
			StateManager.Instance.Goto("GameSelection","loading",false);
			Destroy(this);
			return;
		}
		
		if (shopMode==ShopMode_Cars)
		{
			_updateShopCars();
		}
		else if (shopMode==ShopMode_Paints)
		{
			_updateShopPaints();
		}
		
		// Mobile reads the first touch; other platforms read the left mouse button.
		if (TheGame.Instance.IsRunningMobile())
		{
			_handleTouchInputs();
		}
		else
		{
			_handleMouseInputs();
		}
	}
	
	/// <summary>
	/// Registers the tap and status listeners and enables the buttons. It is skipped while a
	/// tutorial is up and rerun by OnTutorExEnded. Car page events are added only in cars mode.
	/// </summary>
	private void OnLoadingOutEnded (Component sender){
		if(tutorActive) return;
	
		HudEventsManager.Instance.AddListener(this,"ShopButtonBack_Tap");
		HudEventsManager.Instance.AddListener(this,"ShopButtonCars_Tap");
		HudEventsManager.Instance.AddListener(this,"ShopButtonPaints_Tap");
		
		HudEventsManager.Instance.AddListener(this,ShopCarOwned);
		HudEventsManager.Instance.AddListener(this,ShopItemOwned);
		HudEventsManager.Instance.AddListener(this,ShopItemCanBuy);
		HudEventsManager.Instance.AddListener(this,ShopCarLocked);
		HudEventsManager.Instance.AddListener(this,ShopNotEnoughPoints);
		HudEventsManager.Instance.AddListener(this,ShopRefreshOwnedPoints);
		
		HudEventsManager.Instance.AddListener(this,ShopCarHide4HardMode);
		HudEventsManager.Instance.AddListener(this,ShopCarHide4SuperMode);
		HudEventsManager.Instance.AddListener(this,ShopCarHide4Challenge10);
		HudEventsManager.Instance.AddListener(this,ShopCarHide4Challenge20);
		
		if(shopMode==ShopMode_Cars)
		{
			HudEventsManager.Instance.AddListener(this,"CarPageLeftDown");
			HudEventsManager.Instance.AddListener(this,"CarPageRightDown");
		}
						
		_enableButtons();
	}
	
	private void OnLoadingInEnded (Component sender) {
		stateEnd=true;
	}
	
	
	//_________________________________________________________________
	private void _handleMouseInputs()
	{
		if (Input.GetMouseButtonUp(0))
		{
			mousePos=Input.mousePosition;
			mouseDown=false;
			rollCar=false;
		}
		
		if (Input.GetMouseButtonDown(0) && (!mouseDown))
		{
			mousePos=Input.mousePosition;
			mouseDown=true;
			
			// A drag rotates only if it started on the collider named ShopRollCarArea.
			if (!rollCar)
			{
				RaycastHit hit;
				if (Physics.Raycast(inputCamera.ScreenPointToRay(mousePos), out hit)) {
		           if (hit.collider.name=="ShopRollCarArea")	
						rollCar=true;
	        	}						
			}
		}		
		
		if (mouseDown)
		{
			Vector3 mouseCurr=Input.mousePosition;
			if (rollCar)
			{
				Vector3 offCurr=mouseCurr-mousePos;
				float off=offCurr.magnitude;
				offCurr.Normalize();
				
				// Normalizing and then multiplying by the magnitude leaves the raw horizontal
				// delta, so this is dx*30*deltaTime: a 10-pixel drag right in a 1/60 s frame
				// lowers the yaw by 5 degrees.
				baseRotateY-=offCurr.x*off*30.0f*Time.deltaTime;
				// Wraps the angle: 359.5 becomes 0 and -0.2 becomes 359.
				if (baseRotateY>359.0f) baseRotateY=0.0f;
				if (baseRotateY<0.0f) baseRotateY=359.0f;
				showRoomBase.transform.localEulerAngles=new Vector3(0.0f,baseRotateY,0.0f);
			}
			
			// The anchor follows the pointer each frame, so rotation tracks per-frame movement,
			// not distance from the press point.
			mousePos=mouseCurr;
		}	
	}
	
	private void _handleTouchInputs()
	{
		if (Input.touchCount>0)
		{
			Touch touch = Input.touches[0];
			
			if (touch.phase==TouchPhase.Ended)
			{
				mousePos=touch.position;
				mouseDown=false;
				rollCar=false;
			}
			
			if (touch.phase==TouchPhase.Began && (!mouseDown))
			{
				mousePos=touch.position;
				mouseDown=true;
				
				if (!rollCar)
				{
					RaycastHit hit;
					if (Physics.Raycast(inputCamera.ScreenPointToRay(mousePos), out hit)) {
			           if (hit.collider.name=="ShopRollCarArea")	
							rollCar=true;
		        	}						
				}
			}		
			
			if (mouseDown)
			{
				Vector3 mouseCurr=touch.position;
				if (rollCar)
				{
					Vector3 offCurr=mouseCurr-mousePos;
					float off=offCurr.magnitude;
					// Moves of 4 pixels or less in a frame are ignored, and the update below still
					// moves the anchor, so very slow drags never rotate. Touch uses half the mouse
					// rate.
					if (off>4.0f) {
						offCurr.Normalize();
						
						baseRotateY-=offCurr.x*off*15.0f*Time.deltaTime;
						if (baseRotateY>359.0f) baseRotateY=0.0f;
						if (baseRotateY<0.0f) baseRotateY=359.0f;
						showRoomBase.transform.localEulerAngles=new Vector3(0.0f,baseRotateY,0.0f);
					}
				}
				
				mousePos=mouseCurr;
			}	
		}
		
	}
	
	
	
	
	
	private void _updateShopCars()
	{		
	}
	
	private void _updateShopPaints()
	{
	}
	
	
}
