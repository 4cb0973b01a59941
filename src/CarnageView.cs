/*
 * Runs one timed car-combat match over Photon. Clients announce readiness by RPC; the master
 * client, or a 10-second fallback, picks hazard spawn points and broadcasts a buffered start that
 * each client applies with lag compensation. Each frame it ranks cars by score into the player
 * list, ticks the local car's regeneration, flame damage and rocket cooldown, and detects the
 * local car's death, which the Destroyed RPC announces so every client scores the kill and ghosts
 * that car. Weapon input runs locally and is mirrored by RPC, matched to cars by sender. After 300
 * seconds the master ends the game and each client computes its place and reward.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using PlayFab;
using PlayFab.ClientModels;

[RequireComponent(typeof(PhotonView))]
public class CarnageView : Photon.MonoBehaviour
{

	/// <summary>
	/// Set in Awake so other scripts reach the active match through this static.
	/// </summary>
	public static CarnageView instance;
	/// <summary>
	/// Update re-sorts this list by score each frame, so an index is also a player-list row and, in
	/// ShowResults, a finishing place.
	/// </summary>
	public List<LerpCar> listCars;
	public GameObject[] mines;
	public GameObject[] barrels;
	public GameObject saw;
	public GameObject flame;
	public Transform flameMoved;
	public Transform[] mineSpawns;
	public Transform[] barrelSpawns;
	public Transform[] sawSpawns;
	public Transform[] flameSpawns;
	public AudioClip explosionSound;
	public AudioClip detectionSound;
	public AudioClip rocketExplosionSound;
	public AudioClip enemyFragSound;
	public AudioClip minigunHitSound;
	public AudioSource rocketCooldownSound;
	public AudioSource playerFragSound;
	public AudioSource playerCarnageSound;
	public AudioSource playerDKSound;
	public AudioSource playerTKSound;
	public GameObject[] explosionParticle;
	public GameObject[] normalExplosionParticle;
	public GameObject mineExplosionParticle;
	public GameObject carOnFireParticle;
	public GameObject bulletSparks;

	/// <summary>
	/// Seconds of play, accumulated in FixedUpdate while started and pushed ahead by the start lag;
	/// the match ends once it passes 300.
	/// </summary>
	ObscuredFloat matchTime;
	ObscuredBool started = false;
	ObscuredBool died = false;
	public ObscuredBool ended = false;
	/// <summary>
	/// Number of PlayerReady RPCs this client has received; only the master compares it with the
	/// room's player count.
	/// </summary>
	ObscuredInt hostPlayersReady = 0;
	/// <summary>
	/// Seconds left of the death blink; Destroyed sets it to 10 and Update counts it down.
	/// </summary>
	ObscuredFloat blinkTime = 0;
	/// <summary>
	/// Seconds until the rocket can fire again; it starts at 10 and is reset to 10 on launch and on
	/// death.
	/// </summary>
	ObscuredFloat rocketCooldown = 10;
	bool rocketCooldownSoundPlayed;
	/// <summary>
	/// Seconds per full turn of the flame hazard.
	/// </summary>
	int flamePeriod = 5;

	/// <summary>
	/// Player credited with the local car's death; null means no killer, which costs the local
	/// player 50 points in Destroyed.
	/// </summary>
	public PhotonPlayer lastDamage;
	[HideInInspector]
	public ObscuredFloat lastDamageTime;
	[HideInInspector]
	public ObscuredFloat lastFlameDamageTime;

	/// <summary>
	/// previousKill and lastKill hold the Time.time of the local player's two latest kills, used to
	/// pick the multi-kill sounds.
	/// </summary>
	ObscuredFloat previousKill;
	ObscuredFloat lastKill;
	/// <summary>
	/// Kills since the local car last died; the fifth plays the carnage sound.
	/// </summary>
	ObscuredInt killsForCarnage;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		EasyFader.FadeOut(Color.black, 1f);
		UIObject.instance.waitingLabel.SetActive(!started);
		UIObject.instance.minigun.SetActive(true);
		UIObject.instance.rocket.SetActive(true);

		// Fallback: if the master hasn't started the match 10 seconds after load, it starts
		// without waiting for everyone to be ready.
		Invoke("CheckPlayersForce", 10f);

		// Binds each player-list label's name button to CarSpawner's OpenFriendAdd, passing that
		// label's PlayerName component; clearing first leaves a single handler.
		for(int i = 0; i < UIObject.instance.playerList.playerLables.Length; i++)
		{
			EventDelegate onClick = new EventDelegate(CarSpawner.instance, "OpenFriendAdd");
			EventDelegate.Parameter findparam = new EventDelegate.Parameter(UIObject.instance.playerList.playerLables[i].GetComponent<PlayerName>(), "player");
			onClick.parameters.SetValue(findparam, 0);
			UIObject.instance.playerList.playerLables[i].name.GetComponent<UIButton>().onClick.Clear();
			UIObject.instance.playerList.playerLables[i].name.GetComponent<UIButton>().onClick.Add(onClick);
		}
	}

	public void CallPlayerReady()
	{
		// Sent to all, including this client, so every client's ready count stays in step.
		photonView.RPC("PlayerReady", PhotonTargets.All);
	}

	[PunRPC]
	public void PlayerReady()
	{
		// Each ready message also runs StartEngine, so a car that becomes ready after the start
		// still gets its controllers enabled.
		hostPlayersReady++;
		CheckPlayers();
		StartEngine();
	}

	void CheckPlayers()
	{
		// Only the master starts the game, once ready messages reach the room's player count;
		// started keeps it from starting twice.
		if(hostPlayersReady >= PhotonNetwork.room.playerCount && PhotonNetwork.isMasterClient && !started)
		{
			CallStartGame();
		}
	}

	void CheckPlayersForce()
	{
		if(PhotonNetwork.isMasterClient && !started)
		{
			CallStartGame();
		}
	}

	void CallStartGame()
	{
		// Picks a distinct spawn index per mine by retrying on repeats; the loop only ends when an
		// unused index exists, so mineSpawns needs at least as many entries as mines. Barrels
		// below work the same way.
		List<int> listMines = new List<int>();
		for(var i = 0; i < mines.Length; i++)
		{
			var index = UnityEngine.Random.Range(0, mineSpawns.Length);
			while(listMines.Contains(index))
			{
				index = UnityEngine.Random.Range(0, mineSpawns.Length);
			}
			listMines.Add(index);
		}

		List<int> listBarrels = new List<int>();
		for(var i = 0; i < barrels.Length; i++)
		{
			var index = UnityEngine.Random.Range(0, barrelSpawns.Length);
			while(listBarrels.Contains(index))
			{
				index = UnityEngine.Random.Range(0, barrelSpawns.Length);
			}
			listBarrels.Add(index);
		}

		int flameIndex = UnityEngine.Random.Range(0, flameSpawns.Length);
		int sawIndex = UnityEngine.Random.Range(0, sawSpawns.Length);

		// Buffered, so players who join later still receive the layout and the start.
		photonView.RPC("StartGame", PhotonTargets.AllBuffered, listMines.ToArray(), listBarrels.ToArray(), flameIndex, sawIndex);
	}

	[PunRPC]
	public void StartGame(int[] mineIndexes, int[] barrelIndexes, int flameIndex, int sawIndex, PhotonMessageInfo info)
	{
		// Seconds since the master sent the RPC; for a buffered delivery to a late joiner this can
		// be large.
		float lag = (float)(PhotonNetwork.time - info.timestamp);

		started = true;
		UIObject.instance.waitingLabel.SetActive(!started);

		// Indexes outside the spawn arrays are skipped, leaving that hazard where it was.
		if(mineIndexes != null)
		{
			for(int i = 0; i < mineIndexes.Length && i < mines.Length; i++)
			{
				if(mineIndexes[i] < 0 || mineIndexes[i] >= mineSpawns.Length)
				{
					continue;
				}
				mines[i].transform.position = mineSpawns[mineIndexes[i]].position;
				mines[i].transform.localRotation = mineSpawns[mineIndexes[i]].localRotation;
			}
		}
		if(barrelIndexes != null)
		{
			for(int j = 0; j < barrelIndexes.Length && j < barrels.Length; j++)
			{
				if(barrelIndexes[j] < 0 || barrelIndexes[j] >= barrelSpawns.Length)
				{
					continue;
				}
				barrels[j].transform.position = barrelSpawns[barrelIndexes[j]].position;
				barrels[j].transform.localRotation = barrelSpawns[barrelIndexes[j]].localRotation;
			}
		}
		if(sawIndex >= 0 && sawIndex < sawSpawns.Length)
		{
			saw.transform.position = sawSpawns[sawIndex].position;
			saw.transform.localRotation = sawSpawns[sawIndex].localRotation;
		}
		// Advances the saw animation by the lag so it lines up with clients that started earlier.
		saw.GetComponent<Animation>()["Saw"].time = lag;
		if(flameIndex >= 0 && flameIndex < flameSpawns.Length)
		{
			flame.transform.position = flameSpawns[flameIndex].position;
		}

		// Catches up the clock and the flame's turn; e.g. a lag of 2.5 s with flamePeriod 5 turns
		// the flame 180 degrees.
		if(lag > 0)
		{			
			matchTime += lag;			
			Vector3 euler = new Vector3(0f, 360f * lag / flamePeriod, 0f);
			flameMoved.localRotation = Quaternion.Euler(euler);
		}

		StartEngine();
	}

	/// <summary>
	/// Called through Invoke two seconds after the local car dies; clearing died lets the cars move
	/// again.
	/// </summary>
	void StartGame()
	{
		started = true;
		died = false;

		StartEngine();
	}

	void StartEngine()
	{
		// Flags each listed car's controllers as started; does nothing before the match starts.
		if(started)
		{
			for(int i = 0; i < listCars.Count; i++)
			{
				if(listCars[i] != null)
				{
					listCars[i].GetComponent<MobileArrowCarController>().gameStarted = true;
					listCars[i].GetComponent<MobileCarController>().gameStarted = true;
					listCars[i].GetComponent<WheelCarController>().gameStarted = true;
					listCars[i].GetComponent<PhotonCarConroller>().gameStarted = true;
				}
			}
		}
	}

	void OnPhotonPlayerDisconnected(PhotonPlayer player)
	{
		try
		{
			// Only the master clears the leaving player's buffered RPCs and networked objects.
			if(PhotonNetwork.isMasterClient)
			{
				PhotonNetwork.RemoveRPCs(player);
				PhotonNetwork.DestroyPlayerObjects(player);
			}

			// Rechecks readiness a second later, against the reduced player count.
			Invoke("CheckPlayers", 1f);
		}
		catch
		{

		}

		// Outside the try so the list is refreshed even if the block above throws.
		Invoke("UpdateListCars", 1f);
	}

	public void UpdateListCars()
	{
		try {
			// Rebuilds the list from the LerpCar objects in the scene, dropping destroyed cars.
			var cars = FindObjectsOfType(typeof(LerpCar)) as LerpCar[];
			listCars = new List<LerpCar>();
			foreach (var car in cars)
			{
				listCars.Add(car);
			}
			// Hides labels past the car count, unless the match has ended, so result rows stay
			// visible.
			for(int i = listCars.Count; i < UIObject.instance.playerList.playerLables.Length; i++)
			{
				if(!ended)
				{
					UIObject.instance.playerList.playerLables[i].gameObject.SetActive(false);
				}
			}
		}
		catch
		{
		}
	}

	public void AddToListCars(LerpCar lerp)
	{
		listCars.Add(lerp);
	}

	void Update()
	{

		if(PhotonNetwork.connected && PhotonNetwork.inRoom)
		{
			
			// Orders by score, highest first, with ties broken by the higher player ID first.
			listCars.Sort((x,y)=> y.photonView.owner.GetScore().CompareTo(x.photonView.owner.GetScore()) == 0 ? y.photonView.owner.ID.CompareTo(x.photonView.owner.ID) : y.photonView.owner.GetScore().CompareTo(x.photonView.owner.GetScore()));

			for(int i = 0; i < listCars.Count; i++)
			{
				if(started && listCars[i].GetComponent<PhotonView>() != null && listCars[i].GetComponent<PhotonView>().owner != null)
				{
					UIObject.instance.playerList.playerLables[i].gameObject.SetActive(true);
					// Row text is the clan tag in the colour from Clan.LevelToColor, when the car
					// has a clan, followed by the owner's name.
					UIObject.instance.playerList.playerLables[i].name.text = (!String.IsNullOrEmpty(listCars[i].clan) ? "[b][["+Clan.LevelToColor(listCars[i].clanLevel)+"]" + listCars[i].clan + "[ffffff]][/b]" : string.Empty)  + listCars[i].GetComponent<PhotonView>().owner.name;
					UIObject.instance.playerList.playerLables[i].scoreGO.SetActive(true);
					UIObject.instance.playerList.playerLables[i].score.text = Mathf.Floor(listCars[i].photonView.owner.GetScore()).ToString();
					if(listCars[i].photonView.isMine)
					{
						UIObject.instance.playerList.playerLables[i].timeGO.SetActive(true);
						// Only the local player's row shows the time left of the 300-second match.
						UIObject.instance.playerList.playerLables[i].time.text = Menu.NiceTime(Mathf.Round(300f - matchTime));
					}
					else
					{
						UIObject.instance.playerList.playerLables[i].timeGO.SetActive(false);
					}
					UIObject.instance.playerList.playerLables[i].GetComponent<PlayerName>().playerName = listCars[i].photonView.owner.NickName;
					UIObject.instance.playerList.playerLables[i].GetComponent<PlayerName>().playerID = listCars[i].photonView.owner.UserId;
				}
			}

			// Regeneration: once 5 seconds pass with no damage, the local car gains 1 HP and
			// lastDamageTime moves ahead 1 second, giving 1 HP per second; e.g. damage at 10 s
			// gives HP at 15, 16, 17 s and on.
			if(started && lastDamageTime + 5f < Time.time)
			{
				lastDamageTime = lastDamageTime + 1f;
				CarSpawner.instance.clone.GetComponent<LerpCar>().UpdateHP(1);
			}

			// Within 3 seconds of the last flame contact the local car loses 1 HP every 0.2
			// seconds; lastDamage is cleared so a flame death credits no player.
			if(started && CarSpawner.instance.clone.GetComponent<LerpCar>().lastFlameContact + 3f > Time.time && lastFlameDamageTime + 0.2f < Time.time)
			{
				CarSpawner.instance.clone.GetComponent<LerpCar>().UpdateHP(-1);
				lastFlameDamageTime = Time.time;
				lastDamage = null;
			}

			// The local car dies when currentPathObj reaches zero; isGhost is set first so this
			// runs once per death, and Destroyed tells every client who gets the kill.
			if(started && CarSpawner.instance.clone.GetComponent<LerpCar>().currentPathObj <= 0 && !CarSpawner.instance.clone.GetComponent<LerpCar>().isGhost)
			{
				print("Restart");
				CarSpawner.instance.clone.GetComponent<LerpCar>().isGhost = true;
				photonView.RPC("Destroyed", PhotonTargets.All, lastDamage);
				lastDamage = null;
				CarSpawner.instance.Restart();
				died = true;
				rocketCooldown = 10;
				rocketCooldownSoundPlayed = false;
				UIObject.instance.rocketActive.SetActive(false);
				killsForCarnage = 0;
			}

			// Blinks by toggling bit 19 of the main camera's culling mask: with
			// (int)(blinkTime*10) % 6, values 4 and 5 hide it, so it is hidden 0.2 s in each 0.6
			// s; e.g. blinkTime 9.55 gives 95 % 6 = 5, hidden.
			if(blinkTime > 0)
			{
				if((int)(blinkTime * 10) % 6 >= 4)
				{
					Camera.main.cullingMask &= ~(1 << 19);
				}
				else
				{
					Camera.main.cullingMask |= (1 << 19);
				}
				blinkTime -= Time.deltaTime;
			}

			if(started && rocketCooldown > 0)
			{
				rocketCooldown -= Time.deltaTime;
			}
			// The ready sound plays and the button lights only once per cooldown.
			if(rocketCooldown <= 0 && !rocketCooldownSoundPlayed)
			{
				rocketCooldownSoundPlayed = true;
				rocketCooldownSound.Play();
				UIObject.instance.rocketActive.SetActive(true);
			}
			// Fill grows from 0 to 1 over the cooldown; e.g. 7.5 s left gives 0.25.
			UIObject.instance.rocketFill.fillAmount = (10f - rocketCooldown) / 10f;

			// Only the master ends the match, buffered so late joiners still receive it.
			if(matchTime > 300 && PhotonNetwork.isMasterClient && started)
			{
				started = false;
				photonView.RPC("EndGame", PhotonTargets.AllBuffered);
			}
		}
		else
		{
			UIObject.instance.disconnected.SetActive(true);
		}
	}

	void FixedUpdate()
	{
		if(started)
		{
			// The flame angle is the fractional part of matchTime / flamePeriod times 360; e.g.
			// matchTime 12 with period 5 gives 0.4, so 144 degrees.
			matchTime += Time.fixedDeltaTime;
			float mod = matchTime / flamePeriod - Mathf.Floor(matchTime / flamePeriod);
			Vector3 euler = new Vector3(0f, 360f * mod, 0f);
			flameMoved.localRotation = Quaternion.Euler(euler);
		}
		// While the local player is dead, every listed car is held still each physics step.
		if(died)
		{
			foreach(var item in listCars)
			{
				item.GetComponent<Rigidbody>().velocity = Vector3.zero;
				item.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			}
		}
	}

	public void LaunchRocket()
	{
		// Ignored until the cooldown has run out.
		if(rocketCooldown > 0)
		{
			return;
		}

		rocketCooldown = 10;
		rocketCooldownSoundPlayed = false;
		UIObject.instance.rocketActive.SetActive(false);
		// Sends the local car's velocity so the rocket inherits it; AllViaServer makes the sender
		// run the RPC too, in the order the server relays it.
		photonView.RPC("Rocket", PhotonTargets.AllViaServer, CarSpawner.instance.clone.GetComponent<Rigidbody>().velocity);
	}

	public void MinigunPress()
	{
		// Fires only in a started match while the local car isn't a ghost; the local weapon acts
		// at once and other clients copy it by RPC.
		if(started && !CarSpawner.instance.clone.GetComponent<LerpCar>().isGhost)
		{
			CarSpawner.instance.clone.GetComponent<LerpCar>().minigun.GetComponent<Weapon>().MinigunPress();
			photonView.RPC("MinigunPress", PhotonTargets.Others, true);
		}
	}

	public void MinigunAuto()
	{
		if(started && !CarSpawner.instance.clone.GetComponent<LerpCar>().isGhost)
		{
			CarSpawner.instance.clone.GetComponent<LerpCar>().minigun.GetComponent<Weapon>().MinigunAuto();
			photonView.RPC("MinigunAuto", PhotonTargets.Others);
		}
	}

	/// <summary>
	/// Release has no started or ghost check, so other clients always receive it.
	/// </summary>
	public void MinigunUnpress()
	{
		CarSpawner.instance.clone.GetComponent<LerpCar>().minigun.GetComponent<Weapon>().MinigunUnpress();
		photonView.RPC("MinigunPress", PhotonTargets.Others, false);
	}

	[PunRPC]
	public void MinigunPress(bool isDown, PhotonMessageInfo info)
	{
		// Each client finds the sender's car by owner and presses or releases its minigun.
		foreach(var item in listCars)
		{
			if(item.photonView.owner == info.sender)
			{
				if(isDown)
				{
					item.minigun.GetComponent<Weapon>().MinigunPress();
				}
				else
				{
					item.minigun.GetComponent<Weapon>().MinigunUnpress();
				}
			}
		}
	}

	[PunRPC]
	public void MinigunAuto(PhotonMessageInfo info)
	{
		foreach(var item in listCars)
		{
			if(item.photonView.owner == info.sender)
			{
				item.minigun.GetComponent<Weapon>().MinigunAuto();
			}
		}
	}

	[PunRPC]
	public void Rocket(Vector3 vel, PhotonMessageInfo info)
	{
		foreach(var item in listCars)
		{
			if(item.photonView.owner == info.sender)
			{
				// Launch velocity is 50 units along the rocket's facing plus the velocity the
				// launcher sent; a Rigidbody is added to the moving part so physics carries it.
				Vector3 force = item.rocket.GetComponent<Weapon>().movingPart.transform.forward * 50 + vel;
				var rigidBody = item.rocket.GetComponent<Weapon>().movingPart.AddComponent<Rigidbody>();
				rigidBody.interpolation = RigidbodyInterpolation.Interpolate;
				rigidBody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
				rigidBody.useGravity = false;
				rigidBody.velocity = force;
				item.rocket.GetComponent<Weapon>().rocketCol.enabled = true;
				item.rocket.GetComponent<Weapon>().InvokeReturn();
				item.rocket.GetComponent<Weapon>().soundLaunch.Play();
				item.rocket.GetComponent<Weapon>().flameParticle.gameObject.SetActive(true);
				item.rocket.GetComponent<Weapon>().flameParticle.Play();
			}
		}
	}

	[PunRPC]
	public void Destroyed(PhotonPlayer player, PhotonMessageInfo info)
	{
		foreach(var item in listCars)
		{
			if(item.photonView.owner == info.sender)
			{
				// The receiving client scores the kill only if it is the killer: +100 points and a
				// sound chosen by streak.
				if(player != null && player.IsLocal)
				{
					PhotonNetwork.player.SetScore(PhotonNetwork.player.GetScore() + 100);

					killsForCarnage++;

					// Exactly the fifth kill since the killer's last death plays carnage;
					// otherwise a kill within 5 s of the previous one plays the double sound, or
					// the triple when the one before that was within 10 s. E.g. kills at 20, 23
					// and 26 s: 23 plays double, and 26 plays triple since 26 − 20 < 10.
					if(killsForCarnage == 5)
					{
						playerFragSound.Stop();
						playerCarnageSound.Play();
					}
					else if(Time.time - lastKill < 5f)
					{
						playerFragSound.Stop();

						if(Time.time - previousKill < 10f)
						{
							playerDKSound.Stop();
							playerTKSound.Play();
						}
						else
						{
							playerDKSound.Play();
						}
					}
					else
					{
						playerFragSound.Play();
					}

					previousKill = lastKill;
					lastKill = Time.time;
				}
				// With no killer, the dying player loses 50 points, floored at 0; with a killer,
				// every client plays a 3D frag sound at the car.
				if(player == null)
				{
					if(info.sender.IsLocal)
					{
						int score = PhotonNetwork.player.GetScore() - 50;
						if(score < 0)
						{
							score = 0;
						}
						PhotonNetwork.player.SetScore(score);
					}
				}
				else
				{
					GameObject refCar = new GameObject("enemyFrag");
					refCar.transform.position = item.transform.position;
					AudioSource audio = refCar.AddComponent<AudioSource>();
					refCar.AddComponent<AutoDestroy>();
					audio.spatialBlend = 1f;
					audio.minDistance = 10f;
					audio.maxDistance = 200f;
					audio.clip = enemyFragSound;
					audio.Play();
				}
				// Every client ghosts the car, starts the blink, sets currentPathObj to 100 and
				// spawns an explosion whose prefab is chosen by the stored quality setting
				// (default 1).
				item.SetGhost(true);
				blinkTime = 10;
				item.currentPathObj = 100;				
				item.minigun.GetComponent<Weapon>().MinigunReturn();
				var exp = Instantiate(explosionParticle[ObscuredPrefs.GetInt("quality", 1)], item.transform.position, Quaternion.identity) as GameObject;
				exp.AddComponent<AutoDestroy>();
			}
		}
		// Only the dying player schedules the restart.
		if(info.sender.IsLocal)
		{
			Invoke("StartGame", 2f);
		}
	}

	[PunRPC]
	public void DestroyDamager(int damagerId, PhotonMessageInfo info)
	{
		// Explodes every mine or barrel whose damagerId matches, crediting the sender.
		foreach(var mine in mines)
		{
			if(mine != null && mine.GetComponent<Damager>().damagerId == damagerId)
			{
				mine.GetComponent<Damager>().Explode(info.sender);
			}
		}
		foreach(var barrel in barrels)
		{
			if(barrel != null && barrel.GetComponent<Damager>().damagerId == damagerId)
			{
				barrel.GetComponent<Damager>().Explode(info.sender);
			}
		}
	}

	[PunRPC]
	public void AddPoints(int points)
	{
		// Adds to the score of whichever client receives the RPC.
		PhotonNetwork.player.SetScore(PhotonNetwork.player.GetScore() + points);
	}

	[PunRPC]
	void EndGame()
	{
		started = false;
		Invoke("ShowResults", 1f);
	}

	public void ShowResults()
	{
		if(PhotonNetwork.connected && PhotonNetwork.inRoom)
		{
			// Reward for the local player's place; stays 0 for places or room sizes not in the
			// table below.
			ObscuredInt money = 0;

			if(UIObject.instance.controller != null)
			{
				Destroy(UIObject.instance.controller);
			}
			UIObject.instance.waitingLabel.SetActive(false);
			UIObject.instance.finishMenu.SetActive(true);
			UIObject.instance.uiLabels[0].key = "FinishMyCarnage";
			UIObject.instance.uiLabels[1].key = "FinishBestCarnage";
			// ended is set at the end, so a second call awards nothing.
			if(!ended)
			{
				try {
					for(int i = 0; i < listCars.Count; i++)
					{
						// The local player's index in the score-sorted list is its place, shown as
						// i + 1.
						if(listCars[i].photonView.owner == PhotonNetwork.player)
						{
							UIObject.instance.uiComp[0].GetComponent<UILabel>().text = (i + 1).ToString();
							UIObject.instance.uiComp[1].GetComponent<UILabel>().text = PhotonNetwork.player.GetScore().ToString();	
							// Reports the score to the StatUpdate cloud script and, on success,
							// adds it to the stored total and monthly scores.
							PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest() {
								FunctionName = "StatUpdate",
								FunctionParameter = new { gamemode = "undefined", map = "undefined", score = PhotonNetwork.player.GetScore() },
							}, distresult => {
								ObscuredPrefs.SetInt("total" + "undefined", ObscuredPrefs.GetInt("total" + "undefined") + PhotonNetwork.player.GetScore());
								ObscuredPrefs.SetInt("month" + "undefined", ObscuredPrefs.GetInt("month" + "undefined") + PhotonNetwork.player.GetScore());
							} , error => {
								Debug.Log(error.ErrorMessage);
							});
							// Reward depends on place and room size; e.g. second place (i == 1) in
							// a 5-player room gives 3500.
							if(i == 0)
							{
								if(PhotonNetwork.room.maxPlayers == 4)
								{
									money = 5000;
								}
								if(PhotonNetwork.room.maxPlayers == 5)
								{
									money = 6000;
								}
								if(PhotonNetwork.room.maxPlayers == 6)
								{
									money = 7000;
								}								
								ObscuredPrefs.SetInt("total" + "wins", ObscuredPrefs.GetInt("total" + "wins") + 1);
								ObscuredPrefs.SetInt("month" + "wins", ObscuredPrefs.GetInt("month" + "wins") + 1);
							}
							if(i == 1)
							{
								if(PhotonNetwork.room.maxPlayers == 4)
								{
									money = 3000;
								}
								if(PhotonNetwork.room.maxPlayers == 5)
								{
									money = 3500;
								}
								if(PhotonNetwork.room.maxPlayers == 6)
								{
									money = 3500;
								}
							}
							if(i == 2)
							{
								if(PhotonNetwork.room.maxPlayers == 4)
								{
									money = 2000;
								}
								if(PhotonNetwork.room.maxPlayers == 5)
								{
									money = 2000;
								}
								if(PhotonNetwork.room.maxPlayers == 6)
								{
									money = 2000;
								}
							}
							if(i == 3)
							{
								if(PhotonNetwork.room.maxPlayers == 4)
								{
									money = 1000;
								}
								if(PhotonNetwork.room.maxPlayers == 5)
								{
									money = 1000;
								}
								if(PhotonNetwork.room.maxPlayers == 6)
								{
									money = 1000;
								}
							}
							if(i == 4)
							{
								if(PhotonNetwork.room.maxPlayers == 5)
								{
									money = 500;
								}
								if(PhotonNetwork.room.maxPlayers == 6)
								{
									money = 700;
								}
							}
							if(i == 5)
							{
								if(PhotonNetwork.room.maxPlayers == 6)
								{
									money = 500;
								}
							}

							UIObject.instance.uiComp[3].GetComponent<UILabel>().text = money.ToString();
							ModeController.instance.money = money;						

							if(PlayFabClientAPI.IsClientLoggedIn())
							{
								// When logged in, reports place and room size to EndRace; on
								// success the reward is added to the stored rcount.
								PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest() {
									FunctionName = "EndRace",
									FunctionParameter = new { numberplayer = PhotonNetwork.room.maxPlayers, place = i },
								}, result => {
									ObscuredPrefs.SetInt("rcount", ObscuredPrefs.GetInt("rcount") + (int)money);
								}, error => {
								});
							}
						}
					}
				}
				catch
				{
				}
			}

			// Best score comes from the first car in the sorted list.
			UIObject.instance.uiComp[2].GetComponent<UILabel>().text = listCars[0].photonView.owner.GetScore().ToString();

			ended = true;
		}
	}
}
