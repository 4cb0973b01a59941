/*
 * Drives the Garage scene's menus against fake PlayFab, Photon, Unity Purchasing, VK, local
 * notifications, analytics and web responses. Account registers and logs in a device account the
 * way the intro leaves it. Garage resets PhotonMenu's static state, installs the scenes, seeds an
 * empty offer and loads the scene, and Reload loads it again to stand for a later visit, which the
 * offer and update-notice tests rely on. Tests tap buttons through GameTest.Tap and check the menu
 * and PhotonMenu fields, the server-side account and ObscuredPrefs. The menu and pm fields are
 * replaced on every Reload, so they always point at the scene loaded last.
 */
using System;
using System.Linq;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using com.playGenesis.VkUnityPlugin;
using PlayFab;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

// J08-J13, J15-J18: the Garage menu.
public class GarageMenuTests : GameTest
{
	/// <summary>
	/// An Offer pref naming no offer. Garage writes it only when no Offer key exists, so a test
	/// that sets its own offer first keeps it.
	/// </summary>
	const string NoOffer = "{\"OfferName\":\"\",\"OfferTime\":0}";
	/// <summary>
	/// Both fields are looked up again after every scene load.
	/// </summary>
	Menu menu;
	PhotonMenu pm;

	// An account on this device, logged in as the Intro leaves it.
	static TitleAccount Account(string name = "Ivan")
	{
		// The account is tied to device1 and logged in, and the same PlayFabId and udid go into
		// prefs, so the Garage starts with an existing session.
		var a = PlayFabTitle.Find(PlayFabTitle.AddAccount("device1", name));
		PlayFabTitle.LoginAs(a.PlayFabId);
		ObscuredPrefs.SetString("PlayFabId", a.PlayFabId);
		ObscuredPrefs.SetString("udid", "device1");
		return a;
	}

	// Loads the Garage (PhotonMenu's process-wide counters and store controller back to a fresh start).
	void Garage()
	{
		// These static fields survive a scene load, so without this a test would inherit the store
		// controller or visit count of the one before. Int fields go back to 0 and all others to
		// null.
		foreach (var f in new[] { "m_StoreController", "m_StoreExtensionProvider", "timesEnter" })
		{
			var field = typeof(PhotonMenu).GetField(f, BindingFlags.NonPublic | BindingFlags.Static);
			field.SetValue(null, field.FieldType == typeof(int) ? 0 : null);
		}
		Scenes.Install();
		if (!ObscuredPrefs.HasKey("Offer")) ObscuredPrefs.SetString("Offer", NoOffer);
		Reload();
	}

	void Reload()
	{
		// Five frames let start-up code and the first server replies finish before Menu and
		// PhotonMenu are looked up.
		SceneManager.LoadScene("Garage");
		EngineHost.Run(5);
		menu = UnityEngine.Object.FindObjectOfType<Menu>();
		pm = menu.GetComponent<PhotonMenu>();
	}

