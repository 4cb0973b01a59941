/*
 * Exercises the game's free-play modes: carnage (mode 7), free ride (mode 4) and cops and bandits
 * (mode 5), each entered through MatchSetup. Each test reaches the game in two ways: it delivers
 * remote players' RPCs through the fake PhotonServer, or it sends Unity messages such as
 * OnTriggerEnter and OnCollisionEnter straight to scene objects. It then advances frames with
 * EngineHost.Run or Step. Assertions read the car's HP (currentPathObj), HUD labels and fills,
 * sounds and particles, the RPCs drained from PhotonServer.TakeRpcs, PlayFab cloud calls and
 * ObscuredPrefs. The Carnage and Chase helpers build the two-car matches most tests start from.
 * Later pushes the clock ahead before carnage so its time-since-last-event checks do not begin at
 * zero.
 */
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using ExitGames.Client.Photon;
using PlayFab;
using UnityEngine;
using Xunit;

// J36 carnage (CarnageView, Weapon, ColliderRocket, Damager), J37 free ride coins and chat (FreeplayView mode 4,
// PhotonChat), J38 cops and bandits (FreeplayView mode 5, ColliderChase, PlayerSpikesBlock, Spikes, Block).
public class FreeModesTests : GameTest, System.IDisposable
{
	/// <summary>
	/// xUnit disposes each test class instance after its test, so an exception thrown by any game
	/// script fails the test here even when every assert in it passed.
	/// </summary>
	public void Dispose() => Assert.Empty(EngineHost.ScriptExceptions);

	// ---- J36 carnage ----

	[Fact]
	public void CarnageMinigunSpinsUpShootsOverheatsAndRemoteHitsCostHp()
	{
		// The enemy car is only needed for the remote half of the test, where a remote press must
		// reach the enemy's own Weapon.
		var m = Carnage(out var enemy);
		var gun = m.Lerp.minigun.GetComponent<Weapon>();
		EventDelegate.Execute(m.UI.minigun.GetComponent<UIButton>().onPressDown);
		// Pressing sends MinigunPress to the others with true as its first argument; taking the
		// queue here also leaves later checks with only newer RPCs.
		Assert.Contains(PhotonServer.TakeRpcs(), r => r.method == "MinigunPress" && (bool)r.args[0]);
		// After 120 frames of holding, the shooting loop sounds and 3 to 5 trace particles show a
		// few shots have gone out.
		EngineHost.Run(60 * 2);
		Assert.True(gun.soundMinigunShoot.isPlaying);
		Assert.InRange(gun.traceParticle.particleCount, 3, 5);
		// By 540 frames in total the heat sound plays; from then on the trace count read below
		// must not change over 60 more frames, so an overheated gun stops firing.
		EngineHost.Run(60 * 7);
		Assert.True(gun.soundMinigunHeat.isPlaying);
		int shots = gun.traceParticle.particleCount;
		EngineHost.Run(60);
		Assert.Equal(shots, gun.traceParticle.particleCount);
		EventDelegate.Execute(m.UI.minigun.GetComponent<UIButton>().onPressUp);
		// The heat bar is read right after release; 60 frames later its fill must be lower, so it
		// only cools once the button is up.
		float hot = m.UI.minigunFill.fillAmount;
		EngineHost.Run(60);
		Assert.True(m.UI.minigunFill.fillAmount < hot);

		// A remote press arrives on CarnageView's view but must set pressed on the remote car's
		// Weapon, while MakeMinigunDamage arrives on the own car's view.
		PhotonServer.DeliverRpc(CarnageView.instance.photonView, m.Remotes[0], "MinigunPress", true);
		PhotonServer.DeliverRpc(m.Lerp.photonView, m.Remotes[0], "MakeMinigunDamage", new Vector3(0.5f, 0, 0));
		EngineHost.Step();
		Assert.True(enemy.minigun.GetComponent<Weapon>().pressed);
		// One remote hit costs 5 HP (100 to 95), makes the shooter lastDamage, shows 6 spark
		// particles and sends AddPoints of 5 back to that shooter.
		Assert.Equal(95, m.Lerp.currentPathObj);
		Assert.Same(m.Remotes[0], CarnageView.instance.lastDamage);
		Assert.Equal(6, m.Lerp.bulletSparks.GetComponent<ParticleSystem>().particleCount);
		AssertPoints(m.Remotes[0], 5);
	}

