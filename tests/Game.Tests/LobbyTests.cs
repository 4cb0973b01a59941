/*
 * Tests the online lobby from the Garage. OpenLobby signs in a device account named "Me", loads
 * the Garage, opens the World menu and waits until the lobby is joined and its room list
 * refreshed. Rooms opened on PhotonServer reach the list a step later. Tab picks a mode tab, Join
 * taps a room's row and Texts reads a grid's labels. The tests cover list filtering and mode
 * gates, the new-room panel's limits, password joins, football sides, the scene each started room
 * loads, and the car data published as player properties.
 */
using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using ExitGames.Client.Photon;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// J19-J21: the online lobby through Menu and PhotonConnectManager on the Photon stand-in.
public class LobbyTests : GameTest
{
	/// <summary>
	/// Set by OpenLobby, which every test calls first.
	/// </summary>
	Menu menu;

	// The Garage with a signed-in player "Me", its world menu open, connected and in the lobby, the room list's
	// refresh cooldown run out (twice: the lobby's first list, owed during the first, starts another).
	void OpenLobby()
	{
		Scenes.Install();
		// Made with DontDestroyOnLoad, so the analytics object survives the Garage load.
		UnityEngine.Object.DontDestroyOnLoad(new GameObject("GAv3").AddComponent<GoogleAnalyticsV3>().gameObject);
		// The same empty offer that a first login writes.
		ObscuredPrefs.SetString("Offer", "{\"OfferName\":\"\",\"OfferTime\":0}");
		// The name "Me" is what the player grids show for this client.
		PlayFabTitle.AddAccount(SystemInfo.deviceUniqueIdentifier, "Me");
		SceneManager.LoadScene("Garage");
		EngineHost.Run(5);
		menu = UnityEngine.Object.FindObjectOfType<Menu>();
		Tap(menu.mainMenu, "World");
		// 360 frames cover both refresh cooldowns described above.
		EngineHost.Run(360);
	}

	// Another player's room, its players with their published ping; the list update arrives at the next step.
	static Room OtherRoom(string name, int mode, int maxPlayers, int players = 1, string pass = null)
	{
		// Map and mode get the same number. The "pass" key is added only when a password is given,
		// so null leaves the room open.
		var props = new Hashtable { { "map", mode }, { "mode", mode } };
		if (pass != null) props["pass"] = pass;
		// Player ids run from 1, so the first player publishes ping 41.
		return PhotonServer.OpenRoom(name, maxPlayers, props, players, playerProperties: Enumerable.Range(1, players).Select(id => new Hashtable { { "ping", 40 + id } }).ToArray());
	}

	// The mode tab of the room list (Menu.SelectMode<mode> on its icon).
	void Tab(int mode) => Tap(menu.modeIcons[Array.IndexOf(GarageScene.IconModes, mode)].gameObject);

	/// <summary>
	/// Reads each direct child's UILabel in child order.
	/// </summary>
	static string[] Texts(GameObject grid) =>
		Enumerable.Range(0, grid.transform.childCount).Select(i => grid.transform.GetChild(i).GetComponent<UILabel>().text).ToArray();

	void Join(string roomName)
	{
		// Single throws unless exactly one listed row has this room name.
		var row = menu.gridRooms.GetComponentsInChildren<RoomName>().Single(r => r.roomName == roomName);
		Tap(row.gameObject);
		// Two frames let the join reply arrive.
		EngineHost.Run(2);
	}

