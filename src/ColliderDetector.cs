/*
 * Handles car-body contacts on the local player's car only, so each contact is acted on from one
 * client. In mode 2, touching the crown owner's car while this car's timeWaitCrown has run out
 * tells all clients that the local player is the new crown owner. In mode 3, a local bomb owner
 * touching a car whose timeWaitCrown has run out passes the bomb to that car's owner, stamped with
 * the current network time.
 */
using UnityEngine;

public class ColliderDetector : MonoBehaviour {
	public bool collided;
	public PhotonView photonView;
	private CrownView crown;
	private BombView bomb;
	private FreeplayView freeplay;
	
	void OnTriggerEnter(Collider other){
		if(other.tag == "carBody" && other.GetComponent<ColliderDetector>()){
			if(GetComponent<ColliderDetector>().photonView.isMine){
				if((int)PhotonNetwork.room.customProperties["mode"] == 2){
					crown = GameObject.Find("CrownController").GetComponent<CrownView>();
					if(crown.ownerCar != null){
						// The ownership check uses Photon owner ids, so any collider on the crown
						// owner's car counts.
						if(other.GetComponentInParent<LerpCar>().photonView.ownerId == crown.ownerCar.photonView.ownerId && GetComponentInParent<LerpCar>().timeWaitCrown <= 0){
							crown.photonView.RPC("SetNewOwner", PhotonTargets.All, new object[]{PhotonNetwork.player, PhotonNetwork.time});
						}
					}
				}else if((int)PhotonNetwork.room.customProperties["mode"] == 3){
					bomb = GameObject.Find("BombController").GetComponent<BombView>();
					if(bomb.ownerCar != null){
						print("My ID = "+PhotonNetwork.player.ID+", bomb owner = "+bomb.ownerCar.photonView.ownerId);
						print("Lerp owner found in other: "+other.GetComponentInParent<LerpCar>().photonView.ownerId);
						if(PhotonNetwork.player.ID == bomb.ownerCar.photonView.ownerId && other.GetComponentInParent<LerpCar>().timeWaitCrown <= 0){
							bomb.photonView.RPC("SetNewOwner", PhotonTargets.All, new object[]{other.GetComponentInParent<LerpCar>().photonView.owner, PhotonNetwork.time});
						}
					}
				}
			}
		}
	}
}
