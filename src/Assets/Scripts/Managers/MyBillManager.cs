using UnityEngine;

// The game's wrapper around the Android billing plugin: sells the Rally Points packs.
// A paid purchase is consumed at once (the packs can be bought again); a done consume
// credits the pack's Rally Points to the save data. The menu hears of it by Hud events.
public static class MyBillManager
{
	public const string OnPurchaseFailed = "OnPurchaseFailed";
	public const string OnConsumeDone = "OnConsumeDone";
	public const string OnConsumeFailed = "OnConsumeFailed";

	// The products and the Rally Points each one gives
	private static readonly string[] ProductSKUs = new string[]
	{
		"vgdnda_rallypoints_small",
		"vgdnda_rallypoints_medium",
		"vgdnda_rallypoints_large"
	};
	private static readonly int[] ProductRallyPoints = new int[]
	{
		5000,
		15000,
		40000
	};

	private static AndroidInAppPurchaseManager billing = null;	// the plugin listened to
	private static bool inited = false;
	private static bool billingReady = false;
	private static bool storeLoaded = false;

	// the billing connection is set up
	public static bool IsReady
	{
		get { return inited && billingReady && billing; }
	}

	// the store's details of every product are loaded
	public static bool IsItemReady
	{
		get
		{
			if (!inited || !storeLoaded || !billing)
				return false;

			AndroidInventory inventory = billing.inventory;
			foreach (string sku in ProductSKUs)
			{
				bool found = false;
				foreach (GoogleProductTemplate product in inventory.products)
				{
					if (null != product && product.SKU == sku)
					{
						found = true;
						break;
					}
				}
				if (!found)
					return false;
			}
			return true;
		}
	}

	public static void Init()
	{
		if (inited && billing == SA_Singleton<AndroidInAppPurchaseManager>.instance)
			return;

		Uninit();

		billingReady = false;
		storeLoaded = false;

		billing = SA_Singleton<AndroidInAppPurchaseManager>.instance;
		billing.ActionBillingSetupFinished += OnBillingSetupFinished;
		billing.ActionStoreLoaded += OnStoreLoaded;
		billing.ActionProductPurchased += OnProductPurchased;
		billing.ActionProductConsumed += OnProductConsumed;

		foreach (string sku in ProductSKUs)
		{
			billing.addProduct(sku);
		}
		billing.loadStore();

		inited = true;
	}

	public static void Uninit()
	{
		if (!inited)
			return;

		if (billing)
		{
			billing.ActionBillingSetupFinished -= OnBillingSetupFinished;
			billing.ActionStoreLoaded -= OnStoreLoaded;
			billing.ActionProductPurchased -= OnProductPurchased;
			billing.ActionProductConsumed -= OnProductConsumed;
			billing.disconnect();
		}

		billing = null;
		inited = false;
		billingReady = false;
		storeLoaded = false;
	}

	public static void purchase(string sku)
	{
		if (!IsReady)
		{
			Debug.LogWarning("MyBillManager : billing not ready, no purchase of " + sku);
			return;
		}

		billing.purchase(sku);
	}

	private static int _rallyPoints(string sku)
	{
		for (int i = 0; i < ProductSKUs.Length; i++)
		{
			if (ProductSKUs[i] == sku)
				return ProductRallyPoints[i];
		}
		return 0;
	}

	private static void _dispatch(string eventName)
	{
		HudEventsManager.Instance.Dispatch(billing, eventName);
	}

	private static void OnBillingSetupFinished(bool success)
	{
		billingReady = success;
		if (!success)
			Debug.LogWarning("MyBillManager : billing setup failed");
	}

	private static void OnStoreLoaded(bool success)
	{
		storeLoaded = success;
		if (!success)
			Debug.LogWarning("MyBillManager : store not loaded");
	}

	private static void OnProductPurchased(string sku, bool paid)
	{
		if (paid)
		{
			billing.consume(sku);
		}
		else
		{
			Debug.Log("MyBillManager : purchase failed : " + sku);
			_dispatch(OnPurchaseFailed);
		}
	}

	private static void OnProductConsumed(string sku, bool done)
	{
		if (done)
		{
			int points = _rallyPoints(sku);
			if (points > 0)
			{
				GameSaveData.Instance().AddCoins(points);
				GameSaveData.Instance().Save();
			}
			_dispatch(OnConsumeDone);
		}
		else
		{
			Debug.Log("MyBillManager : consume failed : " + sku);
			_dispatch(OnConsumeFailed);
		}
	}
}
