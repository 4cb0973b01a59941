using UnityEngine;

// The clan screens' own inspector values: the error panel, the member grid in its scroll view on the member panel,
// the two member row templates (plain and with the admin's action button), and the screens' buttons. The clans
// button sits in the main menu's scroll menu (the panel OpenClansMenu hides); the member panel's leave, level-up
// and tab arrow buttons (shown or hidden by PhotonMenu) are its children.
public static partial class GarageScene
{
	static partial void BuildClanParts(Menu menu, PhotonMenu photonMenu)
	{
		var error = new GameObject("ClanError").AddComponent<ClanError>();
		error.transform.SetParent(photonMenu.transform, false);
		photonMenu.clanError = Wire.Fill(error, error.transform);
		Grid(photonMenu.gridMembers, photonMenu.clanMember, null);
		foreach (var row in new[] { photonMenu.originalMemberCell, photonMenu.originalMemberCellAdmin })
			Wire.Fill(Template(row).AddComponent<MemberCell>(), row.transform);

		Wire.Button(Prefabs.Child(menu.scrolMenu[0], "Clans"), photonMenu, "OpenClansMenu");
		Wire.Button(Prefabs.Child(photonMenu.clanMenu, "Close"), photonMenu, "CloseClansMenu");
		Wire.Button(Prefabs.Child(photonMenu.clanMain, "Create"), photonMenu, "OpenCreateClan");
		Wire.Button(Prefabs.Child(photonMenu.clanMain, "Join"), photonMenu, "OpenJoinOrWithdrawClan");
		Wire.Button(Prefabs.Child(photonMenu.clanCreate, "Create"), photonMenu, "CreateClan");
		Wire.Button(Prefabs.Child(photonMenu.clanJoin, "Join"), photonMenu, "JoinClan");
		Wire.Button(Prefabs.Child(photonMenu.clanWithdraw, "Withdraw"), photonMenu, "LeaveClan");
		foreach (var panel in new[] { photonMenu.clanCreate, photonMenu.clanJoin, photonMenu.clanWithdraw })
			Wire.Button(Prefabs.Child(panel, "Back"), photonMenu, "ReturnToMainMenu");

		foreach (var button in new[] { photonMenu.clanMemberLeave, photonMenu.clanMemberLevelUp, photonMenu.clanMemberArrowLeft, photonMenu.clanMemberArrowRight })
			button.transform.SetParent(photonMenu.clanMember.transform, false);
		Wire.Button(photonMenu.clanMemberLeave, photonMenu, "OpenLeaveClan");
		Wire.Button(photonMenu.clanMemberLevelUp, photonMenu, "OpenLevelUpClan");
		Wire.Button(photonMenu.clanMemberArrowLeft, photonMenu, "AdminWatchMembers");
		Wire.Button(photonMenu.clanMemberArrowRight, photonMenu, "AdminWatchMembers");
		Wire.Button(Prefabs.Child(photonMenu.clanMember, "Donate"), photonMenu, "OpenDonateClan");
		Wire.Button(Prefabs.Child(photonMenu.clanMember, "Refresh"), photonMenu, "OpenMemberMenu");
		Wire.Button(Prefabs.Child(photonMenu.clanLeave, "Leave"), photonMenu, "LeaveClan");
		Wire.Button(Prefabs.Child(photonMenu.clanDonate, "Donate"), photonMenu, "DonateClan");
		Wire.Button(Prefabs.Child(photonMenu.clanLevelUp, "LevelUp"), photonMenu, "LevelUpClan");
		Wire.Button(Prefabs.Child(photonMenu.clanKick, "Change"), photonMenu, "CLChange");
		foreach (var panel in new[] { photonMenu.clanLeave, photonMenu.clanDonate, photonMenu.clanKick, photonMenu.clanChangeCL, photonMenu.clanAdd, photonMenu.clanLevelUp })
			Wire.Button(Prefabs.Child(panel, "Back"), photonMenu, "ReturnToMemebersMenu");
	}
}
