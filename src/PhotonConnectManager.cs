using CodeStage.AntiCheat.ObscuredTypes;
using ExitGames.Client.Photon;
using PlayFab.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The garage's Photon hub: keeps the lobby connection while the world menu is open, answers Photon's callbacks
/// for the menus, publishes the player's car to the room and loads the match when the room is ready.
/// </summary>
public class PhotonConnectManager : MonoBehaviour
{
	public Menu menu;
	public PhotonMenu photonMenu;
	[HideInInspector]
	public bool needConnection;
	private bool matchStarted;
	private bool roomListOwed;

	void Start()
	{
		PhotonNetwork.isMessageQueueRunning = true;
	}

	void Update()
	{
		if (needConnection && !PhotonNetwork.connected)
		{
			photonMenu.Connect();
		}
		if (roomListOwed && menu.roomsTimeout <= 0)
		{
			roomListOwed = false;
			menu.GetServerList();
		}
	}

	void OnConnectedToMaster()
	{
		PhotonNetwork.JoinLobby();
	}

	/// <summary>
	/// A list that arrives while the menu's own request still runs is shown once that has run out.
	/// </summary>
	void OnReceivedRoomListUpdate()
	{
		if (menu.roomsTimeout <= 0)
		{
			menu.GetServerList();
		}
		else
		{
			roomListOwed = true;
		}
	}

	void OnJoinedRoom()
	{
		PublishCar();
		menu.OpenRoom();
		TryStartMatch();
	}

	/// <summary>
	/// The local player's properties that others read: the ping the waiting room lists and the car LerpCar applies.
	/// </summary>
	public static void PublishCar()
	{
		int car = ObscuredPrefs.GetInt("selectedCar");
		int skin = ObscuredPrefs.GetInt("selectedSkin" + car);
		string prefix = Resources.Load<GameObject>(CarSpawner.carPrefabs[car]).GetComponent<CarSkin>().obscuredSkinPrefix + skin;
		Hashtable props = new Hashtable();
		props["ping"] = PhotonNetwork.GetPing();
		props["turbo"] = (bool)ObscuredPrefs.GetBool("turbo");
		props["skin"] = skin;
		if (ObscuredPrefs.HasKey("clanId"))
		{
			props["clan"] = (string)ObscuredPrefs.GetString("clanId");
		}
		if (!string.IsNullOrEmpty(ObscuredPrefs.GetString("clanData")))
		{
			props["clanlevel"] = (byte)JsonWrapper.DeserializeObject<ClanData>(ObscuredPrefs.GetString("clanData")).level;
		}
		if (ObscuredPrefs.HasKey(prefix + "clearance"))
		{
			props["clearance"] = (float)ObscuredPrefs.GetFloat(prefix + "clearance");
		}
		if (ObscuredPrefs.HasKey(prefix + "plate") && ObscuredPrefs.HasKey(prefix + "region"))
		{
			props["plate"] = (string)ObscuredPrefs.GetString(prefix + "plate");
			props["region"] = (string)ObscuredPrefs.GetString(prefix + "region");
		}
		props["engine"] = (int)ObscuredPrefs.GetInt(prefix + "engine", 0);
		props["brake"] = (int)ObscuredPrefs.GetInt(prefix + "brake", 0);
		props["handle"] = (int)ObscuredPrefs.GetInt(prefix + "handle", 0);
		PhotonNetwork.player.SetCustomProperties(props);
	}

	void OnPhotonPlayerConnected()
	{
		menu.GetRoomInfo();
		TryStartMatch();
	}

	void OnPhotonPlayerDisconnected()
	{
		menu.GetRoomInfo();
	}

	/// <summary>
	/// Another player's ping or team. The local player's own changes are redrawn by Menu (OnTeamChange); GetRoomInfo
	/// itself resets the local score, and it is called before joining, so they are not redrawn here.
	/// </summary>
	void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
	{
		if (!((PhotonPlayer)playerAndUpdatedProps[0]).isLocal)
		{
			menu.GetRoomInfo();
		}
	}

	public void OnTeamChange()
	{
		menu.GetRoomInfo();
	}

	void OnUpdatedFriendList()
	{
		photonMenu.ShowFriends();
	}

	/// <summary>
	/// Free ride (modes 4 and 5) starts on joining, the other modes once the room is full. The start place is the
	/// player's index among the room's players by ID; CarSpawner spawns there.
	/// </summary>
	void TryStartMatch()
	{
		if (matchStarted || !PhotonNetwork.inRoom) return;
		int mode = (int)PhotonNetwork.room.customProperties["mode"];
		if (mode != 4 && mode != 5 && PhotonNetwork.playerList.Length < PhotonNetwork.room.maxPlayers) return;
		matchStarted = true;
		int place = 0;
		foreach (PhotonPlayer pl in PhotonNetwork.playerList)
		{
			if (pl.ID < PhotonNetwork.player.ID) place++;
		}
		ObscuredPrefs.SetInt("startPlace", place);
		menu.teamLock = true;
		foreach (Menu.Mode m in menu.modes)
		{
			if (m.modeID != mode) continue;
			foreach (Menu.Map map in m.maps)
			{
				if (map.mapID == (int)PhotonNetwork.room.customProperties["map"])
				{
					SceneManager.LoadScene(map.levelName);
				}
			}
		}
	}
}
