/*
 * Builds each car prefab in code and registers it under its car name, then hands over to
 * RegisterMore for the other match prefabs. Everything sits under one inactive holder kept across
 * scene loads, so the prefabs' scripts stay asleep and only their clones run. Car assembles a car
 * in a fixed order: body and network view, skins with plates, drivetrain and axles, the controller
 * scripts, then LerpCar's parts. DecorateCar comes last and relies on those parts.
 */
using System;
using UnityEngine;

// The prefabs that the game loads by name (Resources): every car of CarSpawner.carPrefabs with its skins, network
// view, replica, the three control schemes, the car physics parts and the blob shadow. They are kept under an
// inactive holder, as assets outside the scene: their scripts wake only in the clones.
public static partial class Prefabs
{
	/// <summary>
	/// The inactive root of all prefabs, created by RegisterAll, which must run before Car builds
	/// anything under it.
	/// </summary>
	public static GameObject Holder;
	// The skin prefix of each car, in the order of CarSpawner.carPrefabs (as many skins as GarageScene.SkinPrices).
	public static readonly string[] SkinPrefixes = { "vaz2106skin", "ladaprioraskin", "gaz21skin", "moskvichskin", "vaz2114skin", "niva2121skin", "ladavestaskin", "vaz2107skin", "gaz24skin", "vaz2104skin", "vaz21099skin", "vaz2101skin", "vaz1111skin", "vaz2110skin", "vaz2112skin", "marussiaskin", "gaz3102skin" };

	public static void RegisterAll()
	{
		Holder = new GameObject("Prefabs");
		Holder.SetActive(false);
		UnityEngine.Object.DontDestroyOnLoad(Holder);
		// SkinPrefixes is read by the same index as carPrefabs, so it needs at least as many
		// entries or this loop throws.
		for (int i = 0; i < CarSpawner.carPrefabs.Length; i++)
		{
			Resources.Register(CarSpawner.carPrefabs[i], Car(CarSpawner.carPrefabs[i], SkinPrefixes[i], i));
		}
		RegisterMore();
	}

	static partial void RegisterMore();

	public static GameObject Child(GameObject parent, string name, bool active = true) => Child(parent, name, Vector3.zero, active);

	public static GameObject Child(GameObject parent, string name, Vector3 localPosition, bool active = true)
	{
		var go = new GameObject(name);
		// A null parent leaves the object at the scene root. An active child under the inactive
		// holder still stays inactive in the hierarchy.
		if (parent != null) go.transform.SetParent(parent.transform, false);
		go.transform.localPosition = localPosition;
		go.SetActive(active);
		return go;
	}

