/*
 * These tests drive match scenes of the car game frame by frame through EngineHost. Each test
 * reaches a match through MatchSetup.Enter, which loads a mode's scene with the own car spawned,
 * or through the Garage lobby. It then feeds touches, Photon RPCs and serialize streams, PlayFab
 * data and frame steps, and checks cars, HUD, cameras, exits and after-match rewards. Dispose
 * fails a test if any script exception was recorded, so paths that lose the room must clear their
 * expected LerpCar errors first. RollAlways fixes Unity's Random so spawn points and exit ads are
 * predictable, and EngineHost.Reset separates two Enter calls within one test.
 */
using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using ExitGames.Client.Photon;
using AppodealAds.Unity.Api;
using PlayFab;
using com.playGenesis.VkUnityPlugin;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// J28 spawn, J29 driving inputs, J30 HUD, J31 leaving, J39 friend add and ban, J40 screenshot and VK post,
// J41 after the match: the match scene of the host's builder, entered through MatchSetup (or the lobby).
public class MatchCoreTests : GameTest, IDisposable
{
	// Every path here runs without a script exception.
	public void Dispose() => Assert.True(EngineHost.ScriptExceptions.Count == 0, string.Join("\n", EngineHost.ScriptExceptions));

	// LerpCar.Update reads the room's mode every frame, so each frame between losing the room and the next scene
	// fails there (left alone: the game does so); these are the only errors such a path may raise.
	static void ForgetRoomlessFrameErrors()
	{
		// Assert.All checks each recorded exception: it must be a NullReferenceException whose
		// stack trace names LerpCar.Update, and any other fails with its full text. An empty list
		// passes.
		Assert.All(EngineHost.ScriptExceptions, e => Assert.True(e is NullReferenceException && e.StackTrace.Contains("LerpCar.Update"), e.ToString()));
		// Clearing keeps Dispose from failing on these expected errors, so call this only after
		// the roomless frames have run.
		EngineHost.ScriptExceptions.Clear();
	}

	/// <summary>
	/// Opens the exit menu from the points menu and confirms it. The order matters, because the
	/// "Yes" button lives in the exit menu that exitBtn brings up.
	/// </summary>
	static void ExitYes(UIObject ui)
	{
		Tap(ui.pointsMenu.exitBtn);
		Tap(ui.exitMenu, "Yes");
	}

	/// <summary>
	/// The button's transform position is taken in viewport units, 0 to 1, and scaled to pixels to
	/// give a touch at its centre. For example, x 0.1 on a 1280-wide screen gives 128 px. The
	/// default Stationary phase counts as a held finger.
	/// </summary>
	static Touch TouchAt(GUITexture button, TouchPhase phase = TouchPhase.Stationary) =>
		new Touch { position = new Vector2(button.transform.position.x * Screen.width, button.transform.position.y * Screen.height), phase = phase };

	// Unity's Random as a die that always shows this value (Random.value, and Range scaled from it).
	class FixedRandom : System.Random
	{
		/// <summary>
		/// The one sample every call returns; a value in [0, 1) keeps Next inside its range.
		/// </summary>
		readonly double v;
		public FixedRandom(double value) { v = value; }
		protected override double Sample() => v;
		public override double NextDouble() => v;
		/// <summary>
		/// Next scales the fixed value over the range. With v 0.999, min 0 and max 10, it gives 0 +
		/// (int)9.99 = 9, the last index. With v 0.1 it gives 1.
		/// </summary>
		public override int Next(int min, int max) => min + (int)(v * (max - min));
	}

	/// <summary>
	/// Replaces the private static field "rng" of UnityEngine.Random through reflection. The fixed
	/// generator then serves every later Random call until that field is set again.
	/// </summary>
	static void RollAlways(double value) =>
		typeof(UnityEngine.Random).GetField("rng", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new FixedRandom(value));

	// A car in the air: no wheel on the ground.
	static void Airborne(GameObject car)
	{
		// Clearing onGroundDown on all four wheels makes the car read as fully airborne, which the
		// fall check in the reset test needs.
		var axles = car.GetComponent<Axles>();
		foreach (var w in new[] { axles.frontAxle.leftWheel, axles.frontAxle.rightWheel, axles.rearAxle.leftWheel, axles.rearAxle.rightWheel }) w.onGroundDown = false;
	}

	/// <summary>
	/// Writes the "Offer" pref as JSON with OfferName and OfferTime. Tests call it before any path
	/// that loads the Garage.
	/// </summary>
	static void SeedGarageOffer() => ObscuredPrefs.SetString("Offer", "{\"OfferName\":\"\",\"OfferTime\":0}");

	// ---- J28 spawn ----

