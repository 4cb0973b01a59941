/*
 * Spawns and drives the local player's networked car in a room, choosing behaviour by the room's
 * integer "mode" and "map" properties. Update waits for the Photon client to reach Joined, spawns
 * the car once and wires its controls, then runs per-frame mode logic: spikes and blocks in mode
 * 5, drift scoring in mode 1. FixedUpdate measures speed, tilt and wheel contact, which Update and
 * ThrowSpikes then read; it also keeps a reset pose and respawns the car when it is stuck, fallen
 * or has NaN physics state. The other public methods serve UI buttons: cameras, screenshot posting
 * through chained VK callbacks, PlayFab friend and ban calls, and exiting.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using SimpleJSON;
using com.playGenesis.VkUnityPlugin;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.SceneManagement;

/// <summary>
/// Acts as a scene singleton through instance, which Awake sets; it also takes interstitial ad
/// callbacks so that leaving for the Garage scene can wait until an ad has shown.
/// </summary>
public class CarSpawner : MonoBehaviour, IInterstitialAdListener {
	public static CarSpawner instance = null;
	/// <summary>
	/// Photon resource names indexed by the stored selectedCar value, so that value must lie
	/// between 0 and 16.
	/// </summary>
	public static string[] carPrefabs = new string[]{"VAZ_2106", "LADA_Priora", "GAZ_21", "Moskvich", "VAZ_2114", "Niva", "LADA_Vesta", "VAZ_2107", "GAZ_24", "VAZ_2104", "VAZ_21099", "VAZ_2101", "VAZ_1111", "VAZ_2110", "VAZ_2112", "Marussia", "GAZ_3102"};
	public Collider colliderToCheck = null;
	[HideInInspector]
	public GameObject clone;
	/// <summary>
	/// Adds speed × time / 2000 for each physics step with all four wheels down; ExitGame
	/// multiplies the total by 100 before upload.
	/// </summary>
	ObscuredFloat totalDistance;
	Transform _cloneTransform;
	Axles _cloneAxles;
	[HideInInspector]
	public ObscuredInt speed = 0;
	/// <summary>
	/// In mode 5 the car counts as speeding at speed &gt;= this value with all wheels down; the
	/// default 90 equals 36 m/s.
	/// </summary>
	public int speedLimit = 90;
	Rigidbody _cloneRigidbody;
	ObscuredInt selectedCar;
	/// <summary>
	/// Pose that Respawn restores. It starts at the spawn point and then follows the car whenever
	/// the car sits level on all wheels, so a respawn returns to the last level spot, not to the
	/// start.
	/// </summary>
	public Vector3 resetPosition;
	public Vector3 resetRotation;
	/// <summary>
	/// Stuck timer in seconds, filled by tilt band in FixedUpdate and cleared by Respawn; exceeding
	/// respTime triggers a respawn.
	/// </summary>
	public float time;
	/// <summary>
	/// Rigidbody height below which FixedUpdate respawns the car at once.
	/// </summary>
	public float fallBelow;
	public GameObject[] respawnPosition;
	public GameObject[] respawnPositionArena;
	public bool spawned;
	public bool gameStarted;
	/// <summary>
	/// Start raises this to 8 seconds on map 6.
	/// </summary>
	float respTime = 4f;
	/// <summary>
	/// Current view: 0 to 3, or 0 to 4 in mode 6. ChangeCamera advances and wraps it.
	/// </summary>
	int camPos;
	[HideInInspector]
	public ObscuredBool finished = false;
	[HideInInspector]
	public VkApi vkapi;
	Texture2D tempTexture;
	/// <summary>
	/// Starts true so no upload runs until PostVK clears it; Update starts the upload once the user
	/// is logged in and sets the flag back.
	/// </summary>
	bool postedVK = true;
	/// <summary>
	/// Set by onInterstitialShown and consumed by the next Update, which then loads the Garage
	/// scene.
	/// </summary>
	bool interstitialShown;
	[HideInInspector]
	public ObscuredBool speeding;
	/// <summary>
	/// Drift combo state. drift_side is 0 when there is no drift and ±1 for the side being slid.
	/// drift_coef is the multiplier, capped at 5. drift_score_this_side counts points earned since
	/// the last side change, and drift_last_change holds the realtime of the last scoring frame.
	/// </summary>
	sbyte drift_side;
	byte drift_coef;
	float drift_score;
	float drift_score_this_side;
	float drift_last_change;
	
	/// <summary>
	/// Written each FixedUpdate from the four wheels' ground contact; Update's drift scoring
	/// requires it.
	/// </summary>
	bool allwheelsdown = false;

	/// <summary>
	/// Saved at spawn so that FixedUpdate can rebuild a Rigidbody with the same mass after CheckBug
	/// destroys one.
	/// </summary>
	public float _cloneMass;

	string debug1;

	void Awake(){
		instance = this;
	}

	void Start(){
		PhotonNetwork.isMessageQueueRunning = false;
		selectedCar = ObscuredPrefs.GetInt("selectedCar");
		vkapi = VkApi.VkApiInstance;
		// Room properties hold boxed ints, so every read casts; a missing key or a non-int value
		// throws at the cast.
		if((int)PhotonNetwork.room.customProperties["map"] == 6)
		{
			respTime = 8f;
		}

		// Mode 6 starts on the ball-tracking view, and camPos 4 keeps ChangeCamera's cycle in step
		// with it.
		if((int)PhotonNetwork.room.customProperties["mode"] == 6)
		{
			camPos = 4;
			CarCameras.instance.mycamera = CarCameras.Cameras.LookAtBall;
		}
	}

	void Update(){
		// Checked before the Joined test, because ExitGame has already left the room by the time
		// the ad shows.
		if(interstitialShown)
		{
			// Flipping the true flag clears it, so the scene load runs only once.
			interstitialShown = !interstitialShown;
			if (PhotonNetwork.connected) {
				PhotonNetwork.isMessageQueueRunning = false;
			}
			SceneManager.LoadScene("Garage");
		}
		// Nothing below runs, and no car exists, until the client has joined a room.
		if(PhotonNetwork.connectionStateDetailed != ClientState.Joined)
		{
			return;
		}
		if(!spawned){
            spawned = true;
            // The stored start place picks the spawn point and, in mode 6, the team: places 0 to 2
            // join red and 3 or more join blue. It must be a valid index into the spawn arrays
            // used.
            int myRandom = ObscuredPrefs.GetInt("startPlace");
            if((int)PhotonNetwork.room.customProperties["mode"] == 6)
			{
				if(myRandom < 3 && PhotonNetwork.player.GetTeam() != PunTeams.Team.red)
				{
					PhotonNetwork.player.SetTeam(PunTeams.Team.red);
				}
				else if(myRandom >= 3 && PhotonNetwork.player.GetTeam() != PunTeams.Team.blue)
				{
					PhotonNetwork.player.SetTeam(PunTeams.Team.blue);
				}
			}
			if((int)PhotonNetwork.room.customProperties["mode"] == 4 || (int)PhotonNetwork.room.customProperties["mode"] == 5)
			{
				// Modes 4 and 5 ignore the stored place and pick a random point; the int overload
				// excludes the upper bound, so every index of respawnPosition is valid. The reset
				// pose below reuses the same index.
				myRandom = Random.Range(0, respawnPosition.Length);
				clone = PhotonNetwork.Instantiate(carPrefabs[selectedCar], respawnPosition[myRandom].transform.position, respawnPosition[myRandom].transform.rotation, 0);
			}
			else 
			{
				// Modes 2, 3 and 7 use the arena points when the scene has any; other modes, or an
				// empty arena array, use respawnPosition.
				if((respawnPositionArena.Length > 0) && ((int)PhotonNetwork.room.customProperties["mode"] == 2 || (int)PhotonNetwork.room.customProperties["mode"] == 3 || (int)PhotonNetwork.room.customProperties["mode"] == 7))
				{
                    clone = PhotonNetwork.Instantiate(carPrefabs[selectedCar], respawnPositionArena[myRandom].transform.position, respawnPositionArena[myRandom].transform.rotation, 0);
				}
				else
				{
                    clone = PhotonNetwork.Instantiate(carPrefabs[selectedCar], respawnPosition[myRandom].transform.position, respawnPosition[myRandom].transform.rotation, 0);
				}
			}
            resetPosition = respawnPosition[myRandom].transform.position;
            resetRotation = respawnPosition[myRandom].transform.rotation.eulerAngles;
			_cloneTransform = clone.GetComponent<Transform>();
			_cloneRigidbody = clone.GetComponent<Rigidbody>();
			_cloneMass = _cloneRigidbody.mass;
			_cloneAxles = clone.GetComponent<Axles>();
			CarCameras.instance.target = _cloneTransform;
			clone.GetComponent<CarDynamics>().skidmarks = Skidmarks.instance;

			// The prefab must carry all three input controllers, each of which gets its button
			// textures from the shared UI object; the wheel controller also gets the steering
			// widget and the UI camera.
			clone.GetComponent<MobileArrowCarController>().throttleButton.texture = UIObject.instance.setTouchThrottle;
			clone.GetComponent<MobileArrowCarController>().brakeButton.texture = UIObject.instance.setTouchBrake;
			clone.GetComponent<MobileArrowCarController>().handbrakeButton.texture = UIObject.instance.setTouchHandbrake;
			clone.GetComponent<MobileArrowCarController>().steerLeftButton.texture = UIObject.instance.setTouchLeft;
			clone.GetComponent<MobileArrowCarController>().steerRightButton.texture = UIObject.instance.setTouchRight;

			clone.GetComponent<MobileCarController>().throttleButton.texture = UIObject.instance.setAxThrottle;
			clone.GetComponent<MobileCarController>().brakeButton.texture = UIObject.instance.setAxBrake;
			clone.GetComponent<MobileCarController>().handbrakeButton.texture = UIObject.instance.setAxHandbrake;

			clone.GetComponent<WheelCarController>().throttleButton.texture = UIObject.instance.setWheelThrottle;
			clone.GetComponent<WheelCarController>().brakeButton.texture = UIObject.instance.setWheelBrake;
			clone.GetComponent<WheelCarController>().handbrakeButton.texture = UIObject.instance.setWheelHandbrake;
			clone.GetComponent<WheelCarController>().wheelButton = UIObject.instance.setWheelWheel;
			clone.GetComponent<WheelCarController>().cam = UIObject.instance.uiCam;

			// Upgrade levels come from keys built from the skin prefix, the selected skin number
			// and a suffix, defaulting to 0. Each level cuts a cooldown by a tenth: spikes use 120
			// - 12·level, so level 3 gives 84, and blocks use 180 - 18·level, so level 2 gives
			// 144. Init runs after these values are set.
			UIObject.instance.playerSpikesBlock.blocksMax = ObscuredPrefs.GetInt(
				clone.GetComponent<CarSkin>().obscuredSkinPrefix +
				ObscuredPrefs.GetInt("selectedSkin" + clone.GetComponent<CarSkin>().obscuredSelectedSkin) +
				"blockmax", 0
			);
			UIObject.instance.playerSpikesBlock.spikesCooldown = 120 - 12 * ObscuredPrefs.GetInt(
				clone.GetComponent<CarSkin>().obscuredSkinPrefix +
				ObscuredPrefs.GetInt("selectedSkin" + clone.GetComponent<CarSkin>().obscuredSelectedSkin) +
				"spikescd", 0
			);
			UIObject.instance.playerSpikesBlock.blockCooldown = 180 - 18 * ObscuredPrefs.GetInt(
				clone.GetComponent<CarSkin>().obscuredSkinPrefix +
				ObscuredPrefs.GetInt("selectedSkin" + clone.GetComponent<CarSkin>().obscuredSelectedSkin) +
				"blockcd", 0
			);
			UIObject.instance.playerSpikesBlock.Init();
			// Mode 1 toggles traction control once at spawn, flipping whatever state the
			// controllers started with.
			if((int)PhotonNetwork.room.customProperties["mode"] == 1){
				SwitchTCS();
			}
		}
		if(vkapi.isUserLoggedIn && !postedVK)
		{
			VKGetUploadURL();
			postedVK = true;
		}

		// Mode 5 cop logic: playerSpikesBlock holds the spike and block stock with their wait
		// timers. Update refills the stock here, and ThrowSpikes spends it.
		if((int)PhotonNetwork.room.customProperties["mode"] == 5 && clone.GetComponent<LerpCar>().isCop){
			// The display is redrawn only when speed crosses 5, which decides whether the button
			// drops spikes or a block. At exactly 5 neither branch runs, and the previous state
			// stays.
			if(speed > 5f && !UIObject.instance.playerSpikesBlock.speedMore5)
			{
				UIObject.instance.playerSpikesBlock.speedMore5 = true;
				UIObject.instance.playerSpikesBlock.Show();
			}
			else if(speed < 5f && UIObject.instance.playerSpikesBlock.speedMore5)
			{
				UIObject.instance.playerSpikesBlock.speedMore5 = false;
				UIObject.instance.playerSpikesBlock.Show();
			}
			
			// At most one spike is held. When none is left and the wait has run out, one is
			// granted; otherwise the wait counts down.
			if((int)UIObject.instance.playerSpikesBlock.spikesCount == 0 && (float)UIObject.instance.playerSpikesBlock.timeWaitSpikes <= 0)
			{
				UIObject.instance.playerSpikesBlock.spikesCount ++;
				UIObject.instance.playerSpikesBlock.Show();
			} 
			else if((float)UIObject.instance.playerSpikesBlock.timeWaitSpikes > 0)
			{
				UIObject.instance.playerSpikesBlock.timeWaitSpikes -= Time.deltaTime;
				UIObject.instance.playerSpikesBlock.UpdateFill();
			}

			// Blocks refill in steps as the shared wait drains, because each throw adds
			// blockCooldown to it. With blocksMax 3 and cooldown 144, three throws leave a wait of
			// 432: at 288 the count rises to 1, at 144 it rises to 2, and at 0 it is reset to 3.
			// Only one branch runs per frame.
			if((int)UIObject.instance.playerSpikesBlock.blocksMax > 0 && (float)UIObject.instance.playerSpikesBlock.timeWaitBlock <= 0)
			{
				UIObject.instance.playerSpikesBlock.blocksCount = UIObject.instance.playerSpikesBlock.blocksMax;
				UIObject.instance.playerSpikesBlock.Show();
			} 
			else if((int)UIObject.instance.playerSpikesBlock.blocksMax - (int)UIObject.instance.playerSpikesBlock.blocksCount == 2 && (float)UIObject.instance.playerSpikesBlock.timeWaitBlock <= UIObject.instance.playerSpikesBlock.blockCooldown)
			{
				UIObject.instance.playerSpikesBlock.blocksCount ++;
				UIObject.instance.playerSpikesBlock.Show();
			}
			else if((int)UIObject.instance.playerSpikesBlock.blocksMax - (int)UIObject.instance.playerSpikesBlock.blocksCount == 3 && (float)UIObject.instance.playerSpikesBlock.timeWaitBlock <= UIObject.instance.playerSpikesBlock.blockCooldown * 2)
			{
				UIObject.instance.playerSpikesBlock.blocksCount ++;
				UIObject.instance.playerSpikesBlock.Show();
			}
			else if((float)UIObject.instance.playerSpikesBlock.timeWaitBlock > 0)
			{
				UIObject.instance.playerSpikesBlock.timeWaitBlock -= Time.deltaTime;
				UIObject.instance.playerSpikesBlock.UpdateFill();
			}
			
		}

		if((int)PhotonNetwork.room.customProperties["mode"] == 1 && !finished){
			bool driftPoints = false;
			Vector3 driftCar;
			// Drifts score only above 10 m/s with all wheels on the ground; the slip angle is
			// measured between the velocity direction and the car's forward axis.
			if(_cloneRigidbody.velocity.magnitude > 10f && allwheelsdown){
				driftCar = clone.GetComponent<Rigidbody>().velocity.normalized;
				float drift_angle = Vector3.Angle(driftCar, clone.transform.forward);
				// A slip above 10 degrees counts as a drift, and 100 degrees or more ends the
				// combo.
				if(drift_angle > 10f){
					if(drift_angle >= 100f){
						DriftFail();
					}
					else
					{
						// The sign of the cross product's y component gives the side the car is
						// sliding to.
						sbyte curr_drift_side = 1;
						if(Vector3.Cross(driftCar, clone.transform.forward).y < 0){
							curr_drift_side = -1;
						}
	
						// A side change keeps the combo only on the first drift, or after at least
						// 50 × multiplier points on the current side (100 with coef 2). Each
						// accepted change raises the multiplier, up to 5, and restarts the
						// per-side tally. An earlier change ends the combo.
						if(drift_side != curr_drift_side){
							if(drift_side == 0 || drift_score_this_side >= 50 * drift_coef){
								drift_side = curr_drift_side;
								if(drift_coef < 5){
									drift_coef ++;
								}
								drift_score_this_side = 0f;
								if(drift_coef > 1)
								{
									UIObject.instance.driftUI.ShowCoef(drift_coef);
								}
							} else {
								DriftFail();
							}
						} else {
							// Tells the UI that the next side change will be accepted.
							if(drift_score_this_side >= 50 * drift_coef){
								UIObject.instance.driftUI.ReadyForCombo();
							}
						}
						
						// Points per frame are time × multiplier × speed × angle / 50; at 0.02 s,
						// coef 2, 20 m/s and 30 degrees, one frame adds 0.48.
						drift_score += Time.deltaTime * drift_coef * _cloneRigidbody.velocity.magnitude * drift_angle / 50;
						drift_score_this_side += Time.deltaTime * drift_coef * _cloneRigidbody.velocity.magnitude * drift_angle / 50;
						drift_last_change = Time.realtimeSinceStartup;
						driftPoints = true;
						UIObject.instance.driftUI.ShowScore((int)Mathf.Round(drift_score));
					}
				}
			}
			// A combo with no scoring for more than 3 real seconds is banked; realtimeSinceStartup
			// is not affected by timeScale.
			if(!driftPoints && drift_coef > 0 && drift_score > 0f && (Time.realtimeSinceStartup - drift_last_change) > 3f){
				DriftFail();
			}
		}

		UIObject.instance.speedLabel.text = speed + " " + Localization.Get("GameSpeed");

	}

	void FixedUpdate(){
		// After CheckBug destroys the Rigidbody, a later step finds it gone, adds a new one and
		// restores the mass, drag, interpolation, continuous collision and centre of mass, none of
		// which a fresh Rigidbody has.
		if(clone && !_cloneRigidbody){
			_cloneRigidbody = clone.GetComponent<Rigidbody>();
			if(!_cloneRigidbody)
			{
				_cloneRigidbody = clone.AddComponent<Rigidbody>();
			}
			_cloneRigidbody.mass = _cloneMass;
			_cloneRigidbody.angularDrag = 0f;
			_cloneRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
			_cloneRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
			clone.GetComponent<CarDynamics>().SetCenterOfMass();
		}

		if(clone && PhotonNetwork.connected && PhotonNetwork.inRoom){
			speed = (int)Mathf.Round(_cloneRigidbody.velocity.magnitude * 2.5f);

			// Only the default follow view adjusts distance and yaw. The distance grows with
			// speed: 28 m/s gives 6 + 2 = 8 before clamping.
			if(camPos == 0){
				CarCameras.instance.distance = Mathf.Clamp(6 + _cloneRigidbody.velocity.magnitude / 14, CarCameras.instance.distanceMin, CarCameras.instance.distanceMax);
				// If any controller reports reverse above 5 m/s, the camera turns to face
				// backwards; at lower speed it stays behind the car.
				if(clone.GetComponent<MobileCarController>().reverse ||
				   clone.GetComponent<MobileArrowCarController>().reverse ||
				   clone.GetComponent<WheelCarController>().reverse)
				{
					if(_cloneRigidbody.velocity.magnitude > 5f)
					{
						CarCameras.instance.yawAngle = 180;
					}
					else
					{
						CarCameras.instance.yawAngle = 0;
					}
				}
				else
				{
					CarCameras.instance.yawAngle = 0;
				}
			}

			if(!_cloneTransform)
			{   
				_cloneTransform = clone.GetComponent<Transform>();
			}

			// Euler angles come in 0..360; folding those above 180 makes a small tilt either way a
			// small number, so 350 becomes -10.
			float xrot = _cloneTransform.rotation.eulerAngles.x;
			if(xrot > 180){
				xrot -= 360;
			}
			float zrot = _cloneTransform.rotation.eulerAngles.z;
			if(zrot > 180){
				zrot -= 360;
			}

			allwheelsdown = false;
			if(!_cloneAxles)
			{
				_cloneAxles = clone.GetComponent<Axles>();
			}
			if(_cloneAxles.frontAxle.leftWheel.onGroundDown && 
			   _cloneAxles.frontAxle.rightWheel.onGroundDown && 
			   _cloneAxles.rearAxle.leftWheel.onGroundDown &&
			   _cloneAxles.rearAxle.rightWheel.onGroundDown)
			{
				allwheelsdown = true;
			}

			// A pitch plus roll under 5 degrees with all four wheels down records the current pose
			// as the new respawn point.
			if(Mathf.Abs(xrot) + Mathf.Abs(zrot) < 5f && allwheelsdown){
				resetPosition = _cloneTransform.position;
				resetRotation = _cloneTransform.rotation.eulerAngles;
			}
			if(PhotonNetwork.inRoom && (int)PhotonNetwork.room.customProperties["mode"] == 5 && speed >= speedLimit && allwheelsdown)
			{
				speeding = true;
			} else {
				speeding = false;
			}
			// tilt is the angle away from level: the pitch plus the roll, each folded into
			// -180..180 first. Bands above 25 degrees fill the stuck timer at different rates. For
			// example, between 30 and 45 degrees it fills at one third of real time, so respTime 4
			// takes 12 s. Below 10 degrees on the wheels the timer resets, and between 10 and 25
			// it holds its value.
			float tilt = Mathf.Abs(xrot) + Mathf.Abs(zrot);
			
			// The full-rate band above 60 degrees needs speed below 4 m/s, or the 45-degree rate
			// applies. Under 25 degrees, a car below 1 m/s with any wheel off the ground also
			// fills at full rate before the level reset is tried.
			if(tilt > 60f && _cloneRigidbody.velocity.magnitude < 4f){
				time += Time.deltaTime;
			}
			else if(tilt > 45f){
				time += Time.deltaTime / 1.5f;
			}
			else if(tilt > 30f){
				time += Time.deltaTime / 3;
			}
			else if(tilt > 25f){
				time += Time.deltaTime / 6;
			}
			else if(_cloneRigidbody.velocity.magnitude < 1f && !allwheelsdown){
				time += Time.deltaTime;
			}
			
			else if(tilt < 10f){
				time = 0;
			}
			// In mode 2, a car showing its crown is never respawned for being stuck. That return
			// also skips the fall check, the distance and the NaN check for this step.
			if(time > respTime){
				if((int)PhotonNetwork.room.customProperties["mode"] == 2 && clone.GetComponent<LerpCar>().myCrown.activeSelf)
				{
					return;
				} else {
					Respawn();
				}
			}

			// Falling below the threshold respawns at once, whatever the timer says.
			if(_cloneRigidbody.position.y < fallBelow){
				Respawn();
			}

			if(allwheelsdown)
			{
				// Speed is in m/s, so each step adds the metres travelled divided by 2000.
				totalDistance += clone.GetComponent<Rigidbody>().velocity.magnitude * Time.deltaTime / 2000;
			}

			CheckBug();

		} else {
			speed = 0;
		}
	}
	/// <summary>
	/// Serves both failed and timed-out drifts. Either way it adds the rounded score to the car
	/// owner's Photon score, then clears every combo field so that the next drift starts from side
	/// 0.
	/// </summary>
	public void DriftFail(){
		UIObject.instance.driftUI.AnimateScore();
		clone.GetComponent<PhotonView>().owner.SetScore(clone.GetComponent<PhotonView>().owner.GetScore() + (int)Mathf.Round(drift_score));
		
		drift_side = 0;
		drift_coef = 0;
		drift_score = 0;
		drift_score_this_side = 0;
		drift_last_change = 0;
	}

	/// <summary>
	/// Returns the car to its start point rather than the last level pose: the arena point in mode
	/// 7 when any exist, otherwise the normal point for startPlace. The controllers' gameStarted
	/// flags are cleared, and the drivetrain is set to 1000 rpm in gear 0.
	/// </summary>
	public void Restart(){
		int myRandom = ObscuredPrefs.GetInt("startPlace");
		if(respawnPositionArena.Length > 0 && (int)PhotonNetwork.room.customProperties["mode"] == 7)
		{
			resetPosition = respawnPositionArena[myRandom].transform.position;
			resetRotation = respawnPositionArena[myRandom].transform.rotation.eulerAngles;
		}
		else
		{
			resetPosition = respawnPosition[myRandom].transform.position;
			resetRotation = respawnPosition[myRandom].transform.rotation.eulerAngles;
		}

		clone.GetComponent<MobileArrowCarController>().gameStarted = false;
		clone.GetComponent<MobileCarController>().gameStarted = false;
		clone.GetComponent<WheelCarController>().gameStarted = false;
		clone.GetComponent<Drivetrain>().rpm = 1000f;
		clone.GetComponent<Drivetrain>().gear = 0;

		Respawn();
	}

	/// <summary>
	/// Teleports the car 0.1 above the reset pose, zeroes both velocities and clears the stuck
	/// timer. It uses the cached transform and Rigidbody, so it can only run after spawning.
	/// </summary>
	void Respawn(){
		
		Quaternion rotation = new Quaternion();
		rotation.eulerAngles = resetRotation;
		_cloneTransform.position = resetPosition + new Vector3(0, 0.1f, 0);
		_cloneTransform.rotation = rotation;
		_cloneRigidbody.velocity = Vector3.zero;
		_cloneRigidbody.angularVelocity = Vector3.zero;
		time = 0;
	}

	/// <summary>
	/// Puts the car on its arena start point and hands the camera to the given transform.
	/// CarCameras is disabled so that its own update leaves it alone, then parented with zero
	/// offset and the target's rotation.
	/// </summary>
	public void FinishFootball(Transform cam)
	{
		int myRandom = ObscuredPrefs.GetInt("startPlace"); 
		resetPosition = respawnPositionArena[myRandom].transform.position;
		resetRotation = respawnPositionArena[myRandom].transform.rotation.eulerAngles;
		Respawn();
		CarCameras.instance.enabled = false;
		CarCameras.instance.GetComponent<Transform>().SetParent(cam);
		CarCameras.instance.GetComponent<Transform>().localPosition = Vector3.zero;
		CarCameras.instance.GetComponent<Transform>().rotation = cam.rotation;
	}

	/// <summary>
	/// Sets camPos one below the requested view and lets ChangeCamera advance to it, so index 2
	/// ends on view 2; a negative index just advances from the current view.
	/// </summary>
	public void ChangeCamera2(int cameraIndex){
		if(!clone){
			return;
		}
		if(cameraIndex >= 0){
			camPos = cameraIndex - 1;
		}
		ChangeCamera();
	}

	public void ChangeCamera(){
		if(!clone){
			return;
		}
		// Wraps past the last view: 4 in mode 6, 3 elsewhere.
		camPos ++;
		if((int)PhotonNetwork.room.customProperties["mode"] == 6){
			if(camPos > 4){
				camPos = 0;
			}
		} else {
			if(camPos > 3){
				camPos = 0;
			}
		}

		// Views 0, 3 and 4 are CarCameras modes parented to this object; views 1 and 2 mount the
		// disabled camera on the car's fixed camera points. Only view 3 shows the screenshot
		// button.
		if(camPos == 0){
			UIObject.instance.pointsMenu.shotBtm.SetActive(false);
			CarCameras.instance.enabled = true;
			CarCameras.instance.GetComponent<Transform>().SetParent(this.transform);
			CarCameras.instance.mycamera = CarCameras.Cameras.SmoothLookAt;
			
		}
		else if(camPos == 1){
			CarCameras.instance.enabled = false;
			CarCameras.instance.GetComponent<Transform>().SetParent(clone.GetComponent<LerpCar>().camera[0]);
			CarCameras.instance.GetComponent<Transform>().localPosition = Vector3.zero;
			CarCameras.instance.GetComponent<Transform>().rotation = clone.GetComponent<LerpCar>().camera[0].rotation;
		}
		else if(camPos == 2) {
			CarCameras.instance.enabled = false;
			CarCameras.instance.GetComponent<Transform>().SetParent(clone.GetComponent<LerpCar>().camera[1]);
			CarCameras.instance.GetComponent<Transform>().localPosition = Vector3.zero;
			CarCameras.instance.GetComponent<Transform>().rotation = clone.GetComponent<LerpCar>().camera[1].rotation;
		}
		if(camPos == 3){
			UIObject.instance.pointsMenu.shotBtm.SetActive(true);
			CarCameras.instance.enabled = true;
			CarCameras.instance.GetComponent<Transform>().SetParent(this.transform);
			CarCameras.instance.mycamera = CarCameras.Cameras.TouchPinch;
		}
		if(camPos == 4){
			UIObject.instance.pointsMenu.shotBtm.SetActive(false);
			CarCameras.instance.enabled = true;
			CarCameras.instance.GetComponent<Transform>().SetParent(this.transform);
			CarCameras.instance.mycamera = CarCameras.Cameras.LookAtBall;
		}
	}

	/// <summary>
	/// Keeps the texture for a later VK post and shows a preview 540 wide with the screen's aspect
	/// ratio; on a 1920×1080 screen the height is 540·1080/1920 = 303 after integer division. It
	/// then calls a Java helper through Unity's Android bridge to refresh the device gallery.
	/// </summary>
	public void NewScreenshot(Texture2D texture){
		GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().SetEventCategory("Screenshot").SetEventAction("Make"));
		tempTexture = texture;
		UIObject.instance.screenshotTexture.width = 540;
		UIObject.instance.screenshotTexture.height = (540 * Screen.height) / Screen.width;
		UIObject.instance.screenshotTexture.mainTexture = tempTexture;
		UIObject.instance.newScreenshot.SetActive(true);
		AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaClass jc = new AndroidJavaClass("com.example.refresgallery.RefreshFromUnity");
		jc.CallStatic("RefreshGallery", new object[]{activity, "/mnt/sdcard/Pictures/RROnline/"});
	}

	public void SwitchPointsMenu(){
		if(!UIObject.instance.pointsMenu.isOn){
			UIObject.instance.pointsMenu.menuAnimation.Play("menuOpen");
		} else {
			UIObject.instance.pointsMenu.menuAnimation.Play("menuClose");
		}
		UIObject.instance.pointsMenu.isOn = !UIObject.instance.pointsMenu.isOn;
	}

	public void SwitchPoliceSiren(){
		if(!clone){
			return;
		}
		clone.GetComponent<LerpCar>().PoliceSiren();
	}

	/// <summary>
	/// Reads the current state from the arrow controller only, then writes the inverse to all three
	/// controllers so they stay in step, and swaps the button sprite names.
	/// </summary>
	public void SwitchTCS(){
		if(!clone){
			return;
		}
		bool tcsOn = !clone.GetComponent<MobileArrowCarController>().TCS;
		clone.GetComponent<MobileArrowCarController>().TCS = tcsOn;
		clone.GetComponent<MobileCarController>().TCS = tcsOn;
		clone.GetComponent<WheelCarController>().TCS = tcsOn;
		UIObject.instance.pointsMenu.tcsBtn.GetComponent<UIButton>().normalSprite = tcsOn ? "TCSOn" : "TCSOff";
		UIObject.instance.pointsMenu.tcsBtn.GetComponent<UISprite>().spriteName = tcsOn ? "TCSOn" : "TCSOff";
	}

	/// <summary>
	/// One button serves two actions chosen by speed. At 5 or less it places a block, which needs
	/// one in stock and an empty box behind the car; above 5 it drops spikes, which need one in
	/// stock. Each use adds the matching cooldown to its wait timer, which Update drains.
	/// </summary>
	public void ThrowSpikes(){
		if(!clone){
			return;
		}
		if((int)speed <= 5)
		{
			if((int)UIObject.instance.playerSpikesBlock.blocksCount == 0)
			{
				return;
			}
			else
			{
				// CheckBox takes half extents, so the test box, centred 3.5 units behind the car,
				// measures about 3.2 by 1 by 0.7 units; any collider on the masked layers cancels
				// the throw.
				if(Physics.CheckBox(clone.transform.localPosition - clone.transform.forward * 3.5f, new Vector3(1.62f, 0.4875f, 0.3375f), clone.transform.rotation, 266240))
				{
					return;
				}
			}
		}
		else
		{
			if((int)UIObject.instance.playerSpikesBlock.spikesCount == 0)
			{
				return;
			}
		}
		if((int)speed <= 5)
		{
			clone.GetComponent<LerpCar>().ThrowBlock();
			UIObject.instance.playerSpikesBlock.timeWaitBlock += UIObject.instance.playerSpikesBlock.blockCooldown;
			UIObject.instance.playerSpikesBlock.blocksCount --;
		}
		else
		{
			clone.GetComponent<LerpCar>().ThrowSpikes();
			UIObject.instance.playerSpikesBlock.timeWaitSpikes += UIObject.instance.playerSpikesBlock.spikesCooldown;
			UIObject.instance.playerSpikesBlock.spikesCount --;
		}
		UIObject.instance.playerSpikesBlock.Show();
	}

	/// <summary>
	/// Does nothing for the local player's own id. Otherwise it copies the chosen player onto the
	/// dialog's PlayerName and rebinds the buttons by method name, passing that component as the
	/// argument. Clearing onClick first stops handlers from piling up across openings.
	/// </summary>
	public void OpenFriendAdd(PlayerName player){
		if(player.playerID != ObscuredPrefs.GetString("PlayFabId"))
		{
			UIObject.instance.friendAdd.GetComponent<PlayerName>().playerName = player.playerName;
			UIObject.instance.friendAdd.GetComponent<PlayerName>().playerID = player.playerID;
			UIObject.instance.chatPanel.SetActive(false);
			UIObject.instance.friendAdd.SetActive(true);
			UIObject.instance.friendAddName.text = Localization.Get("FriendAddName") + player.playerName + "?";
			EventDelegate eventDelegate = new EventDelegate(this, "FriendAdd");
			EventDelegate.Parameter parameter = new EventDelegate.Parameter(UIObject.instance.friendAdd.GetComponent<PlayerName>(), "player");
			eventDelegate.parameters.SetValue(parameter, 0);
			UIObject.instance.friendAddButton.onClick.Clear();
			UIObject.instance.friendAddButton.onClick.Add(eventDelegate);
			if(ObscuredPrefs.GetBool("isModerator"))
			{
				UIObject.instance.banUserButton.gameObject.SetActive(true);
				eventDelegate = new EventDelegate(this, "BanPlayer");
				parameter = new EventDelegate.Parameter(UIObject.instance.friendAdd.GetComponent<PlayerName>(), "player");
				eventDelegate.parameters.SetValue(parameter, 0);
				UIObject.instance.banUserButton.onClick.Clear();
				UIObject.instance.banUserButton.onClick.Add(eventDelegate);
			} else {
				UIObject.instance.banUserButton.gameObject.SetActive(false);
			}
		}
	}



	/// <summary>
	/// Runs the ban cloud script. If the JSON result's ban field is true, then in modes 4 and 5 it
	/// announces the ban in chat and sends a KickBan RPC to each room player with that user id.
	/// </summary>
	public void BanPlayer(PlayerName player){
			PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
				FunctionName = "BanPlayer",
				FunctionParameter = new { ban = player.playerID }
			};
			PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, (result) => {
				UIObject.instance.OpenChat();
				JSONNode node = JSON.Parse(result.FunctionResult.ToString());
				if(node["ban"].AsBool)
				{
					if((int)PhotonNetwork.room.customProperties["mode"] == 4 || (int)PhotonNetwork.room.customProperties["mode"] == 5)
					{
						PhotonChat.Instance.SendBan(player.playerName);
					}
					foreach(PhotonPlayer p in PhotonNetwork.playerList)
					{
						if(p.userId == player.playerID)
						{
							if((int)PhotonNetwork.room.customProperties["mode"] == 4 || (int)PhotonNetwork.room.customProperties["mode"] == 5)
							{
								FreeplayView.instance.photonView.RPC("KickBan", p);
							}
						}
					}
				}
			}, OnPlayfabError, null, null);
	}

	/// <summary>
	/// Reopens chat, and in modes 4 and 5 announces the request, only when the result reports
	/// Created; an existing friendship arrives as an error in OnPlayfabError.
	/// </summary>
	public void FriendAdd(PlayerName player){
			PlayFab.ClientModels.AddFriendRequest addrequest = new PlayFab.ClientModels.AddFriendRequest {
				FriendPlayFabId = player.playerID
			};
			PlayFab.PlayFabClientAPI.AddFriend(addrequest, (resultadd) => {
				if(resultadd.Created){
					UIObject.instance.OpenChat();
					if((int)PhotonNetwork.room.customProperties["mode"] == 4 || (int)PhotonNetwork.room.customProperties["mode"] == 5)
					{
						PhotonChat.Instance.SendFriendAdd(player.playerName);
					}
				}
			}, OnPlayfabError, null, null);
	}

	/// <summary>
	/// Banned, deleted or bad-credential errors disconnect both Photon and chat; an already-friends
	/// error is shown in the friend dialog.
	/// </summary>
	void OnPlayfabError(PlayFabError error){
		Debug.Log(error.Error + " : " + error.ErrorMessage);
		if(error.Error == PlayFabErrorCode.AccountBanned || 
		   error.Error == PlayFabErrorCode.InvalidEmailOrPassword ||
		   error.Error == PlayFabErrorCode.AccountDeleted)
		{
			PhotonNetwork.Disconnect();
			this.GetComponent<PhotonChat>().Disconnect();
		}
		if(error.Error == PlayFabErrorCode.UsersAlreadyFriends)
		{
			UIObject.instance.friendAddName.text = Localization.Get("FriendUsersAlreadyFriends");
		}
	}

	
	/// <summary>
	/// Only marks a post as pending and logs in if needed; Update starts the upload once the user
	/// is logged in.
	/// </summary>
	public void PostVK(){
		GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().SetEventCategory("Screenshot").SetEventAction("PostVK").SetEventLabel("Start"));
		postedVK = false;
		if(!vkapi.isUserLoggedIn)
		{
			vkapi.Login();
		}
	}

	public void CloseShotMenu(){
		UIObject.instance.newScreenshot.SetActive(false);
	}

	/// <summary>
	/// First step of the post chain: OnVKGetUploadURL, OnUpload, OnSavePhoto and OnWallPost run in
	/// turn, and each prints the message and stops on an API error.
	/// </summary>
	void VKGetUploadURL()
	{
		string prm = "photos.getWallUploadServer?user_id=" + VkApi.currentToken.user_id;
		vkapi.Call(prm, OnVKGetUploadURL, null);
	}

	void OnVKGetUploadURL(VkResponseRaw response, object state)
	{
		if(response.ei != null)
		{
			print(response.ei.error_msg);
			return;
		}
		JSONNode node = JSON.Parse(response.text);
		string uploadUrl = (string)node["response"]["upload_url"];
		// Uploads the kept screenshot as JPEG, so NewScreenshot must have set tempTexture.
		vkapi.UploadToserverCall(uploadUrl, OnUpload, new object[]{tempTexture.EncodeToJPG(), "newPhoto.jpg", "image/jpg"});
	}

	void OnUpload(VkResponseRaw response, object state)
	{
		if(response.ei != null)
		{
			print(response.ei.error_msg);
			return;
		}
		JSONNode node = JSON.Parse(response.text);
		// Passes the photo, server and hash from the upload reply to save the photo for the wall.
		string prm = "photos.saveWallPhoto?user_id=" + VkApi.currentToken.user_id +
			"&photo=" + (string)node["photo"] + "&server=" + (string)node["server"] + "&hash=" + (string)node["hash"];
		vkapi.Call(prm, OnSavePhoto, null);
	}

	void OnSavePhoto(VkResponseRaw response, object state)
	{
		if(response.ei != null)
		{
			print(response.ei.error_msg);
			return;
		}
		JSONNode node = JSON.Parse(response.text);
		// Attaches the saved photo as photo{ownerId}_{photoId} to a wall post visible beyond
		// friends, with a fixed message.
		string prm = "wall.post?owner_id=" + VkApi.currentToken.user_id +
			"&friends_only=0&attachments=photo" + VkApi.currentToken.user_id + "_" + (string)node["response"][0]["id"] + "&message=Играю в Russian Rider Online.\nСкачать можно на Android: https://app.example/android\nНа iOS: https://app.example/ios";
		vkapi.Call(prm, OnWallPost, null);
	}

	void OnWallPost(VkResponseRaw response, object state)
	{
		GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder().SetEventCategory("Screenshot").SetEventAction("PostVK").SetEventLabel("Done"));
		CloseShotMenu();
	}

	bool doesResponseContainsError(string resp)
	{
		JSONNode node = JSON.Parse(resp);
		if(node["error"] != null)
		{
			Debug.Log(node["error"]);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Hides the driving controls and shows the exit menu; in modes 0, 1, 2, 3 and 6 it also shows
	/// the no-money label. DontExit reverses the first two steps.
	/// </summary>
	public void AskForExit(){
		UIObject.instance.controller.SetActive(false);
		UIObject.instance.exitMenu.SetActive(true);
		if(PhotonNetwork.inRoom)
		{
			if((int)PhotonNetwork.room.customProperties["mode"] == 0 || 
			(int)PhotonNetwork.room.customProperties["mode"] == 1 || 
			(int)PhotonNetwork.room.customProperties["mode"] == 2 ||
			(int)PhotonNetwork.room.customProperties["mode"] == 3 ||
			(int)PhotonNetwork.room.customProperties["mode"] == 6)
			{
				UIObject.instance.noMoneyLabel.SetActive(true);
			}
		}
	}

	public void DontExit(){
		UIObject.instance.controller.SetActive(true);
		UIObject.instance.exitMenu.SetActive(false);
	}

	/// <summary>
	/// When logged in to PlayFab, uploads the distance and adds it to the local totals only on
	/// success. It then leaves the room and either shows an interstitial or loads the Garage scene
	/// directly; after an ad, Update does the load.
	/// </summary>
	public void ExitGame(){
		if(PlayFabClientAPI.IsClientLoggedIn()){
			// The stored distance is metres/2000, so ×100 gives metres/20: 4000 m uploads as 200.
			int dist = (int)((float)totalDistance * 100);
			PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
				FunctionName = "StatUpdate",
				FunctionParameter = new { statname = "distance", statkey = "distance", statvalue = dist }
			};
			PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, (distresult) => {
				ObscuredPrefs.SetInt("totaldistance", ObscuredPrefs.GetInt("totaldistance") + dist);
				ObscuredPrefs.SetInt("monthdistance", ObscuredPrefs.GetInt("monthdistance") + dist);
			}, (error) => {
				Debug.Log(error.ErrorMessage);
			}, null, null);
			// Leaving a running mode 3 round while holding the bomb counts as a penalty. The nth
			// such exit sets a cooldown of 30·n seconds from now (90 s for the third), plus a
			// reset time one day ahead, both saved as DateTime binary values. It also logs a
			// bomb_exit event.
			if(PhotonNetwork.inRoom && (int)PhotonNetwork.room.customProperties["mode"] == 3 && BombView.instance.bombOwner == PhotonNetwork.player && !BombView.instance.ended)
			{
				ObscuredPrefs.SetInt("exitmode3", ObscuredPrefs.GetInt("exitmode3") + 1);
				ObscuredPrefs.SetLong("cooldownmode3", System.DateTime.Now.AddSeconds(30 * ObscuredPrefs.GetInt("exitmode3")).ToBinary());
				ObscuredPrefs.SetLong("resetmode3", System.DateTime.Now.AddDays(1).ToBinary());
				PlayFab.ClientModels.WriteClientPlayerEventRequest requestmod = new PlayFab.ClientModels.WriteClientPlayerEventRequest {
							EventName = "bomb_exit"
						};
				PlayFabClientAPI.WritePlayerEvent(requestmod, (resultmod) => {
						}, (error) => {
							Debug.Log(error.ErrorMessage);
						});
			}
		}

		if(PhotonNetwork.inRoom)
		{
			PhotonNetwork.LeaveRoom();
		}
		if (PhotonNetwork.connected) {
			PhotonNetwork.isMessageQueueRunning = false;
		}
		
		// Shows an ad on about 35% of exits, when one is loaded and the ads-off flag is unset;
		// registering this object lets onInterstitialShown set the flag that Update checks.
		if(UnityEngine.Random.value < 0.35f && Appodeal.isLoaded(Appodeal.INTERSTITIAL) && !(bool)ObscuredPrefs.GetBool("donateadsoff"))
		{
			Appodeal.setInterstitialCallbacks(this);
			Appodeal.show(Appodeal.INTERSTITIAL);
		} 
		else {
			SceneManager.LoadScene("Garage");
		}
	}

	/// <summary>
	/// A NaN in position, rotation or velocity marks corrupt physics state. The Rigidbody is
	/// destroyed and the car respawned, and FixedUpdate later rebuilds the body.
	/// </summary>
	void CheckBug() {
		if (float.IsNaN(_cloneTransform.position.x) || float.IsNaN(_cloneTransform.rotation.eulerAngles.x) || float.IsNaN(_cloneRigidbody.velocity.x)) {
			Destroy(_cloneRigidbody);
			Respawn();
		}
	}

	public void onInterstitialLoaded(bool isPrecache) {}
    public void onInterstitialFailedToLoad() {}
    /// <summary>
    /// The only ad callback that acts: it flags Update to load the Garage scene.
    /// </summary>
    public void onInterstitialShown() {
		interstitialShown = true;
	}
    public void onInterstitialClosed() {}
    public void onInterstitialClicked() {}
}
