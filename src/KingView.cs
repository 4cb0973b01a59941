/*
 * Runs a crown-holding match over Photon. Players announce readiness by RPC, and the master client
 * starts the game once every room member is ready, or after a 10 second fallback. A trigger on
 * this object passes the crown between cars through timestamped SetNewOwner RPCs. Update adds time
 * to the crown holder's car, ranks listCars by that time and refreshes the labels. EndCrownGame
 * shows results, pays money by place and posts statistics to PlayFab. listCars,
 * crownOwner/ownerCar and the started/ended flags are shared by all of these steps.
 */
using UnityEngine;
using System.Collections.Generic;

using PlayFab;
using PlayFab.ClientModels;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(PhotonView))]
public class KingView : Photon.MonoBehaviour {

	public GameObject menu;
	public PhotonPlayer crownOwner;
	public LerpCar ownerCar;
	public List<LerpCar> listCars;
	public UILabel[] playerLabels,myLabels;
	public GameObject waypoint, controller, waitingLabel, disconnected;

	public GameObject[] uiComp;
	/// <summary>
	/// PhotonNetwork.time of the last applied SetNewOwner call, so that older RPCs arriving late
	/// can be ignored.
	/// </summary>
	ObscuredDouble lasttime = 0;

	ObscuredBool started = false;
	ObscuredBool ended = false;
	/// <summary>
	/// Counts the PlayerReady RPCs this client has received. Every client counts, but only the
	/// master's count can start the game.
	/// </summary>
	ObscuredInt hostPlayersReady = 0;
	
	
	void Start(){		
		EasyFader.FadeOut(Color.black, 1f);
		waitingLabel.SetActive (!started);
		// Fallback so the game still starts if some players never send PlayerReady.
		Invoke ("CheckPlayersForce", 10.0f);
	}

	public void CallPlayerReady(){
		
		// Sent to All, including the sender, so every client's counter goes up once per ready
		// call.
		photonView.RPC ("PlayerReady",PhotonTargets.All);

	}

	[PunRPC]
	public void PlayerReady(){

		print ("I'm ready");
		hostPlayersReady++;
		CheckPlayers ();
	}

	void CheckPlayers(){
		// Example: with 3 players in the room, the third PlayerReady brings the count to 3 >= 3,
		// and the master sends StartGame. A lower playerCount after someone leaves can also
		// satisfy the check.
		if ((int)hostPlayersReady >= PhotonNetwork.room.playerCount && PhotonNetwork.isMasterClient && !started) {
			// Buffered, so players who join later also receive StartGame.
			photonView.RPC("StartGame", PhotonTargets.AllBuffered);
		}
	}
		
	void CheckPlayersForce(){
		if (PhotonNetwork.isMasterClient && !started) {
			photonView.RPC("StartGame", PhotonTargets.AllBuffered);
		}
	}

	[PunRPC]
	public void StartGame(){
		try {
			print ("Game Started");
			// Once started is set, CheckPlayers and CheckPlayersForce stop sending StartGame from
			// this client.
			started = true;
			waitingLabel.SetActive(!started);
			UpdateListCars ();
			// Every car must carry all four controller components. A missing one throws, jumps to
			// the catch, and the remaining cars are left unflagged.
			for (int i = 0; i < listCars.Count; i++) {
				listCars[i].GetComponent<MobileArrowCarController>().gameStarted = true;
				listCars[i].GetComponent<MobileCarController>().gameStarted = true;
				listCars[i].GetComponent<WheelCarController>().gameStarted = true;
				listCars[i].GetComponent<PhotonCarConroller>().gameStarted = true;
			}
		} catch(System.Exception e){
			// The exception is reported as a PlayFab player event only when the client is logged
			// in; otherwise it is dropped silently.
			if (PlayFabClientAPI.IsClientLoggedIn ()) {
				var events1 = new Dictionary<string, object> (){{ "exception", e.Message }};
				var request = new WriteClientPlayerEventRequest(){EventName = "exception_king_startgame", Body = events1};
				PlayFabClientAPI.WritePlayerEvent (request, result => {
				} , error => {
					Debug.Log(error.ErrorMessage);
				});
			}
		}
	}

