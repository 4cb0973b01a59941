using AppodealAds.Unity.Api;
using CodeStage.AntiCheat.ObscuredTypes;
using ExitGames.Client.Photon;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;

// Puts a test into a match the way the game gets there: the prefs Intro seeds, the PlayFab login, the Photon
// connection, a room with "map"/"mode" as Menu.CreateNewRoom makes it (or a room of others that the player
// joins), the player's properties as PhotonConnectManager.OnJoinedRoom publishes them, the start place as its
// TryStartMatch counts it, then the map's scene, stepped until CarSpawner has spawned the own car and its
// LerpCar has started.
public static class MatchSetup
{
	public class Match
	{
		public int Mode;
		public GameObject Car;           // the own car (CarSpawner.instance.clone)
		public LerpCar Lerp;
		public CarSpawner Spawner;
		public UIObject UI;
		public ModeController Modes;
		public PhotonPlayer[] Remotes;   // the other players in the room, in ID order
		public string PlayFabId;         // the own (logged-in) PlayFab account
	}

	static int remoteViews;

	// mode: room "mode" (0..7). map: room "map"; -1 = the Garage's map of that mode (GarageScene: mapID = mode).
	// remotePlayers: other players in the room. master true: the player creates the room (ID 1, start place 0)
	// and the others join after; false: the others' room exists first (IDs 1..n, Player1 is master) and the
	// player joins it last (start place n). Each remote player has the properties a joining player publishes
	// (turbo false, skin 0, ping 50, engine/brake/handle 0) and as userId the PlayFabId of its own account
	// (device "remote<ID>", display name "Player<ID>").
	// Prefs set before the call (selectedCar, upravlenie, turbo, ...) are kept.
	public static Match Enter(int mode, int map = -1, int remotePlayers = 0, bool master = true)
	{
		if (!Prefabs.Holder) Scenes.Install();
		SeedIntroPrefs();
		LogIn();

		PhotonNetwork.playerName = ObscuredPrefs.GetString("playerName");
		PhotonNetwork.AuthValues = new AuthenticationValues { UserId = ObscuredPrefs.GetString("PlayFabId") };
		PhotonNetwork.ConnectUsingSettings("2.5");
		for (int i = 0; i < 5 && !PhotonNetwork.insideLobby; i++) EngineHost.Step();

		var props = new Hashtable();
		props["map"] = map < 0 ? mode : map;
		props["mode"] = mode;
		var remotes = new PhotonPlayer[remotePlayers];
		if (master)
		{
			PhotonNetwork.player.SetTeam(PunTeams.Team.none);
			PhotonNetwork.player.SetScore(0);
			PhotonNetwork.CreateRoom("Room" + mode, new RoomOptions { MaxPlayers = (byte)(remotePlayers + 1), IsOpen = true, IsVisible = true, PublishUserId = true, customRoomProperties = props, customRoomPropertiesForLobby = new[] { "map", "mode" } }, null);
			for (int i = 0; i < 5 && !PhotonNetwork.inRoom; i++) EngineHost.Step();
			for (int i = 0; i < remotePlayers; i++) remotes[i] = PhotonServer.AddPlayer("Player" + (i + 2), RemoteAccount(i + 2), RemoteProps());
		}
		else
		{
			var ids = new string[remotePlayers];
			for (int i = 0; i < remotePlayers; i++) ids[i] = RemoteAccount(i + 1);
			PhotonServer.OpenRoom("Room" + mode, remotePlayers + 1, props, remotePlayers, userIds: ids,
				playerProperties: System.Array.ConvertAll(ids, id => RemoteProps()));
			PhotonNetwork.JoinRoom("Room" + mode);
			for (int i = 0; i < 5 && !PhotonNetwork.inRoom; i++) EngineHost.Step();
			for (int i = 0; i < remotePlayers; i++) remotes[i] = PhotonNetwork.room.players.Find(p => p.ID == i + 1);
		}
		PhotonConnectManager.PublishCar();
		int place = 0;
		foreach (PhotonPlayer p in PhotonNetwork.playerList)
			if (p.ID < PhotonNetwork.player.ID) place++;
		ObscuredPrefs.SetInt("startPlace", place);

		SceneManager.LoadScene(GarageScene.Levels[mode]);
		for (int i = 0; i < 10 && (!CarSpawner.instance || !CarSpawner.instance.clone); i++) EngineHost.Step();
		EngineHost.Step();
		var car = CarSpawner.instance.clone;
		return new Match
		{
			Mode = mode, Car = car, Lerp = car.GetComponent<LerpCar>(), Spawner = CarSpawner.instance, UI = UIObject.instance,
			Modes = ModeController.instance, Remotes = remotes, PlayFabId = ObscuredPrefs.GetString("PlayFabId")
		};
	}

