/*
 * Runs the in-match session for a Photon room. On start it shows the rules panel for the room's
 * mode the first few times and turns on the objects tied to that mode. Each frame it drops the
 * connection after a long silence and colors a ping indicator. AddX2 registers this object as the
 * rewarded-video listener and shows the "x2" placement. Once the video is shown, Update hides the
 * x2 button. A finished reward sends the current money to a PlayFab cloud script and, on success,
 * adds it to a local counter.
 */
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using CodeStage.AntiCheat.ObscuredTypes;
using PlayFab;
using PlayFab.ClientModels;
using System;
using UnityEngine;

public class ModeController : MonoBehaviour, IRewardedVideoAdListener
{
    /// <summary>
    /// Start activates every object in GO when the room's "mode" property equals modeID.
    /// </summary>
    [Serializable]
    public class GameMode
    {
        public int modeID;
        public GameObject[] GO;
    }
    [Serializable]
    public class Career
    {
        public int careerID;
        public GameObject[] GO;
    }
    public static ModeController instance;
    public GameMode[] modes;
    public ObscuredInt money = 0;

    private ObscuredBool videoShown;
    /// <summary>
    /// Starting at int.MinValue lets the first real socket timestamp compare greater, so the idle
    /// timer resets on the first Update.
    /// </summary>
    private int timestampOfLastSocketReceive = int.MinValue;
    private float timeSinceLastData;
    private Color green = new Color(40f / 255f, 165f / 255f, 40f / 255f);
    private Color yellow = new Color(195f / 255f, 169f / 255f, 47f / 255f);
    private Color red = new Color(195f / 255f, 47f / 255f, 47f / 255f);
    private int lastPing;
    /// <summary>
    /// Stays 0 until the first Update. After that it is 1 for ping below 300, 2 for 300 to 499 and
    /// 3 for 500 or more. It also scales how long the ping icon stays visible.
    /// </summary>
    private int currentStatus;
    private float timeStatusChanged;
    private static Action<PlayFabError> rm;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        if (!PhotonNetwork.offlineMode)
        {
            // Each mode has its own counter key. The panel appears while the stored count is 0, 1
            // or 2, so it shows on three starts and then never again.
            string rulesSave = "GameRules" + (int)PhotonNetwork.room.customProperties["mode"];
            if (ObscuredPrefs.GetInt(rulesSave, 0) < 3)
            {
                ObscuredPrefs.SetInt(rulesSave, ObscuredPrefs.GetInt(rulesSave, 0) + 1);
                UIObject.instance.rulesMenu.SetActive(true);
                UIObject.instance.rulesLabel.text = Localization.Get("GameRules" + (int)PhotonNetwork.room.customProperties["mode"]);
            }

            foreach (var mode in modes)
            {
                if (PhotonNetwork.inRoom && mode.modeID == (int)PhotonNetwork.room.customProperties["mode"])
                {
                    foreach (var GO in mode.GO)
                    {
                        GO.SetActive(true);
                    }
                }
            }
        }
    }

    void Update()
    {
        if (videoShown)
        {
            UIObject.instance.x2.SetActive(false);
        }

        // Any newer receive timestamp resets the silence timer. Otherwise it grows by deltaTime,
        // and once it passes 15 seconds while still connected the client disconnects.
        if (PhotonNetwork.networkingPeer.TimestampOfLastSocketReceive > timestampOfLastSocketReceive)
        {
            timestampOfLastSocketReceive = PhotonNetwork.networkingPeer.TimestampOfLastSocketReceive;
            timeSinceLastData = 0;
        }
        timeSinceLastData += Time.deltaTime;

        if (timeSinceLastData > 15 && PhotonNetwork.connected)
        {
            PhotonNetwork.Disconnect();
        }

        lastPing = PhotonNetwork.GetPing();

        // The three ping ranges do not overlap, so at most one branch runs per frame. The
        // currentStatus test makes a branch run only when the band changes, recording when it
        // changed.
        if (lastPing < 300 && currentStatus != 1)
        {
            currentStatus = 1;
            timeStatusChanged = Time.realtimeSinceStartup;

            UIObject.instance.pingIcon.SetActive(true);
            UIObject.instance.pingIcon.GetComponent<UISprite>().color = green;
        }
        if (lastPing >= 300 && lastPing < 500 && currentStatus != 2)
        {
            currentStatus = 2;
            timeStatusChanged = Time.realtimeSinceStartup;

            UIObject.instance.pingIcon.SetActive(true);
            UIObject.instance.pingIcon.GetComponent<UISprite>().color = yellow;
        }
        if (lastPing >= 500 && currentStatus != 3)
        {
            currentStatus = 3;
            timeStatusChanged = Time.realtimeSinceStartup;

            UIObject.instance.pingIcon.SetActive(true);
            UIObject.instance.pingIcon.GetComponent<UISprite>().color = red;
        }

        // The icon is hidden 2 seconds after turning green and 4 seconds after turning yellow.
        // While red it stays visible. Example: a switch to yellow at t=10 hides the icon once t
        // passes 14.
        if (Time.realtimeSinceStartup > timeStatusChanged + 2 * currentStatus && currentStatus != 3 && UIObject.instance.pingIcon != null)
        {
            UIObject.instance.pingIcon.SetActive(false);
        }
    }

    public void CloseRules()
    {
        UIObject.instance.rulesMenu.SetActive(false);
    }

    public void AddX2()
    {
        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().
            SetEventCategory("Game").
            SetEventAction("AddX2").
            SetEventLabel("ShowVideo"));

        // Callbacks are registered before showing, so the finished event for this placement
        // reaches this object.
        Appodeal.setRewardedVideoCallbacks(this);
        Appodeal.show(Appodeal.REWARDED_VIDEO, "x2");
    }

    public void onRewardedVideoLoaded() { }

    public void onRewardedVideoFailedToLoad() { }

    public void onRewardedVideoShown()
    {
        videoShown = true;
    }

    public void onRewardedVideoClosed(bool finished) { }

    public void onRewardedVideoFinished(int amount, string name)
    {
        // The reward is granted only for the "x2" placement with an amount of exactly 1.
        if (name == "x2" && amount == 1)
        {
            GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().
            SetEventCategory("Game").
            SetEventAction("AddX2").
            SetEventLabel("VideoShown"));

            if (PlayFabClientAPI.IsClientLoggedIn())
            {
                // Passes the current money as "count" to the "X2" cloud script. On success the
                // same amount is added to "rcount" in ObscuredPrefs; on failure the error message
                // is only logged.
                var execRequest = new ExecuteCloudScriptRequest
                {
                    FunctionName = "X2",
                    FunctionParameter = new
                {
                    count = (int)money
                }
                };
                PlayFab.PlayFabClientAPI.ExecuteCloudScript(execRequest,
                    (result) =>
                    {
                        ObscuredPrefs.SetInt("rcount", ObscuredPrefs.GetInt("rcount") + (int)money);

                    },
                    (error) =>
                    {
                        Debug.Log(error.ErrorMessage);
                    });
            }
        }
    }
}
