/*
 * Manages the shop's car page. It holds the current carID and steps it left or right with
 * wraparound. On each change it reads the saved car status and coin balance, enables or dims the
 * buy button, and dispatches an event naming the reason. The tap handlers are registered only
 * after the loading fade ends or when Show is called, and Hide removes them, so the parent menu
 * can switch pages. Buying spends coins, marks the car owned, saves, and dispatches a refresh of
 * the coin display.
 */
using UnityEngine;

public class ShopCarsPage : MonoBehaviour {

	/// <summary>
	/// These are dispatched after a step, once carID and the status event are already updated, so
	/// listeners read the new carID.
	/// </summary>
	public const string CarPageLeftDown="CarPageLeftDown";
	public const string CarPageRightDown="CarPageRightDown";
	
	public ButtonBasic buttonLeft;
	public ButtonBasic buttonRight;
	public ButtonBasic buttonBuy;
	public TextMesh textButtonBuy;
	public GameObject lockIcon;
	
	[HideInInspector]	public int carID;
	
	/// <summary>
	/// Buy is enabled only for status 0, and then only when the coins cover the price.
	/// </summary>
	private int carStatus;	//	-2:unauthorize,	-1:lock car, 0:not owned, 1:owned
	
	private void _enableButtons()
	{
		buttonLeft.allowInputs=true;
		buttonRight.allowInputs=true;
		buttonBuy.allowInputs=true;
	}
	
	private void _disableButtons()
	{
		buttonLeft.allowInputs=false;
		buttonRight.allowInputs=false;
		buttonBuy.allowInputs=false;
	}
	
	// __________________________________________________________________________________________________
	void Start () 
	{
		textButtonBuy.text="Get\nSponsored";
		
		_updateDetails();
		_disableButtons();
		HudEventsManager.Instance.AddListener(this,"OnLoadingOutEnded");		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
	
	
	
	private void OnLoadingOutEnded(Component sender)
	{
		_enableButtons();
		
		HudEventsManager.Instance.AddListener(this,"ShopCarsLeft_Tap");
		HudEventsManager.Instance.AddListener(this,"ShopCarsRight_Tap");
		HudEventsManager.Instance.AddListener(this,"ShopButtonBuyCar_Tap");
	}
	
	// __________________________________________________________________________________________________
	private void _updateDetails()
	{
		carStatus = GameSaveData.Instance().GetCarStatus(carID);
		// Status -1 dims the button. For car IDs 2 to 5 it also dispatches the matching
		// unlock-hint event; other locked IDs dispatch nothing.
		if (carStatus==(-1))	// locked car
		{
			buttonBuy.SetEnable(false); 
			Color c = textButtonBuy.color;
            c.a = 0.25f;
            textButtonBuy.color = c;

			if(carID==2)
			{
				HudEventsManager.Instance.Dispatch(this,"CarHidden4HardMode");
			}
			else if(carID==3)	HudEventsManager.Instance.Dispatch(this,"CarHidden4SuperMode");
			else if(carID==4)	HudEventsManager.Instance.Dispatch(this,"CarHidden4Challenge10");
			else if(carID==5)	HudEventsManager.Instance.Dispatch(this,"CarHidden4Challenge20");
		}
		else if (carStatus==0)		// can buy
		{
			TheGame._CarData carData=TheGame.Instance.GetCarData(carID);
			int purchasePrice=carData.price;

			// Example: a price of 500 with 499 coins dims the button and dispatches
			// NotEnoughPoints, while 500 coins enables it.
			if(GameSaveData.Instance().GetCoins()>=purchasePrice)
			{
				buttonBuy.SetEnable(true); 
				Color c = textButtonBuy.color;
            	c.a = 1.0f;
            	textButtonBuy.color = c;

				HudEventsManager.Instance.Dispatch(this,"ItemCanBuy");

				
			}
			else								// cannot buy
			{
				buttonBuy.SetEnable(false); 
				Color c = textButtonBuy.color;
            	c.a = 0.25f;
            	textButtonBuy.color = c;

				HudEventsManager.Instance.Dispatch(this,"NotEnoughPoints");
			}
		}
		else	// car owned, status => 1
		{
			// This branch is reached for every status other than -1 and 0.
			buttonBuy.SetEnable(false); 
			Color c = textButtonBuy.color;
	        c.a = 0.25f;
	        textButtonBuy.color = c;
			HudEventsManager.Instance.Dispatch(this,"CarOwned");
		}
	}
	
	private void ShopCarsLeft_Tap(Component sender){
		carID--;
		// Wraps to the last car: with 6 cars, stepping left from 0 gives 5, and stepping right
		// from 5 gives 0.
		if (carID<0) carID=TheGame.Instance.GetCarDataCount()-1;	
		
		_updateDetails();
		
		HudEventsManager.Instance.Dispatch(this,CarPageLeftDown);
	}
	
	private void ShopCarsRight_Tap(Component sender){
		carID++;
		if (carID>=TheGame.Instance.GetCarDataCount()) carID=0;	
		
		_updateDetails();
		
		HudEventsManager.Instance.Dispatch(this,CarPageRightDown);
	}
	
	private void ShopButtonBuyCar_Tap (Component sender){
		TheGame._CarData carData=TheGame.Instance.GetCarData(carID);
		int purchasePrice=carData.price;
				
		// If SpendCoins returns false, the status and save are left untouched.
		if(!GameSaveData.Instance().SpendCoins(purchasePrice)) return;
		GameSaveData.Instance().SetCarStatus(carID,1);
		GameSaveData.Instance().Save();
		
		// Re-reading the details now takes the owned branch, which dims the button and dispatches
		// CarOwned.
		_updateDetails();
		
		AudioManager.Instance.PlayClip("Audios/SFX/UI/19_applause",Vector3.zero);

		HudEventsManager.Instance.Dispatch(this,"RefreshOwnedPoints");
	}
	
	public void SetCar(int carId)
	{
		// Only refreshes the button when the ID changes; unlike _updateDetails, it ignores the
		// coin balance and dispatches no events.
		if(carID!=carId)
		{
			carID=carId;
			carStatus=GameSaveData.Instance().GetCarStatus(carID);
			if (carStatus!=0) // locked or owned
			{
				buttonBuy.SetEnable(false); 
				Color c = textButtonBuy.color;
	        	c.a = 0.25f;
	        	textButtonBuy.color = c;
			}
			else
			{
				buttonBuy.SetEnable(true); 
				Color c = textButtonBuy.color;
				c.a = 1.0f;
				textButtonBuy.color = c;
			}
		}
	}
	
	public void Show()
	{
		_updateDetails();
		_enableButtons();
		
		HudEventsManager.Instance.AddListener(this,"ShopCarsLeft_Tap");
		HudEventsManager.Instance.AddListener(this,"ShopCarsRight_Tap");
		HudEventsManager.Instance.AddListener(this,"ShopButtonBuyCar_Tap");		
	}
	
	public void Hide()
	{	
		_disableButtons();		
		
		HudEventsManager.Instance.RemoveListener(this,"ShopCarsLeft_Tap");
		HudEventsManager.Instance.RemoveListener(this,"ShopCarsRight_Tap");
		HudEventsManager.Instance.RemoveListener(this,"ShopButtonBuyCar_Tap");
	}
}
