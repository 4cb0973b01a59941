using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using PlayFab;
using PlayFab.ClientModels;

[RequireComponent(typeof(PhotonView))]
public class FreeplayView : Photon.MonoBehaviour
{
	public static FreeplayView instance;
	
	public GameObject coin;
	public GameObject jerrycan;
	public GameObject coinWaypoint;
	public GameObject jerrycanWaypoint;

	[HideInInspector] public List<LerpCar> listCars;
	
    public MapConfig[] maps;
    public Transform[] spawns;
    public GameObject originalGridFragCell;
    public GameObject originalGridNameCell;

    ObscuredInt playersCop;
    ObscuredInt playersBandit;
	
	ObscuredInt old = 0;
	ObscuredInt pcount = 0;
	ObscuredInt rcount = 0;
    ObscuredFloat myTimer = 30;
    public float maxfuel = 50f;
	ObscuredFloat fuel = 50f;
	ObscuredBool spawned;
	ObscuredFloat blinkTime = 0f;
    public ObscuredBool isCop;

    [HideInInspector] public List<CollidedCar> collidedCars;
    public AudioClip coinDrop;
    public AudioClip policeSiren;
    public AudioSource jerrycanSound;
    public AudioSource pursuitScoreSound;

    void Awake()
	{
		instance = this;
	}
	
	void Start() 
	{
        EasyFader.FadeOut(Color.black, 1f);
        UIObject.instance.pointsMenu.chatBtn.SetActive(true);
        UIObject.instance.freeplayLable.GO.SetActive(true);
        if ((int)PhotonNetwork.room.customProperties["mode"] == 4)
        {
            UIObject.instance.freeplayLable.coinsIco.SetActive(true);
            UIObject.instance.freeplayLable.score.text = pcount.ToString();
            UIObject.instance.freeplayLable.money.text = rcount.ToString();
            GetComponent<AudioSource>().clip = coinDrop;
        }
        else if ((int)PhotonNetwork.room.customProperties["mode"] == 5)
        {
            myTimer = 0f;
            ObscuredInt selectedCar = ObscuredPrefs.GetInt("selectedCar");
            ObscuredInt skin = ObscuredPrefs.GetInt("selectedSkin" + selectedCar);
            GetComponent<AudioSource>().clip = policeSiren;

            if (Menu.IsCop(selectedCar, skin))
            {
                isCop = true;
            }
            else
            {
                isCop = false;
            }

            if (isCop)
            {
                UIObject.instance.pointsMenu.sirenBtn.SetActive(true); // and SpikesButton
                UIObject.instance.playerSpikesBlock.button.SetActive(true);
            }

            UIObject.instance.freeplayLable.criminalIco.SetActive(true);
            UIObject.instance.freeplayLable.score.text = "0";
            UIObject.instance.freeplayLable.money.text = rcount.ToString();
        }
        GetSpawns();
        Invoke("StartGame", 2);
    }

    void GetSpawns()
    {
        foreach (var map in maps)
            if (map.mapID == (int)PhotonNetwork.room.customProperties["map"] &&
                map.modeID == (int)PhotonNetwork.room.customProperties["mode"])
            {
                foreach (GameObject go in map.GO)
                    go.SetActive(true);

                List<Transform> transformList = new List<Transform>(map.spawnGroup.GetComponentsInChildren<Transform>());
                transformList.RemoveAt(0);
                this.spawns = transformList.ToArray();
            }
    }

    public void StartGame()
	{
        if (!PhotonNetwork.isMasterClient)
            photonView.RPC("AskIfSpawned", PhotonTargets.MasterClient, PhotonNetwork.player);
    }

