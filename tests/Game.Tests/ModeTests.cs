using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using PlayFab;
using UnityEngine;
using Xunit;

// J32 race and drift, J33 crown, J34 bomb, J35 football: two or more players in the mode's scene, the others'
// cars and messages arriving as the Photon server hands them on.
public class ModeTests : GameTest
{
	[Fact]
	public void RaceStartsWhenAllAreReadyCountsCheckpointsAndLapsAndPaysThePlace()
	{
		var m = MatchSetup.Enter(0, remotePlayers: 3);
		var arcade = GameArcadeManager.instance;
		var cars = RemoteCars(m);
		Assert.True(m.UI.waitingLabel.activeSelf);
		Ready(arcade, m);
		Assert.False(m.UI.waitingLabel.activeSelf);
		Assert.True(m.Car.GetComponent<MobileArrowCarController>().gameStarted && cars[0].GetComponent<PhotonCarConroller>().gameStarted);

		// A lap of the path puts the own car ahead of a remote car on its first lap; the others learn it by SetPath.
		foreach (var point in m.Lerp.path) { m.Car.transform.position = point.position; EngineHost.Step(); }
		Assert.Equal(1, m.Lerp.currentLap);
		Assert.Contains(PhotonServer.TakeRpcs(), r => r.method == "SetPath" && (int)r.args[0] == 1);
		PhotonServer.DeliverRpc(cars[0].photonView, m.Remotes[0], "SetPath", 0, 5);
		EngineHost.Run(2);
		Assert.Equal(5, cars[0].currentPathObj);
		Assert.Same(m.Lerp, arcade.listCars[0]);

		// Each checkpoint the own car passes moves the point on to the next spawn; the tenth (two laps of five) ends
		// the race.
		Touch(arcade, cars[0].trigger);
		Touch(arcade, m.Lerp.trigger);
		EngineHost.Run(2);
		Assert.Equal(1, (int)arcade.pcount);
		Assert.Equal(arcade.spawns[2].transform.position, arcade.point.transform.position);
		Assert.Equal("1 / 10", m.UI.playerList.playerLables[0].checkpoints.text);
		PhotonServer.DeliverRpc(arcade.photonView, m.Remotes[0], "EndRace", m.Remotes[0], 5f);
		EngineHost.Run(60 * 10);
		for (int i = 1; i < 10; i++) Touch(arcade, m.Lerp.trigger);
		Assert.True(m.UI.waitingLabel.activeSelf);
		EngineHost.Run(60 * 5 + 2);
		Assert.Contains(PlayFabTitle.PlayerEvents, e => e.EventName == "finish_race");

		Assert.True(m.UI.finishMenu.activeSelf);
		Assert.Equal("2", Label(m, 0));
		Assert.Equal("0:05", Label(m, 2));
		Assert.Equal("3000", Label(m, 3));
		Assert.Equal(3000, (int)m.Modes.money);
		Assert.Equal("{\"maxplayers\":4,\"place\":1}", Cloud("EndRace").ParameterJson);
		Assert.Equal(3000, (int)ObscuredPrefs.GetInt("rcount"));
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void DriftScoresSlidesAddsCheckpointTimeAndRanksByScore()
	{
		var m = MatchSetup.Enter(1, remotePlayers: 3);
		var arcade = GameArcadeManager.instance;
		RemoteCars(m);
		Ready(arcade, m);
		var watchable = m.UI.waitingLabel.GetComponent<UIButton>();
		Assert.False(watchable.isEnabled);

		// One second at 20 m/s, 30 degrees off the car's heading, all wheels down: 1 x 20 x 30 / 50 = 12 points.
		m.Car.GetComponent<Rigidbody>().velocity = Quaternion.Euler(0, 30, 0) * m.Car.transform.forward * 20;
		EngineHost.Run(60);
		Assert.Equal("+12", m.UI.driftUI.driftScore.text);
		// Three seconds without sliding bank the combo as the player's score.
		m.Car.GetComponent<Rigidbody>().velocity = Vector3.zero;
		EngineHost.Run(60 * 3 + 2);
		Assert.Equal(12, PhotonNetwork.player.GetScore());

		// Each checkpoint gives 10 s more; the last adds (time left + 20)^1.25 and ends the run.
		for (int i = 0; i < 4; i++) Touch(arcade, m.Lerp.trigger);
		EngineHost.Run(2);
		Assert.Equal(340, (int)arcade.driftTimeToGo);
		Assert.Equal("+10", m.UI.playerList.playerLables[0].drifttimeadd.text);
		int expected = 12 + (int)Mathf.Pow(340 - arcade.myTimer + 20, 1.25f);
		Touch(arcade, m.Lerp.trigger);
		Assert.Equal(expected, PhotonNetwork.player.GetScore());
		Assert.Equal("GameWaitingDrift", m.UI.waitingLabel.GetComponent<UILabel>().text);
		// The own run has ended: the waiting label's button, disabled till now, watches the other cars in turn.
		Assert.True(watchable.isEnabled);
		int own = arcade.listCars.IndexOf(m.Lerp);
		Tap(m.UI.waitingLabel);
		Assert.Same(arcade.listCars[(own + 1) % 4].transform, CarCameras.instance.target);
		Tap(m.UI.waitingLabel);
		Assert.Same(arcade.listCars[(own + 2) % 4].transform, CarCameras.instance.target);

		// The results wait for everyone's EndDriftRace; the best score is a remote player's.
		for (int i = 0; i < 3; i++)
		{
			m.Remotes[i].SetScore(i == 0 ? 5000 : 100);
			PhotonServer.DeliverRpc(arcade.photonView, m.Remotes[i], "EndDriftRace", m.Remotes[i]);
		}
		EngineHost.Run(60 * 5 + 2);
		Assert.True(m.UI.finishMenu.activeSelf);
		Assert.Equal(new[] { "2", expected.ToString(), "5000", "3000" }, Enumerable.Range(0, 4).Select(i => Label(m, i)));
		Assert.Equal("{\"StatName\":\"drift\",\"StatType\":\"drift\",\"statLevel\":" + expected + "}", Cloud("StatUpdate").ParameterJson);
		Assert.Equal(expected, (int)ObscuredPrefs.GetInt("totaldrift"));
		Assert.Equal(3000, (int)ObscuredPrefs.GetInt("rcount"));
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void CrownIsPickedUpStolenOnContactAndTheLongestHolderWins()
	{
		var m = MatchSetup.Enter(2, remotePlayers: 3);
		var crown = CrownView.instance;
		var cars = RemoteCars(m);
		Ready(crown, m);
		Assert.Contains(crown.spawns, s => s.position == crown.transform.position);
		Assert.True(crown.waypoint.activeSelf);

		Touch(crown, m.Lerp.trigger);
		Assert.True(m.Lerp.myCrown.activeSelf);
		Assert.False(crown.waypoint.activeSelf);
		Assert.True(crown.GetComponent<AudioSource>().isPlaying);
		EngineHost.Run(60 * 10);

		// A remote player takes it by contact on their side; the own car may take it back once its 5 s wait ran out.
		Pass(crown, m.Remotes[0], m.Remotes[0]);
		Assert.True(cars[0].myCrown.activeSelf && !m.Lerp.myCrown.activeSelf);
		Assert.Equal(5f, (float)m.Lerp.timeWaitCrown, 1);
		Touch(m.Lerp.trigger, cars[0].trigger);
		Assert.Same(cars[0], crown.ownerCar);
		EngineHost.Run(60 * 5 + 1);
		Touch(m.Lerp.trigger, cars[0].trigger);
		Assert.Same(m.Lerp, crown.ownerCar);

		// 120 s with the crown end the game for everyone; the own car held it longest.
		EngineHost.Run(2 * 111, 0.5f);
		Assert.True(m.UI.finishMenu.activeSelf);
		Assert.False(m.Lerp.myCrown.activeSelf);
		Assert.Equal(new[] { "1", "2:00", "2:00", "5000" }, Enumerable.Range(0, 4).Select(i => Label(m, i)));
		Assert.Equal("{\"time\":120}", Cloud("StatUpdate").ParameterJson);
		Assert.Equal("{\"maxPlayers\":4,\"place\":0}", Cloud("EndRace").ParameterJson);
		Assert.Contains(PlayFabTitle.PlayerEvents, e => e.EventName == "finish_crown");
		Assert.Equal(new[] { 120, 5000, 1 }, new int[] { ObscuredPrefs.GetInt("totaltime"), ObscuredPrefs.GetInt("rcount"), ObscuredPrefs.GetInt("totalwins") });
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void BombGoesToAFirstHolderBlinksPassesOnContactAndTheShortestHolderWins()
	{
		var m = MatchSetup.Enter(3, remotePlayers: 3);
		var bomb = BombView.instance;
		var cars = RemoteCars(m);
		Ready(bomb, m);

		// The master hands the bomb to one of the players; only that car carries it, blinking once a second.
		var all = cars.Append(m.Lerp).ToArray();
		var holder = all.Single(c => c.myBomb.activeSelf);
		Assert.Same(holder.photonView.owner, bomb.bombOwner);
		var light = holder.myBomb.GetComponentInChildren<Bomb>().GetComponent<MeshRenderer>();
		EngineHost.Run(61);
		Assert.Equal(Color.white, light.material.GetColor("_EmissionColor"));
		EngineHost.Run(60);
		Assert.Equal(Color.black, light.material.GetColor("_EmissionColor"));

		// A remote holder passes it on their side (an RPC); the own holder passes it on contact, but not to a car
		// that had it less than 5 s ago.
		if (holder != m.Lerp) Pass(bomb, holder.photonView.owner, PhotonNetwork.player);
		Assert.True(m.Lerp.myBomb.activeSelf);
		EngineHost.Run(60 * 10);
		Touch(m.Lerp.trigger, cars[0].trigger);
		Assert.True(cars[0].myBomb.activeSelf && !m.Lerp.myBomb.activeSelf);
		EngineHost.Run(60 * 5 + 1);
		Pass(bomb, m.Remotes[0], PhotonNetwork.player);
		Touch(m.Lerp.trigger, cars[0].trigger);
		Assert.Same(m.Lerp, bomb.ownerCar);
		EngineHost.Run(60 * 5 + 1);
		Touch(m.Lerp.trigger, cars[0].trigger);
		Assert.Same(cars[0], bomb.ownerCar);

		// A remote car that held it 130 s ends the game here; the own car had it 15-17 s, two others (almost) never.
		EngineHost.Run(2 * 130 + 2, 0.5f);
		int own = (int)m.Lerp.timeWithCrown;
		Assert.True(m.UI.finishMenu.activeSelf);
		Assert.Equal(new[] { "3", "0:" + own, "0:00", "2000" }, Enumerable.Range(0, 4).Select(i => Label(m, i)));
		Assert.Equal("{\"stat\":\"bombtime\",\"collection\":\"bombtime\",\"value\":" + own + "}", Cloud("StatUpdate").ParameterJson);
		Assert.Equal("{\"height\":4,\"completeResult\":2}", Cloud("EndRace").ParameterJson);
		Assert.Contains(PlayFabTitle.PlayerEvents, e => e.EventName == "finish_bomb");
		Assert.Equal(new[] { own, 2000 }, new int[] { ObscuredPrefs.GetInt("totalbombtime"), ObscuredPrefs.GetInt("rcount") });
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void FootballHitAndGoalScoreForTheHitterAndTheWinningTeamIsPaid()
	{
		var m = MatchSetup.Enter(6, remotePlayers: 1);
		var ball = BallView.instance;
		m.Remotes[0].SetTeam(PunTeams.Team.blue);
		RemoteCars(m, new Vector3(0, 0, 30));
		Assert.Equal(PunTeams.Team.red, PhotonNetwork.player.GetTeam());
		Assert.True(m.UI.waitingLabel.activeSelf && ball.hitBallButton.activeSelf);
		Ready(ball, m);
		Assert.True(ball.whistle.isPlaying && !m.UI.waitingLabel.activeSelf);

		// The hit charges for 20 s, then kicks the ball away from the own car within 10 m.
		m.Car.transform.position = ball.transform.position - new Vector3(0, 0, 5);
		Tap(ball.hitBallButton);
		Assert.Equal(Vector3.zero, ball.GetComponent<Rigidbody>().velocity);
		EngineHost.Run(60 * 20 + 1);
		Tap(ball.hitBallButton);
		Assert.Equal(new Vector3(0, 0, 1000), ball.GetComponent<Rigidbody>().velocity);
		Assert.True(ball.ballHit.isPlaying);

		// Into blue's gate: a goal for red; the ball restarts on blue's half; the last hitter of red scores it.
		Touch(ball, ball.gate2.GetComponent<Collider>());
		Assert.Equal("[D83131]1[FFFFFF]:[3178D8]0", ball.scoreAnimation.GetComponent<ScoreAnimation>().label.text);
		Assert.True(ball.goal.isPlaying && ball.scoreAnimation.activeSelf);
		Assert.Equal(ball.spawnBlue.position, ball.transform.position);
		EngineHost.Run(60 * 3 + 2);
		Assert.Equal(1, PhotonNetwork.player.GetScore());
		Assert.Equal("{\"statName\":\"Goals\",\"MergeClan\":\"Goals\",\"statValue\":1}", Cloud("StatUpdate").ParameterJson);
		Assert.Equal(1, (int)ObscuredPrefs.GetInt("totalGoals"));
		Assert.False(m.UI.waitingLabel.activeSelf);

		// After 300 s of play red leads: 2 players x 250, doubled for the win, plus 1 goal x 2 players x 250.
		EngineHost.Run(2 * 300, 0.5f);
		Assert.True(m.UI.finishMenu.activeSelf && ball.win.isPlaying);
		Assert.Equal(new[] { "FootballTeamred", "1", "[D83131]" + PhotonNetwork.player.name, "1500" }, Enumerable.Range(0, 4).Select(i => Label(m, i)));
		Assert.Equal(ball.spawnRedWin.position, ball.transform.position);
		Assert.Same(ball.camRed, CarCameras.instance.transform.parent);
		Assert.Equal("{\"roomSize\":2,\"goals\":1,\"win\":true}", Cloud("EndFootball").ParameterJson);
		Assert.Equal(new[] { 1500, 1 }, new int[] { ObscuredPrefs.GetInt("rcount"), ObscuredPrefs.GetInt("totalwins") });
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	// ---- disconnects and master switch ----

	[Fact]
	public void APlayerWhoLeavesBeforeBeingReadyDoesNotHoldTheRaceStart()
	{
		var m = MatchSetup.Enter(0, remotePlayers: 2);
		var arcade = GameArcadeManager.instance;
		var cars = RemoteCars(m);
		PhotonServer.DeliverRpc(arcade.photonView, m.Remotes[0], "PlayerReady");
		EngineHost.Step();
		Assert.True(m.UI.waitingLabel.activeSelf);

		PhotonServer.RemovePlayer(m.Remotes[1]);
		EngineHost.Run(62);
		Assert.False(m.UI.waitingLabel.activeSelf);
		Assert.False(cars[1]);
		Assert.Equal(2, arcade.listCars.Count);
		Assert.False(m.UI.playerList.playerLables[2].gameObject.activeSelf);

		// Losing the own connection shows the notice.
		PhotonNetwork.Disconnect();
		EngineHost.Run(2);
		Assert.True(m.UI.disconnected.activeSelf);
	}

	// Unity sends OnApplicationPause(false) at start and on resume: only a pause leaves the match.
	[Theory]
	[InlineData(0)]
	[InlineData(2)]
	[InlineData(6)]
	public void TheModeViewsLeaveTheMatchOnlyWhenTheAppPauses(int mode)
	{
		MatchSetup.Enter(mode, remotePlayers: 1);
		var view = mode == 0 ? GameArcadeManager.instance.gameObject : mode == 2 ? CrownView.instance.gameObject : BallView.instance.gameObject;
		view.SendMessage("OnApplicationPause", false);
		EngineHost.Step();
		Assert.True(PhotonNetwork.connected && PhotonNetwork.inRoom);
		view.SendMessage("OnApplicationPause", true);
		EngineHost.Step();
		Assert.False(PhotonNetwork.connected);
	}

	[Fact]
	public void ThePlayerWhoBecomesMasterStartsTheCrownGameAndPlacesTheCrown()
	{
		var m = MatchSetup.Enter(2, remotePlayers: 1, master: false);
		var crown = CrownView.instance;
		var cars = RemoteCars(m);
		Ready(crown, m);
		Assert.True(m.UI.waitingLabel.activeSelf);
		Assert.False(crown.waypoint.activeSelf);

		PhotonServer.RemovePlayer(m.Remotes[0]);
		EngineHost.Run(62);
		Assert.True(PhotonNetwork.isMasterClient);
		Assert.False(m.UI.waitingLabel.activeSelf);
		Assert.True(crown.waypoint.activeSelf);
		Assert.Contains(crown.spawns, s => s.position == crown.transform.position);
		Assert.False(cars[0]);
	}

	[Fact]
	public void TheCrownOfAPlayerWhoLeavesGoesBackToAnyOfTheSpawns()
	{
		var m = MatchSetup.Enter(2, remotePlayers: 2);
		var crown = CrownView.instance;
		var cars = RemoteCars(m);
		Ready(crown, m);
		Pass(crown, m.Remotes[0], m.Remotes[0]);
		Assert.Same(cars[0], crown.ownerCar);

		PhotonServer.RemovePlayer(m.Remotes[0]);
		EngineHost.Step();
		Assert.Null(crown.crownOwner);
		Assert.True(crown.waypoint.activeSelf);
		var used = Enumerable.Range(0, 20).Select(i => { crown.SpawnCrown(); return crown.transform.position; }).Distinct();
		Assert.Equal(crown.spawns.Select(s => s.position).OrderBy(p => p.x).ThenBy(p => p.z), used.OrderBy(p => p.x).ThenBy(p => p.z));
	}

	// A player's car and their taking of the crown arrive in one frame, before the car has started and joined the list.
	[Fact]
	public void TheCrownGoesToACarThatTookItBeforeItsFirstFrame()
	{
		var m = MatchSetup.Enter(2, remotePlayers: 1);
		var crown = CrownView.instance;
		var car = MatchSetup.RemoteCar(m.Remotes[0]);
		Pass(crown, m.Remotes[0], m.Remotes[0]);
		Assert.Same(car, crown.ownerCar);
		Assert.True(car.myCrown.activeSelf);
		EngineHost.Run(60);
		Assert.Equal(1f, (float)car.timeWithCrown, 1);
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void TheBombOfAMasterWhoLeavesPassesToThePlayerLeft()
	{
		var m = MatchSetup.Enter(3, remotePlayers: 1, master: false);
		var bomb = BombView.instance;
		var cars = RemoteCars(m);
		var master = m.Remotes[0];
		PhotonServer.DeliverRpc(bomb.photonView, master, "StartGame");
		Pass(bomb, master, master);
		Assert.True(cars[0].myBomb.activeSelf);

		PhotonServer.RemovePlayer(master);
		EngineHost.Run(2);
		Assert.Same(PhotonNetwork.player, bomb.bombOwner);
		Assert.True(m.Lerp.myBomb.activeSelf);
		Assert.Empty(EngineHost.ScriptExceptions);
	}

	[Fact]
	public void TheFirstBombHolderCanBeEitherOfTwoPlayers()
	{
		var holders = new System.Collections.Generic.HashSet<int>();
		for (int run = 0; run < 4; run++)
		{
			EngineHost.Reset();
			for (int i = 0; i < run; i++) _ = Random.value; // another state of the random generator
			var m = MatchSetup.Enter(3, remotePlayers: 1);
			RemoteCars(m);
			Ready(BombView.instance, m);
			holders.Add(BombView.instance.bombOwner.ID);
		}
		Assert.Equal(2, holders.Count);
	}

	[Fact]
	public void TheBallPassesToTheClosestCarsOwnerWhoAloneReportsGoals()
	{
		var m = MatchSetup.Enter(6, remotePlayers: 1, master: false);
		var ball = BallView.instance;
		m.Remotes[0].SetTeam(PunTeams.Team.blue);
		RemoteCars(m, new Vector3(0, 0, 40));
		PhotonServer.DeliverRpc(ball.photonView, m.Remotes[0], "StartGame");
		EngineHost.Step();
		Assert.False(ball.photonView.isMine);
		Touch(ball, ball.gate2.GetComponent<Collider>());
		Assert.Equal(0, PhotonNetwork.player.GetScore());
		Assert.False(ball.scoreAnimation.activeSelf);

		EngineHost.Run(60 * 3);
		Assert.Same(PhotonNetwork.player, ball.photonView.owner);
		Touch(ball, ball.gate2.GetComponent<Collider>());
		Assert.True(ball.scoreAnimation.activeSelf);
	}

	// ---- helpers ----

	// A car for each remote player, started on the next step.
	static LerpCar[] RemoteCars(MatchSetup.Match m, params Vector3[] at)
	{
		var cars = m.Remotes.Select((p, i) => MatchSetup.RemoteCar(p, 0, i < at.Length ? at[i] : new Vector3(10 * i + 10, 0, -20))).ToArray();
		EngineHost.Step();
		return cars;
	}

	// The others' PlayerReady, as their cars start on their side.
	static void Ready(Component view, MatchSetup.Match m)
	{
		foreach (var p in m.Remotes) PhotonServer.DeliverRpc(view.GetComponent<PhotonView>(), p, "PlayerReady");
		EngineHost.Step();
	}

	// A remote player's SetNewOwner (crown or bomb), as their contact or their master side sends it.
	static void Pass(Component view, PhotonPlayer from, PhotonPlayer to)
	{
		PhotonServer.DeliverRpc(view.GetComponent<PhotonView>(), from, "SetNewOwner", to, PhotonNetwork.time);
		EngineHost.Step();
	}

	static void Touch(Component receiver, Collider other) => receiver.gameObject.SendMessage("OnTriggerEnter", other);

	static string Label(MatchSetup.Match m, int i) => m.UI.uiComp[i].GetComponent<UILabel>().text;

	static CloudCallRecord Cloud(string function) => PlayFabTitle.CloudCalls.Last(c => c.FunctionName == function);
}