	[Fact]
	public void JoiningAFullRaceRoomFromTheLobbySpawnsTheSelectedCarAtTheStartPlaceWithTheChosenControls()
	{
		Scenes.Install();
		// Stands in for the analytics object that Intro keeps across scene loads, since this test
		// enters through the Garage and not through MatchSetup.
		UnityEngine.Object.DontDestroyOnLoad(new GameObject("GAv3").AddComponent<GoogleAnalyticsV3>().gameObject);
		SeedGarageOffer();
		// Car 2 with skin 0 owned and control scheme 2. The checks below expect the gaz21 skin
		// prefix and only the third of the HUD button sets active.
		ObscuredPrefs.SetInt("selectedCar", 2);
		ObscuredPrefs.SetBool("gaz21skin0", true);
		ObscuredPrefs.SetInt("upravlenie", 2);
		// Granting the "donateteturbo" item to the device's account is what later shows up as
		// turbo on and maxPower 210.
		PlayFabTitle.GrantItem(PlayFabTitle.AddAccount(SystemInfo.deviceUniqueIdentifier, "Me"), "donateteturbo");
		SceneManager.LoadScene("Garage");
		EngineHost.Run(5);
		var menu = UnityEngine.Object.FindObjectOfType<Menu>();
		Tap(menu.mainMenu, "World");
		// 180 frames are about 3 s at 60 frames per second, long enough to get online and into the
		// lobby.
		EngineHost.Run(180);
		// Opens a two-seat room that already holds one player. Joining it fills the room and makes
		// the own start place 1, which is why the car must stand at respawnPosition[1].
		PhotonServer.OpenRoom("Race", 2, new Hashtable { { "map", 0 }, { "mode", 0 } }, playerProperties: new[] { new Hashtable { { "turbo", false }, { "ping", 40 } } });
		Tap(menu.modeIcons[0].gameObject);
		// Tapping the room's name joins it. Within 4 frames the RaceTrack scene is loaded and the
		// car spawned.
		Tap(menu.gridRooms.GetComponentInChildren<RoomName>().gameObject);
		EngineHost.Run(4);

		Assert.Equal("RaceTrack", SceneManager.GetActiveScene().name);
		var spawner = CarSpawner.instance;
		var car = spawner.clone;
		Assert.Equal("gaz21skin", car.GetComponent<CarSkin>().obscuredSkinPrefix);
		Assert.Equal(spawner.respawnPosition[1].transform.position, car.transform.position);
		Assert.Same(car.transform, CarCameras.instance.target);
		Assert.Same(Skidmarks.instance, car.GetComponent<CarDynamics>().skidmarks);
		var ui = UIObject.instance;
		Assert.Same(ui.setTouchLeft, car.GetComponent<MobileArrowCarController>().steerLeftButton.texture);
		Assert.Same(ui.setAxBrake, car.GetComponent<MobileCarController>().brakeButton.texture);
		Assert.Same(ui.setWheelThrottle, car.GetComponent<WheelCarController>().throttleButton.texture);
		Assert.Same(ui.setWheelWheel, car.GetComponent<WheelCarController>().wheelButton);
		Assert.Same(ui.uiCam, car.GetComponent<WheelCarController>().cam);
		Assert.Equal(new[] { false, false, true }, ui.btns.Select(b => b.activeSelf));
		// LerpCar: in the race's list, the owner's published turbo applied.
		Assert.Contains(car.GetComponent<LerpCar>(), GameArcadeManager.instance.listCars);
		Assert.True(car.GetComponent<WheelCarController>().turbo);
		Assert.Equal(210, car.GetComponent<Drivetrain>().maxPower);
	}

	[Fact]
	public void RemoteCarTakesItsOwnersSkinClanPlatesClearanceTurboAndTuning()
	{
		// Free ride (mode 4) with one remote player, created by the own player as master.
		var m = MatchSetup.Enter(4, -1, 1);
		var owner = m.Remotes[0];
		owner.SetCustomProperties(new Hashtable { { "skin", 2 }, { "clan", "ABC" }, { "clanlevel", (byte)3 }, { "clearance", 0.75f },
			{ "plate", "A123BC" }, { "region", "77" }, { "turbo", true }, { "engine", 10 }, { "brake", 20 }, { "handle", 50 } });
		// The name carries [b] tags. The label check below expects them gone and the clan put in
		// front, giving "[ABC]Rival".
		owner.name = "[b]Rival[/b]";
		var lerp = MatchSetup.RemoteCar(owner, 0, new Vector3(50, 0, 50));
		// One Step lets the remote car's LerpCar start and apply the owner's properties.
		EngineHost.Step();

		var skin = lerp.GetComponent<CarSkin>();
		Assert.Equal(2, skin.selectedSkin);
		Assert.True(skin.skins[2].objectsToEnable[0].activeSelf);
		Assert.Equal("A123BC", skin.skins[2].plates.plateF.GetComponent<TextMesh>().text);
		Assert.Equal(0.05f, skin.body.transform.localPosition.y, 4);
		Assert.Equal(("ABC", 3), (lerp.clan, (int)lerp.clanLevel));
		Assert.Equal("[ABC]Rival", lerp.cloneLabel.GetComponent<TextMesh>().text);
		Assert.True(lerp.GetComponent<PhotonCarConroller>().turbo);
		// engine +10 %, brake +20 %, handle +50 % on top of turbo's power 210.
		var d = lerp.GetComponent<Drivetrain>();
		var front = lerp.GetComponent<Axles>().frontAxle;
		// Turbo gives power 210, and +10 % gives 210 × 1.1 = 231. Torque 220 implies a base of
		// 200, brake 1800 a base of 1500 (× 1.2), and steering 49.5 a base of 33 (× 1.5). Rounding
		// to 3 places hides float noise.
		Assert.Equal((231f, 220f, 1800f, 49.5f), (MathF.Round(d.maxPower, 3), MathF.Round(d.maxTorque, 3), MathF.Round(front.brakeFrictionTorque, 3), MathF.Round(front.maxSteeringAngle, 3)));
		Assert.Contains(lerp, FreeplayView.instance.listCars);
		// The own car stays on the player's layer and asks nobody for coins; the remote one asks its owner.
		Assert.Equal(17, m.Lerp.trigger.gameObject.layer);
		// TakeRpcs drains the RPCs sent so far. The check needs an AskForCoins call on the remote
		// car's view, addressed to its owner.
		Assert.Contains(PhotonServer.TakeRpcs(), r => r.method == "AskForCoins" && r.view == lerp.photonView && r.player == owner);
	}

