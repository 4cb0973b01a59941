using UnityEngine;

// The Garage menu's own inspector values: the choose-name input, on its panel, submits to PhotonMenu.UpdateName, and
// each screen's buttons, on the panel where the screen shows them, call the method the player presses.
public static partial class GarageScene
{
	// Menu.buttons by index, as UpdateNewServer and the settings' Update* methods enable them: the new-server panel's
	// map, players and mode minus and plus, then the settings' control, quality, (two unused), anti-aliasing and smoke.
	static readonly string[] MenuButtons = { "MapMinus", "MapPlus", "PlayersMinus", "PlayersPlus", "ModeMinus", "ModePlus",
		"ControlMinus", "ControlPlus", "QualityMinus", "QualityPlus", null, null, "AAMinus", "AAPlus", "SmokeMinus", "SmokePlus" };

	static partial void BuildMenuParts(Menu menu, PhotonMenu photonMenu, CarSelect carSelect)
	{
		photonMenu.chooseNameInput.transform.SetParent(photonMenu.chooseName.transform, false);
		photonMenu.chooseNameInput.onSubmit.Add(new EventDelegate(photonMenu, "UpdateName"));
		for (int i = 0; i < MenuButtons.Length; i++)
		{
			menu.buttons[i].transform.SetParent((i < 6 ? menu.menuNewServer : menu.settings).transform, false);
			if (MenuButtons[i] != null) Wire.Button(menu.buttons[i].gameObject, menu, MenuButtons[i]);
		}

		// The main menu's scroll list and the settings, about and profile screens it opens.
		var list = menu.scrolMenu[0];
		Wire.Button(Prefabs.Child(list, "Settings"), menu, "OpenSettings");
		Wire.Button(Prefabs.Child(list, "AboutMe"), menu, "OpenAboutMe");
		Wire.Button(Prefabs.Child(list, "Profile"), menu, "OpenProfileMenu");
		Wire.Button(Prefabs.Child(list, "Leaderboard"), menu, "OpenLeaderboardMenu");
		Wire.Button(Prefabs.Child(list, "Quit"), menu, "GameQuit");
		Wire.Button(Prefabs.Child(menu.settings, "Blur"), menu, "BlurChange");
		Wire.Button(Prefabs.Child(menu.settings, "Language"), menu, "languageChange");
		Wire.Button(Prefabs.Child(menu.settings, "Sound"), menu, "soundChange");
		Wire.Button(Prefabs.Child(menu.settings, "Close"), menu, "CloseAboutMe");
		Wire.Button(Prefabs.Child(menu.aboutMe, "Easter"), menu, "EasterClick");
		Wire.Button(Prefabs.Child(menu.aboutMe, "Mail"), menu, "MailTo");
		Wire.Button(Prefabs.Child(menu.aboutMe, "Close"), menu, "CloseAboutMe");
		Wire.Button(Prefabs.Child(menu.profileMenu, "Unlink"), menu, "UnlinkAccountAsk");
		Wire.Button(Prefabs.Child(menu.profileMenu, "Close"), menu, "CloseProfileMenu");
		Wire.Button(Prefabs.Child(menu.unlinkAccountMenu, "Yes"), menu, "UnlinkAccount");
		Wire.Button(Prefabs.Child(menu.unlinkAccountMenu, "No"), menu, "UnlinkAccountCancel");

		// Leaderboards: a tab per board (named as the board), the period arrows.
		foreach (var board in menu.leaderboardButtons)
		{
			board.transform.SetParent(menu.leaderboardMenu.transform, false);
			Wire.Button(board.gameObject, menu, "LeaderboardName", board.gameObject);
		}
		foreach (var arrow in new[] { menu.leaderboardArrowLeft, menu.leaderboardArrowRight })
		{
			arrow.transform.SetParent(menu.leaderboardMenu.transform, false);
			Wire.Button(arrow, menu, "LeaderboardPeriod");
		}
		menu.leaderboardArrowRight.SetActive(true);
		Wire.Button(Prefabs.Child(menu.leaderboardMenu, "Close"), menu, "CloseProfileMenu");

		// Choose name (a returning player renames from the main menu), then help: the control schemes by "upravlenie"
		// (0 tilt, 1 arrows, 2 wheel).
		Wire.Button(Prefabs.Child(menu.mainMenu, "Name"), photonMenu, "OpenChooseNameMenu");
		Wire.Button(Prefabs.Child(photonMenu.chooseName, "OK"), photonMenu, "ChooseName");
		for (int i = 0; i < 3; i++)
		{
			var scheme = Prefabs.Child(photonMenu.help1, i.ToString());
			Wire.Button(scheme, photonMenu, "ShowMoreHelp", scheme);
		}
		Wire.Button(Prefabs.Child(photonMenu.help2, "OK"), photonMenu, "HideHelp");

		// The top menu's friends, rewards and store, and their screens.
		Wire.Button(Prefabs.Child(menu.mainMenu, "Friends"), photonMenu, "OpenFriendsMenu");
		Wire.Button(Prefabs.Child(photonMenu.friendsMenu, "Close"), photonMenu, "CloseFriendsMenu");
		Wire.Button(Prefabs.Child(photonMenu.friendRemove, "No"), photonMenu, "CloseConfirmRemove");
		Wire.Button(Prefabs.Child(photonMenu.topMenu, "Rewards"), photonMenu, "OpenRewardsMenu");
		Wire.Button(Prefabs.Child(photonMenu.rewardsMenu, "Close"), photonMenu, "CloseRewardsMenu");
		Wire.Button(Prefabs.Child(photonMenu.topMenu, "Store"), photonMenu, "OpenStore");
		foreach (var item in photonMenu.store)
		{
			var buy = Prefabs.Child(photonMenu.storeMenu, item.name);
			Wire.Button(buy, photonMenu, "PrepareToBuy", buy);
		}
		photonMenu.restoreButton.transform.SetParent(photonMenu.storeMenu.transform, false);
		Wire.Button(photonMenu.restoreButton, photonMenu, "RestorePurchase");
		Wire.Button(Prefabs.Child(photonMenu.storeMenu, "Close"), photonMenu, "CloseRewardsMenu");
		photonMenu.purchaseBuy.transform.SetParent(photonMenu.purchaseMenu.transform, false);
		Wire.Button(photonMenu.purchaseBuy.gameObject, photonMenu, "BuyProductID");
		Wire.Button(Prefabs.Child(photonMenu.purchaseMenu, "Cancel"), photonMenu, "CancelPurchase");
		Wire.Button(Prefabs.Child(photonMenu.offerMenu, "Close"), photonMenu, "CloseOffer");

		// The VK group button (shown until the reward is taken) and its login.
		Wire.Button(menu.VK, menu, "podpiskaVK");
		Wire.Button(Prefabs.Child(menu.VK, "Login"), menu.GetComponent<podpis>(), "Login");

		// The update notice.
		var online = Object.FindObjectOfType<OnlineManager>();
		Wire.Button(Prefabs.Child(online.updater, "Update"), online, "UpdateGP");
		Wire.Button(Prefabs.Child(online.updater, "Close"), online, "CloseUpdateMenu");
	}
}