	[Fact]
	public void CarnageRocketCoolsDownFliesExplodesMinesAndHurtsInItsRadius()
	{
		var m = Carnage(out var enemy);
		var view = CarnageView.instance;
		var launcher = m.Lerp.rocket.GetComponent<Weapon>();
		// The first tap falls inside the start cooldown and launches nothing: the rocket's moving
		// part still has no Rigidbody.
		Tap(m.UI.rocket);
		Assert.Null(launcher.movingPart.GetComponent<Rigidbody>());
		// After 602 frames the ready indicator and the cooldown sound are on; the second tap hides
		// the indicator and launches at 50 m/s with collider, flame and launch sound active.
		EngineHost.Run(60 * 10 + 2);
		Assert.True(m.UI.rocketActive.activeSelf && view.rocketCooldownSound.isPlaying);
		Tap(m.UI.rocket);
		Assert.False(m.UI.rocketActive.activeSelf);
		Assert.Equal(50f, launcher.movingPart.GetComponent<Rigidbody>().velocity.magnitude, 3);
		Assert.True(launcher.rocketCol.enabled && launcher.flameParticle.isPlaying && launcher.soundLaunch.isPlaying);

		// The rocket is moved onto the enemy, which stands 3 m from a mine, and triggered by the
		// enemy's collider; 20 frames later that mine is gone and the rocket is back at its rest
		// position without a Rigidbody.
		var mine = view.mines[0];
		enemy.transform.position = mine.transform.position + Vector3.right * 3;
		launcher.movingPart.transform.position = enemy.transform.position;
		launcher.movingPart.SendMessage("OnTriggerEnter", enemy.colliders[0]);
		EngineHost.Run(20);
		Assert.False(mine);
		Assert.Null(launcher.movingPart.GetComponent<Rigidbody>());
		Assert.Equal(launcher.position, launcher.movingPart.transform.localPosition);
		// The own car, left 30 m behind, keeps 100 HP, so its own blast did not reach it.
		Assert.Equal(100, m.Lerp.currentPathObj);

		// The enemy's rocket bursts 2.3 m from the own car: ceil(8 - 2.3) * 3 = 18 HP, and 18 points to the shooter.
		PhotonServer.DeliverRpc(view.photonView, m.Remotes[0], "Rocket", Vector3.zero);
		EngineHost.Step();
		// The Rocket RPC launched the enemy's rocket, which the Rigidbody now on its moving part
		// confirms.
		var enemyRocket = enemy.rocket.GetComponent<Weapon>().movingPart;
		Assert.NotNull(enemyRocket.GetComponent<Rigidbody>());
		enemyRocket.transform.position = m.Car.transform.position + new Vector3(2.3f, 0, 0);
		// Only the burst distance of 2.3 m matters here, since the rocket is placed relative to
		// the own car's position.
		enemyRocket.SendMessage("OnTriggerEnter", m.Lerp.trigger);
		Assert.Equal(82, m.Lerp.currentPathObj);
		Assert.Same(m.Remotes[0], view.lastDamage);
		AssertPoints(m.Remotes[0], 18);
	}

	[Fact]
	public void CarnageMineBarrelSawAndFlameHurtTheOwnCar()
	{
		var m = Carnage(out _);
		var view = CarnageView.instance;
		// Driving 1 m from a mine costs 12 HP (100 to 88) and throws the car above 10 m/s; nobody
		// is credited, so lastDamage stays null.
		var mine = view.mines[1];
		m.Car.transform.position = mine.transform.position + Vector3.right;
		mine.SendMessage("OnTriggerEnter", m.Lerp.trigger);
		EngineHost.Run(15);
		Assert.False(mine);
		Assert.Equal(100 - 12, m.Lerp.currentPathObj);
		Assert.Null(view.lastDamage);
		Assert.True(m.Car.GetComponent<Rigidbody>().velocity.magnitude > 10);

		// With the own car 2 m away, a barrel that a remote player destroys via DestroyDamager
		// costs 15 HP (88 to 73). That player becomes lastDamage and is sent 15 points.
		var barrel = view.barrels[0];
		m.Car.transform.position = barrel.transform.position + Vector3.right * 2;
		PhotonServer.DeliverRpc(view.photonView, m.Remotes[0], "DestroyDamager", barrel.GetComponent<Damager>().damagerId);
		EngineHost.Run(2);
		Assert.False(barrel);
		Assert.Equal(88 - 15, m.Lerp.currentPathObj);
		Assert.Same(m.Remotes[0], view.lastDamage);
		AssertPoints(m.Remotes[0], 15);

		// A saw collision costs 8 HP (73 to 65) and credits no one.
		view.saw.SendMessage("OnCollisionEnter", new Collision(m.Lerp.colliders[0]));
		Assert.Equal(73 - 8, m.Lerp.currentPathObj);
		Assert.Null(view.lastDamage);

		// A single flame contact sets the car burning: fire particles play after 60 frames and
		// stop by 240, having taken 13 or 14 HP in all, so the damage comes over time.
		view.flame.GetComponentInChildren<Damager>().SendMessage("OnTriggerStay", m.Lerp.trigger);
		EngineHost.Run(60);
		Assert.True(m.Lerp.carOnFire.GetComponent<ParticleSystem>().isPlaying);
		EngineHost.Run(60 * 3);
		Assert.False(m.Lerp.carOnFire.GetComponent<ParticleSystem>().isPlaying);
		Assert.InRange(m.Lerp.currentPathObj, 65 - 14, 65 - 13);
	}