	public void CallEnd(){
				
		// Only clears the flag; results are not shown until EndCrownGame.
		if (started)
			started = false;
	}

	[PunRPC]
	public void EndCrownGame(){
		ShowResults();
	}
	
	//player leaves, check player cars
	void OnMasterClientSwitched(PhotonPlayer newMaster){		
		// The new master re-runs the readiness check, because the old master may have left before
		// sending StartGame.
		if (newMaster.ID == PhotonNetwork.player.ID) {
			CheckPlayers();
		}
	}
	
	void OnPhotonPlayerDisconnected(PhotonPlayer player){
		try {
			//remove owner if player disconnect
			if(crownOwner == player)
				crownOwner = null;
			
			// Iterates over a copy, so cars can be removed from listCars inside the loop.
			foreach (LerpCar car in listCars.ToArray()) {
				if(car.photonView.owner == player) 
					listCars.Remove(car);
			}
			
			if (PhotonNetwork.isMasterClient) {
				Debug.Log ("Clean up after player " + player.name + " mode: " + PhotonNetwork.room.customProperties ["mode"]);
				PhotonNetwork.RemoveRPCs (player);
				PhotonNetwork.DestroyPlayerObjects (player);
			}
			
			// Delayed recheck: the ready count is never decreased, so the smaller room may now
			// meet it.
			Invoke ("CheckPlayers", 1.0f);
		} catch {
		}
	}
	

	void OnTriggerEnter(Collider col){
		//only carbodies should trigger it
		if (col.tag == "carBody" && col.GetComponentInParent<PhotonView>().isMine)
			photonView.RPC ("SetNewOwner",PhotonTargets.All,col.GetComponentInParent<PhotonView>().owner,PhotonNetwork.time);
	}
	void OnTriggerExit(Collider col){
		// Leaving the trigger clears the crown only if the leaving car's owner currently holds it.
		if (col.tag == "carBody" && col.GetComponentInParent<PhotonView>().isMine && col.GetComponentInParent<PhotonView>().owner == crownOwner)
			photonView.RPC ("SetNewOwner",PhotonTargets.All,null,PhotonNetwork.time);
	}

	void Update(){
		try {
			if(PhotonNetwork.connected && PhotonNetwork.inRoom){
				// Rebuilds the list whenever the car count differs from the room's player count,
				// such as after a spawn or a leave.
				if(PhotonNetwork.room.playerCount != listCars.Count)
					UpdateListCars();
				
				if(crownOwner != null){
					// Each client adds its own frame time, so totals can differ slightly between
					// clients.
					ownerCar.timeWithCrown += Time.deltaTime;
					// Sorts by crown time, highest first. Ties put the higher owner ID first: with
					// 12 s each for IDs 1 and 3, ID 3 ranks ahead. The sort runs only while
					// someone holds the crown.
					listCars.Sort(delegate(LerpCar x, LerpCar y) {
						if(y.timeWithCrown.CompareTo(x.timeWithCrown) == 0)
							return y.photonView.owner.ID.CompareTo(x.photonView.owner.ID);
						else
							return y.timeWithCrown.CompareTo(x.timeWithCrown);
					});
				} 
			} else {
				disconnected.SetActive(true);
			}
			
			// Refreshes labels every other frame. The index i after sorting is the displayed
			// place.
			if(Time.frameCount % 2 == 0){
				for(int i = 0; i < listCars.Count; ++i){
					if(listCars[i] != null && listCars[i].GetComponent<PhotonView>() != null && listCars[i].GetComponent<PhotonView>().owner != null){
						playerLabels[i].text = listCars[i].GetComponent<PhotonView>().owner.name + " - " + NiceTime(Mathf.Round(listCars[i].timeWithCrown));
						if(listCars[i].GetComponent<PhotonView>().isMine){
							myLabels[0].text = Localization.Get("GamePlace") + " " + (i + 1).ToString() + "/" + listCars.Count;
							myLabels[1].text = Localization.Get("GameTime") + " " + NiceTime(Mathf.Round(listCars[i].timeWithCrown));
						}
					}
				}
			}
		}
		catch {}
	}

