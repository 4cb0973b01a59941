using UnityEngine;

// The Garage menu's own inspector values: the choose-name input submits to PhotonMenu.UpdateName.
public static partial class GarageScene
{
	static partial void BuildMenuParts(Menu menu, PhotonMenu photonMenu, CarSelect carSelect)
	{
		photonMenu.chooseNameInput.onSubmit.Add(new EventDelegate(photonMenu, "UpdateName"));
	}
}