	[Fact]
	public void CarnageFragScoresSuicideCostsAndTheWreckRespawnsAsAGhost()
	{
		var m = Carnage(out var enemy);
		var view = CarnageView.instance;
		// A remote Destroyed naming the local player is a frag for it. The remote car turns ghost
		// with its trigger on layer 19, the local score becomes 100, the frag sound plays and an
		// enemyFrag object appears.
		PhotonServer.DeliverRpc(view.photonView, m.Remotes[0], "Destroyed", PhotonNetwork.player);
		EngineHost.Step();
		Assert.True(enemy.isGhost);
		Assert.Equal(19, enemy.trigger.gameObject.layer);
		Assert.Equal(100, PhotonNetwork.player.GetScore());
		Assert.True(view.playerFragSound.isPlaying);
		Assert.NotNull(GameObject.Find("enemyFrag"));

		// Thirteen saw hits at 8 HP take 104 from 100 (twelve would leave 4), so the own car is
		// wrecked with no damager to credit; this suicide costs 50 points (100 to 50).
		for (int i = 0; i < 13; i++) view.saw.SendMessage("OnCollisionEnter", new Collision(m.Lerp.colliders[0]));
		EngineHost.Step();
		Assert.True(m.Lerp.isGhost);
		Assert.Equal(100 - 50, PhotonNetwork.player.GetScore());
		// The wreck is restored to 100 HP at the first arena respawn point raised 0.1 m, with the
		// controller stopped.
		Assert.Equal(100, m.Lerp.currentPathObj);
		Assert.Equal(m.Spawner.respawnPositionArena[0].transform.position + new Vector3(0, 0.1f, 0), m.Car.transform.position);
		Assert.False(m.Car.GetComponent<MobileArrowCarController>().gameStarted);
		// The controller restarts by 125 frames while the car is still a ghost. The ghost state
		// ends by 605 frames and puts the trigger back on layer 17.
		EngineHost.Run(60 * 2 + 5);
		Assert.True(m.Car.GetComponent<MobileArrowCarController>().gameStarted);
		Assert.True(m.Lerp.isGhost);
		EngineHost.Run(60 * 8);
		Assert.False(m.Lerp.isGhost);
		Assert.Equal(17, m.Lerp.trigger.gameObject.layer);
	}

	[Fact]
	public void CarnageEndsAfterFiveMinutesWithPlaceScoresAndPrize()
	{
		// Carnage is not used here because this match needs three remotes, so the clock is moved
		// forward directly.
		Later();
		var m = MatchSetup.Enter(7, remotePlayers: 3);
		// Only the first remote gets a score (300) and a car; the others only count toward the
		// player total.
		m.Remotes[0].SetScore(300);
		MatchSetup.RemoteCar(m.Remotes[0], 2, new Vector3(0, 0, 130));
		// The own score is set after the first 605 frames; then 610 steps of 0.5 carry the match
		// past its five-minute end.
		EngineHost.Run(60 * 10 + 5);
		PhotonNetwork.player.SetScore(120);
		EngineHost.Run(610, 0.5f);
		Assert.True(m.UI.finishMenu.activeSelf);
		Assert.Equal("FinishMyCarnage", m.UI.uiLabels[0].key);
		// The finish labels read 2, the own 120, the remote's 300 and the prize 3000. The same
		// 3000 is paid into money and the rcount pref, StatUpdate reports score 120 and EndRace
		// reports place 1.
		Assert.Equal(new[] { "2", "120", "300", "3000" }, m.UI.uiComp.Select(c => c.GetComponent<UILabel>().text));
		Assert.Equal(3000, (int)m.Modes.money);
		Assert.Contains(PlayFabTitle.CloudCalls, c => c.FunctionName == "StatUpdate" && c.ParameterJson.Contains("\"score\":120"));
		Assert.Contains(PlayFabTitle.CloudCalls, c => c.FunctionName == "EndRace" && c.ParameterJson.Contains("\"place\":1"));
		Assert.Equal(3000, (int)ObscuredPrefs.GetInt("rcount"));
	}

