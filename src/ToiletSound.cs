using UnityEngine;

public class ToiletSound : MonoBehaviour {

	private bool played;

	void OnCollisionEnter(Collision col)
	{
		// Plays at most once per object, and only for the local player's car.
		if(!played && col.collider.tag.Equals("Car") && col.collider.GetComponentInParent<PhotonView>() && col.collider.GetComponentInParent<PhotonView>().isMine){
			GetComponent<AudioSource>().Play();	
			played = true;
		}
	}
}
