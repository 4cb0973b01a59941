/*
 * Builds the Garage scene in code and returns its Menu. Build makes the UI root and one menu
 * object carrying Menu, PhotonMenu, CarSelect and podpis, then fills the mode, leaderboard and
 * store tables. Next it fills the components' fields with Wire.Fill, adds the extra components in
 * PatchMenu and PatchPhotonMenu, and creates the scene's other managers and the camera. Only after
 * all of that does it run the four Build*Parts methods. Grid and Template move objects into scroll
 * views and into the static templates holder that Build resets.
 */
using System;
using UnityEngine;

// The Garage scene: the menu object with Menu, PhotonMenu, CarSelect and podpis (they find each other with
// GetComponent), its panels, labels and buttons, the lobby hub, quality, turbo, ad timer, update notice and the
// garage camera.
public static partial class GarageScene
{
	// The match scene of each mode's map, as Menu.modes names them (build indexes from 2 on).
	public static readonly string[] Levels = { "RaceTrack", "DriftTrack", "CrownArena", "BombArena", "City", "CityChase", "Stadium", "CarnageArena" };
	/// <summary>
	/// These four arrays run in parallel by mode index. The loop in Build counts ModeNames, so each
	/// of the other arrays needs at least as many entries. For example, index 4 is Freeride on City
	/// with 1 to 10 players.
	/// </summary>
	static readonly string[] ModeNames = { "Race", "Drift", "Crown", "Bomb", "Freeride", "Chase", "Football", "Carnage" };
	// Race, drift, crown, bomb and carnage pay their results in rooms of 4 to 6 players.
	static readonly int[] MinPlayers = { 4, 4, 4, 4, 1, 2, 2, 4 };
	static readonly int[] MaxPlayers = { 6, 6, 6, 6, 10, 10, 6, 6 };

