/*
 * Builds everything on a match map that does not belong to its mode. Every map gets a random-music
 * object; the quest map also gets the junk quest, the pit quest and the scattered props. The quest
 * prefabs are made once under the prefab holder and registered with Resources, so later builds
 * find CarBox and skip that step. Networked objects are mostly created inactive, given a fixed
 * PhotonView id and their fields, then switched on, so their scripts wake fully set up.
 */
using System;
using UnityEngine;

// What a map holds besides its mode: music on every map; on the free-ride map (City) the junk quest (shredder and
// the RV trigger), the pit quest (cart, gate, scanner boxes and points, hidden track, artefact) and the props
// (catapult and darts, crane with its magnet, train, impulse ball, toilet, piston, tree lights, terrain copy,
// sputnik). The quests' prefabs (CarBox, BreakingBadRV, Belaz) are registered under Prefabs.Holder on the first build.
public static partial class MatchScene
{
	public const string QuestMap = "City";
	/// <summary>
	/// Fixed view ids: 80 is the junk quest and 81 the pit quest, with 82 its cart and 83 to 85 its
	/// boxes. Catapult, crane and train take 90 to 92.
	/// </summary>
	public const int JunkQuestViewId = 80, XraysystemViewId = 81, PropsViewId = 90;

	static partial void BuildMapProps(string levelName, int mode)
	{
		BuildMusic();
		// Maps other than the quest map stop here with music only.
		if (levelName != QuestMap) return;
		// Loading CarBox tells whether the quest prefabs are already registered, so a second build
		// of the map does not register them again.
		if (Resources.Load("CarBox") == null) RegisterQuestPrefabs();
		BuildJunkQuest();
		BuildPitQuest();
		BuildProps();
	}

	/// <summary>
	/// Obj defaults to a root object that starts active. The quest builders pass false so they can
	/// add components before waking them.
	/// </summary>
	static GameObject Obj(string name, Vector3 position, GameObject parent = null, bool active = true) => Prefabs.Child(parent, name, position, active);

	static BoxCollider Trigger(string name, Vector3 position, GameObject parent = null)
	{
		var c = Obj(name, position, parent).AddComponent<BoxCollider>();
		c.isTrigger = true;
		return c;
	}

	static void BuildMusic()
	{
		var go = Obj("Music", Vector3.zero);
		go.AddComponent<AudioSource>();
		var music = go.AddComponent<MusicRandom>();
		music.tracks = new AudioClip[3];
		for (int i = 0; i < music.tracks.Length; i++) music.tracks[i] = new AudioClip { name = "Track" + i };
	}

	// ---- prefabs ----

	static void RegisterQuestPrefabs()
	{
		var box = Prefabs.Child(Prefabs.Holder, "CarBox");
		box.AddComponent<Rigidbody>().mass = 1000;
		var view = box.AddComponent<PhotonView>();
		// CarBoxView is the observed component of the box's own PhotonView, so that view carries
		// the box's synced state.
		view.ObservedComponents.Add(box.AddComponent<CarBoxView>());
		var crate = box.AddComponent<CarBox>();
		crate.carBoxes = new GameObject[3];
		for (int i = 0; i < crate.carBoxes.Length; i++) crate.carBoxes[i] = Prefabs.Child(box, "crate" + i, false);
		Resources.Register("CarBox", box);

		Resources.Register("BreakingBadRV", Prefabs.Car("BreakingBadRV", "breakingbadskin", 0));
		Resources.Register("Belaz", Belaz());
	}

