using System;
using UnityEngine;
using UnityEngine.SceneManagement;

// Builds the objects a Unity scene would hold, with the inspector values the scripts read, when the game loads it.
public static class Scenes
{
	// Registers the prefabs and builds each scene as it loads. Call after EngineHost.Reset.
	public static void Install()
	{
		Prefabs.RegisterAll();
		foreach (string level in GarageScene.Levels) SceneManager.sceneNames.Add(level);
		SceneManager.sceneLoaded += (scene, mode) => Build(scene.name);
	}

	public static void Build(string name)
	{
		if (name == "Intro") IntroScene.Build();
		else if (name == "Garage") GarageScene.Build();
		else MatchScene.Build(name);
	}
}
