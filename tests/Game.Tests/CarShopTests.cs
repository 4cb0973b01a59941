using System.Linq;
using AppodealAds.Unity.Api;
using CodeStage.AntiCheat.ObscuredTypes;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// J22-J27: the Garage car shop (CarSelect on the Menu object, the preview car, TimerPetrol, the garage camera).
public class CarShopTests : GameTest
{
	/// <summary>
	/// xUnit builds a new class instance for each test, so each test has its own account. Tests
	/// read and write its VirtualCurrency, Upgrades, Plates and Inventory directly to play the
	/// server's side.
	/// </summary>
	readonly TitleAccount account;

	public CarShopTests()
	{
		// AddAccount returns only the id, and Find turns it into the account object the tests
		// edit.
		account = PlayFabTitle.Find(PlayFabTitle.AddAccount("device"));
		PlayFabTitle.LoginAs(account.PlayFabId);
	}

	// The Garage as the Intro leaves it (signed in, analytics up, the stock car owned), with the car panel open.
	CarSelect OpenShop(int ru = 0, int gm = 0)
	{
		Scenes.Install();
		Object.DontDestroyOnLoad(new GameObject("GAv3").AddComponent<GoogleAnalyticsV3>().gameObject);
		// An offer with an empty name and zero time, part of the signed-in state this helper
		// imitates. ClanTests seeds the same value.
		ObscuredPrefs.SetString("Offer", "{\"OfferName\":\"\",\"OfferTime\":0}");
		// Owning the stock car's first skin is what lets an unowned saved choice fall back to car
		// 0 skin 0, as UnownedSavedChoiceFallsBackToTheStockCar checks.
		ObscuredPrefs.SetBool("vaz2106skin0", true);
		// Both balances are written before LoadScene so the garage loads them.
		// FailedRequestsLeaveTheButtonsUsable relies on this: it lowers the account afterwards
		// while rcount keeps the 100000 seen at load.
		account.VirtualCurrency["RU"] = ru;
		account.VirtualCurrency["GM"] = gm;
		SceneManager.LoadScene("Garage");
		// Three frames for the scene to start up, then two more after "Cars" for the panel and the
		// preview car to appear.
		EngineHost.Run(3);
		var shop = Object.FindObjectOfType<CarSelect>();
		Tap(shop.menu[1], "Cars");
		EngineHost.Run(2);
		return shop;
	}

	/// <summary>
	/// buttons[1] is the buy button and opens the confirm panel menu[4]. One frame after "Buy" is
	/// enough for the purchase answer in the success cases below.
	/// </summary>
	static void Buy(CarSelect shop)
	{
		Tap(shop.buttons[1]);
		Assert.True(shop.menu[4].activeSelf);
		Tap(shop.menu[4], "Buy");
		EngineHost.Run(1);
	}

	/// <summary>
	/// clone is the preview car the shop instantiates. It is replaced on each car change, so always
	/// read it afresh.
	/// </summary>
	static CarSkin Preview(CarSelect shop) => shop.clone.GetComponent<CarSkin>();

