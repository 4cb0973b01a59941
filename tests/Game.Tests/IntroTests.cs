/*
 * Runs the Intro scene frame by frame through EngineHost and checks what it leaves behind in
 * ObscuredPrefs, the PlayFab title, Appodeal, analytics and the quit request. Tests set up the
 * starting state first: prefs, system language, device id, Google sign-in, title accounts or
 * outages. Then StartIntro loads the scene, and Step, Run or RunUntil advance frames until the
 * behaviour under test has happened. The sign-in tests answer the question panel through its "Yes"
 * and "No" children and read the result from prefs and the session account. The anti-cheat tests
 * either report a detection directly or change a canary value, then count frames until the quit.
 */
using System;
using System.Linq;
using AppodealAds.Unity.Api;
using CodeStage.AntiCheat.Detectors;
using CodeStage.AntiCheat.ObscuredTypes;
using GooglePlayGames;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// J01-J07: the Intro scene (host/IntroScene.cs): first start, cheat apps, loading, sign-in, login and profile,
// login errors, anti-cheat.
public class IntroTests : GameTest
{
	/// <summary>
	/// Returns the Intro found right after the load; most callers step the engine at least once
	/// before reading what its startup wrote.
	/// </summary>
	static Intro StartIntro()
	{
		Scenes.Install();
		SceneManager.LoadScene("Intro");
		return UnityEngine.Object.FindObjectOfType<Intro>();
	}

	/// <summary>
	/// The condition is checked before every step, so a condition that already holds costs no
	/// frame. The default limit is 60 * 30 = 1800 steps. The closing assert fails the test if the
	/// limit runs out first. For example, with maxFrames 10 and the garage reached after 4 steps,
	/// the loop stops after 4.
	/// </summary>
	static void RunUntil(Func<bool> done, int maxFrames = 60 * 30)
	{
		for (int i = 0; i < maxFrames && !done(); i++) EngineHost.Step();
		Assert.True(done());
	}

	/// <summary>
	/// Read again on every access, so it follows scene loads made during a test.
	/// </summary>
	static string Scene => SceneManager.GetActiveScene().name;

	/// <summary>
	/// Null until a login succeeds; the account-not-found test relies on that.
	/// </summary>
	static TitleAccount Session => PlayFabTitle.Session;

	/// <summary>
	/// The account is created with a null device id, so only its GoogleId can lead a login to it.
	/// Returns its PlayFab id.
	/// </summary>
	static string GoogleAccount(string googleId)
	{
		string id = PlayFabTitle.AddAccount(null);
		PlayFabTitle.Find(id).GoogleId = googleId;
		return id;
	}

	// J01
	[Fact]
	public void FirstStartSeedsPrefsQualityAndAds()
	{
		// A known language and device id let the test check the values seeded into "lang" and
		// "udid".
		Application.systemLanguage = SystemLanguage.Russian;
		SystemInfo.deviceUniqueIdentifier = "device-1";
		StartIntro();
		// One step lets the first-start setup run before anything is read.
		EngineHost.Step();
		Assert.True(ObscuredPrefs.GetBool("fp"));
		Assert.Equal("device-1", ObscuredPrefs.GetString("udid"));
		Assert.True(ObscuredPrefs.HasKey("rcount") && ObscuredPrefs.HasKey("selectedCar"));
		Assert.True(ObscuredPrefs.GetBool("vaz2106skin0"));
		Assert.Equal(1, ObscuredPrefs.GetInt("upravlenie"));
		Assert.Equal(1, ObscuredPrefs.GetInt("quality"));
		Assert.Equal("Russian", ObscuredPrefs.GetString("lang"));
		// The quality pref is also applied to the engine's QualitySettings.
		Assert.Equal(1, QualitySettings.GetQualityLevel());
		Assert.True(Appodeal.isLoaded(Appodeal.INTERSTITIAL) && Appodeal.isLoaded(Appodeal.NON_SKIPPABLE_VIDEO));
	}

