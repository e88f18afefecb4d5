using System;
using System.Collections.Generic;
using UnityEngine;

public class RaceTimeInfo : MonoBehaviour
{
	private void Start()
	{
		this.lapCurr = 0;
		this.lapTotal = 0;
		this.checkTime = 0;
		this.checkTimeLastID = -1;
		this.lapTimes.Clear();
		this.SetLoop(3);
		CheckPointFrame checkPointFrame = (CheckPointFrame)Helpers.GetComponentByName("CheckPointFrame01", typeof(CheckPointFrame));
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
		this.txtSpeedCurr = this.txtSpeed1;
		EventsManager.Instance.AddListener(this, "RaceCountDone");
		EventsManager.Instance.AddListener(this, "OnRankingChanged");
		EventsManager.Instance.AddListener(this, "OnOneLapFinish");
		EventsManager.Instance.AddListener(this, "EnterPathObj");
		int tutorExID = TheGame.Instance.GetTutorExID();
		if ((tutorExID & 8) == 0)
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
		GameCar component = (GameCar)sender;
		int num = component.GetCurrRanking();
		if (num < 1)
		{
			num = 1;
		}
		this.txtRankNow.text = num.ToString();
		this.txtRankTotal.text = TheGame.Instance.GetTotalRank().ToString();
	}

