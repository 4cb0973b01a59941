/*
 * Handles a networked box that, like Telejka, changes owner when a local car bumps it, and sends
 * its pose to other clients each second once StartInvoke has run. Every frame it claims a free
 * point from Xraysystem.instance.xraypoints that lies within 20 units, or releases its own point
 * once it is beyond 20. It switches its green and red markers to match and sets its audio volume
 * from the nearest point it considered. The claim state lives on each point, so one point serves
 * one box at a time.
 */
using UnityEngine;
using Photon;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(AudioSource))]
public class Xraybox : Photon.MonoBehaviour
{

    private AudioSource audio;

    private ObscuredInt lastOwnerTransferTime = 0;
    public int ownerTransferDelay = 2000;

    public GameObject red;
    public GameObject green;



    //___________
    private void OnCollisionEnter(Collision collision)
    {

        if (collision.gameObject.tag == "Car")
        {

            if (collision.gameObject.GetComponentInParent<PhotonView>())
            {
                // Same takeover rules as Telejka: a local car, a remote box, an expired cooldown
                // and ping under 500 ms.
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


    private void Awake()
    {
        audio = GetComponent<AudioSource>();

    }


    void Start()
    {

        lastOwnerTransferTime = PhotonNetwork.ServerTimestamp + ownerTransferDelay;

    }

    public void StartInvoke()
    {
        // Pose sending starts only when this is called; Telejka.DestroyTelejka calls it on every
        // box in Xraysystem.instance.xrayboxes.
        InvokeRepeating("SendData", 1, 1);

    }

    private void SendData()
    {
        if (photonView.isMine)   //передает в ксю позицию и углы авто всем кроме меня
        {
            photonView.RPC("SetPosition", PhotonTargets.Others, transform.position, transform.localRotation.eulerAngles);

        }
    }

    [PunRPC]
    public void SetPosition(Vector3 pos, Vector3 rot)
    {

        if (pos.x == pos.x && rot.x == rot.x)
        {
            transform.position = pos;
            transform.localRotation = Quaternion.Euler(rot);
           
        }

    }

    void OnOwnershipTransfered()
    {
        // Save current time
        lastOwnerTransferTime = PhotonNetwork.ServerTimestamp;
    }


    void Update()
    {

        float minDist = Mathf.Infinity;
        foreach (var xraypoint in Xraysystem.instance.xraypoints)
        {
            if (xraypoint.isOn)
            {
                // Points held by another box are skipped and do not count toward the nearest
                // distance.
                if (xraypoint.xraybox != this)
                    continue;
                var dist = (transform.position - xraypoint.transform.position).magnitude;
                if (dist < minDist)
                    minDist = dist;


                if (dist > 20)
                {
                    xraypoint.isOn = false;
                    xraypoint.xraybox = null;
                    green.SetActive(false);
                    red.SetActive(true);
                }

            }
            else
            {
                var dist = (transform.position - xraypoint.transform.position).magnitude;
                if (dist < minDist)
                    minDist = dist;
                if (dist < 20)
                {
                    xraypoint.isOn = true;
                    xraypoint.xraybox = this;
                    green.SetActive(true);
                    red.SetActive(false);
                    // Stops at the first point claimed, so later points are not examined this
                    // frame.
                    break;
                }
            }
        }

        if (minDist < 200)
        {
            if (!audio.isPlaying)
                audio.Play();
            // Volume falls linearly with distance, so 50 units gives (200 - 50) / 200 = 0.75. If
            // no point was considered, minDist stays infinite and the sound stops.
            audio.volume = (200 - minDist) / 200;
        }
        else
        {
            audio.Stop();
        }
    }

}