	public static Menu Build()
	{
		// Forgets any holder left by an earlier Build, so Template makes a new inactive holder for
		// this scene's rows.
		templates = null;
		// Started without the Intro (tests): the analytics object the Intro keeps across scenes.
		if (GoogleAnalyticsV3.instance == null)
			UnityEngine.Object.DontDestroyOnLoad(new GameObject("GAv3").AddComponent<GoogleAnalyticsV3>().gameObject);
		var root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		var aspect = root.AddComponent<AspectRatioUI>();

		var go = new GameObject("Menu");
		go.transform.SetParent(root.transform, false);
		var menu = go.AddComponent<Menu>();
		var photonMenu = go.AddComponent<PhotonMenu>();
		var carSelect = go.AddComponent<CarSelect>();
		var vk = go.AddComponent<podpis>();

		// Each mode gets exactly one map, whose mapID equals its modeID. For example, mode 6
		// becomes Football, with level Stadium, map "FootballMap" and 2 to 6 players.
		menu.modes = new Menu.Mode[ModeNames.Length];
		for (int i = 0; i < ModeNames.Length; i++)
		{
			menu.modes[i] = new Menu.Mode { modeID = i, name = ModeNames[i], minPlayers = MinPlayers[i], maxPlayers = MaxPlayers[i],
				maps = new[] { new Menu.Map { mapID = i, levelName = Levels[i], mapName = ModeNames[i] + "Map" } } };
		}
		string[] boards = { "races", "wins", "distance", "Clans" };
		menu.leaderboardButtons = new LeaderboardButton[boards.Length];
		for (int i = 0; i < boards.Length; i++)
		{
			var b = new GameObject(boards[i]).AddComponent<LeaderboardButton>();
			b.transform.SetParent(go.transform, false);
			b.name = boards[i];
			Wire.Fill(b, b.transform);
			menu.leaderboardButtons[i] = b;
		}
		menu.aspectRatio = aspect;
		photonMenu.version = 1.0f;
		// Prices come from the item name. Names starting with "donate" become RM at 99, and all
		// others become GM at 50. A name containing "money" or "pistons" is consumable. So
		// donatemoney250 is RM, 99 and consumable; donateadsoff is RM, 99 and not consumable;
		// nickbold is GM, 50 and not consumable.
		string[] items = { "donateadsoff", "donateteturbo", "donateadsbundle", "donatemoney100", "donatemoney250", "donatemoney500", "donatepistons100", "donatepistons250", "nickbold", "nickunderline", "nickitalic", "nickcolor", "allplates" };
		photonMenu.store = new PhotonMenu.Store[items.Length];
		for (int i = 0; i < items.Length; i++)
		{
			bool real = items[i].StartsWith("donate");
			photonMenu.store[i] = new PhotonMenu.Store { name = items[i], vc = real ? "RM" : "GM", price = real ? 99 : 50, storePrice = real ? 99 : 50, consumable = items[i].Contains("money") || items[i].Contains("pistons") };
		}
		// Menu and PhotonMenu are filled before the Patch calls because those methods read the
		// fields filled here. The store entries are filled only once the loop above has created
		// them.
		Wire.Fill(menu, go.transform, 13, ("buttons", 16));
		Wire.Fill(photonMenu, go.transform, 13, ("rewards", 7));
		foreach (var s in photonMenu.store) Wire.Fill(s, go.transform);
		PatchMenu(menu);
		PatchPhotonMenu(photonMenu);
		Wire.Fill(carSelect, go.transform, 13, ("plateInput", 2));
		menu.mainMenu.SetActive(true);
		menu.scrolMenu[0].SetActive(true);
		// PhotonMenu and Menu share the same main menu panel.
		photonMenu.mainMenu = menu.mainMenu;
		photonMenu.topMenu.SetActive(true);
		vk.mn = menu;
		vk.VK = menu.VK;

		var hub = new GameObject("PhotonConnectManager").AddComponent<PhotonConnectManager>();
		hub.menu = menu;
		hub.photonMenu = photonMenu;
		menu.photonConnectManager = hub;

		var quality = new GameObject("QualityControl").AddComponent<QualityControl>();
		Wire.Fill(quality, quality.transform, 1, ("light", 2));
		quality.colorLow = 100;
		quality.colorGood = 150;
		quality.colorHigh = 200;
		// All three quality levels point at one Standard material; they differ only in the shader
		// name each level records.
		quality.low = new[] { new QualityControl.Mats { material = new Material(Shader.Find("Standard")), shader = "Mobile/Diffuse" } };
		quality.good = new[] { new QualityControl.Mats { material = quality.low[0].material, shader = "Mobile/Bumped Specular" } };
		quality.high = new[] { new QualityControl.Mats { material = quality.low[0].material, shader = "Standard" } };
		menu.qualityControl = quality;

		var timer = new GameObject("TimerPetrol").AddComponent<TimerPetrol>();
		timer.mn = menu;
		Wire.Fill(timer, timer.transform);

		var adTimer = new GameObject("AdTimer");
		adTimer.transform.SetParent(go.transform, false);
		adTimer.AddComponent<UILabel>();
		var ad = adTimer.AddComponent<AdTimer>();
		ad.VK = menu.VK;
		Wire.Fill(ad, adTimer.transform);

		var online = new GameObject("OnlineManager").AddComponent<OnlineManager>();
		online.photonMenu = photonMenu;
		online.mn = menu;
		Wire.Fill(online, online.transform);
		// Assigned after Fill, so online.menu ends up holding the main menu panel.
		online.menu = menu.mainMenu;

		var cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<CarCameras>();
		cam.AddComponent<CarCaneraMenu>();
		quality.blur = cam.AddComponent<UnityStandardAssets.ImageEffects.MotionBlur>();

		// The parts builders run last because they use the panels filled above. BuildMenuParts
		// looks up the OnlineManager and BuildShopParts looks up the TimerPetrol with
		// FindObjectOfType, so both objects must already exist.
		carSelect.respawnPosition = new GameObject("CarPosition");
		BuildMenuParts(menu, photonMenu, carSelect);
		BuildLobbyParts(menu, photonMenu);
		BuildClanParts(menu, photonMenu);
		BuildShopParts(menu, photonMenu, carSelect);
		return menu;
	}

