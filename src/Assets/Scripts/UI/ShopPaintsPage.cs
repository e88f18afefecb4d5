/*
 * Drives a shop page that steps through the paints of one car and lets the player buy the one
 * shown. Show caches the car's unlock status, sets the buy button from that status and from the
 * current paint's ownership and price, and registers the tap handlers that Hide later removes. The
 * left and right handlers wrap the paint index and run the same refresh again. The buy handler
 * spends coins, marks the paint owned, saves and refreshes. Each refresh reports its outcome as a
 * HUD event such as CarLocked, ItemCanBuy, NotEnoughPoints or ItemOwned.
 */
using UnityEngine;

public class ShopPaintsPage : MonoBehaviour {
	public const string PaintPageLeftDown = "PaintPageLeftDown";
	public const string PaintPageRightDown = "PaintPageRightDown";

	public ButtonBasic buttonLeft;
	public ButtonBasic buttonRight;
	public ButtonBasic buttonBuy;

	public TextMesh textButtonBuy;

	[HideInInspector] public int paintID;
	
	/// <summary>
	/// Car status cached by _checkCarUnlock: -1 means unavailable, 0 locked, and any other value
	/// usable. _updateDetails reads this cached value instead of asking the save data again.
	/// </summary>
	private int carID;
	private int carStatus;

	void _enableButtons()
	{
		buttonLeft.allowInputs = true;
		buttonRight.allowInputs = true;
		buttonBuy.allowInputs = true;
	}
	
	void _disableButtons()
	{
		buttonLeft.allowInputs = false;
		buttonRight.allowInputs = false;
		buttonBuy.allowInputs = false;
	}

	/// <summary>
	/// Must run before _updateDetails, which depends on the carStatus stored here.
	/// </summary>
	void _checkCarUnlock()
	{
		carStatus = GameSaveData.Instance().GetCarStatus(carID);
		if(carStatus == -1)
		{
			// currently unavailable
			return;
		}
		
		if(carStatus == 0)
		{
			// lock, cant access
			buttonBuy.SetEnable(false);
			Color color_temp = textButtonBuy.color;
			// A dimmed label (alpha 0.25) marks the buy button as unusable, and alpha 1.0 restores
			// it.
			color_temp.a = 0.25f;
			textButtonBuy.color = color_temp;	
			HudEventsManager.Instance.Dispatch(this,"CarLocked");
		}
		else
		{
			buttonBuy.SetEnable(true);
			Color color_temp = textButtonBuy.color;
			color_temp.a = 1.0f;
			textButtonBuy.color = color_temp;
		}
	}

	void _updateDetails()
	{
		if(carStatus == -1)
		{
			return;
		}
		
		if(carStatus == 0)
		{
			buttonBuy.SetEnable(false);
			Color color_temp = textButtonBuy.color;
			color_temp.a = 0.25f;
			textButtonBuy.color = color_temp;	
			
			HudEventsManager.Instance.Dispatch(this,"CarLocked");
		}
		else
		{
			//refresh paint
			int stat = GameSaveData.Instance().GetCarPaintStatus(carID, paintID);
			
			// Status 0 means the paint is not owned yet; any other value counts as owned,
			// including the 2 written on purchase.
			if(stat == 0)
			{
				// Buying is allowed when the price is at most the coin balance, so a price of 500
				// with exactly 500 coins still enables the button.
				TheGame._PaintData ball = TheGame.Instance.GetCarPaint(carID, paintID);

				// check money
				if( ball.price <= GameSaveData.Instance().GetCoins() )  
				{
					buttonBuy.SetEnable(true);
					Color color_temp = textButtonBuy.color;
					color_temp.a = 1.0f;
					textButtonBuy.color = color_temp;	
					
					HudEventsManager.Instance.Dispatch(this,"ItemCanBuy");
				}
				else
				{
					buttonBuy.SetEnable(false);
					Color color_temp = textButtonBuy.color;
					color_temp.a = 0.25f;
					textButtonBuy.color = color_temp;	
					
					HudEventsManager.Instance.Dispatch(this,"NotEnoughPoints");
				}
			}
			else
			{
				buttonBuy.SetEnable(false);
				Color color_temp = textButtonBuy.color;
				color_temp.a = 0.25f;
				textButtonBuy.color = color_temp;	
				
				HudEventsManager.Instance.Dispatch(this,"ItemOwned");
			}
		}
	}
	