	[Fact]
	public void BrowsesCarsAndSkinsAndSelectsAnOwnedOne() // J22
	{
		// Each item is granted both on the account and in prefs, so server and client agree that
		// it is owned.
		foreach (string item in new[] { "gaz3102skin2", "vaz2112skin0" })
		{
			PlayFabTitle.GrantItem(account.PlayFabId, item);
			ObscuredPrefs.SetBool(item, true);
		}
		ObscuredPrefs.SetInt("selectedCar", 16);
		ObscuredPrefs.SetInt("selectedSkin16", 2);
		var shop = OpenShop(1000);
		var first = shop.clone;
		Assert.Equal("GAZ_3102(Clone)", first.name);
		Assert.True(Preview(shop).skins[2].objectsToEnable[0].activeInHierarchy);
		Assert.False(shop.carPlus.activeSelf);
		Assert.True(shop.carMinus.activeSelf);
		Assert.Equal("Chosen", shop.vibrana.text);

		// Two steps back go from car 16 to car 14. The frame run afterwards lets the destroyed GAZ
		// preview compare equal to null under Unity's object equality.
		Tap(shop.carMinus);
		Tap(shop.carMinus);
		EngineHost.Run(1);
		Assert.True(first == null);
		Assert.Equal("VAZ_2112(Clone)", shop.clone.name);
		Assert.Equal("VAZ2112", shop.carInfo[0].text);
		Assert.Equal("Select", shop.vibrana.text);
		// Skin 1 of the VAZ 2112 costs 45000 and only 1000 roubles are held, so the shortfall
		// button replaces the buy button.
		Tap(shop.skinPlus);
		Assert.Equal("Price45000", shop.carInfo[1].text);
		Assert.True(shop.buttons[2].activeSelf); // not enough roubles
		Tap(shop.skinMinus);
		Tap(shop.buttons[0]);
		Assert.Equal(14, ObscuredPrefs.GetInt("selectedCar"));
		Assert.Equal("Chosen", shop.vibrana.text);

		Tap(shop.menu[0], "Back");
		Assert.True(shop.menu[1].activeSelf);
		Assert.StartsWith("VAZ_2112", shop.clone.name);
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void UnownedSavedChoiceFallsBackToTheStockCar()
	{
		// No pref marks car 5 as owned, so the shop rewrites selectedCar to 0 and shows the stock
		// car at the first position, with no previous-car arrow.
		ObscuredPrefs.SetInt("selectedCar", 5);
		ObscuredPrefs.SetInt("selectedSkin5", 3);
		var shop = OpenShop();
		Assert.StartsWith("VAZ_2106", shop.clone.name);
		Assert.Equal(0, ObscuredPrefs.GetInt("selectedCar"));
		Assert.False(shop.carMinus.activeSelf);
	}

	[Fact]
	public void UnlockOnlySkinsStayOutOfReachUntilOwned()
	{
		var shop = OpenShop();
		// Eleven steps from skin 0 reach skin 11. The forward arrow then hides because the next
		// skin can only be unlocked, not bought.
		for (int i = 0; i < 11; i++) Tap(shop.skinPlus);
		Assert.False(shop.skinPlus.activeSelf); // skin 12 of the stock car
		ObscuredPrefs.SetBool("vaz2106skin12", true);
		// Button states are only worked out when the shop moves between skins, so the test steps
		// back and forward to make it re-read the new pref.
		Tap(shop.skinMinus);
		Tap(shop.skinPlus);
		Assert.True(shop.skinPlus.activeSelf);
		Tap(shop.skinPlus);
		Assert.True(shop.buttons[0].activeSelf); // free

		// Fifteen car steps from the stock car land on Marussia, where the unlock-only gate
		// already blocks skin 2.
		for (int i = 0; i < 15; i++) Tap(shop.carPlus);
		Assert.StartsWith("Marussia", shop.clone.name);
		Tap(shop.skinPlus);
		Assert.False(shop.skinPlus.activeSelf); // skin 2
		ObscuredPrefs.SetBool("marussiaskin2", true);
		Tap(shop.skinMinus);
		Tap(shop.skinPlus);
		Assert.True(shop.skinPlus.activeSelf);
	}

	[Fact]
	public void BuysSkinsForRoublesAndPistons() // J23
	{
		var shop = OpenShop(100000, 15);
		// Skin 1 costs 12000 roubles, so 100000 becomes 88000 in both the pref and the account. A
		// successful buy also selects the skin.
		Tap(shop.skinPlus);
		Assert.True(shop.buttons[1].activeSelf);
		Buy(shop);
		Assert.Equal(88000, ObscuredPrefs.GetInt("rcount"));
		Assert.Equal(88000, account.VirtualCurrency["RU"]);
		Assert.True(ObscuredPrefs.GetBool("vaz2106skin1"));
		Assert.Equal(1, ObscuredPrefs.GetInt("selectedSkin0"));
		Assert.True(shop.buttons[1].GetComponent<UIButton>().isEnabled);
		Assert.True(shop.carBuySound.isPlaying);

		// Nine more steps reach skin 10, priced in pistons. 15 GM minus 10 leaves 5, and the
		// inventory entry records GM as its currency.
		for (int i = 1; i < 10; i++) Tap(shop.skinPlus);
		Assert.True(shop.pistonIcon.activeSelf);
		Assert.Equal("Price10", shop.carInfo[1].text);
		Buy(shop);
		Assert.Equal(5, ObscuredPrefs.GetInt("gemcount"));
		Assert.Contains(account.Inventory, item => item.ItemId == "vaz2106skin10" && item.UnitCurrency == "GM");
		Assert.Equal(10, ObscuredPrefs.GetInt("selectedSkin0"));
	}

	[Fact]
	public void SkinShopUsesTheBalanceOfTheMoment()
	{
		var shop = OpenShop(100000);
		// A paid upgrade's answer changes the balance while the panel stays open.
		account.VirtualCurrency["RU"] = 50000;
		ObscuredPrefs.SetInt("rcount", 50000);
		Tap(shop.skinPlus);
		Buy(shop);
		Assert.Equal(38000, ObscuredPrefs.GetInt("rcount"));

		// Skin 2 costs 15000, above the 5000 now held. Calling ConfirmPurchase directly, past the
		// hidden button, still leaves the confirm panel closed.
		ObscuredPrefs.SetInt("rcount", 5000);
		Tap(shop.skinPlus); // 15000
		Assert.False(shop.buttons[1].activeSelf);
		Assert.True(shop.buttons[2].activeSelf);
		shop.ConfirmPurchase();
		Assert.False(shop.menu[4].activeSelf);
	}

	[Fact]
	public void FailedRequestsLeaveTheButtonsUsable()
	{
		var shop = OpenShop(100000);
		// The server rejects the purchase. The buy button comes back enabled, ownership and rcount
		// are untouched, and one frame later a single exception_car_select event is recorded.
		account.VirtualCurrency["RU"] = 1000; // the title knows less than the garage
		Tap(shop.skinPlus);
		Buy(shop);
		Assert.True(shop.buttons[1].GetComponent<UIButton>().isEnabled);
		Assert.False(ObscuredPrefs.GetBool("vaz2106skin1"));
		Assert.Equal(100000, ObscuredPrefs.GetInt("rcount"));
		EngineHost.Run(1);
		Assert.Single(PlayFabTitle.PlayerEvents, e => e.EventName == "exception_car_select");

		Tap(shop.skinMinus);
		Tap(shop.carBaughtButtons, "Plates");
		// A banned account fails the plate request. The plate button stays disabled until the
		// answer, then comes back with the plate panel menu[3] still open.
		PlayFabTitle.Ban(account.PlayFabId);
		shop.plateInput[0].value = "A123BC";
		shop.plateInput[1].value = "77";
		Tap(shop.plateButton.gameObject);
		Assert.False(shop.plateButton.isEnabled);
		EngineHost.Run(1);
		Assert.True(shop.plateButton.isEnabled);
		Assert.True(shop.menu[3].activeSelf);
	}

	[Fact]
	public void BuysAnUpgradeLevel() // J24
	{
		// The account's level is copied into the prefs on load. The next engine level then shows
		// 1700 roubles or 2 pistons.
		account.Upgrades["vaz2106skin0engine"] = 1;
		var shop = OpenShop(100000, 5);
		Assert.Equal(1, ObscuredPrefs.GetInt("vaz2106skin0engine"));
		Tap(shop.carBaughtButtons, "engine");
		Assert.True(shop.menu[2].activeSelf);
		Assert.Equal("1700", shop.pumpPrice[0].text);
		Assert.Equal("2", shop.pumpPrice[1].text);
		// The roubles price doubles as its button. It is disabled until the PumpIt answer arrives,
		// after which 100000 - 1700 = 98300 shows in the menu and the panel returns to menu[0].
		Tap(shop.pumpPrice[0].gameObject);
		Assert.False(shop.pumpPrice[0].GetComponent<UIButton>().isEnabled);
		EngineHost.Run(1);
		Assert.Equal(2, ObscuredPrefs.GetInt("vaz2106skin0engine"));
		Assert.Equal(98300, account.VirtualCurrency["RU"]);
		Assert.Equal("98300", shop.GetComponent<Menu>().moneyCount.text);
		Assert.True(shop.pumpSound.isPlaying);
		Assert.Contains(PlayFabTitle.CloudCalls, c => c.FunctionName == "PumpIt" && c.ParameterJson.Contains("\"VC\":\"RU\""));
		Assert.True(shop.enginePump[0].activeSelf);
		Assert.False(shop.enginePump[1].activeSelf);
		Assert.True(shop.pumpPrice[0].GetComponent<UIButton>().isEnabled);
		Assert.False(shop.menu[2].activeSelf);
		Assert.True(shop.menu[0].activeSelf);
	}

	[Fact]
	public void UpgradeMenuStopsAtCapsAndPricesEachLevel()
	{
		// Engine at 20 and fuel at 5 are at their caps, so tapping them opens no upgrade panel,
		// while brake and blockmax still can.
		foreach (var (type, level) in new[] { ("engine", 20), ("brake", 11), ("blockmax", 2), ("fuel", 5) })
			account.Upgrades["vaz2106skin0" + type] = level;
		var shop = OpenShop(1000, 100);
		Tap(shop.carBaughtButtons, "engine");
		Tap(shop.carBaughtButtons, "fuel");
		Assert.False(shop.menu[2].activeSelf);

		Tap(shop.carBaughtButtons, "brake"); // level 12: the level-11 base times 2
		// 11985800 roubles is far above the 1000 held, so only the 12-piston price stays enabled.
		Assert.Equal("11985800", shop.pumpPrice[0].text);
		Assert.Equal("12", shop.pumpPrice[1].text);
		Assert.False(shop.pumpPrice[0].GetComponent<UIButton>().isEnabled);
		Assert.True(shop.pumpPrice[1].GetComponent<UIButton>().isEnabled);
		Tap(shop.carBaughtButtons, "blockmax");
		Assert.Equal("270000", shop.pumpPrice[0].text);
		Assert.Equal("12", shop.pumpPrice[1].text);
		Assert.Equal(7, shop.blockPump.Take(10).Count(s => s.activeSelf));
		Assert.True(shop.fuelPump[9].activeSelf);
	}

	[Fact]
	public void ChangesPlatesAndClearanceShownOnTheCar() // J25
	{
		// A plate change costs 5000 roubles. The plate itself goes to the account, while the
		// region stays in prefs, and both reach the preview car's text meshes.
		var shop = OpenShop(10000);
		Tap(shop.carBaughtButtons, "Plates");
		Assert.True(shop.menu[3].activeSelf);
		Assert.True(shop.plateButton.isEnabled);
		shop.plateInput[0].value = "A123BC";
		shop.plateInput[1].value = "77";
		Tap(shop.plateButton.gameObject);
		EngineHost.Run(1);
		Assert.Equal("A123BC", account.Plates["vaz2106skin0plate"]);
		Assert.Equal("77", ObscuredPrefs.GetString("vaz2106skin0region"));
		Assert.Equal(5000, account.VirtualCurrency["RU"]);
		Assert.Equal("5000", shop.GetComponent<Menu>().moneyCount.text);
		Assert.True(shop.plateButton.isEnabled);
		Assert.True(shop.menu[0].activeSelf);
		var plates = Preview(shop).skins[0].plates;
		Assert.True(plates.plateF.activeSelf);
		Assert.Equal("A123BC", plates.plateF.GetComponent<TextMesh>().text);
		Assert.Equal("77", plates.plateRReg.GetComponent<TextMesh>().text);
		Assert.Equal("A123BC", shop.plateLabel.text);

		// Moving the slider to 0.75 lifts the preview body to y 0.05 at once. Closing and
		// reopening the panel keeps both the slider value and the height.
		shop.sliderClearance.value = 0.75f;
		Assert.Equal(0.05f, Preview(shop).body.transform.localPosition.y, 4);
		Tap(shop.menu[0], "Back");
		Tap(shop.menu[1], "Cars");
		Assert.Equal(0.75f, shop.sliderClearance.value);
		Assert.Equal(0.05f, Preview(shop).body.transform.localPosition.y, 4);
	}

	/// <summary>
	/// Calls Plate() directly, past the button's enabled state, and reports whether a cloud call
	/// went out. Only the plate and region rules decide the result.
	/// </summary>
	bool PlateSent(CarSelect shop, string plate, string region)
	{
		int before = PlayFabTitle.CloudCalls.Count;
		shop.plateInput[0].value = plate;
		shop.plateInput[1].value = region;
		shop.Plate();
		EngineHost.Run(1);
		return PlayFabTitle.CloudCalls.Count > before;
	}

	[Fact]
	public void PlateRulesStopBadNumbersBeforeAsking()
	{
		// 4999 roubles is one short of the price, so the button is disabled, yet a valid number
		// passed straight to Plate() is still sent.
		var shop = OpenShop(4999);
		Tap(shop.carBaughtButtons, "Plates");
		Assert.False(shop.plateButton.isEnabled);
		Assert.False(PlateSent(shop, "AB12", "77"));
		Assert.False(PlateSent(shop, "A123BC", "7"));
		Assert.False(PlateSent(shop, "A1234BCD", "77"));
		Assert.True(PlateSent(shop, "AB1234", "777"));

		// With allplates the region field switches to Plates validation. A short plate with no
		// region passes, while an eight-character one and "admh" are still refused.
		ObscuredPrefs.SetBool("allplates", true);
		Tap(shop.carBaughtButtons, "Plates");
		Assert.Equal(UIInput.Validation.Plates, shop.plateInput[1].validation);
		Assert.True(PlateSent(shop, "FREE", ""));
		Assert.False(PlateSent(shop, "TOOLONG1", ""));
		Assert.False(PlateSent(shop, "admh", ""));
	}

	[Fact]
	public void RewardedVideoGivesTurboForHalfAnHour() // J26
	{
		// Only non-skippable video and interstitial are requested here. The Turbo tap still shows
		// a rewarded video with placement "turbo".
		Appodeal.initialize("key", Appodeal.NON_SKIPPABLE_VIDEO | Appodeal.INTERSTITIAL); // as the Intro does
		var shop = OpenShop();
		var timer = Object.FindObjectOfType<TimerPetrol>();
		Tap(shop.menu[0], "Back");
		EngineHost.Run(60); // a stamp of second 0 would read as no turbo; the Intro comes first
		Tap(shop.menu[1], "Turbo");
		Assert.Contains((Appodeal.REWARDED_VIDEO, "turbo"), Appodeal.Shown);
		EngineHost.Run(60);
		Assert.Equal("TurboOnICO", timer.turboIcon.spriteName);
		Assert.True(ObscuredPrefs.GetBool("turbo"));
		Assert.Equal(1, ObscuredPrefs.GetInt("totalturbo"));

		// While turbo is active, a second tap shows the help label instead of another video.
		Tap(shop.menu[1], "Turbo");
		Assert.Single(Appodeal.Shown);
		Assert.Equal("TurboHelp", shop.GetComponent<Menu>().turboHelp.GetComponent<UILabel>().text);

		// About 60 frames pass after the reward, roughly one second. Then 178 steps of 10 s bring
		// the total near 1781 s, still under the 1800 s of half an hour, and three more steps pass
		// it.
		EngineHost.Run(178, 10f);
		Assert.True(ObscuredPrefs.GetBool("turbo"));
		EngineHost.Run(3, 10f);
		Assert.False(ObscuredPrefs.GetBool("turbo"));
		Assert.Equal("TurboOffICO", timer.turboIcon.spriteName);
	}

	[Fact]
	public void TurboNeedsALoadedVideoUnlessBought()
	{
		// A stale stamp with no video to show is cleared to 0 and leaves turbo off. The
		// bought-turbo pref then turns the icon on without any video.
		ObscuredPrefs.SetInt("turboLocalTime", 100000); // from an earlier run of the app
		var shop = OpenShop();
		var timer = Object.FindObjectOfType<TimerPetrol>();
		Tap(shop.menu[0], "Back");
		Tap(shop.menu[1], "Turbo");
		EngineHost.Run(120);
		Assert.Empty(Appodeal.Shown);
		Assert.Equal(0, ObscuredPrefs.GetInt("turboLocalTime"));
		Assert.Equal("TurboOffICO", timer.turboIcon.spriteName);

		ObscuredPrefs.SetBool("donateteturbo", true);
		EngineHost.Run(60);
		Assert.Equal("TurboOnICO", timer.turboIcon.spriteName);
	}

	[Fact]
	public void GarageCameraSwingsAroundTheCar() // J27
	{
		OpenShop();
		var cam = Object.FindObjectOfType<CarCameras>();
		Assert.Equal(CarCameras.Cameras.SmoothLookAt, cam.mycamera);
		// The camera starts near -141 degrees of yaw and reaches about -180 after 5 s and -219
		// after 10 s. It then swings back the way it came.
		Assert.InRange(cam.yawAngle, -142f, -140f);
		EngineHost.Run(295); // 5 s
		Assert.InRange(cam.yawAngle, -182f, -178f);
		EngineHost.Run(300);
		Assert.InRange(cam.yawAngle, -220f, -218f);
		EngineHost.Run(300); // and back
		Assert.InRange(cam.yawAngle, -182f, -178f);
	}

	[Fact]
	public void PreviewCarWearsItsSavedTuning() // J27
	{
		// Rim set 2 turns on objects 8 to 11, four per set (2 * 4 = 8). The exhaust at index 0 is
		// on with no pref, the rear camber is 0 with no pref, and a clearance of 0.25 puts the
		// body at y -0.025.
		ObscuredPrefs.SetInt("VAZ_2106rims", 2);
		ObscuredPrefs.SetInt("VAZ_2106spoiler", 1);
		ObscuredPrefs.SetFloat("VAZ_2106clearance", 0.25f);
		ObscuredPrefs.SetFloat("VAZ_2106camberfront", 0.75f);
		ObscuredPrefs.SetBool("VAZ_2106rims2bought", true);
		var shop = OpenShop();
		var tuning = shop.clone.GetComponent<CarTuningLoad>();
		Assert.Equal(new[] { 8, 9, 10, 11 }, Enumerable.Range(0, 28).Where(i => tuning.rims[i].activeSelf));
		Assert.True(tuning.spoilers[1].activeSelf);
		Assert.False(tuning.spoilers[0].activeSelf);
		Assert.True(tuning.glushak[0].activeSelf);
		Assert.Equal(-0.025f, tuning.body.transform.localPosition.y, 4);
		Assert.Equal(5f, shop.clone.GetComponent<Axles>().frontAxle.camber, 3);
		Assert.Equal(0f, shop.clone.GetComponent<Axles>().rearAxle.camber, 3);
		Assert.True(tuning.buyingRims[2]);
		Assert.False(tuning.buyingRims[0]);
	}
}