    void Update()
	{
        if (PhotonNetwork.connected & PhotonNetwork.inRoom)
        {
            if (GetComponent<PhotonChat>().newMsgsCount > 0)
            {
                UIObject.instance.pointsMenu.newMsgs.SetActive(true);
                UIObject.instance.pointsMenu.newMsgsCount.text = GetComponent<PhotonChat>().newMsgsCount.ToString();
            }
            else
                UIObject.instance.pointsMenu.newMsgs.SetActive(false);

            if ((int)PhotonNetwork.room.customProperties["mode"] == 4)
            {
                if (PhotonNetwork.room.customProperties.ContainsKey("pass") & PhotonNetwork.room.playerCount < 4)
                    return;

                myTimer += Time.deltaTime + (Time.deltaTime * (PhotonNetwork.room.playerCount - 1) / 6);

                if (PhotonNetwork.isMasterClient & myTimer >= 60 & !spawned)
                {
                    Spawn();
                }
            }
            else if ((int)PhotonNetwork.room.customProperties["mode"] == 5)
            {
                if (PhotonNetwork.isMasterClient & !spawned)
                {
                    Spawn();
                }

                if (!isCop)
                {
                    int currentLap = CarSpawner.instance.clone.GetComponent<LerpCar>().currentPathObj + 1;

                    if (CarSpawner.instance.speeding && fuel >= 0)
                    {
                        myTimer += Time.deltaTime;
                        CarSpawner.instance.clone.GetComponent<LerpCar>().cloneLine.GetComponent<PlayerLine>().timeBandit = myTimer / currentLap;
                        CarSpawner.instance.clone.GetComponent<LerpCar>().cloneLine.GetComponent<PlayerLine>().Show();
                        UIObject.instance.speedLabel.color = Color.red;
                    }
                    else
                    {
                        UIObject.instance.speedLabel.color = Color.white;
                    }

                    if (fuel >= 0)
                    {
                        CarSpawner.instance.clone.GetComponent<Drivetrain>().maxGear = 10;

                        if (CarSpawner.instance.speed < 50)
                            fuel -= Time.deltaTime * Mathf.Clamp((int)CarSpawner.instance.speed, 10, 50) / 100;
                        else if (CarSpawner.instance.speed < 90)
                            fuel -= Time.deltaTime * Mathf.Clamp((int)CarSpawner.instance.speed, 10, 50) / 85;
                        else
                            fuel -= Time.deltaTime * Mathf.Clamp((int)CarSpawner.instance.speed, 10, 50) / 70;

                        UIObject.instance.playerFuel.Show(fuel, maxfuel);
                    }
                    else
                    {
                        UIObject.instance.playerFuel.Show(fuel, maxfuel);
                        CarSpawner.instance.clone.GetComponent<Drivetrain>().maxGear = 3;

                        if (CarSpawner.instance.clone.GetComponent<Drivetrain>().gear > 3)
                            CarSpawner.instance.clone.GetComponent<Drivetrain>().gear = 3;
                    }

                    if (myTimer >= (10f * currentLap))
                    {
                        myTimer = 0;
                        pursuitScoreSound.Play();
                        CarSpawner.instance.clone.GetComponent<LerpCar>().UpdateCoins();
                        UIObject.instance.freeplayLable.score.text = currentLap.ToString();

                        float multiBandit = 1;
                        if (playersCop > playersBandit)
                        {
                            multiBandit *= 1.2f;
                            if (playersCop - playersBandit >= 2)
                                multiBandit *= 1.2f;
                        }
                        else
                        {
                            if (playersCop == 1)
                                multiBandit *= 0.5f;
                            if (playersCop == 2)
                                multiBandit *= 0.75f;
                        }

                        if (playersCop == 0)
                            multiBandit = 0;

                        int moneyadd = (int)(Mathf.Clamp(currentLap, 1, 12) * 500 * multiBandit +
                                            (currentLap) * 50 * playersCop -
                                            Mathf.Clamp(CarSpawner.instance.clone.GetComponent<LerpCar>().currentLap, 0, 10) * 50);

                        if (PhotonNetwork.room.customProperties.ContainsKey("pass") & PhotonNetwork.room.playerCount < 4)
                            moneyadd = 0;

                        if (moneyadd > 0 & PlayFabClientAPI.IsClientLoggedIn())
                        {
                            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest
                            {
                                FunctionName = "Bandit",
                                FunctionParameter = new
                                {
                                    current = currentLap,
                                    multi = multiBandit,
                                    cops = (int)playersCop,
                                    pits = CarSpawner.instance.clone.GetComponent<LerpCar>().currentLap
                                }
                            };
                            PlayFabClientAPI.ExecuteCloudScript(request,
                                result =>
                                {
                                    ObscuredPrefs.SetInt("rcount", ObscuredPrefs.GetInt("rcount") + moneyadd);
                                    ObscuredPrefs.SetInt("totalbandit", ObscuredPrefs.GetInt("totalbandit") + 1);
                                    ObscuredPrefs.SetInt("monthbandit", ObscuredPrefs.GetInt("monthbandit") + 1);
                                    rcount += moneyadd;
                                    UIObject.instance.freeplayLable.money.text = rcount.ToString();
                                }, OnPlayfabError, null, null);
                        }
                    }
                }

                List<CollidedCar> list = new List<CollidedCar>(collidedCars);
                foreach (CollidedCar cars in list)
                {
                    if (cars.collided <= 0)
                    {
                        if (cars.timeAll > 0)
                        {
                            if (cars.timeMy > 0)
                                cars.timeMy -= Time.deltaTime / 4;
                            cars.timeAll -= Time.deltaTime / 4;
                        }
                        else
                            collidedCars.Remove(cars);
                    }
                }

                playersCop = playersBandit = 0;
                foreach (var lerp in listCars)
                {
                    if (lerp.isCop)
                        playersCop++;
                    else
                        playersBandit++;

                    float timeCop = 0f;
                    foreach (CollidedCar cars in new List<CollidedCar>(collidedCars))
                    {
                        if (lerp.photonView.owner == cars.player)
                        {
                            timeCop = cars.timeAll;
                            if (cars.timeAll >= 10 & isCop & !cars.punSent)
                            {
                                cars.punSent = true;
                                photonView.RPC("Busted", PhotonTargets.All, cars.player);
                            }
                        }
                    }

                    if (lerp.cloneLine != null)
                    {
                        lerp.cloneLine.GetComponent<PlayerLine>().timeCop = timeCop;
                        lerp.cloneLine.GetComponent<PlayerLine>().Show();
                    }
                }

                if (blinkTime > 0f)
                {
                    if ((int)(blinkTime * 10) % 6 >= 4)
                        Camera.main.cullingMask &= ~(1 << 19);
                    else
                        Camera.main.cullingMask |= (1 << 19);

                    blinkTime -= Time.deltaTime;
                }
            }
        }
        else
        {
            UIObject.instance.disconnected.SetActive(true);
            if (!GetComponent<PhotonChat>().banned)
            {
                GetComponent<PhotonChat>().banned = true;
                GetComponent<PhotonChat>().Disconnect();
            }
        }
    }

