/*
 * Implements a match hazard of one of four kinds. Each contact handler acts only when the touched
 * car's PhotonView is local, so only the owning client reports the hit. A flame sends FlameCar to
 * all players on every physics step while a car stays inside it. A mine or a barrel asks
 * CarnageView to destroy this damager by id. A saw removes 8 HP. Explode records the responsible
 * player and runs DoIt, after a short warning sound for mines. DoIt damages the local car by
 * distance, credits the responsible player, plays the effects and destroys the damager.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class Damager : MonoBehaviour
{
  public Damager.DamagerType damagerType;
  public int damagerId;
  /// <summary>
  /// The player credited for this explosion; set by Explode and read by DoIt.
  /// </summary>
  private PhotonPlayer playerDestroyed;
  public float force = 50000f;
  public float radius = 5f;
  private int damageMultiplier = 3;

  private void OnTriggerStay(Collider other)
  {
    if (damagerType != DamagerType.flame || !(other.tag == "carBody") || !other.GetComponentInParent<PhotonView>() || !other.GetComponentInParent<PhotonView>().isMine)
      return;
    other.GetComponentInParent<LerpCar>().photonView.RPC("FlameCar", PhotonTargets.All);
  }

  private void OnTriggerEnter(Collider other)
  {
    if (damagerType != DamagerType.mine || !(other.tag == "carBody") || !other.GetComponentInParent<PhotonView>() || !other.GetComponentInParent<PhotonView>().isMine)
      return;
    CarnageView.instance.photonView.RPC("DestroyDamager", PhotonTargets.All, damagerId);
  }

  private void OnCollisionEnter(Collision collision)
  {
    if (damagerType == DamagerType.barrel && collision.collider.tag == "Car" && collision.gameObject.GetComponentInParent<PhotonView>() && collision.gameObject.GetComponentInParent<PhotonView>().isMine)
      CarnageView.instance.photonView.RPC("DestroyDamager", PhotonTargets.All, damagerId);
    if (damagerType != DamagerType.saw || !(collision.collider.tag == "Car") || !collision.gameObject.GetComponentInParent<PhotonView>() || !collision.gameObject.GetComponentInParent<PhotonView>().isMine)
      return;
    collision.collider.GetComponentInParent<LerpCar>().UpdateHP(-8);
    // Saw hits clear lastDamage, so no player is credited for them.
    CarnageView.instance.lastDamage = null;
  }

  public void Explode(PhotonPlayer player)
  {
    playerDestroyed = player;
    if (damagerType == DamagerType.mine)
    {
      GameObject detection = new GameObject("detection");
      detection.transform.position = transform.position;
      AudioSource audioSource = detection.AddComponent<AudioSource>();
      detection.AddComponent<AutoDestroy>();
      audioSource.spatialBlend = 1f;
      audioSource.minDistance = 5f;
      audioSource.maxDistance = 100f;
      audioSource.clip = CarnageView.instance.detectionSound;
      audioSource.Play();
      // Mines wait 0.2 seconds after the warning sound before detonating.
      Invoke("DoIt", 0.2f);
    }
    else
      DoIt();
  }

  private void DoIt()
  {
    // Only the local player's car is tested, so each client applies its own damage.
    float distance = (transform.position - CarSpawner.instance.clone.transform.position).magnitude;
    if (distance <= radius)
    {
      // Damage falls with distance: with radius 5 and distance 1.5, ceil(3.5) = 4, so the car
      // loses 12 HP and the responsible player gets 12 points unless that player is the victim.
      int damage = Mathf.CeilToInt(radius - distance);
      CarSpawner.instance.clone.GetComponent<LerpCar>().UpdateHP(-damage * damageMultiplier);
      if (playerDestroyed != PhotonNetwork.player)
      {
        CarnageView.instance.lastDamage = playerDestroyed;
        CarnageView.instance.photonView.RPC("AddPoints", playerDestroyed, damage * damageMultiplier);
      }
      else
        CarnageView.instance.lastDamage = null;
      // The explosion force is applied only once currentPathObj is above 0.
      if (CarSpawner.instance.clone.GetComponent<LerpCar>().currentPathObj > 0)
        CarSpawner.instance.clone.GetComponent<Rigidbody>().AddExplosionForce(force, transform.position, radius);
    }
    GameObject explosion = new GameObject("explosion");
    explosion.transform.position = transform.position;
    AudioSource audioSource = explosion.AddComponent<AudioSource>();
    explosion.AddComponent<AutoDestroy>();
    audioSource.spatialBlend = 1f;
    audioSource.minDistance = 5f;
    audioSource.maxDistance = 100f;
    audioSource.clip = CarnageView.instance.explosionSound;
    audioSource.Play();
    // Barrels use the normal explosion particle chosen by the "quality" pref (default 1); every
    // other kind uses the mine particle.
    GameObject particle = damagerType != DamagerType.barrel ? CarnageView.instance.mineExplosionParticle : CarnageView.instance.normalExplosionParticle[ObscuredPrefs.GetInt("quality", 1)];
    Instantiate(particle, transform.position, Quaternion.identity).AddComponent<AutoDestroy>();
    Destroy(gameObject);
  }

  public enum DamagerType
  {
    mine,
    barrel,
    saw,
    flame,
  }
}