	// J01: a later start keeps what the player has; ads-off buyers get no interstitials; the mode-3 exit count
	// drops by one once its day is over.
	[Theory]
	[InlineData(-1, 1)]
	[InlineData(1, 2)]
	public void LaterStartKeepsPrefsAndDecaysExitCountWhenDue(int hoursToReset, int exitsLeft)
	{
		Application.systemLanguage = SystemLanguage.Russian;
		// Existing prefs that a later start must keep, plus "donateadsoff" to switch interstitials
		// off.
		ObscuredPrefs.SetBool("fp", true);
		ObscuredPrefs.SetString("udid", "old-device");
		ObscuredPrefs.SetString("lang", "English");
		ObscuredPrefs.SetInt("rcount", 500);
		ObscuredPrefs.SetInt("quality", 2);
		ObscuredPrefs.SetBool("donateadsoff", true);
		ObscuredPrefs.SetInt("exitmode3", 2);
		// Stored as DateTime.ToBinary. With -1 the reset time is an hour past, so exitmode3 drops
		// from 2 to 1 and the reset moves more than 23 hours ahead. With +1 it stays at 2.
		ObscuredPrefs.SetLong("resetmode3", DateTime.Now.AddHours(hoursToReset).ToBinary());
		StartIntro();
		EngineHost.Step();
		Assert.Equal("old-device", ObscuredPrefs.GetString("udid"));
		Assert.Equal("English", ObscuredPrefs.GetString("lang"));
		Assert.Equal(500, ObscuredPrefs.GetInt("rcount"));
		Assert.Equal(2, QualitySettings.GetQualityLevel());
		// With "donateadsoff" set, only the non-skippable video is loaded.
		Assert.False(Appodeal.isLoaded(Appodeal.INTERSTITIAL));
		Assert.True(Appodeal.isLoaded(Appodeal.NON_SKIPPABLE_VIDEO));
		Assert.Equal(exitsLeft, ObscuredPrefs.GetInt("exitmode3"));
		if (hoursToReset < 0) Assert.True(DateTime.FromBinary(ObscuredPrefs.GetLong("resetmode3")) > DateTime.Now.AddHours(23));
	}

	// J02
	[Fact]
	public void CheatAppShowsThePanelLogsAndQuitsWithoutLoading()
	{
		// Registers the package name as installed on the Android side before the scene starts.
		AndroidJavaObject.InstalledPackages.Add("cn.mm.gk");
		var intro = StartIntro();
		EngineHost.Run(60 * 3);
		Assert.True(intro.cheat.activeSelf);
		Assert.Contains(GoogleAnalyticsV3.LoggedEvents, e => e.Category == "Application" && e.Action == "Cheat");
		Assert.DoesNotContain(GoogleAnalyticsV3.LoggedEvents, e => e.Action == "Start");
		Assert.True(EngineHost.QuitRequested);
		Assert.Equal("Intro", Scene);
		// No account exists afterwards, so the login was never reached.
		Assert.Empty(PlayFabTitle.Accounts);
	}

	// J03, with SkipGoogle: a returning Google player whose sign-in fails waits at a third until they skip.
	[Fact]
	public void ProgressBarIsTheMeanAndTheGarageWaitsForFullProgress()
	{
		// A stored googleId with no Google sign-in makes the sign-in attempt fail.
		ObscuredPrefs.SetString("googleId", "g-1");
		var intro = StartIntro();
		EngineHost.Run(60 * 20);
		Assert.Equal(1f, intro.progressLoading);
		// The bar is the mean of three progress values. With loading at 1 and the other two at 0,
		// it reads 1/3.
		Assert.Equal(1f / 3, intro.progressBar.value, 5);
		Assert.Equal("Intro", Scene);
		Assert.True(intro.skipButton.activeSelf);
		Assert.Equal("LoadingGoogleFail", intro.skipButtonText.text);

		// Skipping counts the Google part as done, which raises the bar to 2/3. The garage then
		// loads once progressPlayer reaches 1.
		Tap(intro.skipButton);
		EngineHost.Step();
		Assert.False(intro.skipButton.activeSelf);
		Assert.Equal(2f / 3, intro.progressBar.value, 5);
		Assert.Equal("Intro", Scene);
		RunUntil(() => Scene == "Garage", 10);
		Assert.Equal(1f, intro.progressPlayer);
		// Unity's overloaded equality reports the Intro as destroyed once its scene is replaced.
		Assert.True(intro == null);
	}

