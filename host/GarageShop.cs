using System;
using PlayFab;
using UnityEngine;

// The Garage's car shop: CarSelect's panels and buttons as the inspector joins them, the turbo button, and the
// title's skin catalog (the version CarSelect buys from) priced as CarSelect's own table.
public static partial class GarageScene
{
	// CarSelect.UpdateUI's price of each skin, per car in the order of CarSpawner.carPrefabs: roubles, or pistons
	// (GM) where negative; 0 is a free skin. The car prefabs have as many skins.
	public static readonly int[][] SkinPrices =
	{
		new[] { 0, 12000, 15000, 20000, 35000, 80000, 50000, 130000, 170000, 200000, -10, 110000, 0 },
		new[] { 35000, 40000, 28000, 150000, 250000, 400000, 475000 },
		new[] { 18000, 35000, 39000, 80000, 75000, 190000 },
		new[] { 7000, 18000, 65000, 85000, 45000, 150000, -30 },
		new[] { 26000, 35000, 34000, 65000, 52000, 115000, 125000, 145000, 390000 },
		new[] { 40000, 50000, 59000, 75000, 99000, 125000, 155000, 225000 },
		new[] { 34000, 48000, 65000, 77000, 99000, 145000, 179000, 245000, -20, -25, -40, 105000, 495000 },
		new[] { 29000, 95000, 155000, 275000, 310000, -12, 225000 },
		new[] { 21000, 38000, 47000, 64000, 97000, 185000, 345000, -40, 475000 },
		new[] { 13000, 45000, 90000, 115000, 140000, 205000, 295000, -30 },
		new[] { 29000, 41000, 99000, 105000, 145000, 225000, 333000 },
		new[] { 29000, 75000, 99000, 100000, 155000, 175000, 295000, 350000, 465000, -20 },
		new[] { 12000, 22000, 39000, 66000, 89000, 125000, 240000, 355000, -25 },
		new[] { 32000, 49000, 70000, 250000, 275000, 335000, 485000, -18 },
		new[] { 35000, 45000, 125000, 139000, 189000, 222000, 275000, 250000, 390000, -22 },
		new[] { 7500000, -100, 0 },
		new[] { 32000, 49000, 95000, 125000, 135000, 199000, 299000, 350000, -25, -40 },
	};

	public static readonly string[] PumpTypes = { "engine", "brake", "handle", "blockmax", "blockcd", "spikescd", "fuel", "puncturecd", "blockpower" };

