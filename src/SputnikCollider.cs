/*
 * When the local player's car, still on skin "0", hits this object, skin 12 is applied and a
 * zero-price item purchase is requested.
 */
using UnityEngine;

using PlayFab;
using PlayFab.ClientModels;

using CodeStage.AntiCheat.ObscuredTypes;

public class SputnikCollider : MonoBehaviour {

	void OnCollisionEnter(Collision col)
	{
		// A stored flag is set only after a successful purchase, so failed purchases are retried
		// on the next hit.
		if (ObscuredPrefs.GetBool("vaz2106skin12")){
			return;
		}
		if(col.collider.tag.Equals("Car") && col.collider.GetComponentInParent<PhotonView>() && col.collider.GetComponentInParent<PhotonView>().isMine && col.collider.GetComponentInParent<CarSkin>().obscuredSelectedSkin == "0")
		{
			col.collider.GetComponentInParent<LerpCar>().SetNewSkin(12);

			var request = new PurchaseItemRequest {ItemId = "vaz2106skin12", Price = 0, VirtualCurrency = "FR", CatalogVersion = "2"};
			PlayFabClientAPI.PurchaseItem(request,
				purchaseResult => ObscuredPrefs.SetBool("vaz2106skin12", true),
				error => { }
			);
		}
	}
}
