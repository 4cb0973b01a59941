/*
 * Tests for map props, quests, music, debug cameras, an offline checkpoint level and an event hub.
 * Each test either enters the match with MatchSetup.Enter and finds the objects the scene holds,
 * or builds plain GameObjects itself. Time advances through EngineHost in frames, 60 to a second,
 * as the frame counts and test names pair them. Network traffic goes through PhotonServer:
 * DeliverRpc and DeliverSerialize feed incoming messages, and TakeRpcs drains the outgoing ones.
 * Many tests end by asserting that EngineHost.ScriptExceptions is empty, so a script error raised
 * during the steps fails the test even when every state check passes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using ExitGames.Client.Photon;
using PlayFab;
using UnionAssets.FLE;
using UnityEngine;
using Xunit;

// J42 junk quest, J43 pit quest, J44 map props, J45 music and debug cameras, J46 offline level, J47 event hub, on the
// free-ride map (City) as MatchScene builds it, or on plain objects where the scene holds none of them.
public class MapPropsTests : GameTest
{
	[Fact]
	public void AutoDestroyRemovesItsObjectFiveSecondsAfterStart()
	{
		// A bare object with nothing but AutoDestroy, so no other script can remove it.
		var go = new GameObject("Smoke");
		go.AddComponent<AutoDestroy>();
		// Four seconds in, the object must still exist. Unity objects convert to false once
		// destroyed, which is why Assert.True(go) works as an existence check.
		EngineHost.Run(60 * 4);
		Assert.True(go);
		// Two more seconds brings the total to six, past the five-second mark, so the object must
		// be gone. Together the two checks bracket the lifetime.
		EngineHost.Run(60 * 2);
		Assert.False(go);
	}

	[Fact]
	public void BlobShadowFollowsItsCarFromAbove()
	{
		var m = MatchSetup.Enter(4);
		var shadow = m.Car.transform.Find("BlobShadow");
		m.Car.transform.position = new Vector3(10, 0, 5);
		EngineHost.Step();
		// One step later the shadow has the car's x and z exactly, at a fixed height above the
		// car's y of 0.
		Assert.Equal(new Vector3(10, 8.246965f, 5), shadow.position);
	}

	[Fact]
	public void DispatcherSystemHandsEventsToTheirListeners()
	{
		// The hub's statics outlive the engine reset between tests: start from no hub, as a fresh game does.
		typeof(DispatcherSystem).GetField("isCreate", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		// got records the order in which listeners run.
		var got = new List<string>();
		DispatcherSystem.AddEventListener("Coin", () => got.Add("plain"));
		DispatcherSystem.AddEventListener("Coin", (CEvent e) => got.Add("data " + e.data));
		// Both Coin listeners must run in registration order. The argument-less one adds "plain"
		// and the CEvent one adds "data 5". Other has no listeners, so it adds nothing.
		DispatcherSystem.Dispatch("Coin", "5");
		DispatcherSystem.Dispatch("Other");
		Assert.Equal(new[] { "plain", "data 5" }, got);
		// After the registrations and dispatches there must be exactly one hub object, not one per
		// call.
		Assert.Single(Object.FindObjectsOfType<DispatcherSystem>());
	}

	// ---- J42 junk quest ----

	[Fact]
	public void ShredderTurnsThePlayersCarIntoALaunchedCrate()
	{
		var m = MatchSetup.Enter(4);
		// Every button is switched on first, so the check that they are all off later proves the
		// shredder turned them off.
		foreach (var b in m.UI.btns) b.SetActive(true);
		var shredder = Object.FindObjectOfType<Shredder>();
		// Sending the player's LerpCar trigger into OnTriggerEnter simulates the player's car
		// driving into the shredder.
		shredder.SendMessage("OnTriggerEnter", m.Lerp.trigger);
		Assert.True(shredder.fatality.activeSelf);
		// Just over one second, by which time the fatality overlay must be fully filled.
		EngineHost.Run(62);
		Assert.Equal(1f, shredder.fatality.GetComponent<UITexture>().fillAmount);
		Assert.False(m.Car);
		var crate = Object.FindObjectOfType<CarBox>();
		// Exactly one of the crate's carBoxes variants is shown, and the crate belongs to the
		// local player.
		Assert.Single(crate.carBoxes, b => b.activeSelf);
		Assert.True(crate.GetComponent<PhotonView>().isMine);
		Assert.Same(crate.transform, CarCameras.instance.target);
		Assert.Equal(7f, CarCameras.instance.distance);
		Assert.All(m.UI.btns, b => Assert.False(b.activeSelf));
		// The crate is thrown upward, with a vertical speed between 400 and 600.
		Assert.InRange(crate.GetComponent<Rigidbody>().velocity.y, 400f, 600f);
		Assert.Contains(GoogleAnalyticsV3.LoggedEvents, e => e.Label == "SpawnCarBox");
		// Four seconds later the shredder and its overlay are hidden, which takes the prop off the
		// map.
		EngineHost.Run(60 * 4);
		Assert.False(shredder.gameObject.activeSelf);
		Assert.False(shredder.fatality.activeSelf);
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void CrateOfAnotherPlayerTakesItsStreamOncePerTimestampAndKeepsItsPoseOnNaN()
	{
		var m = MatchSetup.Enter(4, remotePlayers: 1);
		// The crate is owned by the remote player, so the local copy only follows that player's
		// stream.
		var crate = RemoteCopy("CarBox", m.Remotes[0]);
		// One step lets the copy start before any stream data arrives.
		EngineHost.Step();
		var view = crate.GetComponent<PhotonView>();
		PhotonServer.DeliverSerialize(view, m.Remotes[0], new Vector3(1, 2, 3), new Vector3(0, 90, 0), Vector3.up, Vector3.right);
		// A second packet delivered before the same step must not replace the first. After the
		// step the pose is still (1,2,3) with a yaw of 90.
		PhotonServer.DeliverSerialize(view, m.Remotes[0], new Vector3(9, 9, 9), Vector3.zero, Vector3.zero, Vector3.zero);
		EngineHost.Step();
		Assert.Equal(new Vector3(1, 2, 3), crate.transform.localPosition);
		Assert.Equal(90f, crate.transform.localEulerAngles.y, 3);
		// A NaN in the rotation leaves the position at (1,2,3), but the velocity in the same
		// packet (forward) still reaches the Rigidbody.
		PhotonServer.DeliverSerialize(view, m.Remotes[0], new Vector3(5, 5, 5), new Vector3(float.NaN, 0, 0), Vector3.forward, Vector3.zero);
		EngineHost.Step();
		Assert.Equal(new Vector3(1, 2, 3), crate.transform.localPosition);
		Assert.Equal(Vector3.forward, crate.GetComponent<Rigidbody>().velocity);
	}

	[Fact]
	public void BreakingBadTriggerMakesTheRvThePlayersCar()
	{
		var m = MatchSetup.Enter(4);
		var quest = JunkQuest.instance;
		quest.bbtrigger.SendMessage("OnTriggerEnter", m.Lerp.trigger);
		// Two frames give the spawner time to replace the player's car with the RV clone.
		EngineHost.Run(2);
		var rv = m.Spawner.clone;
		Assert.False(m.Car);
		Assert.StartsWith("BreakingBadRV", rv.name);
		Assert.Same(rv.transform, CarCameras.instance.target);
		Assert.Equal(1500f, rv.GetComponent<Rigidbody>().mass);
		// The RV's mobile and wheel controllers are wired to the match UI's throttle texture and
		// UI camera, as the player's own car would be.
		Assert.Same(m.UI.setTouchThrottle, rv.GetComponent<MobileArrowCarController>().throttleButton.texture);
		Assert.Same(m.UI.uiCam, rv.GetComponent<WheelCarController>().cam);
		Assert.True(quest.GetComponent<AudioSource>().isPlaying);
		Assert.True(quest.bbSpawned);
		Assert.False(quest.bbtrigger.activeSelf);
		// 20 along z reads as a speed of 50 on the spawner after one step.
		rv.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 20);
		EngineHost.Step();
		Assert.Equal(50, (int)m.Spawner.speed);
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	// ---- both quests: late joiners ----

	[Fact]
	public void MasterTellsAJoinerOnlyTheQuestStepsDone()
	{
		var m = MatchSetup.Enter(4, remotePlayers: 1);
		var joiner = m.Remotes[0];
		var xs = Xraysystem.instance;
		// Finishes the junk quest's RV step and the pit quest's cart step, but not the track or
		// Belaz steps.
		JunkQuest.instance.bbtrigger.SendMessage("OnTriggerEnter", m.Lerp.trigger);
		xs.telejka.SendMessage("OnCollisionEnter", new Collision(xs.gates.GetComponentInChildren<BoxCollider>()));
		// Clears the RPCs sent so far, so only the replies to the joiner are counted.
		PhotonServer.TakeRpcs();
		PhotonServer.DeliverRpc(JunkQuest.instance.photonView, joiner, "AskForQuest");
		PhotonServer.DeliverRpc(xs.photonView, joiner, "AskForQuest");
		EngineHost.Step();
		var answers = PhotonServer.TakeRpcs().Where(r => r.player == joiner).Select(r => r.method);
		// The joiner gets one call per finished step, in this order. CallShowTrack and
		// CallBelazSpawned are absent because those steps never happened.
		Assert.Equal(new[] { "CallBBSpawned", "CallDestroyTelejka" }, answers);
	}

	[Fact]
	public void LateJoinerAsksTheMasterAndCatchesUpOnBothQuests()
	{
		// master: false makes the local client a late joiner. Entering the match is enough for it
		// to ask.
		var m = MatchSetup.Enter(4, remotePlayers: 1, master: false);
		var xs = Xraysystem.instance;
		var asks = PhotonServer.TakeRpcs().Where(r => r.method == "AskForQuest" && r.target == PhotonTargets.MasterClient).Select(r => r.view);
		// Both quest views send AskForQuest to the master client. Ordering by viewID makes the
		// check independent of which view asks first.
		Assert.Equal(new[] { JunkQuest.instance.photonView, xs.photonView }, asks.OrderBy(v => v.viewID));
		var master = m.Remotes[0];
		PhotonServer.DeliverRpc(JunkQuest.instance.photonView, master, "CallBBSpawned");
		// The master replies with every step, and each call must put the local scene into that
		// step's state.
		foreach (var call in new[] { "CallDestroyTelejka", "CallShowTrack", "CallBelazSpawned" }) PhotonServer.DeliverRpc(xs.photonView, master, call);
		EngineHost.Step();
		Assert.False(JunkQuest.instance.bbtrigger.activeSelf);
		Assert.False(xs.telejka);
		Assert.False(xs.gates.activeSelf);
		Assert.True(xs.invisibleTrack.activeSelf);
		Assert.False(xs.artefact.activeSelf);
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	// ---- J43 pit quest ----

	[Fact]
	public void PitQuestCartThroughTheGateBoxesOnThePointsThenTheArtefactGivesTheBelaz()
	{
		var m = MatchSetup.Enter(4);
		var xs = Xraysystem.instance;
		var cart = xs.telejka.GetComponent<Telejka>();
		// The cart's collision with the gate's box collider opens the pit quest.
		cart.SendMessage("OnCollisionEnter", new Collision(xs.gates.GetComponentInChildren<BoxCollider>()));
		EngineHost.Step();
		Assert.False(xs.telejka);
		Assert.False(xs.gates.activeSelf);
		// cart still holds the component reference after its object is destroyed, and its particle
		// effect is playing.
		Assert.True(cart.particle.isPlaying);
		// Each of the three scanner boxes sits 5 units from its point, within the 20 that the
		// scanner test shows a point holds.
		for (int i = 0; i < 3; i++) xs.xrayboxes[i].transform.position = xs.xraypoints[i].transform.position + Vector3.right * 5;
		EngineHost.Run(2);
		Assert.All(xs.xrayboxes, b => Assert.True(b.green.activeSelf));
		Assert.True(xs.trackVisible);
		Assert.True(xs.invisibleTrack.activeSelf);
		Assert.False(xs.arenaLid.activeSelf);
		// With all three points green, the track appears, the lid goes and the fog density is set
		// to 0.006.
		Assert.Equal(0.006f, RenderSettings.fogDensity);
		PhotonServer.TakeRpcs();
		EngineHost.Run(60);
		// Within a second each of the three scanner boxes sends a SetPosition RPC, so other
		// players see where they stand.
		Assert.Equal(3, PhotonServer.TakeRpcs().Count(r => r.method == "SetPosition" && r.view.GetComponent<Xraybox>()));

		// Picking up the artefact spawns the Belaz in place of the player's car.
		xs.artefact.SendMessage("OnTriggerEnter", m.Lerp.trigger);
		EngineHost.Run(2);
		var belaz = m.Spawner.clone.GetComponent<BelazEngine>();
		Assert.False(m.Car);
		Assert.Same(belaz.transform, CarCameras.instance.target);
		Assert.Equal(30000f, belaz.GetComponent<Rigidbody>().mass);
		Assert.True(xs.belazSpawned);
		Assert.False(xs.artefact.activeSelf);
		// Quest analytics arrive in the order the steps were done.
		Assert.Equal(new[] { "DestroyTelejka", "ShowTrack", "SpawnBelaz" }, GoogleAnalyticsV3.LoggedEvents.Where(e => e.Category == "Quest").Select(e => e.Label));
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void CartGoesToTheCarThatHitsItAfterTheCooldownAndUnderPing500()
	{
		var m = MatchSetup.Enter(4, remotePlayers: 1, master: false);
		var cart = Xraysystem.instance.telejka.GetComponent<Telejka>();
		// A hit from the local player's car, on a client that isn't master, so the cart starts out
		// owned by someone else.
		var hit = new Collision(m.Lerp.colliders[0]);
		cart.SendMessage("OnCollisionEnter", hit);
		// A hit straight after entering doesn't take the cart, because a cooldown is still
		// running.
		Assert.False(cart.photonView.isMine);
		EngineHost.Run(60 * 4);
		// Four seconds later the cooldown is over, but a ping of 600 still refuses the transfer.
		// With a ping of 100 the cart becomes the local player's.
		PhotonServer.SetPing(600);
		cart.SendMessage("OnCollisionEnter", hit);
		Assert.False(cart.photonView.isMine);
		PhotonServer.SetPing(100);
		cart.SendMessage("OnCollisionEnter", hit);
		Assert.True(cart.photonView.isMine);
		PhotonServer.TakeRpcs();
		EngineHost.Run(60);
		// Once owned, the cart streams its position to the others by RPC within a second.
		Assert.Contains(PhotonServer.TakeRpcs(), r => r.view == cart.photonView && r.method == "SetPosition" && r.target == PhotonTargets.Others);
	}

	[Fact]
	public void ScannerBoxHoldsAPointWithin20AndBeepsLouderCloser()
	{
		MatchSetup.Enter(4);
		var box = Xraysystem.instance.xrayboxes[0];
		var point = Xraysystem.instance.xraypoints[0];
		var beep = box.GetComponent<AudioSource>();
		// At moves the box along x relative to its point and steps once, so each check sees the
		// scanner's reaction.
		void At(float dx) { box.transform.position = point.transform.position + new Vector3(dx, 0, 0); EngineHost.Step(); }
		// At 50 units the box beeps at volume 0.75, but the point stays off.
		At(-50);
		Assert.True(beep.isPlaying);
		Assert.Equal(0.75f, beep.volume, 3);
		Assert.False(point.isOn);
		// At 10 units the point claims the box and the box turns green.
		At(-10);
		Assert.Same(box, point.xraybox);
		Assert.True(box.green.activeSelf);
		// At 25 units, beyond 20, the point lets go and the box turns red.
		At(-25);
		Assert.False(point.isOn);
		Assert.True(box.red.activeSelf);
		// At 300 units the box is out of beeping range.
		At(-300);
		Assert.False(beep.isPlaying);
	}

	[Fact]
	public void BelazDrivesByTheKeysAndItsCopyFollowsTheStream()
	{
		var m = MatchSetup.Enter(4, remotePlayers: 1);
		Xraysystem.instance.SpawnBelaz();
		EngineHost.Step();
		var belaz = m.Spawner.clone.GetComponent<BelazEngine>();
		Input.SetKey(KeyCode.UpArrow, true);
		Input.SetKey(KeyCode.RightArrow, true);
		// Up and right together: full throttle, 30000 motor torque on the rear-left wheel, and a 5
		// degree steer on both front wheels.
		EngineHost.Run(2);
		Assert.Equal(1f, belaz.throttleInput);
		Assert.Equal(30000f, belaz.rlWheelCollider.motorTorque);
		Assert.Equal(5f, belaz.flWheelCollider.steerAngle);
		Assert.Equal(5f, belaz.frWheelCollider.steerAngle);
		Input.SetKey(KeyCode.UpArrow, false);
		// With up released and space held, the handbrake puts 15000 brake torque on the rear
		// wheels.
		Input.SetKey(KeyCode.Space, true);
		EngineHost.Run(2);
		Assert.Equal(15000f, belaz.rr2WheelCollider.brakeTorque);

		// A Belaz owned by the remote player, driven only by what arrives in its stream.
		var copy = RemoteCopy("Belaz", m.Remotes[0]).GetComponent<BelazEngine>();
		EngineHost.Step();
		// The stream carries position, rotation, velocity, four input floats and a final vector.
		// The copy takes its pose and a steer input of -1 from it.
		PhotonServer.DeliverSerialize(copy.photonView, m.Remotes[0], new Vector3(1, 2, 3), Vector3.zero, new Vector3(0, 0, 4), 0f, 1f, -1f, 0f, Vector3.zero);
		EngineHost.Step();
		Assert.Equal(new Vector3(1, 2, 3), copy.transform.localPosition);
		Assert.Equal(-1f, copy.steerInput);
		// The copy's brake torque of 15000 comes from the streamed inputs, not from local keys.
		Assert.Equal(15000f, copy.rlWheelCollider.brakeTorque);
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void BelazReversesOnTheBrakeOnlyFromRestAndThenBrakesOnTheThrottle()
	{
		var m = MatchSetup.Enter(4);
		Xraysystem.instance.SpawnBelaz();
		EngineHost.Step();
		var belaz = m.Spawner.clone.GetComponent<BelazEngine>();
		var body = belaz.GetComponent<Rigidbody>();
		// Rolling forward at 5 with down held, the truck keeps direction 1 and brakes with 15000.
		body.velocity = new Vector3(0, 0, 5);
		Input.SetKey(KeyCode.DownArrow, true);
		EngineHost.Run(2);
		Assert.Equal(1, belaz.direction);
		Assert.Equal(15000f, belaz.rlWheelCollider.brakeTorque);
		// Only from rest does down switch direction to -1 and drive in reverse. The reverse torque
		// is -22500, against 30000 forward.
		body.velocity = Vector3.zero;
		EngineHost.Step();
		Assert.Equal(-1, belaz.direction);
		Assert.Equal(-22500f, belaz.rr2WheelCollider.motorTorque);
		Input.SetKey(KeyCode.DownArrow, false);
		Input.SetKey(KeyCode.UpArrow, true);
		// Rolling backward with up held, direction stays -1. Up now brakes with 15000 and gives no
		// motor torque.
		body.velocity = new Vector3(0, 0, -3);
		EngineHost.Run(2);
		Assert.Equal(-1, belaz.direction);
		Assert.Equal(15000f, belaz.rlWheelCollider.brakeTorque);
		Assert.Equal(0f, belaz.rlWheelCollider.motorTorque);
	}

	// A prefab's copy as another player's PhotonNetwork.Instantiate brings it here.
	static GameObject RemoteCopy(string prefab, PhotonPlayer owner)
	{
		var clone = (GameObject)Object.Instantiate(Resources.Load<GameObject>(prefab), Vector3.zero, Quaternion.identity);
		var view = clone.GetComponent<PhotonView>();
		// Photon gives each player a block of MAX_VIEW_IDS view IDs starting at ID * MAX_VIEW_IDS,
		// so this ID falls in the owner's block. ownerId makes isMine false on the local client.
		view.viewID = owner.ID * PhotonView.MAX_VIEW_IDS + 900;
		view.ownerId = owner.ID;
		return clone;
	}

	// ---- J44 map props ----

	[Fact]
	public void DartsFireTheCatapultOnceUntilItResetsFiveSecondsLater()
	{
		var m = MatchSetup.Enter(4);
		var darts = Object.FindObjectOfType<DartsTrigger>();
		var catapult = darts.catapult;
		var arm = catapult.GetComponent<Rigidbody>();
		// The player's trigger on the dartboard launches the catapult. It plays its sound and
		// swings at -3 around x.
		darts.SendMessage("OnTriggerEnter", m.Lerp.trigger);
		EngineHost.Step();
		Assert.True(catapult.GetComponent<AudioSource>().isPlaying);
		Assert.Equal(new Vector3(-3, 0, 0), arm.angularVelocity);
		// At 290 degrees of pitch the arm stops.
		catapult.transform.rotation = Quaternion.Euler(290, 0, 0);
		EngineHost.Step();
		Assert.Equal(Vector3.zero, arm.angularVelocity);
		// Raising strength to 5 and triggering again doesn't relaunch. After a step at 340 degrees
		// the arm still turns at -3, not -5.
		darts.strength = 5;
		darts.SendMessage("OnTriggerEnter", m.Lerp.trigger);
		catapult.transform.rotation = Quaternion.Euler(340, 0, 0);
		EngineHost.Step();
		Assert.Equal(new Vector3(-3, 0, 0), arm.angularVelocity);
		// Five seconds later the catapult has settled at 350 degrees and is no longer moving.
		EngineHost.Run(60 * 5);
		Assert.False(catapult.isMoving);
		Assert.Equal(350f, catapult.transform.eulerAngles.x, 2);
		// A trigger after the reset fires again, now at the new strength of 5.
		darts.SendMessage("OnTriggerEnter", m.Lerp.trigger);
		EngineHost.Step();
		Assert.Equal(new Vector3(-5, 0, 0), arm.angularVelocity);
	}

	[Fact]
	public void CraneAndTrainSendTheMastersClockAndFollowItElsewhere()
	{
		var m = MatchSetup.Enter(4, remotePlayers: 1);
		var master = m.Remotes[0];
		var crane = Object.FindObjectOfType<Crane>();
		var animator = crane.GetComponent<Animator>();
		var train = Object.FindObjectOfType<Train>();
		// Over five seconds, with the local client as master, the crane sends its animation time
		// and the train its position to the others.
		EngineHost.Run(60 * 5);
		var sent = PhotonServer.TakeRpcs();
		Assert.Contains(sent, r => r.view == crane.photonView && r.method == "SetAnimation" && r.target == PhotonTargets.Others);
		Assert.Contains(sent, r => r.view == train.photonView && r.method == "SetPosition" && r.target == PhotonTargets.Others);

		// An incoming time of 0.5 is applied to the animator.
		PhotonServer.DeliverRpc(crane.photonView, master, "SetAnimation", 0.5f);
		EngineHost.Step();
		Assert.Equal(0.5f, animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
		// 0.504 is only 0.004 away from the current time, so the crane ignores it and stays at
		// 0.5.
		PhotonServer.DeliverRpc(crane.photonView, master, "SetAnimation", 0.504f);
		EngineHost.Step();
		Assert.Equal(0.5f, animator.GetCurrentAnimatorStateInfo(0).normalizedTime);

		// A position of 0 snaps the train to x 0.
		PhotonServer.DeliverRpc(train.photonView, master, "SetPosition", 0f);
		EngineHost.Step();
		Assert.Equal(new Vector3(0, 100, -192), train.transform.position);
		// A master 2 units ahead makes the train run at 22 instead of 20 while it closes the gap.
		// Just over a second later it is back at 20.
		PhotonServer.DeliverRpc(train.photonView, master, "SetPosition", 2f);
		EngineHost.Step();
		Assert.Equal(22f, train.GetComponent<Rigidbody>().velocity.x);
		EngineHost.Run(61);
		Assert.Equal(20f, train.GetComponent<Rigidbody>().velocity.x);
		// Passing x 500 wraps the train back to -450.
		train.transform.position = new Vector3(501, 100, -192);
		EngineHost.Step();
		Assert.Equal(new Vector3(-450, 100, -192), train.transform.position);
		// A master that has wrapped first leaves the train far ahead of it: that gap snaps too.
		train.transform.position = new Vector3(499, 100, -192);
		PhotonServer.DeliverRpc(train.photonView, master, "SetPosition", -449f);
		EngineHost.Step();
		Assert.Equal(new Vector3(-449, 100, -192), train.transform.position);
	}

	[Fact]
	public void MagnetPullsTheCarByInverseSquareOnlyWhileOnAndInReach()
	{
		var m = MatchSetup.Enter(4);
		var magnet = Object.FindObjectOfType<Magnet>();
		var body = m.Car.GetComponent<Rigidbody>();
		m.Car.transform.position = magnet.transform.position + new Vector3(2, 0, 0);
		EngineHost.Step();
		Assert.Equal(Vector3.zero, body.velocity);
		magnet.active = true;
		EngineHost.Step();
		Assert.Equal(-400000f / 4 / body.mass, body.velocity.x, 3);
		body.velocity = Vector3.zero;
		m.Car.transform.position = magnet.transform.position + new Vector3(9, 0, 0);
		EngineHost.Step();
		Assert.Equal(Vector3.zero, body.velocity);
	}

	[Fact]
	public void ImpulseBallScalesTheHitAndTheToiletFlushesOnceForTheOwnCar()
	{
		var m = MatchSetup.Enter(4, remotePlayers: 1);
		var hit = new Collision(m.Lerp.colliders[0]);
		m.Car.GetComponent<Rigidbody>().velocity = new Vector3(10, 2, -5);
		var ball = Object.FindObjectOfType<AddImpulse>();
		ball.SendMessage("OnCollisionEnter", hit);
		Assert.Equal(new Vector3(20, 2, -10) / 100, ball.GetComponent<Rigidbody>().velocity);
		var toilet = Object.FindObjectOfType<ToiletSound>();
		var flush = toilet.GetComponent<AudioSource>();
		toilet.SendMessage("OnCollisionEnter", new Collision(MatchSetup.RemoteCar(m.Remotes[0]).colliders[0]));
		Assert.False(flush.isPlaying);
		toilet.SendMessage("OnCollisionEnter", hit);
		Assert.True(flush.isPlaying);
		flush.Stop();
		toilet.SendMessage("OnCollisionEnter", hit);
		Assert.False(flush.isPlaying);
	}

	[Fact]
	public void PistonTracksItsRodAndTheRoadTerrainGetsTheGroundsSplatOnEvenLayers()
	{
		MatchSetup.Enter(4);
		var piston = Object.FindObjectOfType<PistonLookAt>();
		piston.target.position = piston.transform.position + new Vector3(0, 0, 10);
		EngineHost.Step();
		Assert.True((piston.transform.forward - Vector3.forward).magnitude < 1e-4f);
		var grap = Object.FindObjectOfType<Grap>();
		var ground = grap.ter.terrainData.GetAlphamaps(0, 0, 4, 4);
		var road = grap.myTer.terrainData.GetAlphamaps(0, 0, 4, 4);
		Assert.Equal(ground[1, 3, 0], road[1, 3, 0]);
		Assert.Equal(0f, road[1, 3, 1]);
		Assert.Equal(ground[1, 3, 1], road[1, 3, 2]);
		Assert.NotEqual(0f, road[1, 3, 2]);
	}

	[Fact]
	public void TreeLightsOneGroupAtATimeAndTwiceAsFastAfterFiveSeconds()
	{
		var tree = new GameObject("Tree").AddComponent<TreeBlink>();
		var groups = new LensFlare[4][];
		for (int g = 0; g < 4; g++) groups[g] = new[] { new GameObject("Flare" + g).AddComponent<LensFlare>() };
		(tree.flares1, tree.flares2, tree.flares3, tree.flares4) = (groups[0], groups[1], groups[2], groups[3]);
		int Lit() => System.Array.FindIndex(groups, f => f[0].enabled);
		// Step runs a number of frames, checks that exactly one group is lit, and returns that
		// group's index.
		int Step(int frames) { EngineHost.Run(frames); Assert.Single(groups, f => f[0].enabled); return Lit(); }
		// Cumulative frames: group 0 after 1, group 1 after 46, group 2 after 310 (past five
		// seconds), then group 3 only 15 frames later.
		Assert.Equal(0, Step(1));
		Assert.Equal(1, Step(45));
		Assert.Equal(2, Step(264));
		Assert.Equal(3, Step(15));
	}

	[Fact]
	public void SputnikGivesTheFirstCarSkin12AndKeepsItOnceThePurchaseGoesThrough()
	{
		// The skin is the title's, in the catalog the Garage's car shop seeds.
		Scenes.Install();
		UnityEngine.SceneManagement.SceneManager.LoadScene("Garage");
		var m = MatchSetup.Enter(4);
		var sputnik = Object.FindObjectOfType<SputnikCollider>();
		var hit = new Collision(m.Lerp.colliders[0]);
		// With PlayFab unavailable, the hit still shows skin 12 on the car, but the skin isn't
		// stored as owned.
		PlayFabTitle.Outage = PlayFabErrorCode.ServiceUnavailable;
		sputnik.SendMessage("OnCollisionEnter", hit);
		EngineHost.Step();
		Assert.Equal(12, m.Car.GetComponent<CarSkin>().selectedSkin);
		Assert.False(ObscuredPrefs.GetBool("vaz2106skin12"));
		// Once the service is back, a second hit completes the purchase. The skin is saved in
		// ObscuredPrefs and appears in the player's PlayFab inventory.
		PlayFabTitle.Outage = null;
		sputnik.SendMessage("OnCollisionEnter", hit);
		EngineHost.Step();
		Assert.True(ObscuredPrefs.GetBool("vaz2106skin12"));
		Assert.Contains(PlayFabTitle.Find(m.PlayFabId).Inventory, i => i.ItemId == "vaz2106skin12");
	}

	// ---- J45 music ----

	[Fact]
	public void MusicFadesInWithSpeedTakesTheNextTrackAndFadesOutAfterStopping()
	{
		var m = MatchSetup.Enter(4);
		var music = Object.FindObjectOfType<MusicRandom>();
		var source = music.GetComponent<AudioSource>();
		// Music is silent until the car moves.
		Assert.False(source.isPlaying);
		var body = m.Car.GetComponent<Rigidbody>();
		body.velocity = new Vector3(0, 0, 10);
		// Seven seconds and one frame at speed 10 faded the music in to 0.55.
		EngineHost.Run(60 * 7 + 1);
		Assert.True(source.isPlaying);
		Assert.Equal(0.55f, source.volume, 2);
		int now = System.Array.IndexOf(music.tracks, source.clip);
		// When a track ends, the next step starts the following one, wrapping over the three
		// tracks.
		source.Stop();
		EngineHost.Step();
		Assert.True(source.isPlaying);
		Assert.Same(music.tracks[(now + 1) % 3], source.clip);
		body.velocity = Vector3.zero;
		// After stopping, the volume holds at 0.55 for ten seconds, then fades to 0 over the next
		// seven.
		EngineHost.Run(60 * 10);
		Assert.Equal(0.55f, source.volume, 2);
		EngineHost.Run(60 * 7 + 1);
		Assert.Equal(0f, source.volume, 2);
	}

	[Fact]
	public void MusicCanStartOnAnyTrackIncludingTheLast()
	{
		new GameObject("CarManager");
		var tracks = new[] { new AudioClip { name = "A" }, new AudioClip { name = "B" } };
		// Twelve players, each with two tracks and its own random start. With a uniform pick, the
		// chance that none starts on the last track is 1 in 4096.
		var sources = Enumerable.Range(0, 12).Select(i =>
		{
			var go = new GameObject("Music" + i);
			go.AddComponent<MusicRandom>().tracks = tracks;
			return go.AddComponent<AudioSource>();
		}).ToList();
		EngineHost.Step();
		Assert.Contains(sources, s => s.clip == tracks[1]);
	}

	// ---- J45 debug cameras ----

	[Fact]
	public void CameraControllerShowsOnlyTheCameraOfTheKeyHeld()
	{
		MatchSetup.Enter(4);
		var cams = Object.FindObjectOfType<CameraController>().cameras;
		// At start only the first camera, Main Camera, is on.
		Assert.Equal(new[] { true, false, false }, cams.Select(c => c.enabled));
		Assert.Equal("Main Camera", cams[0].name);
		Hold(KeyCode.Keypad3);
		Assert.Equal(new[] { false, false, true }, cams.Select(c => c.enabled));
		// Keypad5 has no camera among the three, so the view from Keypad3 stays.
		Hold(KeyCode.Keypad5);
		Assert.Equal(new[] { false, false, true }, cams.Select(c => c.enabled));
		// Keypad0 switches every camera off.
		Hold(KeyCode.Keypad0);
		Assert.DoesNotContain(true, cams.Select(c => c.enabled));
	}

	[Fact]
	public void CinematicCameraTurnsToThePlayersCarAndDrivesToItsMarkOnKeypadPlus()
	{
		var m = MatchSetup.Enter(4);
		var cinematic = Object.FindObjectOfType<CameraLookAtCinematic>();
		var cam = cinematic.transform;
		// The cinematic camera targets the player's car on its own.
		Assert.Same(m.Car.transform, cinematic.target);
		cam.rotation = Quaternion.identity;
		m.Car.transform.position = cam.position + new Vector3(10, 0, 0);
		var start = cam.position;
		EngineHost.Step();
		// A tenth of the way to the 90 degree bearing of the target each frame (rotationDamping 3 * 2 * 1/60).
		Assert.Equal(9f, cam.eulerAngles.y, 3);
		// Without the key held, the camera only turns and doesn't move.
		Assert.Equal(start, cam.position);
		Hold(KeyCode.KeypadPlus);
		EngineHost.Run(59);
		// speed 0.2: a fifth of the way after one second.
		Assert.Equal(Vector3.Lerp(start, cinematic.targetPos.position, 0.2f).z, cam.position.z, 3);
	}

	[Fact]
	public void CinematicCameraTurnsTheShortWayAcrossNorth()
	{
		var m = MatchSetup.Enter(4);
		var cam = Object.FindObjectOfType<CameraLookAtCinematic>().transform;
		cam.rotation = Quaternion.Euler(0, 350, 0);
		m.Car.transform.position = cam.position + Quaternion.Euler(0, 10, 0) * Vector3.forward * 50;
		EngineHost.Step();
		// From 350 toward a bearing of 10, the short way is +20 across north. A tenth of that is
		// 2, giving 352 rather than a turn back through 180.
		Assert.Equal(352f, cam.eulerAngles.y, 3);
	}

	static void Hold(KeyCode key)
	{
		// Held for exactly one step and then released, so each press is seen once.
		Input.SetKey(key, true);
		EngineHost.Step();
		Input.SetKey(key, false);
	}

	// ---- J46 offline checkpoint level ----

	[Fact]
	public void OfflineLevelMovesTheCheckpointAndCountsPointsAndTime()
	{
		var level = OfflineLevel(Menu.Level.Type.time, out var car, out var body);
		// A time-type level starts at 0 of 5 points with the checkpoint on the second spawn, the
		// waypoint shown and both car controllers started.
		Assert.Equal("GamePoints 0 / 5", level.myLabels[1].text);
		Assert.Equal(level.spawns[1].transform.position, level.point.transform.position);
		Assert.True(level.waypoint.activeSelf);
		Assert.True(car.GetComponent<MobileArrowCarController>().gameStarted);
		Assert.True(car.GetComponent<PhotonCarConroller>().gameStarted);
		// One second of play shows as 0:01.
		EngineHost.Run(60);
		Assert.Equal("GameTime 0:01", level.myLabels[0].text);

		// The player's carBody collider entering the level trigger scores a point and moves the
		// checkpoint to the next spawn.
		level.SendMessage("OnTriggerEnter", body);
		Assert.Equal("GamePoints 1 / 5", level.myLabels[1].text);
		Assert.Equal(level.spawns[2].transform.position, level.point.transform.position);
		// With three spawns the checkpoint wraps from the third back to the first.
		level.SendMessage("OnTriggerEnter", body);
		Assert.Equal(level.spawns[0].transform.position, level.point.transform.position);
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void OfflineCountdownGainsLessTimeAtEachPointAndDriftRunStopsAtItsTime()
	{
		// driftTimeToGo sets the starting time of the countdown.
		OfflineView.driftTimeToGo = 30;
		var level = OfflineLevel(Menu.Level.Type.countDown, out _, out var body);
		Assert.Equal("GamePoints 0", level.myLabels[1].text);
		level.SendMessage("OnTriggerEnter", body);
		level.SendMessage("OnTriggerEnter", body);
		// One frame from the helper's step took 1/60 off the 30. The first point added 10 and the
		// second 9.5, so each point gains less.
		Assert.Equal(30 - 1 / 60f + 10 + 9.5f, (float)level.myTimer, 3);

		// A fresh engine, so the drift level starts with nothing left over from the countdown run.
		EngineHost.Reset();
		OfflineView.driftTimeToGo = 2;
		level = OfflineLevel(Menu.Level.Type.drift, out _, out _);
		Assert.True(level.skdm.canDrift);
		// After three seconds a two-second drift run has stopped at 2 with the label at 0:00,
		// instead of running on.
		EngineHost.Run(60 * 3);
		Assert.Equal(2f, (float)level.myTimer, 1);
		Assert.Equal("GameTime 0:00", level.myLabels[0].text);
	}

	// The level's room (offline, "type" set) and objects; the car's scripts stay idle (LerpCar disabled), its body
	// is the player's own trigger.
	static OfflineView OfflineLevel(Menu.Level.Type type, out GameObject car, out Collider body)
	{
		// Offline mode lets CreateRoom join a local room at once. Its type property tells the
		// level which rules to use.
		PhotonNetwork.offlineMode = true;
		PhotonNetwork.CreateRoom("offline", new RoomOptions { customRoomProperties = new Hashtable { { "type", (int)type } } }, null);
		EngineHost.Step();
		car = new GameObject("Car");
		car.AddComponent<PhotonView>();
		car.AddComponent<Drivetrain>();
		car.AddComponent<MobileArrowCarController>();
		car.AddComponent<MobileCarController>();
		car.AddComponent<WheelCarController>();
		car.AddComponent<PhotonCarConroller>();
		var lerp = car.AddComponent<LerpCar>();
		// LerpCar stays disabled so the car's own scripts don't move or sync it during the test.
		lerp.enabled = false;
		var bodyObject = new GameObject("body");
		// The level recognises the player's body by this tag.
		bodyObject.tag = "carBody";
		bodyObject.transform.SetParent(car.transform, false);
		body = bodyObject.AddComponent<BoxCollider>();

		var go = new GameObject("OfflineView");
		// The level object stays inactive while its fields are filled, so its scripts find them
		// set when it is activated.
		go.SetActive(false);
		go.AddComponent<PhotonView>();
		var level = go.AddComponent<OfflineView>();
		level.myLabels = new[] { new GameObject("Time").AddComponent<UILabel>(), new GameObject("Points").AddComponent<UILabel>() };
		level.spawns = Enumerable.Range(0, 3).Select(i => new GameObject("Spawn" + i)).ToArray();
		for (int i = 0; i < 3; i++) level.spawns[i].transform.position = new Vector3(0, 0, 100 * i);
		level.point = new GameObject("Point");
		level.waypoint = new GameObject("Waypoint");
		// The waypoint starts hidden, so the check that it is active shows the level turned it on.
		level.waypoint.SetActive(false);
		level.skdm = new GameObject("Skidmarks").AddComponent<Skidmarks>();
		level.myCar = lerp;
		go.SetActive(true);
		// One step lets the level start, so the labels and checkpoint are in place when it is
		// returned.
		EngineHost.Step();
		return level;
	}
}
