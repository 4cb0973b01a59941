using System;
using UnityEngine;

// The Garage scene: the menu object with Menu, PhotonMenu, CarSelect and podpis (they find each other with
// GetComponent), its panels, labels and buttons, the lobby hub, quality, turbo, ad timer, update notice and the
// garage camera.
public static partial class GarageScene
{
	// The match scene of each mode's map, as Menu.modes names them (build indexes from 2 on).
	public static readonly string[] Levels = { "RaceTrack", "DriftTrack", "CrownArena", "BombArena", "City", "CityChase", "Stadium", "CarnageArena" };
	static readonly string[] ModeNames = { "Race", "Drift", "Crown", "Bomb", "Freeride", "Chase", "Football", "Carnage" };
	static readonly int[] MinPlayers = { 2, 2, 2, 2, 1, 2, 2, 2 };
	static readonly int[] MaxPlayers = { 8, 8, 8, 8, 10, 10, 6, 8 };

	public static Menu Build()
	{
		var root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		var aspect = root.AddComponent<AspectRatioUI>();

		var go = new GameObject("Menu");
		go.transform.SetParent(root.transform, false);
		var menu = go.AddComponent<Menu>();
		var photonMenu = go.AddComponent<PhotonMenu>();
		var carSelect = go.AddComponent<CarSelect>();
		var vk = go.AddComponent<podpis>();

		menu.modes = new Menu.Mode[ModeNames.Length];
		for (int i = 0; i < ModeNames.Length; i++)
		{
			menu.modes[i] = new Menu.Mode { modeID = i, name = ModeNames[i], minPlayers = MinPlayers[i], maxPlayers = MaxPlayers[i],
				maps = new[] { new Menu.Map { mapID = i, levelName = Levels[i], mapName = ModeNames[i] + "Map" } } };
		}
		menu.levels = new Menu.Level[0];
		menu.leaderboardButtons = new LeaderboardButton[3];
		string[] boards = { "races", "wins", "distance" };
		for (int i = 0; i < boards.Length; i++)
		{
			var b = new GameObject("Leaderboard " + boards[i]).AddComponent<LeaderboardButton>();
			b.transform.SetParent(go.transform, false);
			b.name = boards[i];
			Wire.Fill(b, b.transform);
		}
		menu.aspectRatio = aspect;
		photonMenu.version = 1.0f;
		photonMenu.rewards = new PhotonMenu.Reward[7];
		for (int i = 0; i < 7; i++) photonMenu.rewards[i] = new PhotonMenu.Reward();
		string[] items = { "donateadsoff", "donateteturbo", "donateadsbundle", "donatemoney100", "donatemoney250", "donatemoney500", "donatepistons100", "donatepistons250", "nickbold", "nickunderline", "nickitalic", "nickcolor", "allplates" };
		photonMenu.store = new PhotonMenu.Store[items.Length];
		for (int i = 0; i < items.Length; i++)
		{
			bool real = items[i].StartsWith("donate");
			photonMenu.store[i] = new PhotonMenu.Store { name = items[i], vc = real ? "RM" : "GM", price = real ? 99 : 50, storePrice = real ? 99 : 50, consumable = items[i].Contains("money") || items[i].Contains("pistons") };
		}
		Wire.Fill(menu, go.transform, 13);
		Wire.Fill(photonMenu, go.transform, 13);
		Wire.Fill(carSelect, go.transform, 13, ("plateInput", 2));
		menu.mainMenu.SetActive(true);
		menu.scrolMenu[0].SetActive(true);
		photonMenu.mainMenu = menu.mainMenu;
		photonMenu.topMenu.SetActive(true);
		vk.mn = menu;
		vk.VK = menu.VK;

		var hub = new GameObject("PhotonConnectManager").AddComponent<PhotonConnectManager>();
		hub.menu = menu;
		hub.photonMenu = photonMenu;
		menu.photonConnectManager = hub;

		var quality = new GameObject("QualityControl").AddComponent<QualityControl>();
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
		online.menu = menu.mainMenu;

		var cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<CarCameras>();
		cam.AddComponent<CarCaneraMenu>();

		carSelect.respawnPosition = new GameObject("CarPosition");
		BuildMenuParts(menu, photonMenu, carSelect);
		BuildLobbyParts(menu, photonMenu);
		BuildClanParts(menu, photonMenu);
		BuildShopParts(menu, photonMenu, carSelect);
		return menu;
	}

	// Each area's own scene objects and values, in its own file.
	static partial void BuildMenuParts(Menu menu, PhotonMenu photonMenu, CarSelect carSelect);
	static partial void BuildLobbyParts(Menu menu, PhotonMenu photonMenu);
	static partial void BuildClanParts(Menu menu, PhotonMenu photonMenu);
	static partial void BuildShopParts(Menu menu, PhotonMenu photonMenu, CarSelect carSelect);
}
