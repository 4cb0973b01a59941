using UnityEngine;

// The clan screens' own inspector values: the error panel, the member grid in its scroll view on the member panel and
// the two member row templates (plain and with the admin's action button).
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
	}
}
