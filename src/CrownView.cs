/*
 * Runs a crown-holding match. The master client places the crown at a random spawn point, and any
 * car body that touches it claims it. Each frame, the holder's car gains time with the crown, and
 * the car list is re-sorted so that index order is the current ranking. Players report ready
 * through RPCs. The master starts the game once the ready count reaches the room's player count,
 * or forces a start after ten seconds. ShowResults uses each car's index in the sorted list as its
 * finishing place to pay rewards and report stats to PlayFab. The started, spawned and ended flags
 * keep start, respawn and reward steps from repeating.
 */
using ExitGames.Client.Photon;
using PlayFab;
using PlayFab.ClientModels;
using CodeStage.AntiCheat.ObscuredTypes;

using System;
using System.Collections.Generic;

using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class CrownView : Photon.MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened CrownView.
    /// </summary>
    public static CrownView instance;

    public Transform[] spawns;

    public PhotonPlayer crownOwner;
    public LerpCar ownerCar;
    public List<LerpCar> listCars;

    public GameObject waypoint;
    /// <summary>
    /// Photon network time of the last accepted crown claim. SetNewOwner drops any claim whose
    /// timestamp is older, so when two cars touch the crown almost together, every client settles
    /// on the later claim whatever order the RPCs arrive in.
    /// </summary>
    ObscuredDouble lasttime = 0;

    ObscuredBool started = false;
    ObscuredBool spawned = false;
    ObscuredBool ended = false;

    /// <summary>
    /// Each client counts the PlayerReady RPCs it receives, but only the master acts on the count,
    /// in CheckPlayers.
    /// </summary>
    ObscuredInt hostPlayersReady = 0;

    private void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start()
    {
        EasyFader.FadeOut(Color.black, 1);
        // Every client resets the owner here, but only the master picks and broadcasts a spawn
        // position.
        SpawnCrown();
        UIObject.instance.waitingLabel.SetActive(!started);

        // Forces a start after ten seconds, so the match begins even if some players never report
        // ready.
        Invoke("CheckPlayersForce", 10);

        // Rebinds each label's name button so a click calls CarSpawner.instance.OpenFriendAdd with
        // that label's PlayerName as the "player" argument. The handlers are cleared first so a
        // repeated Start does not stack them.
        for (int i = 0; i < UIObject.instance.playerList.playerLables.Length; i++)
        {
            EventDelegate e = new EventDelegate(CarSpawner.instance, "OpenFriendAdd");
            EventDelegate.Parameter p = new EventDelegate.Parameter(UIObject.instance.playerList.playerLables[i].GetComponent<PlayerName>(), "player");

            e.parameters.SetValue(p, 0);
            UIObject.instance.playerList.playerLables[i].name.GetComponent<UIButton>().onClick.Clear();
            UIObject.instance.playerList.playerLables[i].name.GetComponent<UIButton>().onClick.Add(e);
        }
    }
    public void CallPlayerReady()
    {
        // Sent to All, so the sender's own count also goes up.
        photonView.RPC("PlayerReady", PhotonTargets.All);
    }
    [PunRPC]
    public void PlayerReady()
    {
        hostPlayersReady++;
        this.CheckPlayers();
        // If the game has already started, for example for a player readying late, this unblocks
        // the cars at once.
        this.StartEngine();
    }
    void CheckPlayers()
    {
        // Example: in a room of 4, the fourth PlayerReady on the master makes the count 4, and 4
        // >= 4 sends StartGame. The RPC is buffered, so players joining later receive it too.
        if ((int)hostPlayersReady >= PhotonNetwork.room.playerCount && PhotonNetwork.isMasterClient && !started && !ended)
            photonView.RPC("StartGame", PhotonTargets.AllBuffered);
    }
    void CheckPlayersForce()
    {
        if (PhotonNetwork.isMasterClient && !started && !ended)
            photonView.RPC("StartGame", PhotonTargets.AllBuffered);
    }
    [PunRPC]
    public void StartGame()
    {
        // Covers a client that has not run SpawnCrown yet, so its owner fields are reset before
        // play.
        if (!spawned)
            SpawnCrown();
        started = true;
        UIObject.instance.waitingLabel.SetActive(!started);
        this.StartEngine();
    }
    void StartEngine()
    {
        if (started)
        {
            for (int index = 0; index < listCars.Count; ++index)
            {
                if (listCars[index] != null)
                {
                    listCars[index].GetComponent<MobileArrowCarController>().gameStarted = true;
                    listCars[index].GetComponent<MobileCarController>().gameStarted = true;
                    listCars[index].GetComponent<WheelCarController>().gameStarted = true;
                    listCars[index].GetComponent<PhotonCarConroller>().gameStarted = true;
                }
            }
        }
    }

    public void CallEnd()
    {
        // Clearing started locally before sending means repeated CallEnd calls on this client send
        // EndCrownGame only once.
        if (!this.started)
            return;
        this.started = false;
        photonView.RPC("EndCrownGame", PhotonTargets.All);
    }

    [PunRPC]
    public void EndCrownGame()
    {
        this.ShowResults();
    }

    void OnMasterClientSwitched(PhotonPlayer newMaster)
    {
        // Only the client that has just become master repeats these master-only steps: the
        // readiness check and respawning a crown nobody holds.
        if (newMaster.ID == PhotonNetwork.player.ID)
        {
            this.CheckPlayers();
            if (this.crownOwner == null)
                this.SpawnCrown();
        }
    }

    void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        try
        {
            // A crown held by the departing player, or by nobody, is respawned.
            if (this.crownOwner == player || this.crownOwner == null)
                this.SpawnCrown();
            if (PhotonNetwork.isMasterClient)
            {
                // The master clears the departing player's buffered RPCs and network objects.
                PhotonNetwork.RemoveRPCs(player);
                PhotonNetwork.DestroyPlayerObjects(player);
            }
            this.Invoke("CheckPlayers", 1f);
        }
        catch (Exception ex)
        {
        }
        // Scheduled outside the try, so the car list and labels are rebuilt even if the steps
        // above throw.
        this.Invoke("UpdateListCars", 1f);
    }

    void OnTriggerEnter(Collider col)
    {
        if (col.tag == "carBody")
        {
            // The claim is stamped with PhotonNetwork.time, the clock shared by all clients that
            // SetNewOwner compares.
            photonView.RPC("SetNewOwner", PhotonTargets.All, new object[] { col.GetComponentInParent<PhotonView>().owner, PhotonNetwork.time });
        }
    }

    void Update()
    {
        try
        {
            if (PhotonNetwork.connected && PhotonNetwork.inRoom)
            {
                if (crownOwner != null)
                {
                    // Only the holder's car gains time, advanced by frame duration on each client
                    // separately.
                    ownerCar.timeWithCrown += Time.deltaTime;
                    // Sorts descending by timeWithCrown and breaks ties by owner ID, higher first.
                    // For example, two cars at 0 seconds with owner IDs 2 and 5 order as 5, then
                    // 2. If either owner is null, the tie compares as equal.
                    listCars.Sort((LerpCar x, LerpCar y) =>
                    {
                        return y.timeWithCrown.CompareTo(x.timeWithCrown) == 0 ? (y.photonView.owner == null || x.photonView.owner == null ? y.timeWithCrown.CompareTo(x.timeWithCrown) : y.photonView.owner.ID.CompareTo(x.photonView.owner.ID)) : y.timeWithCrown.CompareTo(x.timeWithCrown);
                    });
                }
            }
            else
            {
                UIObject.instance.disconnected.SetActive(true);
            }

            // Labels refresh every second frame. Label i shows listCars[i], so the labels follow
            // the sorted ranking.
            if (Time.frameCount % 2 == 0)
            {
                for (int i = 0; i < listCars.Count; i++)
                {
                    if (listCars[i].GetComponent<PhotonView>() != null && listCars[i].GetComponent<PhotonView>().owner != null)
                    {
                        UIObject.instance.playerList.playerLables[i].gameObject.SetActive(true);
                        // A non-empty clan is prefixed in bold, colour-tagged brackets using
                        // Clan.LevelToColor; otherwise only the owner's name shows.
                        UIObject.instance.playerList.playerLables[i].name.text = (!string.IsNullOrEmpty(listCars[i].clan) ? "[b][[" + Clan.LevelToColor(listCars[i].clanLevel) + "]" + listCars[i].clan + "[ffffff]][/b]" : string.Empty) + listCars[i].GetComponent<PhotonView>().owner.name;
                        UIObject.instance.playerList.playerLables[i].scoreGO.SetActive(true);
                        // Floored to whole seconds: 75.9 shows "1:15".
                        UIObject.instance.playerList.playerLables[i].score.text = this.NiceTime(Mathf.Floor(listCars[i].timeWithCrown));
                        UIObject.instance.playerList.playerLables[i].GetComponent<PlayerName>().playerName = listCars[i].photonView.owner.NickName;
                        UIObject.instance.playerList.playerLables[i].GetComponent<PlayerName>().playerID = listCars[i].photonView.owner.UserId;
                    }
                }
            }
        }
        catch (Exception ex)
        {
        }
    }

    [PunRPC]
    public void SetStartPosition(int pos)
    {
        // Silently ignores a missing spawn array or an out-of-range index.
        if (spawns == null || pos < 0 || pos >= spawns.Length)
            return;
        // While unclaimed, the crown sits at the spawn and its waypoint is shown.
        transform.position = spawns[pos].position;
        waypoint.SetActive(true);
    }

    [PunRPC]
    public void SetNewOwner(PhotonPlayer newOwner, double timestamp)
    {
        LerpCar newCar = Array.Find(FindObjectsOfType(typeof(LerpCar)) as LerpCar[], x => x.photonView.owner == newOwner);
        if (timestamp < lasttime)
            return;

        if(ownerCar!=null)
        {
            // The previous holder loses its crown visual and has timeWaitCrown set to 5.
            ownerCar.myCrown.SetActive(false);
            ownerCar.timeWaitCrown = 5;
        }

        lasttime = timestamp;
        crownOwner = newOwner;
        ownerCar = newCar;
        ownerCar.myCrown.SetActive(true);
        // While the crown is carried, the crown object is parked at the origin with its waypoint
        // hidden; the visible crown is the car's myCrown.
        transform.position = Vector3.zero;
        waypoint.SetActive(false);

        // Only the player who took the crown hears the pickup sound.
        if (newOwner == PhotonNetwork.player)
        {
            GetComponent<AudioSource>().Play();
        }
    }

    /// <summary>
    /// With no holder, it hides the crown at the origin. With a holder, it clears the visual and
    /// owner fields but leaves the crown object where it is.
    /// </summary>
    public void RemoveOwner()
    {
        if (ownerCar == null)
        {
            transform.position = Vector3.zero;
            waypoint.SetActive(false);
        }
        else
        {
            ownerCar.myCrown.SetActive(false);
            crownOwner = null;
            ownerCar = null;
        }

    }

    public void UpdateListCars()
    {
        try
        {
            LerpCar[] lerps = FindObjectsOfType(typeof(LerpCar)) as LerpCar[];
            // Rebuilt in the order FindObjectsOfType returns; Update's sort restores the ranking.
            listCars = new List<LerpCar>();
            foreach (LerpCar lerp in lerps)
            {
                listCars.Add(lerp);
            }
        }
        catch
        {
            print("Crown UpdateListCars Exception");
        }
        // Labels beyond the car count are hidden, except after results, so the finish screen keeps
        // them.
        for (int i = listCars.Count; i < UIObject.instance.playerList.playerLables.Length; i++)
        {
            if (!ended)
                UIObject.instance.playerList.playerLables[i].gameObject.SetActive(false);
        }
    }
    public void AddToListCars(LerpCar lerp)
    {
        listCars.Add(lerp);
    }

    public void SpawnCrown()
    {
        spawned = true;
        crownOwner = null;
        ownerCar = null;

        if (PhotonNetwork.isMasterClient)
        {
            int pos = UnityEngine.Random.Range(0, spawns.Length);
            // Buffered, so players joining later place the crown at the same spawn.
            photonView.RPC("SetStartPosition", PhotonTargets.AllBuffered, pos);
        }
    }

    public void ShowResults()
    {
        if (!PhotonNetwork.connected || !PhotonNetwork.inRoom)
            return;
        ObscuredInt money = 0;
        // Clears the holder so no car's crown time grows after the end.
        RemoveOwner();

        if (UIObject.instance.controller != null)
        {
            Destroy(UIObject.instance.controller);
        }
        UIObject.instance.waitingLabel.SetActive(false);
        UIObject.instance.finishMenu.SetActive(true);
        // The ended flag makes rewards and stat reports happen once per client; a later call only
        // redraws the finish screen.
        if (!ended)
        {
            try
            {
                // The place is the local car's zero-based index in the sorted list; the label
                // shows i + 1.
                for (int i = 0; i < listCars.Count; i++)
                {
                    if (listCars[i].photonView.owner == PhotonNetwork.player)
                    {
                        UIObject.instance.uiComp[0].GetComponent<UILabel>().text = (i + 1).ToString();

                        UIObject.instance.uiComp[1].GetComponent<UILabel>().text = NiceTime(listCars[i].timeWithCrown);

                        int stat_time = (int)listCars[i].timeWithCrown;

                        // Sends whole seconds held to the StatUpdate cloud script; only on success
                        // do the local totaltime and monthtime totals grow.
                        PlayFabClientAPI.ExecuteCloudScript(
                            new PlayFab.ClientModels.ExecuteCloudScriptRequest()
                            {
                                FunctionName = "StatUpdate",
                                FunctionParameter = new
                                {
                                    time = stat_time
                                }
                            },
                            (PlayFab.ClientModels.ExecuteCloudScriptResult distresult) =>
                            {
                                ObscuredPrefs.SetInt("totaltime", ObscuredPrefs.GetInt("totaltime") + stat_time);
                                ObscuredPrefs.SetInt("monthtime", ObscuredPrefs.GetInt("monthtime") + stat_time);
                                
                            }, (PlayFab.PlayFabError error) =>
                            {
                                Debug.Log(error.ErrorMessage);
                            }, null);

                        // Rewards depend on place and room size. For example, second place in a
                        // 5-player room with nonzero crown time earns 3500. First place is paid
                        // even with zero time. Any room size or place not listed leaves money at
                        // 0, such as fifth place in a 4-player room.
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
                        if (i == 1 && listCars[i].timeWithCrown != 0)
                        {
                            if (PhotonNetwork.room.maxPlayers == 4)
                                money = 3000;
                            if (PhotonNetwork.room.maxPlayers == 5)
                                money = 3500;
                            if (PhotonNetwork.room.maxPlayers == 6)
                                money = 3500;
                        }
                        if (i == 2 && listCars[i].timeWithCrown != 0)
                        {
                            if (PhotonNetwork.room.maxPlayers == 4)
                                money = 2000;
                            if (PhotonNetwork.room.maxPlayers == 5)
                                money = 2000;
                            if (PhotonNetwork.room.maxPlayers == 6)
                                money = 2000;
                        }
                        if (i == 3 && listCars[i].timeWithCrown != 0)
                        {
                            if (PhotonNetwork.room.maxPlayers == 4)
                                money = 1000;
                            if (PhotonNetwork.room.maxPlayers == 5)
                                money = 1000;
                            if (PhotonNetwork.room.maxPlayers == 6)
                                money = 1000;
                        }
                        if (i == 4 && listCars[i].timeWithCrown != 0)
                        {
                            if (PhotonNetwork.room.maxPlayers == 5)
                                money = 500;
                            if (PhotonNetwork.room.maxPlayers == 6)
                                money = 700;
                        }
                        if (i == 5 && listCars[i].timeWithCrown != 0)
                        {
                            if (PhotonNetwork.room.maxPlayers == 6)
                                money = 500;
                        }

                        UIObject.instance.uiComp[3].GetComponent<UILabel>().text = money.ToString();

                        ModeController.instance.money = money;
                        if (PlayFab.PlayFabClientAPI.IsClientLoggedIn())
                        {

                            PlayFabClientAPI.ExecuteCloudScript(
                                new PlayFab.ClientModels.ExecuteCloudScriptRequest()
                                {
                                    FunctionName = "EndRace",
                                    FunctionParameter = new
                                    {
                                        maxPlayers = PhotonNetwork.room.maxPlayers,
                                        place = i
                                    }
                                },
                                (PlayFab.ClientModels.ExecuteCloudScriptResult result) =>
                                {
                                    // The lambda captures money, so rcount grows by this match's
                                    // reward once EndRace succeeds.
                                    ObscuredPrefs.SetInt("rcount", ObscuredPrefs.GetInt("rcount") + money);
                                }, (PlayFab.PlayFabError error) =>
                                {
                                });
                        }
                    }
                }
                if (PlayFabClientAPI.IsClientLoggedIn())
                {
                    // One entry per car, keyed by owner name (a repeated name overwrites the
                    // earlier entry). Each value is the scene name followed by the rounded crown
                    // time.
                    Dictionary<string, object> bodyValue = new Dictionary<string, object>();
                    for(int i = 0; i < listCars.Count; i++)
                    {
                        bodyValue[listCars[i].GetComponent<PhotonView>().owner.name] = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name+NiceTime(Mathf.Round(listCars[i].timeWithCrown));
                    }

                    WriteClientPlayerEventRequest req = new WriteClientPlayerEventRequest();
                    req.EventName = "finish_crown";
                    req.Body = bodyValue;
                    PlayFabClientAPI.WritePlayerEvent(req, (WriteEventResponse result) => {
                    }, (PlayFab.PlayFabError error) => { Debug.Log(error.ErrorMessage); }, null, null);
                }
            }
            catch (Exception ex)
            {
            }
        }
        // Shows the fixed match length: 120 formats as "2:00".
        UIObject.instance.uiComp[2].GetComponent<UILabel>().text = NiceTime(120);
        ended = true;
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Pausing the app disconnects from Photon, after which Update shows the disconnected
        // panel.
        if (pauseStatus)
            PhotonNetwork.Disconnect();
    }

    string NiceTime(float t)
    {
        // Example: 125.7 gives minutes 2 and seconds floor(5.7) = 5, so "2:05".
        int minutes = Mathf.FloorToInt(t / 60F);
        int seconds = Mathf.FloorToInt(t - minutes * 60);
        string niceTime = string.Format("{0:0}:{1:00}", minutes, seconds);
        return niceTime;
    }
}