	//public method
	public void Show(int carId)
	{
		// paintID is not reset here, so the page reopens on the last paint index shown.
		carID = carId;

		_checkCarUnlock();
		_updateDetails();

		// For an unavailable car (-1) the arrows and the buy button are disabled and the input
		// flags keep their old values; otherwise all three buttons accept input again.
		if(carStatus != -1)
		{
			buttonLeft.SetEnable(true);
			buttonRight.SetEnable(true);	
			_enableButtons();
		}
		else
		{
			buttonLeft.SetEnable(false);
			buttonRight.SetEnable(false);	
			buttonBuy.SetEnable(false);
			Color color_temp = textButtonBuy.color;
			color_temp.a = 0.25f;
			textButtonBuy.color = color_temp;
		}

		// Listeners are added on every Show and removed in Hide, so each Show should be paired
		// with a Hide.
		HudEventsManager.Instance.AddListener(this, "ShopPaintsLeft_Tap");
		HudEventsManager.Instance.AddListener(this, "ShopPaintsRight_Tap");	
		HudEventsManager.Instance.AddListener(this, "ShopButtonBuyPaint_Tap");
	}
	
	//public method
	public void Hide()
	{
		_disableButtons();
		
		HudEventsManager.Instance.RemoveListener(this, "ShopPaintsLeft_Tap");	
		HudEventsManager.Instance.RemoveListener(this, "ShopPaintsRight_Tap");
		HudEventsManager.Instance.RemoveListener(this, "ShopButtonBuyPaint_Tap");
	}
	

	void ShopPaintsLeft_Tap(Component sender)
	{
		// decrement
		paintID --;
		// Wraps to the last paint: with 4 paints, index 0 becomes -1 and then 3.
		if( paintID < 0 ) 
		{
			paintID = TheGame.Instance.GetCarPaintCount(carID) - 1;
		}

		_updateDetails();
		
		HudEventsManager.Instance.Dispatch(this,PaintPageLeftDown);
	}
	
	void ShopPaintsRight_Tap(Component sender)
	{
		// increment
		paintID ++;
		// Wraps to the first paint: with 4 paints, index 3 becomes 4 and then 0.
		if( paintID >= TheGame.Instance.GetCarPaintCount(carID) ) 
		{
			paintID = 0;
		}

		_updateDetails();

		HudEventsManager.Instance.Dispatch(this,PaintPageRightDown);
	}

		
	void ShopButtonBuyPaint_Tap(Component sender)
	{
		// get paint price
		TheGame._PaintData paint = TheGame.Instance.GetCarPaint(carID, paintID);
		// If SpendCoins refuses the amount, the handler returns before the paint status changes or
		// anything is saved.
		int price_val = paint.price;
		
		// reduce coins
		if(!GameSaveData.Instance().SpendCoins(price_val)) return;
		
		// unlock paint
		GameSaveData.Instance().SetCarPaintStatus(carID, paintID, 2);
		
		// save progress
		GameSaveData.Instance().Save();

		// refresh details
		_updateDetails();

		// play sfx
		AudioManager.Instance.PlayClip("Audios/SFX/UI/19_applause", Vector3.zero);
		
		// Tells listeners that the coin balance changed after the purchase.
		HudEventsManager.Instance.Dispatch(this, "RefreshOwnedPoints");
	}
	

	// Use this for initialization
	void Start () 
	{
		// The buy label text is set once here; afterwards only its alpha changes.
		textButtonBuy.text = "Get\nDecals";
	}
	
	// Update is called once per frame
	void Update () {
	}
}
