/*
 * Drives one networked car: it sets the car up for the room's game mode, syncs its motion and
 * controls over Photon, and keeps per-mode counters in step across clients. Start reads the room's
 * "mode" property and the owner's custom properties to pick which view manager registers the car,
 * which attachments it gets and which upgrades scale its drivetrain and axles. Each frame Update
 * runs shared timers, turns labels toward the camera and advances waypoints, while FixedUpdate
 * turns off wheel physics for remote cars that are far away. OnPhotonSerializeView writes the
 * owner's state and applies it to the copies on other clients. The public Update*, Throw* and
 * SetGhost methods change the counters or effects locally and pass them on through the [PunRPC]
 * handlers further down.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using ExitGames.Client.Photon;
using System.Text.RegularExpressions;
using PlayFab.Json;


/// <summary>
/// RequireComponent makes sure a PhotonView sits on the same object, because nearly every method
/// here reads photonView.isMine or photonView.owner, or sends RPCs through it.
/// </summary>
[RequireComponent(typeof (PhotonView))]
public class LerpCar : Photon.MonoBehaviour
{
	public UnityEngine.Object playerNameLabel;
	public UnityEngine.Object playerLine;
	public UnityEngine.Object spikes;

	public ParticleEmitter flame;
	public ParticleEmitter flame2;

	/// <summary>
	/// Floating name label, created in Start only for cars that belong to another player.
	/// </summary>
	[HideInInspector] public GameObject cloneLabel;
	/// <summary>
	/// Overhead bar, created in Start only in modes 5 and 7; Update rotates it and fills in its
	/// state.
	/// </summary>
	[HideInInspector] public GameObject cloneLine;

	private PhotonCarConroller photonCarController;
	private CarSkin carSkin;
	/// <summary>
	/// Chooses which input controller OnPhotonSerializeView reads: 1 for MobileArrowCarController,
	/// 0 for MobileCarController, any other value for WheelCarController. Start loads it from prefs
	/// with a default of 1.
	/// </summary>
	private int upravlenie;

	/// <summary>
	/// One countdown used for several things: ThrowSpikes sets it to 60, SetTirePuncture sets it to
	/// the puncture duration, and SetGhost sets it to 0. Update lowers it each frame and clears a
	/// tire puncture once it reaches 0 or below.
	/// </summary>
	public ObscuredFloat timeWaitCrown = 0;
	/// <summary>
	/// Once this reaches 120 on the owner's client, or 130 on other clients, Update calls CallEnd
	/// in modes 2 and 3.
	/// </summary>
	public float timeWithCrown = 0;
	/// <summary>
	/// Holds a different counter in each mode: the index of the next path waypoint in modes 0 and
	/// 1, the value sent through SetCoins in modes 4 and 5, and the health from 0 to 100 in mode 7,
	/// which Update copies into the overhead bar.
	/// </summary>
	public int currentPathObj = 0;
	/// <summary>
	/// Lap count in modes 0 and 1. In mode 5 UpdateBusted and SetBusted set it, and Update compares
	/// it with currentPathObj to decide whether to show the wanted marker.
	/// </summary>
	public int currentLap = 0;
	public List<PointTime> pointTimes;
	public Transform[] path;
	public Transform[] camera;
	public GameObject waypoint;
	public GameObject waypointBomb;
	public Collider trigger;
	public Collider triggerChase;
	public Collider[] colliders;
	public GameObject myCrown;
	public GameObject myBomb;
	public Transform minigunPos;
	[HideInInspector] public GameObject minigun;
	[HideInInspector] public GameObject rocket;
	[HideInInspector] public GameObject carOnFire;
	[HideInInspector] public GameObject bulletSparks;
	private Rigidbody _rigidbody;
	/// <summary>
	/// Horizontal distance, in the car's local space, at which UpdatePath treats the current
	/// waypoint as reached.
	/// </summary>
	float distFromPath = 50f;
	/// <summary>
	/// Length of a tire puncture this car causes, passed to SetTirePuncture. In mode 5 the owner's
	/// upgrade lowers it by 2 per level, so level 3 gives 14.
	/// </summary>
	float puncturecd = 20f;

	/// <summary>
	/// Set in Start from the block-power upgrade: 0.7 plus 0.1 per level, so level 3 gives 1.0.
	/// </summary>
	[HideInInspector] public ObscuredFloat blockpower = 0.7f;
	[HideInInspector] public byte clanLevel = 1;

	public bool isCop;
	public bool isGhost;
	public bool policeSirenOn;
	public bool tireRuncture;
	public bool tireRunctureSoundPlayed;
	public Animation policeFlash;

	/// <summary>
	/// Rigidbody velocity saved in the last FixedUpdate, so other code can read the speed from
	/// before the latest physics step changed it.
	/// </summary>
	[HideInInspector] public Vector3 lastVelocity;

	/// <summary>
	/// Timestamp of the last stream packet applied, so OnPhotonSerializeView can skip a second
	/// packet with the same timestamp.
	/// </summary>
	private double lastTimestamp;
	/// <summary>
	/// Buffer for the network snapshot: these fields are filled before writing and zeroed before
	/// reading, in the order OnPhotonSerializeView serializes them.
	/// </summary>
	private Vector3 pos;
	private Vector3 vel;
	private Vector3 angVel;
	private Vector3 rot;
	private int gear;
	private float rpm;
	private float throttleInput;
	private float brakeInput;
	private float steerInput;
	private float handbrakeInput;

	[HideInInspector] public string clan;
	/// <summary>
	/// True while this remote car's wheel physics is turned off, so FixedUpdate only touches the
	/// wheels when the distance crosses 200.
	/// </summary>
	private bool disablePhysics;
	/// <summary>
	/// Time.time of the last FlameCar RPC; in mode 7 Update shows the fire effect for 3 seconds
	/// after it.
	/// </summary>
	[HideInInspector] public float lastFlameContact;
	
	/// <summary>
	/// Pairs a path waypoint index with a time value.
	/// </summary>
	public class PointTime
	{
		public int pathObj;
		public float time;
		public PointTime(int p, float t){
			pathObj = p;
			time = t;
		}
	}

	/// <summary>
	/// Caches the components first, then turns this script and its PhotonView off when the scene
	/// with build index 1 is active. A component disabled in Awake does not get Start or Update, so
	/// nothing below runs in that scene.
	/// </summary>
	void Awake()
	{
		_rigidbody = GetComponent<Rigidbody>();
		carSkin = GetComponent<CarSkin>();
		
		if (SceneManager.GetActiveScene().buildIndex == 1)
		{
			photonView.enabled = false;
			enabled = false;
			return;
		};
	}

	void Start()
	{
		// The owner's car turns message processing back on once it exists, so queued network
		// messages can be handled again.
		if(photonView.isMine){
			PhotonNetwork.isMessageQueueRunning = true;
		}
		
		// Each branch handles one value of the room's "mode" property. The car registers with that
		// mode's view manager, and only the owner's copy reports itself as ready.
		if(((int) PhotonNetwork.room.customProperties["mode"]) == 2) {
			CrownView.instance.AddToListCars(this);
			if(photonView.isMine) {
                CrownView.instance.CallPlayerReady();
            }
			Instantiate(Resources.Load("Game/Crown") as GameObject, myCrown.transform.position - transform.up, myCrown.transform.rotation, myCrown.transform);
		} else if (((int) PhotonNetwork.room.customProperties["mode"]) == 3) {
			BombView.instance.AddToListCars(this);
			if(photonView.isMine) {
                BombView.instance.CallPlayerReady();
            }
			Instantiate(Resources.Load("Game/Bomb") as GameObject, myBomb.transform.position, myBomb.transform.rotation, myBomb.transform);
		} else if (((int) PhotonNetwork.room.customProperties["mode"]) == 6) {
			BallView.instance.AddToListCars(this);
			if(photonView.isMine) {
                BallView.instance.CallPlayerReady();
            }
		} else if (((int) PhotonNetwork.room.customProperties["mode"]) == 7) {
			CarnageView.instance.AddToListCars(this);
			// In mode 7 currentPathObj is health, and every car starts at 100.
			currentPathObj = 100;
			if(photonView.isMine) {
                CarnageView.instance.CallPlayerReady();
            }
			cloneLine = (GameObject) Instantiate (playerLine);
			cloneLine.transform.parent = transform;
			cloneLine.GetComponent<PlayerLine>().pivot.transform.localScale = new Vector3(1,0.5f,1);
			cloneLine.GetComponent<PlayerLine>().line.localScale = Vector3.zero;
			cloneLine.transform.localPosition = new Vector3(0, 1.55f, 0);

			minigun = Instantiate(Resources.Load("Minigun") as GameObject, minigunPos.position, minigunPos.rotation, transform);
			rocket = Instantiate(Resources.Load("Rocketlauncher") as GameObject, transform.position, minigunPos.rotation, transform);
			minigun.GetComponent<Weapon>().owner = photonView.owner;
			rocket.GetComponent<Weapon>().owner = photonView.owner;
			if(!photonView.isMine){
				// Rocket launchers on other players' cars are moved to layer 18, the same layer
				// SetGhost uses for remote cars.
				rocket.GetComponent<Weapon>().movingPart.layer = 18;
			}

			print("isMessageQueueRunning true");
		} else if (((int) PhotonNetwork.room.customProperties["mode"]) == 4) {
			FreeplayView.instance.AddToListCars(this);
			GetComponent<MobileArrowCarController>().gameStarted = true;
			GetComponent<MobileCarController>().gameStarted = true;
			GetComponent<WheelCarController>().gameStarted = true;
			GetComponent<PhotonCarConroller>().gameStarted = true;
			// A newly spawned copy asks the owner directly for its current count. The owner
			// answers through AskForCoins with SetCoins sent to the asking player only.
			if(!photonView.isMine)
				photonView.RPC("AskForCoins", photonView.owner, PhotonNetwork.player);                
		} else if (((int) PhotonNetwork.room.customProperties["mode"]) == 5) {
			FreeplayView.instance.AddToListCars(this);
			GetComponent<MobileArrowCarController>().gameStarted = true;
			GetComponent<MobileCarController>().gameStarted = true;
			GetComponent<WheelCarController>().gameStarted = true;			
			GetComponent<PhotonCarConroller>().gameStarted = true;

			cloneLine = (GameObject) Instantiate (playerLine);
			cloneLine.transform.parent = transform;
			cloneLine.GetComponent<PlayerLine>().line.localScale = Vector3.zero;
			cloneLine.transform.localPosition = new Vector3(0, 1.55f, 0);

			int selectedSkin = int.Parse(GetComponent<CarSkin>().obscuredSelectedSkin);
			// The owner reads its skin from local prefs, while other clients read the owner's
			// "skin" room property.
			int skin = photonView.isMine ? ObscuredPrefs.GetInt("selectedSkin" + selectedSkin, 0) : (int) photonView.owner.customProperties["skin"]; 
			if (Menu.IsCop(selectedSkin, skin)) {
				isCop = true;
				if (policeFlash)
					policeFlash.Play();
			} else {
				if (photonView.isMine) {
					// The owner's upgrade levels are stored in prefs under the skin prefix plus
					// the selected skin plus a suffix. Fuel is 50 plus 10 per level, so level 3
					// gives 80.
					FreeplayView.instance.maxfuel = 50 + 10 * ObscuredPrefs.GetInt(GetComponent<CarSkin>().obscuredSkinPrefix + ObscuredPrefs.GetInt("selectedSkin" + GetComponent<CarSkin>().obscuredSelectedSkin) + "fuel", 0);
					puncturecd = 20 - 2 * ObscuredPrefs.GetInt(GetComponent<CarSkin>().obscuredSkinPrefix + ObscuredPrefs.GetInt("selectedSkin" + GetComponent<CarSkin>().obscuredSelectedSkin) + "puncturecd", 0);
					blockpower = 0.7f + 0.1f * ObscuredPrefs.GetInt(GetComponent<CarSkin>().obscuredSkinPrefix + ObscuredPrefs.GetInt("selectedSkin" + GetComponent<CarSkin>().obscuredSelectedSkin) + "blockpower", 0);
				}
				isCop = false;
			}
			if(!photonView.isMine)
				photonView.RPC("AskForCoinsBusted", photonView.owner, PhotonNetwork.player);                
		} else if(((int) PhotonNetwork.room.customProperties["mode"] == 0) || ((int) PhotonNetwork.room.customProperties["mode"] == 1)){
			GameArcadeManager.instance.AddToListCars(this);
            if(photonView.isMine) {
                GameArcadeManager.instance.CallPlayerReady();
            }
			// GetComponentsInChildren includes the group's own transform first, so RemoveAt(0)
			// leaves only the child waypoints in path.
			List<Transform> p = new List<Transform>(GameArcadeManager.instance.pathGroup.GetComponentsInChildren<Transform>());
			p.RemoveAt(0);
			path = p.ToArray();                
		} 
		
		// The branch for another player's car takes clan, skin, clearance, plates and the name
		// label from the owner's custom properties. The other branch, for the owner's car or a
		// scene object, reads clan data from local prefs.
		if(!photonView.isMine && !photonView.isSceneView){
			if(photonView.owner.customProperties.ContainsKey("clan")){
				clan = photonView.owner.customProperties["clan"].ToString();
			}
			if(photonView.owner.customProperties.ContainsKey("clanlevel")){
				clanLevel = (byte)photonView.owner.customProperties["clanlevel"];
			}
			if(photonView.owner.customProperties.ContainsKey("skin")){
				carSkin.selectedSkin = (int)photonView.owner.customProperties["skin"];
			}
			carSkin.SetSkin();
			if(photonView.owner.customProperties.ContainsKey("clearance")){
				carSkin.ViewClearance((float)photonView.owner.customProperties["clearance"]);
			} else {
				carSkin.ViewDefaultClearance();
			}

			cloneLabel = (GameObject) Instantiate (playerNameLabel);
			cloneLabel.transform.parent = transform;
			// The label shows "[clan]" when a clan is set, then the player name with [b], [u] and
			// [i] tags and their closing forms removed by the regex.
			cloneLabel.GetComponent<TextMesh>().text = (!String.IsNullOrEmpty(clan) ? "[" + clan  + "]" : String.Empty) + Regex.Replace(photonView.owner.name, @"(\[\/?[bui]{1}\])", String.Empty);
			cloneLabel.transform.localPosition = new Vector3(0, 2.2f, 0);
			// In mode 6 the label is colored by the owner's team. A player with no team keeps the
			// default color.
			if(((int) PhotonNetwork.room.customProperties["mode"] == 6)){
				if(photonView.owner.GetTeam() == PunTeams.Team.red)
					cloneLabel.GetComponent<TextMesh>().color = new Color(0.84705883f, 0.19215687f, 0.19215687f, 1);
				else if(photonView.owner.GetTeam() == PunTeams.Team.blue)
					cloneLabel.GetComponent<TextMesh>().color = new Color(0.19215687f, 0.47058824f, 0.84705883f, 1);
			}

			if(photonView.owner.customProperties.ContainsKey("plate") && photonView.owner.customProperties.ContainsKey("region")){
				carSkin.SetPlates(photonView.owner.customProperties["plate"].ToString(), photonView.owner.customProperties["region"].ToString());
			}
		} else {
			if(ObscuredPrefs.HasKey("clanId")) {
				clan = ObscuredPrefs.GetString("clanId");
			}
			if(!String.IsNullOrEmpty(ObscuredPrefs.GetString("clanData"))) {
				ClanData clanData = JsonWrapper.DeserializeObject<ClanData>(ObscuredPrefs.GetString("clanData"));
				clanLevel = (byte) clanData.level;
			}
			if(waypoint)
				waypoint.SetActive(false);
			if(waypointBomb)
				waypointBomb.SetActive(false);
			// On each client, only its own car's trigger and colliders are put on layer 17.
			// OverlapBox4's mask 131072 is 1<<17, so remote positions are tested against this car
			// only.
			trigger.gameObject.layer = 17;
			foreach(Collider col in colliders) {
				col.gameObject.layer = 17;
			}
		}

		upravlenie = ObscuredPrefs.GetInt("upravlenie", 1);

		GetComponent<CarDynamics>().skidmarks = FindObjectOfType(typeof(Skidmarks)) as Skidmarks;

		// Turbo fixes maxPower at 210 before the engine upgrade is applied, so the percentage
		// below scales that value. Turbo with engine 10 gives 210 × 1.10 = 231.
		if((bool) photonView.owner.customProperties["turbo"]) {
			GetComponent<MobileArrowCarController>().turbo = true;
			GetComponent<MobileCarController>().turbo = true;
			GetComponent<WheelCarController>().turbo = true;
			GetComponent<PhotonCarConroller>().turbo = true;
			GetComponent<Drivetrain>().maxPower = 210;
		}

		if((bool) photonView.owner.customProperties.ContainsKey("engine")) {
			// Each upgrade property is a whole percentage: an "engine" of 15 multiplies torque and
			// power by 1.15.
			GetComponent<Drivetrain>().maxTorque *= 1 + (int) photonView.owner.customProperties["engine"] * 0.01f;
			GetComponent<Drivetrain>().maxPower *= 1 + (int) photonView.owner.customProperties["engine"] * 0.01f;
		}

		if((bool) photonView.owner.customProperties.ContainsKey("brake")) {
			GetComponent<Axles>().frontAxle.brakeFrictionTorque *= 1 + (int) photonView.owner.customProperties["brake"] * 0.01f;
			GetComponent<Axles>().rearAxle.brakeFrictionTorque *= 1 + (int) photonView.owner.customProperties["brake"] * 0.01f;
			GetComponent<Axles>().rearAxle.handbrakeFrictionTorque *= 1 + (int) photonView.owner.customProperties["brake"] * 0.01f;
		}

		if((bool) photonView.owner.customProperties.ContainsKey("handle")) {
			GetComponent<Axles>().frontAxle.maxSteeringAngle *= 1 + (int) photonView.owner.customProperties["handle"] * 0.01f;
		}
	}

	void Update()
	{
		// The countdown stops at the first frame that takes it to 0 or below; it is not clamped to
		// exactly 0.
		if(timeWaitCrown > 0){
			timeWaitCrown = timeWaitCrown - Time.deltaTime;
		}		

		if(tireRuncture && timeWaitCrown <= 0){
			tireRuncture = false;
			GetComponent<Axles>().rearAxle.leftWheel.tirePuncture = false;
			GetComponent<Axles>().rearAxle.rightWheel.tirePuncture = false;
		}

		if( (timeWithCrown >= 120 && photonView.isMine) || (timeWithCrown >= 130 && !photonView.isMine)){
			if(((int) PhotonNetwork.room.customProperties["mode"]) == 2) {
				CrownView.instance.CallEnd();
			} else if (((int) PhotonNetwork.room.customProperties["mode"]) == 3) {
				BombView.instance.CallEnd();
			}
		}

		if(cloneLabel != null){
			// Aiming at the point mirrored through the label, 2 × label − camera, points the
			// label's forward axis straight away from the camera, so the TextMesh reads the right
			// way round for the viewer.
			Vector3 direction = 2 * cloneLabel.transform.position - Camera.main.transform.position;
            cloneLabel.transform.LookAt(direction); 
		}

		if(cloneLine != null){
			Vector3 direction = 2 * cloneLine.transform.position - Camera.main.transform.position;
            cloneLine.transform.LookAt(direction); 
			if(((int) PhotonNetwork.room.customProperties["mode"]) == 5){
				// The wanted marker appears only on other players' non-cop cars whose
				// currentPathObj is higher than their currentLap.
				if(currentPathObj > currentLap && !isCop && !photonView.isMine){
					cloneLine.GetComponent<PlayerLine>().wanted.SetActive(true);
				} else {
					cloneLine.GetComponent<PlayerLine>().wanted.SetActive(false);
				}
			} else if (((int) PhotonNetwork.room.customProperties["mode"]) == 7) {
				// In mode 7 currentPathObj is health, so the bar is refreshed from it every frame.
				cloneLine.GetComponent<PlayerLine>().hp = currentPathObj;
				cloneLine.GetComponent<PlayerLine>().Show();
			}
		}
		
		if(PhotonNetwork.inRoom) {
			if(((int) PhotonNetwork.room.customProperties["mode"] == 0) || ((int) PhotonNetwork.room.customProperties["mode"] == 1)) {
				// Only modes 0 and 1 fill path in Start, so waypoint tracking runs only there.
				UpdatePath();                
			} 
		}

		if(((int) PhotonNetwork.room.customProperties["mode"]) == 7){
			if(lastFlameContact + 3 > Time.time){
				if(carOnFire == null){
					// The fire effect is created once, 0.8 units above the car as its child, and
					// later only played or stopped.
					carOnFire = Instantiate(CarnageView.instance.carOnFireParticle, transform.position + transform.up * 0.8f, Quaternion.identity, transform);
				}
				carOnFire.GetComponent<ParticleSystem>().Play();
			} else {
				if(carOnFire)
					carOnFire.GetComponent<ParticleSystem>().Stop();
			} 
		}
	}

	void FixedUpdate(){
		if(!_rigidbody){
			_rigidbody = GetComponent<Rigidbody>();
		}
		lastVelocity = _rigidbody.velocity;
		// Wheel physics is switched off for other players' cars more than 200 units from the
		// camera rig and switched back on when they come closer. The flag means the four wheels
		// are changed only when the car crosses that distance.
		if(!photonView.isMine){
			var dir = transform.position - CarCameras.instance.transform.position;
            var distance = Mathf.Abs(dir.magnitude);
			if(distance > 200){
				if(!disablePhysics){
					GetComponent<Axles>().frontAxle.leftWheel.disablePhysics = true;
					GetComponent<Axles>().frontAxle.rightWheel.disablePhysics = true;
					GetComponent<Axles>().rearAxle.leftWheel.disablePhysics = true;
					GetComponent<Axles>().rearAxle.rightWheel.disablePhysics = true;					
                    disablePhysics = true;
				}
			} else {
				if(disablePhysics){
					GetComponent<Axles>().frontAxle.leftWheel.disablePhysics = false;
					GetComponent<Axles>().frontAxle.rightWheel.disablePhysics = false;
					GetComponent<Axles>().rearAxle.leftWheel.disablePhysics = false;
					GetComponent<Axles>().rearAxle.rightWheel.disablePhysics = false;					
                    disablePhysics = false;
				}
			}
		}
	}

	/// <summary>
	/// Projects the current waypoint to the car's own height and converts it into local space, so
	/// the test ignores height differences. Only the owner advances: after the last waypoint the
	/// index wraps to 0 and currentLap goes up, so with 10 waypoints, reaching index 9 gives index
	/// 0 and one more lap. Each step is sent to the other clients through SetPath.
	/// </summary>
	public void UpdatePath() {
		Vector3 dirToMovePosition = transform.InverseTransformPoint(new Vector3(path[currentPathObj].position.x, transform.position.y, path[currentPathObj].position.z));
		if(dirToMovePosition.magnitude < distFromPath && photonView.isMine) {
			currentPathObj++;
			if(currentPathObj >= path.Length){
				currentPathObj = 0;
				currentLap++;
			}
			photonView.RPC("SetPath", PhotonTargets.Others, currentLap, currentPathObj);
		}
	}

	/// <summary>
	/// Adds one to currentPathObj and sends the new value to the other clients.
	/// </summary>
	public void UpdateCoins() {
		currentPathObj++;
		photonView.RPC("SetCoins", PhotonTargets.Others, currentPathObj);		
	}

	/// <summary>
	/// Sets currentPathObj to an absolute value and sends it to the other clients.
	/// </summary>
	public void UpdateCoins(int c) {
		currentPathObj = c;
		photonView.RPC("SetCoins", PhotonTargets.Others, currentPathObj);		
	}

	/// <summary>
	/// Adds one to currentLap and sends the new value through SetBusted.
	/// </summary>
	public void UpdateBusted(){
		currentLap++;
		photonView.RPC("SetBusted", PhotonTargets.Others, currentLap);
	}

	public void ThrowSpikes() {
		// Starts the shared 60-second countdown, then spawns spikes on every client, including
		// this one.
		timeWaitCrown = 60;
		photonView.RPC("AddSpikes", PhotonTargets.All);
	}
	
	public void ThrowBlock() {		
		// Spawns a networked "Block" 3.5 units behind the car, so every client gets the same
		// object.
		PhotonNetwork.Instantiate("Block", transform.localPosition - transform.forward * 3.5f, transform.rotation, 0);
	}
	
	/// <summary>
	/// Does nothing while a puncture is active; otherwise every client punctures both rear tires of
	/// this car for puncturecd seconds.
	/// </summary>
	public void TirePuncture() {
		if(!tireRuncture)
			photonView.RPC("SetTirePuncture", PhotonTargets.All, puncturecd);
	}

	/// <summary>
	/// The writer and the reader must serialize the same ten values in the same order: position,
	/// Euler rotation, velocity, rpm, gear, throttle, brake, steer, handbrake and angular velocity.
	/// Adding or reordering a value on one side breaks the other.
	/// </summary>
	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info){
		if(stream.isWriting)
		{
			pos = transform.localPosition;
			rot = transform.localRotation.eulerAngles;
			vel = _rigidbody.velocity;
			rpm = GetComponent<Drivetrain>().rpm;
			gear = GetComponent<Drivetrain>().gear;
			// The inputs are reset first so that any value a controller does not fill is sent as
			// 0.
			throttleInput = 0;
			brakeInput = 0;
			steerInput = 0;
			handbrakeInput = 0;

			angVel = _rigidbody.angularVelocity;
				
			if(upravlenie == 1){
				throttleInput = GetComponent<MobileArrowCarController>().throttleInput;
				brakeInput = GetComponent<MobileArrowCarController>().brakeInput;
				steerInput = GetComponent<MobileArrowCarController>().steerInput;
				handbrakeInput = GetComponent<MobileArrowCarController>().handbrakeInput;
			} else if(upravlenie == 0){
				throttleInput = GetComponent<MobileCarController>().throttleInput;
				brakeInput = GetComponent<MobileCarController>().brakeInput;
				steerInput = GetComponent<MobileCarController>().steerInput;
				handbrakeInput = GetComponent<MobileCarController>().handbrakeInput;
			} else {
				throttleInput = GetComponent<WheelCarController>().throttleInput;
				brakeInput = GetComponent<WheelCarController>().brakeInput;
				steerInput = GetComponent<WheelCarController>().steerInput;
				handbrakeInput = GetComponent<WheelCarController>().handbrakeInput;
			}

			stream.Serialize(ref pos);
			stream.Serialize(ref rot);
			stream.Serialize(ref vel);
			stream.Serialize(ref rpm);
			stream.Serialize(ref gear);
			stream.Serialize(ref throttleInput);
			stream.Serialize(ref brakeInput);
			stream.Serialize(ref steerInput);
			stream.Serialize(ref handbrakeInput);
			stream.Serialize(ref angVel);			
		} else {
			try
			{
				// A packet whose timestamp equals the last one applied is skipped.
				if(lastTimestamp == info.timestamp) return;

				lastTimestamp = info.timestamp;
				pos = Vector3.zero;
				rot = Vector3.zero;
				vel = Vector3.zero;
				rpm = 0;
				gear = 0;
				throttleInput = 0;
				brakeInput = 0;
				steerInput = 0;
				handbrakeInput = 0;
				angVel = Vector3.zero;

				stream.Serialize(ref pos);
				stream.Serialize(ref rot);
				stream.Serialize(ref vel);
				stream.Serialize(ref rpm);
				stream.Serialize(ref gear);
				stream.Serialize(ref throttleInput);
				stream.Serialize(ref brakeInput);
				stream.Serialize(ref steerInput);
				stream.Serialize(ref handbrakeInput);
				stream.Serialize(ref angVel);

				if(!photonCarController){
					photonCarController = GetComponent<PhotonCarConroller>();
				}
				// Received inputs go to PhotonCarConroller so the remote car is driven with the
				// same controls.
				photonCarController.nowThrottle = throttleInput;
				photonCarController.nowBrake = brakeInput;
				photonCarController.nowSteer = steerInput;
				photonCarController.nowHandbrake = handbrakeInput;
				
				// x == x is false only for NaN, so a vector is applied only when none of its parts
				// are NaN.
				if(vel.x == vel.x && vel.y == vel.y && vel.z == vel.z)
				_rigidbody.velocity = vel;

				if(angVel.x == angVel.x && angVel.y == angVel.y && angVel.z == angVel.z)
				_rigidbody.angularVelocity = angVel;

				if(rpm == rpm)
					GetComponent<Drivetrain>().rpm = rpm;	
				if(gear == gear)
					GetComponent<Drivetrain>().gear = gear;	

				// Rotation and position are applied only together and only when neither has a NaN
				// part. A pose whose box overlaps anything on the mask layer is dropped, and the
				// car stays where it was.
				if(rot.x==rot.x && rot.y==rot.y && rot.z==rot.z && pos.x==pos.x && pos.y==pos.y && pos.z==pos.z){
					Quaternion newrot = Quaternion.Euler(rot);
					if(OverlapBox4(pos, trigger.GetComponent<BoxCollider>().size / 2, newrot, 131072))
						return;
					
					transform.localRotation = newrot;
					transform.localPosition = pos;
				}
			} catch(Exception ex)
			{
				print("LerpCar Exception");
			}
		}
	}

	/// <summary>
	/// Tests two spheres with a radius of the box's half-width, placed at the front and back ends
	/// along transform.forward. A box no longer than it is wide gives false.
	/// </summary>
	bool OverlapBox2(Vector3 pos, Vector3 bounds, Quaternion rot, int layerMask)
    {
        bool hit = false;
        float radius = bounds.x;
        if (bounds.z > radius)
        {
			hit = hit || Physics.CheckSphere(pos + transform.forward * (bounds.z - radius), radius, layerMask);
			
            hit = hit || Physics.CheckSphere(pos + transform.forward * (-bounds.z + radius), radius, layerMask);
        }

        return hit;
    }

	/// <summary>
	/// Tests a center sphere with a radius of the half-width, then four half-size spheres at the
	/// corners, stopping at the first hit. A half-box of (1, 0.5, 2.5) gives a center sphere of
	/// radius 1 and corner spheres of radius 0.5 at ±2.0 forward and ±0.5 sideways. Offsets follow
	/// the car's current transform axes. A box no longer than it is wide gives false.
	/// </summary>
	bool OverlapBox4(Vector3 pos, Vector3 bounds, Quaternion rot, int layerMask)
    {
        bool hit = false;
        float radius = bounds.x;
        if (bounds.z > radius)
        {
			hit = hit || Physics.CheckSphere(pos, radius, layerMask);
			if(hit)
				return hit;

			hit = hit || Physics.CheckSphere(pos + transform.forward * (bounds.z - radius / 2) + transform.right * (radius / 2), radius / 2, layerMask);
			if(hit)
				return hit;

			hit = hit || Physics.CheckSphere(pos + transform.forward * (bounds.z - radius / 2) - transform.right * (radius / 2), radius / 2, layerMask);
			if(hit)
				return hit;
			
            hit = hit || Physics.CheckSphere(pos + transform.forward * (-bounds.z + radius / 2) + transform.right * (radius / 2), radius / 2, layerMask);
			if(hit)
				return hit;
			
            hit = hit || Physics.CheckSphere(pos + transform.forward * (-bounds.z + radius / 2) - transform.right * (radius / 2), radius / 2, layerMask);
        }

        return hit;
    }

	/// <summary>
	/// A ghost car takes no damage. A negative damage value records the time of the hit. Health is
	/// clamped to 0–100, so 30 with −45 gives 0, and the result is sent to the other clients.
	/// </summary>
	public void UpdateHP(int damage)
	{
		if(!isGhost) {
			if(damage < 0){
				CarnageView.instance.lastDamageTime = Time.time;
			}
			currentPathObj = Mathf.Clamp(currentPathObj + damage, 0, 100);
			photonView.RPC("SetCoins", PhotonTargets.Others, currentPathObj);					
		}
	}

	[PunRPC]
	public void FlameCar() {
		lastFlameContact = Time.time;
	}

	/// <summary>
	/// Runs the RPC overload below on every client, the caller included, with the hit offset.
	/// </summary>
	public void MakeMinigunDamage(Vector3 dif) {
		photonView.RPC("MakeMinigunDamage", PhotonTargets.All, dif);					
	}

	[PunRPC]
	public void MakeMinigunDamage(Vector3 dif, PhotonMessageInfo info) {
		if(!isGhost) {
			if(photonView.isMine) {
				CarnageView.instance.lastDamage = info.sender;
				CarnageView.instance.lastDamageTime = Time.time;
			}
			int damage = Mathf.Clamp(currentPathObj - 5, 0, 100);			
			if(photonView.isMine)
				CarnageView.instance.photonView.RPC("AddPoints", info.sender, currentPathObj - damage);
			if(photonView.isMine){
				GameObject go = new GameObject("minigunHit");
				AudioSource asource = go.AddComponent<AudioSource>();
				go.AddComponent<AutoDestroy>();
				asource.panStereo = dif.x;
				asource.spatialBlend = 0;
				asource.clip = CarnageView.instance.minigunHitSound;
				asource.Play();
				if(bulletSparks == null) {
					bulletSparks = Instantiate(CarnageView.instance.bulletSparks, transform.position + dif, Quaternion.identity, transform);
				}
				bulletSparks.transform.localPosition = dif;

				foreach(LerpCar lc in CarnageView.instance.listCars) {
					if(lc.photonView.owner == info.sender){
						bulletSparks.transform.LookAt(lc.transform);
					}
				}
				bulletSparks.GetComponent<ParticleSystem>().Emit(6);
				CameraEffect.Shake(new Vector3(0, 0, -Mathf.Sign(dif.x) / 25));
			}
			currentPathObj = damage;
		}
	} 

	[PunRPC]
	public void SetPath(int lap, int pathObj){
		// Applied on the other clients when the owner advances a waypoint, and on a player who
		// asked through AskForCoinsBusted.
		currentPathObj = pathObj;
		currentLap = lap;
	}

	[PunRPC]
	public void SetCoins(int coins){
		currentPathObj = coins;
	}

	[PunRPC]
	public void SetBusted(int busted){
		currentLap = busted;
	}

	[PunRPC]
	public void AskForCoins(PhotonPlayer player){
		photonView.RPC("SetCoins", player, currentPathObj);
	}

	[PunRPC]
	public void AskForCoinsBusted(PhotonPlayer player){
		photonView.RPC("SetPath", player, currentLap, currentPathObj);
	}

	[PunRPC]
	private void PoliceSiren(bool sOn) {
		policeSirenOn = sOn;
	}

	[PunRPC]
	private void AddSpikes() {
		Instantiate(spikes, transform.localPosition - transform.forward * 3, transform.rotation);
	}

	[PunRPC]
	private void SetTirePuncture(float pcd) {
		tireRuncture = true;
		tireRunctureSoundPlayed = false;
		timeWaitCrown = pcd;
		GetComponent<Axles>().rearAxle.leftWheel.tirePuncture = true;
		GetComponent<Axles>().rearAxle.rightWheel.tirePuncture = true;
	}

    /// <summary>
    /// Asks every client to set the siren to the opposite of its current state. Buffering means
    /// players who join later receive the last state.
    /// </summary>
    public bool PoliceSiren() {
		photonView.RPC("PoliceSiren", PhotonTargets.AllBuffered, !policeSirenOn);						
		return policeSirenOn;
	}

	/// <summary>
	/// Moves the car's colliders, visible parts, plates, flames and weapons to layer 19 while it is
	/// a ghost, and back afterwards. The trigger, colliders and weapons go back to 17 on a player's
	/// own car and 18 on other cars; the chase trigger goes back to 0 and visible parts to 18.
	/// Resetting the countdown also ends an active tire puncture on the next Update.
	/// </summary>
	public void SetGhost(bool ig) {
		isGhost = ig;
		timeWaitCrown = 0;
		int defaultLayer = 17;
		if(!photonView.isMine && !photonView.isSceneView){
			defaultLayer = 18;
		}
		trigger.gameObject.layer = isGhost ? 19 : defaultLayer;
		triggerChase.gameObject.layer = isGhost ? 19 : 0;
		foreach(Collider col in colliders) {
			col.gameObject.layer = isGhost ? 19 : defaultLayer;
		}

		if(carSkin.spawnObjects){
			foreach(var go in carSkin.tempGO) {
				go.layer = isGhost ? 19 : 18;
			}
		} else {
			// Skins without spawned objects store their parts in objectsToEnable of the selected
			// skin entry, so those are moved instead.
			for(int i = 0; i < carSkin.skins[carSkin.selectedSkin].objectsToEnable.Length; i++) {
				if(isGhost){
					carSkin.skins[carSkin.selectedSkin].objectsToEnable[i].layer = 19;
				} else {
					carSkin.skins[carSkin.selectedSkin].objectsToEnable[i].gameObject.layer = 18;
				}
			}
		}

		if(carSkin.skins[carSkin.selectedSkin].plates != null) {
			if(carSkin.skins[carSkin.selectedSkin].plates.plateF != null) {
				carSkin.skins[carSkin.selectedSkin].plates.plateF.layer = isGhost ? 19 : 18;
				carSkin.skins[carSkin.selectedSkin].plates.plateFReg.layer = isGhost ? 19 : 18;
			}
			if(carSkin.skins[carSkin.selectedSkin].plates.plateR != null) {
				carSkin.skins[carSkin.selectedSkin].plates.plateR.layer = isGhost ? 19 : 18;
				carSkin.skins[carSkin.selectedSkin].plates.plateRReg.layer = isGhost ? 19 : 18;
			}
		}
		flame.gameObject.layer = isGhost ? 19 : 18;
		if(flame2)
			flame2.gameObject.layer = isGhost ? 19 : 18;
		if (minigun != null && rocket != null) {
			Transform[] minigunChilds = minigun.GetComponentsInChildren<Transform>(true);
			foreach(Transform t in minigunChilds) {
				t.gameObject.layer = isGhost ? 19 : defaultLayer;
			}
			Transform[] rocketChilds = rocket.GetComponentsInChildren<Transform>(true);
			foreach(Transform t in rocketChilds) {
				t.gameObject.layer = isGhost ? 19 : defaultLayer;
			}
		}
		if(isGhost){
			// Each call that turns ghost mode on schedules its own exit 10 seconds later.
			Invoke("UnsetGhost", 10);
		}
	}

	void UnsetGhost() {
		SetGhost(false);
	}

	[PunRPC]
	void SetNewSkinRPC(int s) {
		carSkin.RemoveSkin();
		carSkin.selectedSkin = s;
		carSkin.SetSkin();
		if(photonView.owner.customProperties.ContainsKey("plate") && photonView.owner.customProperties.ContainsKey("region")){
			carSkin.SetPlates(photonView.owner.customProperties["plate"].ToString(), photonView.owner.customProperties["region"].ToString());
		}
	}

	public void SetNewSkin(int s) {
		// Buffered so players who join later also see the newest skin.
		photonView.RPC("SetNewSkinRPC", PhotonTargets.AllBuffered, s);
	}
}
