/*
 * Runs a networked car-football match around a single ball object. Each frame it keeps the ball
 * inside the arena box, keeps the scoreboard of cars sorted, and hands ball ownership to the local
 * client when its car is nearest. Match flow goes through Photon RPCs: PlayerReady counts
 * readiness until the master client broadcasts StartGame. A gate trigger on the ball's owner sends
 * Goal to everyone, which pauses play, resets the ball and restarts play three seconds later. Once
 * play time passes 300 seconds with unequal scores, CallEnd leads to EndGame and ShowResults. The
 * flags started and ended gate most steps, and each client keeps its own goal tally from the Goal
 * RPCs.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using PlayFab.ClientModels;
using PlayFab;

[RequireComponent(typeof(PhotonView))]
public class BallView : Photon.MonoBehaviour
{

    /// <summary>
    /// Assigned in Awake, so other scripts reach the ball through this static reference.
    /// </summary>
    public static BallView instance;

    [Serializable]
    public class ArenaBounds
    {
        /// <summary>
        /// Per-axis limits; Update clamps the ball's position into this box every frame.
        /// </summary>
        public float xMin, xMax, yMin, yMax, zMin, zMax;
    }

    public AudioSource whistle, ballHit, goal, missedGoal, win;
    public GameObject scoreAnimation, menu, hitBallButton;
    public UISprite hitBallFill, hitBallBackground;

	public List<LerpCar> listCars;

	public PlayerList playerList;

    public GameObject controller;

	public GameObject waitingLabel;

	public GameObject disconnected;

    public UILocalize[] uiLocals;

    public GameObject[] uiComp;

    private Vector3 pos;

	private ObscuredDouble lasttime = 0;

	/// <summary>
	/// True from kickoff until a goal or the end of the match. It gates the hit-button cooldown,
	/// the match clock and the ownership handoff, and FixedUpdate freezes all cars while it is
	/// false.
	/// </summary>
	private ObscuredBool started = false;
	private ObscuredBool spawned = false;

    /// <summary>
    /// Set only when ShowResults completes, so CheckPlayers and CheckPlayersForce cannot start a
    /// finished match again.
    /// </summary>
    private ObscuredBool ended = false;

	/// <summary>
	/// Counts PlayerReady RPCs received on this client; CheckPlayers compares it with the room's
	/// player count.
	/// </summary>
	private ObscuredInt hostPlayersReady = 0;

    private ObscuredInt scoreTeamRed = 0;
    private ObscuredInt scoreTeamBlue = 0;

    private PunTeams.Team lastTeamGoal;

    /// <summary>
    /// Seconds of play, added up in FixedUpdate only while started, so pauses after goals are not
    /// counted toward the 300-second limit.
    /// </summary>
    private ObscuredFloat matchTime = 0;

    /// <summary>
    /// Photon server timestamps in milliseconds. Automatic handoff waits until
    /// lastOwnerTransferTime plus ownerTransferDelay. The max fields collect the latest hit
    /// reported after a goal, and int.MinValue means no hit.
    /// </summary>
    private ObscuredInt lastOwnerTransferTime = 0, myLastHitTime = int.MinValue, maxHitTime = int.MinValue;
    public int ownerTransferDelay = 2000;
    private PhotonPlayer maxHitPlayer;

    /// <summary>
    /// Seconds until the hit button works again (20 is a full cooldown), and the remaining time of
    /// the 0.5 s background pulse shown after a hit.
    /// </summary>
    private ObscuredFloat ballHitCooldown = 20, ballHitBGPulse = 0;
    private Color bgRed = new Color(0.7647059f, 0.18431373f, 0.18431373f), bgBlue = new Color(0.15686275f, 0.36078432f, 0.64705884f);

    public ArenaBounds arenaBounds;
	
	void Awake()
	{
		instance = this;
	}
	
	// Use this for initialization
	void Start()
	{
        EasyFader.FadeOut(Color.black, 1);

        waitingLabel.SetActive(!started);

        // After 10 seconds the master starts the match even if not every player has reported
        // ready.
        Invoke("CheckPlayersForce", 10);

        // With the default 2000 ms delay, automatic ownership handoff stays blocked for about
        // three seconds after start.
        lastOwnerTransferTime = PhotonNetwork.ServerTimestamp + 1000;

        transform.position = spawn.transform.position;
        hitBallButton.SetActive(true);
        hitBallBackground.color = (PhotonNetwork.player.GetTeam() == PunTeams.Team.red) ? bgRed : bgBlue;

        // Each scoreboard label's name button gets exactly one click handler calling
        // CarSpawner.instance.OpenFriendAdd, bound to that label's PlayerName component through
        // its player field. Clear runs first, so handlers do not stack up.
        for (int i = 0; i < UIObject.instance.playerList.playerLables.Length; i++)
        {
            EventDelegate myDelegate = new EventDelegate(CarSpawner.instance, "OpenFriendAdd");
            EventDelegate.Parameter objParam = new EventDelegate.Parameter(UIObject.instance.playerList.playerLables[i].GetComponent<PlayerName>(), "player");
            myDelegate.parameters.SetValue(objParam, 0);
            UIObject.instance.playerList.playerLables[i].name.GetComponent<UIButton>().onClick.Clear();
            UIObject.instance.playerList.playerLables[i].name.GetComponent<UIButton>().onClick.Add(myDelegate);
        }
    }
	
	// Update is called once per frame
	void Update()
	{
        // All ball logic runs only while connected and in a room; otherwise the disconnected panel
        // is shown.
        if (PhotonNetwork.connected && PhotonNetwork.inRoom)
        {
            if (started)
            {
                Color btnColor = new Color(1, 1, 1, 0.45f);

                // While cooling down, the button stays dimmed at alpha 0.45.
                if (ballHitCooldown > 0)
                {
                    ballHitCooldown -= Time.deltaTime;

                    if (ballHitBGPulse > 0)
                    {
                        ballHitBGPulse -= Time.deltaTime;

                        // As the pulse counts from 0.5 down to 0, the scale factor 1.15*(1.5-p)*2
                        // grows from 2.3 to 3.45 while alpha p*2 fades from 1 to 0.
                        hitBallBackground.transform.localScale = Vector3.one * 1.15f * (1.5f - ballHitBGPulse) * 2;
                        var col = (PhotonNetwork.player.GetTeam() == PunTeams.Team.red) ? bgRed : bgBlue;
                        col.a = ballHitBGPulse * 2;
                        hitBallBackground.color = col;
                    }
                    else
                    {
                        // When the pulse finishes, the background is hidden and its scale and team
                        // color are reset for the next hit.
                        hitBallBackground.gameObject.SetActive(false); hitBallBackground.transform.localScale = Vector3.one * 1.15f; hitBallBackground.color = (PhotonNetwork.player.GetTeam() == PunTeams.Team.red) ? bgRed : bgBlue;
                    }
                }
                else
                {
                    // Once ready, the button becomes opaque and the background shows only within
                    // 10 units of the local car, the same range HitBall requires.
                    if (Vector3.Distance(CarSpawner.instance.clone.transform.position, transform.position) < 10)
                    {
                        btnColor.a = 1; hitBallBackground.gameObject.SetActive(true);
                    } else
                    {
                        hitBallBackground.gameObject.SetActive(false);
                    }
                }

                hitBallButton.GetComponent<UIButton>().defaultColor = btnColor;
                // Maps the cooldown from 20 to 0 onto a fill from 0 to 1; with 5 s left the fill
                // is 0.75.
                hitBallFill.fillAmount = (20 - ballHitCooldown) / 20;

                // After 300 s a tie goes to overtime and play continues; otherwise CallEnd runs,
                // which clears started, so it fires only once.
                if (matchTime > 300)
                {
                    if (scoreTeamRed == scoreTeamBlue)
                    {
                        ShowOvertimeText();
                    }
                    else
                    {
                        CallEnd();
                    }
                }
            }

            // Each axis is checked and clamped separately, and the position is written back only
            // when it was outside.
            pos = transform.position;
            if (pos.y < arenaBounds.yMin || pos.y > arenaBounds.yMax)
            {
                pos.y = Mathf.Clamp(pos.y, arenaBounds.yMin, arenaBounds.yMax);
                transform.position = pos;
            }

            if (pos.x < arenaBounds.xMin || pos.x > arenaBounds.xMax)
            {
                pos.x = Mathf.Clamp(pos.x, arenaBounds.xMin, arenaBounds.xMax);
                transform.position = pos;
            }

            if (pos.z < arenaBounds.zMin || pos.z > arenaBounds.zMax)
            {
                pos.z = Mathf.Clamp(pos.z, arenaBounds.zMin, arenaBounds.zMax);
                transform.position = pos;
            }

            // Sort Cars
            try
            {
                // The comparator returns y compared with x, so the order is descending: by team
                // value, then by score, then by actor ID. Cars of one team end up together, with
                // top scorers first.
                if (listCars.Count > 1)
                {
                    listCars.Sort(delegate (LerpCar x, LerpCar y) {
                        if (y.photonView.owner.GetTeam().CompareTo(x.photonView.owner.GetTeam()) == 0)
                        {
                            if (y.photonView.owner.GetScore().CompareTo(x.photonView.owner.GetScore()) == 0)
                            {
                                return y.photonView.owner.ID.CompareTo(x.photonView.owner.ID);
                            }
                            return y.photonView.owner.GetScore().CompareTo(x.photonView.owner.GetScore());
                        }
                        return y.photonView.owner.GetTeam().CompareTo(x.photonView.owner.GetTeam());
                    });
                }

                // Label i shows car i. Any exception thrown while sorting or filling labels is
                // swallowed by the empty catch, so the rest of Update still runs.
                for (int i = 0; i < listCars.Count; i++)
                {
                    if (listCars[i] != null && listCars[i].GetComponent<PhotonView>() != null && listCars[i].GetComponent<PhotonView>().owner != null)
                    {
                        playerList.playerLables[i].gameObject.SetActive(true);
                        // Builds the row text from an optional clan tag in its clan-level color,
                        // then a blue or red team color, then the owner's name. The regex removes
                        // bracketed tags such as [b], [ff0000] or [/b] from the name.
                        playerList.playerLables[i].place.text = (!string.IsNullOrEmpty(listCars[i].clan) ? "[b][[" + Clan.LevelToColor(listCars[i].clanLevel) + "]" + listCars[i].clan + "[ffffff]][/b]" : string.Empty) + ((listCars[i].photonView.owner.GetTeam() == PunTeams.Team.blue) ? "[3178D8]" : "[D83131]") + Regex.Replace(listCars[i].photonView.owner.name, "(\\[\\w{1,}\\])|(\\[\\/\\w{1}\\])", string.Empty);
                        playerList.playerLables[i].scoreGO.SetActive(true);
                        playerList.playerLables[i].score.text = listCars[i].photonView.owner.GetScore().ToString();

                        // Only the local player's row shows the remaining time, computed as 300
                        // minus matchTime and rounded.
                        if (listCars[i].photonView.isMine)
                        {
                            playerList.playerLables[i].timeGO.SetActive(true);
                            playerList.playerLables[i].time.text = Menu.NiceTime(Mathf.Round(300 - matchTime));
                        } else
                        {
                            playerList.playerLables[i].timeGO.SetActive(false);
                        }

                        // Stores the owner's nick and user ID on the label, where the friend-add
                        // handler bound in Start reads them.
                        UIObject.instance.playerList.playerLables[i].GetComponent<PlayerName>().playerName = listCars[i].photonView.owner.NickName;
                        UIObject.instance.playerList.playerLables[i].GetComponent<PlayerName>().playerID = listCars[i].photonView.owner.UserId;
                    }
                }

               
            }
            catch
            {
            }


            // Once the handoff delay has passed and ping is under 500 ms, it finds the nearest
            // non-null car. Each client claims the ball only for itself, and only when its own car
            // is nearest and the ball is not already its own.
            if (started)
            {
                if (PhotonNetwork.ServerTimestamp > lastOwnerTransferTime + ownerTransferDelay && listCars.Count > 0)
                {
                    if (PhotonNetwork.GetPing() < 500) {
                        LerpCar clostestPlayer = listCars[0];
                        float distanceFromClostestPlayer = float.MaxValue;
                        float distanceFromPlayer;
                        foreach (LerpCar lerpCar in listCars)
                        {
                            if (lerpCar != null)
                            {
                                distanceFromPlayer = Vector3.Distance(lerpCar.transform.position, transform.position);
                                if (distanceFromPlayer < distanceFromClostestPlayer)
                                {
                                    distanceFromClostestPlayer = distanceFromPlayer;
                                    clostestPlayer = lerpCar;
                                }
                            }
                        }
                        int actorId = clostestPlayer.gameObject.GetComponent<PhotonView>().owner.ID;
                        if (PhotonNetwork.player.ID == actorId && !photonView.isMine)
                        {
                            photonView.TransferOwnership(actorId);
                        }
                    }
                }
            }
        } else
        {
            disconnected.SetActive(true);
        }
    }

    /// <summary>
    /// Before kickoff and between goals, every car's velocities are zeroed so cars stay at their
    /// spawns; during play the match clock advances.
    /// </summary>
    void FixedUpdate()
    {
        if (!started)
        {
            foreach(LerpCar car in listCars)
            {
                car.GetComponent<Rigidbody>().velocity = Vector3.zero;
                car.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
            }
        } else
        {
            matchTime += Time.fixedDeltaTime;
        }
    }

    /// <summary>
    /// Works only after the cooldown and within 10 units. Ownership is taken first, so the force
    /// acts on the simulating client. The ball is pushed away from the car with force 50000, then
    /// the 20 s cooldown, the goal-credit hit time and the pulse restart.
    /// </summary>
    public void HitBall()
    {
        if (ballHitCooldown > 0) return;

        {
            if (Vector3.Distance(CarSpawner.instance.clone.transform.position, transform.position) < 10)
            {
                if (!photonView.isMine)
                {
                    photonView.TransferOwnership(PhotonNetwork.player);
                }
                GetComponent<Rigidbody>().AddForce((transform.position - CarSpawner.instance.clone.transform.position).normalized * 50000);
                ballHitCooldown = 20;
                myLastHitTime = PhotonNetwork.ServerTimestamp;
                ballHit.Play();
                ballHitBGPulse = 0.5f;
            }
        }
    }

    /// <summary>
    /// Records a hit time only when the local player's car touches the ball; each client tracks its
    /// own touches.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Car")
        {
            if (PhotonNetwork.player == collision.gameObject.GetComponent<PhotonView>().owner)
            {
                myLastHitTime = PhotonNetwork.ServerTimestamp;
            }
        }
    }

    public GameObject gate1, gate2;

    /// <summary>
    /// Entering gate1 counts for blue and any other gate for red. Only the ball's owner sends the
    /// Goal RPC.
    /// </summary>
    void OnTriggerEnter(Collider collider)
    {
        if (collider.tag == "gate")
        {
            PunTeams.Team goalTeam = PunTeams.Team.red;
            if (collider.gameObject == gate1)
            {
                goalTeam = PunTeams.Team.blue;
            }
            if (photonView.isMine)
            {
                photonView.RPC("Goal", PhotonTargets.All, goalTeam);
            }
        }
    }

    public Transform spawn, spawnRed, spawnBlue, spawnRedWin, spawnBlueWin;

    public Transform camRed, camBlue;

    /// <summary>
    /// Runs on every client. It returns early unless started, so goals during the pause are
    /// ignored. It updates the local tallies, then puts the ball at the conceding side's spawn: a
    /// blue goal uses spawnRed. StartGame is invoked locally after 3 s, not through an RPC.
    /// </summary>
    [PunRPC]
    void Goal(PunTeams.Team team)
    {
        if (!started)
        {
            return;
        }
        started = false;

        waitingLabel.SetActive(!started);

        lastTeamGoal = team;

        if (team == PunTeams.Team.red)
        {
            ++scoreTeamRed;
        } else
        {
            ++scoreTeamBlue;
        }

        if (PhotonNetwork.player.GetTeam() == team)
        {
            goal.Play();
            // Every client on the scoring team broadcasts its last hit time. If hits at 1500 and
            // 1800 arrive, SendLastHitTime keeps the sender of 1800.
            photonView.RPC("SendLastHitTime", PhotonTargets.All, (int)myLastHitTime);
        } else
        {
            missedGoal.Play();
        }

        scoreAnimation.SetActive(true);
        scoreAnimation.GetComponent<ScoreAnimation>().label.text = "[D83131]" + scoreTeamRed + "[FFFFFF]:[3178D8]" + scoreTeamBlue;

        CarSpawner.instance.Restart();

        // Delays automatic ownership handoff while the ball sits at its spawn.
        lastOwnerTransferTime = PhotonNetwork.ServerTimestamp + 1000;

        gameObject.GetComponent<Rigidbody>().velocity = Vector3.zero;
        gameObject.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;

        if (team == PunTeams.Team.blue)
        {
            gameObject.transform.position = spawnRed.position;
        } else
        {
            gameObject.transform.position = spawnBlue.position;
        }

        Invoke("SetWhoScore", 2);

        Invoke("StartGame", 3);
    }

    /// <summary>
    /// Keeps the strictly latest time and its sender; an equal time does not replace the earlier
    /// entry.
    /// </summary>
    [PunRPC]
    void SendLastHitTime(int time, PhotonMessageInfo info)
    {
        if (time > maxHitTime)
        {
            maxHitTime = time;
            maxHitPlayer = info.sender;
        }
    }

    /// <summary>
    /// Called 2 s after a goal, once the hit times have arrived. The master sends the credit only
    /// to its chosen player, and every client then clears the tally for the next goal.
    /// </summary>
    void SetWhoScore()
    {
        if (PhotonNetwork.isMasterClient && maxHitPlayer != null)
        {
            photonView.RPC("SendWhoScore", maxHitPlayer);
        }
        maxHitPlayer = null;
        maxHitTime = int.MinValue;
    }

    /// <summary>
    /// Runs on the credited player. It raises the Photon score, then calls the StatUpdate cloud
    /// script; on success it increments the local totalGoals and monthGoals counters, and on
    /// failure it only logs.
    /// </summary>
    [PunRPC]
    void SendWhoScore()
    {
        PhotonNetwork.player.SetScore(PhotonNetwork.player.GetScore() + 1);

        PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest()
        {
            FunctionName = "StatUpdate",
            FunctionParameter = new { statName = "Goals", MergeClan = "Goals", statValue = 1 }
        };
        PlayFabClientAPI.ExecuteCloudScript(request, distresult => {
            ObscuredPrefs.SetInt("totalGoals", ObscuredPrefs.GetInt("totalGoals") + 1);
            ObscuredPrefs.SetInt("monthGoals", ObscuredPrefs.GetInt("monthGoals") + 1);
        }, error => {
            Debug.Log(error.ErrorMessage);
        });
    }

    /// <summary>
    /// Broadcast to all clients including the sender, so every client's ready count advances.
    /// </summary>
    public void CallPlayerReady()
    {
        photonView.RPC("PlayerReady", PhotonTargets.All);
    }
    
    [PunRPC]
    
    public void PlayerReady()
    {
        hostPlayersReady++;
        CheckPlayers();
    }
    
    /// <summary>
    /// Only the master starts the match. The buffered RPC also reaches clients that join later. The
    /// check runs again when this client becomes master or one second after a disconnect, when the
    /// player count drops.
    /// </summary>
    void CheckPlayers()
    {
        if (hostPlayersReady >= PhotonNetwork.room.playerCount && PhotonNetwork.isMasterClient && !started && !ended)
        {
            photonView.RPC("StartGame", PhotonTargets.AllBuffered);
        }
    }

    void CheckPlayersForce()
    {
        if (PhotonNetwork.isMasterClient && !started && !ended)
        {
            photonView.RPC("StartGame", PhotonTargets.AllBuffered);
        }
    }
	
	/// <summary>
	/// Each kickoff raises the cooldown to at least 10 s, so the button shows half full.
	/// </summary>
	[PunRPC]

	public void StartGame()
	{
        whistle.Play();

        if (ballHitCooldown < 10)
        {
            ballHitCooldown = 10;
        }

        try
        {
            // Set before the controller loop, so play counts as started even if enabling a car
            // throws.
            started = true;

            waitingLabel.SetActive(!started);

            for (int i = 0; i < listCars.Count; i++)
            {
                if (listCars[i] != null)
                {
                    listCars[i].GetComponent<MobileArrowCarController>().gameStarted = true;
                    listCars[i].GetComponent<MobileCarController>().gameStarted = true;
                    listCars[i].GetComponent<WheelCarController>().gameStarted = true;
                    listCars[i].GetComponent<PhotonCarConroller>().gameStarted = true;
                }
            }
        } catch (Exception ex)
        {
            // An exception while enabling cars is reported as a PlayFab player event, but only
            // when logged in.
            if (PlayFabClientAPI.IsClientLoggedIn())
            {
                Dictionary<string, object> eventData = new Dictionary<string, object>();
                eventData["exception"] = ex.Message;

                var request = new WriteClientPlayerEventRequest()
                {
                    EventName = "exception_ball_startgame",
                    Body = eventData
                };
                PlayFabClientAPI.WritePlayerEvent(request, (result) => {
                }, (error) => {
                    Debug.Log(error.ErrorMessage);
                });
            }
        }
        
    }
	
	/// <summary>
	/// Every client clears started locally; only the master broadcasts the buffered EndGame.
	/// </summary>
	private void CallEnd()
	{
        if (!started)
        {
            return;
        }

        started = false;

		if (PhotonNetwork.isMasterClient)
        {
            photonView.RPC("EndGame", PhotonTargets.AllBuffered);
        }
	}

    private void ShowOvertimeText()
    {

    }
	
	[PunRPC]

	void EndGame()
    {
        started = false;

        Invoke("ShowResults", 2);
	}
	
	/// <summary>
	/// Works out the reward from a base of maxPlayers*250. With 4 players and 2 goals, a win gives
	/// 2000 plus 2000, clamped to 1000..5000, so 4000. A loss gives 1000 plus 800, clamped to
	/// 500..2500, so 1800. Red wins only with strictly more goals, otherwise blue.
	/// </summary>
	void ShowResults()
	{

        if (PhotonNetwork.connected && PhotonNetwork.inRoom)
        {
            ObscuredInt money = (PhotonNetwork.room.maxPlayers * 250);
            if (controller != null)
            {
                Destroy(controller);
            }
            waitingLabel.SetActive(false);
            menu.SetActive(true);

            var winTeam = (scoreTeamRed > scoreTeamBlue) ? PunTeams.Team.red : PunTeams.Team.blue;

            gameObject.GetComponent<Rigidbody>().velocity = Vector3.zero;
            gameObject.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;

            if (winTeam == PunTeams.Team.red)
            {
                gameObject.transform.position = spawnRedWin.position;
            }
            else
            {
                gameObject.transform.position = spawnBlueWin.position;
            }

            if (PhotonNetwork.player.GetTeam() == PunTeams.Team.red)
            {
                CarSpawner.instance.FinishFootball(camRed);
            } else
            {
                CarSpawner.instance.FinishFootball(camBlue);
            }

            if (winTeam == PhotonNetwork.player.GetTeam())
            {
                money *= 2;
                money += PhotonNetwork.player.GetScore() * (PhotonNetwork.room.maxPlayers * 250);
                money = Mathf.Clamp(money, 1000, 1000 + PhotonNetwork.room.maxPlayers * 1000);
                win.Play(); win.GetComponent<Animation>().Play();
                ObscuredPrefs.SetInt("totalwins", ObscuredPrefs.GetInt("totalwins") + 1);
                ObscuredPrefs.SetInt("monthwins", ObscuredPrefs.GetInt("monthwins") + 1);
            }
            else
            {
                money += PhotonNetwork.player.GetScore() * (PhotonNetwork.room.maxPlayers * 100);
                money = Mathf.Clamp(money, 500, 500 + PhotonNetwork.room.maxPlayers * 500);
            }

            ModeController.instance.money = money;

            if (PlayFabClientAPI.IsClientLoggedIn())
            {
                var request = new ExecuteCloudScriptRequest()
                {
                    FunctionName = "EndFootball",
                    FunctionParameter = new { roomSize = PhotonNetwork.room.maxPlayers, goals = PhotonNetwork.player.GetScore(), win = (winTeam == PhotonNetwork.player.GetTeam()) ? true : false },
                };
                PlayFabClientAPI.ExecuteCloudScript(request, (result) => {
                    // rcount grows by the reward only after the EndFootball cloud script succeeds;
                    // errors are ignored.
                    ObscuredPrefs.SetInt("rcount", ObscuredPrefs.GetInt("rcount") + (int)money);
                }, (error) => {
                });
            }

            // Slots 0 to 3 of uiLocals and uiComp hold the winning team, own goals, best player
            // and reward.
            uiLocals[0].key = "FootballTeamWin";
            uiComp[0].GetComponent<UILabel>().text = Localization.Get("FootballTeam" + winTeam.ToString());
            uiLocals[1].key = "FootballGoals";
            uiComp[1].GetComponent<UILabel>().text = PhotonNetwork.player.GetScore().ToString();
            uiLocals[2].key = "FootballBestPlayer";

            // Sorts again by score only, ignoring team, so listCars[0] is the top scorer overall;
            // ties go to the higher actor ID.
            if (listCars.Count > 1)
            {
                listCars.Sort(delegate (LerpCar x, LerpCar y) {
                    if (y.photonView.owner.GetScore().CompareTo(x.photonView.owner.GetScore()) == 0)
                    {
                        return y.photonView.owner.ID.CompareTo(x.photonView.owner.ID);
                    }
                    return y.photonView.owner.GetScore().CompareTo(x.photonView.owner.GetScore());
                });
            }

            if (listCars.Count > 0)
            {
                uiComp[2].GetComponent<UILabel>().text = ((listCars[0].photonView.owner.GetTeam() == PunTeams.Team.blue) ? "[3178D8]" : "[D83131]") + Regex.Replace(listCars[0].photonView.owner.name, "(\\[\\w{1,}\\])|(\\[\\/\\w{1}\\])", string.Empty);
            }

            uiComp[3].GetComponent<UILabel>().text = money.ToString();

            // Set last, which blocks any restart of the match.
            ended = true;
        }
	}

    void OnOwnershipTransfered()
    {
        // Every ownership change restarts the handoff delay.
        lastOwnerTransferTime = PhotonNetwork.ServerTimestamp;
    }

    void OnMasterClientSwitched(PhotonPlayer newMaster)
    {
        // A newly promoted master checks readiness again, since only the master can start the
        // match.
        if (newMaster.ID == PhotonNetwork.player.ID)
        {
            CheckPlayers();
        }
    }

    void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        try
        {
            // The master clears the departed player's buffered RPCs and objects. Every client
            // rechecks readiness and rebuilds the car list one second later.
            if (PhotonNetwork.isMasterClient)
            {
                PhotonNetwork.RemoveRPCs(player);
                PhotonNetwork.DestroyPlayerObjects(player);
            }
            Invoke("CheckPlayers", 1);
        }
        catch (Exception)
        {
            
        }
        Invoke("UpdateListCars", 1);
    }

	/// <summary>
	/// Rebuilds the list from all LerpCar objects in the scene and hides labels beyond the car
	/// count.
	/// </summary>
	public void UpdateListCars()
	{
        try
        {
            LerpCar[] viewCars = UnityEngine.Object.FindObjectsOfType(typeof(LerpCar)) as LerpCar[];
            listCars = new List<LerpCar>();
            foreach (LerpCar viewC in viewCars)
            {
                listCars.Add(viewC);
            }
        } catch (Exception)
        {
        }
        for (int i = listCars.Count; i < playerList.playerLables.Length; i++) 
		{
			playerList.playerLables[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Appended unsorted; Update sorts the list each frame.
	/// </summary>
	public void AddToListCars(LerpCar lerp)
	{
		listCars.Add(lerp);
	}

    void OnApplicationPause(bool pauseStatus)
    {
        // Pausing the app disconnects from Photon, and Update then shows the disconnected panel.
        if (pauseStatus)
            PhotonNetwork.Disconnect();
    }
}
