using System;
using UnityEngine;

/// <summary>
/// Quest state for the hidden track: the three flags are the authoritative copy the master client
/// replays to players who join later.
/// </summary>
public class Xraysystem : Photon.MonoBehaviour
{
    public static Xraysystem instance;
    public Xraybox[] xrayboxes;
    public Xraypoint[] xraypoints;
    public GameObject telejka;
    public GameObject gates;
    public GameObject arenaLid;
    public GameObject invisibleTrack;
    public GameObject artefact;
    public GameObject artefactLid;
    public Transform belazSpawn;
    public bool telejkaDestroyed;
    public bool trackVisible;
    public bool belazSpawned;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Each client asks the master on start so that a late joiner catches up on quest steps that
    /// already happened before it arrived.
    /// </summary>
    private void Start()
    {
        base.photonView.RPC("AskForQuest", PhotonTargets.MasterClient, new object[0]);
    }

    private void Update()
    {
        if (!this.trackVisible)
        {
            int num = 0;
            Xraypoint[] xraypoints = this.xraypoints;
            int i = 0;
            int length = xraypoints.Length;
            while (i < length)
            {
                Xraypoint xraypoint = xraypoints[i];
                if (xraypoint.isOn)
                {
                    num++;
                }
                i++;
            }
            // Only the master broadcasts, so the reveal is sent once per frame at most and stops
            // once CallShowTrack sets trackVisible. Exactly three lit points are needed; a count
            // of four would never trigger.
            if (num == 3 && PhotonNetwork.isMasterClient)
            {
                base.photonView.RPC("CallShowTrack", PhotonTargets.All, new object[0]);
                GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().SetEventCategory("Quest").SetEventAction("Pit").SetEventLabel("ShowTrack"));
            }
        }
    }

    [PunRPC]
    public void AskForQuest(PhotonMessageInfo info)
    {
        if (this.telejkaDestroyed)
        {
            base.photonView.RPC("CallDestroyTelejka", info.sender, new object[0]);
        }
        if (this.trackVisible)
        {
            base.photonView.RPC("CallShowTrack", info.sender, new object[0]);
        }
        if (this.belazSpawned)
        {
            base.photonView.RPC("CallBelazSpawned", info.sender, new object[0]);
        }
    }

    [PunRPC]
    public void CallDestroyTelejka()
    {
        Xraysystem.instance.gates.SetActive(false);
        this.telejkaDestroyed = true;
        UnityEngine.Object.Destroy(this.telejka);
        Xraybox[] array = this.xrayboxes;
        for (int i = 0; i < array.Length; i++)
        {
            Xraybox xraybox = array[i];
            xraybox.StartInvoke();
        }
    }

    [PunRPC]
    public void CallShowTrack()
    {
        // Thins the fog so that the revealed track can be seen from a distance.
        RenderSettings.fogDensity = 0.006f;
        this.trackVisible = true;
        this.arenaLid.SetActive(false);
        this.invisibleTrack.SetActive(true);
        this.artefact.SetActive(true);
        this.artefactLid.SetActive(false);
    }

    [PunRPC]
    public void CallBelazSpawned()
    {
        this.belazSpawned = true;
        this.artefact.SetActive(false);
    }

    public void SpawnBelaz()
    {
        GameObject gameObject = PhotonNetwork.Instantiate("Belaz", this.belazSpawn.position, this.belazSpawn.rotation, 0);
        CarCameras.instance.target = gameObject.transform;
        CarCameras.instance.distance = 15f;
        CarCameras.instance.height = 7f;
        CarCameras.instance.pitchAngle = -6f;
        CarSpawner.instance.clone = gameObject;
        CarSpawner.instance._cloneMass = gameObject.GetComponent<Rigidbody>().mass;
        base.photonView.RPC("CallBelazSpawned", PhotonTargets.All, new object[0]);
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().SetEventCategory("Quest").SetEventAction("Pit").SetEventLabel("SpawnBelaz"));
    }
}
