/*
 * Tracks and displays per-lap race times, the player's position and a checkpoint countdown, then
 * records results and rewards when the race ends. Start sizes the lap list through SetLoop, seeds
 * the countdown from the starting checkpoint and subscribes to race events by name. Update ticks
 * the current lap clock and the countdown on each unpaused frame. EnterCheckPoint adds seconds to
 * the countdown, and OnOneLapFinish stores the finished lap and moves the clock to the next
 * display. When the last lap ends, or ForceRaceFinish is called, _finishedRacing writes save data,
 * scores, coins and unlocks for the current game mode and hands a result record to TheGame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RaceTimeInfo : MonoBehaviour
{
	private void Start()
	{
		// Counters are reset and the list is cleared before SetLoop, because SetLoop appends lap
		// entries rather than replacing them.
		this.lapCurr = 0;
		this.lapTotal = 0;
		this.checkTime = 0;
		this.checkTimeLastID = -1;
		this.lapTimes.Clear();
		// Three laps are required here, because _finishedRacing and ForceRaceFinish index lap
		// entries 0 to 2 directly.
		this.SetLoop(3);
		CheckPointFrame checkPointFrame = (CheckPointFrame)Helpers.GetComponentByName("CheckPointFrame01", typeof(CheckPointFrame));
		// Recording the starting checkpoint's ID makes EnterCheckPoint ignore it on the first
		// pass, so its value1 seconds, already in the countdown here, are not added twice.
		if (checkPointFrame)
		{
			this.checkTimeLastID = checkPointFrame.GetID();
			this.checkTime = checkPointFrame.value1;
		}
		if (this.txtRankTotal)
		{
			this.txtRankTotal.text = "0";
		}
		if (this.lapArrow2)
		{
			this.lapArrow2.SetActive(false);
		}
		if (this.lapArrow3)
		{
			this.lapArrow3.SetActive(false);
		}
		// The first lap's clock is drawn into txtSpeed1; OnOneLapFinish later moves the clock to
		// txtSpeed2 and then txtSpeed3.
		this.txtSpeedCurr = this.txtSpeed1;
		// Handlers are found by the event names given here, so each name must match a method of
		// this class.
		EventsManager.Instance.AddListener(this, "RaceCountDone");
		EventsManager.Instance.AddListener(this, "OnRankingChanged");
		EventsManager.Instance.AddListener(this, "OnOneLapFinish");
		EventsManager.Instance.AddListener(this, "EnterPathObj");
		int tutorExID = TheGame.Instance.GetTutorExID();
		// Tutorial HUD listeners are added only while the E03 bit is still clear in the tutorial
		// flags.
		if ((tutorExID & (int)TutorialEnums.TTEx.E03_ShowRaceHUD) == 0)
		{
			HudEventsManager.Instance.AddListener(this, "OnTutorShowBasicHUD");
			HudEventsManager.Instance.AddListener(this, "OnTutorShowBasicHUDEnded");
		}
		HudEventsManager.Instance.AddListener(this, "EnterCheckPoint");
	}

	private void RaceCountDone(Component sender)
	{
	}

	private void OnRankingChanged(Component sender)
	{
		// The sender is cast to GameCar. A ranking below 1, as before positions are known, is
		// shown as 1.
		GameCar gameCar = (GameCar)sender;
		int ranking = gameCar.GetCurrRanking();
		if (ranking < 1)
		{
			ranking = 1;
		}
		this.txtRankNow.text = ranking.ToString();
		this.txtRankTotal.text = TheGame.Instance.GetTotalRank().ToString();
	}

	/// <summary>
	/// Builds the result record and persists progress for the current mode. Both callers set
	/// raceFinished before calling.
	/// </summary>
	private void _finishedRacing(GameCar gameCar)
	{
		TheGame.Instance.AddRateCount();
		TheGame.Instance.SaveConfig();
		bool saveNeeded = false;
		int ranking = gameCar.GetCurrRanking();
		int carID = TheGame.Instance.GetCarID();
		int mode = TheGame.Instance.GetMode();
		// This reads exactly three lap entries, so the list must hold at least three; SetLoop(3)
		// in Start provides them.
		float totalTime = this.lapTimes[0]._total + this.lapTimes[1]._total + this.lapTimes[2]._total;
		if (ranking < 1)
		{
			ranking = 1;
		}
		TheGame._ResultData resultData = new TheGame._ResultData();
		resultData.ranking = ranking;
		resultData.rankTotal = TheGame.Instance.GetTotalRank();
		resultData.totalTime = totalTime;
		// The best lap is the smallest of the three lap totals.
		float bestTime = this.lapTimes[0]._total;
		if (this.lapTimes[1]._total < bestTime)
		{
			bestTime = this.lapTimes[1]._total;
		}
		if (this.lapTimes[2]._total < bestTime)
		{
			bestTime = this.lapTimes[2]._total;
		}
		resultData.bestTime = bestTime;
		resultData.drifts = 0;
		if (mode == TheGame.GameMode_Champ)
		{
			if (this.raceFinished)
			{
				GameSaveData.Instance().SetChampDriftBonus(Mathf.RoundToInt(gameCar.GetDriftBonus()));
				int champLevel = GameSaveData.Instance().GetChampLevel();
				int champTrack = GameSaveData.Instance().GetChampTrack();
				GameSaveData.Instance().SetChampRank(ranking);
				// Marks this championship track finished and opens the next one, both in save data
				// and in the score table.
				GameSaveData.Instance().SetTrackStatus(champLevel, champTrack, (int)TheGame.Level_Status.Finished);
				GameSaveData.Instance().SetTrackStatus(champLevel, champTrack + 1, (int)TheGame.Level_Status.New);
				ScoresManager.Instance().SetStatus(mode, champLevel, champTrack, (int)TheGame.Level_Status.Finished);
				ScoresManager.Instance().SetStatus(mode, champLevel, champTrack + 1, (int)TheGame.Level_Status.New);
				// bestTimes holds what SetTimes returns and later gates the medal status.
				bool bestTimes = ScoresManager.Instance().SetTimes(mode, champLevel, champTrack, this.lapTimes[0]._total, this.lapTimes[1]._total, this.lapTimes[2]._total, totalTime, 0f, carID);
				ScoresManager.Instance().SetStatus(TheGame.GameMode_Single, champLevel, champTrack, (int)TheGame.Level_Status.New);
				TheGame._TrackData trackData = new TheGame._TrackData();
				if (!TheGame.Instance.GetTrackData(champLevel, champTrack, ref trackData))
				{
					Debug.LogError("RaceTimeInfo : Track Data not found !!");
				}
				resultData.gameMode = TheGame.GameMode_Champ;
				resultData.gameLevel = champLevel;
				resultData.scene = trackData.scene;
				resultData.trackName = trackData.title;
				resultData.drifts = Mathf.RoundToInt(gameCar.GetDriftBonus());
				// The per-scene status is raised to Finished only if it is lower, so an existing
				// higher status is kept.
				int trackStatus = GameSaveData.Instance().GetTrackStatus(trackData.scene);
				if (trackStatus < (int)TheGame.Level_Status.Finished)
				{
					GameSaveData.Instance().SetTrackStatus(trackData.scene, (int)TheGame.Level_Status.Finished, 0);
				}
				// Finishing a Normal championship track also marks the same Easy track finished
				// and opens the following Easy single-race track.
				if (champLevel == TheGame.GameLevel_Normal)
				{
					GameSaveData.Instance().SetTrackStatus(TheGame.GameLevel_Easy, champTrack, (int)TheGame.Level_Status.Finished);
					ScoresManager.Instance().SetStatus(TheGame.GameMode_Single, TheGame.GameLevel_Easy, champTrack + 1, (int)TheGame.Level_Status.New);
					TheGame._TrackData easyTrackData = new TheGame._TrackData();
					if (TheGame.Instance.GetTrackData(TheGame.GameLevel_Easy, champTrack, ref easyTrackData))
					{
						GameSaveData.Instance().SetTrackStatus(easyTrackData.scene, (int)TheGame.Level_Status.Finished, 0);
					}
				}
				// Podium coins and unlocks are given only on the final track of the championship
				// level, and only with a top-three ranking.
				int lastTrack = TheGame.Instance.GetTrackDataCount(champLevel) - 1;
				if (champTrack >= lastTrack && ranking <= 3)
				{
					ScoresManager._score _score = ScoresManager.Instance().GetScore(mode, champLevel, champTrack);
					TheGame._CarData carData = TheGame.Instance.GetCarData(carID);
					// Coins are scaled by track level over car level and then divided by ranking.
					// Each step adds 0.5 and uses Math.Round, which rounds halves to even.
					// Example: 100 coins, track level 2, car level 4, ranking 2 gives 100 * 0.5 =
					// 50 and Round(50.5) = 50, then 50 / 2 = 25 and Round(25.5) = 26.
					float levelFactor = (float)trackData.level / (float)carData.level;
					float trackCoins = _score._coins * levelFactor;
					int coins = (int)Math.Round((double)(trackCoins + 0.5f));
					float rankCoins = (float)coins / ranking;
					coins = (int)Math.Round((double)(rankCoins + 0.5f));
					GameSaveData.Instance().AddCoins(coins);
					resultData.points = coins;
					// The unlock message is set only when AddUnlocks returns true for that mode.
					if (champLevel == TheGame.GameLevel_Normal && GameSaveData.Instance().AddUnlocks(TheGame.Unlock_HardMode))
					{
						TheGame.Instance.SetUnlockData("- Hard mode");
					}
					if (champLevel == TheGame.GameLevel_Hard && GameSaveData.Instance().AddUnlocks(TheGame.Unlock_SuperMode))
					{
						TheGame.Instance.SetUnlockData("- Super mode");
					}
					if (champLevel == TheGame.GameLevel_Super && GameSaveData.Instance().AddUnlocks(TheGame.Unlock_ExtremeMode))
					{
						TheGame.Instance.SetUnlockData("- Extra mode");
					}
					// Medal status overwrites the Finished status set earlier, and does so only
					// when SetTimes returned true.
					if (bestTimes)
					{
						if (ranking == 1)
						{
							ScoresManager.Instance().SetStatus(mode, champLevel, champTrack, (int)TheGame.Level_Status.ChampGold);
						}
						else if (ranking == 2)
						{
							ScoresManager.Instance().SetStatus(mode, champLevel, champTrack, (int)TheGame.Level_Status.ChampSilver);
						}
						else if (ranking == 3)
						{
							ScoresManager.Instance().SetStatus(mode, champLevel, champTrack, (int)TheGame.Level_Status.ChampBronze);
						}
					}
				}
				// Drift bonus coins are added on every finished championship race, podium or not.
				// After that, both the game and the save move to the next track.
				GameSaveData.Instance().AddCoins(Mathf.RoundToInt(gameCar.GetDriftBonus()));
				TheGame.Instance.SetTrack(champTrack + 1);
				GameSaveData.Instance().SetChampTrack(champTrack + 1);
				saveNeeded = true;
			}
			else
			{
				gameCar.SetDriftBonus(0f);
				GameSaveData.Instance().SetChampDriftBonus(0);
				saveNeeded = true;
			}
		}
		else if (mode == TheGame.GameMode_Single)
		{
			TheGame.Instance.SetDriftBonus(gameCar.GetDriftBonus());
			int level = TheGame.Instance.GetLevel();
			int trackID = TheGame.Instance.GetTrackID();
			// The status is Finished when raceFinished is set, otherwise Open.
			ScoresManager.Instance().SetStatus(mode, level, trackID, (!this.raceFinished) ? (int)TheGame.Level_Status.Open : (int)TheGame.Level_Status.Finished);
			bool bestTimes = ScoresManager.Instance().SetTimes(mode, level, trackID, this.lapTimes[0]._total, this.lapTimes[1]._total, this.lapTimes[2]._total, totalTime, 0f, carID);
			if (this.raceFinished)
			{
				TheGame._TrackData trackData = new TheGame._TrackData();
				TheGame.Instance.GetTrackData(level, trackID, ref trackData);
				// In single races, drift bonus coins are added only on a podium finish. They come
				// together with the same level-and-ranking coin formula used in the championship.
				if (ranking <= 3)
				{
					ScoresManager._score _score = ScoresManager.Instance().GetScore(mode, level, trackID);
					TheGame._CarData carData = TheGame.Instance.GetCarData(carID);
					float levelFactor = (float)trackData.level / (float)carData.level;
					float trackCoins = _score._coins * levelFactor;
					int coins = (int)Math.Round((double)(trackCoins + 0.5f));
					float rankCoins = (float)coins / ranking;
					coins = (int)Math.Round((double)(rankCoins + 0.5f));
					GameSaveData.Instance().AddCoins(Mathf.RoundToInt(gameCar.GetDriftBonus()));
					GameSaveData.Instance().AddCoins(coins);
					resultData.points = coins;
					if (bestTimes)
					{
						if (ranking == 1)
						{
							ScoresManager.Instance().SetStatus(TheGame.GameMode_Single, level, trackID, (int)TheGame.Level_Status.ChampGold);
						}
						else if (ranking == 2)
						{
							ScoresManager.Instance().SetStatus(TheGame.GameMode_Single, level, trackID, (int)TheGame.Level_Status.ChampSilver);
						}
						else if (ranking == 3)
						{
							ScoresManager.Instance().SetStatus(TheGame.GameMode_Single, level, trackID, (int)TheGame.Level_Status.ChampBronze);
						}
					}
				}
				else
				{
					// Off the podium, the track is still marked Finished.
					ScoresManager.Instance().SetStatus(TheGame.GameMode_Single, level, trackID, (int)TheGame.Level_Status.Finished);
				}
				resultData.gameMode = TheGame.GameMode_Single;
				resultData.gameLevel = level;
				resultData.scene = trackData.scene;
				resultData.trackName = trackData.title;
				resultData.drifts = Mathf.RoundToInt(gameCar.GetDriftBonus());
			}
			saveNeeded = true;
		}
		else if (mode == TheGame.GameMode_Challenge)
		{
			if (this.raceFinished)
			{
				int challengeID = TheGame.Instance.GetChallengeID();
				int trackID = TheGame.Instance.GetTrackID();
				// The drift bonus is truncated by the int cast here, while the coins and the
				// result below use Mathf.RoundToInt.
				ChallengeSaveData.Instance().SetTrackData(challengeID, trackID, (int)gameCar.GetDriftBonus(), totalTime);
				// Per-track status codes follow the ranking: 1st stores 7, 2nd stores 6, 3rd
				// stores 5, and any other ranking stores 3. The title tally below counts 7, 6 and
				// 5 as gold, silver and bronze.
				if (ranking == 1)
				{
					ChallengeSaveData.Instance().SetStatus(challengeID, trackID, 7);
				}
				else if (ranking == 2)
				{
					ChallengeSaveData.Instance().SetStatus(challengeID, trackID, 6);
				}
				else if (ranking == 3)
				{
					ChallengeSaveData.Instance().SetStatus(challengeID, trackID, 5);
				}
				else
				{
					ChallengeSaveData.Instance().SetStatus(challengeID, trackID, 3);
				}
				List<string> trackScenes = new List<string>();
				TheGame.Instance.GetChallengeTracks(challengeID, ref trackScenes);
				TheGame._TrackData trackData = new TheGame._TrackData();
				// trackID indexes the challenge's scene list, so it must be below the list's
				// count.
				if (!TheGame.Instance.GetTrackData(trackScenes[trackID], ref trackData))
				{
					Debug.LogError("RaceTimeInfo : Track-Data not found !!");
				}
				resultData.gameMode = TheGame.GameMode_Challenge;
				resultData.gameLevel = TheGame.Instance.GetLevel();
				resultData.scene = trackData.scene;
				resultData.trackName = trackData.title;
				resultData.drifts = Mathf.RoundToInt(gameCar.GetDriftBonus());
				resultData.ranking = ranking;
				int lastTrack = trackScenes.Count - 1;
				// The title status and completion coins are settled only after the challenge's
				// last track.
				if (trackID == lastTrack)
				{
					int challengeTitleStatus = 0;
					List<string> challengeTracks = TheGame.Instance.GetChallengeTracks(challengeID);
					int goldCount = 0;
					int silverCount = 0;
					int bronzeCount = 0;
					for (int i = 0; i < challengeTracks.Count; i++)
					{
						int status = ChallengeSaveData.Instance().GetStatus(challengeID, i);
						if (status == 5)
						{
							bronzeCount++;
						}
						if (status == 6)
						{
							silverCount++;
						}
						if (status == 7)
						{
							goldCount++;
						}
					}
					// Gold needs every track at 7. Otherwise silver is chosen when golds outnumber
					// silvers or silvers outnumber bronzes, then bronze if there is any bronze,
					// else Finished. Example with four tracks: gold, gold, bronze, none gives 2 >
					// 0, so silver; bronze, bronze, none, none gives bronze.
					if (goldCount >= challengeTracks.Count)
					{
						challengeTitleStatus = ChallengeSaveData.Status_Gold;
					}
					else if (goldCount > silverCount || silverCount > bronzeCount)
					{
						challengeTitleStatus = ChallengeSaveData.Status_Silver;
					}
					else if (bronzeCount > 0)
					{
						challengeTitleStatus = ChallengeSaveData.Status_Bronze;
					}
					else
					{
						challengeTitleStatus = ChallengeSaveData.Status_Finished;
					}
					ChallengeSaveData.Instance().SetStatus(challengeID, challengeTitleStatus);
					ChallengeSaveData.Instance().AddDone(challengeID);
					int coins = ChallengeSaveData.Instance().GetCoins(challengeID);
					GameSaveData.Instance().AddCoins(coins);
					resultData.points = coins;
				}
				GameSaveData.Instance().AddCoins(Mathf.RoundToInt(gameCar.GetDriftBonus()));
				ChallengeSaveData.Instance().Save();
			}
			saveNeeded = true;
		}
		// The result is handed to TheGame in every mode, but saves run only when one of the mode
		// branches above matched.
		TheGame.Instance.SetResult(resultData);
		if (saveNeeded)
		{
			GameSaveData.Instance().Save();
			ScoresManager.Instance().Save();
		}
	}

	/// <summary>
	/// lapCurr is advanced before the checks, so it counts completed laps. Laps that end while the
	/// race is neither started nor timed out are counted but not timed.
	/// </summary>
	private void OnOneLapFinish(Component sender)
	{
		this.lapCurr++;
		if (TheGame.Instance.RaceIsStarted() || TheGame.Instance.RaceIsTimeOut())
		{
			if (this.lapCurr >= this.lapTotal)
			{
				int index = this.lapTotal - 1;
				// _lapTime is a struct, so the list returns a copy; the edited copy must be
				// written back to the list for the change to stick.
				RaceTimeInfo._lapTime lapTime = this.lapTimes[index];
				lapTime._total = this.currLapTime._total;
				lapTime._mss = this.currLapTime._mss;
				lapTime._secs = this.currLapTime._secs;
				lapTime._mins = this.currLapTime._mins;
				this.lapTimes[index] = lapTime;
				// The time is shown as minutes, seconds and the _mss field, for example 1:05:42.
				this.txtSpeed3.text = string.Format("{0:0}:{1:00}:{2:00}", lapTime._mins, lapTime._secs, lapTime._mss);
				// raceFinished is set before _finishedRacing, which reads it to take its finished
				// branches. It also stops EnterCheckPoint from adding time.
				this.raceFinished = true;
				this._finishedRacing((GameCar)sender);
				TheGame.Instance.SetRaceStatus(TheGame.RaceFinished);
				EventsManager.Instance.Dispatch(this, "RaceFinishedEvent");
			}
			else
			{
				int index = this.lapCurr - 1;
				RaceTimeInfo._lapTime lapTime = this.lapTimes[index];
				lapTime._total = this.currLapTime._total;
				lapTime._mss = this.currLapTime._mss;
				lapTime._secs = this.currLapTime._secs;
				lapTime._mins = this.currLapTime._mins;
				this.lapTimes[index] = lapTime;
				// The next lap starts from its zeroed list entry, so the clock restarts at
				// 0:00:00.
				this.currLapTime = this.lapTimes[this.lapCurr];
				// Only laps 1 and 2 move the display and the lap arrows, matching the three fields
				// txtSpeed1 to txtSpeed3.
				if (this.lapCurr == 1)
				{
					this.txtSpeed1.text = string.Format("{0:0}:{1:00}:{2:00}", lapTime._mins, lapTime._secs, lapTime._mss);
					this.txtSpeedCurr = this.txtSpeed2;
					this.lapArrow1.SetActive(false);
					this.lapArrow2.SetActive(true);
				}
				if (this.lapCurr == 2)
				{
					this.txtSpeed2.text = string.Format("{0:0}:{1:00}:{2:00}", lapTime._mins, lapTime._secs, lapTime._mss);
					this.txtSpeedCurr = this.txtSpeed3;
					this.lapArrow2.SetActive(false);
					this.lapArrow3.SetActive(true);
				}
				// Starts a one-second delay, after which Update plays the second-lap or final-lap
				// sound.
				this.lapSfxDelay = 1f;
			}
		}
	}

	private void EnterCheckPoint(Component sender)
	{
		if (this.raceFinished)
		{
			return;
		}
		CheckPointFrame checkPointFrame = (CheckPointFrame)sender;
		// Passing the same checkpoint twice in a row adds nothing; only a change of checkpoint ID
		// counts.
		if (checkPointFrame && this.checkTimeLastID != checkPointFrame.GetID())
		{
			this.checkTimeLastID = checkPointFrame.GetID();
			// Each lap reads its own bonus from the checkpoint: value1 on the first lap, value2 on
			// the second and value3 on the third.
			if (this.lapCurr < this.lapTotal)
			{
				if (this.lapCurr == 0)
				{
					this.checkTime += checkPointFrame.value1;
				}
				else if (this.lapCurr == 1)
				{
					this.checkTime += checkPointFrame.value2;
				}
				else if (this.lapCurr == 2)
				{
					this.checkTime += checkPointFrame.value3;
				}
			}
			// Reaching a new checkpoint after time has run out resumes the race, and Update's
			// countdown continues from the seconds just added.
			if (TheGame.Instance.RaceIsTimeOut())
			{
				TheGame.Instance.SetRaceStatus(TheGame.RaceStarted);
			}
		}
	}

	private void OnTutorShowBasicHUD(Component sender)
	{
	}

	private void OnTutorShowBasicHUDEnded(Component sender)
	{
	}

	public void ForceRaceFinish()
	{
		// Sets each of the three laps to a 9999-second total, displayed as 1:59:99, and the
		// ranking to 1 before running the normal finish.
		this.lapCurr = this.lapTotal;
		RaceTimeInfo._lapTime lapTime = this.lapTimes[0];
		lapTime._total = 9999f;
		lapTime._mss = 99;
		lapTime._secs = 59;
		lapTime._mins = 1;
		this.lapTimes[0] = lapTime;
		lapTime = this.lapTimes[1];
		lapTime._total = 9999f;
		lapTime._mss = 99;
		lapTime._secs = 59;
		lapTime._mins = 1;
		this.lapTimes[1] = lapTime;
		lapTime = this.lapTimes[2];
		lapTime._total = 9999f;
		lapTime._mss = 99;
		lapTime._secs = 59;
		lapTime._mins = 1;
		this.lapTimes[2] = lapTime;
		this.raceFinished = true;
		GameObject carObj = Helpers.GetGameObjByName("GameCar");
		if (carObj)
		{
			GameCar gameCar = carObj.GetComponent<GameCar>();
			if (gameCar)
			{
				gameCar.SetCurrRanking(1);
				this._finishedRacing(gameCar);
			}
			// The race status and the finished event follow only when a GameCar object is found,
			// even if that object lacks the GameCar component.
			TheGame.Instance.SetRaceStatus(TheGame.RaceFinished);
			EventsManager.Instance.Dispatch(this, "RaceFinishedEvent");
		}
	}

	public void SetLapTime(int lapID, float fTime)
	{
		if (this.lapTimes.Count < lapID)
		{
		}
	}

	public void SetLoop(int lapCount)
	{
		// Zero or negative counts are ignored. More than three is capped at three, the number of
		// lap displays.
		if (lapCount <= 0)
		{
			return;
		}
		if (lapCount > 3)
		{
			lapCount = 3;
		}
		for (int i = 0; i < lapCount; i++)
		{
			RaceTimeInfo._lapTime item;
			item._delta = 0f;
			item._total = 0f;
			item._mss = 0;
			item._secs = 0;
			item._mins = 0;
			this.lapTimes.Add(item);
		}
		this.lapCurr = 0;
		this.lapTotal = lapCount;
		// currLapTime is a copy of the first entry, not a reference, so OnOneLapFinish must copy
		// it back into the list.
		this.currLapTime = this.lapTimes[this.lapCurr];
	}

	public void SetP2P(int checkPtCount)
	{
	}

	public int GetCheckTime()
	{
		return this.checkTime;
	}

	public float GetLapTime(int lapID)
	{
		// Returns 0 for an ID past the end of the list; negative IDs are not checked.
		return (lapID >= this.lapTimes.Count) ? 0f : this.lapTimes[lapID]._total;
	}

	/// <summary>
	/// Sums every entry in the list, including laps not yet run, which hold 0.
	/// </summary>
	public float GetTotalLapTime()
	{
		float total = 0f;
		for (int i = 0; i < this.lapTimes.Count; i++)
		{
			RaceTimeInfo._lapTime lapTime = this.lapTimes[i];
			total += lapTime._total;
		}
		return total;
	}

	private void Update()
	{
		if (TheGame.Instance.IsPaused())
		{
			return;
		}
		// The lap clock and the countdown advance only while the race is started. The time-out
		// branch below keeps the clock running without the countdown.
		if (TheGame.Instance.RaceIsStarted())
		{
			this.currLapTime._delta += Time.deltaTime;
			this.currLapTime._total += Time.deltaTime;
			// _mss shows hundredths of the current second, and _delta carries the fraction between
			// frames. Example: _delta 0.37 displays as 37.
			this.currLapTime._mss = (int)(this.currLapTime._delta * 100f);
			// Each time a full second passes, one second is taken from the checkpoint countdown.
			if (this.currLapTime._delta > 1f)
			{
				if (this.checkTime > 0)
				{
					this.checkTime--;
				}
				// At zero, the race switches to time-out, the event is sent and the countdown is
				// pinned at 0.
				if (this.checkTime <= 0)
				{
					TheGame.Instance.SetRaceStatus(TheGame.RaceTimeOut);
					EventsManager.Instance.Dispatch(this, "RaceTimeOutEvent");
					this.checkTime = 0;
				}
				this.currLapTime._delta -= 1f;
				this.currLapTime._mss = (int)this.currLapTime._delta;
				this.currLapTime._secs++;
				if (this.currLapTime._secs > 59)
				{
					this.currLapTime._mins++;
					this.currLapTime._secs = 0;
				}
			}
			this.txtSpeedCurr.text = string.Format("{0:0}:{1:00}:{2:00}", this.currLapTime._mins, this.currLapTime._secs, this.currLapTime._mss);
			// A lapSfxDelay above 0 marks a lap sound pending from OnOneLapFinish; setting it to
			// -1 once played keeps it from repeating.
			if (this.lapSfxDelay > 0f)
			{
				this.lapSfxDelay -= Time.deltaTime;
				// The sound fires when less than one frame's time remains. lapCurr 1 plays the
				// second-lap clip and lapCurr 2 plays the final-lap clip.
				if (this.lapSfxDelay < Time.deltaTime)
				{
					this.lapSfxDelay = -1f;
					if (this.lapCurr == 1)
					{
						AudioManager.Instance.PlayClip("Audios/SFX/UI/16_2ndlap", Vector3.zero);
					}
					else if (this.lapCurr == 2)
					{
						AudioManager.Instance.PlayClip("Audios/SFX/UI/17_finallap", Vector3.zero);
					}
				}
			}
		}
		// During time-out the lap clock keeps running, so the stored lap time includes the time
		// spent stalled.
		if (TheGame.Instance.RaceIsTimeOut())
		{
			this.currLapTime._delta += Time.deltaTime;
			this.currLapTime._total += Time.deltaTime;
			this.currLapTime._mss = (int)(this.currLapTime._delta * 100f);
			if (this.currLapTime._delta > 1f)
			{
				this.currLapTime._delta -= 1f;
				this.currLapTime._mss = (int)this.currLapTime._delta;
				this.currLapTime._secs++;
				if (this.currLapTime._secs > 59)
				{
					this.currLapTime._mins++;
					this.currLapTime._secs = 0;
				}
			}
			this.txtSpeedCurr.text = string.Format("{0:0}:{1:00}:{2:00}", this.currLapTime._mins, this.currLapTime._secs, this.currLapTime._mss);
		}
	}

	/// <summary>
	/// Lap time displays for laps 1 to 3. The current one is ticked through txtSpeedCurr and stays
	/// fixed once its lap ends.
	/// </summary>
	public TextMesh txtSpeed1;

	public TextMesh txtSpeed2;

	public TextMesh txtSpeed3;

	/// <summary>
	/// The current position and the field size, both written in OnRankingChanged.
	/// </summary>
	public TextMesh txtRankNow;

	public TextMesh txtRankTotal;

	/// <summary>
	/// Markers for the lap in progress; OnOneLapFinish turns the previous one off and the next one
	/// on.
	/// </summary>
	public GameObject lapArrow1;

	public GameObject lapArrow2;

	public GameObject lapArrow3;

	/// <summary>
	/// Clock of the lap being run, a struct copy that is written into lapTimes when the lap ends.
	/// </summary>
	private RaceTimeInfo._lapTime currLapTime;

	private TextMesh txtSpeedCurr;

	/// <summary>
	/// Laps completed so far, from 0 up to lapTotal.
	/// </summary>
	private int lapCurr;

	private int lapTotal;

	/// <summary>
	/// Countdown in whole seconds, decreased once per second in Update and increased at
	/// checkpoints; reaching 0 means time-out.
	/// </summary>
	private int checkTime;

	private bool raceFinished;

	private List<RaceTimeInfo._lapTime> lapTimes = new List<RaceTimeInfo._lapTime>();

	/// <summary>
	/// ID of the last checkpoint counted, or -1 before any is set.
	/// </summary>
	private int checkTimeLastID = -1;

	/// <summary>
	/// Seconds until the lap sound plays; a negative value means none is pending.
	/// </summary>
	private float lapSfxDelay = -1f;

	/// <summary>
	/// A lap time split into minutes, seconds and hundredths, plus the running total in seconds.
	/// </summary>
	public struct _lapTime
	{
		/// <summary>
		/// startTime seeds _delta, the fraction of a second carried into the clock.
		/// </summary>
		public _lapTime(float startTime)
		{
			this._delta = startTime;
			this._total = 0f;
			this._mss = 0;
			this._secs = 0;
			this._mins = 0;
		}

		public float _delta;

		public float _total;

		public int _mss;

		public int _secs;

		public int _mins;
	}
}