    void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        if ((int)PhotonNetwork.room.customProperties["mode"] == 5)
        {
            List<CollidedCar> list = new List<CollidedCar>(collidedCars);
            foreach (CollidedCar cars in list)
                if (player == cars.player)
                    collidedCars.Remove(cars);
        }

        if (PhotonNetwork.isMasterClient)
        {
            PhotonNetwork.RemoveRPCs(player);
            PhotonNetwork.DestroyPlayerObjects(player);
        }

        Invoke("UpdateListCars", 1f);
    }

    void UnloadAssets()
    {
        Resources.UnloadUnusedAssets();
    }

    void Spawn() // only master client
	{
        int index = old;

        while (index == old)
            index = UnityEngine.Random.Range(0, spawns.Length);

        old = index;
        spawned = true;

        photonView.RPC("SpawnNewCoin", PhotonTargets.All, index);
    }

    [System.Serializable]
    public class MapConfig
    {
        public int mapID;
        public int modeID = 4;
        public Transform spawnGroup;
        public GameObject[] GO;
    }

	[PunRPC]
	void Busted(PhotonPlayer player)
	{
		if (PhotonNetwork.connected & PhotonNetwork.inRoom)
        {
            bool play = false;
            int lap = 0;
            int pit = 0;
            foreach (var lerp in listCars)
            {
                if (player == lerp.photonView.owner)
                {
                    if (lerp.isGhost)
                        return;
                    else
                    {
                        lerp.SetGhost(true);
                        blinkTime = 10;
                        lap = lerp.currentLap;
                        pit = lerp.currentPathObj;
                    }
                }
            }

            List<CollidedCar> list = new List<CollidedCar>(collidedCars);
            foreach (CollidedCar cars in list)
                if (cars.player == player)
                {
                    if (isCop)
                    {
                        ObscuredInt points = (int)Mathf.Clamp(cars.timeMy, 0, 10);
                        pcount += points;

                        if (points > 0)
                            play = true;

                        float multiCop = 1;
                        if (playersBandit >= playersCop)
                        {
                            multiCop *= 2;
                            if (playersBandit - playersCop >= 2 && playersCop > 1)
                                multiCop *= 1.5f;
                        }

                        int moneyadd = (int)((Mathf.Clamp(6 - lap, 2, 6) + (pit)) * 100
                                            * multiCop * points / 10 +
                                             (points > 0 ? playersBandit * 200 * multiCop : 0));

                        if (PhotonNetwork.room.customProperties.ContainsKey("pass") & PhotonNetwork.room.playerCount < 4)
                            moneyadd = 0;

                        if (moneyadd > 0 & PlayFabClientAPI.IsClientLoggedIn())
                        {
                            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest
                            {
                                FunctionName = "Cop",
                                FunctionParameter = new
                                {
                                    pits = pit,
                                    multi = multiCop,
                                    bandits = (int)playersBandit,
                                    points = (int)points,
                                    lap = lap
                                }
                            };
                            PlayFabClientAPI.ExecuteCloudScript(request,
                                result =>
                                {
                                    ObscuredPrefs.SetInt("rcount", ObscuredPrefs.GetInt("rcount") + moneyadd);
                                    ObscuredPrefs.SetInt("totalcop", ObscuredPrefs.GetInt("totalcop") + 1);
                                    ObscuredPrefs.SetInt("monthcop", ObscuredPrefs.GetInt("monthcop") + 1);
                                    rcount += moneyadd;
                                    UIObject.instance.freeplayLable.money.text = rcount.ToString();
                                }, OnPlayfabError, null, null);
                        }

                        UIObject.instance.freeplayLable.score.text = pcount.ToString();
                        CarSpawner.instance.clone.GetComponent<LerpCar>().UpdateCoins((int)pcount);
                    }

                    collidedCars.Remove(cars);
                }

			if (player == PhotonNetwork.player & !isCop)
			{
				CarSpawner.instance.clone.GetComponent<LerpCar>().UpdateBusted();
                play = true;
			}

            if (play)
                GetComponent<AudioSource>().Play();
        }
	}
	
	[PunRPC]
	public void SpawnNewCoin(int index)
	{
        try
        {
            if ((int)PhotonNetwork.room.customProperties["mode"] == 4)
            {
                coin.SetActive(true);
                coinWaypoint.SetActive(true);
                myTimer = 0;
            }
            else if ((int)PhotonNetwork.room.customProperties["mode"] == 5)
            {
                jerrycan.SetActive(true);
                jerrycanWaypoint.SetActive(true);
            }
            old = index;
            spawned = true;
            transform.position = spawns[index].transform.position;
        }
        catch (Exception e)
        {
            print(e.Message);
        }
    }

    void OnTriggerEnter(Collider other)
	{
        try
        {
            if (PhotonNetwork.connected & PhotonNetwork.inRoom)
            {
                if ((int)PhotonNetwork.room.customProperties["mode"] == 4)
                {
                    if (spawned && other.tag == "carBody" && other.GetComponentInParent<PhotonView>().isMine)
                    {
                        pcount++;
                        ObscuredInt addMoney = Mathf.Clamp(500 + (PhotonNetwork.room.playerCount - 1) * 200, 500, 2000);
                        rcount += addMoney;
                        UIObject.instance.freeplayLable.score.text = pcount.ToString();
                        UIObject.instance.freeplayLable.money.text = rcount.ToString();
                        GetComponent<AudioSource>().Play();
                        other.GetComponentInParent<LerpCar>().UpdateCoins();
                        photonView.RPC("DisableCoin", PhotonTargets.All);

                        if (PlayFabClientAPI.IsClientLoggedIn())
                        {
                            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest
                            {
                                FunctionName = "PickUpCoin",
                                FunctionParameter = new
                                {
                                    playercount = PhotonNetwork.room.playerCount
                                }
                            };
                            PlayFabClientAPI.ExecuteCloudScript(request,
                                result =>
                                {
                                    ObscuredPrefs.SetInt("rcount", ObscuredPrefs.GetInt("rcount") + addMoney);
                                    ObscuredPrefs.SetInt("totalcoins", ObscuredPrefs.GetInt("totalcoins") + 1);
                                    ObscuredPrefs.SetInt("monthcoins", ObscuredPrefs.GetInt("monthcoins") + 1);
                                }, OnPlayfabError, null, null);
                        }
                        #if !NO_Analytics && !NO_GAIa
                        GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
                                                .SetEventCategory("Game").SetEventAction("Coin").SetEventLabel("Get"));
						#endif
					}
                }
                else if ((int)PhotonNetwork.room.customProperties["mode"] == 5)
                {
                    if (other.tag == "carBody" && other.GetComponentInParent<PhotonView>().isMine && !isCop)
                    {
                        jerrycanSound.Play();
                        fuel = Mathf.Clamp((float)fuel + 50, 0, maxfuel);
                        photonView.RPC("DisableCoin", PhotonTargets.All);
                    }
                }
            }
        }
        catch (Exception e)
        {
            print(e.Message);
        }
    }
	
	[PunRPC]
	public void DisableCoin()
	{
		transform.position = Vector3.zero;
		coinWaypoint.SetActive(false);
        jerrycanWaypoint.SetActive(false);
        spawned = false;
        jerrycan.SetActive(false);
        coin.SetActive(false);
    }
    
	[PunRPC]
	public void AskIfSpawned(PhotonPlayer player)
	{
		if (PhotonNetwork.isMasterClient && spawned)
            photonView.RPC("SpawnNewCoin", player, (int)old);
    }
    
	public void UpdateListCars()
	{
        listCars = new List<LerpCar>();
        LerpCar[] cars = FindObjectsOfType(typeof(LerpCar)) as LerpCar[];
        foreach (var car in cars)
            listCars.Add(car);
    }
    
	public void AddToListCars(LerpCar lerp)
	{
		listCars.Add(lerp);

        if (UIObject.instance.chatPanel.activeSelf)
            UpdatePlayerList();
    }

    void UpdatePlayerList()
    {
        try
        {
            if (listCars.Count > 1)
            {
                if ((int)PhotonNetwork.room.customProperties["mode"] == 4)
                    listCars.Sort((x, y) => y.currentPathObj.CompareTo(x.currentPathObj));
                if ((int)PhotonNetwork.room.customProperties["mode"] == 5)
                    listCars.Sort((x, y) => x.isCop.CompareTo(y.isCop) == 0 ?
                        y.currentPathObj.CompareTo(x.currentPathObj) :
                        x.isCop.CompareTo(y.isCop));
            }
        }
        catch { }

        GameObject[] oldCells = GameObject.FindGameObjectsWithTag("Temp");
        for (int i = 0; i < oldCells.Length; i++)
            NGUITools.Destroy(oldCells[i]);

        int cellIndex = 0;
        foreach (var lerp in listCars)
        {
            if (lerp.photonView.owner == null)
                continue;

            #region GridFrags
            GameObject cell = NGUITools.AddChild(UIObject.instance.gridFrags, originalGridFragCell);
            cell.name = "item" + cellIndex++;
            cell.tag = "Temp";
            cell.GetComponent<UILabel>().text = lerp.currentPathObj.ToString();

            if((int)PhotonNetwork.room.customProperties["mode"] == 5)
            {
                if (lerp.isCop)
                    cell.GetComponent<UILabel>().color = Color.blue;
                else
                    cell.GetComponent<UILabel>().color = Color.red;
                
                if (!lerp.isCop)
                    cell.GetComponent<UILabel>().text += " / " + lerp.currentLap;
            }
            #endregion
            #region GridNames
            cell = NGUITools.AddChild(UIObject.instance.gridFrags, originalGridNameCell);
            cell.name = "item" + cellIndex++;
            cell.tag = "Temp";
            cell.GetComponent<UILabel>().text = (!string.IsNullOrEmpty(lerp.clan) ? 
                "[b][[" + Clan.LevelToColor(lerp.clanLevel) + 
                "]" + lerp.clan + 
                "[ffffff]][/b]" : string.Empty) + 
                lerp.photonView.owner.name;

            cell.GetComponent<PlayerName>().playerID = lerp.photonView.owner.userId;
            cell.GetComponent<PlayerName>().playerName = lerp.photonView.owner.name;

            EventDelegate nextClick = new EventDelegate(CarSpawner.instance, "OpenFriendAdd");
            EventDelegate.Parameter parameters = new EventDelegate.Parameter(cell.GetComponent<PlayerName>(), "player");
            nextClick.parameters.SetValue(parameters, 0);
            cell.GetComponent<UIButton>().onClick.Add(nextClick);
            #endregion
        }

        UIObject.instance.gridFrags.GetComponent<UIGrid>().Reposition();
    }

    public void OpenChat()
    {
        UIObject.instance.friendAdd.SetActive(false);
        if ((int)PhotonNetwork.room.customProperties["mode"] == 4
            || (int)PhotonNetwork.room.customProperties["mode"] == 5)
        {
            UIObject.instance.chatPanel.SetActive(true);
            UIObject.instance.controller.SetActive(false);
            UIObject.instance.chatGrid.GetComponent<UIGrid>().Reposition();
            UIObject.instance.chatBox.ResetPosition();
            GetComponent<PhotonChat>().newMsgsCount = 0;

            UpdateListCars();
            UpdatePlayerList();
        }
    }

    public void CloseChat()
    {
        UIObject.instance.chatPanel.SetActive(false);
        UIObject.instance.controller.SetActive(true);
        GetComponent<PhotonChat>().newMsgsCount = 0;
    }

    void OnPlayfabError(PlayFabError error)
    {
        Debug.Log(error.Error + " : " + error.ErrorMessage);
        if (error.Error == PlayFabErrorCode.AccountBanned ||
            error.Error == PlayFabErrorCode.ServiceUnavailable ||
            error.Error == PlayFabErrorCode.InternalServerError)
        {
            PhotonNetwork.Disconnect();
            GetComponent<PhotonChat>().Disconnect();
        }

        if (error.Error == PlayFabErrorCode.UsersAlreadyFriends)
            UIObject.instance.friendAddName.text = Localization.Get("FriendUsersAlreadyFriends");
    }

    [Serializable]
    public class CollidedCar
    {
        public PhotonPlayer player;
        public float timeMy;
        public float timeAll;
        public int collided;
        public bool punSent;

        public CollidedCar(PhotonPlayer p)
        {
            player = p;
            timeMy = 0;
            timeAll = 0;
            collided = 1;
            punSent = false;
        }
    }

    [PunRPC]
    void KickBan()
    {
        PhotonNetwork.Disconnect();
        GetComponent<PhotonChat>().banned = true;
        GetComponent<PhotonChat>().Disconnect();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus && (int)PhotonNetwork.room.customProperties["mode"] == 5)
        {
            PhotonNetwork.Disconnect();
        }
    }
}
