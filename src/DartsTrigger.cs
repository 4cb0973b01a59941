/*
 * When the local car body enters, fires the catapult at this strength unless it is moving or
 * already fired.
 */
using UnityEngine;

public class DartsTrigger : MonoBehaviour {

	public float strength;
	public Catapult catapult;

	void OnTriggerEnter(Collider other)
	{
		if(other.tag == "carBody" && other.GetComponentInParent<PhotonView>().isMine)
		{
			if(!catapult.isMoving && !catapult.rpcSent)
				catapult.StartFire(strength);
		}
	}

}
