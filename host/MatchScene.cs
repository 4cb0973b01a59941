using System;
using UnityEngine;

// A match scene (a map's levelName): CarManager with CarSpawner and PhotonChat, UIObject, ModeController, the view
// objects of the room's mode, spawn points and the camera. Each mode's own objects are built in its own file.
public static partial class MatchScene
{
	public static void Build(string levelName)
	{
		int mode = PhotonNetwork.inRoom ? (int)PhotonNetwork.room.customProperties["mode"] : -1;
		BuildModeViews(mode);
		BuildFreeModes(mode);
		BuildMapProps(levelName, mode);
	}

	static partial void BuildModeViews(int mode);
	static partial void BuildFreeModes(int mode);
	static partial void BuildMapProps(string levelName, int mode);
}
