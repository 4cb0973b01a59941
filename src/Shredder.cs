/*
 * When the local player's car body enters, shows the fatality overlay and fills it over one
 * second.
 */
using UnityEngine;

public class Shredder : MonoBehaviour
{
    public GameObject fatality;
    private float timer;
    private bool triggered;
    private bool spawned;
    private void OnTriggerEnter(Collider other)
    {
        if (triggered) return;
        if (PhotonNetwork.connected && PhotonNetwork.inRoom && other.tag == "carBody" && other.GetComponentInParent<PhotonView>().isMine)
        {
            triggered = true;
            fatality.SetActive(true);
        }
    }

    private void Update()
    {
        if (!triggered) return;
        timer += Time.deltaTime;
        fatality.GetComponent<UITexture>().fillAmount = Mathf.Clamp01(timer);
        // Past one second the car and its buffered RPCs are destroyed and a car box is launched
        // instead, once, guarded by spawned.
        if (timer > 1f && !spawned)
        {
            spawned = true;
            CarSpawner.instance.ChangeCamera2(0);
            PhotonNetwork.RemoveRPCs(CarSpawner.instance.clone.GetComponent<PhotonView>());
            PhotonNetwork.Destroy(CarSpawner.instance.clone);
            JunkQuest.instance.SpawnCarBox();
        }
        // Past 4.5 seconds the overlay and this shredder are deactivated, which stops Update for
        // good.
        if (timer > 4.5f)
        {
            fatality.SetActive(false);
            gameObject.SetActive(false);
        }
    }
}
