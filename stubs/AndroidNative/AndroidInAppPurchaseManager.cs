// Stands in for the Android Native billing plugin (AndroidInAppPurchaseManager): a plain
// billing service. Its answers come back as a real one's do, later (at its next Update),
// through the Action* events. The billing connection is always set up; the store holds the
// listing of the products this game sells (the three Rally Points packs; their prices are
// placeholders) and answers loadStore with those asked for. It answers every purchase unpaid
// (failed): only a test's own call gives it paid answers (TestPaid).
using System;
using System.Collections.Generic;
using UnityEngine;

public class AndroidInAppPurchaseManager : SA_Singleton<AndroidInAppPurchaseManager>
{
	// the product details loaded by loadStore
	public AndroidInventory inventory = new AndroidInventory();

	// for tests only: answer purchases paid
	public bool TestPaid = false;

	// answers: the billing connection (success)
	public event Action<bool> ActionBillingSetupFinished;
	// answers: the store's product details were asked (success); they are in 'inventory'
	public event Action<bool> ActionStoreLoaded;
	// answers: a purchase (SKU, paid)
	public event Action<string, bool> ActionProductPurchased;
	// answers: a consume (SKU, success)
	public event Action<string, bool> ActionProductConsumed;

	private bool connected = false;
	private int session = 0;
	private List<string> requestedSKUs = new List<string>();
	// the store's listing of the app's products: title "NAME (APP NAME)", description lines
	// separated by commas, price text
	public List<GoogleProductTemplate> listing = new List<GoogleProductTemplate>()
	{
		_product("vgdnda_rallypoints_small", "Small Rally Points Pack", "5000 Rally Points,to sponsor cars and paints", "$0.99"),
		_product("vgdnda_rallypoints_medium", "Medium Rally Points Pack", "15000 Rally Points,to sponsor cars and paints", "$1.99"),
		_product("vgdnda_rallypoints_large", "Large Rally Points Pack", "40000 Rally Points,to sponsor cars and paints", "$3.99")
	};
	private List<string> ownedSKUs = new List<string>();
	private List<Action> answers = new List<Action>();

	public bool IsConnected
	{
		get { return connected; }
	}

	// a product the store is asked about at loadStore
	public void addProduct(string sku)
	{
		if (!requestedSKUs.Contains(sku))
			requestedSKUs.Add(sku);
	}

	// connect billing, then load the details of the products asked for
	public void loadStore()
	{
		answers.Add(() =>
		{
			connected = true;
			if (null != ActionBillingSetupFinished)
				ActionBillingSetupFinished(true);
		});

		answers.Add(() =>
		{
			if (!connected)
			{
				if (null != ActionStoreLoaded)
					ActionStoreLoaded(false);
				return;
			}

			inventory.products.Clear();
			foreach (string sku in requestedSKUs)
			{
				GoogleProductTemplate product = _knownProduct(sku);
				if (null != product)
					inventory.products.Add(product);
			}
			if (null != ActionStoreLoaded)
				ActionStoreLoaded(true);
		});
	}

	public void purchase(string sku)
	{
		answers.Add(() =>
		{
			bool paid = connected && TestPaid && _inInventory(sku);
			if (paid)
				ownedSKUs.Add(sku);
			if (null != ActionProductPurchased)
				ActionProductPurchased(sku, paid);
		});
	}

	// use up an owned purchase, so that it can be bought again
	public void consume(string sku)
	{
		answers.Add(() =>
		{
			// Ownership lives only in ownedSKUs of this object: a disconnect keeps it and a new
			// run starts with none, whereas Google Play keeps purchases on the account across
			// runs.
			bool done = connected && ownedSKUs.Remove(sku);
			if (null != ActionProductConsumed)
				ActionProductConsumed(sku, done);
		});
	}

	// close the billing connection: no answer is left to come
	public void disconnect()
	{
		connected = false;
		++session;
		answers.Clear();
		inventory.products.Clear();
	}

	private static GoogleProductTemplate _product(string sku, string name, string description, string price)
	{
		GoogleProductTemplate product = new GoogleProductTemplate();
		product.SKU = sku;
		product.title = name + " (Dusty and Dirt)";
		product.description = description;
		product.price = price;
		return product;
	}

	private GoogleProductTemplate _knownProduct(string sku)
	{
		foreach (GoogleProductTemplate product in listing)
		{
			if (product.SKU == sku)
				return product;
		}
		return null;
	}

	private bool _inInventory(string sku)
	{
		foreach (GoogleProductTemplate product in inventory.products)
		{
			if (product.SKU == sku)
				return true;
		}
		return false;
	}

	void Update()
	{
		if (answers.Count == 0)
			return;

		// the answers asked for before this frame; those asked by an answer come next frame
		// (none after a disconnect)
		int thisSession = session;
		List<Action> ready = new List<Action>(answers);
		answers.Clear();
		foreach (Action answer in ready)
		{
			if (thisSession != session)
				break;
			answer();
		}
	}
}
