/*
 * Builds the networked controller object for the room's mode. Modes 4 and 5 get a FreeplayView
 * with its chat, coin and jerrycan children and a one-entry map config. Mode 7 gets a CarnageView
 * with rows of spawn points, pooled mines and barrels, a saw, a flamethrower, and sound and
 * particle templates. Any other mode gets nothing. Each controller is made inactive, given a fixed
 * PhotonView id, filled field by field, finished with Wire.Fill and handed to
 * MatchScene.AddModeObject for its mode.
 */
using System;
using UnityEngine;

// The view objects of free ride (mode 4: FreeplayView with its coin trigger and its own PhotonChat), cops and bandits
// (mode 5: the same view with the jerrycan) and carnage (mode 7: CarnageView with mines, barrels, saw and flame). They
// wait inactive until ModeController.Start turns on the room's mode, so the view's chat wakes after CarManager's and
// is PhotonChat.Instance. The weapons, roadblock and spikes prefabs are in MatchPrefabs.cs.
public static partial class MatchScene
{
	static partial void BuildFreeModes(int mode)
	{
		if (mode == 7) ResultPanel(UIObject.instance);
		FreeModes.Build(mode);
	}
}

public static class FreeModes
{
	/// <summary>
	/// Fixed view ids give the controller the same PhotonView on every client. They sit apart from
	/// MatchScene's quest and prop ids (80 to 85 and 90 to 92).
	/// </summary>
	public const int FreeplayViewId = 40, CarnageViewId = 70;
	/// <summary>
	/// The spawn counts size the rows that Spawns lays out. Mines and Barrels size the pooled
	/// arrays and the range of their Damager ids.
	/// </summary>
	public const int CoinSpawns = 6, MineSpawns = 10, BarrelSpawns = 8, SawSpawns = 3, FlameSpawns = 3, Mines = 6, Barrels = 5;

	public static void Build(int mode)
	{
		if (mode == 4 || mode == 5) Freeplay(mode);
		else if (mode == 7) Carnage();
	}

	static BoxCollider Box(GameObject go, bool trigger, string tag = null)
	{
		var box = go.AddComponent<BoxCollider>();
		box.isTrigger = trigger;
		if (tag != null) go.tag = tag;
		return box;
	}

	static AudioClip Clip(string name) => new AudioClip { name = name };

	// Held as an asset under the prefab holder: its scripts wake only in clones.
	static GameObject Asset(string name) => Prefabs.Child(Prefabs.Holder, name);

	/// <summary>
	/// Lays count children along x under a group called name, offset by integer division. For 6
	/// spawns at spacing 40 the x values are -120, -80, -40, 0, 40, 80, so an even row reaches one
	/// step further left. For 3 at spacing 30 they are -30, 0, 30. Each point also turns 30 degrees
	/// more about y than the one before.
	/// </summary>
	static Transform[] Spawns(GameObject parent, string name, int count, float spacing, float z)
	{
		var group = Prefabs.Child(parent, name, Vector3.zero);
		var spawns = new Transform[count];
		for (int i = 0; i < count; i++)
		{
			spawns[i] = Prefabs.Child(group, name + i, new Vector3((i - count / 2) * spacing, 0, z)).transform;
			spawns[i].localRotation = Quaternion.Euler(0, 30 * i, 0);
		}
		return spawns;
	}

	static void Freeplay(int mode)
	{
		var go = new GameObject("FreeplayController");
		// Components added to an inactive object do not wake until it is activated, so every field
		// below is set before FreeplayView and PhotonChat run.
		go.SetActive(false);
		go.AddComponent<PhotonView>().viewID = FreeplayViewId;
		go.AddComponent<AudioSource>();
		Box(go, true);
		var view = go.AddComponent<FreeplayView>();
		var chat = go.AddComponent<PhotonChat>();
		chat.originalChatCell = Prefabs.ChatRow;

		view.coin = Prefabs.Child(go, "Coin", Vector3.zero, false);
		view.jerrycan = Prefabs.Child(go, "Jerrycan", Vector3.zero, false);
		view.coinWaypoint = Prefabs.Child(go, "CoinWaypoint", Vector3.up * 3, false);
		view.jerrycanWaypoint = Prefabs.Child(go, "JerrycanWaypoint", Vector3.up * 3, false);
		view.coinDrop = Clip("coinDrop");
		view.policeSiren = Clip("policeSiren");
		view.maxfuel = 50;

		var map = new GameObject(mode == 4 ? "FreeRideMap" : "ChaseMap");
		view.spawns = Spawns(map, "Spawns", CoinSpawns, 40, 60);
		// The map id comes from the room's map property when that is an int; otherwise it falls
		// back to the mode, so mode 5 without an int property gives map 5.
		int mapId = PhotonNetwork.room.customProperties["map"] is int id ? id : mode;
		view.maps = new[] { new FreeplayView.MapConfig { mapID = mapId, modeID = mode, spawnGroup = view.spawns[0].parent,
			GO = new[] { Prefabs.Child(map, mode == 4 ? "CoinSigns" : "PoliceStations", Vector3.zero, false) } } };

		view.originalGridFragCell = Asset("GridFragCell");
		// Components go on the template itself, so each cloned cell already has its label, button
		// and name script.
		view.originalGridFragCell.AddComponent<UILabel>();
		view.originalGridNameCell = Asset("GridNameCell");
		view.originalGridNameCell.AddComponent<UILabel>();
		view.originalGridNameCell.AddComponent<UIButton>();
		view.originalGridNameCell.AddComponent<PlayerName>();
		Wire.Fill(view, go.transform);
		ChatPanel(UIObject.instance);

		MatchScene.AddModeObject(mode, go);
	}