	/// <summary>
	/// Milliseconds since the Unix epoch, the unit the tests write into the Offer pref's OfferTime.
	/// </summary>
	static double NowMs => (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;

	LeaderboardPlayer[] LeaderRows() => menu.gridLeaderboard.GetComponentsInChildren<LeaderboardPlayer>();
	FriendCell[] FriendRows() => pm.gridFriends.GetComponentsInChildren<FriendCell>();

	[Fact]
	public void MenuStartShowsSettingsAndMoneyAndSyncsTheInventory()
	{
		// The money labels must come from the server's RU and GM balances, and the owned nickbold
		// item must reach the prefs during the start-up sync.
		var a = Account();
		a.VirtualCurrency["RU"] = 1234;
		a.VirtualCurrency["GM"] = 56;
		PlayFabTitle.GrantItem(a.PlayFabId, "nickbold");
		ObscuredPrefs.SetString("lang", "Russian");
		// Skins the server no longer lists, of the last three cars too.
		foreach (var key in new[] { "vaz2110skin3", "vaz2112skin1", "marussiaskin2", "gaz3102skin0" }) ObscuredPrefs.SetBool(key, true);
		Garage();

		Assert.Equal("Russian", menu.language.text);
		Assert.Equal("SettingsMusicOn", menu.sound.text);
		Assert.True(menu.music.isPlaying);
		Assert.Equal("1234", menu.moneyCount.text);
		Assert.Equal("56", menu.gemCount.text);
		// The VK button shows, the version label reads v1 and the reward icon uses AwardOnICO.
		Assert.True(menu.VK.activeSelf);
		Assert.Equal("v1", pm.versionLabel.text);
		Assert.Equal("AwardOnICO", pm.rewardIcon.spriteName);
		Assert.True(ObscuredPrefs.GetBool("nickbold"));
		// Each of the four skin prefs set above must read false after the sync.
		Assert.DoesNotContain(new[] { "vaz2110skin3", "vaz2112skin1", "marussiaskin2", "gaz3102skin0" }, ObscuredPrefs.GetBool);
		Assert.False(pm.offerMenu.activeSelf);
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void MenuStartWithoutSessionCreatesTheAccountAndOpensChooseName()
	{
		// A udid with no session creates a device account and saves its PlayFabId. Name choice
		// opens in place of the main menu, with that id as the label.
		ObscuredPrefs.SetString("udid", "fresh");
		Garage();

		var a = PlayFabTitle.FindByDeviceId("fresh");
		Assert.NotNull(a);
		Assert.Equal(a.PlayFabId, ObscuredPrefs.GetString("PlayFabId"));
		Assert.True(pm.chooseName.activeSelf);
		Assert.False(menu.mainMenu.activeSelf);
		Assert.Equal(a.PlayFabId, pm.chooseNameLabel.text);
	}

	[Fact]
	public void MenuStartOfABannedAccountShowsTheBan()
	{
		ObscuredPrefs.SetString("udid", "device1");
		// A banned account on this device opens the ban panel with the reason and info keys in
		// place of the main menu.
		PlayFabTitle.Ban(PlayFabTitle.AddAccount("device1"));
		Garage();

		Assert.True(pm.banMenu.activeSelf);
		Assert.False(menu.mainMenu.activeSelf);
		Assert.Equal("AccountBanned", pm.banReasonLabel.text);
		Assert.Equal("BanInfoAccountBanned", pm.banInfoLabel.text);
	}

	[Fact]
	public void OfferShowsOnTheSecondVisitAndCountsDown()
	{
		Account();
		// The offer started an hour ago. The first visit does not show it; the second shows it
		// with 47 hours minus at most 5 s left, so it runs 48 hours from OfferTime.
		ObscuredPrefs.SetString("Offer", "{\"OfferName\":\"offer1\",\"OfferTime\":" + (long)(NowMs - 3600000) + "}");
		Garage();
		Assert.False(pm.offerMenu.activeSelf);

		Reload();
		var offer = pm.offerMenu.GetComponent<Offer>();
		Assert.True(pm.offerMenu.activeSelf);
		Assert.False(menu.mainMenu.activeSelf);
		Assert.Equal("149 PurchaseRub", offer.newPrice.text);
		Assert.Equal("500 000", offer.coinsSmallText.text);
		Assert.InRange(offer.timeLeft, 47 * 3600 - 5, 47 * 3600);
		float left = offer.timeLeft;
		// 120 frames take 1.5 to 2.5 s off the countdown, and the timer text begins 46:59.
		EngineHost.Run(120);
		Assert.InRange(left - offer.timeLeft, 1.5f, 2.5f);
		Assert.StartsWith("46:59:", offer.timer.text);

		// A third visit hides the offer again.
		Reload();
		Assert.False(pm.offerMenu.activeSelf);
	}

	[Fact]
	public void SettingsChangePrefsLabelsAndQuality()
	{
		Account();
		// Quality and control prefs both start at 1.
		ObscuredPrefs.SetInt("quality", 1);
		ObscuredPrefs.SetInt("upravlenie", 1);
		Garage();
		Tap(menu.scrolMenu[0], "Settings");
		Assert.True(menu.settings.activeSelf);
		Assert.Equal("SettingsCont1", menu.control.text);

		// buttons[7] selects control 2 and disables itself as the current choice.
		Tap(menu.buttons[7].gameObject);
		Assert.Equal(2, ObscuredPrefs.GetInt("upravlenie"));
		Assert.Equal("SettingsCont2", menu.control.text);
		Assert.False(menu.buttons[7].isEnabled);

		// buttons[9] selects quality 2. This sets the engine quality level and turns on every
		// quality light, sets ambient red to 200/256, gives the high meshes the Standard shader
		// and disables the button.
		Tap(menu.buttons[9].gameObject);
		var quality = menu.qualityControl;
		Assert.Equal("SettingsQ2", menu.quality.text);
		Assert.False(menu.buttons[9].isEnabled);
		Assert.Equal(2, QualitySettings.GetQualityLevel());
		Assert.True(quality.light.All(l => l.activeSelf));
		Assert.Equal(200 / 256f, RenderSettings.ambientLight.r);
		Assert.Equal("Standard", quality.high[0].material.shader.name);
		// Two taps on buttons[8] bring quality down until every quality light is off and the low
		// meshes use Mobile/Diffuse.
		Tap(menu.buttons[8].gameObject);
		Tap(menu.buttons[8].gameObject);
		Assert.DoesNotContain(quality.light, l => l.activeSelf);
		Assert.Equal("Mobile/Diffuse", quality.low[0].material.shader.name);

		// buttons[13] sets the anti-aliasing label to 2 and the engine to 4 samples, and
		// buttons[14] writes smoke 0 and disables itself.
		Tap(menu.buttons[13].gameObject);
		Assert.Equal("SettingsA2", menu.aa.text);
		Assert.Equal(4, QualitySettings.antiAliasing);

		Tap(menu.buttons[14].gameObject);
		Assert.Equal(0, ObscuredPrefs.GetInt("smoke"));
		Assert.Equal("SettingsS0", menu.smoke.text);
		Assert.False(menu.buttons[14].isEnabled);

		// Blur, Language and Sound are found by child name; Language writes Russian to the pref
		// and to Localization, and Sound stops the music.
		Tap(menu.settings, "Blur");
		Assert.Equal("SettingsBlurTrue", menu.blur.text);
		Tap(menu.settings, "Language");
		Assert.Equal("Russian", ObscuredPrefs.GetString("lang"));
		Assert.Equal("Russian", Localization.language);
		Tap(menu.settings, "Sound");
		Assert.False(menu.music.isPlaying);
		Assert.Equal("SettingsMusicOff", menu.sound.text);
		// The quality change is logged to analytics as Settings/Quality/2/0.
		Assert.Contains(GoogleAnalyticsV3.LoggedEvents, e => e.ToString() == "Settings/Quality/2/0");
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void SettingsOfAFreshInstallChangeFromTheLevelsTheMenuShows()
	{
		Account();
		Garage();
		Tap(menu.scrolMenu[0], "Settings");
		// With no settings prefs the menu shows AA level 1 with 2 samples and control 1, and
		// buttons[6] then writes control 0.
		Assert.Equal("SettingsA1", menu.aa.text);
		Assert.Equal(2, QualitySettings.antiAliasing);
		Assert.Equal("SettingsCont1", menu.control.text);
		Tap(menu.buttons[6].gameObject);
		Assert.Equal(0, (int)ObscuredPrefs.GetInt("upravlenie"));
		Assert.Equal("SettingsCont0", menu.control.text);
	}

	[Fact]
	public void ProfileShowsStatsCarsAndKarma()
	{
		Account();
		Garage();
		// These prefs are written after the Garage has loaded; the Profile panel must still show
		// them because it reads them when it opens.
		ObscuredPrefs.SetString("playerName", "[b]Ivan[/b]");
		ObscuredPrefs.SetString("googleId", "g1");
		ObscuredPrefs.SetInt("totaldistance", 1234);
		ObscuredPrefs.SetInt("totalbombtime", 75);
		ObscuredPrefs.SetInt("totalcop", 15);
		ObscuredPrefs.SetBool("vaz2106skin1", true);
		ObscuredPrefs.SetBool("gaz21skin0", true);
		Tap(menu.scrolMenu[0], "Profile");

		Assert.True(menu.profileMenu.activeSelf);
		Assert.True(menu.linkIcon.activeSelf);
		// The name shows without its bold tags. totalbombtime 75 shows as 1:15 and totaldistance
		// 1234 as 12.34, the two skin prefs count as 2, and totalcop 15 shows as 15.
		Assert.Equal("Ivan", menu.scores[0].text);
		Assert.Equal("1:15", menu.scores[3].text);
		Assert.Equal("12.34", menu.scores[5].text);
		Assert.Equal("2", menu.scores[6].text);
		Assert.Equal("15", menu.scores[9].text);
		// With 15 cop arrests and no bandit count the karma line sits at x 5; swapping the counts
		// moves it to -5.
		Assert.Equal(5f, menu.karmaLine.transform.localPosition.x);

		ObscuredPrefs.SetInt("totalcop", 0);
		ObscuredPrefs.SetInt("totalbandit", 15);
		Tap(menu.profileMenu, "Close");
		Tap(menu.scrolMenu[0], "Profile");
		Assert.Equal(-5f, menu.karmaLine.transform.localPosition.x);
	}

	[Fact]
	public void UnlinkAccountLinksThisDeviceAndUnlinksGoogle()
	{
		// The account is linked to Google id g1 and the device now reports device2. Unlink
		// followed by Yes moves the account's device id to device2 and drops the Google id on the
		// server and in prefs.
		var a = Account();
		a.GoogleId = "g1";
		SystemInfo.deviceUniqueIdentifier = "device2";
		Garage();
		ObscuredPrefs.SetString("googleId", "g1");
		ObscuredPrefs.SetBool("AccountAlreadyLinked", true);
		Tap(menu.scrolMenu[0], "Profile");
		Tap(menu.profileMenu, "Unlink");
		Tap(menu.unlinkAccountMenu, "Yes");
		EngineHost.Run(3);

		// AccountAlreadyLinked is also cleared and the link icon hidden, while the profile stays
		// open and the confirmation closes.
		Assert.Equal("device2", a.AndroidDeviceId);
		Assert.Null(a.GoogleId);
		Assert.Equal("device2", ObscuredPrefs.GetString("udid"));
		Assert.False(ObscuredPrefs.HasKey("googleId"));
		Assert.False(ObscuredPrefs.HasKey("AccountAlreadyLinked"));
		Assert.False(menu.linkIcon.activeSelf);
		Assert.True(menu.profileMenu.activeSelf);
		Assert.False(menu.unlinkAccountMenu.activeSelf);
	}

	[Fact]
	public void LeaderboardsListPlayersPerStatisticAndPeriod()
	{
		// Monthly races of 10, 7 and 5 give places 1 to 3. The unnamed account is listed by its
		// PlayFabId, and the own row is highlighted orange.
		var me = Account();
		var top = PlayFabTitle.Find(PlayFabTitle.AddAccount(null, "Top"));
		var second = PlayFabTitle.Find(PlayFabTitle.AddAccount(null));
		top.Statistics["monthraces"] = 10;
		second.Statistics["monthraces"] = 7;
		me.Statistics["monthraces"] = 5;
		me.Statistics["totaldistance"] = 270;
		Garage();
		ObscuredPrefs.SetInt("monthraces", 5);
		ObscuredPrefs.SetInt("totaldistance", 270);
		Tap(menu.scrolMenu[0], "Leaderboard");
		EngineHost.Run(2);

		Assert.True(menu.leaderboardMenu.activeSelf);
		Assert.Equal("LeaderboardTitlemonth", menu.leaderboardTitle.text);
		var rows = LeaderRows();
		Assert.Equal(new[] { "Top", second.PlayFabId, "Ivan" }, rows.Select(r => r.playerName.text));
		Assert.Equal(new[] { "1", "2", "3" }, rows.Select(r => r.playerPlace.text));
		Assert.Equal("orangeButton", rows[2].background.spriteName);

		// The right arrow switches the title to total. On the distance tab only the own account
		// has the statistic, so its 270 is the single row, shown as 3, and that tab's button turns
		// orange.
		Tap(menu.leaderboardArrowRight);
		Tap(menu.leaderboardMenu, "distance");
		EngineHost.Run(2);
		Assert.Equal("LeaderboardTitletotal", menu.leaderboardTitle.text);
		Assert.Equal("3", Assert.Single(LeaderRows()).playerScore.text);
		Assert.Equal("orangeButton", menu.leaderboardButtons.Single(b => b.name == "distance").background.spriteName);
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void LeaderboardAddsTheOwnRowBelowTheTop20()
	{
		// Twenty accounts with 50 to 69 monthly wins fill the top 20, so the own row with 1 win is
		// appended as the 21st row and highlighted.
		var me = Account();
		me.Statistics["monthwins"] = 1;
		for (int i = 0; i < 20; i++) PlayFabTitle.Find(PlayFabTitle.AddAccount(null, "P" + i)).Statistics["monthwins"] = 50 + i;
		Garage();
		ObscuredPrefs.SetInt("monthwins", 1);
		ObscuredPrefs.SetString("playerName", "Ivan");
		Tap(menu.scrolMenu[0], "Leaderboard");
		Tap(menu.leaderboardMenu, "wins");
		EngineHost.Run(2);

		var rows = LeaderRows();
		Assert.Equal(21, rows.Length);
		Assert.Equal("Ivan", rows[20].playerName.text);
		Assert.Equal("1", rows[20].playerScore.text);
		Assert.Equal("orangeButton", rows[20].background.spriteName);
	}

	[Fact]
	public void ClanLeaderboardComesFromTitleData()
	{
		Account();
		// Clan rows follow the order of the clans_top title data JSON; the row whose id equals the
		// clanId pref is highlighted.
		PlayFabTitle.TitleData["clans_top"] = "[{\"id\":\"AAA\",\"score\":50},{\"id\":\"BBB\",\"score\":20}]";
		Garage();
		ObscuredPrefs.SetString("clanId", "BBB");
		Tap(menu.scrolMenu[0], "Leaderboard");
		Tap(menu.leaderboardMenu, "Clans");
		EngineHost.Run(2);

		var rows = LeaderRows();
		Assert.Equal(new[] { "AAA", "BBB" }, rows.Select(r => r.playerName.text));
		Assert.Equal(new[] { "50", "20" }, rows.Select(r => r.playerScore.text));
		Assert.Equal("orangeButton", rows[1].background.spriteName);
	}

	[Fact]
	public void ChooseNameSavesTheFilteredNameThenHelpLeadsToTheMenu()
	{
		var a = Account();
		Garage();
		// The name input stays hidden until Name is tapped, which also hides the main menu.
		Assert.False(pm.chooseNameInput.gameObject.activeInHierarchy);
		Tap(menu.mainMenu, "Name");
		Assert.True(pm.chooseNameInput.gameObject.activeInHierarchy);
		Assert.False(menu.mainMenu.activeSelf);
		// The saved name is trimmed, stripped of brackets, has repeated spaces collapsed and is
		// cut to its first 10 characters; server, pref and label all get the result.
		pm.chooseNameInput.value = "  Vasya [b]  Pupkin  ";
		pm.chooseNameInput.Submit();
		EngineHost.Run(2);
		Assert.Equal("Vasya b Pu", a.DisplayName);
		Assert.Equal("Vasya b Pu", ObscuredPrefs.GetString("playerName"));
		Assert.Equal("Vasya b Pu", pm.chooseNameLabel.text);

		// OK marks nameSet and opens help1. Choosing 2 there writes control 2, opens help2 and
		// plays AppearTurbo. OK on help2 closes help and shows the main menu and money panel.
		Tap(pm.chooseName, "OK");
		Assert.True(ObscuredPrefs.GetBool("nameSet"));
		Assert.False(pm.chooseName.activeSelf);
		Assert.True(pm.help1.activeSelf);
		Tap(pm.help1, "2");
		Assert.Equal(2, ObscuredPrefs.GetInt("upravlenie"));
		Assert.True(pm.help2.activeSelf);
		Assert.Equal("AppearTurbo", pm.turboMenu.GetComponent<Animation>().lastPlayed);
		Tap(pm.help2, "OK");
		Assert.False(pm.helpMenu.activeSelf);
		Assert.True(menu.mainMenu.activeSelf);
		Assert.True(pm.moneyMenu.activeSelf);
	}

	[Fact]
	public void UpdateNameRefusesSwearsKeepsColoursOnlyWithNickcolorAndWrapsOwnedStyles()
	{
		var a = Account();
		Garage();
		// Each submission waits two frames so the server's answer is applied before the checks.
		void Submit(string name) { pm.chooseNameInput.value = name; pm.chooseNameInput.Submit(); EngineHost.Run(2); }

		// A name containing a swear word is refused, leaving the server name as it was.
		Submit("fuckface");
		Assert.Equal("Ivan", a.DisplayName);

		ObscuredPrefs.SetBool("nickcolor", true);
		// Even with nickcolor owned, this coloured name is still refused.
		Submit("[ff0000]ab");
		Assert.Equal("Ivan", a.DisplayName);
		// Text before the colour tag is dropped and the colour kept in the server name; with
		// nickbold owned, the saved name is wrapped in bold tags.
		ObscuredPrefs.SetBool("nickbold", true);
		Submit("xx[ff0000]Vasya");
		Assert.Equal("[ff0000]Vasya", a.DisplayName);
		Assert.Equal("[b][ff0000]Vasya[/b]", ObscuredPrefs.GetString("playerName"));
	}

	[Fact]
	public void TakenNameShowsNotAvailableAndPutsTheOldNameBack()
	{
		Account();
		// A name another account already holds shows the not-available notice with its animation.
		// The input is refilled with the saved name stripped of its bold tags.
		PlayFabTitle.AddAccount(null, "Taken");
		Garage();
		ObscuredPrefs.SetString("playerName", "[b]Ivan[/b]");
		pm.chooseNameInput.value = "Taken";
		pm.chooseNameInput.Submit();
		EngineHost.Run(2);

		Assert.True(pm.nameNA.activeSelf);
		Assert.True(pm.nameNA.GetComponent<Animation>().isPlaying);
		Assert.Equal("Ivan", pm.chooseNameInput.value);
	}

	[Fact]
	public void FriendsAreFoundOnPhotonWithStatusJoinAndRemove()
	{
		var a = Account();
		string online = PlayFabTitle.AddAccount(null, "Petya");
		string offline = PlayFabTitle.AddAccount(null);
		a.Friends.AddRange(new[] { online, offline });
		// The online friend sits in R1, a room with a pass; the other friend is offline, so their
		// join button is disabled.
		PhotonServer.OpenRoom("R1", 4, new ExitGames.Client.Photon.Hashtable { { "mode", 4 }, { "map", 4 }, { "pass", "123" } });
		PhotonServer.SetFriend(online, true, "R1");
		Garage();
		Tap(menu.mainMenu, "Friends");
		EngineHost.Run(120);

		Assert.True(pm.friendsMenu.activeSelf);
		Assert.False(pm.noFriends.activeSelf);
		var rows = FriendRows();
		var petya = rows.Single(r => r.pfID == online);
		var other = rows.Single(r => r.pfID == offline);
		Assert.Equal("Petya", petya.name.text);
		Assert.Equal("FriendTrue", petya.status.text);
		Assert.Equal("R1", petya.room.text);
		Assert.Equal(offline, other.name.text);
		Assert.Equal("FriendFalse", other.status.text);
		Assert.False(other.join.isEnabled);

		// Joining the online friend's passworded room opens the password prompt.
		Tap(petya.join.gameObject);
		Assert.True(menu.menuPassword.activeSelf);

		// Removing the offline friend first asks with the name key. Confirming removes that friend
		// on the server and from the list.
		Tap(other.remove.gameObject);
		Assert.True(pm.friendRemove.activeSelf);
		Assert.Equal("FriendRemoveName?", pm.friendRemoveName.text);
		Tap(pm.friendRemoveButton.gameObject);
		EngineHost.Run(5);
		Assert.Equal(new[] { online }, a.Friends);
		Assert.False(pm.friendRemove.activeSelf);
		Assert.Equal(online, Assert.Single(FriendRows()).pfID);
	}

	[Fact]
	public void NoFriendsShowsTheEmptyPanel()
	{
		Account();
		Garage();
		Tap(menu.mainMenu, "Friends");
		EngineHost.Run(120);
		// With no friends the empty panel shows and no rows are built.
		Assert.True(pm.noFriends.activeSelf);
		Assert.Empty(FriendRows());
	}

	[Fact]
	public void DailyRewardAwardsTheDayOnceAndSchedulesTheNext()
	{
		// A first claim sets rewarddays to 1, marks day one with its line, schedules one local
		// notification 86400 s ahead and stores NextEligibleGrant about a day from now, in
		// seconds.
		var a = Account();
		Garage();
		Tap(pm.topMenu, "Rewards");
		EngineHost.Run(3);

		Assert.True(pm.rewardsMenu.activeSelf);
		Assert.False(menu.mainMenu.activeSelf);
		Assert.Equal(1, ObscuredPrefs.GetInt("rewarddays"));
		Assert.True(pm.rewards[0].award.activeSelf);
		Assert.True(pm.rewards[0].awardLine.activeSelf);
		Assert.False(pm.rewards[1].award.activeSelf);
		Assert.Equal(86400, Assert.Single(LocalNotifications.Sent).delay);
		Assert.InRange(ObscuredPrefs.GetInt("NextEligibleGrant") - (int)(NowMs / 1000), 86390, 86400);
		Assert.Equal("AwardOffICO", pm.rewardIcon.spriteName);

		// Reopening the same day does not schedule a second notification.
		Tap(pm.rewardsMenu, "Close");
		Tap(pm.topMenu, "Rewards");
		EngineHost.Run(3);
		Assert.Single(LocalNotifications.Sent);
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void DailyRewardStreakAwardsEveryDaySoFar()
	{
		// Three check-ins with the last one yesterday make today day 4, so the first four rewards
		// are marked and the fifth is not.
		var a = Account();
		a.CheckInDays = 3;
		a.LastCheckIn = DateTime.UtcNow.Date.AddDays(-1);
		Garage();
		Tap(pm.topMenu, "Rewards");
		EngineHost.Run(3);

		Assert.Equal(4, ObscuredPrefs.GetInt("rewarddays"));
		Assert.True(pm.rewards.Take(4).All(r => r.award.activeSelf));
		Assert.True(pm.rewards[3].awardLine.activeSelf);
		Assert.False(pm.rewards[4].award.activeSelf);
	}

	[Fact]
	public void StoreBuysGemItemsWithPlayFabPurchaseItem()
	{
		// The item sells for 40 GM, with 50 shown as the struck list price. Buying lowers GM from
		// 100 to 60, adds the item to the server inventory and prefs, updates the gem label and
		// returns to the store.
		var a = Account();
		a.VirtualCurrency["GM"] = 100;
		PlayFabTitle.AddStoreItem("Store", "Main", "nickcolor", "GM", 40);
		Garage();
		Tap(pm.topMenu, "Store");
		EngineHost.Run(2);
		var item = pm.store.Single(s => s.name == "nickcolor");
		Assert.True(pm.storeMenu.activeSelf);
		Assert.Equal("[s]50[s]", item.priceLbl.text);
		Assert.Equal("40", item.saleLbl.text);
		Assert.True(item.sale.activeSelf);

		Tap(pm.storeMenu, "nickcolor");
		Assert.True(pm.purchaseMenu.activeSelf);
		Assert.Equal("Buy", pm.purchaseBuy.text);
		Assert.Equal("PurchaseTitle\"Titlenickcolor\"", pm.purchaseTitle.text);
		Tap(pm.purchaseBuy.gameObject);
		EngineHost.Run(2);

		Assert.Equal(60, a.VirtualCurrency["GM"]);
		Assert.Contains(a.Inventory, i => i.ItemId == "nickcolor");
		Assert.True(ObscuredPrefs.GetBool("nickcolor"));
		Assert.Equal("60", menu.gemCount.text);
		Assert.True(pm.storeMenu.activeSelf);
		Assert.False(pm.purchaseMenu.activeSelf);

		// Reopening the owned item shows Baught, and buying again adds nothing to the inventory.
		Tap(pm.storeMenu, "nickcolor");
		Assert.Equal("Baught", pm.purchaseBuy.text);
		Tap(pm.purchaseBuy.gameObject);
		EngineHost.Run(2);
		Assert.Single(a.Inventory);
	}

	[Fact]
	public void StoreShowsNotEnoughGems()
	{
		// With 10 GM the buy button for nickitalic reads NotEnoughMoney.
		var a = Account();
		a.VirtualCurrency["GM"] = 10;
		Garage();
		Tap(pm.topMenu, "Store");
		Tap(pm.storeMenu, "nickitalic");
		Assert.Equal("NotEnoughMoney", pm.purchaseBuy.text);
	}

	[Fact]
	public void RealMoneyItemIsDeclinedUnlessThePaymentIsApprovedThenValidatedIntoTheInventory()
	{
		// RM items go through Unity Purchasing. A declined payment records the purchase request
		// but leaves the inventory empty.
		var a = Account();
		PlayFabTitle.AddStoreItem("Store", "Main", "donatemoney100", "RM", 99);
		Garage();
		Tap(pm.topMenu, "Store");
		EngineHost.Run(2);
		Tap(pm.storeMenu, "donatemoney100");
		Tap(pm.purchaseBuy.gameObject);
		EngineHost.Run(3);
		Assert.Equal(new[] { "donatemoney100" }, UnityPurchasing.PurchasesForTest);
		Assert.Empty(a.Inventory);

		// Once payments are approved, the purchase is validated into the inventory and prefs and
		// logged as Store/Buy/donatemoney100/0.
		UnityPurchasing.ApprovePaymentsForTest = true;
		Tap(pm.purchaseBuy.gameObject);
		EngineHost.Run(4);
		Assert.Contains(a.Inventory, i => i.ItemId == "donatemoney100");
		Assert.True(ObscuredPrefs.GetBool("donatemoney100"));
		Assert.True(pm.storeMenu.activeSelf);
		Assert.Contains(GoogleAnalyticsV3.LoggedEvents, e => e.ToString() == "Store/Buy/donatemoney100/0");
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void BoughtOfferIsValidatedAndReplacedByTheServersOffer()
	{
		// The account and the pref both hold offer3 started now, which the store panel shows at
		// 599. Buying grants offer3, and the server's cleared offer name replaces the local Offer
		// pref.
		var a = Account();
		a.OfferName = "offer3";
		a.OfferTime = (long)NowMs;
		ObscuredPrefs.SetString("Offer", "{\"OfferName\":\"offer3\",\"OfferTime\":" + a.OfferTime + "}");
		UnityPurchasing.ApprovePaymentsForTest = true;
		Garage();
		Tap(pm.topMenu, "Store");
		EngineHost.Run(2);
		var offer = pm.storeOffer.GetComponent<Offer>();
		Assert.True(pm.storeOffer.activeSelf);
		Assert.Equal("599 PurchaseRub", offer.newPrice.text);

		Tap(offer.buy.gameObject);
		EngineHost.Run(5);
		Assert.Contains(a.Inventory, i => i.ItemId == "offer3");
		Assert.Equal("", a.OfferName);
		Assert.Equal("", SimpleJSON.JSON.Parse(ObscuredPrefs.GetString("Offer"))["OfferName"].Value);
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void EasterEggPaysOnTheTenthClick()
	{
		var a = Account();
		a.VirtualCurrency["RU"] = 100;
		Garage();
		Tap(menu.scrolMenu[0], "AboutMe");
		// Nine taps make no EasterGet call. The tenth pays 10000 RU (100 to 10100) into the
		// account and rcount, sets EasterCarGot and plays MoneyAdd with +10000.
		for (int i = 0; i < 9; i++) Tap(menu.aboutMe, "Easter");
		EngineHost.Run(2);
		Assert.DoesNotContain(PlayFabTitle.CloudCalls, c => c.FunctionName == "EasterGet");

		Tap(menu.aboutMe, "Easter");
		EngineHost.Run(2);
		Assert.Equal(10100, a.VirtualCurrency["RU"]);
		Assert.Equal(10100, ObscuredPrefs.GetInt("rcount"));
		Assert.True(ObscuredPrefs.GetBool("EasterCarGot"));
		Assert.Equal("10100", menu.moneyCount.text);
		Assert.Equal("+10000", menu.moneyAddAnimation.GetComponent<UILabel>().text);
		Assert.Equal("MoneyAdd", menu.moneyAddAnimation.lastPlayed);
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void VkGroupJoinPaysOnce()
	{
		var a = Account();
		Garage();
		// The first tap only asks VK to log in. After the login the group join is requested and
		// 5000 RU paid, podpiskaNew is set and the VK button hidden.
		Tap(menu.VK);
		EngineHost.Run(3);
		Assert.Equal(new[] { "login" }, VkApi.RequestsForTest);

		VkApi.LogInForTest("42");
		EngineHost.Run(3);
		Assert.Contains("groups.join?group_id=155307748", VkApi.RequestsForTest);
		Assert.Equal(5000, a.VirtualCurrency["RU"]);
		Assert.Equal(5000, ObscuredPrefs.GetInt("rcount"));
		Assert.True(ObscuredPrefs.GetBool("podpiskaNew"));
		Assert.False(menu.VK.activeSelf);
		Assert.Equal("+5000", menu.moneyAddAnimation.GetComponent<UILabel>().text);
		// More frames still leave exactly one PodpiskaNewGet call.
		EngineHost.Run(3);
		Assert.Single(PlayFabTitle.CloudCalls, c => c.FunctionName == "PodpiskaNewGet");
	}

	[Fact]
	public void AdTimerCountsTheHourAfterTheLastAd()
	{
		Account();
		ObscuredPrefs.SetBool("podpiskaNew", true);
		// The last ad was 10 minutes ago, so the label counts down from 49 minutes.
		ObscuredPrefs.SetLong("adBinary", DateTime.Now.AddMinutes(-10).ToBinary());
		Garage();
		var ad = UnityEngine.Object.FindObjectOfType<AdTimer>();
		Assert.StartsWith("AdTimer49:", ad.GetComponent<UILabel>().text);
		Assert.False(ad.advert.activeSelf);

		// Once the pref says 61 minutes ago, the label empties, the advert shows and the timer
		// object hides itself.
		ObscuredPrefs.SetLong("adBinary", DateTime.Now.AddMinutes(-61).ToBinary());
		EngineHost.Run(2);
		Assert.Equal("", ad.GetComponent<UILabel>().text);
		Assert.True(ad.advert.activeSelf);
		Assert.False(ad.gameObject.activeSelf);
	}

	[Fact]
	public void UpdateNoticeShowsANewerVersionOncePerHalfDay()
	{
		Account();
		const string url = "http://game.example/online/version.txt";
		// The version response names 1.5 with a changelog. The updater replaces the main menu and
		// shows the header, help and changelog lines.
		WWW.Responses[url] = "{\"latestVersion\":\"1.5\",\"changelog\":\"New cars\"}";
		Garage();
		var online = UnityEngine.Object.FindObjectOfType<OnlineManager>();
		Assert.True(online.updater.activeSelf);
		Assert.False(menu.mainMenu.activeSelf);
		Assert.Equal("UpdateHeader1.5\nUpdateHelp\nNew cars", online.updaterText.text);

		// Update opens the updater's URL, closes the notice and brings back the main menu.
		Tap(online.updater, "Update");
		Assert.Contains(online.updateURL, Application.openedURLs);
		Assert.True(menu.mainMenu.activeSelf);
		Assert.False(online.updater.activeSelf);

		// A reload right after shows no notice, since the half day has not passed.
		Reload();
		Assert.False(UnityEngine.Object.FindObjectOfType<OnlineManager>().updater.activeSelf);
		Assert.Empty(EngineHost.ScriptExceptions);
	}
}
