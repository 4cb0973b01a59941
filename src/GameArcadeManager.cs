/*
 * Runs one networked arcade round over Photon in one of two modes, read from the room's "mode"
 * custom property: mode 0 is a checkpoint race timed on each client, and mode 1 is a drift round
 * scored by Photon player scores against a time budget. Players announce readiness by RPC, and the
 * master client starts the game with a buffered StartGame RPC, either once everyone is ready or
 * after a 10-second fallback; starting sets the car controllers' gameStarted flags. A single
 * trigger object is moved through the spawns array, and each entry by the local car advances
 * pcount until pointsToGo ends the round. End and EndDrift broadcast finish RPCs that fill
 * endPlayers on every client, then ShowResults or ShowDriftResults rank that list, set the reward
 * and call PlayFab cloud scripts. Meanwhile Update keeps listCars sorted by standing and mirrors
 * it into the player list labels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;
using PlayFab;
using PlayFab.ClientModels;

/// <summary>
/// The PhotonView is required because every RPC here is sent through photonView.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class GameArcadeManager : Photon.MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so the last instance to awaken is the one other scripts reach.
	/// </summary>
	public static GameArcadeManager instance;
	/// <summary>
	/// Number of checkpoint entries needed to finish; pcount is compared against it and shown as
	/// "pcount / pointsToGo".
	/// </summary>
	public int pointsToGo = 5;
	/// <summary>
	/// The checkpoint trigger, repositioned by Spawn and parked at the world origin when the round
	/// ends.
	/// </summary>
	public GameObject point;
	public GameObject waypoint;
	/// <summary>
	/// Positions are visited in cyclic order by Spawn, which indexes into this array, so it must
	/// not be empty.
	/// </summary>
	public GameObject[] spawns;
	/// <summary>
	/// Drift-mode time budget in seconds; each non-final checkpoint adds driftTimePerPoint, so 300
	/// becomes 320 after two checkpoints.
	/// </summary>
	public ObscuredInt driftTimeToGo = 300;
	public ObscuredInt driftTimePerPoint = 10;
	private ObscuredInt bestscore;
	private ObscuredInt totalscore;
	/// <summary>
	/// Checkpoints the local car has entered this round.
	/// </summary>
	public ObscuredInt pcount = 0;
	/// <summary>
	/// Seconds since the game started, accumulated in FixedUpdate: the race time in mode 0 and the
	/// elapsed drift time in mode 1.
	/// </summary>
	public ObscuredFloat myTimer = 0;
	public ObscuredBool viplacheno = false;
	/// <summary>
	/// Index of the spawn used last; Spawn moves on to old + 1, so with the initial 0 the first
	/// checkpoint sits at index 1 when there are at least two spawns.
	/// </summary>
	public ObscuredInt old = 0;
	/// <summary>
	/// started gates the timer and car controls, and ended makes the finish logic run only once per
	/// client.
	/// </summary>
	private ObscuredBool started = false;
	private ObscuredBool ended = false;
	/// <summary>
	/// Index i here also selects playerLables[i], so the list must never outgrow the label array.
	/// </summary>
	public List<LerpCar> listCars;
	/// <summary>
	/// One entry for each finish RPC received, including this client's own.
	/// </summary>
	private List<EndPlayer> endPlayers;
	private int cameraFollow = 0;
	/// <summary>
	/// Counts PlayerReady RPCs received on this client; only the master client acts on it.
	/// </summary>
	private ObscuredInt hostPlayersReady = 0;
	[HideInInspector]
	public GameObject pathGroup;
	
	/// <summary>
	/// Runs before any Start, so other components can reach instance during their own Start.
	/// </summary>
	void Awake ()
	{
		instance = this;
		pathGroup = GameObject.Find("Path");
	}

	void Start()
	{
		EasyFader.FadeOut(Color.black, 1);
		// Must exist before any EndRace or EndDriftRace RPC appends to it.
		endPlayers = new List<EndPlayer>();
		// Places the checkpoint on its first spawn.
		Spawn();
		UIObject.instance.waitingLabel.SetActive(!started);
		// Fallback: after 10 seconds the master starts the game even if some players never
		// reported ready.
		Invoke("CheckPlayersForce", 10);

		// Rebinds each player-name button to CarSpawner.OpenFriendAdd, passing that label's
		// PlayerName; Clear first so a button holds only this one handler.
		for (int i = 0; i < UIObject.instance.playerList.playerLables.Length; i++)
		{
            EventDelegate onClick = new EventDelegate(CarSpawner.instance, "OpenFriendAdd");
            onClick.parameters.SetValue(new EventDelegate.Parameter(UIObject.instance.playerList.playerLables[i].GetComponent<PlayerName>(), "player"), 0);
			UIObject.instance.playerList.playerLables[i].name.GetComponent<UIButton>().onClick.Clear();
            UIObject.instance.playerList.playerLables[i].name.GetComponent<UIButton>().onClick.Add(onClick);
        }
    }

	/// <summary>
	/// Sent to All, including the sender, so every client's ready counter sees every player.
	/// </summary>
	public void CallPlayerReady()
	{
		photonView.RPC("PlayerReady", PhotonTargets.All);
	}

	[PunRPC]
	public void PlayerReady()
	{
		print("I'm ready");
		// Each client counts every RPC, so whichever client is or later becomes master already has
		// the full tally.
		hostPlayersReady ++;
		CheckPlayers();
		// Does nothing until started is true; a ready RPC arriving after the start enables the
		// cars at once.
		StartEngine();
	}

	void CheckPlayers()
	{
		// Example: with 3 players in the room, the third PlayerReady raises the count to 3 and the
		// master sends StartGame; AllBuffered makes Photon replay it to players who join later.
		if (hostPlayersReady >= PhotonNetwork.room.playerCount && PhotonNetwork.isMasterClient && !started && !ended)
		{
			photonView.RPC("StartGame", PhotonTargets.AllBuffered);
		}
	}

	void CheckPlayersForce()
	{
		// Same start as CheckPlayers, but without the ready count.
		if (PhotonNetwork.isMasterClient && !started && !ended)
		{
			photonView.RPC("StartGame", PhotonTargets.AllBuffered);
		}
	}

	[PunRPC]
	public void StartGame()
	{
		print("Game Started");
		started = true;
		UIObject.instance.waitingLabel.SetActive(!started);
		UIObject.instance.rulesMenu.SetActive(false);
		// Every car must carry all four controller components, because each GetComponent result is
		// dereferenced directly.
		StartEngine();
	}

	void StartEngine()
	{
		if (started)
		{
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
        }
    }

	/// <summary>
	/// If the master leaves before starting the game, the new master re-runs the ready check so the
	/// round is not left waiting.
	/// </summary>
	void OnMasterClientSwitched(PhotonPlayer newMaster)
	{
		if (newMaster.ID == PhotonNetwork.player.ID)
		{
			CheckPlayers();
		}
	}

	void OnPhotonPlayerDisconnected(PhotonPlayer player)
	{
		try
		{
			// Only the master clears the leaver's buffered RPCs and networked objects.
			if (PhotonNetwork.isMasterClient)
			{
				PhotonNetwork.RemoveRPCs(player);
				PhotonNetwork.DestroyPlayerObjects(player);
			}
			Invoke("CheckPlayers", 1);
		}
		catch
		{
		}

		// Delayed by a second so the list is rebuilt from the cars that remain in the scene.
		Invoke("UpdateListCars", 1);
	}
	
	void Update()
	{
        try
        {
            if (PhotonNetwork.connected && PhotonNetwork.inRoom)
            {
                // Race order: higher lap first, then higher path node index, then whoever is
                // nearer its current node, measured in the car's own local space at the car's
                // height. Example: two cars on lap 2 at nodes 5 and 7, so the node-7 car ranks
                // first.
                if ((int)PhotonNetwork.room.customProperties["mode"] == 0 && listCars.Count > 1)
                {
                    listCars.Sort(delegate (LerpCar x, LerpCar y)
                    {
                        if (y.currentLap.CompareTo(x.currentLap) == 0)
                        {
                            if (y.currentPathObj.CompareTo(x.currentPathObj) == 0)
                            {
                                if (x.transform.InverseTransformPoint(new Vector3(x.path[x.currentPathObj].position.x, x.transform.position.y, x.path[x.currentPathObj].position.z)).magnitude.CompareTo(y.transform.InverseTransformPoint(new Vector3(y.path[y.currentPathObj].position.x, y.transform.position.y, y.path[y.currentPathObj].position.z)).magnitude) == 0)
                                {
                                    return 0;
                                }
                                return x.transform.InverseTransformPoint(new Vector3(x.path[x.currentPathObj].position.x, x.transform.position.y, x.path[x.currentPathObj].position.z)).magnitude.CompareTo(y.transform.InverseTransformPoint(new Vector3(y.path[y.currentPathObj].position.x, y.transform.position.y, y.path[y.currentPathObj].position.z)).magnitude);
                            }
                            return y.currentPathObj.CompareTo(x.currentPathObj);
                        }
                        return y.currentLap.CompareTo(x.currentLap);
                    });
                }
                // Drift order: higher Photon score first, with ties broken by lower owner ID.
                if ((int)PhotonNetwork.room.customProperties["mode"] == 1 && listCars.Count > 1)
                {
                    listCars.Sort(delegate (LerpCar x, LerpCar y) {
                        if (y.photonView.owner.GetScore().CompareTo(x.photonView.owner.GetScore()) == 0)
                        {
                            if (y.photonView.owner == null || x.photonView.owner == null)
                            {
                                return y.photonView.owner.GetScore().CompareTo(x.photonView.owner.GetScore());
                            }
                            return x.photonView.owner.ID.CompareTo(y.photonView.owner.ID);
                        }
                        return y.photonView.owner.GetScore().CompareTo(x.photonView.owner.GetScore());
                    });
                }
            }
            else
            {
                // Shown whenever the connection or the room is lost.
                UIObject.instance.disconnected.SetActive(true);
            }

        // Labels refresh every second frame and freeze once this client has ended.
        if (Time.frameCount % 2 == 0 && !ended)
		    {
			for (int i = 0; i < listCars.Count; i++)
			{
				// Cars without a PhotonView or an owner keep their label's previous state.
				if (listCars[i] != null && listCars[i].GetComponent<PhotonView>() != null && listCars[i].GetComponent<PhotonView>().owner != null)
				{
						UIObject.instance.playerList.playerLables[i].gameObject.SetActive(true);
						// When a clan is set, the name is prefixed with the clan tag in NGUI
						// bracket markup, colored by Clan.LevelToColor.
						UIObject.instance.playerList.playerLables[i].name.text = (!string.IsNullOrEmpty(listCars[i].clan) ? "[b][[" + Clan.LevelToColor(listCars[i].clanLevel) + "]" + listCars[i].clan + "[ffffff]][/b]" : string.Empty) + listCars[i].photonView.owner.name;

                        UIObject.instance.playerList.playerLables[i].GetComponent<PlayerName>().playerName = listCars[i].photonView.owner.NickName;
                        UIObject.instance.playerList.playerLables[i].GetComponent<PlayerName>().playerID = listCars[i].photonView.owner.UserId;

                        // In drift mode every player's score is visible.
                        if ((int)PhotonNetwork.room.customProperties["mode"] == 1)
						{
							UIObject.instance.playerList.playerLables[i].scoreGO.SetActive(true);
							UIObject.instance.playerList.playerLables[i].score.text = listCars[i].photonView.owner.GetScore().ToString();
						}
						// Only the local car's label shows timer and checkpoint progress. In mode
						// 1 the time shown is what remains: with a budget of 320 and myTimer 100,
						// it reads 220 seconds.
						if (listCars[i].photonView.isMine)
						{
							if ((int)PhotonNetwork.room.customProperties["mode"] == 0)
							{
								UIObject.instance.playerList.playerLables[i].scoreGO.SetActive(true);
								UIObject.instance.playerList.playerLables[i].score.text = Menu.NiceTime((int)myTimer);
								UIObject.instance.playerList.playerLables[i].timeGO.SetActive(true);
								UIObject.instance.playerList.playerLables[i].checkpointsICO.SetActive(true);
								UIObject.instance.playerList.playerLables[i].checkpoints.text = pcount + " / " + pointsToGo.ToString();
							}
							if ((int)PhotonNetwork.room.customProperties["mode"] == 1)
							{
								UIObject.instance.playerList.playerLables[i].timeGO.SetActive(true);
								UIObject.instance.playerList.playerLables[i].time.text = Menu.NiceTime((int)driftTimeToGo - (int)myTimer);
                                UIObject.instance.playerList.playerLables[i].checkpointsdriftGO.SetActive(true);
                                UIObject.instance.playerList.playerLables[i].checkpointsdrift.text = pcount + " / " + pointsToGo.ToString();
							}
						}
						else
						{
							if ((int)PhotonNetwork.room.customProperties["mode"] == 0)
							{
								UIObject.instance.playerList.playerLables[i].scoreGO.SetActive(false);
								UIObject.instance.playerList.playerLables[i].timeGO.SetActive(false);
							}
							if ((int)PhotonNetwork.room.customProperties["mode"] == 1)
							{
								UIObject.instance.playerList.playerLables[i].timeGO.SetActive(false);
								UIObject.instance.playerList.playerLables[i].checkpointsdriftGO.SetActive(false);
							}
						}
					}
				}
			}
		}
		catch
		{
			// An exception anywhere in the frame is swallowed after this log line, so one bad car
			// skips the rest of that frame's label refresh.
			print("Arcader Update Exception");
		}
	}

	void FixedUpdate()
	{
		// Таймер
		if (started && PhotonNetwork.inRoom)
		{
            // Fixed steps keep the elapsed time independent of frame rate.
            myTimer = myTimer + Time.fixedDeltaTime;
			// Applies only after the drift budget has run out.
			if ((int)PhotonNetwork.room.customProperties["mode"] == 1 && myTimer >= driftTimeToGo)
			{
                int timeLimit;
				if (pcount < pointsToGo)
				{
					// Example: driftTimeToGo 320, pointsToGo 5 and pcount 2 give 320 + (5 - 2 - 1)
					// * 10 = 340, so the label counts down 340 - myTimer.
					timeLimit = driftTimeToGo + (pointsToGo - pcount - 1) * driftTimePerPoint;
				}
				else
				{
					timeLimit = driftTimeToGo;
				}
				// The first expired frame ends the drift; later frames only refresh the waiting
				// countdown.
				if (!ended)
				{
				    EndDrift();
				}
                else if (ended)
				{
					UIObject.instance.waitingLabel.GetComponent<UILabel>().text = string.Format(Localization.Get("GameWaitingDrift"), Menu.NiceTime(timeLimit - (int)myTimer));
				    UIObject.instance.waitingLabel.GetComponent<UIButton>().enabled = true;
                }
			}
		}
	}

	void OnTriggerEnter(Collider other)
	{
		// Only the body collider of this client's own car counts, and the collider needs a
		// PhotonView among its parents.
		if (other.tag == "carBody" && other.GetComponentInParent<PhotonView>().isMine)
		{
			// The checkpoint moves to the next spawn before the count rises, so one trigger gives
			// one point.
			Spawn();
			pcount++;
			if (pcount >= pointsToGo)
			{
				if ((int)PhotonNetwork.room.customProperties["mode"] == 0)
				{
					End();
				}
				if ((int)PhotonNetwork.room.customProperties["mode"] == 1)
				{
					// Finish bonus is (driftTimeToGo - myTimer + 20) ^ 1.25, truncated. Example:
					// 320 - 200 + 20 = 140, and 140 ^ 1.25 is about 481.6, which adds 481.
					PhotonNetwork.player.SetScore(PhotonNetwork.player.GetScore() + (int)Mathf.Pow((driftTimeToGo - myTimer) + 20, 1.25f));
					EndDrift();
				}
			}
			else
			{
				if ((int)PhotonNetwork.room.customProperties["mode"] == 1)
				{
					// Each non-final drift checkpoint extends the budget and plays the "+N"
					// animation on the local player's label.
					driftTimeToGo += driftTimePerPoint;
					for (int i = 0; i < listCars.Count; i++)
					{
						if (listCars[i] != null && listCars[i].GetComponent<PhotonView>() != null && listCars[i].GetComponent<PhotonView>().owner != null)
						{
							if (listCars[i].photonView.isMine)
							{
								UIObject.instance.playerList.playerLables[i].drifttimeadd.text = "+" + driftTimePerPoint.ToString();
								UIObject.instance.playerList.playerLables[i].driftTimeAddAnimation.Play();
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Cycles through spawns. Example: with 3 spawns and old 2, new_pos becomes 3, which exceeds 2
	/// and wraps to 0.
	/// </summary>
	void Spawn()
	{
		int spawnCount = spawns.Length;
		int new_pos = old + 1;
		
		if (new_pos > spawnCount - 1) {
			new_pos = 0;
		}
		old = new_pos;
		point.transform.position = spawns[new_pos].transform.position;
		point.GetComponent<Transform>().rotation = spawns[new_pos].GetComponent<Transform>().rotation;
		point.GetComponent<Transform>().localScale = spawns[new_pos].GetComponent<Transform>().localScale;
		// Re-enables the waypoint each time the checkpoint moves.
		waypoint.SetActive(true);
	}

	/// <summary>
	/// Replaces listCars with every LerpCar in the scene in the order FindObjectsOfType returns
	/// them; Update re-sorts the list by standing.
	/// </summary>
	public void UpdateListCars()
	{
		try
		{
            LerpCar[] cars = FindObjectsOfType(typeof(LerpCar)) as LerpCar[];
			listCars = new List<LerpCar> ();
			foreach (LerpCar car in cars) {
                listCars.Add(car);
            }
		}
		catch
		{
			print("Arcader UpdateListCars Exception");
		}
		// Hides the labels beyond the current car count. If the search fails, the loop runs over
		// the new empty list, or the old one if the failure came first.
		for (int i = listCars.Count; i < UIObject.instance.playerList.playerLables.Length; i ++)
		{
			UIObject.instance.playerList.playerLables[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Appends to the current list; a later UpdateListCars replaces the list entirely.
	/// </summary>
	public void AddToListCars(LerpCar lerp)
	{
		listCars.Add(lerp);
	}

	/// <summary>
	/// Moves the spectator camera to the car after the one it is following, wrapping to the first
	/// car. Example: with 3 cars and the target at index 2, cameraFollow becomes 3, which wraps to
	/// 0. If the current target is not in the list, the previous index is reused.
	/// </summary>
	public void ChangeFollowCamera()
	{
		if (listCars.Count > 0)
		{
            CarSpawner carSpawner = GameObject.Find("CarManager").GetComponent<CarSpawner>();
			
			for (int i = 0; i < listCars.Count; i++)
			{
				if (CarCameras.instance.target == listCars[i].transform)
				{
					cameraFollow = i + 1;
					break;
				}
			}
			if (cameraFollow >= listCars.Count)
			{
				cameraFollow = 0;
			}
			CarCameras.instance.enabled = true;
			// Parents the camera to this object and switches it to smooth look-at on the chosen
			// car.
			CarCameras.instance.GetComponent<Transform>().SetParent(transform);
			CarCameras.instance.mycamera = CarCameras.Cameras.SmoothLookAt;
			CarCameras.instance.target = listCars[cameraFollow].transform;
		}
	}
	
	public void End()
	{
		// Clearing started stops the timer in FixedUpdate.
		started = false;
		if ((int)PhotonNetwork.room.customProperties["mode"] == 0 && !ended)
		{
			// Sends the local player and finish time to all clients, so every client records this
			// finish in endPlayers; ended makes sure it is sent only once.
			photonView.RPC("EndRace", PhotonTargets.All, PhotonNetwork.player, (float)myTimer);
			ended = true;
            
            if (PlayFabClientAPI.IsClientLoggedIn())
            {
                Dictionary<string, object> countEventBody = new Dictionary<string, object>();
                // The event body joins the scene name with the formatted finish time under one
                // key.
                countEventBody["finish_race"] = SceneManager.GetActiveScene().name + Menu.NiceTime((float)myTimer);

                WriteClientPlayerEventRequest writeEventRequest = new WriteClientPlayerEventRequest
                {
                    EventName = "finish_race",
                    Body = countEventBody
                };

                PlayFabClientAPI.WritePlayerEvent(writeEventRequest,
                    result =>
                    {

                    },
                    error =>
                    {
                        Debug.Log(error.ErrorMessage);
                    });
            }
        }
		// Removes the on-screen controls so the finished car can no longer be driven.
		if (UIObject.instance.controller != null)
		{
			Destroy(UIObject.instance.controller);
        }
		UIObject.instance.waitingLabel.SetActive(!started);
        // Parks the checkpoint at the origin so no further trigger entries occur on the track.
        point.transform.position = new Vector3(0, 0, 0);
		if ((int)PhotonNetwork.room.customProperties["mode"] == 0)
		{
			// The 5-second wait lets finish RPCs from other players arrive before ranking.
			Invoke("ShowResults", 5);
		}
    }
    
	/// <summary>
	/// Drift ending is re-entrant: the first call announces this player's finish, and later calls,
	/// which it schedules itself every 5 seconds, check whether every room player has an entry in
	/// endPlayers.
	/// </summary>
	public void EndDrift()
	{
        if (!ended)
		{
            // Needs a scene object named "CarManager" with a CarSpawner.
            CarSpawner carSpawner = GameObject.Find("CarManager").GetComponent<CarSpawner>();
            carSpawner.finished = true;
            carSpawner.DriftFail();
			if (pcount < pointsToGo)
			{
				photonView.RPC("EndDriftRace", PhotonTargets.All, PhotonNetwork.player);
			}
			else
			{
                photonView.RPC("EndDriftRace", PhotonTargets.All, PhotonNetwork.player);
			}
			ended = true;
          
		}
		if (UIObject.instance.controller != null)
		{
			Destroy(UIObject.instance.controller);
		}
		UIObject.instance.waitingLabel.SetActive(true);
		point.transform.position = new Vector3(0, 0, 0);
		int count = 0;
		// Counts endPlayers entries that belong to players still in the room. Example: 4 players
		// with 3 entries keeps waiting.
		foreach (PhotonPlayer player in PhotonNetwork.playerList)
		{
			for (int i = 0; i < endPlayers.Count; i++)
			{
				if (endPlayers[i].player == player)
				{ 
					count ++;
				}
			}
		}
		if (count >= PhotonNetwork.playerList.Length)
		{
			ShowDriftResults();
		}
		else
		{
			int timeLimit;

			if (pcount < pointsToGo)
			{
				timeLimit = driftTimeToGo + (pointsToGo - pcount - 1) * driftTimePerPoint;
			}
			else
			{
				timeLimit = driftTimeToGo;
			}
			UIObject.instance.waitingLabel.GetComponent<UILabel>().text = string.Format(Localization.Get("GameWaitingDrift"), Menu.NiceTime(timeLimit - (int)myTimer));
			UIObject.instance.waitingLabel.GetComponent<UIButton>().enabled = true;
			// Once the limit has passed, results follow in 5 seconds whether or not everyone
			// reported; otherwise the check repeats in 5 seconds.
			if (myTimer >= timeLimit)
			{
				Invoke("ShowDriftResults", 5);
			}
			else
			{
				Invoke("EndDrift", 5);
			}
		}
	}
	
	/// <summary>
	/// Received on every client, including the sender, so each client builds the same finish list.
	/// </summary>
	[PunRPC]
	public void EndRace(PhotonPlayer owner, float time)
	{
		EndPlayer ep;
		ep.player = owner;
		ep.time = time;
		endPlayers.Add (ep);
	}

	[PunRPC]
	public void EndDriftRace(PhotonPlayer owner)
	{
		// Drift entries carry no time; they are ranked by the owner's Photon score instead.
		EndPlayer ep;
		ep.player = owner;
		ep.time = 0;
		endPlayers.Add (ep);
	}

	/// <summary>
	/// Value type, so each RPC appends an independent copy.
	/// </summary>
	struct EndPlayer
	{
		public PhotonPlayer player;
		public float time;
	}
	
	void ShowResults()
	{
        if (PhotonNetwork.connected && PhotonNetwork.inRoom)
        {

            ObscuredInt money = 0;

            UIObject.instance.waitingLabel.SetActive(false);
            UIObject.instance.finishMenu.SetActive(true);
            // Fastest time first; list position i + 1 is the place shown.
            endPlayers.Sort(delegate (EndPlayer x, EndPlayer y) {
                return x.time.CompareTo(y.time);
            });
            
            // uiComp[1] shows this client's own time and uiComp[2] shows the best time among
            // recorded finishes.
            UIObject.instance.uiComp[1].GetComponent<UILabel>().text = Menu.NiceTime((float)myTimer);
            UIObject.instance.uiComp[2].GetComponent<UILabel>().text = Menu.NiceTime(endPlayers[0].time);

            try
            {
                for (int i = 0; i < endPlayers.Count; i++)
                {
                    print("FINISH PLAYER pos " + i + " time: " + endPlayers[i].time);

                    if (endPlayers[i].player == PhotonNetwork.player)
                    {
                        UIObject.instance.uiComp[0].GetComponent<UILabel>().text = (i + 1).ToString();
                        // Reward depends on the place and the room size, and only if all
                        // checkpoints were reached. Example: second place in a 5-player room pays
                        // 3500, while room sizes outside 4 to 6 pay 0.
                        if (i == 0 && pcount >= pointsToGo)
                        {
                            if (PhotonNetwork.room.maxPlayers == 4)
                            {
                                money = 5000;
                            }
                            if (PhotonNetwork.room.maxPlayers == 5)
                            {
                                money = 6000;
                            }
                            if (PhotonNetwork.room.maxPlayers == 6)
                            {
                                money = 7000;
                            }
                            // The win counters are stored locally with ObscuredPrefs.
                            ObscuredPrefs.SetInt("totalwins", ObscuredPrefs.GetInt("totalwins") + 1);
                            ObscuredPrefs.SetInt("monthwins", ObscuredPrefs.GetInt("monthwins") + 1);
                        }
                        if (i == 1 && pcount >= pointsToGo)
                        {
                            if (PhotonNetwork.room.maxPlayers == 4)
                            {
                                money = 3000;
                            }
                            if (PhotonNetwork.room.maxPlayers == 5)
                            {
                                money = 3500;
                            }
                            if (PhotonNetwork.room.maxPlayers == 6)
                            {
                                money = 3500;
                            }
                        }
                        if (i == 2 && pcount >= pointsToGo)
                        {
                            if (PhotonNetwork.room.maxPlayers == 4)
                            {
                                money = 2000;
                            }
                            if (PhotonNetwork.room.maxPlayers == 5)
                            {
                                money = 2000;
                            }
                            if (PhotonNetwork.room.maxPlayers == 6)
                            {
                                money = 2000;
                            }
                        }
                        if (i == 3 && pcount >= pointsToGo)
                        {
                            if (PhotonNetwork.room.maxPlayers == 4)
                            {
                                money = 1000;
                            }
                            if (PhotonNetwork.room.maxPlayers == 5)
                            {
                                money = 1000;
                            }
                            if (PhotonNetwork.room.maxPlayers == 6)
                            {
                                money = 1000;
                            }
                        }
                        if (i == 4 && pcount >= pointsToGo)
                        {
                            if (PhotonNetwork.room.maxPlayers == 5)
                            {
                                money = 500;
                            }
                            if (PhotonNetwork.room.maxPlayers == 6)
                            {
                                money = 700;
                            }
                        }
                        if (i == 5 && pcount >= pointsToGo)
                        {
                            if (PhotonNetwork.room.maxPlayers == 6)
                            {
                                money = 500;
                            }
                        }

                        UIObject.instance.uiComp[3].GetComponent<UILabel>().text = money.ToString();
                        // Hands the reward to ModeController.
                        ModeController.instance.money = money;

                        // The server-side EndRace script receives the room size and zero-based
                        // place; the local rcount rises by money only when the call succeeds.
                        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest()
                        {
                            FunctionName = "EndRace",
                            FunctionParameter = new { maxplayers = PhotonNetwork.room.maxPlayers, place = i }
                        };
                        PlayFabClientAPI.ExecuteCloudScript(request, result =>
                        {
                            ObscuredPrefs.SetInt("rcount", ObscuredPrefs.GetInt("rcount") + money);
                        }, error =>
                        {
                        });
                    }

                }
            }
            catch
            {
            }
        }
    }

	void ShowDriftResults()
	{
        if (PhotonNetwork.connected && PhotonNetwork.inRoom)
        {

            ObscuredInt money = 0;
            // Clearing started stops the timer once results are shown.
            started = false;
            UIObject.instance.waitingLabel.SetActive(false);
            UIObject.instance.finishMenu.SetActive(true);
            // Switches the finish menu captions to their drift-mode localization keys.
            UIObject.instance.uiLabels[0].key = "FinishMyDrift";
            UIObject.instance.uiLabels[1].key = "FinishBestDrift";
            // Highest score first.
            endPlayers.Sort(delegate (EndPlayer x, EndPlayer y) {
                return y.player.GetScore().CompareTo(x.player.GetScore());
            });
            UIObject.instance.uiComp[2].GetComponent<UILabel>().text = endPlayers[0].player.GetScore().ToString();
            // Reports the local drift score as a stat; local drift totals rise only on success.
            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest()
            {
                FunctionName = "StatUpdate",
                FunctionParameter = new { StatName = "drift", StatType = "drift", statLevel = PhotonNetwork.player.GetScore() }
            };
            PlayFabClientAPI.ExecuteCloudScript(request, result =>
            {
                ObscuredPrefs.SetInt("totaldrift", ObscuredPrefs.GetInt("totaldrift") + PhotonNetwork.player.GetScore());
                ObscuredPrefs.SetInt("monthdrift", ObscuredPrefs.GetInt("monthdrift") + PhotonNetwork.player.GetScore());
            }, error =>
            {
                Debug.Log(error.ErrorMessage);
            });
            for (int i = 0; i < endPlayers.Count; i++)
            {
                if (endPlayers[i].player == PhotonNetwork.player)
                {
                    UIObject.instance.uiComp[0].GetComponent<UILabel>().text = (i + 1).ToString();
                    UIObject.instance.uiComp[1].GetComponent<UILabel>().text = PhotonNetwork.player.GetScore().ToString();
                    // Same place-and-room-size reward table as ShowResults, but drift pays by
                    // place without requiring all checkpoints.
                    if (i == 0)
                    {
                        if (PhotonNetwork.room.maxPlayers == 4)
                        {
                            money = 5000;
                        }
                        if (PhotonNetwork.room.maxPlayers == 5)
                        {
                            money = 6000;
                        }
                        if (PhotonNetwork.room.maxPlayers == 6)
                        {
                            money = 7000;
                        }
                        ObscuredPrefs.SetInt("totalwins", ObscuredPrefs.GetInt("totalwins") + 1);
                        ObscuredPrefs.SetInt("monthwins", ObscuredPrefs.GetInt("monthwins") + 1);
                    }
                    if (i == 1)
                    {
                        if (PhotonNetwork.room.maxPlayers == 4)
                        {
                            money = 3000;
                        }
                        if (PhotonNetwork.room.maxPlayers == 5)
                        {
                            money = 3500;
                        }
                        if (PhotonNetwork.room.maxPlayers == 6)
                        {
                            money = 3500;
                        }
                    }
                    if (i == 2)
                    {
                        if (PhotonNetwork.room.maxPlayers == 4)
                        {
                            money = 2000;
                        }
                        if (PhotonNetwork.room.maxPlayers == 5)
                        {
                            money = 2000;
                        }
                        if (PhotonNetwork.room.maxPlayers == 6)
                        {
                            money = 2000;
                        }
                    }
                    if (i == 3)
                    {
                        if (PhotonNetwork.room.maxPlayers == 4)
                        {
                            money = 1000;
                        }
                        if (PhotonNetwork.room.maxPlayers == 5)
                        {
                            money = 1000;
                        }
                        if (PhotonNetwork.room.maxPlayers == 6)
                        {
                            money = 1000;
                        }
                    }
                    if (i == 4)
                    {
                        if (PhotonNetwork.room.maxPlayers == 5)
                        {
                            money = 500;
                        }
                        if (PhotonNetwork.room.maxPlayers == 6)
                        {
                            money = 700;
                        }
                    }
                    if (i == 5)
                    {
                        if (PhotonNetwork.room.maxPlayers == 6)
                        {
                            money = 500;
                        }
                    }

                    UIObject.instance.uiComp[3].GetComponent<UILabel>().text = money.ToString();
                    ModeController.instance.money = money;

                    // Reuses the request variable for the reward call after the stat update has
                    // been sent.
                    request = new ExecuteCloudScriptRequest()
                    {
                        FunctionName = "EndRace",
                        FunctionParameter = new { maxplayers = PhotonNetwork.room.maxPlayers, place = i }
                    };
                    PlayFabClientAPI.ExecuteCloudScript(request, result =>
                    {
                        ObscuredPrefs.SetInt("rcount", ObscuredPrefs.GetInt("rcount") + money);
                    }, error =>
                    {
                    });
                }
            }
        }
    }
    
    /// <summary>
    /// Pausing the app disconnects from Photon, which ends participation in the room.
    /// </summary>
    void OnApplicationPause (bool pauseStatus) {
		if (pauseStatus) PhotonNetwork.Disconnect ();
	}
}