	// The chat panel FreeplayView opens: the message grid, the players' grid, the input, its send button (wired with
	// the HUD) and the close button.
	static void ChatPanel(UIObject ui)
	{
		foreach (var part in new[] { ui.chatGrid, ui.gridFrags, ui.chatInput.gameObject, ui.sendButton.gameObject, ui.chatBox.gameObject })
		{
			part.transform.SetParent(ui.chatPanel.transform, false);
			part.SetActive(true);
		}
		// UIGrid is added only when missing, so a repeated build does not stack a second grid on
		// the players' grid.
		if (ui.gridFrags.GetComponent<UIGrid>() == null) ui.gridFrags.AddComponent<UIGrid>();
		Wire.Button(Prefabs.Child(ui.chatPanel, "Close"), ui, "CloseChat");
	}

	static void Carnage()
	{
		var go = new GameObject("CarnageController");
		go.SetActive(false);
		go.AddComponent<PhotonView>().viewID = CarnageViewId;
		var view = go.AddComponent<CarnageView>();
		var arena = new GameObject("CarnageArena");

		view.mineSpawns = Spawns(arena, "MineSpawn", MineSpawns, 12, 20);
		view.barrelSpawns = Spawns(arena, "BarrelSpawn", BarrelSpawns, 15, -20);
		view.sawSpawns = Spawns(arena, "SawSpawn", SawSpawns, 30, 40);
		view.flameSpawns = Spawns(arena, "FlameSpawn", FlameSpawns, 30, -40);
		view.mines = new GameObject[Mines];
		for (int i = 0; i < Mines; i++)
		{
			// Pooled mines and barrels are parked 50 units below the arena origin.
			view.mines[i] = Prefabs.Child(arena, "Mine" + i, new Vector3(0, -50, 0));
			Box(view.mines[i], true).size = new Vector3(2, 1, 2);
			var d = view.mines[i].AddComponent<Damager>();
			d.damagerType = Damager.DamagerType.mine;
			// Mines take Damager ids 1 to 6 and barrels 101 to 105, so the two kinds never share
			// an id. The saw and the flame jet keep their default id.
			d.damagerId = 1 + i;
		}
		view.barrels = new GameObject[Barrels];
		for (int i = 0; i < Barrels; i++)
		{
			view.barrels[i] = Prefabs.Child(arena, "Barrel" + i, new Vector3(0, -50, 0));
			Box(view.barrels[i], false, "barrel");
			view.barrels[i].AddComponent<Rigidbody>().mass = 50;
			var d = view.barrels[i].AddComponent<Damager>();
			d.damagerType = Damager.DamagerType.barrel;
			d.damagerId = 101 + i;
			d.radius = 7;
		}
		view.saw = Prefabs.Child(arena, "Saw", new Vector3(0, -50, 0));
		view.saw.AddComponent<Animation>();
		Box(view.saw, false);
		view.saw.AddComponent<Damager>().damagerType = Damager.DamagerType.saw;
		view.flame = Prefabs.Child(arena, "FlameThrower", new Vector3(0, -50, 0));
		view.flameMoved = Prefabs.Child(view.flame, "Rotor", Vector3.zero).transform;
		var jet = Prefabs.Child(view.flameMoved.gameObject, "Jet", new Vector3(0, 1, 4));
		// The 8-long box is centred 4 units ahead of the rotor, so it covers z 0 to 8 in the
		// rotor's space and turns with it.
		Box(jet, true).size = new Vector3(1, 1, 8);
		jet.AddComponent<Damager>().damagerType = Damager.DamagerType.flame;

		view.explosionSound = Clip("explosion");
		view.detectionSound = Clip("detection");
		view.rocketExplosionSound = Clip("rocketExplosion");
		view.enemyFragSound = Clip("enemyFrag");
		view.minigunHitSound = Clip("minigunHit");
		view.explosionParticle = new GameObject[3];
		view.normalExplosionParticle = new GameObject[3];
		for (int q = 0; q < 3; q++)
		{
			view.explosionParticle[q] = Asset("CarExplosion" + q);
			view.explosionParticle[q].AddComponent<ParticleSystem>();
			view.normalExplosionParticle[q] = Asset("Explosion" + q);
			view.normalExplosionParticle[q].AddComponent<ParticleSystem>();
		}
		view.mineExplosionParticle = Asset("MineExplosion");
		view.mineExplosionParticle.AddComponent<ParticleSystem>();
		view.carOnFireParticle = Asset("CarOnFire");
		view.carOnFireParticle.AddComponent<ParticleSystem>();
		view.bulletSparks = Asset("BulletSparks");
		view.bulletSparks.AddComponent<ParticleSystem>();
		Wire.Fill(view, go.transform);

		MatchScene.AddModeObject(7, go);
	}
}