	// A car of a remote player, as its PhotonNetwork.Instantiate arrives here: the prefab cloned with a view owned
	// by that player. Its LerpCar starts on the next Step.
	public static LerpCar RemoteCar(PhotonPlayer owner, int car = 0, Vector3 position = default)
	{
		var clone = Object.Instantiate(Resources.Load<GameObject>(CarSpawner.carPrefabs[car]), position, Quaternion.identity);
		var view = clone.GetComponent<PhotonView>();
		view.viewID = owner.ID * PhotonView.MAX_VIEW_IDS + 500 + ++remoteViews;
		view.ownerId = owner.ID;
		return clone.GetComponent<LerpCar>();
	}

	// The PlayFab account of remote player ID n: device "remote<n>", display name "Player<n>".
	static string RemoteAccount(int id)
	{
		return PlayFabTitle.AddAccount("remote" + id, "Player" + id);
	}

	static Hashtable RemoteProps()
	{
		return new Hashtable { { "turbo", false }, { "skin", 0 }, { "ping", 50 }, { "engine", 0 }, { "brake", 0 }, { "handle", 0 } };
	}

	// What Intro.Start seeds on a first start, and the analytics object the Intro scene keeps.
	static void SeedIntroPrefs()
	{
		if (!ObscuredPrefs.HasKey("udid")) ObscuredPrefs.SetString("udid", SystemInfo.deviceUniqueIdentifier);
		if (!ObscuredPrefs.GetBool("fp"))
		{
			ObscuredPrefs.SetInt("rcount", 0);
			ObscuredPrefs.SetBool("fp", true);
			ObscuredPrefs.SetBool("vaz2106skin0", true);
			if (!ObscuredPrefs.HasKey("selectedCar")) ObscuredPrefs.SetInt("selectedCar", 0);
			if (!ObscuredPrefs.HasKey("upravlenie")) ObscuredPrefs.SetInt("upravlenie", 1);
			ObscuredPrefs.SetInt("quality", 1);
			if (!ObscuredPrefs.HasKey("turbo")) ObscuredPrefs.SetBool("turbo", false);
		}
		if (!ObscuredPrefs.HasKey("lang")) ObscuredPrefs.SetString("lang", "English");
		if (!GoogleAnalyticsV3.instance)
		{
			var analytics = new GameObject("GAv3");
			analytics.AddComponent<GoogleAnalyticsV3>();
			Object.DontDestroyOnLoad(analytics);
		}
		Appodeal.initialize("YOUR_APPODEAL_APP_KEY", ObscuredPrefs.GetBool("donateadsoff") ? Appodeal.NON_SKIPPABLE_VIDEO : Appodeal.NON_SKIPPABLE_VIDEO | Appodeal.INTERSTITIAL);
	}

	// The account of the device, logged in (Intro's login leaves PlayFabId and playerName in the prefs).
	static void LogIn()
	{
		var account = PlayFabTitle.FindByDeviceId(ObscuredPrefs.GetString("udid"));
		string id = account != null ? account.PlayFabId : PlayFabTitle.AddAccount(ObscuredPrefs.GetString("udid"), "Me");
		PlayFabTitle.LoginAs(id);
		ObscuredPrefs.SetString("PlayFabId", id);
		if (ObscuredPrefs.GetString("playerName") == string.Empty) ObscuredPrefs.SetString("playerName", PlayFabTitle.Find(id).DisplayName);
	}
}
