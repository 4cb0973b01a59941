using System;
using UnityEngine;
using UnityEngine.SceneManagement;

// The start: does the Unity player's part. Loads "Intro", builds each scene's objects when it loads (Scenes),
// runs the frame loop and prints what the game shows: the progress label while loading, then the signed-in
// player's name, money and gems from the Garage menu.
public static class Program
{
	const int MaxFrames = 60 * 60;

	public static int Main(string[] args)
	{
		Scenes.Install();
		SceneManager.LoadScene("Intro");
		string shown = null;
		int loadedAt = -1;
		for (int frame = 0; frame < MaxFrames && !EngineHost.QuitRequested; frame++)
		{
			EngineHost.Step();
			var intro = UnityEngine.Object.FindObjectOfType(typeof(Intro)) as Intro;
			if (intro != null && !string.IsNullOrEmpty(intro.progressLabel.text) && intro.progressLabel.text != shown)
			{
				shown = intro.progressLabel.text;
				Console.WriteLine("Loading: " + shown);
			}
			var menu = UnityEngine.Object.FindObjectOfType(typeof(Menu)) as Menu;
			if (loadedAt < 0 && SceneManager.GetActiveScene().name == "Garage" && menu != null
				&& !string.IsNullOrEmpty(menu.moneyCount.text) && !string.IsNullOrEmpty(menu.GetComponent<PhotonMenu>().chooseNameLabel.text))
			{
				loadedAt = frame;
			}
			// The menu's own profile requests answer on the next frames: show the menu once they have landed.
			if (loadedAt >= 0 && frame >= loadedAt + 60)
			{
				Console.WriteLine("Player: " + menu.GetComponent<PhotonMenu>().chooseNameLabel.text);
				Console.WriteLine("Money: " + menu.moneyCount.text);
				Console.WriteLine("Gems: " + menu.gemCount.text);
				return 0;
			}
		}
		Console.WriteLine("Stopped in scene " + SceneManager.GetActiveScene().name + (EngineHost.QuitRequested ? " (quit)" : ""));
		return 1;
	}
}
