/*
 * Tracks contacts between a cop car and non-cop cars in room mode 5, storing per-player counters
 * in FreeplayView.instance.collidedCars. Enter adds a record for the other car's owner or raises
 * its contact count, and Exit lowers that count. Stay accumulates time while the count is
 * positive. The record is keyed by Photon owner, so overlapping colliders of one car share a
 * single count.
 */
using UnityEngine;

public class ColliderChase : MonoBehaviour {
	void Start () {
		// Because of the short-circuit, the room's mode property is read only outside build index
		// 1; outside mode 5 this object is disabled.
		if (UnityEngine.SceneManagement.SceneManager.GetActiveScene ().buildIndex == 1 || (int)PhotonNetwork.room.customProperties ["mode"] != 5)
			gameObject.SetActive (false);
	}

	void OnTriggerEnter(Collider other){
		// All three trigger handlers act only when this car is a cop, the other collider is tagged
		// chaseCollider and has a PhotonView above it, and the mode is 5.
		if (other.tag == "chaseCollider" && other.GetComponentInParent<PhotonView>() && GetComponentInParent<LerpCar>().isCop && (int)PhotonNetwork.room.customProperties ["mode"] == 5) {
			if (other.GetComponentInParent<LerpCar> ().isCop != GetComponentInParent<LerpCar>().isCop) {
				FreeplayView.CollidedCar collided = FreeplayView.instance.collidedCars.Find (x=> x.player == other.GetComponentInParent<LerpCar>().photonView.owner);
				if(collided == null)
					FreeplayView.instance.collidedCars.Add (new FreeplayView.CollidedCar (other.GetComponentInParent<LerpCar>().photonView.owner));
				else
					collided.collided ++;
			}
		}
	}
	void OnTriggerStay(Collider other){
		if (other.tag == "chaseCollider" && other.GetComponentInParent<PhotonView>() && GetComponentInParent<LerpCar>().isCop && (int)PhotonNetwork.room.customProperties ["mode"] == 5) {
			if (other.GetComponentInParent<LerpCar> ().isCop == false) {
				FreeplayView.CollidedCar collided = FreeplayView.instance.collidedCars.Find (x=> x.player == other.GetComponentInParent<LerpCar>().photonView.owner);
				if (collided != null) {
					if (collided.collided > 0) {
						if (GetComponentInParent<PhotonView> ().isMine) {
							// Clamping the speed to the int range 10 to 50 and dividing by 10 uses
							// integer division, giving a factor of 1 to 5. For speed 37 and one
							// contact, the factor is 3, so the added amount is deltaTime × 2 / 3.
							// More contacts or more speed slow the accumulation.
							float amount = Time.deltaTime * 2 / (Mathf.Clamp((int)CarSpawner.instance.speed, 10, 50) /10 * collided.collided);
							collided.timeMy += amount;
							collided.timeAll += amount;
						} else {
							// A remote cop's speed is estimated from its Rigidbody velocity times
							// 2.5, rounded. This feeds only timeAll, while the local cop also
							// feeds timeMy.
							collided.timeAll += Time.deltaTime * 2 / (Mathf.Clamp ((int)Mathf.Round (GetComponentInParent<Rigidbody> ().velocity.magnitude * 2.5f), 10, 50) /10 * collided.collided);
						}
						// Both timers reset to zero when the other car's currentLap reaches its
						// currentPathObj.
						if (other.GetComponentInParent<LerpCar> ().currentLap >= other.GetComponentInParent<LerpCar> ().currentPathObj) {
							collided.timeAll = 0;
							collided.timeMy = 0;
						}
					}
				}
			}
		}
	}
	void OnTriggerExit(Collider other){
		if (other.tag == "chaseCollider" && other.GetComponentInParent<PhotonView>() && GetComponentInParent<LerpCar>().isCop && (int)PhotonNetwork.room.customProperties ["mode"] == 5) {
			if (other.GetComponentInParent<LerpCar> ().isCop != GetComponentInParent<LerpCar>().isCop) {
				FreeplayView.CollidedCar collided = FreeplayView.instance.collidedCars.Find (x=> x.player == other.GetComponentInParent<LerpCar>().photonView.owner);
				if(collided != null)
					collided.collided --;
			}
		}
	}
}