	// J04
	[Fact]
	public void NobodySignedInFallsBackToTheDeviceId()
	{
		var intro = StartIntro();
		// With nobody signed in, the login starts on the device id and no link question is shown.
		RunUntil(() => intro.loginStarted);
		Assert.True(SocialLogin.instance.AuthFalse);
		Assert.Equal("LoadingGoogleFalse", intro.progressLabel.text);
		EngineHost.Step();
		Assert.Equal(SystemInfo.deviceUniqueIdentifier, Session.AndroidDeviceId);
		Assert.Null(Session.GoogleId);
		Assert.False(intro.question.activeSelf);
	}

	// J04: GoogleYes (or a device already linked) logs into the Google account's profile.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void SignedInGoogleUserLogsIntoTheLinkedAccount(bool linkedBefore)
	{
		PlayGamesPlatform.SignInForTest("g-1");
		string id = GoogleAccount("g-1");
		// When the stored googleId already matches the signed-in user, the question is skipped.
		// Otherwise "Yes" has to be tapped.
		if (linkedBefore) ObscuredPrefs.SetString("googleId", "g-1");
		var intro = StartIntro();
		RunUntil(() => intro.loginStarted);
		Assert.Equal(!linkedBefore, intro.question.activeSelf);
		if (!linkedBefore)
		{
			Assert.Equal("LoginLinkQuastionGoogle", intro.question.GetComponent<UILabel>().text);
			Tap(intro.question.transform.Find("Yes").gameObject);
			Assert.False(intro.question.activeSelf);
		}
		EngineHost.Step();
		// Either path ends in the account created by GoogleAccount.
		Assert.Equal(id, ObscuredPrefs.GetString("PlayFabId"));
		Assert.Equal("g-1", ObscuredPrefs.GetString("googleId"));
	}

	// J04: GoogleNo creates the device account, links the Google account to it and unlinks the device.
	[Fact]
	public void GoogleNoLinksTheNewDeviceAccountToGoogle()
	{
		PlayGamesPlatform.SignInForTest("g-1");
		var intro = StartIntro();
		// No account has GoogleId "g-1" here, so "No" creates a device account and links Google to
		// it.
		RunUntil(() => intro.question.activeSelf);
		Tap(intro.question.transform.Find("No").gameObject);
		// A few frames let the create, link and unlink calls run one after another.
		EngineHost.Run(4);
		Assert.Equal("g-1", Session.GoogleId);
		// The device is unlinked from the account and the "udid" pref is removed with it.
		Assert.Null(Session.AndroidDeviceId);
		Assert.Equal("g-1", ObscuredPrefs.GetString("googleId"));
		Assert.False(ObscuredPrefs.HasKey("udid"));
		Assert.Equal(Session.PlayFabId, ObscuredPrefs.GetString("PlayFabId"));
	}

	[Fact]
	public void GoogleYesWithoutAnAccountShowsAccountNotFound()
	{
		PlayGamesPlatform.SignInForTest("g-1");
		var intro = StartIntro();
		RunUntil(() => intro.question.activeSelf);
		// "Yes" looks for an account with this GoogleId, and none exists.
		Tap(intro.question.transform.Find("Yes").gameObject);
		EngineHost.Step();
		Assert.True(intro.accountNotFound.activeSelf);
		Assert.Equal("LoadingGoogleAccountNotFound", intro.progressLabel.text);
		// No login happened, so there is no session and no googleId is saved.
		Assert.Null(Session);
		Assert.False(ObscuredPrefs.HasKey("googleId"));
	}

	// A Google account claimed by another profile: SkipLink signs out and goes on with the device account.
	[Fact]
	public void SkipLinkAfterAClaimedGoogleAccountGoesOnWithTheDeviceAccount()
	{
		PlayGamesPlatform.SignInForTest("g-1");
		// The account already owns "g-1", so linking it to the new device account fails as already
		// claimed.
		GoogleAccount("g-1");
		var intro = StartIntro();
		RunUntil(() => intro.question.activeSelf);
		Tap(intro.question.transform.Find("No").gameObject);
		EngineHost.Run(2);
		Assert.True(intro.accountAlreadyClaimed.activeSelf);
		// Nothing is stored until the player chooses what to do next.
		Assert.False(ObscuredPrefs.HasKey("PlayFabId"));

		// "Skip" signs out of Google and keeps the device account found by the device id.
		Tap(intro.accountAlreadyClaimed.transform.Find("Skip").gameObject);
		EngineHost.Step();
		Assert.False(intro.accountAlreadyClaimed.activeSelf);
		Assert.False(Social.localUser.authenticated);
		Assert.Equal(PlayFabTitle.FindByDeviceId(SystemInfo.deviceUniqueIdentifier).PlayFabId, ObscuredPrefs.GetString("PlayFabId"));
	}

