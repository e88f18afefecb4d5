/*
 * Shows the in-app purchase screen for three point packs. Awake locks input and starts
 * MyBillManager, and Update then polls it each frame. Once items are available it fills the labels
 * from the store inventory, fades the screen in and, after the fade ends, registers the tap and
 * purchase handlers. If billing is not ready within 60 s, or is ready with no items, it
 * uninitialises billing and returns to GameSelection after stateDelay.
 */
using UnityEngine;


public class IAPMenu : MonoBehaviour
{
	public ButtonBasic[]	buttonsIAP	= null;
	public TextMesh[]		titlesIAP	= null;
	public TextMesh[]		textsIAP	= null;
	public TextMesh[]		pricesIAP	= null;
	public ButtonBasic		buttonBack	= null;

	public TextMesh			textTitleCoins	= null;
	public TextMesh			textOwnCoins	= null;

	// - internal
	public GameObject		loadingO	= null;
	
	private	float			timeOut;
	private	bool			isReady;

	private bool			stateEnd;
	/// <summary>
	/// Seconds left before leaving for GameSelection once stateEnd is set; the back tap resets it
	/// to 0.3.
	/// </summary>
	private float			stateDelay	= 0.3f;

	void Awake() 
	{
		timeOut				= 0.0f;
		stateEnd			= false;
		isReady				= false;
		
		_disableInputs();
		
		MyBillManager.Init();
	}

	// Use this for initialization
	void Start ()
	{
		textTitleCoins.text	= "Owned Rally Points:\n";
		textOwnCoins.text	= GameSaveData.Instance().GetCoins().ToString();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(	stateEnd )
		{
			stateDelay	-= Time.deltaTime;
			if(stateDelay<0.0f)
			{
				StateManager.Instance.Goto("GameSelection", "loading", false);
				Destroy(this);
				return;
			}
		}

		// Polling stops once isReady is set. While billing is not ready, timeOut adds up frame
		// time and the early return skips everything else.
		if(false == isReady)
		{
			if(MyBillManager.IsReady)
			{
				if(MyBillManager.IsItemReady)
				{
					isReady			= true;
		
					loadingO.SetActive(false);
					_updateItemsDetail();
		
					LoadingFader.Instance.StartFadeOut();
					HudEventsManager.Instance.AddListener(this, "OnLoadingOutEnded");
				}
				else
				{
					MyBillManager.Uninit();
					stateEnd	= true;
				}
			}
			else
			{
				timeOut	+= Time.deltaTime;
				if(timeOut>60.0f)
				{
					AndroidMessage.Create ("Connection Error", "Connection time-out...");
					MyBillManager.Uninit();
					stateEnd	= true;
				}
				return;
			}
		}
		else
		{
		}
	}

	/// <summary>
	/// Matches each inventory product by SKU to slot 0, 1 or 2 of the label arrays, and ignores
	/// products with other SKUs. The title is cut before its first " (", so "Pack (Game)" shows as
	/// "Pack". The description's comma-separated parts go on separate lines, so "a,b" becomes "a"
	/// over "b".
	/// </summary>
	private	void	_updateItemsDetail()
	{
		AndroidInventory	inventory	= SA_Singleton<AndroidInAppPurchaseManager>.instance.inventory;
		
		for(int i=0; i<inventory.products.Count; i++)
		{
			GoogleProductTemplate gpt = inventory.products[i];
			if(null!=gpt)
			{
				if("vgdnda_rallypoints_small"==gpt.SKU)
				{
					int		n	= gpt.title.IndexOf(" (");
					titlesIAP[0].text	= gpt.title.Substring(0, n);
					string[]	texts	= gpt.description.Split(new char[]{','});
					for(int j=0; j<texts.Length; j++)
					{
						if(0==j)
						{
							textsIAP[0].text	= texts[j];
						}
						else
						{
							textsIAP[0].text	+= "\n"+texts[j];
						}
					}
					pricesIAP[0].text	= gpt.price;
				}
				else if("vgdnda_rallypoints_medium"==gpt.SKU)
				{
					int		n	= gpt.title.IndexOf(" (");
					titlesIAP[1].text	= gpt.title.Substring(0, n);
					string[]	texts	= gpt.description.Split(new char[]{','});
					for(int j=0; j<texts.Length; j++)
					{
						if(0==j)
						{
							textsIAP[1].text	= texts[j];
						}
						else
						{
							textsIAP[1].text	+= "\n"+texts[j];
						}
					}
					pricesIAP[1].text	= gpt.price;
				}
				else if("vgdnda_rallypoints_large"==gpt.SKU)
				{
					int		n	= gpt.title.IndexOf(" (");
					titlesIAP[2].text	= gpt.title.Substring(0, n);
					string[]	texts	= gpt.description.Split(new char[]{','});
					for(int j=0; j<texts.Length; j++)
					{
						if(0==j)
						{
							textsIAP[2].text	= texts[j];
						}
						else
						{
							textsIAP[2].text	+= "\n"+texts[j];
						}
					}
					pricesIAP[2].text	= gpt.price;
				}
			}
		}
	}
	
