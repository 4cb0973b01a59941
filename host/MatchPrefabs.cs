/*
 * Builds the remaining match prefabs under the shared holder and registers most by name for
 * Resources.Load. DecorateCar runs once for each car while Car builds it. RegisterMore runs after
 * every car is registered, so it can revisit each one to hand it the spikes prefab.
 */
using System;
using UnityEngine;

// The match's prefabs: crown, bomb, minigun, rocket launcher, roadblock, the chat row, and each car's spikes,
// police flash and carnage parts.
public static partial class Prefabs
{
	public static GameObject ChatRow;
	public static GameObject Spikes;

	static partial void RegisterMore()
	{
		ChatRow = Child(Holder, "ChatRow");
		ChatRow.AddComponent<UILabel>();

		Resources.Register("Game/Crown", Child(Holder, "Crown"));
		Resources.Register("Game/Bomb", Child(Holder, "Bomb"));
		Resources.Register("Minigun", WeaponPrefab("Minigun", true));
		Resources.Register("Rocketlauncher", WeaponPrefab("Rocketlauncher", false));

		var block = Child(Holder, "Block");
		block.AddComponent<PhotonView>();
		Wire.Fill(block.AddComponent<Block>(), block.transform);
		block.AddComponent<BoxCollider>();
		Resources.Register("Block", block);

		Spikes = Child(Holder, "Spikes");
		Spikes.AddComponent<BoxCollider>().isTrigger = true;
		Spikes.AddComponent<Spikes>();
		// When RegisterAll first runs, each car is decorated before Spikes exists. This loop looks
		// up each car by its registered name and gives it the finished prefab.
		foreach (string car in CarSpawner.carPrefabs) Resources.Load<GameObject>(car).GetComponent<LerpCar>().spikes = Spikes;
	}

	static GameObject WeaponPrefab(string name, bool minigun)
	{
		var go = Child(Holder, name);
		var weapon = go.AddComponent<Weapon>();
		weapon.isMinigun = minigun;
		Wire.Fill(weapon, go.transform);
		// Wire.Fill must leave movingPart set, since it is used straight away. Only the rocket
		// launcher's moving part gets a ColliderRocket linked back to its weapon.
		weapon.movingPart.SetActive(true);
		if (!minigun) weapon.movingPart.AddComponent<ColliderRocket>().weapon = weapon;
		return go;
	}

	static partial void DecorateCar(GameObject car, int index)
	{
		var lerp = car.GetComponent<LerpCar>();
		lerp.spikes = Spikes;
		lerp.policeFlash = Child(car, "policeFlash").AddComponent<Animation>();
		// A car's size: 1.8 wide, 1.4 high, 4.4 long.
		var size = new Vector3(1.8f, 1.4f, 4.4f);
		((BoxCollider)lerp.trigger).size = size;
		((BoxCollider)lerp.triggerChase).size = size;
		// The casts hold because Car builds trigger, triggerChase and every collider as
		// BoxCollider. All of them share one car-sized box.
		foreach (var c in lerp.colliders) ((BoxCollider)c).size = size;
		lerp.trigger.isTrigger = true;
		lerp.trigger.gameObject.tag = "carBody";
		lerp.trigger.gameObject.AddComponent<ColliderDetector>().photonView = car.GetComponent<PhotonView>();
		lerp.triggerChase.isTrigger = true;
		lerp.triggerChase.gameObject.tag = "chaseCollider";
		lerp.triggerChase.gameObject.AddComponent<ColliderChase>();
		foreach (var c in lerp.colliders) c.gameObject.tag = "Car";
		car.tag = "Car";
		lerp.trigger.gameObject.layer = 17;
	}
}
