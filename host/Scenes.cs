using System;
using UnityEngine;
using UnityEngine.SceneManagement;

// Builds the objects a Unity scene would hold, with the inspector values the scripts read.
public static class Scenes
{
	public static void Install()
	{
		SceneManager.sceneLoaded += (scene, mode) => Build(scene.name);
	}

	public static void Build(string name)
	{
		Console.WriteLine("Scene " + name + " has no scripts in the build yet.");
	}
}
