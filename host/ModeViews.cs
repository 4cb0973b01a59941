using System;
using UnityEngine;

// The view objects of the match modes 0 race and 1 drift (the checkpoint with GameArcadeManager, its spawns and the
// path group, and on the race track a bot), 2 crown (CrownController with its spawns), 3 bomb (BombController) and 6
// football (the ball with its gates, spawns, win cameras and HUD parts), with the prefabs LerpCar loads for them
// (Game/Crown, Game/Bomb). Each view is a scene PhotonView (owned by the master client). They are built inactive and
// woken once wired, as the scene would load them.
public static partial class MatchScene
{
	public const int ArcadeViewId = 10, CrownViewId = 20, BombViewId = 30, BallViewId = 60;

	static partial void BuildModeViews(int mode)
	{
		if (mode == 0 || mode == 1 || mode == 2 || mode == 3 || mode == 6) ResultPanel(UIObject.instance);
		if (mode == 0 || mode == 1) BuildArcade(mode);
		else if (mode == 2) BuildCrown();
		else if (mode == 3) BuildBomb();
		else if (mode == 6) BuildFootball();
	}

	// A square loop of 300 m: the path the race order is measured on, and the checkpoints along it.
	static readonly Vector3[] TrackPath =
	{
		new Vector3(0, 0, 0), new Vector3(0, 0, 150), new Vector3(0, 0, 300), new Vector3(150, 0, 300),
		new Vector3(300, 0, 300), new Vector3(300, 0, 150), new Vector3(300, 0, 0), new Vector3(150, 0, 0)
	};
	static readonly Vector3[] Checkpoints =
	{
		new Vector3(0, 0, 20), new Vector3(0, 0, 200), new Vector3(200, 0, 300), new Vector3(300, 0, 100), new Vector3(100, 0, 0)
	};

	static void BuildArcade(int mode)
	{
		var path = new GameObject("Path");
		for (int i = 0; i < TrackPath.Length; i++)
			PlaceAt(Prefabs.Child(path, "Path" + i), TrackPath[i], 0);
		if (mode == 0) Bot(path.transform);

		var go = new GameObject("Checkpoint");
		go.SetActive(false);
		ModeView(go, ArcadeViewId);
		var trigger = go.AddComponent<BoxCollider>();
		trigger.isTrigger = true;
		trigger.size = new Vector3(20, 6, 2);
		var arcade = go.AddComponent<GameArcadeManager>();
		arcade.point = go;
		arcade.waypoint = Prefabs.Child(go, "Waypoint", false);
		arcade.spawns = new GameObject[Checkpoints.Length];
		for (int i = 0; i < Checkpoints.Length; i++)
		{
			arcade.spawns[i] = new GameObject("CheckpointSpawn" + i);
			PlaceAt(arcade.spawns[i], Checkpoints[i], i * 90);
		}
		// Race: two laps of the five checkpoints; drift: one lap against the clock (300 s, +10 s a checkpoint).
		arcade.pointsToGo = mode == 0 ? 2 * Checkpoints.Length : Checkpoints.Length;
		arcade.driftTimeToGo = 300;
		arcade.driftTimePerPoint = 10;
		// The waiting label is the button to watch the other cars once the own drift has ended (the code enables it).
		Wire.Button(UIObject.instance.waitingLabel, UIObject.instance, "ChangeFollowCamera").enabled = false;

		go.SetActive(true);
	}

	// A bot on the race track: a car body driven by AICarController along the path. With no LerpCar or PhotonView
	// the match does not count it as a player.
	static void Bot(Transform path)
	{
		var bot = new GameObject("Bot");
		bot.SetActive(false);
		PlaceAt(bot, new Vector3(-10, 0, -10), 0);
		bot.AddComponent<Rigidbody>().mass = 1200;
		var drivetrain = bot.AddComponent<Drivetrain>();
		drivetrain.maxPower = 150;
		drivetrain.maxTorque = 200;
		drivetrain.maxGear = 5;
		bot.AddComponent<AICarController>().pathGroup = path;
		bot.SetActive(true);
	}

	static void BuildCrown()
	{
		var model = ModePrefab("Game/Crown");
		if (model.GetComponent<MeshRenderer>() == null) model.AddComponent<MeshRenderer>();

		var go = new GameObject("CrownController");
		go.SetActive(false);
		ModeView(go, CrownViewId);
		var trigger = go.AddComponent<BoxCollider>();
		trigger.isTrigger = true;
		trigger.size = new Vector3(3, 3, 3);
		go.AddComponent<AudioSource>();
		Prefabs.Child(go, "CrownModel").AddComponent<MeshRenderer>();
		var crown = go.AddComponent<CrownView>();
		Vector3[] at = { new Vector3(-30, 1, -30), new Vector3(30, 1, -30), new Vector3(30, 1, 30), new Vector3(-30, 1, 30) };
		crown.spawns = new Transform[at.Length];
		for (int i = 0; i < at.Length; i++)
		{
			crown.spawns[i] = new GameObject("CrownSpawn" + i).transform;
			crown.spawns[i].position = at[i];
		}
		crown.waypoint = Prefabs.Child(go, "Waypoint", false);
		go.SetActive(true);
	}

	static void BuildBomb()
	{
		// The bomb each car carries blinks (Bomb) on its renderer.
		var bomb = ModePrefab("Game/Bomb");
		if (bomb.GetComponent<Bomb>() == null)
		{
			bomb.AddComponent<MeshRenderer>();
			bomb.AddComponent<Bomb>();
		}

		var go = new GameObject("BombController");
		go.SetActive(false);
		ModeView(go, BombViewId);
		go.AddComponent<AudioSource>();
		go.AddComponent<BombView>();
		go.SetActive(true);
	}