	static partial void BuildShopParts(Menu menu, PhotonMenu photonMenu, CarSelect carSelect)
	{
		// menu[0] garage, menu[1] the main menu it returns to, menu[2] upgrade, menu[3] plates, menu[4] confirm.
		carSelect.menu[1] = menu.mainMenu;
		Wire.Button(Prefabs.Child(menu.mainMenu, "Cars"), carSelect, "CarSelectMenu");
		Wire.Button(Prefabs.Child(carSelect.menu[0], "Back"), carSelect, "MainMenu");
		Wire.Button(carSelect.carPlus, carSelect, "CarPlus");
		Wire.Button(carSelect.carMinus, carSelect, "CarMinus");
		Wire.Button(carSelect.skinPlus, carSelect, "SkinPlus");
		Wire.Button(carSelect.skinMinus, carSelect, "SkinMinus");
		Wire.Button(carSelect.buttons[0], carSelect, "Select");
		Wire.Button(carSelect.buttons[1], carSelect, "ConfirmPurchase");
		Wire.Button(Prefabs.Child(carSelect.menu[4], "Buy"), carSelect, "BuySkin");
		Wire.Button(Prefabs.Child(carSelect.menu[4], "Cancel"), carSelect, "CancelPurchase");
		carSelect.pumpPlus = new GameObject[PumpTypes.Length];
		for (int i = 0; i < PumpTypes.Length; i++)
		{
			carSelect.pumpPlus[i] = Prefabs.Child(carSelect.carBaughtButtons, PumpTypes[i], false);
			Wire.Button(carSelect.pumpPlus[i], carSelect, "OpenPumpMenu", carSelect.pumpPlus[i]);
		}
		carSelect.pumpPrice[0].name = "RU";
		carSelect.pumpPrice[1].name = "GM";
		Wire.Button(carSelect.pumpPrice[0].gameObject, carSelect, "Pump", carSelect.pumpPrice[0].gameObject);
		Wire.Button(carSelect.pumpPrice[1].gameObject, carSelect, "Pump", carSelect.pumpPrice[1].gameObject);
		Wire.Button(Prefabs.Child(carSelect.menu[2], "Close"), carSelect, "ClosePumpMenu");
		Wire.Button(Prefabs.Child(carSelect.carBaughtButtons, "Plates"), carSelect, "OpenPlateMenu");
		carSelect.plateButton.onClick.Add(new EventDelegate(carSelect, "Plate"));
		Wire.Button(Prefabs.Child(carSelect.menu[3], "Close"), carSelect, "ClosePumpMenu");
		carSelect.sliderClearance.onChange.Add(new EventDelegate(carSelect, "UpdateClearance"));
		Wire.Button(Prefabs.Child(menu.mainMenu, "Turbo"), UnityEngine.Object.FindObjectOfType<TimerPetrol>(), "ActivateTurbo");

		if (!PlayFabTitle.Catalogs.ContainsKey(carSelect.catalogVersion))
		{
			string primary = PlayFabTitle.PrimaryCatalogVersion;
			for (int car = 0; car < SkinPrices.Length; car++)
				for (int skin = 0; skin < SkinPrices[car].Length; skin++)
					if (SkinPrices[car][skin] != 0)
						PlayFabTitle.AddCatalogItem(carSelect.catalogVersion, Prefabs.SkinPrefixes[car] + skin, SkinPrices[car][skin] > 0 ? "RU" : "GM", Math.Abs(SkinPrices[car][skin]));
			// The skin SputnikCollider unlocks on the map, bought for nothing.
			PlayFabTitle.AddCatalogItem(carSelect.catalogVersion, "vaz2106skin12", "FR", 0);
			PlayFabTitle.PrimaryCatalogVersion = primary;
		}
	}
}

// The shop's parts of each car prefab.
public static partial class Prefabs
{
	// The visual tuning the car loads from prefs (CarTuningLoad): seven rim sets of four wheels, two spoilers, air
	// intakes and exhausts, and the chassis it raises (the skin body sits inside it).
	static void AddTuning(GameObject car, GameObject chassis, string name)
	{
		var tuning = car.AddComponent<CarTuningLoad>();
		tuning.body = chassis;
		tuning.rims = Parts(car, "rim", 28);
		tuning.spoilers = Parts(chassis, "spoiler", 2);
		tuning.vozduh = Parts(chassis, "vozduh", 2);
		tuning.glushak = Parts(chassis, "glushak", 2);
		tuning.buyingRims = new bool[7];
		tuning.buyingSpoiler = new bool[2];
		tuning.buyingVozduh = new bool[2];
		tuning.buyingGlushak = new bool[2];
		tuning.sendToBuyingRimsPrefs = Keys(name + "rims", 7);
		tuning.sendToBuyingSpoilersPrefs = Keys(name + "spoiler", 2);
		tuning.sendToBuyingVozduhPrefs = Keys(name + "vozduh", 2);
		tuning.sendToBuyingGlushakPrefs = Keys(name + "glushak", 2);
		tuning.obscuredRims = name + "rims";
		tuning.obscuredSpoilers = name + "spoiler";
		tuning.obscuredVozduh = name + "vozduh";
		tuning.obscuredGlushak = name + "glushak";
		tuning.obscuredClearance = name + "clearance";
		tuning.obscuredCamberFront = name + "camberfront";
		tuning.obscuredCamberRear = name + "camberrear";
		tuning.minClearance = -0.05f;
		tuning.maxClearance = 0.05f;
	}

	static GameObject[] Parts(GameObject parent, string name, int n)
	{
		var parts = new GameObject[n];
		for (int i = 0; i < n; i++) parts[i] = Child(parent, name + i, false);
		return parts;
	}

	static string[] Keys(string prefix, int n)
	{
		var keys = new string[n];
		for (int i = 0; i < n; i++) keys[i] = prefix + i + "bought";
		return keys;
	}
}
