/*
 * When the local player's car body enters this trigger while in a room, it switches the camera,
 * removes that player's spawned car from the network and calls JunkQuest's spawn.
 */
using UnityEngine;

public class BreakingBadTrigger : MonoBehaviour {
	
	void OnTriggerEnter(Collider other)
	{
		if(!PhotonNetwork.connected || !PhotonNetwork.inRoom)
			return;

		if(other.tag == "carBody" && other.GetComponentInParent<PhotonView>().isMine)
		{
			CarSpawner.instance.ChangeCamera2(0);

			// Buffered RPCs are cleared before the destroy, while the car's view still exists.
			PhotonNetwork.RemoveRPCs(CarSpawner.instance.clone.GetComponent<PhotonView>());
			PhotonNetwork.Destroy(CarSpawner.instance.clone);
			JunkQuest.instance.SpawnBB();

			JunkQuest.instance.bbtrigger.SetActive(false);
		}
	}
}
