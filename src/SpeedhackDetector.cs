/*
 * Every 10 seconds, compares how much Photon server time passed with how much device real time
 * passed over the same interval. When the ratio strays outside 0.91 to 1.25, it disconnects from
 * Photon, first logging a PlayFab player event if the client is logged in. Photon connection
 * callbacks reset the server baseline, so an interval that spans a connection change is not
 * judged. OnCheatDetection reports once to a cloud script and quits the app half a second later.
 */
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine;

public class SpeedhackDetector : MonoBehaviour
{
    public static SpeedhackDetector instance;
    public float last_time_on_device;
    public double last_time_photon;
    public float dif;
    public double dif_photon;
    bool cheat;
    void Awake()
    {
        instance = this;
    }

	void Start ()
	{
        DontDestroyOnLoad(this);
        // The first check runs after 1 second, then every 10 seconds.
        InvokeRepeating("CheckTiming", 1.0f, 10f);
	}

    /// <summary>
    /// Zeroing last_time_photon makes the next check only record a baseline: dif_photon stays 0, so
    /// the comparison is skipped.
    /// </summary>
    void OnJoinedLobby()
    {
        last_time_photon = 0;
        dif = 0;
        dif_photon = 0;
    }

    void OnConnectedToMaster()
    {
        last_time_photon = 0;
        dif = 0;
        dif_photon = 0;
    }
    void OnDisconnectedFromPhoton()
    {
        last_time_photon = 0;
        dif = 0;
        dif_photon = 0;
    }
    void OnJoinedRoom()
    {
        last_time_photon = 0;
        dif = 0;
        dif_photon = 0;
    }

    void OnLeftRoom()
    {
        last_time_photon = 0;
        dif = 0;
        dif_photon = 0;
    }

    void CheckTiming()
    {
        if (PhotonNetwork.connected)
        {
            if (PhotonNetwork.connectionStateDetailed == ClientState.JoinedLobby || PhotonNetwork.connectionStateDetailed == ClientState.Joined)
            {
                // A zero value means there is no baseline yet, so no interval is measured.
                if (last_time_photon != 0)
                {
                    dif_photon = PhotonNetwork.time - last_time_photon;
                }
                last_time_photon = PhotonNetwork.time;

                // Refreshes the server timestamp that PhotonNetwork.time is derived from, ahead of
                // the next interval.
                PhotonNetwork.FetchServerTimestamp();

                // realtimeSinceStartup ignores timeScale, so the device side measures wall time.
                dif = Time.realtimeSinceStartup - last_time_on_device;
                last_time_on_device = Time.realtimeSinceStartup;

                if (dif != 0 && dif_photon > 0)
                {
                    // For example, a device interval of 10 s against 13 s of server time gives 1.3
                    // and trips the check; 9 s gives 0.9 and trips it as well.
                    if (dif_photon / dif > 1.25 || dif_photon / dif < 0.91f)
                    {
                        if (PlayFabClientAPI.IsClientLoggedIn())
                        {
                            Dictionary<string, object> eventData = new Dictionary<string, object>();
                            eventData["speedhack_dif"] = dif + " | " + dif_photon;
                            var request = new WriteClientPlayerEventRequest()
                            {
                                EventName = "player_speedhack",
                                Body = eventData
                            };
                            PlayFabClientAPI.WritePlayerEvent(request, result => { }, error => Debug.Log(error.ErrorMessage));
                        }

                        PhotonNetwork.Disconnect();
                    }
                }
            }
        }
    }

    public void OnCheatDetection()
    {
        // This guard makes repeated detections report and schedule Quit only once.
        if (!cheat)
        {
            cheat = true;
            if (PlayFabClientAPI.IsClientLoggedIn())
            {
                ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() { FunctionName = "GGDetected" };
                PlayFabClientAPI.ExecuteCloudScript(request, result => { }, error => Debug.Log(error.ErrorMessage));
            }
            Invoke("Quit", 0.5f);
        }
    }

    void Quit()
    {
        Application.Quit();
    }
}