	[Fact]
	public void FreeRideSpawnCanUseTheLastSpawnPoint()
	{
		// With every roll at 0.999, the spawn pick lands on the highest index, SpawnPoints - 1.
		RollAlways(0.999);
		var m = MatchSetup.Enter(4);
		Assert.Equal(m.Spawner.respawnPosition[MatchScene.SpawnPoints - 1].transform.position, m.Car.transform.position);
	}

	// ---- J29 driving inputs ----

	[Fact]
	public void ArrowsTiltAndWheelSchemesReadTheirHudButtons()
	{
		var m = MatchSetup.Enter(4, -1, 1);
		// Another player's car: its own schemes start too and read the same touches.
		MatchSetup.RemoteCar(m.Remotes[0], 0, new Vector3(50, 0, 50));
		var ui = m.UI;
		var arrows = m.Car.GetComponent<MobileArrowCarController>();
		var tilt = m.Car.GetComponent<MobileCarController>();
		var wheel = m.Car.GetComponent<WheelCarController>();

		// Throttle and left are held and right is released this frame. An x acceleration of 0.4
		// stands in for a tilted device.
		Input.SetTouches(TouchAt(ui.setTouchThrottle), TouchAt(ui.setTouchLeft), TouchAt(ui.setTouchRight, TouchPhase.Ended));
		Input.SetAcceleration(new Vector3(0.4f, 0, 0));
		EngineHost.Step();
		// Left alone gives steer -1; the Ended touch on the right button adds nothing.
		Assert.Equal((1f, 0f, -1f), (arrows.throttleInput, arrows.brakeInput, arrows.steerInput));
		Assert.Equal(arrows.steerLeftButton.alphaButtonDown, ui.setTouchLeft.color.a);
		Assert.Equal(ui.setTouchRight.color.a, arrows.steerRightButton.alphaButtonReleased);
		// The tilt scheme shares the throttle button and takes its steer straight from
		// acceleration x, 0.4.
		Assert.Equal((1f, 0.4f), (tilt.throttleInput, tilt.steerInput));

		// The wheel: a finger lands in the lower left and drags right by 64 px of 1280: half lock.
		Input.SetTouches(new Touch { position = new Vector2(100, 100), phase = TouchPhase.Began }, TouchAt(ui.setWheelBrake));
		EngineHost.Step();
		// Dragging 64 px right gives steer 0.5, so full lock would be 128 px of the 1280-wide
		// screen.
		Input.SetTouches(new Touch { position = new Vector2(164, 100), phase = TouchPhase.Moved }, TouchAt(ui.setWheelBrake));
		EngineHost.Step();
		Assert.Equal((0f, 1f, 0.5f), (wheel.throttleInput, wheel.brakeInput, wheel.steerInput));
		Assert.True(ui.setWheelWheel.enabled);
		// 315° is -45° about z: the wheel image turns with the steer value.
		Assert.Equal(315f, ui.setWheelWheel.transform.rotation.eulerAngles.z, 3);
		// Lifting the finger hides the wheel and returns steer to 0.
		Input.SetTouches(new Touch { position = new Vector2(164, 100), phase = TouchPhase.Ended });
		EngineHost.Step();
		Assert.False(ui.setWheelWheel.enabled);
		Assert.Equal(0f, wheel.steerInput);
	}

	[Fact]
	public void ControlsStayNeutralUntilTheGameStarts()
	{
		// The race (mode 0) is entered but not started, so a held throttle must still read 0.
		var m = MatchSetup.Enter(0, -1, 1);
		Input.SetTouches(TouchAt(m.UI.setTouchThrottle));
		EngineHost.Step();
		Assert.Equal(0f, m.Car.GetComponent<MobileArrowCarController>().throttleInput);
	}

	[Fact]
	public void RemoteReplicaFollowsItsOwnersSerializeStream()
	{
		var m = MatchSetup.Enter(4, -1, 1);
		var lerp = MatchSetup.RemoteCar(m.Remotes[0], 1, new Vector3(50, 0, 50));
		EngineHost.Step();
		// The stream carries position, euler rotation, velocity, rpm 3000, gear 3, then throttle
		// 1, brake 0, steer -0.5, handbrake 0 and a last vector. The next Step applies it.
		PhotonServer.DeliverSerialize(lerp.photonView, m.Remotes[0], new Vector3(60, 1, 40), new Vector3(0, 90, 0), new Vector3(0, 0, 12),
			3000f, 3, 1f, 0f, -0.5f, 0f, new Vector3(0, 0.2f, 0));
		EngineHost.Step();

		var replica = lerp.GetComponent<PhotonCarConroller>();
		Assert.Equal((1f, 0f, -0.5f, 0f), (replica.throttleInput, replica.brakeInput, replica.steerInput, replica.handbrakeInput));
		Assert.Equal(new Vector3(60, 1, 40), lerp.transform.position);
		Assert.Equal(new Vector3(0, 0, 12), lerp.GetComponent<Rigidbody>().velocity);
		Assert.Equal((3000f, 3), (lerp.GetComponent<Drivetrain>().rpm, lerp.GetComponent<Drivetrain>().gear));
	}

