using UnityEngine;

// The online lobby's own inspector values: the map picture shown on the new-server panel, the panel's room name
// input (submits to Menu.ChangeRoomName), the password window's input (submits to Menu.EnterPassword) and the
// lobby's buttons on their panels.
public static partial class GarageScene
{
	// The mode each of Menu.modeIcons selects (the icon SelectMode<n> highlights).
	public static readonly int[] IconModes = { 0, 3, 2, 4, 5, 6, 1, 7 };

	static partial void BuildLobbyParts(Menu menu, PhotonMenu photonMenu)
	{
		menu.roomMap.transform.SetParent(menu.menuNewServer.transform, false);
		menu.roomMap.SetActive(true);
		LobbyInput(menu.menuNewServer, "RoomNameInput", menu, "ChangeRoomName");
		LobbyInput(menu.menuPassword, "PasswordInput", menu, "EnterPassword");

		Wire.Button(Prefabs.Child(menu.mainMenu, "World"), menu, "OpenWorldMenu");
		Wire.Button(Prefabs.Child(menu.worldMenu, "Close"), menu, "CloseWorldMenu");
		Wire.Button(Prefabs.Child(menu.worldMenu, "MyCar"), menu, "OpenMyCarSelect");
		Wire.Button(Prefabs.Child(menu.myCarSelectMenu, "Close"), menu, "CloseMyCarSelect");
		for (int i = 0; i < IconModes.Length; i++)
		{
			menu.modeIcons[i].transform.SetParent(menu.menuServerList.transform, false);
			Wire.Button(menu.modeIcons[i].gameObject, menu, "SelectMode" + IconModes[i]);
		}
		menu.showHideRooms.transform.SetParent(menu.menuServerList.transform, false);
		Wire.Button(menu.showHideRooms.gameObject, menu, "ShowHideFullRooms");
		Wire.Button(Prefabs.Child(menu.menuServerList, "NewServer"), menu, "OpenNewServer");
		Wire.Button(Prefabs.Child(menu.menuNewServer, "Create"), menu, "CreateNewRoom");
		Wire.Button(Prefabs.Child(menu.menuNewServer, "Close"), menu, "CloseNewServer");
		Wire.Button(Prefabs.Child(menu.menuPassword, "Close"), menu, "ClosePasswordWindow");
		// The waiting rooms' leave buttons (the plain room's shows while the room is not full) and football sides;
		// footballChooseSide is the prompt the code shows while nobody has a side.
		menu.exitButton.transform.SetParent(menu.menuRoom.transform, false);
		Wire.Button(menu.exitButton, menu, "LeaveRoom");
		menu.exitButtonFootball.transform.SetParent(menu.menuRoomFootball.transform, false);
		menu.exitButtonFootball.SetActive(true);
		Wire.Button(menu.exitButtonFootball, menu, "LeaveRoom");
		menu.footballChooseSide.transform.SetParent(menu.menuRoomFootball.transform, false);
		Wire.Button(Prefabs.Child(menu.menuRoomFootball, "Blue"), menu, "SelectTeamBlue");
		Wire.Button(Prefabs.Child(menu.menuRoomFootball, "Red"), menu, "SelectTeamRed");
	}

	static UIInput LobbyInput(GameObject panel, string name, MonoBehaviour target, string method)
	{
		var input = Prefabs.Child(panel, name).AddComponent<UIInput>();
		input.onSubmit.Add(new EventDelegate(target, method));
		return input;
	}
}