	public static GameObject Car(string name, string skinPrefix, int index)
	{
		var car = Child(Holder, name);
		var body = car.AddComponent<Rigidbody>();
		body.mass = 1200;
		var view = car.AddComponent<PhotonView>();

		var skin = car.AddComponent<CarSkin>();
		skin.obscuredSkinPrefix = skinPrefix;
		// The car's index doubles as its selected skin. The car at index 2 gets "2", and its skin
		// count comes from GarageScene.SkinPrices[2].
		skin.obscuredSelectedSkin = index.ToString();
		var chassis = Child(car, "chassis");
		skin.body = Child(chassis, "body");
		skin.carInfo = new float[] { 12.5f, 9.8f, 160, 4, 5, 6, 7 };
		skin.skins = new CarSkin.Skin[GarageScene.SkinPrices[index].Length];
		for (int s = 0; s < skin.skins.Length; s++)
		{
			// Each skin gets its own plates object with four TextMesh plates: the two plain plates
			// hidden and the two registration plates shown. It also gets one hidden skin object
			// under the body for the skin to enable.
			var plates = Child(car, "plates" + s).AddComponent<Plates>();
			plates.plateF = Child(plates.gameObject, "plateF", false);
			plates.plateF.AddComponent<TextMesh>();
			plates.plateFReg = Child(plates.gameObject, "plateFReg");
			plates.plateFReg.AddComponent<TextMesh>();
			plates.plateR = Child(plates.gameObject, "plateR", false);
			plates.plateR.AddComponent<TextMesh>();
			plates.plateRReg = Child(plates.gameObject, "plateRReg");
			plates.plateRReg.AddComponent<TextMesh>();
			skin.skins[s] = new CarSkin.Skin
			{
				objectsToEnable = new[] { Child(skin.body, "skin" + s, false) },
				objectSpawnName = new string[0],
				objectMaterialName = new string[0],
				plates = plates,
				minClearance = -0.1f,
				maxClearance = 0.1f,
				clearance = 0
			};
		}

		var drivetrain = car.AddComponent<Drivetrain>();
		drivetrain.maxPower = 150;
		drivetrain.maxTorque = 200;
		drivetrain.maxGear = 5;
		var axles = car.AddComponent<Axles>();
		// This writes into axles.frontAxle and rearAxle, so adding Axles must already create them.
		// Both axles get the same settings and a fresh wheel pair named wheelL and wheelR.
		foreach (var axle in new[] { axles.frontAxle, axles.rearAxle })
		{
			axle.leftWheel = Child(car, "wheelL").AddComponent<Wheel>();
			axle.rightWheel = Child(car, "wheelR").AddComponent<Wheel>();
			axle.brakeFrictionTorque = 1500;
			axle.handbrakeFrictionTorque = 1000;
			axle.maxSteeringAngle = 33;
		}
		car.AddComponent<CarDynamics>();
		AddTuning(car, chassis, name);

		var lerp = car.AddComponent<LerpCar>();
		car.AddComponent<PhotonCarConroller>();
		// The wheel sprite and camera of its own; CarSpawner hands the player's car the HUD's instead.
		var wheel = car.AddComponent<WheelCarController>();
		wheel.wheelButton = Child(car, "wheelSprite").AddComponent<SpriteRenderer>();
		wheel.wheelButton.enabled = false;
		wheel.cam = Child(car, "wheelCamera").AddComponent<Camera>();
		wheel.cam.enabled = false;
		car.AddComponent<MobileCarController>();
		car.AddComponent<MobileArrowCarController>();
		// LerpCar is the component the PhotonView observes, so it is what this car streams over
		// the network.
		view.ObservedComponents.Add(lerp);

		// The name label and player line sit under the holder, not the car, so each car adds its
		// own same-named pair there.
		var label = Child(Holder, "PlayerNameLabel");
		label.AddComponent<TextMesh>();
		lerp.playerNameLabel = label;
		var line = Child(Holder, "PlayerLine").AddComponent<PlayerLine>();
		line.pivot = Child(line.gameObject, "pivot");
		line.wanted = Child(line.gameObject, "wanted", false);
		line.line = Child(line.pivot, "line").transform;
		line.line.gameObject.AddComponent<SpriteRenderer>();
		lerp.playerLine = line.gameObject;
		lerp.trigger = Child(car, "trigger").AddComponent<BoxCollider>();
		lerp.triggerChase = Child(car, "triggerChase").AddComponent<BoxCollider>();
		lerp.colliders = new Collider[] { Child(car, "collider").AddComponent<BoxCollider>() };
		lerp.myCrown = Child(car, "crown", false);
		lerp.myBomb = Child(car, "bomb", false);
		lerp.minigunPos = Child(car, "minigunPos").transform;
		lerp.flame = Child(car, "flame").AddComponent<ParticleEmitter>();
		lerp.flame2 = Child(car, "flame2").AddComponent<ParticleEmitter>();
		lerp.camera = new[] { Child(car, "camera0").transform, Child(car, "camera1").transform };
		Child(car, "BlobShadow").AddComponent<BlobShadowController>();
		// This runs last because it sizes and tags the trigger, triggerChase and colliders made
		// just above.
		DecorateCar(car, index);
		return car;
	}

	static partial void DecorateCar(GameObject car, int index);
}
