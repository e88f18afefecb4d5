/*
 * Drives a race through to its finish and checks the HUD, the result screen and what is saved
 * afterwards. The constructor registers BuildTrack before Boot. StartRace and StartChampionship
 * set opponentCount and totalRanking before loading RaceLoad, and BuildTrack reads those fields
 * when the RacingState scene loads, so they must be set first. Drive sends the player's collider
 * into path objects with a pause after each, and Pass sends an opponent's collider with no pause.
 * DriveLaps interleaves the two so that chosen opponents stay ahead. ResultScreen ends the
 * banner's animation, and each test then reloads the save stores to check what was written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// A race to the finish. No track scene ships, so each test builds the track's objects as its scene
// holds them (a "Path" with PathManager and PathObj children in order, "CheckPointFrame01",
// a RaceCountDown, CarAI opponents, the "Base" ground) and sends the contacts that physics would
// send (the car's MeshCollider "GameCar" entering PathObj and CheckPointFrame triggers).
public class RaceFinishTests : GameTest
{
	/// <summary>
	/// Six path objects, indexes 0 to 5; object 0 is where each lap driven by DriveLaps ends.
	/// </summary>
	const int PathCount = 6;
	/// <summary>
	/// BuildTrack fills this in index order, so path[i] is the object named "PathObj" + i.
	/// </summary>
	readonly List<GameObject> path = new List<GameObject>();
	readonly List<CarAI> opponents = new List<CarAI>();
	MeshCollider carCollider;
	/// <summary>
	/// BuildTrack reads these at scene load. seconds defaults to 90 and becomes CheckPointFrame01's
	/// value1; the time-out test lowers it to 4. totalRanking stays 0 unless StartChampionship sets
	/// it.
	/// </summary>
	int opponentCount, totalRanking, seconds = 90;
	/// <summary>
	/// This stays 0 unless a test sets it, so opponents stand still by default; every CarAI built
	/// gets the same speed.
	/// </summary>
	float opponentSpeed;

	public RaceFinishTests()
	{
		// The hook is registered before Boot, so it is already in place for every scene loaded
		// from then on.
		OnSceneLoaded(BuildTrack);
		Boot(tutorialOver: true);
		TheGame.Instance.SetTutorExID(8);		// the race HUD tutorial was seen
		// the FINISHED banner prefab carries RaceResultBanners (its animation event calls it)
		Resources.Load<GameObject>("Prefabs/UI/hud_word_finished").AddComponent<RaceResultBanners>();
	}

	// A richer track than the player's: a round path, the clock's seconds, the ground and opponents.
	void BuildTrack(string name)
	{
		// Only a scene whose script is RacingState gets a track; menu and result scenes pass
		// through unchanged.
		if (Program.SceneScript(name) != "RacingState")
		{
			return;
		}
		// The ranking total goes onto the scene's RacingState before any track object is made.
		Obj(name).GetComponent<RacingState>().totalRanking = totalRanking;
		GameObject pathGO = new GameObject("Path");
		for (int i = 0; i < PathCount; i++)
		{
			// The objects sit evenly on a circle of radius 40. For example, i = 0 gives (0, 0,
			// 40), and i = 1 gives a = π/3, so about (34.6, 0, 20).
			double a = i * 2 * Math.PI / PathCount;
			GameObject p = new GameObject("PathObj" + i);
			p.transform.parent = pathGO.transform;
			p.transform.position = new Vector3(40f * (float)Math.Sin(a), 0f, 40f * (float)Math.Cos(a));
			p.AddComponent<PathObj>();
			path.Add(p);
		}
		// PathManager is added only after all six children are parented under Path in index order.
		pathGO.AddComponent<PathManager>();
		// The time-out test shows that entering a frame adds its value1 to the clock.
		new GameObject("CheckPointFrame01").AddComponent<CheckPointFrame>().value1 = seconds;
		new GameObject("RaceCountDown").AddComponent<RaceCountDown>();
		new GameObject("Base").AddComponent<MeshCollider>();
		for (int i = 0; i < opponentCount; i++)
		{
			GameObject ai = new GameObject("CarAI" + i);
			// Opponents line up beyond PathObj0 (which is at z = 40): z = 50, 55, 60 for i = 0, 1,
			// 2.
			ai.transform.position = new Vector3(0f, 0f, 50f + 5f * i);
			ai.AddComponent<MeshCollider>();
			CarAI carAI = ai.AddComponent<CarAI>();
			carAI.speed = opponentSpeed;
			opponents.Add(carAI);
		}
	}

	/// <summary>
	/// The lookup runs on each call, so the value always comes from the RaceTimeInfo in the current
	/// scene.
	/// </summary>
	static RaceTimeInfo TimeInfo()
	{
		return Obj("RaceTimeInfo").GetComponent<RaceTimeInfo>();
	}

	// As RaceLoad goes to the track chosen in the menus; the car lands, the count down ends.
	void StartRace(int mode, int level, int track, int opponents = 0)
	{
		// This has to be set before Go below, because BuildTrack reads it when the track scene
		// loads.
		opponentCount = opponents;
		TheGame.Instance.SetMode(mode);
		TheGame.Instance.SetLevel(level);
		TheGame.Instance.SetChampLevel(level);
		TheGame.Instance.SetTrack(track);
		TheGame.Instance.SetCar(0);
		TheGame.Instance.SetPaint(0);
		Go("RaceLoad", 0.2f);
		// The car exists only after RaceLoad, so its collider is taken here for Drive to send.
		carCollider = Obj("GameCar").GetComponent<MeshCollider>();
		Land();
		// The loop runs up to 300 frames until the count down starts the race; if the race still
		// hasn't started, the assertion below fails the test.
		for (int i = 0; i < 300 && !TheGame.Instance.RaceIsStarted(); i++)
		{
			Engine.RunFrame();
		}
		Assert.True(TheGame.Instance.RaceIsStarted());
	}

	// A championship race under way in the save at that level and track: the player fourth of four.
	void StartChampionship(int level, int track)
	{
		// BuildTrack copies this onto RacingState; together with the saved rank 4, the player
		// starts last of four.
		totalRanking = 4;
		GameSaveData.Instance().SetChampRank(4);
		GameSaveData.Instance().SetChampLevel(level);
		GameSaveData.Instance().SetChampTrack(track);
		// Three opponents plus the player make four cars.
		StartRace(1, level, track, 3);
	}

	/// <summary>
	/// Each ID indexes path. The 0.2 s wait after every object is what gives the race clock its
	/// running time.
	/// </summary>
	void Drive(params int[] pathIDs)
	{
		foreach (int id in pathIDs)
		{
			Engine.SendMessage(path[id], "OnTriggerEnter", carCollider);
			Engine.Wait(0.2f);
		}
	}

	/// <summary>
	/// With no wait, the opponent's passes all land in the same moment as the player's next step.
	/// </summary>
	void Pass(CarAI ai, params int[] pathIDs)
	{
		foreach (int id in pathIDs)
		{
			Engine.SendMessage(path[id], "OnTriggerEnter", ai.GetComponent<MeshCollider>());
		}
	}

	// Laps in order; the first 'ahead' opponents keep two path objects ahead of the player.
	void DriveLaps(int laps, int ahead = 0)
	{
		// The lead comes first: each chosen opponent passes objects 1 and 2 before the player
		// drives. If ahead exceeds the number of opponents, Take just yields all of them.
		foreach (CarAI ai in opponents.Take(ahead))
		{
			Pass(ai, 1, 2);
		}
		for (int lap = 0; lap < laps; lap++)
		{
			for (int i = 1; i <= PathCount; i++)
			{
				foreach (CarAI ai in opponents.Take(ahead))
				{
					// This keeps the opponent two objects ahead. At i = 1 it passes 3 while the
					// player passes 1; at i = 4 it passes 0 (6 % 6) against the player's 4; at i =
					// 6 it passes 2 against the player's 0.
					Pass(ai, (i + 2) % PathCount);
				}
				// When i = 6, 6 % 6 = 0, so every lap closes on the start object.
				Drive(i % PathCount);
			}
		}
	}

	// The FINISHED banner's animation ends: the result screen.
	void ResultScreen()
	{
		// The event goes to the instantiated banner's clone; the frame that follows lets the
		// result screen come up.
		Engine.SendMessage(Obj("hud_word_finished(Clone)"), "OnRaceFinishedEnded", new AnimationEvent());
		Engine.RunFrame();
	}

	[Fact]
	public void PassingThePathObjectsInOrderCountsLapsAndTheLastLapFinishesTheRace()
	{
		// With no opponents, only the player's lap count matters here.
		StartRace(2, 1, 1);
		DriveLaps(1);
		// After one lap the second-lap arrow shows; the third call to DriveLaps ends the race.
		Assert.True(Obj("lapArrow2").activeSelf);
		Assert.NotEqual("", Text("txtSpeed1"));
		DriveLaps(1);
		Assert.True(Obj("lapArrow3").activeSelf);
		Assert.True(TheGame.Instance.RaceIsStarted());
		DriveLaps(1);
		Assert.True(TheGame.Instance.RaceIsFinished());
		Assert.NotNull(Obj("hud_word_finished(Clone)"));
		AssertNoException();
	}

	[Theory]
	[InlineData(new[] { 1, 2, 4, 5, 0 }, true)]				// one path object missed: counted
	[InlineData(new[] { 1, 2, 2, 3, 4, 3, 4, 5, 0 }, true)]	// repeated, and back then on again
	[InlineData(new[] { 1, 2, 5, 0 }, false)]					// a jump of three is not counted
	[InlineData(new[] { 1, 2, 3, 4, 0, 5, 0 }, true)]			// the start object entered from another than the last is left out
	public void ALapCountsOnlyPathObjectsPassedInOrder(int[] pathIDs, bool lapCounted)
	{
		// Every sequence ends on the start object 0; lapArrow2 being active is what shows the lap
		// was counted.
		StartRace(2, 1, 1);
		Drive(pathIDs);
		Assert.Equal(lapCounted, Obj("lapArrow2").activeSelf);
		AssertNoException();
	}

	[Fact]
	public void CheckPointsAddTheirSecondsAndATimedOutRaceFailsSavesNoResultAndAKeyLeavesItAfterTheEndDelay()
	{
		// The first checkpoint gives only 4 seconds, so the race can run out of time within the
		// test.
		seconds = 4;
		// Status 1 is stored first so the test can see the failed race write 2.
		ScoresManager.Instance().SetStatus(2, 1, 1, 1);
		StartRace(2, 1, 1);
		Drive(1, 2, 3);
		// This second frame is made after the track loads; its value of 3 is added once.
		GameObject checkPoint = new GameObject("CheckPointFrame02");
		checkPoint.AddComponent<CheckPointFrame>().value1 = 3;
		int before = TimeInfo().GetCheckTime();
		Engine.SendMessage(checkPoint, "OnTriggerEnter", carCollider);
		// A second entry into the same frame adds nothing, as the assertion below shows (before +
		// 3, not + 6).
		Engine.SendMessage(checkPoint, "OnTriggerEnter", carCollider);
		Assert.Equal(before + 3, TimeInfo().GetCheckTime());
		// The clock has before + 3 seconds left. After before + 2 seconds one second remains, and
		// the next 2 seconds run past zero.
		Engine.Wait(before + 2f);
		Assert.True(TheGame.Instance.RaceIsStarted());
		Engine.Wait(2f);
		Assert.True(TheGame.Instance.RaceIsFailed());
		Assert.Equal(0, TimeInfo().GetCheckTime());
		Assert.NotNull(Obj("hud_word_failed(Clone)"));
		// The key leaves only after the end delay: after 1 s the track scene is still loaded, and
		// after 3 more TrackSelection is.
		Engine.SetKey(KeyCode.X, true);
		Engine.Wait(1f);
		Assert.Equal("easy_Desert01", Application.loadedLevelName);
		Engine.Wait(3f);
		Assert.Equal("TrackSelection", Application.loadedLevelName);
		// Reloading reads the stored data back, so these checks see what was saved and not just
		// the values in memory.
		ScoresManager.Instance().Load();
		GameSaveData.Instance().Load();
		Assert.Equal(2, ScoresManager.Instance().GetScore(2, 1, 1)._status);
		Assert.Equal(0f, ScoresManager.Instance().GetScore(2, 1, 1)._timeTotal);
		// The coins stay at 100, the same base the passing-rank tests add their rewards to.
		Assert.Equal(100, GameSaveData.Instance().GetCoins());
		AssertNoException();
	}

	[Fact]
	public void OpponentsDriveTheirPathCountItAndRankAgainstThePlayerAndStopFarBehind()
	{
		// At speed 15 the first opponent should close more than 10 units on its next object within
		// one second.
		opponentSpeed = 15f;
		StartRace(2, 1, 1, 2);
		// Two opponents and the player, with nobody past an object yet: the player shows third of
		// three.
		Assert.Equal("3", Text("txtRankNow"));
		Assert.Equal("3", Text("txtRankTotal"));
		float dist = opponents[0].distToNext;
		Engine.Wait(1f);
		Assert.True(opponents[0].distToNext < dist - 10f);
		Pass(opponents[0], 1);
		// Only the opponent's own collider is counted, so the second opponent stays at 0.
		Assert.Equal(new[] { 1, 0 }, opponents.Select(ai => ai.pathCount));
		// Two objects against the opponent's one puts the player first.
		Drive(1, 2);
		Assert.Equal("1", Text("txtRankNow"));
		Drive(3);
		// At three objects the player is three ahead of the second opponent (0) and only two ahead
		// of the first (1); only the second is switched off.
		Assert.Equal(new[] { false, true }, opponents.Select(ai => ai.deactivate));
		Vector3[] at = opponents.Select(ai => ai.transform.position).ToArray();
		Engine.Wait(0.5f);
		Assert.NotEqual(at[0], opponents[0].transform.position);
		// The switched-off opponent no longer moves, while the first keeps driving.
		Assert.Equal(at[1], opponents[1].transform.position);
		AssertNoException();
	}

	[Theory]
	[InlineData(1, false, 1)]	// behind by path objects
	[InlineData(3, false, 2)]	// ahead by path objects: the player is passed
	[InlineData(2, true, 2)]	// as many, nearer to the next one
	[InlineData(2, false, 1)]	// as many, farther from it
	public void ThePlayersRankSwapsWithAnOpponentByPathObjectsThenDistance(int opponentPassed, bool atNextObject, int rank)
	{
		StartRace(2, 1, 1, 1);
		Assert.Equal("2", Text("txtRankNow"));
		Drive(1, 2);
		Assert.Equal("1", Text("txtRankNow"));
		// Range(1, n) passes objects 1 to n. For example, n = 3 passes 1, 2 and 3, one more than
		// the player's two.
		Pass(opponents[0], Enumerable.Range(1, opponentPassed).ToArray());
		if (atNextObject)
		{
			// Path object 3 is next for both cars at two objects each; placing the opponent on it
			// puts its distance at zero.
			opponents[0].transform.position = path[3].transform.position;
		}
		Engine.Wait(0.5f);
		Assert.Equal(rank.ToString(), Text("txtRankNow"));
		AssertNoException();
	}

	[Fact]
	public void TheBannersEndShowsTheResultScreenAndItsOKLeaves()
	{
		// The saved drift bonus comes out on the result screen as "40 R.P.".
		GameSaveData.Instance().SetChampDriftBonus(40);
		StartChampionship(1, 4);
		// One opponent kept ahead over three laps puts the player second of four: "02 / 04".
		DriveLaps(3, 1);
		ResultScreen();
		Assert.Equal("City", Text("txtTrackTitle"));
		Assert.Equal("02 / 04", Text("txtDataRanking"));
		Assert.Equal("40 R.P.", Text("txtDataDrifts"));
		Assert.Equal("600", Text("txtDataPoints"));
		Assert.Equal("Good\nJob", Text("txtPostNote"));
		Assert.Equal("00:01:03", Text("txtDataBestTime"));
		Assert.Equal("00:03:43", Text("txtDataTotalTime"));
		Tap("ResultButtonOK_Tap", 2f);
		Assert.Equal("ChampionStartMenu", Application.loadedLevelName);
		AssertNoException();
	}

	[Fact]
	public void ASingleRaceSavesTheTracksStatusBestTimesAndCoins()
	{
		// Status 1 is preset; with the one opponent never passing, the player wins and status
		// becomes 7.
		ScoresManager.Instance().SetStatus(2, 1, 1, 1);
		StartRace(2, 1, 1, 1);
		DriveLaps(3);
		ResultScreen();
		Tap("ResultButtonOK_Tap", 2f);
		Assert.Equal("TrackSelection", Application.loadedLevelName);
		ScoresManager.Instance().Load();
		GameSaveData.Instance().Load();
		ScoresManager._score score = ScoresManager.Instance().GetScore(2, 1, 1);
		Assert.Equal(7, score._status);
		// The times are compared to two decimal places.
		Assert.Equal(3.43f, score._timeTotal, 2);
		Assert.Equal(1.03f, score._time1, 2);
		Assert.Equal(400, GameSaveData.Instance().GetCoins());
		AssertNoException();
	}

	[Fact]
	public void AChampionshipRaceSavesTheRankAndOpensTheNextTrack()
	{
		StartChampionship(1, 1);
		DriveLaps(3, 2);
		// Both track statuses are already saved before the result screen is shown.
		Assert.Equal(new[] { 3, 1 }, new[] { GameSaveData.Instance().GetTrackStatus(1, 1), GameSaveData.Instance().GetTrackStatus(1, 2) });
		ResultScreen();
		Tap("ResultButtonOK_Tap", 2f);
		Assert.Equal("ChampionTrackInfo", Application.loadedLevelName);
		Assert.Equal(2, TheGame.Instance.GetTrackID());
		ScoresManager.Instance().Load();
		GameSaveData.Instance().Load();
		Assert.Equal(3, GameSaveData.Instance().GetChampRank());
		Assert.Equal(2, GameSaveData.Instance().GetChampTrack());
		Assert.Equal(3, GameSaveData.Instance().GetTrackStatus("easy_Desert01"));
		Assert.Equal(new[] { 3, 1 }, new[] { ScoresManager.Instance().GetScore(1, 1, 1)._status, ScoresManager.Instance().GetScore(1, 1, 2)._status });
		// The single-race score entry for the same level and track is not touched by a
		// championship race.
		Assert.Equal(1, ScoresManager.Instance().GetScore(2, 1, 1)._status);
		Assert.Equal(100, GameSaveData.Instance().GetCoins());
		AssertNoException();
	}

	[Fact]
	public void AChallengesLastTrackSavesItsMedalTheChallengesStatusAndReward()
	{
		// The challenge's first two tracks already have statuses, so track 2 is its last.
		ChallengeSaveData.Instance().SetStatus(0, 0, 7);
		ChallengeSaveData.Instance().SetStatus(0, 1, 5);
		TheGame.Instance.LoadChallengeData();
		TheGame.Instance.SetChallenge(0);
		StartRace(3, 1, 2, 1);
		DriveLaps(3);
		ResultScreen();
		Assert.Equal("250", Text("txtDataPoints"));
		ChallengeSaveData.Instance().Load();
		GameSaveData.Instance().Load();
		Assert.Equal(7, ChallengeSaveData.Instance().GetStatus(0, 2));
		Assert.Equal(8, ChallengeSaveData.Instance().GetStatus(0));
		Assert.Equal(350, GameSaveData.Instance().GetCoins());
		AssertNoException();
		// The OK tap comes after the save checks, which run while the result screen is still up.
		Tap("ResultButtonOK_Tap", 2f);
		Assert.Equal("ChallengeStartMenu", Application.loadedLevelName);
	}

	// the second to fourth (the first: ASingleRaceSavesTheTracksStatusBestTimesAndCoins)
	[Theory]
	[InlineData(2, 150, 6)]
	[InlineData(3, 100, 5)]
	[InlineData(4, 0, 3)]
	public void ASingleRaceGivesCoinsAndAMedalByRank(int rank, int coins, int status)
	{
		ScoresManager.Instance().SetStatus(2, 1, 1, 1);
		StartRace(2, 1, 1, 3);
		// rank - 1 opponents stay ahead: rank 2 keeps one ahead and rank 4 all three.
		DriveLaps(3, rank - 1);
		// The result and the saves are checked without opening the result screen, so they are
		// written at the finish.
		Assert.Equal(rank, TheGame.Instance.GetResult().ranking);
		Assert.Equal(100 + coins, GameSaveData.Instance().GetCoins());
		Assert.Equal(status, ScoresManager.Instance().GetScore(2, 1, 1)._status);
		AssertNoException();
	}

	[Theory]
	[InlineData(2, 4, 1, 3000, 2, "- Hard mode\n\n", -1)]
	[InlineData(3, 5, 1, 7500, 4, "- Super mode\n- Car S.I.\n\n", 2)]
	[InlineData(4, 3, 3, 3602, 8, "- Extra mode\n- Car F.F.\n\n", 3)]
	[InlineData(3, 5, 4, 0, 0, null, -1)]
	public void AChampionshipsLastTrackInTheTopThreeGivesCoinsTheNextLevelAndCars(int level, int track, int rank, int coins, int unlocks, string unlockText, int carUnlocked)
	{
		StartChampionship(level, track);
		DriveLaps(3, rank - 1);
		ResultScreen();
		Tap("ResultButtonOK_Tap", 2f);
		Assert.Equal("ChampionStartMenu", Application.loadedLevelName);
		// Where nothing is unlocked, the ?. gives null when textContext is absent, which matches
		// the null row.
		Assert.Equal(unlockText, Obj("textContext")?.GetComponent<TextMesh>().text);
		GameSaveData.Instance().Load();
		ScoresManager.Instance().Load();
		Assert.Equal(100 + coins, GameSaveData.Instance().GetCoins());
		Assert.Equal(unlocks, GameSaveData.Instance().GetUnlocks());
		// The medal status is 8 - rank in the top three (rank 1 gives 7, rank 3 gives 5) and 3
		// otherwise.
		Assert.Equal(rank <= 3 ? 8 - rank : 3, ScoresManager.Instance().GetScore(1, level, track)._status);
		// Only the car in carUnlocked is expected at status 0; the other of cars 2 and 3 stays at
		// -1, and a row of -1 expects both locked.
		Assert.Equal(new[] { 2, 3 }.Select(car => car == carUnlocked ? 0 : -1), new[] { 2, 3 }.Select(car => GameSaveData.Instance().GetCarStatus(car)));
		AssertNoException();
	}
}
