using UnityEngine;

// The online lobby's own inspector values: the map picture shown on the new-server panel, the panel's room name
// input (submits to Menu.ChangeRoomName) and the password window's input (submits to Menu.EnterPassword).
public static partial class GarageScene
{
	static partial void BuildLobbyParts(Menu menu, PhotonMenu photonMenu)
	{
		menu.roomMap.transform.SetParent(menu.menuNewServer.transform, false);
		menu.roomMap.SetActive(true);
		LobbyInput(menu.menuNewServer, "RoomNameInput", menu, "ChangeRoomName");
		LobbyInput(menu.menuPassword, "PasswordInput", menu, "EnterPassword");
	}

	static UIInput LobbyInput(GameObject panel, string name, MonoBehaviour target, string method)
	{
		var input = Prefabs.Child(panel, name).AddComponent<UIInput>();
		input.onSubmit.Add(new EventDelegate(target, method));
		return input;
	}
}
