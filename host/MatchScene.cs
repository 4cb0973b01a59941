using System;
using UnityEngine;

// A match scene (a map's levelName): CarManager with CarSpawner and PhotonChat, UIObject, ModeController,
// PauseController, the view objects of the room's mode, spawn points, the camera and the debug cameras. Each mode's
// own objects are built in its own file.
public static partial class MatchScene
{
	public const int SpawnPoints = 10;
	public static CarSpawner Spawner;
	public static PhotonChat Chat;
	public static UIObject UI;
	public static ModeController Modes;
	public static PauseController Pause;
	public static GameObject CameraObject;

	public static void Build(string levelName)
	{
		int mode = PhotonNetwork.inRoom ? (int)PhotonNetwork.room.customProperties["mode"] : -1;

		CameraObject = new GameObject("Main Camera");
		CameraObject.tag = "MainCamera";
		CameraObject.AddComponent<Camera>();
		var cameras = CameraObject.AddComponent<CarCameras>();
		cameras.distanceMin = 4;
		cameras.distanceMax = 12;
		new GameObject("Skidmarks").AddComponent<Skidmarks>();
		new GameObject("ScreenShot").AddComponent<proScreenShot>();

		var root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		BuildUI(root.transform);

		var manager = new GameObject("CarManager");
		manager.SetActive(false);
		manager.AddComponent<PhotonView>().viewID = 1;
		Spawner = manager.AddComponent<CarSpawner>();
		Chat = manager.AddComponent<PhotonChat>();
		Chat.originalChatCell = Prefabs.ChatRow;
		Spawner.fallBelow = -20;
		Spawner.respawnPosition = Points(manager.transform, "respawn", 0);
		Spawner.respawnPositionArena = Points(manager.transform, "respawnArena", 100);
		manager.SetActive(true);

		var modes = new GameObject("ModeController");
		modes.SetActive(false);
		Modes = modes.AddComponent<ModeController>();
		Modes.modes = new ModeController.GameMode[8];
		for (int i = 0; i < Modes.modes.Length; i++) Modes.modes[i] = new ModeController.GameMode { modeID = i, GO = new GameObject[0] };
		modes.SetActive(true);

		var pause = new GameObject("PauseController");
		Pause = pause.AddComponent<PauseController>();
		Wire.Fill(Pause, pause.transform);
		Pause.controller = UI.controller;
		// The HUD's pause button (hidden with the controls while paused) and the pause menu's resume and exit.
		Wire.Button(Prefabs.Child(UI.controller, "Pause"), Pause, "PauseSetActive");
		Wire.Button(Prefabs.Child(Pause.menu, "Resume"), Pause, "PauseSetDeActive");
		Wire.Button(Prefabs.Child(Pause.menu, "Exit"), Pause, "LoadGarageLevel");
		DebugCameras();

		BuildModeViews(mode);
		BuildFreeModes(mode);
		BuildMapProps(levelName, mode);
	}

	// An object that ModeController.Start activates when the room plays that mode.
	public static void AddModeObject(int mode, GameObject go)
	{
		var entry = Modes.modes[mode];
		Array.Resize(ref entry.GO, entry.GO.Length + 1);
		entry.GO[entry.GO.Length - 1] = go;
	}

	static GameObject[] Points(Transform parent, string name, float z)
	{
		var points = new GameObject[SpawnPoints];
		for (int i = 0; i < SpawnPoints; i++)
		{
			points[i] = new GameObject(name + i);
			points[i].transform.SetParent(parent, false);
			points[i].transform.position = new Vector3(i * 5, 0, z);
		}
		return points;
	}