	[Fact]
	public void ReplicaKeepsItsPlaceWhenTheStreamWouldPutItIntoTheOwnCar()
	{
		var m = MatchSetup.Enter(4, -1, 1);
		var lerp = MatchSetup.RemoteCar(m.Remotes[0], 1, new Vector3(50, 0, 50));
		EngineHost.Step();
		// The streamed position is exactly the own car's position. The replica must stay at its
		// spawn point, (50, 0, 50), yet still take the streamed throttle of 0.7.
		PhotonServer.DeliverSerialize(lerp.photonView, m.Remotes[0], m.Car.transform.position, Vector3.zero, Vector3.zero, 0f, 0, 0.7f, 0f, 0f, 0f, Vector3.zero);
		EngineHost.Step();
		Assert.Equal(new Vector3(50, 0, 50), lerp.transform.position);
		Assert.Equal(0.7f, lerp.GetComponent<PhotonCarConroller>().throttleInput);
	}

	[Fact]
	public void BotDrivesAlongItsPathCountsLapsAndBacksUpWhenStuck()
	{
		var m = MatchSetup.Enter(0, -1, 1);
		// Only one bot is expected, and it is not in the race's car list, which holds just the own
		// LerpCar.
		var ai = UnityEngine.Object.FindObjectOfType<AICarController>();
		Assert.Equal(new[] { m.Lerp }, GameArcadeManager.instance.listCars);
		var body = ai.GetComponent<Rigidbody>();
		body.velocity = new Vector3(0, 0, 10);
		// Path1 at (0, 0, 150): 30 to the right and 30 ahead.
		ai.currentPathObj = 1;
		// Facing +z from (-30, 0, 120), the target (0, 0, 150) lies 30 right and 30 ahead, at 45°.
		// That gives steer sin 45° = √0.5 ≈ 0.7071.
		ai.transform.position = new Vector3(-30, 0, 120);
		EngineHost.Step();
		Assert.Equal(0.93f, ai.throttleInput);
		Assert.Equal(MathF.Sqrt(0.5f), ai.steerInput, 4);

		// Within 20 of the last point (Path7 at (150, 0, 0)): on to the first, a lap more.
		ai.currentPathObj = 7;
		// The distance from (160, 0, 10) to (150, 0, 0) is √200 ≈ 14.1, under 20. The index wraps
		// to 0 and the lap count rises to 1.
		ai.transform.position = new Vector3(160, 0, 10);
		EngineHost.Step();
		Assert.Equal((0, 1), (ai.currentPathObj, ai.lap));

		body.velocity = Vector3.zero;
		ai.transform.position = new Vector3(-30, 0, -30);
		// Standing still for 121 frames, just over 2 s, the bot counts as stuck and reverses:
		// throttle 0, brake 1, and steer with the opposite sign.
		EngineHost.Run(121);
		Assert.Equal((0f, 1f), (ai.throttleInput, ai.brakeInput));
		Assert.Equal(-MathF.Sqrt(0.5f), ai.steerInput, 4);
	}

	// ---- J30 HUD ----

	[Fact]
	public void HudShowsSpeedCyclesCamerasAndSwitchesPointsMenuAndTcs()
	{
		var m = MatchSetup.Enter(4);
		var p = m.UI.pointsMenu;
		m.Car.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 10);
		EngineHost.Step();
		Assert.Equal("25 GameSpeed", m.UI.speedLabel.text);
		// At 10 m/s the follow camera's distance is 6 + 10/14 ≈ 6.714.
		Assert.Equal(6 + 10 / 14f, CarCameras.instance.distance, 4);

		// The camera button cycles four views in free ride: car view 0, car view 1, touch-pinch
		// with the screenshot button, then back to the enabled smooth follow under the spawner.
		Tap(p.camBtn);
		Assert.False(CarCameras.instance.enabled);
		Assert.Same(m.Lerp.camera[0], CarCameras.instance.transform.parent);
		Tap(p.camBtn);
		Assert.Same(m.Lerp.camera[1], CarCameras.instance.transform.parent);
		Tap(p.camBtn);
		Assert.Equal(CarCameras.Cameras.TouchPinch, CarCameras.instance.mycamera);
		Assert.True(p.shotBtm.activeSelf);
		Tap(p.camBtn);
		Assert.Equal((true, CarCameras.Cameras.SmoothLookAt, false), (CarCameras.instance.enabled, CarCameras.instance.mycamera, p.shotBtm.activeSelf));
		Assert.Same(m.Spawner.transform, CarCameras.instance.transform.parent);

		// GO toggles the points menu, playing the open or close animation and flipping isOn.
		Tap(p.GO);
		Assert.Equal(("menuOpen", true), (p.menuAnimation.lastPlayed, p.isOn));
		Tap(p.GO);
		Assert.Equal(("menuClose", false), (p.menuAnimation.lastPlayed, p.isOn));

