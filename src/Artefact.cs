/*
 * When the local player's car body touches this trigger, its current car and buffered RPCs are
 * removed from the network and Xraysystem.instance.SpawnBelaz is called.
 */
using UnityEngine;

public class Artefact : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (PhotonNetwork.connected && PhotonNetwork.inRoom && other.tag == "carBody" && other.GetComponentInParent<PhotonView>().isMine)
        {
            CarSpawner.instance.ChangeCamera2(0);
            PhotonNetwork.RemoveRPCs(CarSpawner.instance.clone.GetComponent<PhotonView>());
            PhotonNetwork.Destroy(CarSpawner.instance.clone);
            Xraysystem.instance.SpawnBelaz();
        }
    }
}