	private	void	IAPMenuButtonBack_Tap(Component sender)
	{
		stateDelay	= 0.3f;
		stateEnd	= true;
	}
	
	/// <summary>
	/// Ignored unless billing is ready; inputs stay locked and the loading object stays visible
	/// until OnPurchaseFailed, OnConsumeDone or OnConsumeFailed runs.
	/// </summary>
	private	void	ItemButton1_Tap(Component sender)
	{
		if(MyBillManager.IsReady)
		{
			MyBillManager.purchase("vgdnda_rallypoints_small");
			_disableInputs();
			loadingO.SetActive(true);
		}
	}

	private	void	ItemButton2_Tap(Component sender)
	{
		if(MyBillManager.IsReady)
		{
			MyBillManager.purchase("vgdnda_rallypoints_medium");
			_disableInputs();
			loadingO.SetActive(true);
		}
	}
	
	private	void	ItemButton3_Tap(Component sender)
	{
		if(MyBillManager.IsReady)
		{
			MyBillManager.purchase("vgdnda_rallypoints_large");
			_disableInputs();
			loadingO.SetActive(true);
		}
	}

	void	_disableInputs()
	{
		foreach(ButtonBasic bb in buttonsIAP)
		{
			bb.allowInputs				= false;
		}
		buttonBack.allowInputs			= false;
	}
	
	void	_enableInputs()
	{
		foreach(ButtonBasic bb in buttonsIAP)
		{
			bb.allowInputs				= true;
		}
		buttonBack.allowInputs			= true;
	}
	
	/// <summary>
	/// The handlers are registered only here, so taps made before the fade-out ends are not routed
	/// to this menu.
	/// </summary>
	private	void	OnLoadingOutEnded(Component sender)
	{
		HudEventsManager.Instance.AddListener(this, "IAPMenuButtonBack_Tap");
		HudEventsManager.Instance.AddListener(this, "ItemButton1_Tap");
		HudEventsManager.Instance.AddListener(this, "ItemButton2_Tap");
		HudEventsManager.Instance.AddListener(this, "ItemButton3_Tap");
		HudEventsManager.Instance.AddListener(this, "OnPurchaseFailed");
		HudEventsManager.Instance.AddListener(this, "OnConsumeDone");
		HudEventsManager.Instance.AddListener(this, "OnConsumeFailed");;
		_enableInputs();
	}

	private	void	OnPurchaseDone(Component sender)
	{
	}

	private	void	OnPurchaseFailed(Component sender)
	{
		loadingO.SetActive(false);
		_enableInputs();
	}

	/// <summary>
	/// Rereads the coin total from GameSaveData after a consume, so the label follows the saved
	/// balance.
	/// </summary>
	private	void	OnConsumeDone(Component sender)
	{
		textOwnCoins.text	= GameSaveData.Instance().GetCoins().ToString();
		loadingO.SetActive(false);
		_enableInputs();
	}

	private	void	OnConsumeFailed(Component sender)
	{
		loadingO.SetActive(false);
		_enableInputs();
	}
}