	// J05
	[Fact]
	public void FirstLoginCreatesTheAccountAndLoadsItsProfile()
	{
		SystemInfo.deviceUniqueIdentifier = "device-1";
		var intro = StartIntro();
		// With no existing account, the login creates one for "device-1".
		RunUntil(() => Scene == "Garage");
		var account = PlayFabTitle.FindByDeviceId("device-1");
		Assert.Equal(account.PlayFabId, ObscuredPrefs.GetString("PlayFabId"));
		Assert.True(ObscuredPrefs.GetBool("NewlyCreated"));
		// A new account has no display name yet, so its PlayFab id is shown instead.
		Assert.Equal(account.PlayFabId, ObscuredPrefs.GetString("playerName"));
		Assert.Equal("{\"OfferName\":\"\",\"OfferTime\":0}", ObscuredPrefs.GetString("Offer"));
		Assert.Equal(1f, intro.progressPlayer);
	}

	// J05: a returning account's statistics, name, user data, inventory, currencies and offer replace the local ones;
	// a name with characters outside the allowed set becomes the PlayFab id, on the server too.
	[Theory]
	[InlineData("Иван_42", "Иван_42")]
	[InlineData("Ivan<3>", null)]
	public void ReturningAccountProfileLandsInPrefs(string displayName, string shownName)
	{
		string id = PlayFabTitle.AddAccount(SystemInfo.deviceUniqueIdentifier, displayName);
		var a = PlayFabTitle.Find(id);
		a.Statistics["totalraces"] = 12;
		a.Statistics["monthwins"] = 3;
		a.UserData["podpiskaNew"] = "true";
		a.UserData["clan"] = "c7";
		a.VirtualCurrency["RU"] = 1500;
		a.VirtualCurrency["GM"] = 40;
		a.OfferName = "offer1";
		a.OfferTime = 12345;
		PlayFabTitle.GrantItem(id, "nickbold");
		PlayFabTitle.GrantItem(id, "ladaprioraskin2");
		// Local values that are missing from the server account must not survive: "totalwins"
		// becomes 0 and the skin pref is removed.
		ObscuredPrefs.SetInt("totalwins", 99);
		ObscuredPrefs.SetBool("gaz21skin1", true);
		StartIntro();
		RunUntil(() => Scene == "Garage");
		Assert.Equal(12, ObscuredPrefs.GetInt("totalraces"));
		Assert.Equal(3, ObscuredPrefs.GetInt("monthwins"));
		Assert.Equal(0, ObscuredPrefs.GetInt("totalwins"));
		// The Latin name containing angle brackets is replaced by the PlayFab id, both in prefs
		// and as the server display name. The Cyrillic name is kept as given.
		Assert.Equal(shownName ?? id, ObscuredPrefs.GetString("playerName"));
		Assert.Equal(shownName ?? id, a.DisplayName);
		Assert.True(ObscuredPrefs.GetBool("podpiskaNew") && ObscuredPrefs.GetBool("inClan"));
		Assert.Equal("c7", ObscuredPrefs.GetString("clanId"));
		Assert.False(ObscuredPrefs.GetBool("isModerator") || ObscuredPrefs.GetBool("EasterCarGot") || ObscuredPrefs.GetBool("NewlyCreated"));
		Assert.True(ObscuredPrefs.GetBool("nickbold") && ObscuredPrefs.GetBool("ladaprioraskin2"));
		Assert.False(ObscuredPrefs.HasKey("gaz21skin1"));
		// The "RU" and "GM" currencies land in "rcount" and "gemcount", and each inventory item
		// becomes a true bool pref.
		Assert.Equal(1500, ObscuredPrefs.GetInt("rcount"));
		Assert.Equal(40, ObscuredPrefs.GetInt("gemcount"));
		Assert.Equal("{\"OfferName\":\"offer1\",\"OfferTime\":12345}", ObscuredPrefs.GetString("Offer"));
	}

