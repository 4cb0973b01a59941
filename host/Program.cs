using System;
using UnityEngine;
using UnityEngine.SceneManagement;

// The start: does the Unity player's part. Loads "Intro", builds each scene's objects when it loads (Scenes),
// runs the frame loop and prints what the game shows.
public static class Program
{
	public static int Main(string[] args)
	{
		Scenes.Install();
		SceneManager.LoadScene("Intro");
		for (int frame = 0; frame < 60 * 60 && !EngineHost.QuitRequested; frame++)
		{
			EngineHost.Step();
		}
		Console.WriteLine("Scene: " + SceneManager.GetActiveScene().name);
		return 0;
	}
}