		// TCS is switched on every control scheme of the car at once, and the button's sprite
		// follows.
		Tap(p.tcsBtn);
		Assert.True(m.Car.GetComponent<MobileArrowCarController>().TCS && m.Car.GetComponent<MobileCarController>().TCS && m.Car.GetComponent<WheelCarController>().TCS);
		Assert.Equal(("TCSOn", "TCSOn"), (p.tcsBtn.GetComponent<UIButton>().normalSprite, p.tcsBtn.GetComponent<UISprite>().spriteName));
		Tap(p.tcsBtn);
		Assert.Equal("TCSOff", p.tcsBtn.GetComponent<UISprite>().spriteName);
		Assert.False(p.sirenBtn.activeInHierarchy);
	}

	[Fact]
	public void DriftStartsWithTcsOnAndFootballCyclesThroughTheBallCamera()
	{
		// Drift (mode 1) starts with TCS on. Reset clears the scene before football (mode 6) is
		// entered.
		Assert.True(MatchSetup.Enter(1, -1, 1).Car.GetComponent<WheelCarController>().TCS);
		EngineHost.Reset();
		var m = MatchSetup.Enter(6, -1, 1);
		Assert.Equal(CarCameras.Cameras.LookAtBall, CarCameras.instance.mycamera);
		Tap(m.UI.pointsMenu.camBtn);
		Assert.Equal(CarCameras.Cameras.SmoothLookAt, CarCameras.instance.mycamera);
		// In football the cycle has five views: ball, smooth follow, two more, then touch-pinch,
		// and back to ball. The screenshot button is hidden again on the ball camera.
		for (int i = 0; i < 3; i++) Tap(m.UI.pointsMenu.camBtn);
		Assert.Equal(CarCameras.Cameras.TouchPinch, CarCameras.instance.mycamera);
		Tap(m.UI.pointsMenu.camBtn);
		Assert.Equal(CarCameras.Cameras.LookAtBall, CarCameras.instance.mycamera);
		Assert.False(m.UI.pointsMenu.shotBtm.activeSelf);
	}

	[Fact]
	public void StuckOrFallenCarIsPutBackAtTheLastLevelPose()
	{
		var m = MatchSetup.Enter(4);
		m.Car.transform.position = new Vector3(20, 0, 30);
		EngineHost.Step();
		// Driving upright on the ground stores the current pose as resetPosition after one Step.
		Assert.Equal(new Vector3(20, 0, 30), m.Spawner.resetPosition);

		// On its roof and still: after respTime (4 s) the car is set back, 0.1 above the saved pose.
		m.Car.transform.rotation = Quaternion.Euler(0, 0, 90);
		m.Car.transform.position = new Vector3(25, 0, 30);
		// 230 frames, about 3.8 s, are still inside respTime. After 20 more, about 4.2 s in all,
		// the car is moved back.
		EngineHost.Run(230);
		Assert.Equal(new Vector3(25, 0, 30), m.Car.transform.position);
		EngineHost.Run(20);
		Assert.Equal(new Vector3(20, 0.1f, 30), m.Car.transform.position);
		Assert.Equal(Quaternion.identity, m.Car.transform.rotation);

		Airborne(m.Car);
		// Airborne, 25 below ground and falling at 30 m/s, the car is reset within one Step with
		// its velocity zeroed; no timer applies.
		m.Car.transform.position = new Vector3(0, -25, 0);
		m.Car.GetComponent<Rigidbody>().velocity = new Vector3(0, -30, 0);
		EngineHost.Step();
		Assert.Equal(new Vector3(20, 0.2f, 30), m.Car.transform.position);
		Assert.Equal(Vector3.zero, m.Car.GetComponent<Rigidbody>().velocity);
	}

	[Fact]
	public void PauseMenuStopsTimeAndLeavesForTheGarageAfterTheFade()
	{
		var m = MatchSetup.Enter(4);
		SeedGarageOffer();
		var pause = MatchScene.Pause;
		var button = m.UI.controller.transform.Find("Pause").gameObject;
		Tap(button);
		// Pausing sets timeScale to 0, shows the pause menu and hides the driving controls. Resume
		// undoes all three.
		Assert.Equal((0f, true, false), (Time.timeScale, pause.menu.activeSelf, m.UI.controller.activeSelf));
		Tap(pause.menu.transform.Find("Resume").gameObject);
		Assert.Equal((1f, false, true), (Time.timeScale, pause.menu.activeSelf, m.UI.controller.activeSelf));

		Tap(button);
		Tap(pause.menu, "Exit");
		// After 50 frames the fade is still running. By 65 frames the Garage is loaded and an
		// interstitial has been shown.
		EngineHost.Run(50);
		Assert.NotEqual("Garage", SceneManager.GetActiveScene().name);
		EngineHost.Run(15);
		Assert.Equal("Garage", SceneManager.GetActiveScene().name);
		Assert.Contains(Appodeal.Shown, s => s.AdType == Appodeal.INTERSTITIAL);
	}

	// ---- J31 leaving ----

	[Fact]
	public void ExitSendsTheDistanceLeavesTheRoomAndLoadsTheGarage()
	{
		var m = MatchSetup.Enter(0, -1, 1);
		SeedGarageOffer();
		ObscuredPrefs.SetInt("totaldistance", 5);
		m.Car.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 60);
		// The trip is 210 m at 60 frames per second.
		EngineHost.Run(210);   // 3.5 s at 60 m/s: 210 m, kept as 0.105 and sent as 10

		Tap(m.UI.pointsMenu.exitBtn);
		// In a race the exit menu shows the no-money notice and hides the driving controls.
		Assert.Equal((false, true, true), (m.UI.controller.activeSelf, m.UI.exitMenu.activeSelf, m.UI.noMoneyLabel.activeSelf));
		// A roll of 0.9 means no ad is shown, so the Garage loads at once.
		RollAlways(0.9);
		Tap(m.UI.exitMenu.transform.Find("Yes").gameObject);
		Assert.Equal("Garage", SceneManager.GetActiveScene().name);
		Assert.False(PhotonNetwork.inRoom);
		Assert.Empty(Appodeal.Shown);
		// One Step lets the StatUpdate cloud call go out; exactly one is expected.
		EngineHost.Step();
		var call = PlayFabTitle.CloudCalls.Single(c => c.FunctionName == "StatUpdate");
		Assert.Contains("\"statvalue\":10", call.ParameterJson);
		// The total grows from 5 to 5 + 10 = 15. The monthly distance starts from 10.
		Assert.Equal((15, 10), ((int)ObscuredPrefs.GetInt("totaldistance"), (int)ObscuredPrefs.GetInt("monthdistance")));

		WorldMenuListsAnotherRoom();
	}

	// Back in the Garage, the world menu gets online again and lists the lobby's rooms.
	static void WorldMenuListsAnotherRoom()
	{
		// Opens a free-ride room in the lobby, which the Garage's world menu should list once it
		// is back online.
		PhotonServer.OpenRoom("Other", 10, new Hashtable { { "map", 4 }, { "mode", 4 } });
		var menu = UnityEngine.Object.FindObjectOfType<Menu>();
		Tap(menu.mainMenu, "World");
		// 360 frames, about 6 s, give the world menu time to reconnect, enter the lobby and fill
		// its grid.
		EngineHost.Run(360);
		Assert.True(PhotonNetwork.insideLobby);
		Assert.Equal("Other", menu.gridRooms.GetComponentInChildren<RoomName>().roomName);
	}

	[Fact]
	public void ExitMenuCanBeClosedAndFreeRideShowsNoMoneyNotice()
	{
		var m = MatchSetup.Enter(4);
		Tap(m.UI.pointsMenu.exitBtn);
		// In free ride the exit menu keeps the no-money label hidden. "No" restores the controls
		// and closes the menu.
		Assert.False(m.UI.noMoneyLabel.activeSelf);
		Tap(m.UI.exitMenu.transform.Find("No").gameObject);
		Assert.Equal((true, false), (m.UI.controller.activeSelf, m.UI.exitMenu.activeSelf));
	}

	[Fact]
	public void ExitShowsAnInterstitialOnSomeExitsAndTheGarageFollowsTheAd()
	{
		var m = MatchSetup.Enter(4);
		SeedGarageOffer();
		// autoJoinLobby is turned off here, and the world menu check after the ad still expects
		// the lobby to be reached.
		PhotonNetwork.autoJoinLobby = false;   // as the Garage's PhotonMenu left it
		// A roll of 0.1 shows one interstitial. The scene stays City until the next Step, when the
		// Garage follows the ad.
		RollAlways(0.1);
		ExitYes(m.UI);
		Assert.Equal(AppodealAds.Unity.Api.Appodeal.INTERSTITIAL, Appodeal.Shown.Single().AdType);
		Assert.Equal("City", SceneManager.GetActiveScene().name);
		EngineHost.Step();
		Assert.Equal("Garage", SceneManager.GetActiveScene().name);
		// The frames between leaving the room and loading the Garage raise only the expected
		// LerpCar errors.
		ForgetRoomlessFrameErrors();
		WorldMenuListsAnotherRoom();

		// Ads switched off: straight to the Garage.
		EngineHost.Reset();
		// With ads bought off, Enter initialises Appodeal without interstitials, so the same 0.1
		// roll shows nothing.
		ObscuredPrefs.SetBool("donateadsoff", true);
		m = MatchSetup.Enter(4);
		SeedGarageOffer();
		RollAlways(0.1);
		ExitYes(m.UI);
		Assert.Empty(Appodeal.Shown);
		Assert.Equal("Garage", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void LeavingWhileHoldingTheBombAddsThirtySecondsPerExitToTheCooldown()
	{
		// Bomb mode (mode 3), joining a room the remote player made as master. The pref records
		// two earlier exits with the bomb.
		var m = MatchSetup.Enter(3, -1, 1, master: false);
		SeedGarageOffer();
		ObscuredPrefs.SetInt("exitmode3", 2);
		// The remote master hands the bomb to the own player.
		PhotonServer.DeliverRpc(BombView.instance.photonView, m.Remotes[0], "SetNewOwner", PhotonNetwork.player, PhotonNetwork.time);
		EngineHost.Step();
		Assert.Same(PhotonNetwork.player, BombView.instance.bombOwner);

		RollAlways(0.9);
		ExitYes(m.UI);
		EngineHost.Step();
		// The exit count rises from 2 to 3. The cooldown, 3 × 30 = 90 s, is checked from 85 s to
		// allow for time spent running. The reset lies 24 h ahead, and a bomb_exit event is logged
		// for the own account.
		Assert.Equal(3, (int)ObscuredPrefs.GetInt("exitmode3"));
		Assert.InRange((DateTime.FromBinary(ObscuredPrefs.GetLong("cooldownmode3")) - DateTime.Now).TotalSeconds, 85, 90);
		Assert.InRange((DateTime.FromBinary(ObscuredPrefs.GetLong("resetmode3")) - DateTime.Now).TotalHours, 23.9, 24);
		Assert.Contains(PlayFabTitle.PlayerEvents, e => e.EventName == "bomb_exit" && e.PlayFabId == m.PlayFabId);
	}

	[Fact]
	public void LeavingWithoutTheBombCostsNothing()
	{
		var m = MatchSetup.Enter(3, -1, 1, master: false);
		SeedGarageOffer();
		var rival = MatchSetup.RemoteCar(m.Remotes[0], 0, new Vector3(40, 0, 40));
		EngineHost.Step();
		// Here the bomb goes to the remote player, so leaving must write no exit count and log no
		// event.
		PhotonServer.DeliverRpc(BombView.instance.photonView, m.Remotes[0], "SetNewOwner", m.Remotes[0], PhotonNetwork.time);
		EngineHost.Step();
		Assert.Same(m.Remotes[0], BombView.instance.bombOwner);
		RollAlways(0.9);
		ExitYes(m.UI);
		EngineHost.Step();
		Assert.False(ObscuredPrefs.HasKey("exitmode3"));
		Assert.Empty(PlayFabTitle.PlayerEvents);
	}

	// ---- J39 scoreboard friend add and ban ----

	[Fact]
	public void ScoreboardNameOpensFriendAddAndTheButtonAddsTheFriend()
	{
		var m = MatchSetup.Enter(0, -1, 1);
		var rival = m.Remotes[0];
		MatchSetup.RemoteCar(rival, 0, new Vector3(40, 0, 40));
		EngineHost.Run(4);
		var rows = m.UI.playerList.playerLables;
		// Tapping the own row on the scoreboard must not open the friend dialog.
		var own = rows.First(r => r.GetComponent<PlayerName>().playerID == m.PlayFabId);
		Tap(own.name.gameObject);
		Assert.False(m.UI.friendAdd.activeSelf);

		Tap(rows.First(r => r.GetComponent<PlayerName>().playerID == rival.UserId).name.gameObject);
		// The rival's row opens the friend dialog with the chat hidden. The ban button stays
		// hidden because the player is not a moderator.
		Assert.Equal((true, false, false), (m.UI.friendAdd.activeSelf, m.UI.chatPanel.activeSelf, m.UI.banUserButton.gameObject.activeSelf));
		Assert.Equal("FriendAddNamePlayer2?", m.UI.friendAddName.text);
		Tap(m.UI.friendAddButton.gameObject);
		EngineHost.Step();
		Assert.Equal(new[] { rival.UserId }, PlayFabTitle.Find(m.PlayFabId).Friends);
		Assert.False(m.UI.friendAdd.activeSelf);

		// Adding the same friend again keeps the dialog's text on the already-friends message.
		Tap(m.UI.friendAddButton.gameObject);
		EngineHost.Step();
		Assert.Equal("FriendUsersAlreadyFriends", m.UI.friendAddName.text);
	}

	[Fact]
	public void ModeratorBansAPlayerFromTheFreeRideListWhoIsKickedAndAnnounced()
	{
		// Moderator rights must be in the prefs before Enter, so the ban button can appear.
		ObscuredPrefs.SetBool("isModerator", true);
		var m = MatchSetup.Enter(4, -1, 1);
		var rival = m.Remotes[0];
		MatchSetup.RemoteCar(rival, 0, new Vector3(40, 0, 40));
		EngineHost.Step();
		Tap(m.UI.pointsMenu.chatBtn);
		var cell = m.UI.gridFrags.GetComponentsInChildren<PlayerName>().First(n => n.playerID == rival.UserId);
		Tap(cell.gameObject);
		Assert.True(m.UI.banUserButton.gameObject.activeSelf);
		// Draining the queued RPCs first means the KickBan check below sees only what the ban
		// sent.
		PhotonServer.TakeRpcs();
		Tap(m.UI.banUserButton.gameObject);
		EngineHost.Step();

		// A ban marks the PlayFab account as banned, posts a chat line and sends KickBan to that
		// player.
		Assert.True(PlayFabTitle.Find(rival.UserId).Banned);
		Assert.Contains(m.UI.chatGrid.GetComponentsInChildren<UILabel>(), l => l.text == "PlayerBannedPlayer2");
		Assert.Contains(PhotonServer.TakeRpcs(), r => r.method == "KickBan" && r.player == rival);
	}

	[Fact]
	public void KickedPlayerIsDisconnectedAndItsChatFallsSilent()
	{
		var m = MatchSetup.Enter(4, -1, 1, master: false);
		// KickBan from the remote master disconnects the own player and marks the chat as banned.
		// Losing the room raises the usual LerpCar errors.
		PhotonServer.DeliverRpc(FreeplayView.instance.photonView, m.Remotes[0], "KickBan");
		EngineHost.Step();
		Assert.False(PhotonNetwork.connected);
		Assert.True(PhotonChat.Instance.banned);
		ForgetRoomlessFrameErrors();
	}

	// ---- J40 screenshot and VK post ----

	[Fact]
	public void ScreenshotPreviewIsPostedToTheVkWallOnceTheUserHasLoggedIn()
	{
		var m = MatchSetup.Enter(4);
		for (int i = 0; i < 3; i++) Tap(m.UI.pointsMenu.camBtn);   // the screenshot button shows on the touch camera
		// The preview is a 540×303 texture shown in the new-screenshot panel.
		Tap(m.UI.pointsMenu.shotBtm);
		Assert.True(m.UI.newScreenshot.activeSelf);
		Assert.Equal((540, 303), (m.UI.screenshotTexture.width, m.UI.screenshotTexture.height));
		Assert.NotNull(m.UI.screenshotTexture.mainTexture);

		Tap(m.UI.newScreenshot.transform.Find("PostVK").gameObject);
		// PostVK first asks for a login, and nothing more goes out until the user has logged in.
		EngineHost.Run(3);
		Assert.Equal(new[] { "login" }, VkApi.RequestsForTest);
		VkApi.LogInForTest("77");
		// After login the post runs as a chain: upload server, upload, save photo, then exactly
		// one wall post. The panel then closes, and analytics log the make, start and done events.
		EngineHost.Run(6);
		Assert.Equal(new[] { "login", "photos.getWallUploadServer?user_id=77", "upload https://upload.vk.example/wall/77",
			"photos.saveWallPhoto?user_id=77&photo=photo-77&server=1&hash=hash-77" }, VkApi.RequestsForTest.Take(4));
		Assert.StartsWith("wall.post?owner_id=77&friends_only=0&attachments=photo77_1&message=", VkApi.RequestsForTest[4]);
		Assert.Equal(5, VkApi.RequestsForTest.Count);
		Assert.False(m.UI.newScreenshot.activeSelf);
		Assert.Equal(new[] { "Make", "PostVK" + "Start", "PostVK" + "Done" },
			GoogleAnalyticsV3.LoggedEvents.Where(e => e.Category == "Screenshot").Select(e => e.Action + e.Label));
	}

	// ---- J41 after the match ----

	[Fact]
	public void X2VideoDoublesTheMatchMoneyAndHidesTheButton()
	{
		var m = MatchSetup.Enter(0, -1, 1);
		// The rewarded video is "x2". Once it is shown, the button hides, rcount grows by the 120
		// earned (30 → 150), and 120 RU is credited on PlayFab.
		ObscuredPrefs.SetInt("rcount", 30);
		m.Modes.money = 120;
		m.UI.finishMenu.SetActive(true);
		Tap(m.UI.x2);
		Assert.Equal((AppodealAds.Unity.Api.Appodeal.REWARDED_VIDEO, "x2"), Appodeal.Shown.Single());
		EngineHost.Step();
		Assert.False(m.UI.x2.activeSelf);
		Assert.Equal(150, (int)ObscuredPrefs.GetInt("rcount"));
		Assert.Equal(120, PlayFabTitle.Find(m.PlayFabId).VirtualCurrency["RU"]);
		Assert.Equal(new[] { "ShowVideo", "VideoShown" }, GoogleAnalyticsV3.LoggedEvents.Where(e => e.Action == "AddX2").Select(e => e.Label));
	}

	[Fact]
	public void RulesPopupShowsOnTheFirstThreeMatchesOfAMode()
	{
		// Two earlier showings in mode 4: the popup shows a third time and the count becomes 3. At
		// 3 it no longer shows.
		ObscuredPrefs.SetInt("GameRules4", 2);
		var m = MatchSetup.Enter(4);
		Assert.Equal((true, "GameRules4", 3), (m.UI.rulesMenu.activeSelf, m.UI.rulesLabel.text, (int)ObscuredPrefs.GetInt("GameRules4")));
		Tap(m.UI.rulesMenu.transform.Find("Close").gameObject);
		Assert.False(m.UI.rulesMenu.activeSelf);

		EngineHost.Reset();
		ObscuredPrefs.SetInt("GameRules4", 3);
		m = MatchSetup.Enter(4);
		Assert.False(m.UI.rulesMenu.activeSelf);
	}

	[Fact]
	public void PingIconShowsGreenYellowOrRedAndOnlyRedStays()
	{
		var m = MatchSetup.Enter(4);
		var icon = m.UI.pingIcon;
		// Ping 100 shows a green icon, which hides again after 121 frames, about 2 s.
		PhotonServer.SetPing(100);
		EngineHost.Step();
		Assert.True(icon.activeSelf);
		Assert.Equal(new Color(40f / 255f, 165f / 255f, 40f / 255f), icon.GetComponent<UISprite>().color);
		EngineHost.Run(121);
		Assert.False(icon.activeSelf);

		// Ping 350 shows a yellow icon that lasts more than 200 frames but is gone by 250.
		PhotonServer.SetPing(350);
		EngineHost.Step();
		Assert.Equal((true, new Color(195f / 255f, 169f / 255f, 47f / 255f)), (icon.activeSelf, icon.GetComponent<UISprite>().color));
		EngineHost.Run(200);
		Assert.True(icon.activeSelf);
		EngineHost.Run(50);
		Assert.False(icon.activeSelf);

		PhotonServer.SetPing(600);
		// Ping 600 gives a red icon that is still shown after 20 s.
		EngineHost.Run(60 * 20);
		Assert.Equal((true, new Color(195f / 255f, 47f / 255f, 47f / 255f)), (icon.activeSelf, icon.GetComponent<UISprite>().color));
		// The 15 s watchdog leaves a connection alone while data keeps arriving.
		Assert.True(PhotonNetwork.connected);
	}

	[Fact]
	public void WatchdogDisconnectsAfterFifteenSecondsWithoutData()
	{
		MatchSetup.Enter(4);
		PhotonServer.Silent = true;
		// With no data arriving, the connection holds at 14 s and is dropped by 16 s. Losing the
		// room then raises the usual LerpCar errors.
		EngineHost.Run(60 * 14);
		Assert.True(PhotonNetwork.connected);
		EngineHost.Run(60 * 2);
		Assert.False(PhotonNetwork.connected);
		ForgetRoomlessFrameErrors();
	}
}