	// J06
	[Fact]
	public void BannedAccountShowsLoadingBannedAndStops()
	{
		PlayFabTitle.Ban(PlayFabTitle.AddAccount(SystemInfo.deviceUniqueIdentifier, "Bob"));
		var intro = StartIntro();
		// Ten seconds of frames: the banned login stops the flow for good, so progressPlayer stays
		// 0 and no PlayFabId is saved.
		EngineHost.Run(60 * 10);
		Assert.Equal("LoadingBanned", intro.progressLabel.text);
		Assert.Equal("Intro", Scene);
		Assert.Equal(0f, intro.progressPlayer);
		Assert.False(ObscuredPrefs.HasKey("PlayFabId"));
	}

	// J06: while the title is down the login fails with a server error; Intro tries again 3 s later.
	[Theory]
	[InlineData(PlayFabErrorCode.InternalServerError)]
	[InlineData(PlayFabErrorCode.ServiceUnavailable)]
	public void ServerErrorRetriesTheLoginAfterThreeSeconds(PlayFabErrorCode code)
	{
		// Both error codes show the same "LoadingInternalServerError" label.
		PlayFabTitle.Outage = code;
		var intro = StartIntro();
		for (int i = 0; i < 60 * 10 && intro.progressLabel.text != "LoadingInternalServerError"; i++) EngineHost.Step();
		Assert.Equal("LoadingInternalServerError", intro.progressLabel.text);
		PlayFabTitle.Outage = null;
		// 170 frames after the label there is still no account. After 20 more (190 in total) the
		// retried login has created it, so the retry falls between those two counts.
		EngineHost.Run(60 * 3 - 10);
		Assert.Empty(PlayFabTitle.Accounts);
		EngineHost.Run(20);
		Assert.NotNull(PlayFabTitle.FindByDeviceId(SystemInfo.deviceUniqueIdentifier));
	}

	// J07
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void HackDetectorQuitsOnADetection(bool speedHack)
	{
		StartIntro();
		// One step before the report lets the detectors start. The quit request is made within
		// ReportDetection itself, without another step.
		EngineHost.Step();
		Assert.False(EngineHost.QuitRequested);
		if (speedHack) SpeedHackDetector.ReportDetection(); else WallHackDetector.ReportDetection();
		Assert.True(EngineHost.QuitRequested);
	}

	// J07: a sped-up device sees the server's clock run slow against its own (rate < 1), a slowed one the reverse.
	[Theory]
	[InlineData(1f, false)]
	[InlineData(0.8f, true)]
	[InlineData(1.4f, true)]
	public void SpeedhackDetectorDisconnectsOutsideTheAllowedClockRatio(float serverClockRate, bool disconnects)
	{
		var intro = StartIntro();
		// Turning the Intro's object off stops its own flow, so the test drives the login and the
		// Photon connection itself.
		intro.gameObject.SetActive(false);
		PlayFabTitle.LoginAs(PlayFabTitle.AddAccount("device-x"));
		PhotonServer.ClockRate = serverClockRate;
		PhotonNetwork.ConnectUsingSettings("1");
		// The connection must reach the lobby first. The next 420 frames give the detector time to
		// compare clocks.
		EngineHost.Run(60 * 5);
		Assert.Equal(ClientState.JoinedLobby, PhotonNetwork.connectionStateDetailed);
		EngineHost.Run(60 * 7);
		Assert.Equal(!disconnects, PhotonNetwork.connected);
		Assert.Equal(disconnects, PlayFabTitle.PlayerEvents.Any(e => e.EventName == "player_speedhack"));
	}

	// J07: a memory editor rewriting a canary value (after Start, or before it so the sum misses the inspector's)
	// sends one "GGDetected" report and quits half a second later.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void GGDetectorCanaryReportsAndQuits(bool beforeStart)
	{
		StartIntro();
		var gg = UnityEngine.Object.FindObjectOfType<GGDetector>();
		PlayFabTitle.LoginAs(PlayFabTitle.AddAccount("device-x"));
		if (!beforeStart)
		{
			// Ten quiet frames show that an untouched canary makes no cloud call.
			EngineHost.Run(10);
			Assert.Empty(PlayFabTitle.CloudCalls);
		}
		gg.vars[2] = 99f;
		EngineHost.Run(5);
		// Exactly one report is made, and the quit has not happened yet at this point.
		Assert.Single(PlayFabTitle.CloudCalls, c => c.FunctionName == "GGDetected");
		Assert.False(EngineHost.QuitRequested);
		EngineHost.Run(30);
		Assert.True(EngineHost.QuitRequested);
	}
}