	[PunRPC]
	public void SetNewOwner(PhotonPlayer newOwner, double timestamp){
		//let's check timestamps so that no mixup of late-packets happen
		if(timestamp < lasttime) return;
		lasttime = timestamp;
		
		if(ownerCar != null)
			ownerCar.myCrown.SetActive(false);
		
		if(newOwner == null){
			crownOwner = null;
			ownerCar = null;
			return;
		}
		
		// Looks up the car owned by newOwner among all LerpCars in the scene. If none is found, lc
		// is null and the following SetActive throws.
		LerpCar lc = System.Array.Find(FindObjectsOfType(typeof(LerpCar)) as LerpCar[], delegate(LerpCar x) {
			return x.photonView.owner == newOwner;
		});
		
		crownOwner = newOwner;
		ownerCar = lc;
		ownerCar.myCrown.SetActive(true);
		
		if(newOwner == PhotonNetwork.player){
			GetComponent<AudioSource>().Play ();
		}
	}

	public void RemoveOwner(){
		if(ownerCar != null)
			ownerCar.myCrown.SetActive(false);
		// Moves this crown trigger object back to the origin.
		transform.position = Vector3.zero;
		crownOwner = null;
		ownerCar = null;
	}

	public void UpdateListCars(){
		try {
			// Rebuilt from the scene, so the order is FindObjectsOfType order until the next sort.
			LerpCar[] cars = FindObjectsOfType(typeof(LerpCar)) as LerpCar[];
			listCars = new List<LerpCar>();
			
			foreach (LerpCar car in cars) {
				listCars.Add(car);
			}
			
			// Clears the labels for slots that no longer have a car.
			for(int i = listCars.Count; i < playerLabels.Length; ++i){
				playerLabels[i].text = string.Empty;
			}
		}
		catch {}
	}
	