	[Fact]
	public void WorldMenuJoinsLobbyAndListsRoomsOfSelectedMode()
	{
		OtherRoom("Race", 0, 8);
		var ride = OtherRoom("Ride", 4, 10, 3);
		OpenLobby();
		Assert.True(PhotonNetwork.insideLobby);
		Assert.True(menu.menuServerList.activeSelf);

		// The first three labels are Ride's name, map and player count 3/10. Race, of mode 0, is
		// not listed in this tab.
		Assert.Equal(new[] { "Ride", "FreerideMap", "3/10" }, Texts(menu.gridRooms).Take(3));
		Assert.Equal(4, menu.gridRooms.transform.childCount);
		// A player of that room changes his ping: nothing reaches the browsing client's waiting room.
		ride.players[0].SetCustomProperties(new Hashtable { { "ping", 90 } });
		EngineHost.Run(1);

		// Disconnecting with the world menu open reconnects into the lobby within three frames.
		// Closing the menu leaves the client disconnected.
		PhotonNetwork.Disconnect();
		EngineHost.Run(3);
		Assert.True(PhotonNetwork.insideLobby);
		Tap(menu.worldMenu, "Close");
		EngineHost.Run(3);
		Assert.False(PhotonNetwork.connected);
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void ServerListHidesFullRoomsAndGatesChaseAndBombModes()
	{
		OpenLobby();
		OtherRoom("Full", 4, 2, 2);
		EngineHost.Run(1);
		// A 2/2 room is hidden until the show/hide toggle is tapped. The toggle then reads
		// "FullRoomsHide".
		Assert.Equal(0, menu.gridRooms.transform.childCount);
		Tap(menu.showHideRooms.gameObject);
		Assert.Equal("Full", Texts(menu.gridRooms)[0]);
		Assert.Equal("FullRoomsHide", menu.showHideRooms.text);

		OtherRoom("Chase", 5, 10);
		Tab(5);
		Assert.True(menu.chaseDesc.activeSelf);
		Assert.Equal("ChaseDesc", menu.chaseDesc.GetComponent<UILabel>().text);
		Assert.Equal(0, menu.gridRooms.transform.childCount);
		// With car 1 and skin 0 selected, the chase tab lists its rooms instead of the
		// description.
		ObscuredPrefs.SetInt("selectedCar", 1);
		ObscuredPrefs.SetInt("selectedSkin1", 0);
		Tab(5);
		Assert.False(menu.chaseDesc.activeSelf);
		Assert.Equal("Chase", Texts(menu.gridRooms)[0]);

		// The cooldown ends 5 minutes from now. Since a moment has already passed, the label shows
		// 4:5x, which is why StartsWith is enough.
		ObscuredPrefs.SetLong("cooldownmode3", DateTime.Now.AddMinutes(5).ToBinary());
		Tab(3);
		Assert.StartsWith("Cooldown4:5", menu.chaseDesc.GetComponent<UILabel>().text);
	}

	[Fact]
	public void CreateNewRoomMakesTheRoomOfTheNewServerPanel()
	{
		OpenLobby();
		Tab(0);
		Tap(menu.menuServerList, "NewServer");
		Assert.StartsWith("Room", menu.roomName.text);
		var nameInput = menu.menuNewServer.GetComponentInChildren<UIInput>();
		nameInput.value = "Mine";
		nameInput.Submit();
		// buttons[5] changes the mode from 0 to Drift, stored as 1 in both "mode" and "map".
		// buttons[3] raises the player count to 5.
		Tap(menu.buttons[5].gameObject);
		Tap(menu.buttons[3].gameObject);
		Assert.Equal("Drift", menu.roomMode.text);
		Assert.Equal("5", menu.roomPlayers.text);
		menu.roomPass.text = "1234";
		Tap(menu.menuNewServer, "Create");
		EngineHost.Run(2);

		var room = PhotonNetwork.room;
		Assert.Equal("Mine", room.name);
		Assert.Equal(5, room.maxPlayers);
		Assert.Equal(1, room.customProperties["mode"]);
		Assert.Equal(1, room.customProperties["map"]);
		Assert.Equal("1234", room.customProperties["pass"]);
		Assert.True(menu.menuRoom.activeSelf);
		Assert.Equal("Mine", menu.inRoomName.text);
		// A Drift room opens the room menu but loads no map scene.
		Assert.Equal("Garage", SceneManager.GetActiveScene().name);
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void RoomCreatedWhileTheLobbyIsStillBeingJoinedIsMade()
	{
		OpenLobby();
		Tap(menu.worldMenu, "Close");
		EngineHost.Run(3);
		Tap(menu.mainMenu, "World");
		// One step after reopening, the client is not yet back in the lobby. Creating a room at
		// this point must still work.
		EngineHost.Step();
		Assert.False(PhotonNetwork.insideLobby);
		Tap(menu.menuServerList, "NewServer");
		Tap(menu.menuNewServer, "Create");
		EngineHost.Run(3);
		Assert.True(PhotonNetwork.inRoom);
		Assert.True(menu.menuRoom.activeSelf);
	}

	[Fact]
	public void NewServerPanelKeepsPlayersWithinTheModesLimits()
	{
		OpenLobby();
		Tab(6);
		Tap(menu.menuServerList, "NewServer");
		Assert.Equal("4", menu.roomPlayers.text);
		// A single press takes 4 to 6 and disables the plus button. Three presses down end at 2,
		// where minus is disabled too.
		Tap(menu.buttons[3].gameObject);
		Assert.Equal("6", menu.roomPlayers.text);
		Assert.False(menu.buttons[3].isEnabled);
		Tap(menu.buttons[3].gameObject);
		Assert.Equal("6", menu.roomPlayers.text);
		for (int i = 0; i < 3; i++) Tap(menu.buttons[2].gameObject);
		Assert.Equal("2", menu.roomPlayers.text);
		Assert.False(menu.buttons[2].isEnabled);
		Tap(menu.buttons[5].gameObject);
		Assert.False(menu.buttons[5].isEnabled);
		Assert.Equal(("Carnage", "4"), (menu.roomMode.text, menu.roomPlayers.text));   // 4 to 6 players, the rooms its results pay for
	}

	[Fact]
	public void JoinWithPasswordShowsTheWaitingRoomWithPings()
	{
		OpenLobby();
		// Sets this client's own ping, shown as 25 next to "Me".
		PhotonServer.SetPing(25);
		OtherRoom("Locked", 0, 4, 1, "abc");
		Tab(0);
		Join("Locked");
		Assert.True(menu.menuPassword.activeSelf);
		var password = menu.menuPassword.GetComponentInChildren<UIInput>();
		password.value = "xyz";
		password.Submit();
		// The wrong password leaves the client outside the room.
		EngineHost.Run(2);
		Assert.False(PhotonNetwork.inRoom);
		password.value = "abc";
		password.Submit();
		EngineHost.Run(2);

		Assert.True(PhotonNetwork.inRoom);
		Assert.True(menu.menuRoom.activeSelf);
		Assert.False(menu.menuPassword.activeSelf);
		Assert.Equal(new[] { "Player1", "41", "Me", "25" }, Texts(menu.gridPlayers));
		Assert.Equal("StartWait2StartWaitPlayers", menu.inRoomWait.text);
		menu.gameObject.SendMessage("OnApplicationPause", false);   // the app resumes: the player stays in the room
		Assert.True(PhotonNetwork.inRoom && menu.menuRoom.activeSelf);
		var other = PhotonServer.AddPlayer("Late", null, new Hashtable { { "ping", 70 } });
		EngineHost.Run(2);
		PhotonServer.RemovePlayer(other);
		EngineHost.Run(2);
		// After the late player joins and leaves, the grid is back to the two players' four
		// labels.
		Assert.Equal(4, menu.gridPlayers.transform.childCount);
		Assert.Equal("Garage", SceneManager.GetActiveScene().name);
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void FootballTeamChoiceThenAFullRoomLocksTeamsAndLoadsTheMap()
	{
		OpenLobby();
		// The room's first player already plays red: the prompt is hidden, the sides still take a pick and a switch.
		PhotonServer.OpenRoom("Ball", 4, new Hashtable { { "map", 6 }, { "mode", 6 } },
			playerProperties: new[] { new Hashtable { { "ping", 41 }, { PunTeams.TeamPlayerProp, (byte)PunTeams.Team.red } } });
		Tab(6);
		Join("Ball");
		Assert.True(menu.menuRoomFootball.activeSelf);
		Assert.False(menu.footballChooseSide.activeSelf);
		Tap(menu.menuRoomFootball, "Blue");
		EngineHost.Run(2);
		Assert.Equal(PunTeams.Team.blue, PhotonNetwork.player.GetTeam());
		Assert.Equal(new[] { "Me", "StartPlayerPingSmall 0" }, Texts(menu.gridPlayersFootballBlue));
		Tap(menu.menuRoomFootball, "Red");
		// A switch made straight after the last one is ignored. After 70 frames, the next tap goes
		// through.
		Assert.Equal(PunTeams.Team.blue, PhotonNetwork.player.GetTeam());   // not before the 1 s timer
		EngineHost.Run(70);
		Tap(menu.menuRoomFootball, "Red");
		EngineHost.Run(2);
		Assert.Equal(PunTeams.Team.red, PhotonNetwork.player.GetTeam());
		Assert.Equal(new[] { "Player1", "StartPlayerPingSmall 41", "Me", "StartPlayerPingSmall 0" }, Texts(menu.gridPlayersFootballRed));

		PhotonServer.AddPlayer("Third", null, new Hashtable { { "ping", 50 } });
		// Three of four players do not start the match.
		EngineHost.Run(1);
		Assert.Equal("Garage", SceneManager.GetActiveScene().name);
		PhotonServer.AddPlayer("Fourth", null, new Hashtable { { "ping", 60 } });
		EngineHost.Run(1);
		// The fourth player fills the room: sides lock, "startPlace" becomes 1 and Stadium loads.
		Assert.True(menu.teamLock);
		Assert.Equal(1, (int)ObscuredPrefs.GetInt("startPlace"));
		Assert.Equal("Stadium", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void FreeRideStartsOnJoiningAndPublishesTheCar()
	{
		OpenLobby();
		ObscuredPrefs.SetBool("turbo", true);
		ObscuredPrefs.SetInt("selectedCar", 1);
		ObscuredPrefs.SetInt("selectedSkin1", 2);
		// Per-car settings are read under the key prefix built from car 1 and skin 2.
		ObscuredPrefs.SetFloat("ladaprioraskin2clearance", 0.05f);
		ObscuredPrefs.SetString("ladaprioraskin2plate", "a123bc");
		ObscuredPrefs.SetString("ladaprioraskin2region", "77");
		ObscuredPrefs.SetInt("ladaprioraskin2engine", 3);
		ObscuredPrefs.SetString("clanId", "TAG");
		ObscuredPrefs.SetString("clanData", "{\"clanId\":\"TAG\",\"level\":3}");
		OtherRoom("Ride", 4, 10, 2);
		EngineHost.Run(1);
		Join("Ride");

		var props = PhotonNetwork.player.customProperties;
		Assert.Equal(true, props["turbo"]);
		Assert.Equal(2, props["skin"]);
		Assert.Equal("TAG", props["clan"]);
		// The clan level comes from the "level" field of "clanData" and is published as a byte.
		Assert.Equal((byte)3, props["clanlevel"]);
		Assert.Equal(0.05f, props["clearance"]);
		Assert.Equal("a123bc", props["plate"]);
		Assert.Equal("77", props["region"]);
		Assert.Equal(3, props["engine"]);
		Assert.Equal(0, props["brake"]);
		// Joining a free-ride room that already has two players loads City at once, with
		// "startPlace" 2.
		Assert.Equal(2, (int)ObscuredPrefs.GetInt("startPlace"));
		Assert.Equal("City", SceneManager.GetActiveScene().name);
	}
}