	static void BuildUI(Transform root)
	{
		var go = new GameObject("UIObject");
		go.SetActive(false);
		go.transform.SetParent(root, false);
		UI = go.AddComponent<UIObject>();
		Wire.Fill(UI, go.transform, 4, ("btns", 3));
		// The button sets of the three control schemes, by "upravlenie": 0 tilt, 1 arrows, 2 wheel.
		foreach (Component c in new Component[] { UI.setAxThrottle, UI.setAxBrake, UI.setAxHandbrake }) c.transform.SetParent(UI.btns[0].transform, false);
		foreach (Component c in new Component[] { UI.setTouchThrottle, UI.setTouchBrake, UI.setTouchHandbrake, UI.setTouchLeft, UI.setTouchRight }) c.transform.SetParent(UI.btns[1].transform, false);
		foreach (Component c in new Component[] { UI.setWheelThrottle, UI.setWheelBrake, UI.setWheelHandbrake, UI.setWheelWheel }) c.transform.SetParent(UI.btns[2].transform, false);
		foreach (var set in UI.btns) set.transform.SetParent(UI.controller.transform, false);
		// Screen places (GUITexture: x, y in 0..1): throttle, brake, handbrake bottom right; the arrows bottom left.
		foreach (var t in new[] { UI.setTouchThrottle, UI.setAxThrottle, UI.setWheelThrottle }) Place(t, 0.9f);
		foreach (var t in new[] { UI.setTouchBrake, UI.setAxBrake, UI.setWheelBrake }) Place(t, 0.75f);
		foreach (var t in new[] { UI.setTouchHandbrake, UI.setAxHandbrake, UI.setWheelHandbrake }) Place(t, 0.6f);
		Place(UI.setTouchLeft, 0.1f);
		Place(UI.setTouchRight, 0.25f);
		UI.controller.AddComponent<ControllerType>();
		UI.minigun.AddComponent<UIButton>();
		UI.friendAdd.AddComponent<PlayerName>();
		UI.pingIcon.AddComponent<UISprite>();
		UI.chatGrid.AddComponent<UIGrid>();
		UI.controller.SetActive(true);

		UI.playerSpikesBlock = Part<PlayerSpikesBlock>(go, "PlayerSpikesBlock");
		UI.playerFuel = Part<PlayerFuel>(go, "PlayerFuel");
		UI.freeplayLable = Part<FreeplayLable>(go, "FreeplayLable");
		UI.driftUI = Part<DriftUI>(go, "DriftUI");
		UI.driftUI.driftCombo.AddComponent<UILabel>();
		UI.pointsMenu = Part<PointsMenu>(go, "PointsMenu");
		UI.pointsMenu.tcsBtn.AddComponent<UISprite>();
		UI.pointsMenu.tcsBtn.AddComponent<UIButton>();

		UI.playerList = Part<PlayerList>(go, "PlayerList");
		UI.playerList.playerLables = new PlayerLable[SpawnPoints];
		for (int i = 0; i < SpawnPoints; i++)
		{
			var row = Part<PlayerLable>(UI.playerList.gameObject, "Row" + i);
			row.gameObject.AddComponent<PlayerName>();
			row.name.gameObject.AddComponent<UIButton>();
			UI.playerList.playerLables[i] = row;
		}
		// The HUD buttons call UIObject's methods, as the scene's inspector wires them. Those no script shows are on
		// screen from the start; CarSpawner and FreeplayView show shotBtm, chatBtn and sirenBtn.
		var p = UI.pointsMenu;
		foreach (var b in new[] { p.GO, p.camBtn, p.tcsBtn, p.exitBtn }) b.SetActive(true);
		Wire.Button(p.GO, UI, "SwitchPointsMenu");
		Wire.Button(p.camBtn, UI, "ChangeCamera");
		Wire.Button(p.tcsBtn, UI, "SwitchTCS");
		Wire.Button(p.sirenBtn, UI, "SwitchPoliceSiren");
		Wire.Button(p.shotBtm, UI, "MakeScreenShot");
		Wire.Button(p.chatBtn, UI, "OpenChat");
		Wire.Button(p.exitBtn, UI, "AskForExit");
		Wire.Button(Prefabs.Child(UI.exitMenu, "Yes"), UI, "ExitGame");
		Wire.Button(Prefabs.Child(UI.exitMenu, "No"), UI, "DontExit");
		Wire.Button(Prefabs.Child(UI.newScreenshot, "PostVK"), UI, "PostVK");
		Wire.Button(Prefabs.Child(UI.newScreenshot, "Close"), UI, "CloseShotMenu");
		Wire.Button(UI.x2, UI, "AddX2");
		Wire.Button(UI.rocket, UI, "Missile");
		Wire.Button(Prefabs.Child(UI.rulesMenu, "Close"), UI, "CloseRules");
		Wire.Button(UI.sendButton.gameObject, UI, "GuiSendsMsg");
		Wire.Button(UI.playerSpikesBlock.button, UI, "ThrowSpikes");
		go.SetActive(true);
	}

	// The debug cameras (keypad 0-9, + and -): CameraController switches between the main camera, its own and the
	// cinematic one, which turns to the player's car once CarSpawner has spawned it.
	static void DebugCameras()
	{
		var debug = new GameObject("DebugCamera");
		debug.transform.position = new Vector3(0, 30, -60);
		var cinematic = new GameObject("CinematicCamera");
		cinematic.transform.position = new Vector3(0, 10, -30);
		cinematic.AddComponent<Camera>();
		var look = cinematic.AddComponent<CameraLookAtCinematic>();
		look.targetPos = new GameObject("CinematicMark").transform;
		look.targetPos.position = new Vector3(0, 5, -10);
		look.StartCoroutine(AimAtOwnCar(look));
		debug.AddComponent<CameraController>().cameras = new[] { CameraObject.GetComponent<Camera>(), debug.AddComponent<Camera>(), cinematic.GetComponent<Camera>() };
	}

	static System.Collections.IEnumerator AimAtOwnCar(CameraLookAtCinematic look)
	{
		while (!Spawner.clone) yield return null;
		look.target = Spawner.clone.transform;
	}

	static void Place(GUITexture button, float x)
	{
		button.transform.position = new Vector3(x, 0.15f, 0);
		button.transform.localScale = new Vector3(0.1f, 0.2f, 1);
	}

	static T Part<T>(GameObject parent, string name) where T : Component
	{
		var go = Prefabs.Child(parent, name);
		return Wire.Fill(go.AddComponent<T>(), go.transform);
	}

	static partial void BuildModeViews(int mode);
	static partial void BuildFreeModes(int mode);
	static partial void BuildMapProps(string levelName, int mode);
}