	public void ShowResults ()
	{
		ObscuredInt money=0;
		ObscuredInt raiting=0;
		RemoveOwner();
		if(controller != null)
			Destroy(controller);
		
		waitingLabel.SetActive(false);
		 menu.SetActive (true);
		
		try {
			for (int i = 0; i < listCars.Count; i++) {
				// The ended check limits rewards to one ShowResults call; ended is set only after
				// the loop.
				if (listCars [i].photonView.owner == PhotonNetwork.player && !ended) {
					uiComp [0].GetComponent<UILabel> ().text = (i + 1).ToString ();
					uiComp [1].GetComponent<UILabel> ().text = NiceTime (listCars [i].timeWithCrown);
					int stat_time = (int)listCars [i].timeWithCrown;
					List<StatisticUpdate> listStat = new List<StatisticUpdate>();
					StatisticUpdate statistic;
					// Sends the stored total plus this match's time. The local pref is raised only
					// in the success callback.
					listStat.Add(statistic=new StatisticUpdate(){StatisticName = "totaltime", Value= ObscuredPrefs.GetInt("totaltime") + stat_time});

					UpdatePlayerStatisticsRequest save_time = new UpdatePlayerStatisticsRequest{Statistics = listStat};
					PlayFabClientAPI.UpdatePlayerStatistics (save_time, pstatResult =>
					{
						int newTotal = ObscuredPrefs.GetInt("totaltime") + stat_time;
						ObscuredPrefs.SetInt("totaltime",newTotal);
					} , error => {
						Debug.Log(error.ErrorMessage);
					});
					if (i == 0) {
						List<StatisticUpdate> listStat2 = new List<StatisticUpdate>();
						listStat2.Add(statistic=new StatisticUpdate(){StatisticName = "totalwins", Value= ObscuredPrefs.GetInt("totalwins") + 1});

						UpdatePlayerStatisticsRequest save_wins = new UpdatePlayerStatisticsRequest{Statistics = listStat2};
						PlayFabClientAPI.UpdatePlayerStatistics (save_wins, pstat2Result =>
						{
							int newWins = ObscuredPrefs.GetInt("totalwins") + 1;
							ObscuredPrefs.SetInt("totalwins",newWins);
						}, error => {
							Debug.Log(error.ErrorMessage);
						});

						// Money depends on place and room maxPlayers. For example, first place (i
						// == 0) in a 6-player room gets 7000. Lower places also need a nonzero
						// crown time, and any maxPlayers not listed leaves money at 0.
						if (PhotonNetwork.room.maxPlayers == 4)
							money = 5000;
						if (PhotonNetwork.room.maxPlayers == 5)
							money = 6000;
						if (PhotonNetwork.room.maxPlayers == 6)
							money = 7000;
					}
					
					if (i == 1 && listCars [i].timeWithCrown != 0) {
						if (PhotonNetwork.room.maxPlayers == 4)
							money = 3000;
						if (PhotonNetwork.room.maxPlayers == 5)
							money = 3500;
						if (PhotonNetwork.room.maxPlayers == 6)
							money = 3500;
					}
					
					if (i == 2 && listCars [i].timeWithCrown != 0) {
						if (PhotonNetwork.room.maxPlayers == 4)
							money = 2000;
						if (PhotonNetwork.room.maxPlayers == 5)
							money = 2000;
						if (PhotonNetwork.room.maxPlayers == 6)
							money = 2000;
					}
					if (i == 3 && listCars [i].timeWithCrown != 0) {
						if (PhotonNetwork.room.maxPlayers == 4)
							money = 1000;
						if (PhotonNetwork.room.maxPlayers == 5)
							money = 1000;
						if (PhotonNetwork.room.maxPlayers == 6)
							money = 1000;
					}
					if (i == 4 && listCars [i].timeWithCrown != 0) {
						if (PhotonNetwork.room.maxPlayers == 5)
							money = 500;
						if (PhotonNetwork.room.maxPlayers == 6)
							money = 700;
					}
					if (i == 5 && listCars [i].timeWithCrown != 0){
						if (PhotonNetwork.room.maxPlayers == 6)
							money = 500;
					}


					uiComp [3].GetComponent<UILabel> ().text = money.ToString ();
					FindObjectOfType<ModeController>().money=money;

					//Update currency
					if(PlayFabClientAPI.IsClientLoggedIn()){
						// The cloud script receives maxPlayers and the zero-based place. On
						// success, the local rcount is raised by money.
						var request2 = new ExecuteCloudScriptRequest{FunctionName = "EndRace", FunctionParameter = new {maxPlayers = PhotonNetwork.room.maxPlayers, place = i}};
						PlayFabClientAPI.ExecuteCloudScript(request2, result =>{
							ObscuredPrefs.SetInt("rcount",ObscuredPrefs.GetInt("rcount") + money);
						}, error => {
							Debug.Log(error.ErrorMessage);
						});
					}
				}
			}
		}
		catch {}
		
		// Always shows 120 seconds, formatted as 2:00.
		uiComp [2].GetComponent<UILabel> ().text = NiceTime (120);
		ended = true;
	}

	//called when app loses focus and transitions into home
	void OnApplicationPause(bool pauseStatus){
		// Disconnects whenever the app is paused.
		if(pauseStatus)
			PhotonNetwork.Disconnect ();
	}
	
	private string NiceTime(float t){
		// Example: t = 125 gives min = 2 and sec = 5, formatted as "2:05".
		int min = Mathf.FloorToInt(t/60);
		int sec = Mathf.FloorToInt(t-(min*60));
		string niceTime = string.Format("{0:0}:{1:00}", min,sec);
		
		return niceTime;
	}
}
