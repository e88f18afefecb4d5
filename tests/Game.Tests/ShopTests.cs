using System;
using System.IO;
using UnityEngine;
using Xunit;

// The shop (sponsor cars, buy paints with rally points) and the in-app purchase menu (buy rally points).
public class ShopTests : GameTest
{
	// Boots for real, gives the save more coins (a test-like step), opens the shop, its garage tutorial already seen.
	private static ShopMainMenu OpenShop(int extraCoins)
	{
		Boot();
		GameSaveData.Instance().AddCoins(extraCoins);
		// Saved to disk so the snapshot taken before a buy and the reload after it both start from
		// these coins.
		GameSaveData.Instance().Save();
		TheGame.Instance.SetTutorExID(16);
		return Go("ShopMainMenu", 1.5f).GetComponent<ShopMainMenu>();
	}

	// A browser's arrow tapped that many times.
	private static void Step(string hudEvent, int times)
	{
		for (int i = 0; i < times; i++)
		{
			Tap(hudEvent, 0.1f);
		}
	}

	// The buy button's real tap: a price paid is saved with the item's new status and shown; else the save stays as it was.
	private void Buy(ShopMainMenu shop, ButtonBasic button, string name, Func<int> status, int extraCoins, int price, int bought, string boughtNotice)
	{
		int before = status();
		// The file's bytes before the tap, to prove that a refused buy writes nothing at all.
		byte[] saved = File.ReadAllBytes(DataFile("gamesave.dat"));

		TapButton(button, name);

		// Every boot starts the save at 100 coins; e.g. 100 + 5000 - 4500 = 600 after sponsoring
		// the Martini.
		int coins = 100 + extraCoins - price;
		// Reloaded from disk so the checks see what was saved, not only what is held in memory.
		GameSaveData.Instance().Load();
		Assert.Equal(coins, GameSaveData.Instance().GetCoins());
		// A price of 0 marks a tap that must buy nothing, so the status stays as it was read
		// before the tap.
		Assert.Equal(price > 0 ? bought : before, status());
		if (price > 0)
		{
			Assert.Equal(coins.ToString(), shop.textOwnedPoints.text);
			Assert.Equal(boughtNotice, shop.textWarnings.text);
		}
		else
		{
			Assert.Equal(saved, File.ReadAllBytes(DataFile("gamesave.dat")));
		}
		AssertNoException();
	}

	[Fact]
	public void Shop_BrowsesCarsAndPaints_ThenBackToGameSelection()
	{
		ShopMainMenu shop = OpenShop(0);
		Assert.Equal("100", shop.textOwnedPoints.text);
		Assert.Equal("\nYou have sponsored.", shop.textWarnings.text);

		Tap("ShopCarsRight_Tap", 0.1f);
		Assert.Equal("Martini", shop.textCarDetails.text);
		Assert.Equal("R.P. needed : 4500", shop.textItemCost.text);
		Assert.Equal("\nNot enough Rally points !", shop.textWarnings.text);
		// the player's tap reaches the handler even where the button is greyed: it buys nothing
		Tap("ShopButtonBuyCar_Tap", 0.1f);
		Assert.Equal(0, GameSaveData.Instance().GetCarStatus(1));

		Tap("ShopCarsLeft_Tap", 0.1f);
		Tap("ShopButtonPaints_Tap", 0.1f);
		Step("ShopPaintsRight_Tap", 2);
		Assert.Equal("Car decal. : 03", shop.textItemName.text);
		Assert.Equal("R.P. needed : 1500", shop.textItemCost.text);

		Tap("ShopButtonBack_Tap");
		Assert.Equal("GameSelection", Application.loadedLevelName);
		AssertNoException();
	}

	// cars: 0 Mini C owned, 1 Martini 4500 to sponsor, 2 Impreza locked until Hard mode is finished
	[Theory]
	[InlineData(5000, 1, "You have enough point\nto get this.", 4500)]
	[InlineData(0, 1, "\nNot enough Rally points !", 0)]
	[InlineData(5000, 0, "\nYou have sponsored.", 0)]
	[InlineData(50000, 2, "Unlock by finish\nChampionShip Hard Mode !", 0)]
	public void ShopCarsPage_SponsorsACarOnlyWhenItCanBeBought(int extraCoins, int carID, string notice, int price)
	{
		ShopMainMenu shop = OpenShop(extraCoins);
		ShopCarsPage cars = shop.pageCars.GetComponent<ShopCarsPage>();
		// From car 0, each right tap moves one car, so carID taps land on that car.
		Step("ShopCarsRight_Tap", carID);
		Assert.Equal(notice, shop.textWarnings.text);
		// A sponsored car's saved status is 1.
		Buy(shop, cars.buttonBuy, "ShopButtonBuyCar", () => GameSaveData.Instance().GetCarStatus(carID), extraCoins, price, 1, "\nYou have sponsored.");
	}

