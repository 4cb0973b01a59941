/*
 * Explodes a rocket on contact, with sound and a particle effect at its position. Damage is
 * applied only to the local player's own car, so each client computes the damage for itself.
 */
using UnityEngine;

public class ColliderRocket : MonoBehaviour {
	public Weapon weapon;
	float radius = 8;
	int damageMultiplier = 3;

	void OnTriggerEnter(Collider other){
		// A collider on layer 17 explodes the rocket only if its PhotonView owner differs from the
		// weapon's owner; any other layer explodes it at once.
		if (other.gameObject.layer == 17) {
			if (other.gameObject.GetComponentInParent<PhotonView> () && other.gameObject.GetComponentInParent<PhotonView> ().owner != weapon.owner)
				Boom ();
		} else {
			Boom ();
		}
	}

	public void Boom(){
		GameObject explosion = new GameObject ("rocketExplosion");
		explosion.transform.position = transform.position;
		AudioSource source = explosion.AddComponent<AudioSource> ();
		explosion.AddComponent<AutoDestroy> ();
		source.spatialBlend = 1;
		source.minDistance = 5;
		source.maxDistance = 100;
		source.clip = CarnageView.instance.rocketExplosionSound;
		source.Play ();
		// The saved "quality" preference, defaulting to 1, picks which explosion particle prefab
		// is used.
		GameObject particle = Instantiate (CarnageView.instance.normalExplosionParticle [CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("quality", 1)], transform.position, Quaternion.identity);
		particle.AddComponent<AutoDestroy> ();
		float distance = (transform.position - CarSpawner.instance.clone.transform.position).magnitude;
		if (distance <= radius) {
			// Damage falls off with distance from the blast. At distance 3.2, CeilToInt(4.8) gives
			// 5, which becomes 15 HP after the multiplier; at distance 0 the car loses 24 HP.
			int damage = Mathf.CeilToInt (radius - distance);
			CarSpawner.instance.clone.GetComponent<LerpCar> ().UpdateHP (-damage * damageMultiplier);
			// Another player's rocket records that player as the last damage source and sends the
			// points to that player. Self-damage clears the record instead.
			if (weapon.owner != PhotonNetwork.player) {
				CarnageView.instance.lastDamage = weapon.owner;
				CarnageView.instance.photonView.RPC ("AddPoints", weapon.owner, damage * damageMultiplier);
			} else {
				CarnageView.instance.lastDamage = null;
			}
		}
		// Only the weapon owner's client destroys mines and barrels within the radius, so each
		// removal RPC has one sender.
		if (weapon.owner.IsLocal) {
			foreach (GameObject mine in CarnageView.instance.mines) {
				if (mine != null) {
					if ((mine.transform.position - transform.position).magnitude <= radius)
						CarnageView.instance.photonView.RPC ("DestroyDamager", PhotonTargets.All, mine.GetComponent<Damager> ().damagerId);
				}
			}
			foreach (GameObject barrel in CarnageView.instance.barrels) {
				if (barrel != null) {
					if ((barrel.transform.position - transform.position).magnitude <= radius)
						CarnageView.instance.photonView.RPC ("DestroyDamager", PhotonTargets.All, barrel.GetComponent<Damager> ().damagerId);
				}
			}
		}
		weapon.RocketReturn ();
	}
}
