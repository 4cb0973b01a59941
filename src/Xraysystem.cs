/*
 * Coordinates a quest across Photon clients. Once three xray points are lit, the master client
 * broadcasts CallShowTrack, and separate RPCs destroy the telejka and gates or record the Belaz
 * spawn. The progress flags change only inside those RPC handlers, so each client's copy follows
 * the RPCs it receives. A starting client asks the master for the steps already done.
 */
using System;
using UnityEngine;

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

    private void Start()
    {
        photonView.RPC("AskForQuest", PhotonTargets.MasterClient);
    }

    private void Update()
    {
        if (!trackVisible)
        {
            int litPoints = 0;
            foreach (Xraypoint xraypoint in xraypoints)
            {
                if (xraypoint.isOn)
                {
                    litPoints++;
                }
            }
            // Requires exactly three lit points, and only the master client sends, so clients do
            // not each broadcast the reveal.
            if (litPoints == 3 && PhotonNetwork.isMasterClient)
            {
                photonView.RPC("CallShowTrack", PhotonTargets.All);
                GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().SetEventCategory("Quest").SetEventAction("Pit").SetEventLabel("ShowTrack"));
            }
        }
    }

    [PunRPC]
    public void AskForQuest(PhotonMessageInfo info)
    {
        // Each flag that is set replays its matching RPC to the asking sender only, which brings
        // that client to the current quest state.
        if (this.telejkaDestroyed)
        {
            photonView.RPC("CallDestroyTelejka", info.sender);
        }
        if (this.trackVisible)
        {
            photonView.RPC("CallShowTrack", info.sender);
        }
        if (this.belazSpawned)
        {
            photonView.RPC("CallBelazSpawned", info.sender);
        }
    }

    [PunRPC]
    public void CallDestroyTelejka()
    {
        Xraysystem.instance.gates.SetActive(false);
        this.telejkaDestroyed = true;
        UnityEngine.Object.Destroy(this.telejka);
        foreach (Xraybox xraybox in xrayboxes)
        {
            xraybox.StartInvoke();
        }
    }

    [PunRPC]
    public void CallShowTrack()
    {
        // Thins the fog to 0.006 while removing the arena lid and artefact lid and activating the
        // track and artefact.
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

    /// <summary>
    /// Spawns Belaz through PhotonNetwork at belazSpawn and points CarCameras at it with a farther,
    /// higher view. It registers the Belaz and its mass with CarSpawner, then broadcasts
    /// CallBelazSpawned so every client records the spawn and hides the artefact.
    /// </summary>
    public void SpawnBelaz()
    {
        GameObject belaz = PhotonNetwork.Instantiate("Belaz", belazSpawn.position, belazSpawn.rotation, 0);
        CarCameras.instance.target = belaz.transform;
        CarCameras.instance.distance = 15f;
        CarCameras.instance.height = 7f;
        CarCameras.instance.pitchAngle = -6f;
        CarSpawner.instance.clone = belaz;
        CarSpawner.instance._cloneMass = belaz.GetComponent<Rigidbody>().mass;
        photonView.RPC("CallBelazSpawned", PhotonTargets.All);
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().SetEventCategory("Quest").SetEventAction("Pit").SetEventLabel("SpawnBelaz"));
    }
}