	// A pitch of 80 x 140 m along z: red defends gate1 at -z, blue gate2 at +z.
	static void BuildFootball()
	{
		var ui = UIObject.instance;
		var go = new GameObject("Ball");
		go.SetActive(false);
		ModeView(go, BallViewId);
		go.AddComponent<Rigidbody>().mass = 50;
		go.AddComponent<BoxCollider>();
		var ball = go.AddComponent<BallView>();

		ball.whistle = Prefabs.Child(go, "Whistle").AddComponent<AudioSource>();
		ball.ballHit = Prefabs.Child(go, "BallHit").AddComponent<AudioSource>();
		ball.goal = Prefabs.Child(go, "Goal").AddComponent<AudioSource>();
		ball.missedGoal = Prefabs.Child(go, "MissedGoal").AddComponent<AudioSource>();
		ball.win = Prefabs.Child(ui.gameObject, "Win").AddComponent<AudioSource>();
		ball.win.gameObject.AddComponent<Animation>();

		ball.scoreAnimation = Prefabs.Child(ui.gameObject, "ScoreAnimation", false);
		ball.scoreAnimation.AddComponent<ScoreAnimation>().label = Prefabs.Child(ball.scoreAnimation, "Score").AddComponent<UILabel>();
		ball.hitBallButton = Prefabs.Child(ui.controller != null ? ui.controller : ui.gameObject, "HitBall", false);
		ball.hitBallButton.AddComponent<UIButton>().onClick.Add(new EventDelegate(ui, "HitBall"));
		ball.hitBallFill = Prefabs.Child(ball.hitBallButton, "Fill").AddComponent<UISprite>();
		ball.hitBallBackground = Prefabs.Child(ball.hitBallButton, "Background").AddComponent<UISprite>();

		ball.menu = ui.finishMenu;
		ball.playerList = ui.playerList;
		ball.controller = ui.controller;
		ball.waitingLabel = ui.waitingLabel;
		ball.disconnected = ui.disconnected;
		ball.uiLocals = ui.uiLabels;
		ball.uiComp = ui.uiComp;
		ball.arenaBounds = new BallView.ArenaBounds { xMin = -40, xMax = 40, yMin = 0.5f, yMax = 30, zMin = -70, zMax = 70 };

		ball.gate1 = FootballGate("GateRed", -70);
		ball.gate2 = FootballGate("GateBlue", 70);
		ball.spawn = ModePoint("BallSpawn", new Vector3(0, 1, 0), 0);
		ball.spawnRed = ModePoint("BallSpawnRed", new Vector3(0, 1, -10), 0);
		ball.spawnBlue = ModePoint("BallSpawnBlue", new Vector3(0, 1, 10), 0);
		ball.spawnRedWin = ModePoint("BallSpawnRedWin", new Vector3(0, 1, -50), 0);
		ball.spawnBlueWin = ModePoint("BallSpawnBlueWin", new Vector3(0, 1, 50), 0);
		ball.camRed = ModePoint("CamRed", new Vector3(0, 8, -30), 180);
		ball.camBlue = ModePoint("CamBlue", new Vector3(0, 8, 30), 0);
		go.SetActive(true);
	}

	// The labels the modes write: the finish panel's place, own result, best result and money (uiComp) under their
	// titles (uiLabels) with the x2 button, and the waiting label (its text and button while the drift waits for the
	// others).
	static void ResultPanel(UIObject ui)
	{
		ui.x2.transform.SetParent(ui.finishMenu.transform, false);
		ui.x2.SetActive(true);
		foreach (var comp in ui.uiComp)
		{
			comp.transform.SetParent(ui.finishMenu.transform, false);
			comp.SetActive(true);
			if (comp.GetComponent<UILabel>() == null) comp.AddComponent<UILabel>();
		}
		foreach (var title in ui.uiLabels)
		{
			title.transform.SetParent(ui.finishMenu.transform, false);
			if (title.GetComponent<UILabel>() == null) title.gameObject.AddComponent<UILabel>();
		}
		if (ui.waitingLabel.GetComponent<UILabel>() == null) ui.waitingLabel.AddComponent<UILabel>();
		if (ui.waitingLabel.GetComponent<UIButton>() == null) ui.waitingLabel.AddComponent<UIButton>();
	}

	// The asset LerpCar loads by that name, under the prefab holder (registered here unless already registered).
	static GameObject ModePrefab(string path)
	{
		var go = Resources.Load(path) as GameObject;
		if (go == null) Resources.Register(path, go = Prefabs.Child(Prefabs.Holder, path.Substring(path.LastIndexOf('/') + 1)));
		return go;
	}

	static PhotonView ModeView(GameObject go, int sceneViewId)
	{
		var view = go.AddComponent<PhotonView>();
		view.viewID = sceneViewId;
		return view;
	}

	static GameObject FootballGate(string name, float z)
	{
		var gate = new GameObject(name);
		gate.tag = "gate";
		gate.transform.position = new Vector3(0, 2, z);
		var box = gate.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(14, 4, 2);
		return gate;
	}

	static Transform ModePoint(string name, Vector3 position, float yaw)
	{
		var go = new GameObject(name);
		PlaceAt(go, position, yaw);
		return go.transform;
	}

	static void PlaceAt(GameObject go, Vector3 position, float yaw)
	{
		go.transform.position = position;
		go.transform.rotation = Quaternion.Euler(0, yaw, 0);
	}
}
