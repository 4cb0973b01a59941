using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class Damager : MonoBehaviour
{
  public Damager.DamagerType damagerType;
  public int damagerId;
  private PhotonPlayer playerDestroyed;
  public float force = 50000f;
  public float radius = 5f;
  private int damageMultiplier = 3;

  private void OnTriggerStay(Collider other)
  {
    if (this.damagerType != Damager.DamagerType.flame || !(other.tag == "carBody") || !(bool) ((UnityEngine.Object) other.GetComponentInParent<PhotonView>()) || !other.GetComponentInParent<PhotonView>().isMine)
      return;
    other.GetComponentInParent<LerpCar>().photonView.RPC("FlameCar", PhotonTargets.All);
  }

  private void OnTriggerEnter(Collider other)
  {
    if (this.damagerType != Damager.DamagerType.mine || !(other.tag == "carBody") || !(bool) ((UnityEngine.Object) other.GetComponentInParent<PhotonView>()) || !other.GetComponentInParent<PhotonView>().isMine)
      return;
    CarnageView.instance.photonView.RPC("DestroyDamager", PhotonTargets.All, (object) this.damagerId);
  }

  private void OnCollisionEnter(Collision collision)
  {
    if (this.damagerType == Damager.DamagerType.barrel && collision.collider.tag == "Car" && (bool) ((UnityEngine.Object) collision.gameObject.GetComponentInParent<PhotonView>()) && collision.gameObject.GetComponentInParent<PhotonView>().isMine)
      CarnageView.instance.photonView.RPC("DestroyDamager", PhotonTargets.All, (object) this.damagerId);
    if (this.damagerType != Damager.DamagerType.saw || !(collision.collider.tag == "Car") || !(bool) ((UnityEngine.Object) collision.gameObject.GetComponentInParent<PhotonView>()) || !collision.gameObject.GetComponentInParent<PhotonView>().isMine)
      return;
    collision.collider.GetComponentInParent<LerpCar>().UpdateHP(-8);
    CarnageView.instance.lastDamage = (PhotonPlayer) null;
  }

  public void Explode(PhotonPlayer player)
  {
    this.playerDestroyed = player;
    if (this.damagerType == Damager.DamagerType.mine)
    {
      GameObject gameObject = new GameObject("detection");
      gameObject.transform.position = this.transform.position;
      AudioSource audioSource = gameObject.AddComponent<AudioSource>();
      gameObject.AddComponent<AutoDestroy>();
      audioSource.spatialBlend = 1f;
      audioSource.minDistance = 5f;
      audioSource.maxDistance = 100f;
      audioSource.clip = CarnageView.instance.detectionSound;
      audioSource.Play();
      this.Invoke("DoIt", 0.2f);
    }
    else
      this.DoIt();
  }

  private void DoIt()
  {
    float magnitude = (this.transform.position - CarSpawner.instance.clone.transform.position).magnitude;
    if ((double) magnitude <= (double) this.radius)
    {
      int num = Mathf.CeilToInt((float) ((double) this.radius - (double) magnitude));
      CarSpawner.instance.clone.GetComponent<LerpCar>().UpdateHP(-num * this.damageMultiplier);
      if ((object) this.playerDestroyed != (object) PhotonNetwork.player)
      {
        CarnageView.instance.lastDamage = this.playerDestroyed;
        CarnageView.instance.photonView.RPC("AddPoints", this.playerDestroyed, (object) (num * this.damageMultiplier));
      }
      else
        CarnageView.instance.lastDamage = (PhotonPlayer) null;
      if (CarSpawner.instance.clone.GetComponent<LerpCar>().currentPathObj > 0)
        CarSpawner.instance.clone.GetComponent<Rigidbody>().AddExplosionForce(this.force, this.transform.position, this.radius);
    }
    GameObject gameObject = new GameObject("explosion");
    gameObject.transform.position = this.transform.position;
    AudioSource audioSource = gameObject.AddComponent<AudioSource>();
    gameObject.AddComponent<AutoDestroy>();
    audioSource.spatialBlend = 1f;
    audioSource.minDistance = 5f;
    audioSource.maxDistance = 100f;
    audioSource.clip = CarnageView.instance.explosionSound;
    audioSource.Play();
    GameObject original = this.damagerType != Damager.DamagerType.barrel ? CarnageView.instance.mineExplosionParticle : CarnageView.instance.normalExplosionParticle[(int) ObscuredPrefs.GetInt("quality", 1)];
    UnityEngine.Object.Instantiate<GameObject>(original, this.transform.position, Quaternion.identity).AddComponent<AutoDestroy>();
    UnityEngine.Object.Destroy((UnityEngine.Object) this.gameObject);
  }

  public enum DamagerType
  {
    mine,
    barrel,
    saw,
    flame,
  }
}
