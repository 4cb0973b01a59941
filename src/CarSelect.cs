/*
 * Runs the car-selection screen: it spawns a preview car, lets the player browse cars and skins,
 * and buys skins through PlayFab with rubles ("RU") or gems ("GM"). It also sells per-skin
 * upgrades ("pumps") and licence plates. Ownership, balances, upgrade levels and plates live in
 * ObscuredPrefs under keys built as skin prefix + skin index + suffix. Browsing follows the path
 * SelectCar → SelectSkin → UpdateUI/UpdatePumpUI, which rebuilds the UI from those prefs.
 * Cloud-script callbacks overwrite the prefs with the values the server returns and then refresh
 * the UI.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Must sit on the same GameObject as a Menu component; Start fetches that Menu and uses it for
/// balance refreshes and the chase-car checks.
/// </summary>
public class CarSelect : MonoBehaviour {
	public GameObject respawnPosition;
	[HideInInspector]
	public GameObject clone;
	public GameObject carPlus;
	public GameObject carMinus;
	public GameObject skinPlus;
	public GameObject skinMinus;
	/// <summary>
	/// Panels toggled by index: 0 is the car-select screen, 1 the screen _mainMenu shows, 2 the
	/// upgrade dialog, 3 the plate dialog and 4 the purchase confirmation.
	/// </summary>
	public GameObject[] menu;
	/// <summary>
	/// buttons[0] is shown for owned skins, buttons[1] when the skin is affordable and buttons[2]
	/// when it is not. buttons[1] is also the control that BuySkin disables while a purchase is
	/// pending.
	/// </summary>
	public GameObject[] buttons;
	public UILabel[] carInfo;
	public GameObject pistonIcon;
	public UILabel vibrana;
	public AudioSource carBuySound;
	public UILabel[] pumpLabels;
	public UILabel pumpTitle;
	public UILabel[] pumpPrice;
	public UILabel confirmCarPurchaseInfo;
	public GameObject[] pumpPlus;
	public GameObject[] enginePump;
	public GameObject[] brakingPump;
	public GameObject[] handlingPump;
	public GameObject[] blockPump;
	public GameObject[] blockcdPump;
	public GameObject[] spikescdPump;
	public GameObject[] fuelPump;
	public GameObject[] puncturecdPump;
	public GameObject[] blockpowerPump;
	public GameObject carCop;
	public GameObject carBandit;
	public AudioSource pumpSound;
	public GameObject carBaughtButtons;
	public UIButton plateButton;
	public UIInput[] plateInput;
	public UILabel plateLabel;
	public UILabel plateRegionLabel;
	public UISlider sliderClearance;
	Menu mn;
	/// <summary>
	/// Names of prefabs loaded through Resources.Load. The position in this array is the car index
	/// stored as "selectedCar" and used by UpdateUI's outer switch.
	/// </summary>
	public string[] carPrefabs = { "VAZ_2106", "LADA_Priora", "GAZ_21", "Moskvich", "VAZ_2114", "Niva", "LADA_Vesta", "VAZ_2107", "GAZ_24", "VAZ_2104", "VAZ_21099", "VAZ_2101", "VAZ_1111", "VAZ_2110", "VAZ_2112", "Marussia", "GAZ_3102" };
	/// <summary>
	/// Pref key prefixes in the same order as carPrefabs; prefix + skin index + "" is the ownership
	/// flag. Init and the cloud callbacks use this array, while most other code uses
	/// carSkin.obscuredSkinPrefix.
	/// </summary>
	string[] carObscured = { "vaz2106skin", "ladaprioraskin", "gaz21skin", "moskvichskin", "vaz2114skin", "niva2121skin", "ladavestaskin", "vaz2107skin", "gaz24skin", "vaz2104skin", "vaz21099skin", "vaz2101skin", "vaz1111skin", "vaz2110skin", "vaz2112skin", "marussiaskin", "gaz3102skin" };
	[HideInInspector]
	public CarSkin carSkin;
	/// <summary>
	/// selectedCar/selectedSkin are what is being previewed, and nowSelectedCar/nowSelectedSkin are
	/// the persisted choice. cena is the ruble price and gemprice the gem price; UpdateUI sets
	/// both. len is the last valid car index.
	/// </summary>
	ObscuredInt selectedCar, selectedSkin, cena, gemprice, len, nowSelectedCar, nowSelectedSkin;
	/// <summary>
	/// Sent as CatalogVersion with every PurchaseItemRequest, so the item IDs must exist in that
	/// catalog.
	/// </summary>
	public string catalogVersion = "2";
	/// <summary>
	/// Set by the cloud callbacks so that opening the car menu fetches upgrades and plates only
	/// until the first successful reply.
	/// </summary>
	bool pump_got = false, plates_got = false;
	/// <summary>
	/// The upgrade kind chosen in OpenPumpMenu; Pump sends it later, so OpenPumpMenu must run
	/// first.
	/// </summary>
	string pump_type;

	void Start () {
		// mn has to be assigned before Init, because SelectCar calls mn.moneyUpdate immediately.
		mn = GetComponent<Menu>();
		Init();
	}

	bool thisInterstitialShown = false;
	void Update () {
		if (thisInterstitialShown) {
			thisInterstitialShown = false;
			_mainMenu();
		}
	}

	void Init () {
		// Highest valid index, not the count. With 17 prefabs len is 16.
		len = carPrefabs.Length - 1;
		selectedCar = ObscuredPrefs.GetInt("selectedCar");
		selectedSkin = ObscuredPrefs.GetInt("selectedSkin" + selectedCar);

		// Falls back to car 0 skin 0 when the stored choice is not owned. For example, a stored
		// car 2 skin 3 with "gaz21skin3" false resets both the fields and the saved prefs to 0.
		if (ObscuredPrefs.GetBool(carObscured[selectedCar] + selectedSkin)) {
			nowSelectedCar = selectedCar;
			nowSelectedSkin = selectedSkin;
		} else {
			nowSelectedCar = nowSelectedSkin = selectedCar = selectedSkin = 0;
			ObscuredPrefs.SetInt("selectedCar",0);
			ObscuredPrefs.SetInt("selectedSkin0",0);
		}
		// SelectCar consumes selectedCar; it also rereads selectedSkin from prefs for that car.
		SelectCar();
	}

	void SelectCar () {
		// Refreshes the balance display before the price-dependent buttons are recomputed below.
		mn.moneyUpdate();

		if (clone){
			Destroy(clone);
		}
		// The prefab name must match a resource exactly. Rotation is frozen so the preview does
		// not tip over on the spawn point.
		clone = (GameObject)Instantiate(Resources.Load(carPrefabs[selectedCar]), respawnPosition.transform.position, respawnPosition.transform.rotation);
		clone.GetComponent<Rigidbody>().freezeRotation = true;

		// Each car remembers its own last chosen skin under "selectedSkin" + car index. Switching
		// cars therefore lands on that skin rather than keeping the previous car's index.
		selectedSkin = ObscuredPrefs.GetInt("selectedSkin" + selectedCar);

		// The arrows are hidden at the ends of the list: minus when selectedCar is 0 and plus when
		// it is len. CarPlus and CarMinus rely on this to stay in range.
		if (selectedCar <= len && selectedCar > 0 ) {
			carMinus.SetActive(true);
		} else {
			carMinus.SetActive(false);
		}

		if (selectedCar < len && selectedCar >= 0) {
			carPlus.SetActive(true);
		} else {
			carPlus.SetActive(false);
		}
		// SelectSkin ends with UpdateUI and UpdatePumpUI; UpdateUI then runs once more here.
		SelectSkin ();
		UpdateUI();
	}

	public void SelectSkin () {
		// carSkin is reassigned from the fresh clone. Every later key built from
		// carSkin.obscuredSkinPrefix depends on this running after each Instantiate.
		carSkin = clone.GetComponent<CarSkin>();
		// The old skin is removed before applying the new index; the stored clearance is then
		// shown on the slider and the plates are applied.
		carSkin.RemoveSkin();
		carSkin.selectedSkin = selectedSkin;
		carSkin.SetSkin();
		carSkin.ViewClearance();
		sliderClearance.value = carSkin.selectedClearance;
		carSkin.SetPlates();

		// len2 is the number of skins the arrows may reach. Two skins are hidden from browsing
		// unless their ownership flag is already set.
		int len2 = carSkin.skins.Length;
		// Example: if skins has 13 entries and "vaz2106skin12" is false, len2 becomes 12. skinPlus
		// then shows only while selectedSkin < 11, so index 12 cannot be reached with the arrows.
		if (carSkin.obscuredSelectedSkin == "0" && !ObscuredPrefs.GetBool("vaz2106skin12")) {
			len2--;
		}
		if (carSkin.obscuredSelectedSkin == "15" && !ObscuredPrefs.GetBool("marussiaskin2")) {
			len2--;
		}
		// Same end-of-range scheme as the car arrows: minus is hidden at 0, and plus is hidden at
		// len2 - 1.
		if (selectedSkin <= len2 && selectedSkin > 0) {
			skinMinus.SetActive(true);
		} else {
			skinMinus.SetActive(false);
		}

		if (selectedSkin < len2-1 && selectedSkin >= 0) {
			skinPlus.SetActive(true);
		} else {
			skinPlus.SetActive(false);
		}
		UpdateUI();
		UpdatePumpUI ();
	}

	public void UpdateClearance () {
		// Clearance is saved per skin as prefix + skin + "clearance" and applied to the preview
		// straight away.
		ObscuredPrefs.SetFloat(carSkin.obscuredSkinPrefix + selectedSkin + "clearance", sliderClearance.value);
		carSkin.ViewClearance(sliderClearance.value);
	}

	//select Next Car ClICK
	public void CarPlus () {
		// Clamped at len; the arrow is hidden there anyway.
		if (selectedCar < len) {
			selectedCar++;
		}
		SelectCar ();
	}

	//select Previous Car ClICK
	public void CarMinus () {
		// This guard alone allows stepping from 0 to -1. Reaching this at index 0 is prevented
		// only by carMinus being hidden when selectedCar is 0.
		if (selectedCar <= len && selectedCar >= 0) {
			selectedCar--;
		}
		SelectCar ();
	}

	//select Next Skin ClICK
	public void SkinPlus () {
		// Bounded by skins.Length rather than len2; the arrow visibility computed in SelectSkin is
		// what keeps browsing inside len2.
		if (selectedSkin < carSkin.skins.Length) {
			selectedSkin++;
		}
		SelectSkin ();
	}

	//select Previous Skin ClICK
	public void SkinMinus () {
		if (selectedSkin <= carSkin.skins.Length && selectedSkin >= 0) {
			selectedSkin--;
		}
		SelectSkin ();
	}

	//Choose ClICK
	public void Select () {
		// Only owned skins can be chosen: a false or missing flag makes the click do nothing.
		// Success persists both the car and that car's skin, and marks them as the current choice.
		if (ObscuredPrefs.GetBool(carSkin.obscuredSkinPrefix + selectedSkin)) {
			ObscuredPrefs.SetInt("selectedCar",selectedCar);
			ObscuredPrefs.SetInt("selectedSkin" + selectedCar, selectedSkin);

			nowSelectedCar = selectedCar;
			nowSelectedSkin = selectedSkin;
			// Rebuilding through SelectCar turns the "Select" label into "Chosen", because
			// nowSelected* now equals selected*.
			SelectCar();
			SelectSkin();
		}
	}

	public void ConfirmPurchase () {
		bool r = false;
		// A gem price takes precedence: when gemprice > 0 only the gem balance is compared,
		// otherwise the ruble balance against cena.
		if (gemprice > 0) {
			if (ObscuredPrefs.GetInt("gemcount") >= gemprice) {
				r = true;
				// The localized template receives the car name plus the skin's localized name as
				// argument 0 and the price as argument 1.
				confirmCarPurchaseInfo.text = string.Format(Localization.Get("ConfirmCarPurchaseInfo"), carInfo[0].text + " " + Localization.Get(carSkin.obscuredSkinPrefix + selectedSkin), gemprice);
			}
		} else if (ObscuredPrefs.GetInt("rcount") >= cena) {
			r = true;
			confirmCarPurchaseInfo.text = string.Format(Localization.Get("ConfirmCarPurchaseInfo"), carInfo[0].text + " " + Localization.Get(carSkin.obscuredSkinPrefix + selectedSkin), cena);
		}
		// When unaffordable, r stays false and the car screen stays visible without the
		// confirmation panel.
		menu[0].SetActive(!r);
		menu[4].SetActive(r);
	}

	public void CancelPurchase () {
		// Always closes the confirmation panel and returns to the car screen.
		bool b = false;
		menu [0].SetActive (!b);
		menu [4].SetActive (b);
	}

	//kypit mashinu
	public void BuySkin () {
		// The dialog is closed first, so a failed login check or balance check simply drops the
		// purchase silently.
		CancelPurchase();
		if (PlayFab.PlayFabClientAPI.IsClientLoggedIn()) {
			if (gemprice > 0) {
				if (ObscuredPrefs.GetInt("gemcount") >= gemprice) {
					// Disabled to block repeated purchases; the success loop or OnPlayfabError
					// re-enables it.
					buttons[1].GetComponent<UIButton>().isEnabled = false;
					// The item ID equals the local ownership key, so the success handler can store
					// item.ItemId directly as the owned flag.
					PlayFab.ClientModels.PurchaseItemRequest request = new PlayFab.ClientModels.PurchaseItemRequest { ItemId = carSkin.obscuredSkinPrefix + selectedSkin, Price = gemprice, VirtualCurrency = "GM", CatalogVersion = catalogVersion };
					PlayFab.PlayFabClientAPI.PurchaseItem(request, (purchaseResult) => {
						// For each item bought, the local balance drops by the price the server
						// charged, and the item is marked as owned.
						foreach (var item in purchaseResult.Items) {
							buttons[1].GetComponent<UIButton>().isEnabled = true;
							ObscuredPrefs.SetInt("gemcount", ObscuredPrefs.GetInt("gemcount") - (int)item.UnitPrice);
							ObscuredPrefs.SetBool(item.ItemId, true);
							GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().SetEventCategory("CarMenu").SetEventAction("Buy").SetEventLabel(item.ItemId));
						} Select(); carBuySound.Play();
					}, OnPlayfabError);
				}
			} else if (ObscuredPrefs.GetInt("rcount") >= cena) {
				buttons[1].GetComponent<UIButton>().isEnabled = false;
				PlayFab.ClientModels.PurchaseItemRequest request = new PlayFab.ClientModels.PurchaseItemRequest { ItemId = carSkin.obscuredSkinPrefix + selectedSkin, Price = cena, VirtualCurrency = "RU", CatalogVersion = catalogVersion };
				PlayFab.PlayFabClientAPI.PurchaseItem(request, (purchaseResult) => {
					foreach (var item in purchaseResult.Items) {
						buttons[1].GetComponent<UIButton>().isEnabled = true;
						ObscuredPrefs.SetInt("rcount", ObscuredPrefs.GetInt("rcount") - (int)item.UnitPrice);
						ObscuredPrefs.SetBool(item.ItemId, true);
						GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().SetEventCategory("CarMenu").SetEventAction("Buy").SetEventLabel(item.ItemId));
						
					} Select(); carBuySound.Play();
				}, OnPlayfabError);
			}
		}
	}

	/// <summary>
	/// This is the shared failure handler for purchases, upgrades and plates. It re-enables every
	/// button those requests disable, so no dialog stays locked after an error.
	/// </summary>
	void OnPlayfabError (PlayFab.PlayFabError error) {
		buttons[1].GetComponent<UIButton>().isEnabled = true;
		pumpPrice[0].GetComponent<UIButton>().isEnabled = true;
		pumpPrice[1].GetComponent<UIButton>().isEnabled = true;
		plateButton.isEnabled = true;
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		eventData["error"] = error.ErrorMessage;
		// The error text is also reported to PlayFab as an "exception_car_select" player event. A
		// failure of that report is only logged.
		PlayFab.ClientModels.WriteClientPlayerEventRequest req = new PlayFab.ClientModels.WriteClientPlayerEventRequest { EventName = "exception_car_select", Body = eventData };
		PlayFab.PlayFabClientAPI.WritePlayerEvent(req, (result) => { }, (er) => { Debug.Log(er.ErrorMessage); });
		Debug.Log(error.ErrorMessage);
	}

	public void MainMenu () {
		// Init first, so leaving the screen drops any previewed but unchosen car and respawns the
		// saved one.
		Init ();
		_mainMenu();
		// Frees prefab assets left over from browsing many cars.
		Resources.UnloadUnusedAssets();
	}

	void _mainMenu () {
		menu [0].SetActive(false);
		menu [1].SetActive(true);
	}

	//main menu -> mashiny
	public void CarSelectMenu () {
		// Analytics hit for entering the car screen.
		GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().SetEventCategory("MainMenu").SetEventAction("CarSelect").SetEventLabel("Enter"));

		menu [0].SetActive (true);
		menu [1].SetActive (false);
		// The preview is always rebuilt from the saved choice when the screen opens.
		Init ();
		// Server data for upgrades and plates is requested only until a reply has arrived once. If
		// a request fails, the flags stay false and the next visit retries.
		if (!pump_got) {
			GetPumpInfo ();
		}
		if (!plates_got) {
			GetPlates ();
		}
	}

	//mashiny chto est
	void UpdateUI () {
		// Only gemprice is reset. Each inner switch sets either gemprice or cena for the skin, and
		// the text below shows the gem price whenever gemprice > 0.
		gemprice = 0;
		// The price table is keyed by car index (carPrefabs order), then by skin index. A skin
		// index with no case leaves cena as it was.
		switch (selectedCar) {
		case 0:
			carInfo[0].text = Localization.Get ("VAZ2106");
			switch (selectedSkin) {
			case 0:
				carInfo[1].text = Localization.Get ("Stock");
				cena = 0;
				break;
			case 1:
				cena = 12000;
				break;
			case 2:
				cena = 15000;
				break;
			case 3:
				cena = 20000;
				break;
			case 4:
				cena = 35000;
				break;
			case 5:
				cena = 80000;
				break;
			case 6:
				cena = 50000;
				break;
			case 7:
				cena = 130000;
				break;
			case 8:
				cena = 170000;
				break;
			case 9:
				cena = 200000;
				break;
			case 10:
				gemprice = 10;
				break;
			case 11:
				cena = 110000;
				break;
			case 12:
				cena = 0;
				break;
			}
			break;
		case 1:
			carInfo[0].text = Localization.Get ("LADAPriora");
			switch (selectedSkin) {
			case 0:
				cena = 35000;
				break;
			case 1:
				cena = 40000;
				break;
			case 2:
				cena = 28000;
				break;
			case 3:
				cena = 150000;
				break;
			case 4:
				cena = 250000;
				break;
			case 5:
				cena = 400000;
				break;
			case 6:
				cena = 475000;
				break;
			}
			break;
		case 2:
			carInfo[0].text = Localization.Get ("GAZ21");
			switch (selectedSkin) {
			case 0:
				cena = 18000;
				break;
			case 1:
				cena = 35000;
				break;
			case 2:
				cena = 39000;
				break;
			case 3:
				cena = 80000;
				break;
			case 4:
				cena = 75000;
				break;
			case 5:
				cena = 190000;
				break;
			}
			break;
		case 3:
			carInfo[0].text = Localization.Get ("AZLK412");
			switch (selectedSkin) {
			case 0:
				cena = 7000;
				break;
			case 1:
				cena = 18000;
				break;
			case 2:
				cena = 65000;
				break;
			case 3:
				cena = 85000;
				break;
			case 4:
				cena = 45000;
				break;
			case 5:
				cena = 150000;
				break;
			case 6:
				gemprice = 30;
				break;
			}
			break;
		case 4:
			carInfo[0].text = Localization.Get ("VAZ2114");
			switch (selectedSkin) {
			case 0:
				cena = 26000;
				break;
			case 1:
				cena = 35000;
				break;
			case 2:
				cena = 34000;
				break;
			case 3:
				cena = 65000;
				break;
			case 4:
				cena = 52000;
				break;
			case 5:
				cena = 115000;
				break;
			case 6:
				cena = 125000;
				break;
			case 7:
				cena = 145000;
				break;
			case 8:
				cena = 390000;
				break;
			}
			break;
		case 5:
			carInfo[0].text = Localization.Get ("Niva2121");
			switch (selectedSkin) {
			case 0:
				cena = 40000;
				break;
			case 1:
				cena = 50000;
				break;
			case 2:
				cena = 59000;
				break;
			case 3:
				cena = 75000;
				break;
			case 4:
				cena = 99000;
				break;
			case 5:
				cena = 125000;
				break;
			case 6:
				cena = 155000;
				break;
			case 7:
				cena = 225000;
				break;
			}
			break;
		case 6:
			carInfo[0].text = Localization.Get ("LADAVesta");
			switch (selectedSkin) {
			case 0:
				cena = 34000;
				break;
			case 1:
				cena = 48000;
				break;
			case 2:
				cena = 65000;
				break;
			case 3:
				cena = 77000;
				break;
			case 4:
				cena = 99000;
				break;
			case 5:
				cena = 145000;
				break;
			case 6:
				cena = 179000;
				break;
			case 7:
				cena = 245000;
				break;
			case 8:
				gemprice = 20;
				break;
			case 9:
				gemprice = 25;
				break;
			case 10:
				gemprice = 40;
				break;
			case 11:
				cena = 105000;
				break;
			case 12:
				cena = 495000;
				break;
			}
			break;
		case 7:
			carInfo[0].text = Localization.Get ("VAZ2107");
			switch (selectedSkin)  {
			case 0:
				cena = 29000;
				break;
			case 1:
				cena = 95000;
				break;
			case 2:
				cena = 155000;
				break;
			case 3:
				cena = 275000;
				break;
			case 4:
				cena = 310000;
				break;
			case 5:
				gemprice = 12;
				break;
			case 6:
				cena = 225000;
				break;
			}
			break;
		case 8:
			carInfo[0].text = Localization.Get ("GAZ24");
			switch (selectedSkin){
			case 0:
				cena = 21000;
				break;
			case 1:
				cena = 38000;
				break;
			case 2:
				cena = 47000;
				break;
			case 3:
				cena = 64000;
				break;
			case 4:
				cena = 97000;
				break;
			case 5:
				cena = 185000;
				break;
			case 6:
				cena = 345000;
				break;
			case 7:
				gemprice = 40;
				break;
			case 8:
				cena = 475000;
				break;

			}
			break;
		case 9:
			carInfo[0].text = Localization.Get ("VAZ2104");
			switch (selectedSkin) {
			case 0:
				cena = 13000;
				break;
			case 1:
				cena = 45000;
				break;
			case 2:
				cena = 90000;
				break;
			case 3:
				cena = 115000;
				break;
			case 4:
				cena = 140000;
				break;
			case 5:
				cena = 205000;
				break;
			case 6:
				cena = 295000;
				break;
			case 7:
				gemprice = 30;
				break;
			}
			break;
		case 10:
			carInfo[0].text = Localization.Get ("VAZ21099");
			switch (selectedSkin) {
			case 0:
				cena = 29000;
				break;
			case 1:
				cena = 41000;
				break;
			case 2:
				cena = 99000;
				break;
			case 3:
				cena = 105000;
				break;
			case 4:
				cena = 145000;
				break;
			case 5:
				cena = 225000;
				break;
			case 6:
				cena = 333000;
				break;
			}
			break;
		case 11:
			carInfo[0].text = Localization.Get ("VAZ2101");
			switch (selectedSkin) {
			case 0:
				cena = 29000;
				break;
			case 1:
				cena = 75000;
				break;
			case 2:
				cena = 99000;
				break;
			case 3:
				cena = 100000;
				break;
			case 4:
				cena = 155000;
				break;
			case 5:
				cena = 175000;
				break;
			case 6:
				cena = 295000;
				break;
			case 7:
				cena = 350000;
				break;
			case 8:
				cena = 465000;
				break;
			case 9:
				gemprice = 20;
				break;
			}
			break;
		case 12:
			carInfo[0].text = Localization.Get ("VAZ1111");
			switch (selectedSkin) {
			case 0:
				cena = 12000;
				break;
			case 1:
				cena = 22000;
				break;
			case 2:
				cena = 39000;
				break;
			case 3:
				cena = 66000;
				break;
			case 4:
				cena = 89000;
				break;
			case 5:
				cena = 125000;
				break;
			case 6:
				cena = 240000;
				break;
			case 7:
				cena = 355000;
				break;
			case 8:
				gemprice = 25;
				break;
			}
			break;
		case 13:
			carInfo[0].text = Localization.Get ("VAZ2110");
			switch (selectedSkin) {
			case 0:
				cena = 32000;
				break;
			case 1:
				cena = 49000;
				break;
			case 2:
				cena = 70000;
				break;
			case 3:
				cena = 250000;
				break;
			case 4:
				cena = 275000;
				break;
			case 5:
				cena = 335000;
				break;
			case 6:
				cena = 485000;
				break;
			case 7:
				gemprice = 18;
				break;
			}
			break;
		case 14:
			carInfo[0].text = Localization.Get ("VAZ2112");
			switch (selectedSkin) {
			case 0:
				cena = 35000;
				break;
			case 1:
				cena = 45000;
				break;
			case 2:
				cena = 125000;
				break;
			case 3:
				cena = 139000;
				break;
			case 4:
				cena = 189000;
				break;
			case 5:
				cena = 222000;
				break;
			case 6:
				cena = 275000;
				break;
			case 7:
				cena = 250000;
				break;
			case 8:
				cena = 390000;
				break;
			case 9:
				gemprice = 22;
				break;
			}
			break;
		case 15:
			carInfo[0].text = Localization.Get("Marussia");
			switch (selectedSkin) {
			case 0:
				cena = 7500000;
				break;
			case 1:
				gemprice = 100;
				break;
			case 2:
				cena = 0;
				break;
			}
			break;
		case 16:
			carInfo[0].text = Localization.Get("GAZ3102");
			switch (selectedSkin) {
				case 0:
				cena = 32000;
				break;
			case 1:
				cena = 49000;
				break;
			case 2:
				cena = 95000;
				break;
			case 3:
				cena = 125000;
				break;
			case 4:
				cena = 135000;
				break;
			case 5:
				cena = 199000;
				break;
			case 6:
				cena = 299000;
				break;
			case 7:
				cena = 350000;
				break;
			case 8:
				gemprice = 25;
				break;
			case 9:
				gemprice = 40;
				break;
			}
			break;
		}
		
		//cena tekst for gem or money
		if (gemprice > 0) {
			carInfo[1].text = Localization.Get ("Price") + gemprice;
			pistonIcon.SetActive(true);
		} else {
			carInfo[1].text = Localization.Get ("Price") + cena;
			pistonIcon.SetActive(false);
		}
		
		// A skin counts as owned when its flag is set or when both prices are 0. For example, car
		// 0 skin 12 and car 15 skin 2 are priced 0 and so show the owned buttons without a flag.
		if (ObscuredPrefs.GetBool (carSkin.obscuredSkinPrefix + selectedSkin) || (gemprice == 0 && cena == 0)) {
			buttons[0].SetActive(true);
			buttons[1].SetActive(false);
			buttons[2].SetActive(false);
			carBaughtButtons.SetActive(true);
			// Plate and region text exist only for owned skins; both default to empty when nothing
			// has been stored.
			plateLabel.text = ObscuredPrefs.GetString(carSkin.obscuredSkinPrefix + selectedSkin + "plate", string.Empty);
			plateRegionLabel.text = ObscuredPrefs.GetString(carSkin.obscuredSkinPrefix + selectedSkin + "region", string.Empty);
			carCop.SetActive(false);
			carBandit.SetActive(false);
			// Chase cars get a cop or bandit badge depending on Menu.IsCop. Both badges are
			// cleared first, so switching skins never leaves a stale badge.
			if (Menu.IsChaseCar(selectedCar, selectedSkin)) {
				if (Menu.IsCop (selectedCar, selectedSkin)) {
					carCop.SetActive(true);
				} else {
					carBandit.SetActive(true);
				}
			}
		} else if ((gemprice > 0 && ObscuredPrefs.GetInt("gemcount") >= gemprice) || ObscuredPrefs.GetInt("rcount") >= cena) {
			buttons[1].SetActive(true);
			buttons[0].SetActive(false);
			buttons[2].SetActive(false);
			carBaughtButtons.SetActive(false);
		} else {
			buttons[1].SetActive(false);
			buttons[0].SetActive(false);
			buttons[2].SetActive(true);
			carBaughtButtons.SetActive(false);
		}
		
		
		
		// The label reads "Chosen" only for the exact car and skin pair that is persisted.
		if (selectedCar == nowSelectedCar && selectedSkin == nowSelectedSkin) {
			vibrana.text = Localization.Get ("Chosen");
		} else {
			vibrana.text = Localization.Get ("Select");
		}
		carInfo[3].text = Localization.Get (carSkin.obscuredSkinPrefix + selectedSkin);
		// Each engine upgrade level scales stat 0 by (1 - 0.008 × level), rounded to one decimal.
		// Example: base 12.0 at level 10 gives 12.0 × 0.92 = 11.04, then ×10 = 110.4, rounded to
		// 110, ÷10 = 11.0.
		carInfo[4].text = Localization.Get ("CarInfo4") + Mathf.Round(carSkin.carInfo[0] * (1 - 0.008f * ObscuredPrefs.GetInt(carSkin.obscuredSkinPrefix + selectedSkin + "engine", 0)) * 10.0f) / 10.0f;
		// Stat 1 uses the same engine-level scaling as stat 0.
		carInfo[5].text = Localization.Get ("CarInfo5") + Mathf.Round(carSkin.carInfo[1] * (1 - 0.008f * ObscuredPrefs.GetInt(carSkin.obscuredSkinPrefix + selectedSkin + "engine", 0)) * 10.0f) / 10.0f;
		// The third stat is shown as-is out of 5.
		carInfo[6].text = Localization.Get ("CarInfo6") + carSkin.carInfo[2] + "/5";
	}
	
	//count mashin
	public int GetCarCount () {
		// Counts owned skin flags over fixed index ranges per prefix, and the ranges differ by
		// prefix. The most it can return is 12 + 12×9 + 4×13 = 172.
		int sum = 0;
		// For this prefix, indices 1–12 are counted and skin 0 is not.
		for (int i = 1; i <= 12; i++) {
			if (ObscuredPrefs.GetBool("vaz2106skin" + i)) {
				sum++;
			}
		}
		// Twelve prefixes are checked for skins 0–8.
		for (int i = 0; i <= 8; i++) {
			if (ObscuredPrefs.GetBool("vaz2114skin" + i)) {
				sum++;
			}
			if (ObscuredPrefs.GetBool("vaz1111skin" + i)) {
				sum++;
			}
			if (ObscuredPrefs.GetBool("ladaprioraskin" + i)) {
				sum++;
			}
			if (ObscuredPrefs.GetBool("gaz21skin" + i)) {
				sum++;
			}
			if (ObscuredPrefs.GetBool("moskvichskin" + i)) {
				sum++;
			}
			if (ObscuredPrefs.GetBool("vaz2107skin" + i)) {
				sum++;
			}
			if (ObscuredPrefs.GetBool("niva2121skin" + i)) {
				sum++;
			}
			if (ObscuredPrefs.GetBool("gaz24skin" + i)) {
				sum++;
			}
			if (ObscuredPrefs.GetBool("vaz2104skin" + i)) {
				sum++;
			}
			if (ObscuredPrefs.GetBool("vaz21099skin" + i)) {
				sum++;
			}
			if (ObscuredPrefs.GetBool("vaz2110skin" + i)) {
				sum++;
			}
			if (ObscuredPrefs.GetBool("marussiaskin" + i)) {
				sum++;
			}
		}
		// Four prefixes are checked for the wider 0–12 range.
		for (int i = 0; i <= 12; i++) {
			if (ObscuredPrefs.GetBool("ladavestaskin" + i)) {
				sum++;
			}
			if (ObscuredPrefs.GetBool("vaz2101skin" + i)) {
				sum++;
			}
			if (ObscuredPrefs.GetBool("vaz2112skin" + i)) {
				sum++;
			}
			if (ObscuredPrefs.GetBool("gaz3102skin" + i)) {
				sum++;
			}
		}
		return sum;
	}
	
	void GetPumpInfo () {
		// Without a logged-in PlayFab client nothing is requested, and pump_got stays false.
		if (PlayFab.PlayFabClientAPI.IsClientLoggedIn()) {
			// Called with no parameters, this returns the stored upgrade levels. Pump uses the
			// same function with parameters to buy a level.
			PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
				FunctionName = "PumpIt"
			};
			PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, OnPumpItCallback, OnPlayfabError);
		}
	}
	
	void GetPlates () {
		// Same pattern for plates: with no parameters it fetches them, and Plate sends parameters
		// to set one.
		if (PlayFab.PlayFabClientAPI.IsClientLoggedIn()) {
			PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
				FunctionName = "Plates"
			};
			PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, OnPlatesCallback, OnPlayfabError);
		}
	}
	
	public void UpdatePumpUI () {
		// Nine upgrade levels for the current skin, each stored as prefix + skin + type and
		// defaulting to 0 when absent.
		ObscuredInt engine = ObscuredPrefs.GetInt(carSkin.obscuredSkinPrefix + selectedSkin + "engine", 0);
		ObscuredInt brake = ObscuredPrefs.GetInt(carSkin.obscuredSkinPrefix + selectedSkin + "brake", 0);
		ObscuredInt handle = ObscuredPrefs.GetInt(carSkin.obscuredSkinPrefix + selectedSkin + "handle", 0);
		ObscuredInt blockmax = ObscuredPrefs.GetInt(carSkin.obscuredSkinPrefix + selectedSkin + "blockmax", 0);
		ObscuredInt blockcd = ObscuredPrefs.GetInt(carSkin.obscuredSkinPrefix + selectedSkin + "blockcd", 0);
		ObscuredInt spikescd = ObscuredPrefs.GetInt(carSkin.obscuredSkinPrefix + selectedSkin + "spikescd", 0);
		ObscuredInt fuel = ObscuredPrefs.GetInt(carSkin.obscuredSkinPrefix + selectedSkin + "fuel", 0);
		ObscuredInt puncturecd = ObscuredPrefs.GetInt(carSkin.obscuredSkinPrefix + selectedSkin + "puncturecd", 0);
		ObscuredInt blockpower = ObscuredPrefs.GetInt(carSkin.obscuredSkinPrefix + selectedSkin + "blockpower", 0);
		
		pumpLabels[0].text = string.Format(Localization.Get("Pump1"), engine);
		pumpLabels[1].text = string.Format(Localization.Get("Pump2"), brake);
		pumpLabels[2].text = string.Format(Localization.Get("Pump3"), handle);
		pumpLabels[3].text = string.Format(Localization.Get("Pump4"), blockmax);
		// Three labels show a derived value instead of the level. blockcd gives 180 - 18 × level
		// (level 5 gives 90), spikescd gives 120 - 12 × level, and puncturecd gives 20 - 2 ×
		// level. The results pass through Menu.NiceTime.
		pumpLabels[4].text = string.Format(Localization.Get("Pump5"), Menu.NiceTime(180 - 18 * blockcd));
		pumpLabels[5].text = string.Format(Localization.Get("Pump6"), Menu.NiceTime(120 - 12 * spikescd));
		// Fuel is shown as 50 + 10 × level, so level 3 displays 80.
		pumpLabels[6].text = string.Format(Localization.Get("Pump7"), 50 + 10 * fuel);
		pumpLabels[7].text = string.Format(Localization.Get("Pump8"), Menu.NiceTime(20 - 2 * puncturecd));
		pumpLabels[8].text = string.Format(Localization.Get("Pump9"), blockpower);
		
		
		// Each bar row has 10 segments, so each pump array needs at least 10 elements. The level
		// is scaled to fill the row at its cap from OpenPumpMenu.
		for (int i = 0; i < 10; i++) {
			// engine, brake and handle cap at 20, so level / 2 segments are lit. Level 7 lights 3
			// segments, because integer division gives 3.
			if (engine / 2 > i) {
				enginePump[i].SetActive(true);
			} else {
				enginePump[i].SetActive(false);
			}
			if (brake / 2 > i) {
				brakingPump[i].SetActive(true);
			} else {
				brakingPump[i].SetActive(false);
			}
			if (handle / 2 > i) {
				handlingPump[i].SetActive(true);
			} else {
				handlingPump[i].SetActive(false);
			}
			// blockmax caps at 3, and 3 × 3.35 = 10.05 lights all 10. Level 1 gives 3.35, which
			// lights i = 0..3, four segments.
			if (blockmax * 3.35f > i) {
				blockPump[i].SetActive(true);
			} else {
				blockPump[i].SetActive(false);
			}
			// The remaining types cap at 5, so level × 2 lights up to 10 segments.
			if (blockcd * 2 > i) {
				blockcdPump[i].SetActive(true);
			} else {
				blockcdPump[i].SetActive(false);
			}
			if (spikescd * 2 > i) {
				spikescdPump[i].SetActive(true);
			} else {
				spikescdPump[i].SetActive(false);
			}
			if (fuel * 2 > i) {
				fuelPump[i].SetActive(true);
			} else {
				fuelPump[i].SetActive(false);
			}
			if (puncturecd * 2 > i) {
				puncturecdPump[i].SetActive(true);
			} else {
				puncturecdPump[i].SetActive(false);
			}
			if (blockpower * 2 > i) {
				blockpowerPump[i].SetActive(true);
			} else {
				blockpowerPump[i].SetActive(false);
			}
		}

		// Upgrade buttons are shown only for owned skins; free-but-unflagged skins get none.
		foreach (GameObject go in pumpPlus) {
			if (ObscuredPrefs.GetBool(carSkin.obscuredSkinPrefix + selectedSkin)) {
				go.SetActive(true);
			} else {
				go.SetActive(false);
			}
		}
	}
	
	public void OpenPumpMenu (string type) {
		pump_type = type;
		// cur is the level being bought, one above the stored level.
		ObscuredInt cur = ObscuredPrefs.GetInt(carSkin.obscuredSkinPrefix + selectedSkin + type, 0) + 1;
		
		// Per-type caps are a maximum of 20 for engine/brake/handle, 3 for blockmax and 5 for the
		// rest. At the cap the dialog is not opened at all.
		if (type == "engine" || type == "brake" || type == "handle") {
			if (cur >= 21) {
				return;
			}
		}
		if (type == "blockmax") {
			if (cur >= 4) {
				return;
			}
		}
		if (type == "spikescd" || type == "blockcd" || type == "fuel" || type == "puncturecd" || type == "blockpower") {
			if (cur >= 6) {
				return;
			}
		}
		
		menu[0].SetActive(false);menu[1].SetActive(false);menu[2].SetActive(true);menu[3].SetActive(false);
		// The title previews the effect of the next level, using the same formulas as UpdatePumpUI
		// but with cur.
		if (type == "blockcd") {
			pumpTitle.text = string.Format(Localization.Get("Pump" + type), Menu.NiceTime(180 - 18 * cur));
		} else if (type == "spikescd") {
			pumpTitle.text = string.Format(Localization.Get("Pump" + type), Menu.NiceTime(120 - 12 * cur));
		} else if (type == "fuel") {
			pumpTitle.text = string.Format(Localization.Get("Pump" + type), 50 + 10 * cur);
		} else if (type == "puncturecd") {
			pumpTitle.text = string.Format(Localization.Get("Pump" + type), Menu.NiceTime(20 - 2 * cur));
		} else {
			pumpTitle.text = string.Format(Localization.Get("Pump" + type), cur);
		}
		ObscuredInt rub = 0, gem = 0;
		
		// Linear prices for special upgrades. Example: blockmax cur 2 costs 20000 + 125000 =
		// 145000 rubles or 2 + 5 = 7 gems.
		if (type == "blockmax") {
			rub = 20000 + 125000 * (cur - 1);
			gem = 2 + 5 * (cur - 1);
		} else if (type == "blockcd") {
			rub = 20000 + 80000 * (cur - 1);
			gem = 2 + 4 * (cur - 1);
		} else if (type == "spikescd") {
			rub = 40000 + 60000 * (cur - 1);
			gem = 3 + 3 * (cur - 1);
		} else if (type == "fuel") {
			// For fuel, cur 3 gives 20000 + 152000 = 172000 rubles and 2 + 8 = 10 gems.
			rub = 20000 + Mathf.CeilToInt(76000f * (cur - 1));
			gem = 2 + 4 * (cur - 1);
		} else if (type == "puncturecd") {
			rub = 10000 + 80000 * (cur - 1);
			gem = 1 + 4 * (cur - 1);
		} else if (type == "blockpower") {
			rub = 10000 + 60000 * (cur - 1);
			gem = 1 + 3 * (cur - 1);
		} else {
			// Engine, brake and handle grow exponentially up to level 11. cur 1 gives round(e¹) =
			// 3, so 300 + 500 = 800; cur 5 gives round(e⁵) = 148, so 14800 + 2500 = 17300.
			if (cur < 12) {
				rub = (int)Mathf.Round(Mathf.Exp(cur)) * 100 + (int)cur * 500;
			} else {
				// From level 12 the level-11 base is used: 59874 × 100 + 5500 = 5992900,
				// multiplied by cur - 10. Level 12 costs 11985800, and level 20 costs 59929000,
				// which still fits in an int.
				rub = (int)(Mathf.Round(Mathf.Exp(11)) * 100.0f + 5500.0f) * (cur - 10);
			}
			// The gem price for these three types equals the target level.
			gem = cur;
		}
		pumpPrice[0].text = rub.ToString();
		pumpPrice[1].text = gem.ToString();
		
		// Each price button is usable only if the local balance covers it. The server still
		// decides the actual purchase.
		if (rub > ObscuredPrefs.GetInt("rcount")) {
			pumpPrice[0].GetComponent<UIButton>().isEnabled = false;
		} else {
			pumpPrice[0].GetComponent<UIButton>().isEnabled = true;
		}
		
		if (gem > ObscuredPrefs.GetInt("gemcount")) {
			pumpPrice[1].GetComponent<UIButton>().isEnabled = false;
		} else {
			pumpPrice[1].GetComponent<UIButton>().isEnabled = true;
		}
	}
	
	public void ClosePumpMenu () {
		// Returns to the car screen from either dialog; the plate callback also uses it to close
		// the plate dialog.
		menu[3].SetActive(false);menu[2].SetActive(false);menu[1].SetActive(false);menu[0].SetActive(true);
	}
	
	public void OpenPlateMenu () {
		// The "allplates" flag switches the second input to the Plates validation and the default
		// keyboard.
		if (ObscuredPrefs.GetBool("allplates")) {
			plateInput[1].validation = UIInput.Validation.Plates;
			plateInput[1].keyboardType = UIInput.KeyboardType.Default;
		}
		// Skins whose entry has no plates object never open the dialog.
		if (carSkin.skins[selectedSkin].plates == null) {
			return;
		}
		menu[0].SetActive(false);menu[1].SetActive(false);menu[2].SetActive(false);menu[3].SetActive(true);
		// Both fields are prefilled with the stored values, which are empty when nothing has been
		// saved.
		plateInput[0].value = ObscuredPrefs.GetString(carSkin.obscuredSkinPrefix + selectedSkin + "plate");
		plateInput[1].value = ObscuredPrefs.GetString(carSkin.obscuredSkinPrefix + selectedSkin + "region");
		// Setting a plate needs at least 5000 rubles locally.
		if (ObscuredPrefs.GetInt("rcount") < 5000) {
			plateButton.isEnabled = false;
		} else {
			plateButton.isEnabled = true;
		}
	}
	
	/// <summary>
	/// vc names the currency chosen by the pressed price button and is forwarded to the cloud
	/// script. Both buttons stay disabled until OnPumpItCallback or OnPlayfabError runs.
	/// </summary>
	public void Pump (string vc) {
		pumpPrice[0].GetComponent<UIButton>().isEnabled = false;
		pumpPrice[1].GetComponent<UIButton>().isEnabled = false;
		if (PlayFab.PlayFabClientAPI.IsClientLoggedIn()) {
			// The server receives the skin key, the type chosen in OpenPumpMenu and the currency,
			// and answers with new levels plus the balance in the same shape GetPumpInfo gets.
			PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
				FunctionName = "PumpIt",
				FunctionParameter = new {SkinID = carSkin.obscuredSkinPrefix + selectedSkin, Type = pump_type, VC = vc}
			};
			PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, OnPumpItCallback, OnPlayfabError);
		}
	}
	
	public void Plate () {
		// Without "allplates", the plate must be 1–2 non-digits, then 3–4 digits, then up to 2
		// non-digits (for example "A123BC"). The region must be 2–3 digits (for example "77").
		// Anything else makes the click do nothing.
		if (!ObscuredPrefs.GetBool("allplates")) {
			if (!Regex.IsMatch(plateInput[0].value, @"^(\D{1,2}[0-9]{3,4}\D?\D?)$") || !Regex.IsMatch(plateInput[1].value, @"^([0-9]{2,3})$")) {
				return;
			}
		} else {
			// With "allplates", any text of up to 7 characters is accepted unless it equals one of
			// the hard-coded strings below.
			if (plateInput[0].value.Length > 7) {
				return;
			}
			// Each check below rejects one fixed string of a given length. Each position matches
			// either the quoted lowercase letter or the character given by its numeric code, and
			// comparisons are case-sensitive.
			if (plateInput[0].value.Length == 6) {
				if (plateInput[0].value[0] == 't' || plateInput[0].value[0] == (char)1090) {
					if (plateInput[0].value[1] == 'e' || plateInput[0].value[1] == (char)1077) {
						if (plateInput[0].value[2] == 'c' || plateInput[0].value[2] == (char)1089) {
							if (plateInput[0].value[3] == 't' || plateInput[0].value[3] == (char)1090) {
								if (plateInput[0].value[4] == 'e' || plateInput[0].value[4] == (char)1077) {
									if (plateInput[0].value[5] == 'p' || plateInput[0].value[5] == (char)1088) {
										return;
									}
								}
							}
						}
					}
				}
			}
			if (plateInput[0].value.Length == 4) {
				if (plateInput[0].value[0] == 'a' || plateInput[0].value[0] == (char)1072) {
					if (plateInput[0].value[1] == 'd' || plateInput[0].value[1] == (char)1076) {
						if (plateInput[0].value[2] == 'm' || plateInput[0].value[2] == (char)1084) {
							if (plateInput[0].value[3] == 'h' || plateInput[0].value[3] == (char)1085) {
								return;
							}
						}
					}
				}
			}
			if (plateInput[0].value.Length == 5) {
				if (plateInput[0].value[0] == 'y' || plateInput[0].value[0] == (char)1091) {
					if (plateInput[0].value[1] == 'e' || plateInput[0].value[1] == (char)1077) {
						if (plateInput[0].value[2] == '6') {
							if (plateInput[0].value[3] == 'o' || plateInput[0].value[3] == (char)1086) {
								if (plateInput[0].value[4] == 'k' || plateInput[0].value[4] == (char)1082) {
									return;
								}
							}
						}
					}
				}
			}
			if (plateInput[0].value.Length == 3) {
				if (plateInput[0].value[0] == 'e' || plateInput[0].value[0] == (char)1077) {
					if (plateInput[0].value[1] == '6') {
						if (plateInput[0].value[2] == 'y' || plateInput[0].value[2] == (char)1091) {
							return;
						}
					}
				}
			}
			if (plateInput[0].value.Length == 4) {
				if (plateInput[0].value[0] == 'e' || plateInput[0].value[0] == (char)1077) {
					if (plateInput[0].value[1] == '6') {
						if (plateInput[0].value[2] == 'y' || plateInput[0].value[2] == (char)1091) {
							if (plateInput[0].value[3] == 't' || plateInput[0].value[3] == (char)1090) {
								return;
							}
						}
					}
				}
			}
			if (plateInput[0].value.Length == 4) {
				if (plateInput[0].value[0] == 'e' || plateInput[0].value[0] == (char)1077) {
					if (plateInput[0].value[1] == '6') {
						if (plateInput[0].value[2] == 'e' || plateInput[0].value[2] == (char)1077) {
							if (plateInput[0].value[3] == 't' || plateInput[0].value[3] == (char)1090) {
								return;
							}
						}
					}
				}
			}
			if (plateInput[0].value.Length == 4) {
				if (plateInput[0].value[0] == 'e' || plateInput[0].value[0] == (char)1077) {
					if (plateInput[0].value[1] == '6') {
						if (plateInput[0].value[2] == 'a' || plateInput[0].value[2] == (char)1072) {
							if (plateInput[0].value[3] == 't' || plateInput[0].value[3] == (char)1090) {
								return;
							}
						}
					}
				}
			}
			if (plateInput[0].value.Length == 4) {
				if (plateInput[0].value[0] == 'e' || plateInput[0].value[0] == (char)1077) {
					if (plateInput[0].value[1] == '6') {
						if (plateInput[0].value[2] == 'e' || plateInput[0].value[2] == (char)1077) {
							if (plateInput[0].value[3] == 'm' || plateInput[0].value[3] == (char)1084) {
								return;
							}
						}
					}
				}
			}
			if (plateInput[0].value.Length == 4) {
				if (plateInput[0].value[0] == 'e' || plateInput[0].value[0] == (char)1077) {
					if (plateInput[0].value[1] == '6') {
						if (plateInput[0].value[2] == 'h' || plateInput[0].value[2] == (char)1085) {
							if (plateInput[0].value[3] == 'y' || plateInput[0].value[3] == (char)1091) {
								return;
							}
						}
					}
				}
			}
			if (plateInput[0].value.Length == 6) {
				if (plateInput[0].value[0] == 'e' || plateInput[0].value[0] == (char)1077) {
					if (plateInput[0].value[1] == '6') {
						if (plateInput[0].value[2] == 'a' || plateInput[0].value[2] == (char)1072) {
							if (plateInput[0].value[3] == 'h' || plateInput[0].value[3] == (char)1085) {
								if (plateInput[0].value[4] == 'a' || plateInput[0].value[4] == (char)1072) {
									if (plateInput[0].value[5] == 't' || plateInput[0].value[5] == (char)1090) {
										return;
									}
								}
							}
						}
					}
				}
			}
			if (plateInput[0].value.Length == 6) {
				if (plateInput[0].value[0] == 'e' || plateInput[0].value[0] == (char)1077) {
					if (plateInput[0].value[1] == '6') {
						if (plateInput[0].value[2] == 'y' || plateInput[0].value[2] == (char)1091) {
							if (plateInput[0].value[3] == 'b' || plateInput[0].value[3] == (char)1074) {
								if (plateInput[0].value[4] == 'a' || plateInput[0].value[4] == (char)1072) {
									if (plateInput[0].value[5] == 'c' || plateInput[0].value[5] == (char)1089) {
										return;
									}
								}
							}
						}
					}
				}
			}
			if (plateInput[0].value.Length == 5) {
				if (plateInput[0].value[0] == 'e' || plateInput[0].value[0] == (char)1077) {
					if (plateInput[0].value[1] == '6') {
						if (plateInput[0].value[2] == 'a' || plateInput[0].value[2] == (char)1072) {
							if (plateInput[0].value[3] == 'h' || plateInput[0].value[3] == (char)1085) {
								if (plateInput[0].value[4] == 'a' || plateInput[0].value[4] == (char)1072) {
									return;
								}
							}
						}
					}
				}
			}
			if (plateInput[0].value.Length == 5) {
				if (plateInput[0].value[0] == 'x' || plateInput[0].value[0] == (char)1093) {
					if (plateInput[0].value[1] == 'y' || plateInput[0].value[1] == (char)1091) {
						if (plateInput[0].value[2] == 'e' || plateInput[0].value[2] == (char)1077) {
							if (plateInput[0].value[3] == 'b' || plateInput[0].value[3] == (char)1074) {
								if (plateInput[0].value[4] == 'o' || plateInput[0].value[4] == (char)1086) {
									return;
								}
							}
						}
					}
				}
			}
			if (plateInput[0].value.Length == 6) {
				if (plateInput[0].value[0] == 'x' || plateInput[0].value[0] == (char)1093) {
					if (plateInput[0].value[1] == 'y' || plateInput[0].value[1] == (char)1091) {
						if (plateInput[0].value[2] == 'e' || plateInput[0].value[2] == (char)1077) {
							if (plateInput[0].value[3] == 'c' || plateInput[0].value[3] == (char)1089) {
								if (plateInput[0].value[4] == 'o' || plateInput[0].value[4] == (char)1086) {
									if (plateInput[0].value[5] == 'c' || plateInput[0].value[5] == (char)1089) {
										return;
									}
								}
							}
						}
					}
				}
			}
		}
		// The button is disabled until OnPlatesCallback or OnPlayfabError re-enables it.
		plateButton.isEnabled = false;
		if (PlayFab.PlayFabClientAPI.IsClientLoggedIn()) {
			// The server receives the skin key with plate and region and replies in the same
			// key/value shape as GetPlates.
			PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
				FunctionName = "Plates",
				FunctionParameter = new {SkinID = carSkin.obscuredSkinPrefix + selectedSkin, Plate = plateInput[0].value, Region = plateInput[1].value}
			};
			PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, OnPlatesCallback, OnPlayfabError);
		}
	}
	
	void OnPumpItCallback (PlayFab.ClientModels.ExecuteCloudScriptResult result) {
		bool r = false;
		pump_got = true;
		// The reply is a JSON object. The "vcresult" entry carries a currency code and balance;
		// every other key is a full pref key holding an integer level.
		SimpleJSON.JSONNode data = SimpleJSON.JSON.Parse(result.FunctionResult.ToString());
		// engine, brake and handle levels for every prefix and skin 0–12 are wiped first, so the
		// server reply fully replaces them. The other upgrade types are only overwritten when the
		// reply includes them.
		foreach (string skinPrefix in carObscured) {
			for (int i = 0; i <= 12; i++) {
				ObscuredPrefs.DeleteKey(skinPrefix + i + "engine");
				ObscuredPrefs.DeleteKey(skinPrefix + i + "brake");
				ObscuredPrefs.DeleteKey(skinPrefix + i + "handle");
			}
		}
		foreach (var k in data.Keys) {
			if (k.Equals("vcresult")) {
				// "RU" updates the ruble balance and "GM" the gem balance; other codes change no
				// balance, but r is still set.
				if (data[k]["VirtualCurrency"].Value.Equals("RU")) {
					ObscuredPrefs.SetInt("rcount", data[k]["Balance"].AsInt);
				} else if (data[k]["VirtualCurrency"].Value.Equals("GM")) {
					ObscuredPrefs.SetInt("gemcount", data[k]["Balance"].AsInt);
				}
				mn.moneyUpdate();
				// r marks that the reply was for a purchase, which triggers the upgrade sound.
				r = true;
			} else {
				ObscuredPrefs.SetInt(k, data[k].AsInt);
			}
		}
		pumpPrice[0].GetComponent<UIButton>().isEnabled = true;
		pumpPrice[1].GetComponent<UIButton>().isEnabled = true;
		// Closes the upgrade dialog only if it is open, so the initial fetch on entering the menu
		// leaves the screen as it is.
		if (menu[2].activeSelf) {
			ClosePumpMenu();
		}
		if (r) {
			pumpSound.Play();
		}
		// Redraws the bars and labels from the prefs just written.
		UpdatePumpUI();
	}
	
	void OnPlatesCallback (PlayFab.ClientModels.ExecuteCloudScriptResult result) {
		plates_got = true;
		SimpleJSON.JSONNode data = SimpleJSON.JSON.Parse(result.FunctionResult.ToString());
		// All stored plates and regions for every prefix and skin 0–12 are cleared, so the reply
		// becomes the full set.
		foreach (string skinPrefix in carObscured) {
			for (int i = 0; i <= 12; i++) {
				ObscuredPrefs.DeleteKey(skinPrefix + i + "plate");
				ObscuredPrefs.DeleteKey(skinPrefix + i + "region");
			}
		}
		foreach (var k in data.Keys) {
			if (k.Equals("vcresult")) {
				// Only a ruble balance is applied here, since plates are bought with rubles.
				if (data[k]["VirtualCurrency"].Value.Equals("RU")) {
					ObscuredPrefs.SetInt("rcount", data[k]["Balance"].AsInt);
				}
				mn.moneyUpdate();
				// Re-applies the current skin so the new plate shows on the preview and in the
				// labels.
				SelectSkin();
			} else {
				// Non-balance keys are stored as strings, matching the "plate"/"region" keys that
				// UpdateUI and OpenPlateMenu read.
				ObscuredPrefs.SetString(k, data[k].Value);
			}
		}
		plateButton.isEnabled = true;
		// Closes the plate dialog if it is open, returning to the car screen.
		if (menu[3].activeSelf) {
			ClosePumpMenu();
		}
	}
}