	private void _finishedRacing(GameCar gameCar)
	{
		TheGame.Instance.AddRateCount();
		TheGame.Instance.SaveConfig();
		bool flag = false;
		int num = gameCar.GetCurrRanking();
		int carID = TheGame.Instance.GetCarID();
		int mode = TheGame.Instance.GetMode();
		float num2 = this.lapTimes[0]._total + this.lapTimes[1]._total + this.lapTimes[2]._total;
		if (num < 1)
		{
			num = 1;
		}
		TheGame._ResultData resultData = new TheGame._ResultData();
		resultData.ranking = num;
		resultData.rankTotal = TheGame.Instance.GetTotalRank();
		resultData.totalTime = num2;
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
		if (mode == 1)
		{
			if (this.raceFinished)
			{
				GameSaveData.Instance().SetChampDriftBonus(Mathf.RoundToInt(gameCar.GetDriftBonus()));
				int champLevel = GameSaveData.Instance().GetChampLevel();
				int champTrack = GameSaveData.Instance().GetChampTrack();
				GameSaveData.Instance().SetChampRank(num);
				GameSaveData.Instance().SetTrackStatus(champLevel, champTrack, 3);
				GameSaveData.Instance().SetTrackStatus(champLevel, champTrack + 1, 1);
				ScoresManager.Instance().SetStatus(mode, champLevel, champTrack, 3);
				ScoresManager.Instance().SetStatus(mode, champLevel, champTrack + 1, 1);
				bool flag2 = ScoresManager.Instance().SetTimes(mode, champLevel, champTrack, this.lapTimes[0]._total, this.lapTimes[1]._total, this.lapTimes[2]._total, num2, 0f, carID);
				ScoresManager.Instance().SetStatus(2, champLevel, champTrack, 1);
				TheGame._TrackData trackData = new TheGame._TrackData();
				if (!TheGame.Instance.GetTrackData(champLevel, champTrack, ref trackData))
				{
					Debug.LogError("RaceTimeInfo : Track Data not found !!");
				}
				resultData.gameMode = 1;
				resultData.gameLevel = champLevel;
				resultData.scene = trackData.scene;
				resultData.trackName = trackData.title;
				resultData.drifts = Mathf.RoundToInt(gameCar.GetDriftBonus());
				int trackStatus = GameSaveData.Instance().GetTrackStatus(trackData.scene);
				if (trackStatus < 3)
				{
					GameSaveData.Instance().SetTrackStatus(trackData.scene, 3, 0);
				}
				if (champLevel == 2)
				{
					GameSaveData.Instance().SetTrackStatus(1, champTrack, 3);
					ScoresManager.Instance().SetStatus(2, 1, champTrack + 1, 1);
					TheGame._TrackData trackData2 = new TheGame._TrackData();
					if (TheGame.Instance.GetTrackData(1, champTrack, ref trackData2))
					{
						GameSaveData.Instance().SetTrackStatus(trackData2.scene, 3, 0);
					}
				}
				int num3 = TheGame.Instance.GetTrackDataCount(champLevel) - 1;
				if (champTrack >= num3 && num <= 3)
				{
					ScoresManager._score _score = ScoresManager.Instance().GetScore(mode, champLevel, champTrack);
					TheGame._CarData carData = TheGame.Instance.GetCarData(carID);
					float num4 = (float)trackData.level / (float)carData.level;
					float num5 = _score._coins * num4;
					int num6 = (int)Math.Round((double)(num5 + 0.5f));
					float num7 = (float)num6 / num;
					num6 = (int)Math.Round((double)(num7 + 0.5f));
					GameSaveData.Instance().AddCoins(num6);
					resultData.points = num6;
					if (champLevel == 2 && GameSaveData.Instance().AddUnlocks(2))
					{
						TheGame.Instance.SetUnlockData("- Hard mode");
					}
					if (champLevel == 3 && GameSaveData.Instance().AddUnlocks(4))
					{
						TheGame.Instance.SetUnlockData("- Super mode");
					}
					if (champLevel == 4 && GameSaveData.Instance().AddUnlocks(8))
					{
						TheGame.Instance.SetUnlockData("- Extra mode");
					}
					if (flag2)
					{
						if (num == 1)
						{
							ScoresManager.Instance().SetStatus(mode, champLevel, champTrack, 7);
						}
						else if (num == 2)
						{
							ScoresManager.Instance().SetStatus(mode, champLevel, champTrack, 6);
						}
						else if (num == 3)
						{
							ScoresManager.Instance().SetStatus(mode, champLevel, champTrack, 5);
						}
					}
				}
				int num8 = Mathf.RoundToInt(gameCar.GetDriftBonus());
				GameSaveData.Instance().AddCoins(num8);
				TheGame.Instance.SetTrack(champTrack + 1);
				GameSaveData.Instance().SetChampTrack(champTrack + 1);
				flag = true;
			}
			else
			{
				gameCar.SetDriftBonus(0f);
				GameSaveData.Instance().SetChampDriftBonus(0);
				flag = true;
			}
		}
		else if (mode == 2)
		{
			TheGame.Instance.SetDriftBonus(gameCar.GetDriftBonus());
			int level = TheGame.Instance.GetLevel();
			int trackID = TheGame.Instance.GetTrackID();
			ScoresManager.Instance().SetStatus(mode, level, trackID, (!this.raceFinished) ? 2 : 3);
			bool flag3 = ScoresManager.Instance().SetTimes(mode, level, trackID, this.lapTimes[0]._total, this.lapTimes[1]._total, this.lapTimes[2]._total, num2, 0f, carID);
			if (this.raceFinished)
			{
				TheGame._TrackData trackData3 = new TheGame._TrackData();
				TheGame.Instance.GetTrackData(level, trackID, ref trackData3);
				if (num <= 3)
				{
					ScoresManager._score _score2 = ScoresManager.Instance().GetScore(mode, level, trackID);
					TheGame._CarData carData2 = TheGame.Instance.GetCarData(carID);
					float num9 = (float)trackData3.level / (float)carData2.level;
					float num10 = _score2._coins * num9;
					int num11 = (int)Math.Round((double)(num10 + 0.5f));
					float num12 = (float)num11 / num;
					num11 = (int)Math.Round((double)(num12 + 0.5f));
					int num13 = Mathf.RoundToInt(gameCar.GetDriftBonus());
					GameSaveData.Instance().AddCoins(num13);
					GameSaveData.Instance().AddCoins(num11);
					resultData.points = num11;
					if (flag3)
					{
						if (num == 1)
						{
							ScoresManager.Instance().SetStatus(2, level, trackID, 7);
						}
						else if (num == 2)
						{
							ScoresManager.Instance().SetStatus(2, level, trackID, 6);
						}
						else if (num == 3)
						{
							ScoresManager.Instance().SetStatus(2, level, trackID, 5);
						}
					}
				}
				else
				{
					ScoresManager.Instance().SetStatus(2, level, trackID, 3);
				}
				resultData.gameMode = 2;
				resultData.gameLevel = level;
				resultData.scene = trackData3.scene;
				resultData.trackName = trackData3.title;
				resultData.drifts = Mathf.RoundToInt(gameCar.GetDriftBonus());
			}
			flag = true;
		}
		else if (mode == 3)
		{
			if (this.raceFinished)
			{
				int challengeID = TheGame.Instance.GetChallengeID();
				int trackID2 = TheGame.Instance.GetTrackID();
				ChallengeSaveData.Instance().SetTrackData(challengeID, trackID2, (int)gameCar.GetDriftBonus(), num2);
				if (num == 1)
				{
					ChallengeSaveData.Instance().SetStatus(challengeID, trackID2, 7);
				}
				else if (num == 2)
				{
					ChallengeSaveData.Instance().SetStatus(challengeID, trackID2, 6);
				}
				else if (num == 3)
				{
					ChallengeSaveData.Instance().SetStatus(challengeID, trackID2, 5);
				}
				else
				{
					ChallengeSaveData.Instance().SetStatus(challengeID, trackID2, 3);
				}
				List<string> list = new List<string>();
				TheGame.Instance.GetChallengeTracks(challengeID, ref list);
				TheGame._TrackData trackData4 = new TheGame._TrackData();
				if (!TheGame.Instance.GetTrackData(list[trackID2], ref trackData4))
				{
					Debug.LogError("RaceTimeInfo : Track-Data not found !!");
				}
				resultData.gameMode = 3;
				resultData.gameLevel = TheGame.Instance.GetLevel();
				resultData.scene = trackData4.scene;
				resultData.trackName = trackData4.title;
				resultData.drifts = Mathf.RoundToInt(gameCar.GetDriftBonus());
				resultData.ranking = num;
				int num14 = list.Count - 1;
				if (trackID2 == num14)
				{
					int challengeTitleStatus = 0;
					List<string> challengeTracks = TheGame.Instance.GetChallengeTracks(challengeID);
					int num15 = 0;
					int num16 = 0;
					int num17 = 0;
					for (int i = 0; i < challengeTracks.Count; i++)
					{
						int status = ChallengeSaveData.Instance().GetStatus(challengeID, i);
						if (status == 5)
						{
							num17++;
						}
						if (status == 6)
						{
							num16++;
						}
						if (status == 7)
						{
							num15++;
						}
					}
					if (num15 >= challengeTracks.Count)
					{
						challengeTitleStatus = 9;
					}
					else if (num15 > num16 || num16 > num17)
					{
						challengeTitleStatus = 8;
					}
					else if (num17 > 0)
					{
						challengeTitleStatus = 7;
					}
					else
					{
						challengeTitleStatus = 3;
					}
					ChallengeSaveData.Instance().SetStatus(challengeID, challengeTitleStatus);
					ChallengeSaveData.Instance().AddDone(challengeID);
					int coins = ChallengeSaveData.Instance().GetCoins(challengeID);
					GameSaveData.Instance().AddCoins(coins);
					resultData.points = coins;
				}
				int num18 = Mathf.RoundToInt(gameCar.GetDriftBonus());
				GameSaveData.Instance().AddCoins(num18);
				ChallengeSaveData.Instance().Save();
			}
			flag = true;
		}
		TheGame.Instance.SetResult(resultData);
		if (flag)
		{
			GameSaveData.Instance().Save();
			ScoresManager.Instance().Save();
		}
	}