	// paints of car 0: 0 owned, 1 for 1250; car 1 (not sponsored) paint 1 for 1750; the buy button greyed where it cannot buy
	[Theory]
	[InlineData(5000, 0, 0, "\nYou owned this.", 0)]
	[InlineData(5000, 0, 1, "You have enough point\nto get this.", 1250)]
	[InlineData(0, 0, 1, "\nNot enough Rally points !", 0)]
	[InlineData(5000, 0, 3, "\nYou owned this.", 0)]
	[InlineData(50000, 1, 1, "Car not yet sponsored !", 0)]
	public void ShopPaintsPage_BuysAPaintOnlyWhenItCanBeBought(int extraCoins, int carID, int paintSteps, string notice, int price)
	{
		ShopMainMenu shop = OpenShop(extraCoins);
		ShopPaintsPage paints = shop.pagePaints.GetComponent<ShopPaintsPage>();
		Step("ShopCarsRight_Tap", carID);
		Tap("ShopButtonPaints_Tap", 0.1f);
		Step("ShopPaintsRight_Tap", paintSteps);
		// Read after stepping, since the browser's position decides which paint the buy targets.
		int paintID = paints.paintID;
		Assert.Equal(notice, shop.textWarnings.text);
		// The red channel is 1 for a buyable item and 0.5 for the greyed button.
		Assert.Equal(price > 0 ? 1f : 0.5f, paints.buttonBuy.renderer.material.color.r);
		// A bought paint's saved status is 2.
		Buy(shop, paints.buttonBuy, "ShopButtonBuyPaint", () => GameSaveData.Instance().GetCarPaintStatus(carID, paintID), extraCoins, price, 2, "\nYou owned this.");
	}

	// The store lacks a pack: no item ready.
	[Fact]
	public void IAPMenu_WithNoItemReady_GoesBackToGameSelection()
	{
		Boot();
		// With the second pack dropped from the listing, the menu finds no item ready and leaves
		// without touching the coins.
		SA_Singleton<AndroidInAppPurchaseManager>.instance.listing.RemoveAt(1);
		Go("IAPMenu");
		Assert.Equal("GameSelection", Application.loadedLevelName);
		Assert.Equal(100, GameSaveData.Instance().GetCoins());
		AssertNoException();
	}

	// The store's listing of the three packs; the billing stand-in answers the purchase paid or not.
	[Theory]
	[InlineData(false, "ItemButton1_Tap", 0)]
	[InlineData(true, "ItemButton1_Tap", 5000)]
	[InlineData(true, "ItemButton3_Tap", 40000)]
	public void IAPMenu_Purchase_CreditsRallyPointsOnlyWhenPaid(bool paid, string item, int credited)
	{
		Boot();
		SA_Singleton<AndroidInAppPurchaseManager>.instance.TestPaid = paid;
		IAPMenu menu = Go("IAPMenu", 1.5f).GetComponent<IAPMenu>();
		Assert.Equal("Large Rally Points Pack", menu.titlesIAP[2].text);
		Assert.Equal("5000 Rally Points\nto sponsor cars and paints", menu.textsIAP[0].text);
		Assert.True(menu.buttonsIAP[0].allowInputs);

		// Dispatched without letting time pass, so the locked buttons and the loading sign are
		// seen before the billing answer.
		HudEventsManager.Instance.Dispatch(null, item);
		Assert.False(menu.buttonsIAP[0].allowInputs);
		Assert.True(menu.loadingO.activeSelf);
		Engine.Wait(1.0f);

		Assert.True(menu.buttonsIAP[0].allowInputs);
		Assert.False(menu.loadingO.activeSelf);
		// Pack 1 credits 5000 and pack 3 credits 40000; an unpaid purchase leaves 100.
		Assert.Equal((100 + credited).ToString(), menu.textOwnCoins.text);
		GameSaveData.Instance().Load();
		Assert.Equal(100 + credited, GameSaveData.Instance().GetCoins());
		AssertNoException();
	}
}