	// ---- J37 free ride ----

	[Fact]
	public void FreeRideMasterSpawnsTheCoinAndThePickerIsPaid()
	{
		var m = MatchSetup.Enter(4, remotePlayers: 1);
		var view = FreeplayView.instance;
		// The coin icon shows at once, but the coin is still hidden after 1500 frames and by 1560
		// the master has put it, with its waypoint, on one of the spawns.
		Assert.True(m.UI.freeplayLable.coinsIco.activeSelf);
		EngineHost.Run(60 * 25);
		Assert.False(view.coin.activeSelf);
		EngineHost.Run(60);
		Assert.True(view.coin.activeSelf && view.coinWaypoint.activeSelf);
		Assert.Contains(view.transform.position, view.spawns.Select(s => s.position));

		// Earlier RPCs are discarded so that the check below sees only the answer to AskIfSpawned:
		// a SpawnNewCoin addressed to the asking player.
		PhotonServer.TakeRpcs();
		PhotonServer.DeliverRpc(view.photonView, m.Remotes[0], "AskIfSpawned", m.Remotes[0]);
		EngineHost.Step();
		Assert.Contains(PhotonServer.TakeRpcs(), r => r.method == "SpawnNewCoin" && r.player == m.Remotes[0]);

		// Picking the coin hides it, shows 1 coin and 700 money and sets currentPathObj to 1. The
		// rcount and totalcoins prefs and the PickUpCoin call, which reports two players, are
		// checked a frame later.
		view.SendMessage("OnTriggerEnter", m.Lerp.trigger);
		Assert.False(view.coin.activeSelf);
		Assert.Equal("1", m.UI.freeplayLable.score.text);
		Assert.Equal("700", m.UI.freeplayLable.money.text);
		Assert.Equal(1, m.Lerp.currentPathObj);
		EngineHost.Step();
		Assert.Equal(700, (int)ObscuredPrefs.GetInt("rcount"));
		Assert.Equal(1, (int)ObscuredPrefs.GetInt("totalcoins"));
		Assert.Contains(PlayFabTitle.CloudCalls, c => c.FunctionName == "PickUpCoin" && c.ParameterJson.Contains("\"playercount\":2"));
	}

	[Fact]
	public void FreeRideChatCountsUnreadMessagesUntilOpenedAndSendsTheInput()
	{
		var m = MatchSetup.Enter(4, remotePlayers: 1);
		MatchSetup.RemoteCar(m.Remotes[0]);
		var view = FreeplayView.instance;
		// Two messages arrive while the chat is closed, so the unread badge shows a count of 2.
		PhotonServer.DeliverRpc(view.photonView, m.Remotes[0], "ChatMessage", "hi");
		PhotonServer.DeliverRpc(view.photonView, m.Remotes[0], "ChatMessage", "anyone?");
		EngineHost.Run(2);
		Assert.True(m.UI.pointsMenu.newMsgs.activeSelf);
		Assert.Equal("2", m.UI.pointsMenu.newMsgsCount.text);

		// Opening the chat hides the driving controller and the badge and leaves four objects
		// tagged Temp in the scene.
		Tap(m.UI.pointsMenu.chatBtn);
		EngineHost.Step();
		Assert.True(m.UI.chatPanel.activeSelf);
		Assert.False(m.UI.controller.activeSelf);
		Assert.False(m.UI.pointsMenu.newMsgs.activeSelf);
		Assert.Equal(4, GameObject.FindGameObjectsWithTag("Temp").Length);

		// Sending clears the input and appends the text under Me after the two received rows, in
		// arrival order.
		m.UI.chatInput.value = "hello";
		Tap(m.UI.sendButton.gameObject);
		Assert.Equal("", m.UI.chatInput.value);
		Assert.Equal(new[] { "Player2: hi", "Player2: anyone?", "Me: hello" }, Rows(m.UI));
		// Closing brings the controller back without the badge, since the messages were read.
		Tap(m.UI.chatPanel.transform.Find("Close").gameObject);
		EngineHost.Step();
		Assert.True(m.UI.controller.activeSelf);
		Assert.False(m.UI.pointsMenu.newMsgs.activeSelf);
	}

	// ---- J38 cops and bandits ----

