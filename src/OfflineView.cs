/*
 * Runs a single-player checkpoint round whose rules depend on the room's "type" property. The time
 * and drift types count checkpoints toward pointsToGo. countDown starts from driftTimeToGo and
 * adds a shrinking bonus per checkpoint. drift also ends when elapsed time reaches driftTimeToGo.
 * Spawn moves the single checkpoint object through spawns in order. Each trigger by the local
 * car's body scores a point and respawns it. Update only runs the timers after StartGame has set
 * started.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class OfflineView : Photon.MonoBehaviour
{
    public static int score1;
    public static int score2;
    public static int score3;
    public static int driftTimeToGo;

    public UILabel[] myLabels;
    public ObscuredInt pcount = 0;
    public ObscuredFloat myTimer = 0;
    private ObscuredFloat pointTime;
    public ObscuredBool viplacheno = false;
    private ObscuredBool started = false, ended = false;
    public int pointsToGo = 5;
    public Skidmarks skdm;

    public ObscuredInt old = 0;
    public GameObject[] spawns;
    public GameObject point, menu, waypoint, controller;

    public float pointTimeUnsafe = 10;

    public LerpCar myCar;

    void Start ()
    {

        // Turns Photon's message queue back on so incoming events and RPCs are dispatched in this
        // scene.
        PhotonNetwork.isMessageQueueRunning = true;

        EasyFader.FadeOut(Color.black, 1f);

        if ((Menu.Level.Type)PhotonNetwork.room.customProperties["type"] == Menu.Level.Type.time)
        {
            myLabels[1].text = Localization.Get("GamePoints") + " " + pcount + " / " + pointsToGo;
            Spawn();
        }
        if ((Menu.Level.Type)PhotonNetwork.room.customProperties["type"] == Menu.Level.Type.countDown)
        {
            // countDown starts with driftTimeToGo seconds on the clock and a per-checkpoint bonus
            // of pointTimeUnsafe.
            myTimer = driftTimeToGo;
            pointTime = pointTimeUnsafe;

            myLabels[1].text = Localization.Get("GamePoints") + " " + pcount;
            Spawn();
        }
        if ((Menu.Level.Type)PhotonNetwork.room.customProperties["type"] == Menu.Level.Type.drift)
        {
            skdm.canDrift = true;
            myLabels[1].text = Localization.Get("GamePoints") + " " + pcount + " / " + pointsToGo;
            Spawn();
        }

        // Start calls StartGame locally and directly. CallPlayerReady is the path that sends it as
        // an RPC to all clients.
        StartGame();
    }
    public void CallPlayerReady()
    {
        photonView.RPC("StartGame", PhotonTargets.All);
    }
    [PunRPC]
    public void StartGame()
    {
        print("Game Started");
        started = true;

        // Every one of these four controller components must be present on myCar, since each
        // GetComponent result is dereferenced.
        myCar.GetComponent<MobileArrowCarController>().gameStarted = true;
        myCar.GetComponent<MobileCarController>().gameStarted = true;
        myCar.GetComponent<WheelCarController>().gameStarted = true;
        myCar.GetComponent<PhotonCarConroller>().gameStarted = true;
    }

    void Update ()
    {
        if (started)
        {
            #region таймеры
            //if this mods type is countdown subtract time from "myTimer" variable.
            if ((Menu.Level.Type)PhotonNetwork.room.customProperties["type"] == Menu.Level.Type.countDown)
            {
                myTimer -= Time.deltaTime;

                if (myTimer <= 0)
                {
                    EndCountDown();
                }
            }
            //else it just adds time to "myTimer"
            else
            {
                myTimer += Time.deltaTime;
            }

            //Just text info
            if ((Menu.Level.Type)PhotonNetwork.room.customProperties["type"] == Menu.Level.Type.drift ||
                (Menu.Level.Type)PhotonNetwork.room.customProperties["type"] == Menu.Level.Type.coins)
            {
                // Drift and coins show the time remaining, driftTimeToGo minus elapsed, which
                // NiceTime floors at 0:00. The other types show the value of myTimer directly.
                myLabels[0].text = Localization.Get("GameTime") + " " + NiceTime(driftTimeToGo - myTimer);
            }
            else
            {
                myLabels[0].text = Localization.Get("GameTime") + " " + NiceTime(myTimer);
            }
            #endregion

            #region таймер для Drift
            //Ends drift timer if was when standing this type of race
            if ((Menu.Level.Type)PhotonNetwork.room.customProperties["type"] == Menu.Level.Type.drift && myTimer >= driftTimeToGo)
            {
                // Clearing started stops the timers, so EndDrift is reached once through this
                // path.
                started = false;
                EndDrift();
            }
            #endregion
        }
    }

    void OnTriggerEnter (Collider other)
    {
        // Only a collider tagged "carBody" whose parent PhotonView is owned locally counts as a
        // pickup.
        if(other.tag == "carBody" && other.GetComponentInParent<PhotonView>().isMine)
        {
            // The checkpoint is moved before the point is counted, so the car leaves the trigger
            // it just entered.
            Spawn();
            pcount++;
            
            myLabels[1].text = Localization.Get("GamePoints") + " " + pcount + " / " + pointsToGo;
            if (pcount >= pointsToGo)
            {
                if ((Menu.Level.Type)PhotonNetwork.room.customProperties["type"] == Menu.Level.Type.time)
                {
                    EndTime();
                }
                if ((Menu.Level.Type)PhotonNetwork.room.customProperties["type"] == Menu.Level.Type.drift)
                {
                    EndDrift();
                }
            }

            if((Menu.Level.Type)PhotonNetwork.room.customProperties["type"] == Menu.Level.Type.countDown)
            {
                // Each checkpoint adds the current bonus and then lowers it by half a second. With
                // pointTimeUnsafe at 10 the gains are 10, 9.5, 9 and so on.
                myTimer += pointTime;
                pointTime -= 0.5f;
            }
        }
    }

    void Spawn()
    {
        // Advances cyclically from the last index. Because old starts at 0, the first spawn is
        // index 1; with three spawns the order is 1, 2, 0, 1.
        int spawnID = (int)old + 1;
        if (spawnID > spawns.Length - 1)
        {
            spawnID = 0;
        }
        old = spawnID;
        point.transform.position = spawns[spawnID].transform.position;
        point.transform.rotation = spawns[spawnID].transform.rotation;
        point.transform.localScale = spawns[spawnID].transform.localScale;
        waypoint.SetActive(true);
    }

    public void EndTime()
    {
    }

    public void EndDrift()
    {
    }

    public void EndCountDown()
    {
    }

    #region интеллектуальный таймер
    /// <summary>
    /// Formats as m:ss after clamping negatives to zero. For example, 125.7 gives "2:05" and -3
    /// gives "0:00".
    /// </summary>
    string NiceTime(float t)
    {
        if(t<0)
        {
            t = 0;
        }
        int minutes = Mathf.FloorToInt(t / 60);
        int seconds = Mathf.FloorToInt(t - minutes * 60);
        string niceTime = string.Format("{0:0}:{1:00}", minutes, seconds);
        return niceTime;
    }
    #endregion
}
