/*
 * Runs a networked object whose owner sends its pose to other clients once a second. A client
 * whose own car bumps it can take it over. When its owner drives it into an object tagged "gate",
 * it is destroyed on every client. Ownership changes are rate-limited by lastOwnerTransferTime,
 * which Start and OnOwnershipTransfered set and OnCollisionEnter compares against server time.
 */
using UnityEngine;
using Photon;
using CodeStage.AntiCheat.ObscuredTypes;

public class Telejka : Photon.MonoBehaviour
{
    public ParticleSystem particle;

    public AudioSource audio;

    void Start()
    {
        InvokeRepeating("SendData", 1, 1);

        // Sets the cooldown start in the future, so with the default 2000 ms no takeover can
        // happen until 4000 ms after Start.
        lastOwnerTransferTime = PhotonNetwork.ServerTimestamp + ownerTransferDelay;

    }

    private ObscuredInt lastOwnerTransferTime = 0;
    public int ownerTransferDelay = 2000;


    private void OnCollisionEnter(Collision collision)
    {





        if (collision.gameObject.tag == "gate")
        {
            // Only the owner sends the RPC, so a single collision destroys the object once on
            // every client.
            if (photonView.isMine)
            {
                photonView.RPC("DestroyTelejka", PhotonTargets.All);
                GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
              .SetEventCategory("Quest")
              .SetEventAction("Pit")
              .SetEventLabel("DestroyTelejka"));
               
            }

        }

        //___________
        if (collision.gameObject.tag == "Car")
        {

            // A takeover needs the bumping car to be this client's, the object to be someone
            // else's, the cooldown to have passed and ping below 500 ms.
            if (collision.gameObject.GetComponentInParent<PhotonView>())
            {
                if (collision.gameObject.GetComponentInParent<PhotonView>().isMine)
                    if (!photonView.isMine)

                        if (PhotonNetwork.ServerTimestamp > (int)lastOwnerTransferTime + ownerTransferDelay)
                    {
                        // Simple anti filters
                        if (PhotonNetwork.GetPing() < 500)
                        {
                            photonView.TransferOwnership(PhotonNetwork.player);
                        }
                    }
            }

        }


    }

    private void SendData()
    {
        // Only the owner broadcasts its pose; the other clients apply it in SetPosition.
        if (photonView.isMine)   //передает в ксю позицию и углы авто всем кроме меня
        {
            photonView.RPC("SetPosition", PhotonTargets.Others, transform.position, transform.localRotation.eulerAngles);

        }
    }

    [PunRPC]
    public void SetPosition(Vector3 pos, Vector3 rot)
    {

        // x == x is false only for NaN, so a NaN x in either vector drops the update; the y and z
        // components are not checked.
        if (pos.x == pos.x && rot.x == rot.x)
        {
            transform.position = pos;
            Quaternion localRotation = Quaternion.Euler(rot);
            transform.localRotation = localRotation;

        }

    }

    void OnOwnershipTransfered()
    {
        // Save current time
        lastOwnerTransferTime = PhotonNetwork.ServerTimestamp;
    }

    [PunRPC]
    public void DestroyTelejka()
    {

        for (int i = 0; i < Xraysystem.instance.xrayboxes.Length; i++)
        {
            Xraysystem.instance.xrayboxes[i].StartInvoke();
        }

        Xraysystem.instance.telejkaDestroyed = true;

        audio.Play();
        Xraysystem.instance.gates.SetActive(false);
        particle.Play();
        Destroy(gameObject);
    }
}