	// The truck drives by its BelazEngine; it also holds the idle car parts CarSpawner reads of the player's car
	// (CarDynamics, Axles with wheels, Drivetrain, the three control schemes).
	static GameObject Belaz()
	{
		var truck = Prefabs.Child(Prefabs.Holder, "Belaz");
		truck.AddComponent<Rigidbody>().mass = 30000;
		var view = truck.AddComponent<PhotonView>();
		var engine = truck.AddComponent<BelazEngine>();
		view.ObservedComponents.Add(engine);
		// Makes six colliders of radius 1.4: a front pair at z 3 and two rear pairs at z -2 and
		// -4, each 2 units either side of the centre. Only four wheel transforms follow: the front
		// pair and the first rear pair.
		WheelCollider WheelAt(string name, float x, float z)
		{
			var wc = Prefabs.Child(truck, name).AddComponent<WheelCollider>();
			wc.transform.localPosition = new Vector3(x, 0, z);
			wc.radius = 1.4f;
			return wc;
		}
		engine.flWheelCollider = WheelAt("flCollider", -2, 3);
		engine.frWheelCollider = WheelAt("frCollider", 2, 3);
		engine.rlWheelCollider = WheelAt("rlCollider", -2, -2);
		engine.rl2WheelCollider = WheelAt("rl2Collider", -2, -4);
		engine.rrWheelCollider = WheelAt("rrCollider", 2, -2);
		engine.rr2WheelCollider = WheelAt("rr2Collider", 2, -4);
		engine.flWheel = Prefabs.Child(truck, "flWheel").transform;
		engine.frWheel = Prefabs.Child(truck, "frWheel").transform;
		engine.rlWheel = Prefabs.Child(truck, "rlWheel").transform;
		engine.rrWheel = Prefabs.Child(truck, "rrWheel").transform;
		// Torque falls from full at 0, to 0.8 at 1, to nothing at 1.5 on the curve's input.
		engine.engineTorqueCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0.8f), new Keyframe(1.5f, 0));

		truck.AddComponent<CarDynamics>();
		var axles = truck.AddComponent<Axles>();
		// Each axle gets its own wheelL and wheelR children, so the truck holds four such objects
		// with two names between them.
		foreach (var axle in new[] { axles.frontAxle, axles.rearAxle })
		{
			axle.leftWheel = Prefabs.Child(truck, "wheelL").AddComponent<Wheel>();
			axle.rightWheel = Prefabs.Child(truck, "wheelR").AddComponent<Wheel>();
		}
		truck.AddComponent<Drivetrain>();
		truck.AddComponent<WheelCarController>();
		truck.AddComponent<MobileCarController>();
		truck.AddComponent<MobileArrowCarController>();
		return truck;
	}

	// ---- junk quest ----

	static void BuildJunkQuest()
	{
		var go = Obj("JunkQuest", new Vector3(-200, 0, 300), null, false);
		go.AddComponent<PhotonView>().viewID = JunkQuestViewId;
		go.AddComponent<AudioSource>();
		var quest = go.AddComponent<JunkQuest>();
		// Children sit relative to the quest at (-200, 0, 300): the box spawn 5 up and 20 ahead,
		// the RV trigger 20 behind.
		quest.carBoxSpawn = Obj("CarBoxSpawn", new Vector3(0, 5, 20), go).transform;
		quest.bbtrigger = Trigger("BreakingBadTrigger", new Vector3(0, 0, -20), go).gameObject;
		quest.bbtrigger.AddComponent<BreakingBadTrigger>();
		go.SetActive(true);

		// The shredder is a root trigger 40 units past the quest origin, with an inactive texture
		// object for its fatality.
		var shredder = Trigger("Shredder", new Vector3(-200, 0, 340)).gameObject.AddComponent<Shredder>();
		shredder.fatality = Obj("Fatality", Vector3.zero, null, false);
		shredder.fatality.AddComponent<UITexture>();
	}

	// ---- pit quest ----

	static void BuildPitQuest()
	{
		var go = Obj("Xraysystem", new Vector3(400, 0, 400), null, false);
		go.AddComponent<PhotonView>().viewID = XraysystemViewId;
		var system = go.AddComponent<Xraysystem>();

		system.gates = Obj("Gates", new Vector3(40, 0, 0), go);
		Obj("Gate", Vector3.zero, system.gates).AddComponent<BoxCollider>().tag = "gate";

		// The cart stays inactive until its view id and Telejka fields are set. Its sound and
		// sparks are separate objects 40 units along x from the system, where the gates stand, not
		// children of the cart.
		var cart = Obj("Telejka", Vector3.zero, go, false);
		cart.AddComponent<Rigidbody>().mass = 500;
		cart.AddComponent<PhotonView>().viewID = XraysystemViewId + 1;
		var telejka = cart.AddComponent<Telejka>();
		telejka.audio = Obj("TelejkaSound", new Vector3(40, 0, 0), go).AddComponent<AudioSource>();
		telejka.particle = Obj("TelejkaSparks", new Vector3(40, 0, 0), go).AddComponent<ParticleSystem>();
		cart.SetActive(true);
		system.telejka = cart;

		system.xrayboxes = new Xraybox[3];
		system.xraypoints = new Xraypoint[3];
		for (int i = 0; i < 3; i++)
		{
			var box = Obj("Xraybox" + i, new Vector3(-60, 0, 30 * i), go, false);
			box.AddComponent<Rigidbody>().mass = 200;
			// Boxes take ids 83, 84 and 85 and stand 30 apart along z at x -60. Their matching
			// points stand 60 apart at x 150.
			box.AddComponent<PhotonView>().viewID = XraysystemViewId + 2 + i;
			box.AddComponent<AudioSource>();
			var xraybox = box.AddComponent<Xraybox>();
			xraybox.red = Obj("red", Vector3.zero, box);
			xraybox.green = Obj("green", Vector3.zero, box, false);
			box.SetActive(true);
			system.xrayboxes[i] = xraybox;
			system.xraypoints[i] = Obj("Xraypoint" + i, new Vector3(150, 0, 60 * i), go).AddComponent<Xraypoint>();
		}

		system.arenaLid = Obj("ArenaLid", new Vector3(300, 10, 0), go);
		system.invisibleTrack = Obj("InvisibleTrack", new Vector3(300, 0, 0), go, false);
		system.artefactLid = Obj("ArtefactLid", new Vector3(400, 5, 0), go);
		system.artefact = Trigger("Artefact", new Vector3(400, 0, 0), go).gameObject;
		system.artefact.AddComponent<Artefact>();
		system.artefact.SetActive(false);
		system.belazSpawn = Obj("BelazSpawn", new Vector3(420, 2, 0), go).transform;
		// Switching the root on wakes Xraysystem together with every child still left active.
		go.SetActive(true);
	}

	// ---- props ----

	static void BuildProps()
	{
		var arm = Obj("Catapult", new Vector3(100, 0, -300), null, false);
		// Tilted 10 degrees about x (350 degrees), so the platform sits 1 up and 4 along the
		// tilted z.
		arm.transform.rotation = Quaternion.Euler(350, 0, 0);
		arm.AddComponent<Rigidbody>().mass = 5000;
		arm.AddComponent<PhotonView>().viewID = PropsViewId;
		arm.AddComponent<AudioSource>();
		var catapult = arm.AddComponent<Catapult>();
		catapult.platform = Obj("Platform", new Vector3(0, 1, 4), arm).transform;
		arm.SetActive(true);
		// The darts trigger stands 10 units beyond the catapult in world z. It holds a reference
		// to the catapult and a strength of 3.
		var darts = Trigger("DartsTrigger", new Vector3(100, 0, -290)).gameObject.AddComponent<DartsTrigger>();
		darts.strength = 3;
		darts.catapult = catapult;

		var crane = Obj("Crane", new Vector3(-100, 0, -300), null, false);
		crane.AddComponent<PhotonView>().viewID = PropsViewId + 1;
		crane.AddComponent<Animator>().Play("Crane");
		crane.AddComponent<Crane>();
		crane.SetActive(true);
		// The crane's animation switches its magnet on (Magnet.active) while it swings over the road.
		Obj("Magnet", new Vector3(0, 12, 15), crane).AddComponent<Magnet>();

		var train = Obj("Train", new Vector3(-450, 100, -192), null, false);
		train.tag = "Train";
		var rails = train.AddComponent<Rigidbody>();
		rails.useGravity = false;
		rails.mass = 100000;
		train.AddComponent<PhotonView>().viewID = PropsViewId + 2;
		var engine = train.AddComponent<Train>();
		engine.horn = Obj("Horn", Vector3.zero, train).AddComponent<AudioSource>();
		train.SetActive(true);

		var ball = Obj("ImpulseBall", new Vector3(0, 1, -200));
		ball.AddComponent<Rigidbody>().mass = 100;
		ball.AddComponent<BoxCollider>();
		var impulse = ball.AddComponent<AddImpulse>();
		impulse.horizontalImpulse = 2;
		impulse.verticalImpulse = 1;

		var toilet = Obj("Toilet", new Vector3(50, 0, -200));
		toilet.AddComponent<BoxCollider>();
		toilet.AddComponent<AudioSource>();
		toilet.AddComponent<ToiletSound>();

		var piston = Obj("Piston", new Vector3(-50, 2, -200)).AddComponent<PistonLookAt>();
		// The piston looks at a rod 4 units higher and 4 further along z.
		piston.target = Obj("PistonRod", new Vector3(-50, 6, -196)).transform;

		var tree = Obj("Tree", new Vector3(0, 0, 0), null, false);
		var blink = tree.AddComponent<TreeBlink>();
		LensFlare[] Flares(int group)
		{
			var flares = new LensFlare[2];
			// Group g puts two flares at x 0 and 1 at height 2 + g, so groups 1 to 4 sit at
			// heights 3 to 6.
			for (int i = 0; i < flares.Length; i++) flares[i] = Obj("Flare" + group + "_" + i, new Vector3(i, 2 + group, 0), tree).AddComponent<LensFlare>();
			return flares;
		}
		blink.flares1 = Flares(1);
		blink.flares2 = Flares(2);
		blink.flares3 = Flares(3);
		blink.flares4 = Flares(4);
		tree.SetActive(true);

		// The ground's two splat layers are copied onto the even layers of the road terrain's three.
		var ground = Obj("Terrain", Vector3.zero).AddComponent<Terrain>();
		ground.terrainData = new TerrainData(4, 4, 2);
		var splat = new float[4, 4, 2];
		for (int y = 0; y < 4; y++)
			for (int x = 0; x < 4; x++)
			{
				// Along each row the two layers split the weight by column: x 0 gives 0 and 1, x 3
				// gives 0.75 and 0.25, always summing to 1.
				splat[y, x, 0] = x / 4f;
				splat[y, x, 1] = 1 - x / 4f;
			}
		ground.terrainData.SetAlphamaps(0, 0, splat);
		var copy = Obj("TerrainCopy", Vector3.zero, null, false);
		var road = copy.AddComponent<Terrain>();
		road.terrainData = new TerrainData(4, 4, 3);
		var grap = copy.AddComponent<Grap>();
		// ter is the source terrain and myTer the road terrain Grap copies onto. Both are set
		// before the copy is switched on.
		grap.ter = ground;
		grap.myTer = road;
		copy.SetActive(true);

		var sputnik = Obj("Sputnik", new Vector3(250, 0, -250));
		sputnik.AddComponent<BoxCollider>();
		sputnik.AddComponent<SputnikCollider>();
	}
}