	[Fact]
	public void BanditLevelsUpWhileSpeedingBurnsFuelAndRefillsAtTheJerrycan()
	{
		var m = Chase(cop: false, out _);
		var view = FreeplayView.instance;
		Assert.True(view.jerrycan.activeSelf);
		// Holding 40 m/s for 605 frames raises the bandit's level to 1, shown in the score label,
		// and turns the speed label red.
		m.Car.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 40);
		EngineHost.Run(60 * 10 + 5);
		Assert.Equal(1, m.Lerp.currentPathObj);
		Assert.Equal("1", m.UI.freeplayLable.score.text);
		Assert.Equal(Color.red, m.UI.speedLabel.color);
		// Money of 300 and the Bandit cloud call, reporting one cop, appear one frame later, and
		// by then fuel has dropped to 0.78 to 0.79 of the tank.
		EngineHost.Step();
		Assert.Equal("300", m.UI.freeplayLable.money.text);
		Assert.Contains(PlayFabTitle.CloudCalls, c => c.FunctionName == "Bandit" && c.ParameterJson.Contains("\"cops\":1"));
		Assert.InRange(m.UI.playerFuel.background.fillAmount, 0.78f, 0.79f);

		// After 3660 more frames the tank turns red and the gearbox is capped at gear 3. Touching
		// the jerrycan plays its sound, and a frame later it restores gear 10 and shows the
		// jerrycan again.
		EngineHost.Run(60 * 61);
		Assert.Equal(Color.red, m.UI.playerFuel.tank.color);
		Assert.Equal(3, m.Car.GetComponent<Drivetrain>().maxGear);
		view.SendMessage("OnTriggerEnter", m.Lerp.trigger);
		Assert.True(view.jerrycanSound.isPlaying);
		EngineHost.Step();
		Assert.Equal(10, m.Car.GetComponent<Drivetrain>().maxGear);
		Assert.True(view.jerrycan.activeSelf);
	}

	[Fact]
	public void CopBustsAWantedBanditByStayingOnHimFiveSeconds()
	{
		var m = Chase(cop: true, out var bandit);
		var view = FreeplayView.instance;
		Assert.True(view.isCop);
		// SetCoins of 2 on the bandit's view is what lets the bust below succeed; the not-wanted
		// test runs the same contact without it and the bandit stays solid.
		PhotonServer.DeliverRpc(bandit.photonView, m.Remotes[0], "SetCoins", 2);
		EngineHost.Step();
		var chase = m.Lerp.triggerChase.gameObject;
		chase.SendMessage("OnTriggerEnter", bandit.triggerChase);
		// OnTriggerStay is sent every frame for at most 305 frames and stops as soon as the bandit
		// turns ghost.
		for (int i = 0; i < 60 * 5 + 5 && !bandit.isGhost; i++)
		{
			chase.SendMessage("OnTriggerStay", bandit.triggerChase);
			EngineHost.Step();
		}
		Assert.True(bandit.isGhost);
		Assert.Empty(EngineHost.ScriptExceptions);
		// The bust gives 10 points in the score and currentPathObj, then 2000 money a frame later,
		// and a Cop cloud call with 10 points. It also empties the list of cars in contact.
		Assert.Equal("10", m.UI.freeplayLable.score.text);
		Assert.Equal(10, m.Lerp.currentPathObj);
		EngineHost.Step();
		Assert.Equal("2000", m.UI.freeplayLable.money.text);
		Assert.Contains(PlayFabTitle.CloudCalls, c => c.FunctionName == "Cop" && c.ParameterJson.Contains("\"points\":10"));
		Assert.Empty(view.collidedCars);
	}

	[Fact]
	public void CopsHudSwitchesTheSiren()   // J30
	{
		// Each tap on the siren button flips policeSirenOn.
		var m = Chase(cop: true, out _);
		Tap(m.UI.pointsMenu.sirenBtn);
		Assert.True(m.Lerp.policeSirenOn);
		Tap(m.UI.pointsMenu.sirenBtn);
		Assert.False(m.Lerp.policeSirenOn);
	}

	[Fact]
	public void CopDropsRoadblocksStandingAndSpikesDrivingThenWaitsForTheCooldown()
	{
		// The per-car, per-skin prefs for the police car are written before the match loads: 2
		// roadblocks, and spikescd set to 5.
		ObscuredPrefs.SetInt("vaz2101skin2blockmax", 2);
		ObscuredPrefs.SetInt("vaz2101skin2spikescd", 5);
		var m = Chase(cop: true, out _);
		var tools = m.UI.playerSpikesBlock;
		Assert.Equal("2", tools.blockCount.text);
		Assert.True(tools.button.GetComponent<UIButton>().isEnabled);
		// Tapped while standing, the tool drops a Block 3.5 m behind the car along its forward
		// axis, and the count falls from 2 to 1.
		Tap(tools.button);
		var block = Object.FindObjectOfType<Block>();
		Assert.NotNull(block);
		Assert.Equal(m.Car.transform.position - m.Car.transform.forward * 3.5f, block.transform.position);
		Assert.Equal("1", tools.blockCount.text);

		// Within 3 frames at 10 m/s the same button switches to spikes and hides the block count.
		m.Car.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 10);
		EngineHost.Run(3);
		Assert.True(tools.spriteSpikes.activeSelf && !tools.blockCount.gameObject.activeSelf);
		// Laying spikes disables the button. The spikes are gone after 360 frames, the cooldown
		// fill then reads about 0.1, and the button is enabled again 3300 frames later.
		Tap(tools.button);
		Assert.NotNull(Object.FindObjectOfType<Spikes>());
		Assert.False(tools.button.GetComponent<UIButton>().isEnabled);
		EngineHost.Run(60 * 6);
		Assert.Null(Object.FindObjectOfType<Spikes>());
		Assert.Equal(0.1f, tools.background.fillAmount, 1);
		EngineHost.Run(60 * 55);
		Assert.True(tools.button.GetComponent<UIButton>().isEnabled);

		// A remote SubstructHealth of 30 on the own roadblock shows its damaged model; a second 30
		// destroys it within 2 frames.
		PhotonServer.DeliverRpc(block.photonView, m.Remotes[0], "SubstructHealth", 30f);
		EngineHost.Step();
		Assert.True(block.damagedBlock.activeSelf && !block.block.activeSelf);
		PhotonServer.DeliverRpc(block.photonView, m.Remotes[0], "SubstructHealth", 30f);
		EngineHost.Run(2);
		Assert.False(block);
	}

	[Fact]
	public void BanditsTyresGoFlatOnACopsSpikesAndRammingHisRoadblockWearsItDown()
	{
		var m = Chase(cop: false, out var cop);
		// AddSpikes on the cop's view creates spikes locally. Driving onto them destroys them and
		// punctures both rear tyres, and the tyres recover after 1205 frames.
		PhotonServer.DeliverRpc(cop.photonView, m.Remotes[0], "AddSpikes");
		EngineHost.Step();
		var spikes = Object.FindObjectOfType<Spikes>();
		spikes.SendMessage("OnTriggerEnter", m.Lerp.trigger);
		EngineHost.Step();
		Assert.False(spikes);
		var axles = m.Car.GetComponent<Axles>();
		Assert.True(m.Lerp.tireRuncture && axles.rearAxle.leftWheel.tirePuncture && axles.rearAxle.rightWheel.tirePuncture);
		EngineHost.Run(60 * 20 + 5);
		Assert.False(m.Lerp.tireRuncture || axles.rearAxle.leftWheel.tirePuncture);

		// The remote player's roadblock is built here: its view ID falls in that player's range
		// (ID * MAX_VIEW_IDS + 900) and its owner is set to that player, so it is not the local
		// player's block.
		var block = Object.Instantiate(Resources.Load<GameObject>("Block"), new Vector3(0, 0, 10), Quaternion.identity).GetComponent<Block>();
		block.photonView.viewID = m.Remotes[0].ID * PhotonView.MAX_VIEW_IDS + 900;
		block.photonView.ownerId = m.Remotes[0].ID;
		m.Car.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 20);
		EngineHost.Step();
		// On its first frame the block asks its owner for its destruct time.
		Assert.Contains(PhotonServer.TakeRpcs(), r => r.method == "AskForDestructTime" && r.player == m.Remotes[0]);
		// Ramming at 20 m/s takes 20 * 0.7 = 14 health (50 to 36). A second hit at once changes
		// nothing, while a hit after 125 more frames shows the damaged model.
		var hit = new Collision(m.Lerp.colliders[0], default, new ContactPoint(block.transform.position, Vector3.forward));
		block.SendMessage("OnCollisionEnter", hit);
		Assert.Equal(50 - 20 * 0.7f, block.health, 3);
		block.SendMessage("OnCollisionEnter", hit);
		Assert.Equal(50 - 20 * 0.7f, block.health, 3);
		EngineHost.Run(60 * 2 + 5);
		block.SendMessage("OnCollisionEnter", hit);
		Assert.True(block.damagedBlock.activeSelf);
	}

	// ---- rules and branches ----

	[Fact]
	public void CarnageStartPutsAMineAndABarrelOnEverySpawnWhenThereAreAsManyAsSpawns()
	{
		// beforeStart trims both spawn lists to the number of mines and barrels before PlayerReady
		// starts the match, so each spawn must get exactly one; positions are sorted by x because
		// the pairing order is not fixed.
		Carnage(out _, c => { c.mineSpawns = c.mineSpawns.Take(c.mines.Length).ToArray(); c.barrelSpawns = c.barrelSpawns.Take(c.barrels.Length).ToArray(); });
		var v = CarnageView.instance;
		Assert.Equal(v.mineSpawns.Select(t => t.position).OrderBy(p => p.x), v.mines.Select(g => g.transform.position).OrderBy(p => p.x));
		Assert.Equal(v.barrelSpawns.Select(t => t.position).OrderBy(p => p.x), v.barrels.Select(g => g.transform.position).OrderBy(p => p.x));
	}

	[Fact]
	public void ScoreboardRowOpensTheFriendDialogForItsPlayer()
	{
		// Tapping a scoreboard name opens the friend dialog with the name in its label key and the
		// row's UserId in PlayerName.playerID.
		var m = Carnage(out _);
		var row = m.UI.playerList.playerLables[0];
		Assert.Equal("Player2", row.name.text);
		Tap(row.name.gameObject);
		Assert.True(m.UI.friendAdd.activeSelf);
		Assert.Equal("FriendAddNamePlayer2?", m.UI.friendAddName.text);
		Assert.Equal(m.Remotes[0].UserId, m.UI.friendAdd.GetComponent<PlayerName>().playerID);
	}

	[Fact]
	public void MinigunHitIsPlacedInTheSpaceOfTheCarItHits()
	{
		var m = Carnage(out var enemy);
		// The own collider is offset from the car's origin, so the sparks land at the expected
		// offset only if the hit point is turned into the car's local space.
		m.Lerp.colliders[0].transform.localPosition = new Vector3(0, 0.5f, 1.5f);
		var offset = new Vector3(0.8f, 0.5f, 1.5f);
		// Rays hit nothing here: the enemy gun's ray hit is put where Shot's raycast would leave it.
		var gun = enemy.minigun.GetComponent<Weapon>();
		var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
		typeof(Weapon).GetField("hit", flags).SetValue(gun, new RaycastHit { collider = m.Lerp.colliders[0], point = m.Car.transform.position + offset });
		typeof(Weapon).GetMethod("Hit", flags).Invoke(gun, null);
		// The sparks sit within 1e-4 of the car-space offset, and the hit costs the usual 5 HP.
		Assert.True((offset - m.Lerp.bulletSparks.transform.localPosition).magnitude < 1e-4f);
		Assert.Equal(95, m.Lerp.currentPathObj);
	}

	[Fact]
	public void QuickFragsPlayDoubleTripleAndAtFiveTheCarnageCall()
	{
		var m = Carnage(out _);
		var v = CarnageView.instance;
		// Five frags 60 frames apart play frag, double, triple, triple again and then the carnage
		// call; at 100 each the score ends at 500.
		var calls = new[] { v.playerFragSound, v.playerDKSound, v.playerTKSound, v.playerTKSound, v.playerCarnageSound };
		foreach (var call in calls)
		{
			PhotonServer.DeliverRpc(v.photonView, m.Remotes[0], "Destroyed", PhotonNetwork.player);
			EngineHost.Run(60);
			Assert.True(call.isPlaying);
		}
		Assert.Equal(500, PhotonNetwork.player.GetScore());
	}

	[Fact]
	public void FreeplaySpawnAlternatesBetweenTwoSpawns()
	{
		var m = Chase(cop: false, out _);
		var view = FreeplayView.instance;
		// With two spawns, four pickups in a row must alternate between them, and the first two
		// must cover both.
		view.spawns = view.spawns.Take(2).ToArray();
		var seen = new System.Collections.Generic.List<Vector3>();
		for (int i = 0; i < 4; i++)
		{
			view.SendMessage("OnTriggerEnter", m.Lerp.trigger);
			EngineHost.Step();
			seen.Add(view.transform.position);
		}
		Assert.Equal(new[] { seen[0], seen[1], seen[0], seen[1] }, seen);
		Assert.Equal(view.spawns.Select(s => s.position).OrderBy(p => p.x), seen.Take(2).OrderBy(p => p.x));
	}

	[Fact]
	public void PrivateFreeRideOfFewerThanFourSpawnsNoCoin()
	{
		MatchSetup.Enter(4, remotePlayers: 1);
		// The room gets a pass after entry; 2400 frames later, well past the 1560 by which a
		// public room shows its coin, the coin is still hidden.
		PhotonNetwork.room.customProperties["pass"] = "1234";
		EngineHost.Run(60 * 40);
		Assert.False(FreeplayView.instance.coin.activeSelf);
	}

	[Fact]
	public void LoneBanditLevelsUpButEarnsNothingWithoutCops()
	{
		// In mode 5 with no other player, 660 frames at 40 m/s still raise the level to 1, but no
		// Bandit cloud call is made.
		var m = MatchSetup.Enter(5);
		m.Car.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 40);
		EngineHost.Run(60 * 11);
		Assert.Equal(1, m.Lerp.currentPathObj);
		Assert.DoesNotContain(PlayFabTitle.CloudCalls, c => c.FunctionName == "Bandit");
	}

	[Fact]
	public void CopCannotBustABanditWhoIsNotWanted()
	{
		// Without SetCoins the bandit stays solid through 360 frames of contact, and the single
		// contacted car's timeAll stays 0.
		var m = Chase(cop: true, out var bandit);
		var chase = m.Lerp.triggerChase.gameObject;
		chase.SendMessage("OnTriggerEnter", bandit.triggerChase);
		for (int i = 0; i < 60 * 6; i++)
		{
			chase.SendMessage("OnTriggerStay", bandit.triggerChase);
			EngineHost.Step();
		}
		Assert.False(bandit.isGhost);
		Assert.Equal(0, FreeplayView.instance.collidedCars.Single().timeAll);
	}

	[Fact]
	public void BustedBanditTurnsGhostAndCountsTheArrest()
	{
		var m = Chase(cop: false, out var cop);
		// A remote Busted naming the local player makes the own car a ghost, sets currentLap to 1,
		// sends SetBusted with 1 and plays the view's audio.
		PhotonServer.DeliverRpc(FreeplayView.instance.photonView, m.Remotes[0], "Busted", PhotonNetwork.player);
		EngineHost.Step();
		Assert.True(m.Lerp.isGhost);
		Assert.Equal(1, m.Lerp.currentLap);
		Assert.Contains(PhotonServer.TakeRpcs(), r => r.method == "SetBusted" && (int)r.args[0] == 1);
		Assert.True(FreeplayView.instance.GetComponent<AudioSource>().isPlaying);
	}

	// ---- helpers ----

	// A carnage match with one enemy (Player2) 30 m ahead, both ready, so the master has started it.
	static MatchSetup.Match Carnage(out LerpCar enemy, System.Action<CarnageView> beforeStart = null)
	{
		Later();
		// The enemy is car 0, placed 30 m ahead of the own car along z.
		var m = MatchSetup.Enter(7, remotePlayers: 1);
		enemy = MatchSetup.RemoteCar(m.Remotes[0], 0, m.Car.transform.position + new Vector3(0, 0, 30));
		EngineHost.Step();
		// beforeStart runs after one frame, so CarnageView.instance exists, but before
		// PlayerReady, so the master's start sees the edited view.
		beforeStart?.Invoke(CarnageView.instance);
		PhotonServer.DeliverRpc(CarnageView.instance.photonView, m.Remotes[0], "PlayerReady");
		EngineHost.Step();
		// Start-up RPCs are dropped so that each test's RPC checks see only its own.
		PhotonServer.TakeRpcs();
		return m;
	}

	// A chase with the own car a cop (car 11, police skin 2) or a bandit (car 0), and Player2 on the other side.
	static MatchSetup.Match Chase(bool cop, out LerpCar other)
	{
		ObscuredPrefs.SetInt("selectedCar", cop ? 11 : 0);
		// The skin pref is set in both cases. When the own car is the bandit, the remote's skin
		// property of 2 gives its car 11 the same police skin.
		ObscuredPrefs.SetInt("selectedSkin11", 2);
		var m = MatchSetup.Enter(5, remotePlayers: 1);
		if (!cop) m.Remotes[0].SetCustomProperties(new Hashtable { { "skin", 2 } });
		other = MatchSetup.RemoteCar(m.Remotes[0], cop ? 0 : 11, m.Car.transform.position + new Vector3(0, 0, 30));
		// Two frames let both cars register before the pending RPCs are dropped.
		EngineHost.Run(2);
		PhotonServer.TakeRpcs();
		return m;
	}

	// In the game the clock has run through the intro and the garage; from 0, CarnageView would take the start for
	// a flame contact (lastFlameContact 0) and the first frag for a multi-kill (lastKill 0).
	static void Later() => EngineHost.Step(20f);

	/// <summary>
	/// Passes only if an AddPoints RPC went to that player with that amount as its first argument;
	/// the RPC queue is taken in the process.
	/// </summary>
	static void AssertPoints(PhotonPlayer to, int points) =>
		Assert.Contains(PhotonServer.TakeRpcs(), r => r.method == "AddPoints" && r.player == to && (int)r.args[0] == points);

	/// <summary>
	/// The rows are read in hierarchy order and include inactive labels.
	/// </summary>
	static string[] Rows(UIObject ui) =>
		ui.chatGrid.GetComponentsInChildren<UILabel>(true).Select(l => l.text).ToArray();
}