	private void OnOneLapFinish(Component sender)
	{
		this.lapCurr++;
		if (TheGame.Instance.RaceIsStarted() || TheGame.Instance.RaceIsTimeOut())
		{
			if (this.lapCurr >= this.lapTotal)
			{
				int index = this.lapTotal - 1;
				RaceTimeInfo._lapTime value = this.lapTimes[index];
				value._total = this.currLapTime._total;
				value._mss = this.currLapTime._mss;
				value._secs = this.currLapTime._secs;
				value._mins = this.currLapTime._mins;
				this.lapTimes[index] = value;
				this.txtSpeed3.text = string.Format("{0:0}:{1:00}:{2:00}", value._mins, value._secs, value._mss);
				this.raceFinished = true;
				this._finishedRacing((GameCar)sender);
				TheGame.Instance.SetRaceStatus(4);
				EventsManager.Instance.Dispatch(this, "RaceFinishedEvent");
			}
			else
			{
				int index2 = this.lapCurr - 1;
				RaceTimeInfo._lapTime value2 = this.lapTimes[index2];
				value2._total = this.currLapTime._total;
				value2._mss = this.currLapTime._mss;
				value2._secs = this.currLapTime._secs;
				value2._mins = this.currLapTime._mins;
				this.lapTimes[index2] = value2;
				this.currLapTime = this.lapTimes[this.lapCurr];
				if (this.lapCurr == 1)
				{
					this.txtSpeed1.text = string.Format("{0:0}:{1:00}:{2:00}", value2._mins, value2._secs, value2._mss);
					this.txtSpeedCurr = this.txtSpeed2;
					this.lapArrow1.SetActive(false);
					this.lapArrow2.SetActive(true);
				}
				if (this.lapCurr == 2)
				{
					this.txtSpeed2.text = string.Format("{0:0}:{1:00}:{2:00}", value2._mins, value2._secs, value2._mss);
					this.txtSpeedCurr = this.txtSpeed3;
					this.lapArrow2.SetActive(false);
					this.lapArrow3.SetActive(true);
				}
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
		if (checkPointFrame && this.checkTimeLastID != checkPointFrame.GetID())
		{
			this.checkTimeLastID = checkPointFrame.GetID();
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
			if (TheGame.Instance.RaceIsTimeOut())
			{
				TheGame.Instance.SetRaceStatus(2);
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
		this.lapCurr = this.lapTotal;
		RaceTimeInfo._lapTime value = this.lapTimes[0];
		value._total = 9999f;
		value._mss = 99;
		value._secs = 59;
		value._mins = 1;
		this.lapTimes[0] = value;
		value = this.lapTimes[1];
		value._total = 9999f;
		value._mss = 99;
		value._secs = 59;
		value._mins = 1;
		this.lapTimes[1] = value;
		value = this.lapTimes[2];
		value._total = 9999f;
		value._mss = 99;
		value._secs = 59;
		value._mins = 1;
		this.lapTimes[2] = value;
		this.raceFinished = true;
		GameObject gameObjByName = Helpers.GetGameObjByName("GameCar");
		if (gameObjByName)
		{
			GameCar component = gameObjByName.GetComponent<GameCar>();
			if (component)
			{
				component.SetCurrRanking(1);
				this._finishedRacing(component);
			}
			TheGame.Instance.SetRaceStatus(4);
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
		return (lapID >= this.lapTimes.Count) ? 0f : this.lapTimes[lapID]._total;
	}

	public float GetTotalLapTime()
	{
		float num = 0f;
		for (int i = 0; i < this.lapTimes.Count; i++)
		{
			RaceTimeInfo._lapTime lapTime = this.lapTimes[i];
			num += lapTime._total;
		}
		return num;
	}

	private void Update()
	{
		if (TheGame.Instance.IsPaused())
		{
			return;
		}
		if (TheGame.Instance.RaceIsStarted())
		{
			this.currLapTime._delta += Time.deltaTime;
			this.currLapTime._total += Time.deltaTime;
			this.currLapTime._mss = (int)(this.currLapTime._delta * 100f);
			if (this.currLapTime._delta > 1f)
			{
				if (this.checkTime > 0)
				{
					this.checkTime--;
				}
				if (this.checkTime <= 0)
				{
					TheGame.Instance.SetRaceStatus(3);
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
			if (this.lapSfxDelay > 0f)
			{
				this.lapSfxDelay -= Time.deltaTime;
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

	public TextMesh txtSpeed1;

	public TextMesh txtSpeed2;

	public TextMesh txtSpeed3;

	public TextMesh txtRankNow;

	public TextMesh txtRankTotal;

	public GameObject lapArrow1;

	public GameObject lapArrow2;

	public GameObject lapArrow3;

	private RaceTimeInfo._lapTime currLapTime;

	private TextMesh txtSpeedCurr;

	private int lapCurr;

	private int lapTotal;

	private int checkTime;

	private bool raceFinished;

	private List<RaceTimeInfo._lapTime> lapTimes = new List<RaceTimeInfo._lapTime>();

	private int checkTimeLastID = -1;

	private float lapSfxDelay = -1f;

	public struct _lapTime
	{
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
