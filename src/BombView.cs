/*
 * Runs a round of a bomb-passing mode over Photon. Players report ready, then the master client
 * starts the round and hands the bomb to a random player. Every client adds frame time to
 * whichever car holds the bomb. Cars are sorted by that time, lowest first, and the sorted order
 * drives the scoreboard and the final ranks. Ownership changes travel as SetNewOwner RPCs stamped
 * with network time, and the master re-picks a holder when none is set. ShowResults shows the
 * local rank and time, sets the prize and reports results through PlayFab.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(PhotonView))]
public class BombView : Photon.MonoBehaviour {

    /// <summary>
    /// Holds the most recently awakened instance; a later Awake replaces it.
    /// </summary>
    public static BombView instance;
    /// <summary>
    /// Network time of the last accepted ownership change. While a car holds the bomb, SetNewOwner
    /// drops anything older.
    /// </summary>
    private ObscuredDouble lasttime = 0;
    private ObscuredBool started = false;
    /// <summary>
    /// Once true, the rewards block in ShowResults is skipped and SetNewOwner ignores further
    /// changes.
    /// </summary>
    public ObscuredBool ended = false;

    public PhotonPlayer bombOwner;
    public LerpCar ownerCar;

    public List<LerpCar> listCars;

    /// <summary>
    /// Counts PlayerReady RPCs received on this client; only the master's count can start the
    /// round.
    /// </summary>
    private ObscuredInt hostPlayersReady = 0;

    private string debug1, debug2, debug3, debug4, debug5;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        EasyFader.FadeOut(Color.black, 1f);
        UIObject.instance.waitingLabel.SetActive(!started);
        // Starts the round after 10 seconds even if not everyone reported ready, provided this
        // client is then master and the round hasn't started.
        Invoke("CheckPlayersForce", 10f);

        for (int i = 0; i < UIObject.instance.playerList.playerLables.Length; i++)
        {
            // Each scoreboard name button calls CarSpawner's OpenFriendAdd with that label's
            // PlayerName as its argument. The button's existing handlers are cleared first, so
            // handlers don't pile up.
            EventDelegate ev = new EventDelegate(CarSpawner.instance, "OpenFriendAdd");
            EventDelegate.Parameter p = new EventDelegate.Parameter(UIObject.instance.playerList.playerLables[i].GetComponent<PlayerName>(), "player");
            ev.parameters.SetValue(p, 0);
            UIObject.instance.playerList.playerLables[i].name.GetComponent<UIButton>().onClick.Clear();
            UIObject.instance.playerList.playerLables[i].name.GetComponent<UIButton>().onClick.Add(ev);
        }
    }

    public void CallPlayerReady()
    {
        // Sent to all clients so every client's counter moves, including whichever client is
        // master.
        photonView.RPC("PlayerReady", PhotonTargets.All);
    }

    [PunRPC]
    public void PlayerReady()
    {
        hostPlayersReady++;
        CheckPlayers();
        // Also runs here, so cars are unlocked when a player reports ready after the round has
        // already started.
        StartEngine();
    }

    void CheckPlayers()
    {
        // Example: in a 4-player room, the fourth PlayerReady seen on the master starts the round.
        // The started flag then blocks a second start.
        if ((int)hostPlayersReady >= PhotonNetwork.room.playerCount && PhotonNetwork.isMasterClient && !started)
        {
            photonView.RPC("StartGame", PhotonTargets.AllBuffered);
            // Integer Random.Range excludes its upper bound, so any player index can come out.
            // Both RPCs are buffered, so players who join later replay the start and the first
            // owner.
            photonView.RPC("SetNewOwner", PhotonTargets.AllBuffered, PhotonNetwork.playerList[UnityEngine.Random.Range(0, PhotonNetwork.playerList.Length)], PhotonNetwork.time);
        }
    }

    void CheckPlayersForce()
    {
        if (PhotonNetwork.isMasterClient && !started)
        {
            photonView.RPC("StartGame", PhotonTargets.AllBuffered);
            photonView.RPC("SetNewOwner", PhotonTargets.AllBuffered, PhotonNetwork.playerList[UnityEngine.Random.Range(0, PhotonNetwork.playerList.Length)], PhotonNetwork.time);
        }
    }

    [PunRPC]
    public void StartGame()
    {
        // Runs on every client, including late joiners through the buffer, and hides the waiting
        // label.
        started = true;
        UIObject.instance.waitingLabel.SetActive(!started);
        StartEngine();
    }

    void StartEngine()
    {
        // Until StartGame has run, cars stay locked. Each car is expected to carry all four
        // controller components.
        if (started)
        {
            for (int i = 0; i < listCars.Count; i++)
                if (listCars[i] != null)
                {
                    listCars[i].GetComponent<MobileArrowCarController>().gameStarted = true;
                    listCars[i].GetComponent<MobileCarController>().gameStarted = true;
                    listCars[i].GetComponent<WheelCarController>().gameStarted = true;
                    listCars[i].GetComponent<PhotonCarConroller>().gameStarted = true;
                }
        }
    }

    public void CallEnd()
    {
        if (started)
        {
            // Cleared before sending, so repeated calls on this client send EndBombGame only once.
            started = false;
            photonView.RPC("EndBombGame", PhotonTargets.All);
        }
    }

    [PunRPC]
    public void EndBombGame()
    {
        ShowResults();
    }

    void OnMasterClientSwitched(PhotonPlayer newMaster)
    {
        // Only the client that just became master repairs state. It rechecks readiness, rebuilds
        // the car list and picks a holder if there is none, then repeats the null-holder check
        // after 2 seconds.
        if (newMaster.ID == PhotonNetwork.player.ID)
        {
            CheckPlayers();
            UpdateListCars();
            if (bombOwner == null)
                photonView.RPC("SetNewOwner", PhotonTargets.All, PhotonNetwork.playerList[UnityEngine.Random.Range(0, PhotonNetwork.playerList.Length)], PhotonNetwork.time);
            Invoke("CheckNullOwner", 2f);
        }
    }

    void CheckNullOwner()
    {
        if (PhotonNetwork.isMasterClient && bombOwner == null)
            photonView.RPC("SetNewOwner", PhotonTargets.All, PhotonNetwork.playerList[UnityEngine.Random.Range(0, PhotonNetwork.playerList.Length)], PhotonNetwork.time);
    }

    void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        try
        {
            debug5 = PhotonNetwork.playerList.Length + " players: ";
            foreach (PhotonPlayer p in PhotonNetwork.playerList)
            {
                debug5 = debug5 + p.name + ", ";
            }

            debug1 = "Player " + player.name + " disconnected";
            if (bombOwner == player)
                debug2 = "He had bomb";
            else
                debug2 = string.Empty;

            // Only the master reassigns a bomb held by the leaving player, picking a random player
            // from the current list.
            if (bombOwner == player && PhotonNetwork.isMasterClient)
            {
                int i = UnityEngine.Random.Range(0, PhotonNetwork.playerList.Length);
                debug4 = "Master sets new owner: " + PhotonNetwork.playerList[i].name;
                photonView.RPC("SetNewOwner", PhotonTargets.All, PhotonNetwork.playerList[i], PhotonNetwork.time);
            }

            if (PhotonNetwork.isMasterClient)
            {
                // The master clears the leaver's buffered RPCs and network objects, so later
                // joiners don't replay or see them.
                PhotonNetwork.RemoveRPCs(player);
                PhotonNetwork.DestroyPlayerObjects(player);
            }

            // Rechecked a second later: with one player fewer, the ready count may now reach the
            // room's player count.
            Invoke("CheckPlayers", 1f);
        }
        catch
        {

            debug4 = "EXCEPTION when player disconnected";
        }
        // Placed outside the try, so the list rebuild and the null-owner check are scheduled even
        // if the body above threw.
        Invoke("UpdateListCars", 1f);
        Invoke("CheckNullOwner", 2f);
    }

    // Update is called once per frame
    void Update()
    {
        try
        {
            if (PhotonNetwork.connected && PhotonNetwork.inRoom)
            {
                // Every client adds this time itself, so timeWithCrown is counted locally on each
                // client rather than sent.
                if (bombOwner != null)
                {
                    ownerCar.timeWithCrown += Time.deltaTime;

                    // Sorts ascending by time holding the bomb, so index 0 has the least time.
                    // Ties go to the lower owner ID, or stay tied if either owner is null.
                    // Example: times 12, 5 and 5, with IDs 3 and 1 on the fives, sort as ID 1, ID
                    // 3, then 12.
                    if (listCars.Count > 1)
                        listCars.Sort((y, x) => y.timeWithCrown.CompareTo(x.timeWithCrown) == 0 ? (y.photonView.owner == null || x.photonView.owner == null ? y.timeWithCrown.CompareTo(x.timeWithCrown) : y.photonView.owner.ID.CompareTo(x.photonView.owner.ID)) : y.timeWithCrown.CompareTo(x.timeWithCrown));
                }
            }
            else
            {
                UIObject.instance.disconnected.SetActive(true);
            }

            // Label i shows the car at sorted position i, so the board reads in rank order. Cars
            // without a view or owner leave their label unchanged.
            for (int i = 0; i < listCars.Count; i++)
            {
                if (listCars[i] != null && listCars[i].GetComponent<PhotonView>() != null && listCars[i].GetComponent<PhotonView>().owner != null)
                {
                    UIObject.instance.playerList.playerLables[i].gameObject.SetActive(true);

                    // Puts the clan tag in NGUI markup, colored by clan level, in front of the
                    // owner's name.
                    UIObject.instance.playerList.playerLables[i].name.text = (!String.IsNullOrEmpty(listCars[i].clan) ? "[b][[" + Clan.LevelToColor(listCars[i].clanLevel) + "]" + listCars[i].clan + "[ffffff]][/b]" : string.Empty)+listCars[i].GetComponent<PhotonView>().owner.name;
                    UIObject.instance.playerList.playerLables[i].scoreGO.SetActive(true);
                    // Shown in whole seconds as minutes and seconds; for example, 75.9 becomes
                    // 1:15.
                    UIObject.instance.playerList.playerLables[i].score.text = NiceTime(Mathf.Floor(listCars[i].timeWithCrown));

                    // Stores the owner's nickname and user ID on the label's PlayerName, the
                    // object passed to the friend-add handler wired in Start.
                    UIObject.instance.playerList.playerLables[i].GetComponent<PlayerName>().playerName = listCars[i].photonView.owner.NickName;
                    UIObject.instance.playerList.playerLables[i].GetComponent<PlayerName>().playerID = listCars[i].photonView.owner.UserId;
                }
            }
        }
        catch
        {

        }
    }

    [PunRPC]
    public void SetNewOwner(PhotonPlayer newOwner, double timestamp)
    {
        // Rebuilt first, so a car spawned since the last rebuild can be found.
        UpdateListCars();
        try
        {
            debug3 = "New owner: " + newOwner.name;
            if (ended)
                return;
            LerpCar newCar = null;
            // If several cars share this owner, the last one found is used. If none matches, the
            // current holder stays as it is.
            foreach (LerpCar lc in listCars)
            {
                if (lc != null && lc.photonView != null && lc.photonView.owner == newOwner)
                {
                    newCar = lc;
                }
            }
            if (newCar == null)
            {
                debug4 = "Car not found";
                return;
            }

            if (ownerCar != null)
            {
                // Drops an assignment older than the accepted one, such as a buffered replay or a
                // late message. With no current car, any timestamp is accepted.
                if (timestamp < lasttime)
                    return;

                ownerCar.myBomb.SetActive(false);
                // The previous holder's car is given a timeWaitCrown of 5 seconds.
                ownerCar.timeWaitCrown = 5f;
            }
            lasttime = timestamp;
            bombOwner = newOwner;
            ownerCar = newCar;
            ownerCar.myBomb.SetActive(true);
            // Only the client that now holds the bomb plays the sound.
            if (newOwner == PhotonNetwork.player)
            {
                this.GetComponent<AudioSource>().Play();
            }
        }
        catch
        {
            debug4 = "EXCEPTION when setting new owner";
        }
    }

    public void RemoveOwner()
    {
        // With no owner, Update stops adding time to any car.
        bombOwner = null;
        ownerCar = null;
    }

    public void UpdateListCars()
    {
        try
        {
            // Rebuilt from every LerpCar in the scene, so destroyed cars drop out. The order stays
            // unsorted until the next Update with a holder.
            LerpCar[] lerp = FindObjectsOfType(typeof(LerpCar)) as LerpCar[];
            listCars = new List<LerpCar>();
            foreach (LerpCar l in lerp)
                listCars.Add(l);

            // Labels past the car count are hidden, except after the round has ended, so the final
            // board stays as it is.
            for (int i = listCars.Count; i < UIObject.instance.playerList.playerLables.Length; i++)
                if(!ended)
                    UIObject.instance.playerList.playerLables[i].gameObject.SetActive(false);
        }
        catch
        {
            print("Bomb UpdateListCars Exception");
        }
    }

    public void AddToListCars(LerpCar lerp)
    {
        // Appends without a duplicate check; the next UpdateListCars replaces the whole list.
        listCars.Add(lerp);
    }

    public void ShowResults()
    {
        if (PhotonNetwork.connected && PhotonNetwork.inRoom)
        {
            // Stays 0 for any rank and room size pair not covered by the table below.
            ObscuredInt money = 0;
            // Clearing the owner freezes every car's time before the ranks are read.
            RemoveOwner();
            if (UIObject.instance.controller != null)
                Destroy(UIObject.instance.controller);

            UIObject.instance.waitingLabel.SetActive(false);
            UIObject.instance.finishMenu.SetActive(true);

            // The reward and reporting block runs only while ended is false; ended is set at the
            // end of this method.
            if (!ended)
            {
                try {
                    for (int i = 0; i < listCars.Count; i++)
                    {
                        // Only the local player's entry is handled here. Its index is its rank,
                        // because the list is sorted by least time first.
                        if (listCars[i].photonView.owner == PhotonNetwork.player)
                        {
                            UIObject.instance.uiComp[0].GetComponent<UILabel>().text = (i + 1).ToString();
                            UIObject.instance.uiComp[1].GetComponent<UILabel>().text = NiceTime(listCars[i].timeWithCrown);
                            int stat_time = (int)listCars[i].timeWithCrown;

                            var runCloudRequest = new ExecuteCloudScriptRequest()
                            {
                                FunctionName = "StatUpdate",
                                FunctionParameter = new
                                {
                                    stat = "bombtime",
                                    collection = "bombtime",
                                    value = stat_time
                                }
                            };

                            // On success, the locally stored total and monthly bomb times grow by
                            // the same whole seconds. On failure, only the error message is
                            // logged.
                            PlayFabClientAPI.ExecuteCloudScript(runCloudRequest, (ExecuteCloudScriptResult distresult) =>
                            {
                                ObscuredPrefs.SetInt("totalbombtime", ObscuredPrefs.GetInt("totalbombtime") + stat_time);
                                ObscuredPrefs.SetInt("monthbombtime", ObscuredPrefs.GetInt("monthbombtime") + stat_time);
                            }, (error) =>
                            {
                                Debug.Log(error.ErrorMessage);
                            }, null);

                            // Prize table by rank and room size. For example, second place (i ==
                            // 1) in a 5-player room gets 3500. Only first place adds to the win
                            // counters.
                            if (i == 0)
                            {
                                if (PhotonNetwork.room.maxPlayers == 4)
                                    money = 5000;
                                if (PhotonNetwork.room.maxPlayers == 5)
                                    money = 6000;
                                if (PhotonNetwork.room.maxPlayers == 6)
                                    money = 7000;

                                ObscuredPrefs.SetInt("totalwins", ObscuredPrefs.GetInt("totalwins") + 1);
                                ObscuredPrefs.SetInt("monthwins", ObscuredPrefs.GetInt("monthwins") + 1);
                            }
                            if (i == 1)
                            {
                                if (PhotonNetwork.room.maxPlayers == 4)
                                    money = 3000;
                                if (PhotonNetwork.room.maxPlayers == 5)
                                    money = 3500;
                                if (PhotonNetwork.room.maxPlayers == 6)
                                    money = 3500;
                            }
                            if (i == 2)
                            {
                                if (PhotonNetwork.room.maxPlayers == 4)
                                    money = 2000;
                                if (PhotonNetwork.room.maxPlayers == 5)
                                    money = 2000;
                                if (PhotonNetwork.room.maxPlayers == 6)
                                    money = 2000;
                            }
                            if (i == 3)
                            {
                                if (PhotonNetwork.room.maxPlayers == 4)
                                    money = 1000;
                                if (PhotonNetwork.room.maxPlayers == 5)
                                    money = 1000;
                                if (PhotonNetwork.room.maxPlayers == 6)
                                    money = 1000;
                            }
                            if (i == 4)
                            {
                                if (PhotonNetwork.room.maxPlayers == 5)
                                    money = 500;
                                if (PhotonNetwork.room.maxPlayers == 6)
                                    money = 700;
                            }
                            if (i == 5)
                                if (PhotonNetwork.room.maxPlayers == 6)
                                    money = 500;

                            UIObject.instance.uiComp[3].GetComponent<UILabel>().text = money.ToString();
                            ModeController.instance.money = money;

                            if (PlayFabClientAPI.IsClientLoggedIn())
                            {
                                // Reports the room size and the zero-based rank. On success, the
                                // locally stored rcount grows by the prize.
                                runCloudRequest = new ExecuteCloudScriptRequest()
                                {
                                    FunctionName = "EndRace",
                                    FunctionParameter = new
                                    {
                                        height = PhotonNetwork.room.maxPlayers,
                                        completeResult = i
                                    }
                                };

                                PlayFabClientAPI.ExecuteCloudScript(runCloudRequest, (ExecuteCloudScriptResult result) =>
                                {
                                    ObscuredPrefs.SetInt("rcount", ObscuredPrefs.GetInt("rcount") + (int)money);
                                }, (error) =>
                                {

                                }, null);
                            }
                        }
                    }

                    if (PlayFabClientAPI.IsClientLoggedIn())
                    {
                        Dictionary<string, object> body = new Dictionary<string, object>();
                        for (int i = 0; i < listCars.Count; i++)
                        {
                            // Maps each player's name to the scene name followed by their rounded
                            // time. For example, a scene called Arena and 64.6 seconds give
                            // Arena1:05.
                            body[listCars[i].GetComponent<PhotonView>().owner.name] = SceneManager.GetActiveScene().name + NiceTime(Mathf.Round(listCars[i].timeWithCrown));
                        }

                        WriteClientPlayerEventRequest request = new WriteClientPlayerEventRequest()
                        {
                            EventName = "finish_bomb",
                            Body = body,
                        };
                        PlayFabClientAPI.WritePlayerEvent(request, (result) =>
                        {
                        }, (error) =>
                        {
                            Debug.Log(error.ErrorMessage);
                        }, null, null);
                    }
                }
                catch
                {

                }
            }
            // Shows the time at index 0, the lowest, and runs even when ended was already set.
            UIObject.instance.uiComp[2].GetComponent<UILabel>().text = NiceTime(listCars[0].timeWithCrown);

            ended = true;
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Pausing the app drops the connection; Update then shows the disconnected panel.
        if (pauseStatus)
            PhotonNetwork.Disconnect();
    }

    string NiceTime(float t)
    {
        // Example: 125.7 gives 2 minutes and floor(5.7) = 5 seconds, formatted as 2:05.
        int min = Mathf.FloorToInt(t / 60);
        int sec = Mathf.FloorToInt(t - min * 60);
        string result = string.Format("{0:0}:{1:00}", min, sec);
        return result;
    }
}
