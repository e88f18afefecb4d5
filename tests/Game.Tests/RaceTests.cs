/*
 * Tests what happens before and during a race: the car selection screens, the race start, pause
 * and retire. It also tests race components on their own: the count down, the controller panel,
 * the two-tap button, CarAI path counting and CarAIManager ranking. The constructor registers
 * Program.BuildTrack and a hook that records the log count at every scene load, which bounds the
 * log check in the retire test. StartRace uses Choose to set the menu choices, loads RaceLoad and
 * times its waits around the HUD tutorial and the count down. Component tests build bare
 * GameObjects and listen through Recorder, which listens on both event buses.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The race's start, pause and retire, and the car selections before it. No track scene ships: each track
// gets the objects the player gives it (a "Path" loop of four path objects, "CheckPointFrame01", the
// RaceCountDown, the track's one car); RacingState makes the car, the HUD and the controller from their placeholder prefabs.
public class RaceTests : GameTest
{
	/// <summary>
	/// This is updated on every scene load, so it holds the log count from when the latest scene
	/// loaded.
	/// </summary>
	int logsBeforeScene;

	public RaceTests()
	{
		OnSceneLoaded(Program.BuildTrack);
		OnSceneLoaded(name => logsBeforeScene = Logs.Count);
		Boot(tutorialOver: true);
	}

	/// <summary>
	/// The frame run after setting the key is what lets components see the key change.
	/// </summary>
	static void Press(KeyCode key, bool down = true)
	{
		Engine.SetKey(key, down);
		Engine.RunFrame();
	}

	static void Choose(int mode, int track)
	{
		TheGame.Instance.SetMode(mode);
		TheGame.Instance.SetLevel(1);
		TheGame.Instance.SetChampLevel(1);
		TheGame.Instance.SetChallenge(0);
		TheGame.Instance.SetTrack(track);
		TheGame.Instance.SetCar(0);
		TheGame.Instance.SetPaint(0);
		// Loading the challenge data here means a challenge track can be looked up by the chosen
		// challenge 0.
		TheGame.Instance.LoadChallengeData();	// as ChallengeStartMenu does
	}

	// From RaceLoad: the car lands, the fader opens, the first race's HUD tutorial is closed, the count down ends.
	static void StartRace(int mode, int track)
	{
		// The 1 s wait lets the HUD tutorial overlay appear, the click closes it, and the 3.5 s
		// that follow cover the roughly three-second count down.
		Choose(mode, track);
		Go("RaceLoad", 0.2f);
		Land();
		Engine.Wait(1f);
		Click();
		Engine.Wait(3.5f);
	}

	[Fact]
	public void CarSelection_BrowsesTheOwnedCarsAndPaints_ThenStartsTheSingleRace()
	{
		// Car 2 is given status 1 and paint 2 on it; the arrow and paint taps below skip car 1 and
		// paint 1, which are not owned.
		GameSaveData.Instance().SetCarStatus(2, 1);
		GameSaveData.Instance().SetCarPaintStatus(2, 2, 2);
		Choose(TheGame.GameMode_Single, 1);
		// With -1 no car is chosen, so the screen's browsing decides the car.
		TheGame.Instance.SetCar(-1);
		Go("CarSelection");

		Tap("CarRightButton_Tap");			// car 1 is not owned: car 2
		Assert.Equal("Class 3", Text("textCarClass"));
		Tap("CarSelectPaintButton_Tap");	// paint 1 is not owned: paint 2
		Tap("CarNextButton_Tap", 2f);

		Assert.Equal(2, TheGame.Instance.GetCarID());
		Assert.Equal(2, TheGame.Instance.GetPaintID());
		Assert.Equal("easy_Desert01", Application.loadedLevelName);
		AssertNoException();
	}

	[Fact]
	public void CarSelection_InChallengeMode_StartsTheChallengesFirstTrackAndSavesItStarted()
	{
		Choose(TheGame.GameMode_Challenge, 0);
		Go("CarSelection");

		Tap("CarNextButton_Tap", 2f);

		Assert.Equal("easy_Tutorial01", Application.loadedLevelName);
		ChallengeSaveData.Instance().Load();
		Assert.Equal(0, ChallengeSaveData.Instance().GetChallengeID());
		// Starting the challenge marks it WIP in the save, which is why the save is reloaded
		// first.
		Assert.Equal(ChallengeSaveData.Status_WIP, ChallengeSaveData.Instance().GetStatus(0));
		Assert.Equal(ChallengeSaveData.Status_Disabled, ChallengeSaveData.Instance().GetStatus(0, 0));
		AssertNoException();
	}

	[Fact]
	public void ChampCarSelection_StartsTheChampionshipTrack_AndTheRaceSavesLevelTrackAndCar()
	{
		Choose(TheGame.GameMode_Champ, 1);
		Go("ChampionCarSelect");

		Tap("ChampCarNextButton_Tap", 2f);

		Assert.Equal("easy_Desert01", Application.loadedLevelName);
		GameSaveData.Instance().Load();
		Assert.Equal(1, GameSaveData.Instance().GetChampLevel());
		Assert.Equal(1, GameSaveData.Instance().GetChampTrack());
		Assert.Equal(0, GameSaveData.Instance().GetChampCar());
		// Starting the championship race also marks car 0 as used.
		Assert.Equal((int)GameSaveData._CarData_Status.USED, GameSaveData.Instance().GetCarStatus(0));
		AssertNoException();
	}

	static string Details()
	{
		// The name of the details panel's material tells which car is on show.
		return Obj("carDetails").renderer.sharedMaterial.name;
	}

	// Cars 2 and 3 owned, car 1 not, car 0 locked: from car 2 the right arrow leads on to car 3, and left
	// from car 2 finds no owned car before it and stays.
	[Theory]
	[InlineData(TheGame.GameMode_Single, "CarSelection", typeof(CarSelection), "Car")]
	[InlineData(TheGame.GameMode_Champ, "ChampionCarSelect", typeof(ChampCarSelection), "ChampCar")]
	public void CarSelections_ArrowsLeadOnlyToOwnedCars_OnEachSide(int mode, string selection, System.Type script, string prefix)
	{
		// Car 0 gets status 0 and cars 2 and 3 get status 1, giving locked, owned and owned.
		GameSaveData.Instance().SetCarStatus(0, 0);
		GameSaveData.Instance().SetCarStatus(2, 1);
		GameSaveData.Instance().SetCarStatus(3, 1);
		Choose(mode, 1);
		TheGame.Instance.SetCar(2);
		// Each selection starts from car 2: CarSelection through TheGame's car and
		// ChampCarSelection through the saved championship car.
		GameSaveData.Instance().SetChampCar(2);
		Component screen = Go(selection).GetComponent(script);
		Click();	// the car selection's tutorial overlay
		Assert.Equal("ui_car_impressr01", Details());

		// The right arrow is fetched by reflection from the field arrowRight, so both screen
		// scripts must have a public field with that name.
		TapButton((ButtonBasic)script.GetField("arrowRight").GetValue(screen), prefix + "RightButton");
		Assert.Equal("ui_car_focusr01", Details());

		Tap(prefix + "LeftButton_Tap");
		// The first left tap goes from car 3 back to car 2; the second finds no owned car before
		// car 2, so the display stays.
		Tap(prefix + "LeftButton_Tap");
		Assert.Equal("ui_car_impressr01", Details());
		AssertNoException();
	}

	// A show car's part of more than two materials: its darken layer (1) is made clean, its lights (2 ...) stay.
	[Theory]
	[InlineData("CarSelection")]
	[InlineData("ShopMainMenu")]
	public void ShowCars_KeepTheirLightMaterials(string screen)
	{
		Choose(TheGame.GameMode_Single, 1);
		GameObject body = Resources.Load<GameObject>("Prefabs/Cars/ShowMinicR01").GetComponent<ShowCar>().carBody;
		// The prefab's materials are set before the screen instantiates it, so the clone starts
		// from these three.
		body.renderer.materials = new[] { "paint", "darken", "lights" }.Select(m => Resources.Load<Material>("Materials/Car/" + m)).ToArray();

		Go(screen);

		// Names are compared without the " (Instance)" suffix that instantiated materials carry.
		Assert.Equal(new[] { "paint", "CarCleanWhite", "lights" }, Obj("ShowMinicR01(Clone)").GetComponent<ShowCar>().carBody.renderer.materials.Select(m => m.name.Replace(" (Instance)", "")));
		AssertNoException();
	}

	[Theory]
	[InlineData("TrackSelection", "CarSelection", "CarBackButton_Tap", "TrackSelection")]
	[InlineData("ChampionTrackInfo", "ChampionCarSelect", "ChampCarBackButton_Tap", "ChampionTrackInfo")]
	public void CarSelections_GoBack_WithoutACar(string from, string selection, string back, string expected)
	{
		// The mode is single even in the championship row; this test looks only at the back
		// navigation.
		Choose(TheGame.GameMode_Single, 1);
		Go(from);
		Go(selection);

		Tap(back, 2f);

		Assert.Equal(expected, Application.loadedLevelName);
		// Going back leaves no car chosen.
		Assert.Equal(-1, TheGame.Instance.GetCarID());
		AssertNoException();
	}

	[Fact]
	public void Race_MakesCarHudAndController_TheCarLands_TheHudTutorialIsClicked_AndTheCountDownStartsIt()
	{
		Choose(TheGame.GameMode_Single, 0);
		Go("RaceLoad", 0.2f);
		Assert.Equal("easy_Tutorial01", Application.loadedLevelName);
		Assert.True(Obj("GameCar").GetComponent<GameCar>());
		Assert.Equal(Obj("ControllerHUD").transform, Obj("ControllerPanel").transform.parent);
		Assert.Equal(new Vector3(0f, 2f, 0f), Obj("GameCar").transform.position);	// on the path's start

		Land();
		Engine.Wait(1f);
		Assert.True(Obj("TutorialExOverlay(Clone)").activeSelf);
		Assert.Equal(0, TheGame.Instance.GetRaceStatus());
		Assert.Equal(1, TheGame.Instance.GetTotalRank());	// no opponent on this track: the car alone

		Click();
		Engine.Wait(1f);
		Assert.Equal(1, TheGame.Instance.GetRaceStatus());
		// Closing the HUD tutorial sets bit 8 of the tutorial flags.
		Assert.Equal(8, TheGame.Instance.GetTutorExID() & 8);
		Engine.Wait(2.5f);
		Assert.Equal(2, TheGame.Instance.GetRaceStatus());
		AssertNoException();
	}

	// The player's "send PathObj0N OnTriggerEnter GameCar": three laps of its track finish a new championship's
	// first race, first of the track's one car.
	[Fact]
	public void PlayersTrack_ThreeLapsOfItsPathObjectsFinishTheRace_AndTheResultRanksTheCarFirstOfOne()
	{
		// These set up a fresh championship on level 1, track 1, with no opponents, so the result
		// is first of one.
		TheGame.Instance.SetChampNewGame(true);
		GameSaveData.Instance().SetChampLevel(1);	// as ChampCarSelection saves the chosen track
		GameSaveData.Instance().SetChampTrack(1);
		StartRace(TheGame.GameMode_Champ, 1);
		MeshCollider car = Obj("GameCar").GetComponent<MeshCollider>();
		for (int lap = 0; lap < 3; lap++)
		{
			// Each lap closes on PathObj01, and three laps finish the race.
			foreach (string pathObj in new[] { "PathObj02", "PathObj03", "PathObj04", "PathObj01" })
			{
				Engine.SendMessage(Obj(pathObj), "OnTriggerEnter", car);
				Engine.Wait(0.2f);
			}
		}
		Assert.True(TheGame.Instance.RaceIsFinished());

		// The wait covers the banners before their end is tapped through to the result screen.
		Engine.Wait(3f);
		Tap("OnRaceResultBannersEnded");
		Assert.Equal("01 / 01", Text("txtDataRanking"));
		AssertNoException();
	}

	[Fact]
	public void Pause_QOpensTheMenu_ItsSettingsChangeAndAreSaved_AndBackResumes()
	{
		StartRace(TheGame.GameMode_Single, 1);
		// Q is pressed and then released, each with its own frame.
		Press(KeyCode.Q);
		Press(KeyCode.Q, false);
		Assert.True(TheGame.Instance.IsPaused());
		TheGame._Config before = TheGame.Instance.GetConfig();

		foreach (string button in new[] { "Controls", "Cameras", "Sounds", "Musics" })
		{
			// Each tap moves one setting on by a step: controller and volumes cycle through three
			// values, and the camera style flips between 0 and 1.
			Tap("PauseButton" + button + "_Tap", 0.1f);
		}
		Assert.False(Obj("CarCameraFollow").GetComponent<CarCameraFollow>().camera.enabled);	// the front camera
		Tap("PauseButtonBack_Tap");

		Assert.False(TheGame.Instance.IsPaused());
		Assert.Equal(2, TheGame.Instance.GetRaceStatus());
		// The config is reloaded so the check sees what was saved, not just the values in memory.
		TheGame.Instance.LoadConfig();
		TheGame._Config after = TheGame.Instance.GetConfig();
		Assert.Equal(new[] { (before.controller + 1) % 3, 1 - before.camStyle, (before.volSFX + 1) % 3, (before.volBGM + 1) % 3 },
			new[] { after.controller, after.camStyle, after.volSFX, after.volBGM });
		AssertNoException();
	}

	[Theory]
	[InlineData(TheGame.GameMode_Single, false, "TrackSelection")]
	[InlineData(TheGame.GameMode_Single, true, "GameSelection")]
	[InlineData(TheGame.GameMode_Challenge, false, "ChallengeStartMenu")]
	[InlineData(TheGame.GameMode_Champ, false, "ChampionTrackInfo")]
	public void Retire_TwoTapsFailTheRace_ThenAKeyLeavesToTheModesScreen(int mode, bool tutorial, string expected)
	{
		// The championship uses track 1 and the other modes use track 0.
		StartRace(mode, mode == TheGame.GameMode_Champ ? 1 : 0);
		// The tutorial row sets status 4 and leaves to GameSelection; 99 takes the mode's normal
		// screen.
		TheGame.Instance.SetTutorStatus(tutorial ? 4 : 99);
		Press(KeyCode.Q);
		Press(KeyCode.Q, false);

		Tap("PauseButtonRetire_Tap");
		Assert.Equal("RETIRE ?", Text("textRetire"));
		// The first tap only asks "RETIRE ?" and the trigger fails the race; the 4 s wait follows
		// the trigger.
		Tap("PauseButtonRetire_Trigger", 4f);
		Assert.True(TheGame.Instance.RaceIsFailed());
		Press(KeyCode.X);
		Engine.Wait(2f);

		Assert.Equal(expected, Application.loadedLevelName);
		if (mode == TheGame.GameMode_Single)
		{
			ScoresManager.Instance().Load();
			Assert.Equal((int)TheGame.Level_Status.Open, ScoresManager.Instance().GetScore(mode, 1, 0)._status);
		}
		Assert.DoesNotContain(Logs.Take(logsBeforeScene), line => line.Contains("Exception"));	// up to the screen gone back to
	}

	// A listener of the events bus, keeping the events it got in order.
	class Recorder : MonoBehaviour
	{
		/// <summary>
		/// Events are kept in arrival order, so assertions check the sequence as well as what
		/// arrived.
		/// </summary>
		public readonly List<string> events = new List<string>();

		public void Listen(params string[] names)
		{
			// Each name is registered on both buses, so an event dispatched on either one reaches
			// the matching handler below.
			foreach (string name in names)
			{
				EventsManager.Instance.AddListener(this, name);
				HudEventsManager.Instance.AddListener(this, name);
			}
		}

		/// <summary>
		/// Each handler's name matches the event it records; Tap and Trigger are short labels for
		/// the retire button's two events.
		/// </summary>
		void RaceCountDone(Component sender) { events.Add("RaceCountDone"); }
		void CarAccelDown(Component sender) { events.Add("CarAccelDown"); }
		void CarBrakeDown(Component sender) { events.Add("CarBrakeDown"); }
		void CarPadLeftDown(Component sender) { events.Add("CarPadLeftDown"); }
		void CarPadRightDown(Component sender) { events.Add("CarPadRightDown"); }
		void PauseButtonRetire_Tap(Component sender) { events.Add("Tap"); }
		void PauseButtonRetire_Trigger(Component sender) { events.Add("Trigger"); }
	}

	[Fact]
	public void CountDown_AfterRacingPrepared_DispatchesRaceCountDoneOnceAfterThreeSeconds_AndTheRaceStarts()
	{
		Recorder recorder = new GameObject("Recorder").AddComponent<Recorder>();
		recorder.Listen("RaceCountDone");
		// A count down with no race prepared must dispatch nothing.
		new GameObject("RaceCountDown").AddComponent<RaceCountDown>();
		Engine.Wait(2f);
		Assert.Empty(recorder.events);		// nothing before the race is prepared

		// Race status 1 plus the PrepareStarted dispatch is what starts the count.
		TheGame.Instance.SetRaceStatus(1);
		HudEventsManager.Instance.Dispatch(null, RacingState.PrepareStarted);
		Engine.Wait(2.8f);
		Assert.Empty(recorder.events);
		// Nothing has arrived by 2.8 s; by 5.8 s exactly one RaceCountDone has, and the race is
		// started.
		Engine.Wait(3f);

		Assert.Equal(new[] { "RaceCountDone" }, recorder.events);
		Assert.True(TheGame.Instance.RaceIsStarted());
	}

	[Theory]
	[InlineData(KeyCode.X, 2, "CarAccelDown")]
	[InlineData(KeyCode.Z, 1, "CarBrakeDown")]
	[InlineData(KeyCode.LeftArrow, 2, "CarPadLeftDown")]
	[InlineData(KeyCode.RightArrow, 2, "CarPadRightDown")]
	[InlineData(KeyCode.X, 0, null)]
	public void ControllerPanel_HeldKeysDispatchTheirDownEvent_WhileTheRaceIsPreparedOrStarted(KeyCode key, int raceStatus, string expected)
	{
		new GameObject("ControllerPanel").AddComponent<ControllerPanel>();
		Recorder recorder = new GameObject("Recorder").AddComponent<Recorder>();
		recorder.Listen("CarAccelDown", "CarBrakeDown", "CarPadLeftDown", "CarPadRightDown");
		TheGame.Instance.SetRaceStatus(raceStatus);
		Engine.RunFrame();

		// The key is held across two frames (one inside Press and one here), and two down events
		// are expected; race status 0 expects none.
		Press(key);
		Engine.RunFrame();

		Assert.Equal(expected == null ? new string[0] : new[] { expected, expected }, recorder.events);
	}

	[Fact]
	public void ButtonTrigger_FirstTapAsks_NextOneTriggers_AndResetStartsOver()
	{
		ButtonTrigger button = new GameObject("PauseButtonRetire").AddComponent<ButtonTrigger>();
		Recorder recorder = new GameObject("Recorder").AddComponent<Recorder>();
		recorder.Listen("PauseButtonRetire_Tap", "PauseButtonRetire_Trigger");

		// The first tap asks and the second triggers; the third starts over and asks again.
		Engine.SendMessage(button.gameObject, "OnMouseUpAsButton");
		Engine.SendMessage(button.gameObject, "OnMouseUpAsButton");
		Engine.SendMessage(button.gameObject, "OnMouseUpAsButton");
		// After the reset the next tap asks again, and with inputs off the last tap records
		// nothing, giving Tap, Trigger, Tap, Tap.
		button.ResetTrigger();
		Engine.SendMessage(button.gameObject, "OnMouseUpAsButton");
		button.allowInputs = false;
		Engine.SendMessage(button.gameObject, "OnMouseUpAsButton");

		Assert.Equal(new[] { "Tap", "Trigger", "Tap", "Tap" }, recorder.events);
	}

	// The opponents of a race built here: a Path of 6, CarAI cars with their MeshCollider named after them.
	static List<CarAI> Opponents(int count, out List<GameObject> path)
	{
		// The manager is cleared so it ranks only the cars made here.
		CarAIManager.Instance.Clear();
		GameObject pathGO = new GameObject("Path");
		path = new List<GameObject>();
		for (int i = 0; i < 6; i++)
		{
			GameObject p = new GameObject("PathObj0" + i);
			p.transform.parent = pathGO.transform;
			p.AddComponent<PathObj>();
			path.Add(p);
		}
		pathGO.AddComponent<PathManager>();
		List<CarAI> cars = new List<CarAI>();
		for (int i = 0; i < count; i++)
		{
			GameObject car = new GameObject("CarAI0" + i);
			car.AddComponent<MeshCollider>();
			cars.Add(car.AddComponent<CarAI>());
		}
		// One frame lets the new components start before the test drives them.
		Engine.RunFrame();
		return cars;
	}

	[Fact]
	public void CarAI_CountsThePathObjectsItsOwnColliderEnters_OneOrTwoAhead()
	{
		List<GameObject> path;
		List<CarAI> cars = Opponents(2, out path);
		Collider own = cars[0].GetComponent<MeshCollider>();

		foreach (int id in new[] { 1, 2, 4, 5, 0, 3 })		// 4 and 5 passed, 0 (a lap) and 3 too far on
		{
			Engine.SendMessage(path[id], "OnTriggerEnter", own);
		}
		// The second car's own collider on object 1 gives it a count of 1, separate from the first
		// car's.
		Engine.SendMessage(path[1], "OnTriggerEnter", cars[1].GetComponent<MeshCollider>());

		Assert.Equal(new[] { 6, 1 }, cars.Select(c => c.pathCount));
	}

	[Theory]
	[InlineData(TheGame.GameMode_Single, 0, new[] { 2, 1, 3 })]
	[InlineData(TheGame.GameMode_Champ, 2, new[] { 3, 1, 4 })]
	public void CarAIManager_RanksTheOpponentsByTheirPlaceOnThePath_AroundThePlayersRank(int mode, int champRank, int[] ranks)
	{
		List<GameObject> path;
		List<CarAI> cars = Opponents(3, out path);
		// Cars 0 and 1 are both two objects on, with car 1 nearer its next one; car 2 is one
		// object behind.
		cars[0].pathCount = 2; cars[0].distToNext = 5f;
		cars[1].pathCount = 2; cars[1].distToNext = 1f;
		cars[2].pathCount = 1; cars[2].distToNext = 0f;
		TheGame.Instance.SetMode(mode);
		TheGame.Instance.SetRank(champRank);

		CarAIManager.Instance.PrepareRankings();
		// Finishing the race also switches every opponent off, as the assertion on deactivate
		// checks.
		CarAIManager.Instance.FinishedRacing();

		Assert.Equal(3, CarAIManager.Instance.Count);
		// The cars order as car 1, car 0, car 2. With the player at rank 0 they take 1, 2, 3; in
		// the championship row the player's rank 2 is skipped, giving 1, 3, 4.
		Assert.Equal(ranks, Enumerable.Range(0, 3).Select(i => CarAIManager.Instance.GetCar(i).rank));
		Assert.All(cars, car => Assert.True(car.deactivate));
		// An index past the three cars returns null.
		Assert.Null(CarAIManager.Instance.GetCar(3));
	}
}