	// The components the scripts read on objects the inspector gave them, the grids inside scroll views on their
	// panels, and the row templates (active, under an inactive holder, as prefabs outside the scene).
	static void PatchMenu(Menu menu)
	{
		foreach (var label in new[] { menu.control, menu.quality, menu.aa, menu.blur, menu.smoke, menu.sound })
			label.gameObject.AddComponent<UILocalize>();
		menu.moneyAddAnimation.gameObject.AddComponent<UILabel>();
		menu.turboHelp.gameObject.AddComponent<UILabel>();
		menu.chaseDesc.AddComponent<UILabel>();
		new GameObject("MapTexture").AddComponent<UITexture>().transform.SetParent(menu.roomMap.transform, false);
		// Only the room list reuses its own scroll view; the other grids get a new view each.
		Grid(menu.gridRooms, menu.menuServerList, menu.scrollRooms);
		Grid(menu.gridLeaderboard, menu.leaderboardMenu, null);
		Grid(menu.gridPlayers, menu.menuRoom, null);
		Grid(menu.gridPlayersFootballNone1, menu.menuRoomFootball, null);
		Grid(menu.gridPlayersFootballNone2, menu.menuRoomFootball, null);
		Grid(menu.gridPlayersFootballBlue, menu.menuRoomFootball, null);
		Grid(menu.gridPlayersFootballRed, menu.menuRoomFootball, null);
		Template(menu.originalGridCell).AddComponent<UILabel>();
		var cellButton = Template(menu.originalGridCellButton);
		cellButton.AddComponent<UILabel>();
		cellButton.AddComponent<UILocalize>();
		cellButton.AddComponent<RoomName>();
		cellButton.AddComponent<UIButton>();
		// The leaderboard row template is filled from its own transform, and its lineTop gets a
		// sprite.
		var row = Wire.Fill(Template(menu.originalGridLeaderboard).AddComponent<LeaderboardPlayer>(), menu.originalGridLeaderboard.transform);
		row.lineTop.AddComponent<UISprite>();
		row.tag = "Temp";
	}

	static void PatchPhotonMenu(PhotonMenu photonMenu)
	{
		photonMenu.nameNA.AddComponent<Animation>();
		photonMenu.turboMenu.AddComponent<Animation>();
		photonMenu.purchaseBuy.gameObject.AddComponent<UIButton>();
		Wire.Fill(photonMenu.offerMenu.AddComponent<Offer>(), photonMenu.offerMenu.transform);
		Wire.Fill(photonMenu.storeOffer.AddComponent<Offer>(), photonMenu.storeOffer.transform);
		Grid(photonMenu.gridFriends, photonMenu.friendsMenu, photonMenu.scrollFriends);
		var cell = Wire.Fill(Template(photonMenu.originalFriendCell).AddComponent<FriendCell>(), photonMenu.originalFriendCell.transform);
		cell.roomName = cell.gameObject.AddComponent<RoomName>();
	}

	// Puts an active grid inside a scroll view (the given one, or a new one) on its panel.
	public static void Grid(GameObject grid, GameObject panel, UIScrollView view)
	{
		// With no view given, a new one is named after the grid; a grid named "Members" gets
		// "MembersView". The view goes under the panel and the grid under the view.
		if (view == null) view = new GameObject(grid.name + "View").AddComponent<UIScrollView>();
		view.transform.SetParent(panel.transform, false);
		grid.transform.SetParent(view.transform, false);
		grid.AddComponent<UIGrid>();
		grid.SetActive(true);
	}

	/// <summary>
	/// Shared by every Template call within one Build.
	/// </summary>
	static GameObject templates;

	// A row template: active, under the scene's inactive "Templates" holder, so its clones are active.
	public static GameObject Template(GameObject original)
	{
		// Created once per Build, on first use. Templates placed under it stay activeSelf but are
		// not active in the hierarchy, so the template rows themselves stay hidden.
		if (templates == null)
		{
			templates = new GameObject("Templates");
			templates.SetActive(false);
		}
		original.transform.SetParent(templates.transform, false);
		original.SetActive(true);
		return original;
	}

	// Each area's own scene objects and values, in its own file.
	static partial void BuildMenuParts(Menu menu, PhotonMenu photonMenu, CarSelect carSelect);
	/// <summary>
	/// In C#, a partial method with no implementing part is dropped along with its calls. Build
	/// still compiles if an area's file leaves its method out.
	/// </summary>
	static partial void BuildLobbyParts(Menu menu, PhotonMenu photonMenu);
	static partial void BuildClanParts(Menu menu, PhotonMenu photonMenu);
	static partial void BuildShopParts(Menu menu, PhotonMenu photonMenu, CarSelect carSelect);
}
