/*
 * Holds the game's shared session state in one persistent Unity component: the saved settings
 * record, the current car, paint, track, race status and ranks, and the tables of tracks, cars,
 * paints and challenges read from XML text assets under Resources/Settings. Nearly every field is
 * static, so callers reach the state through Instance, which finds or creates the object, and
 * Awake keeps only the first copy alive across scene loads. LoadConfig must run before the track,
 * car and paint getters return anything: it reads the colon-separated settings file from
 * persistent storage, or writes a new one, and then fills the tables. LoadChallengeData fills the
 * challenge lists separately. During a race, SetRaceStatus(RacePrepare) subscribes to the
 * countdown and pause events, and the handlers near the end move the status to started and toggle
 * Paused.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

public class TheGame : MonoBehaviour
{
	/// <summary>
	/// Event names passed to HudEventsManager in SetRaceStatus; the private handlers
	/// OnGamePauseEvent and OnGameResumeEvent carry the same names as these strings.
	/// </summary>
	public const string GamePauseEvent  = "OnGamePauseEvent";
	public const string GameResumeEvent = "OnGameResumeEvent";
	
	public const string RaceFinishedEvent = "RaceFinishedEvent";
	public const string RaceFailedEvent   = "RaceFailedEvent";
	public const string RaceTimeOutEvent  = "RaceTimeOutEvent";
	
	public const string RaceGoRetireEvent = "RaceGoRetireEvent";

	public const string GameShowUnityAds = "GameShowUnityAds";

	public static int AdsCount   = 1;

	/// <summary>
	/// Values stored in _Config.gameMode and set through SetMode.
	/// </summary>
	public const int GameMode_Champ = 1;
	public const int GameMode_Single = 2;
	public const int GameMode_Challenge = 3;

	/// <summary>
	/// Difficulty levels in ascending order; SetLevel clamps any input to 1..5, and each level
	/// selects one of the five track lists below.
	/// </summary>
	public const int GameLevel_Easy = 1;
	public const int GameLevel_Normal = 2;
	public const int GameLevel_Hard = 3;
	public const int GameLevel_Super = 4;
	public const int GameLevel_Extra = 5;
	
	/// <summary>
	/// The settings record that SaveConfig writes and LoadConfig reads back in field order. It is a
	/// struct, so GetConfig hands out a copy, and edits to that copy are lost unless they are
	/// passed back through SetConfig.
	/// </summary>
	public struct _Config
	{
		public int version;
		public int gameMode;
		public int gameLevel;

		public int controller;
		public int camStyle;
		public int sensitive;
		public int volSFX;
		public int volBGM;
		/// <summary>
		/// Bit set of AppOptions_ flags.
		/// </summary>
		public int options;

		public int rateCount;

		public int tutorBase;
		public int tutorEx;
		/// <summary>
		/// Status 99 marks the tutorial as done; IsTutorActive is true for any lower value.
		/// </summary>
		public int tutorStatus;
		public int reserved;

		public _Config(int gMode, int gControl, int vSfx, int vBgm)
		{
			version = 10000;
			gameMode = gMode;
			gameLevel = GameLevel_Easy;
			
			controller = gControl;
			camStyle = CameraStyle_Follow;
			sensitive = Sensitive_Normal;
			volSFX = vSfx;
			volBGM = vBgm;

			options = 0;
			rateCount = 0;
			tutorBase = 0;
			tutorEx = 0;
			tutorStatus = 0;
			reserved = 0;
		}
	}
	/// <summary>
	/// Defaults in effect until LoadConfig replaces them: mode 0, accelerometer-rotate control,
	/// both volumes at 2 of 3.
	/// </summary>
	private static _Config ConfigSet = new _Config(0, Control_AcceleRotate, 2, 2);

	/// <summary>
	/// Option flags are distinct powers of two, so several fit in one int; SetSpeedMPH and
	/// SetSpeedKMPH each leave only their own speed bit set.
	/// </summary>
	public const int AppOptions_RateMe = 2;

	public const int AppOptions_SpdMPH = 4;
	public const int AppOptions_SpdKMPH = 8;

	/// <summary>
	/// Purchase flags, powers of two, meant to be ORed together.
	/// </summary>
	public const int AppIAP_RP_Small = 2;
	public const int AppIAP_RP_Medium = 4;
	public const int AppIAP_RP_Large = 8;
	public const int AppIAP_ADS_Removed = 16;
	
	/// <summary>
	/// Achievement flags, powers of two, meant to be ORed together.
	/// </summary>
	public const int Achiev_1stChampsion = 2;
	public const int Achiev_1stSingle = 4;
	public const int Achiev_1stChallenge = 8;
	public const int Achiev_OpenHard = 16;
	public const int Achiev_OpenSuper = 32;
	public const int Achiev_OpenExtra = 64;
	public const int Achiev_UnlockSI = 128;
	public const int Achiev_UnlockFF = 256;
	public const int Achiev_UnlockLS = 512;
	public const int Achiev_MasterAll = 1024;
	
	public const int GameOpt_Tutorial_Done = 2;
	
	/// <summary>
	/// Current selections; -1 means nothing has been chosen yet.
	/// </summary>
	private static int CarID = -1;
	private static int PaintID = -1;
	private static int TrackID = -1;
	
	/// <summary>
	/// -1 means no rank yet; SetMode and Awake reset both fields to this value.
	/// </summary>
	private static int RaceCurrRank = -1;
	private static int RaceTotalRank = -1;
	
	private static float DriftBonus = 0.0f;
	
	private static int LastCoins = 0;
	private static int LastRewards = 0;
	
	private static int ChampLevel = GameLevel_Easy;
	private static int ChallengeID = -1;
	
	public const int GameCar_MiniC  = 0;
	public const int GameCar_Martini = 1;
	public const int GameCar_Impreza = 2;
	public const int GameCar_Focus   = 3;
	public const int GameCar_Strata  = 4;
	public const int GameCar_ID86    = 5;

	/// <summary>
	/// RaceStatus holds one of these values or __RaceStatus.Ready (0); the RaceIs checks further
	/// down compare against them.
	/// </summary>
	public const int RacePrepare  = 1;
	public const int RaceStarted  = 2;
	public const int RaceTimeOut  = 3;
	public const int RaceFinished = 4;
	public const int RaceAllFinished = 5;

	public const int RaceFailed = 9;

	/// <summary>
	/// Ready (0) is the race status before any race has been prepared.
	/// </summary>
	public static class __RaceStatus
	{
		public const int Ready = 0;
	}
	
	private static int RaceStatus = __RaceStatus.Ready;

	/// <summary>
	/// Describes one track. _loadAllTracks fills TrackAllList with these records and uses scene as
	/// the key.
	/// </summary>
	public struct _TrackData
	{
		public string	title;
		public string	info;
		public string	icon;
		public string	details;
		public string	scene;
		public string	status;

		public int		type;
		public int		level;

		public bool		unlocked;
		
		public _TrackData(string iTitle)
		{
			title   = iTitle;
			info    = string.Empty;
			icon    = string.Empty;
			details = string.Empty;
			scene   = string.Empty;
			status  = string.Empty;
			type    = 0;
			level   = 1;
			unlocked = false;
		}
	}

	/// <summary>
	/// All tracks keyed by scene name. The five lists below hold scene names in display order, one
	/// list per game level, and look up their records here.
	/// </summary>
	private static Dictionary<string, _TrackData> TrackAllList = new Dictionary<string, _TrackData>();

	private static List<string> TrackEasyList    = new List<string>();
	private static List<string> TrackNormalList  = new List<string>();
	private static List<string> TrackHardList    = new List<string>();
	private static List<string> TrackSuperList   = new List<string>();
	private static List<string> TrackExtraList   = new List<string>();

	/// <summary>
	/// Describes one selectable car; _loadCarData builds them from CarSelections and then sets
	/// fixed levels and prices.
	/// </summary>
	public struct _CarData
	{
		public string	title;
		public string	info;
		public string	icon;
		public string	details;
		public string	prefab;
		
		public int		level;
		public int      price;

		public bool		unlocked;
		
		public _CarData(string iTitle)
		{
			title   = iTitle;
			info    = string.Empty;
			icon    = string.Empty;
			details = string.Empty;
			prefab  = string.Empty; 
			level   = 1;
			// Price kept by any car after the sixth in CarSelections, because _loadCarData
			// overrides only the first six.
			price   = 29999;
			unlocked = false;
		}
	}

	/// <summary>
	/// The position in this list is the car ID used by GetCarData and SetCar.
	/// </summary>
	private static List<_CarData> CarDataList = new List<_CarData>();

	public struct _PaintData
	{
		public string	material;
		public string	prefab;
		public int 		price;
		public int		addType;
		public float 	addVal;
		
		public _PaintData(string matName)
		{
			material = matName;
			prefab   = string.Empty;
			price = 1000;
			addType = 0;
			addVal = 0.0f;
		}
	}

	/// <summary>
	/// Unlike the other tables this is an instance field, so only the object whose LoadConfig ran
	/// holds paints. Each key is a car ID and each value lists that car's paints in file order.
	/// </summary>
	public Dictionary<int, List<_PaintData>> CarPaintMap = new Dictionary<int, List<_PaintData>>();

	/// <summary>
	/// Per challenge, the scene names of its tracks; ChallengeList holds the matching "title:file"
	/// strings.
	/// </summary>
	private static List<List<string>> TrackChallenges = new List<List<string>>();
	private static List<string> ChallengeList = new List<string>();
	
	public enum Level_Status
	{
		Hidden      = -1,
		Locked 		= 0,
		New 		= 1,
		Open 		= 2,
		Finished 	= 3,
		ChampBronze = 5,
		ChampSilver = 6,
		ChampGold 	= 7
	}
	
	public const int CameraStyle_Follow = 0;
	public const int CameraStyle_Front = 1;
	
	public const int Control_AcceleRotate = 0;
	public const int Control_AcceleStatic = 1;
	public const int Control_SliderPad = 2;
	public const int Control_VirtualPad = 3;
	
	public const int Sensitive_Low = 0;
	public const int Sensitive_Normal = 1;
	public const int Sensitive_High = 2;
	
	/// <summary>
	/// Unlock flags, powers of two, meant to be combined in one int.
	/// </summary>
	public const int Unlock_HardMode = 2;
	public const int Unlock_SuperMode = 4;
	public const int Unlock_ExtremeMode = 8;

	public const string KClassEasyName = "EASY";
	public const string KClassNormalName = "NORMAL";
	public const string KClassHardName = "HARD";
	public const string KClassSuperName = "SUPER";
	public const string KClassExtraName = "EXTRA";

	/// <summary>
	/// Scene-name prefixes; _loadAllTracks matches the same literal text when it derives each
	/// track's level.
	/// </summary>
	public const string KSceneNameNormal = "normal_";
	public const string KSceneNameHard = "hard_";
	public const string KSceneNameSuper = "super_";

	/// <summary>
	/// Upper ends of the volume settings; GetVolSFX and GetVolBGM divide by these.
	/// </summary>
	public const int MaxVolSFX = 3;
	public const int MaxVolBGM = 3;
	
	/// <summary>
	/// Set in Awake from the build platform.
	/// </summary>
	private static bool RunOnMobile = false;

	private static Touched_Icon _touchIcon = null;
	
	/// <summary>
	/// Returns the single shared object: first an existing TheGame component found through Helpers,
	/// otherwise a new GameObject named TheGame with this component added. Adding the component
	/// runs Awake at once, which also records it in _instance.
	/// </summary>
	public static TheGame Instance 
	{
		get 
		{
			if (_instance == null)
			{
				_instance = (TheGame) Helpers.GetComponentByName("TheGame", typeof(TheGame));
				
				if (_instance == null) 
				{
					_container = new GameObject();
					_container.name = "TheGame";
					_instance = _container.AddComponent(typeof(TheGame)) as TheGame;
				}
			}
			
			return _instance;
		}
	}
	private static TheGame _instance = null;
	private static GameObject _container = null;

	/// <summary>
	/// Returns a copy of the settings struct.
	/// </summary>
	public _Config GetConfig()
	{
		return ConfigSet;
	}

	public _ResultData GetResult()
	{
		return ResultDat;
	}

	public _UnlockData GetUnlockData()
	{
		return UnlockDat;
	}
	
	/// <summary>
	/// Appends context plus a '|' terminator and marks the record active; an empty string changes
	/// nothing. Example: calls with "A" and then "B" leave context as "A|B|". ClearUnlockData
	/// empties it again.
	/// </summary>
	public void SetUnlockData(string context)
	{
		if(context.Length > 0) {
			UnlockDat.active = true;
			UnlockDat.context += context + "|";
		}
	}

	public bool HasUnlockData()
	{
		return UnlockDat.active;
	}

	public void ClearUnlockData()
	{
		UnlockDat.active = false;
		UnlockDat.context = string.Empty;
	}
	
	/// <summary>
	/// Maps the 0..3 setting to a 0..1 factor, e.g. volSFX 2 gives 2/3, about 0.667; the float cast
	/// keeps the division from being done in integers, which would give 0.
	/// </summary>
	public float GetVolSFX()
	{
		return (float)ConfigSet.volSFX / MaxVolSFX;
	}
	
	public float GetVolBGM()
	{
		return (float)ConfigSet.volBGM / MaxVolBGM;
	}
	
	public int GetMode()
	{
		return ConfigSet.gameMode;
	}
	
	public int GetLevel()
	{
		return ConfigSet.gameLevel;
	}
	
	public int GetRateCount()
	{
		return ConfigSet.rateCount;
	}
	
	public int GetTutorID()
	{
		return ConfigSet.tutorBase;
	}
	
	public int GetTutorExID()
	{
		return ConfigSet.tutorEx;
	}
	
	public int GetTutorStatus()
	{
		return ConfigSet.tutorStatus;
	}
	
	/// <summary>
	/// Status 99 marks the tutorial finished; every lower value, the default 0 included, counts as
	/// active.
	/// </summary>
	public bool IsTutorActive()
	{
		return ConfigSet.tutorStatus < 99;
	}
	
	public int GetChampLevel()
	{
		return ChampLevel;
	}
	
	public int GetCarID()
	{
		return CarID;
	}
	
	public int GetPaintID()
	{
		return PaintID;
	}
	
	public int GetTrackID()
	{
		return TrackID;
	}
	
	public int GetChallengeID()
	{
		return ChallengeID;
	}
	
	public int GetRank()
	{
		return RaceCurrRank;
	}
	
	public int GetTotalRank()
	{
		return RaceTotalRank;
	}
	
	public int GetLastCoins()
	{
		return LastCoins;
	}
	
	public int GetLastRewards()
	{
		return LastRewards;
	}
	
	public float GetDriftBonus()
	{
		return DriftBonus;
	}
	
	public bool IsChampNewGame()
	{
		return ChampNewGame;
	}
	
	public bool IsPaused()
	{
		return Paused;
	}
	
	public bool UseAcceleRotate()
	{
		return (ConfigSet.controller == Control_AcceleRotate);
	}
	
	public bool UseAcceleStatic()
	{
		return (ConfigSet.controller == Control_AcceleStatic);
	}
	
	public bool UseVirtualPad()
	{
		return (ConfigSet.controller == Control_VirtualPad);
	}
	
	public bool UseSliderPad()
	{
		return (ConfigSet.controller == Control_SliderPad);
	}

	// Settings...
	
	public void SetConfig(_Config cfg)
	{
		ConfigSet = cfg;
	}
	
	public void SetResult(_ResultData resultDat)
	{
		ResultDat = resultDat;
	}
	
	/// <summary>
	/// Also resets both ranks to the -1 marker, so GetRank reads -1 until the next race sets it.
	/// </summary>
	public void SetMode(int gameModeID)
	{
		ConfigSet.gameMode = gameModeID;
		
		RaceCurrRank = -1;
		RaceTotalRank = -1;
	}
	
	/// <summary>
	/// Clamps input that is out of range: 0 becomes Easy (1) and 9 becomes Extra (5).
	/// </summary>
	public void SetLevel(int gameLevel)
	{
		if(gameLevel < GameLevel_Easy) gameLevel = GameLevel_Easy;
		if(gameLevel > GameLevel_Extra) gameLevel = GameLevel_Extra;
		
		ConfigSet.gameLevel = gameLevel;
	}
	
	public void AddRateCount()
	{
	}
	
	/// <summary>
	/// Sets the MPH bit and clears the KMPH bit. XOR toggles, so it is applied only while the bit
	/// is on. Example: options 8 becomes 4, and options 4 stays 4.
	/// </summary>
	public void SetSpeedMPH()
	{
		if((ConfigSet.options & AppOptions_SpdMPH) == 0)
			ConfigSet.options |= AppOptions_SpdMPH;

		if(0 < (ConfigSet.options & AppOptions_SpdKMPH))
			ConfigSet.options ^= AppOptions_SpdKMPH;
	}
	
	/// <summary>
	/// Mirror of SetSpeedMPH: options 4 becomes 8, and options 8 stays 8.
	/// </summary>
	public void SetSpeedKMPH()
	{
		if(0 < (ConfigSet.options & AppOptions_SpdMPH))
			ConfigSet.options ^= AppOptions_SpdMPH;
		
		if((ConfigSet.options & AppOptions_SpdKMPH) == 0)
			ConfigSet.options |= AppOptions_SpdKMPH;
	}
	
	public void ResetRateCount()
	{
		ConfigSet.rateCount = 0;
	}
	
	/// <summary>
	/// Ignored once the tutorial status is 99, so a finished tutorial keeps its step value.
	/// </summary>
	public void SetTutorID(int tutorID)
	{
		if(ConfigSet.tutorStatus != 99)
			ConfigSet.tutorBase = tutorID;
	}
	
	/// <summary>
	/// tutorEx is a bit set. The OR is skipped when any bit of tutorExID is already set, so pass
	/// one flag at a time.
	/// </summary>
	public void SetTutorExID(int tutorExID)
	{
		if((ConfigSet.tutorEx & tutorExID) == 0)
			ConfigSet.tutorEx |= tutorExID;
	}
	
	public void ResetTutorExID()
	{
		ConfigSet.tutorEx = 0;
	}
	
	/// <summary>
	/// Steps to the next tutorial entry unless the tutorial is finished.
	/// </summary>
	public void GoNextTutor()
	{
		if(ConfigSet.tutorStatus != 99)
			ConfigSet.tutorBase++;
	}
	
	/// <summary>
	/// Finishing (99) also raises tutorBase to at least 99; together with the 99 checks in
	/// SetTutorID and GoNextTutor, this freezes the step counter.
	/// </summary>
	public void SetTutorStatus(int tutorStatus)
	{
		if(tutorStatus == 99 && ConfigSet.tutorBase < 99)
			ConfigSet.tutorBase = 99;
		
		if(ConfigSet.tutorStatus != tutorStatus)
			ConfigSet.tutorStatus = tutorStatus;
	}
	
	public void SetCar(int UseCarID)
	{
		CarID = UseCarID;
	}
	
	public void SetPaint(int UsePaintID)
	{
		PaintID = UsePaintID;
	}
	
	public void SetTrack(int PlayTrackID)
	{
		TrackID = PlayTrackID;
	}
	
	public void SetChampLevel(int level)
	{
		ChampLevel = level;
	}
	
	public void SetChallenge(int challengeID)
	{
		ChallengeID = challengeID;
	}
	
	/// <summary>
	/// Listeners are removed first on every call, so repeated calls never subscribe twice, and any
	/// status other than RacePrepare leaves this object unsubscribed. In RacePrepare it waits for
	/// RaceCountDone, whose handler moves the status to RaceStarted, and for the pause and resume
	/// events that set Paused.
	/// </summary>
	public void SetRaceStatus(int raceStatus)
	{
		EventsManager.Instance.RemoveListener(this, "RaceCountDone");
		HudEventsManager.Instance.RemoveListener(this, GamePauseEvent);
		HudEventsManager.Instance.RemoveListener(this, GameResumeEvent);
		
		RaceStatus = raceStatus;
		
		if(RaceStatus == RacePrepare)
		{
			EventsManager.Instance.AddListener(this, "RaceCountDone");
			HudEventsManager.Instance.AddListener(this, GamePauseEvent);
			HudEventsManager.Instance.AddListener(this, GameResumeEvent);
		}
	}
	
	public void SetRank(int rank)
	{
		RaceCurrRank = rank;
	}
	
	/// <summary>
	/// Returns the value just stored.
	/// </summary>
	public int SetTotalRank(int totalRank)
	{
		return RaceTotalRank = totalRank;
	}

	private static bool ChampFinished = false;
	private static bool ChampNewGame = false;
	
	public void SetChampNewGame(bool newChamp) 
	{		
		ChampNewGame = newChamp;
	}

	public void SetLastCoins(int coins)
	{
		LastCoins = coins;
	}
	
	public void SetLastRewards(int rewards)
	{
		LastRewards = rewards;
	}
	
	public void SetDriftBonus(float driftBonus)
	{
		DriftBonus = driftBonus;
	}

	/// <summary>
	/// Set by SetPause and by the pause and resume handlers while a race is being prepared or run.
	/// </summary>
	private static bool Paused = false;
	
	public void SetPause(bool pause)
	{
		Paused = pause;
	}
	
	public bool IsRunningMobile()
	{		
		return RunOnMobile;
	}
	
	public int GetRaceStatus()
	{
		return RaceStatus;
	}
	
	// ------------------------------------------------------------------
	
	public Dictionary<string, _TrackData> GetAllTrackData()
	{
		return TrackAllList;
	}

	/// <summary>
	/// Appends, without clearing, the track records for the current game level in list order, and
	/// skips scene names that have no entry in TrackAllList. The result tells whether trackList
	/// ends up non-empty, so a list passed in with items returns true even when nothing was added;
	/// a level outside 1..5 returns false.
	/// </summary>
	public bool GetTrackDataList(ref List<_TrackData> trackList)
	{
		if(ConfigSet.gameLevel == GameLevel_Easy)
		{
			for(int ctr = 0; ctr < TrackEasyList.Count; ctr++)
			{
				string title = TrackEasyList[ctr];
				
				if(TrackAllList.ContainsKey(title))
					trackList.Add(TrackAllList[title]);
			}
			return trackList.Count > 0;
		}
		
		if(ConfigSet.gameLevel == GameLevel_Normal)
		{
			for(int ctr = 0; ctr < TrackNormalList.Count; ctr++)
			{
				string title = TrackNormalList[ctr];
				
				if(TrackAllList.ContainsKey(title))
					trackList.Add(TrackAllList[title]);
			}
			return trackList.Count > 0;
		}
		
		if(ConfigSet.gameLevel == GameLevel_Hard)
		{
			for(int ctr = 0; ctr < TrackHardList.Count; ctr++)
			{
				string title = TrackHardList[ctr];
				
				if(TrackAllList.ContainsKey(title))
					trackList.Add(TrackAllList[title]);
			}
			return trackList.Count > 0;
		}
		
		if(ConfigSet.gameLevel == GameLevel_Super)
		{
			for(int ctr = 0; ctr < TrackSuperList.Count; ctr++)
			{
				string title = TrackSuperList[ctr];
				
				if(TrackAllList.ContainsKey(title))
					trackList.Add(TrackAllList[title]);
			}
			return trackList.Count > 0;
		}
		
		if(ConfigSet.gameLevel == GameLevel_Extra)
		{
			for(int ctr = 0; ctr < TrackExtraList.Count; ctr++)
			{
				string title = TrackExtraList[ctr];
				
				if(TrackAllList.ContainsKey(title))
					trackList.Add(TrackAllList[title]);
			}
			return trackList.Count > 0;
		}
		
		return false;
	}

	/// <summary>
	/// Same walk as the overload above, but for an explicit level, and it adds scene names instead
	/// of records.
	/// </summary>
	public bool GetTrackDataList(int gameLevel, ref List<string> trackList)
	{
		if(gameLevel == GameLevel_Easy)
		{
			for(int ctr = 0; ctr < TrackEasyList.Count; ctr++)
			{
				string title = TrackEasyList[ctr];
				
				if(TrackAllList.ContainsKey(title))
					trackList.Add(title);
			}
			return trackList.Count > 0;
		}
		
		if(gameLevel == GameLevel_Normal)
		{
			for(int ctr = 0; ctr < TrackNormalList.Count; ctr++)
			{
				string title = TrackNormalList[ctr];
				
				if(TrackAllList.ContainsKey(title))
					trackList.Add(title);
			}
			return trackList.Count > 0;
		}
		
		if(gameLevel == GameLevel_Hard)
		{
			for(int ctr = 0; ctr < TrackHardList.Count; ctr++)
			{
				string title = TrackHardList[ctr];
				
				if(TrackAllList.ContainsKey(title))
					trackList.Add(title);
			}
			return trackList.Count > 0;
		}
		
		if(gameLevel == GameLevel_Super)
		{
			for(int ctr = 0; ctr < TrackSuperList.Count; ctr++)
			{
				string title = TrackSuperList[ctr];
				
				if(TrackAllList.ContainsKey(title))
					trackList.Add(title);
			}
			return trackList.Count > 0;
		}
		
		if(gameLevel == GameLevel_Extra)
		{
			for(int ctr = 0; ctr < TrackExtraList.Count; ctr++)
			{
				string title = TrackExtraList[ctr];
				
				if(TrackAllList.ContainsKey(title))
					trackList.Add(title);
			}
			return trackList.Count > 0;
		}
		
		return false;
	}

	/// <summary>
	/// Looks up by scene name, the key of TrackAllList; trackDat is left untouched when the name is
	/// not found.
	/// </summary>
	public bool GetTrackData(string sceneName, ref _TrackData trackDat)
	{
		if(TrackAllList.ContainsKey(sceneName))
		{
			trackDat = TrackAllList[sceneName];
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Indexes into the current level's list. Only the upper bound is checked, so trackID must be
	/// zero or more. Returns false and leaves trackDat unchanged when the index is past the end or
	/// the scene has no record.
	/// </summary>
	public bool GetTrackData(int trackID, ref _TrackData trackDat)
	{
		if(ConfigSet.gameLevel == GameLevel_Easy && trackID < TrackEasyList.Count)
		{
			string title = TrackEasyList[trackID];
			
			if(TrackAllList.ContainsKey(title))
			{
				trackDat = TrackAllList[title];
				return true;
			}
		}
		
		if(ConfigSet.gameLevel == GameLevel_Normal && trackID < TrackNormalList.Count)
		{
			string title = TrackNormalList[trackID];
			
			if(TrackAllList.ContainsKey(title))
			{
				trackDat = TrackAllList[title];
				return true;
			}
		}
		
		if(ConfigSet.gameLevel == GameLevel_Hard && trackID < TrackHardList.Count)
		{
			string title = TrackHardList[trackID];
			
			if(TrackAllList.ContainsKey(title))
			{
				trackDat = TrackAllList[title];
				return true;
			}
		}
		
		if(ConfigSet.gameLevel == GameLevel_Super && trackID < TrackSuperList.Count)
		{
			string title = TrackSuperList[trackID];
			
			if(TrackAllList.ContainsKey(title))
			{
				trackDat = TrackAllList[title];
				return true;
			}
		}
		
		if(ConfigSet.gameLevel == GameLevel_Extra && trackID < TrackExtraList.Count)
		{
			string title = TrackExtraList[trackID];
			
			if(TrackAllList.ContainsKey(title))
			{
				trackDat = TrackAllList[title];
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Same lookup as above, with the level given instead of read from the config.
	/// </summary>
	public bool GetTrackData(int gameLevel, int trackID, ref _TrackData trackDat)
	{
		if(gameLevel == GameLevel_Easy && trackID < TrackEasyList.Count)
		{
			string title = TrackEasyList[trackID];
			
			if(TrackAllList.ContainsKey(title))
			{
				trackDat = TrackAllList[title];
				return true;
			}
		}
		
		if(gameLevel == GameLevel_Normal && trackID < TrackNormalList.Count)
		{
			string title = TrackNormalList[trackID];
			
			if(TrackAllList.ContainsKey(title))
			{
				trackDat = TrackAllList[title];
				return true;
			}
		}
		
		if(gameLevel == GameLevel_Hard && trackID < TrackHardList.Count)
		{
			string title = TrackHardList[trackID];
			
			if(TrackAllList.ContainsKey(title))
			{
				trackDat = TrackAllList[title];
				return true;
			}
		}
		
		if(gameLevel == GameLevel_Super && trackID < TrackSuperList.Count)
		{
			string title = TrackSuperList[trackID];
			
			if(TrackAllList.ContainsKey(title))
			{
				trackDat = TrackAllList[title];
				return true;
			}
		}
		
		if(gameLevel == GameLevel_Extra && trackID < TrackExtraList.Count)
		{
			string title = TrackExtraList[trackID];
			
			if(TrackAllList.ContainsKey(title))
			{
				trackDat = TrackAllList[title];
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Counts the scene names in the current level's list, including any whose record is missing
	/// from TrackAllList; an unknown level gives 0.
	/// </summary>
	public int GetTrackDataCount()
	{
		if(ConfigSet.gameLevel == GameLevel_Easy)
			return TrackEasyList.Count;
		
		if(ConfigSet.gameLevel == GameLevel_Normal)
			return TrackNormalList.Count;
		
		if(ConfigSet.gameLevel == GameLevel_Hard)
			return TrackHardList.Count;

		if(ConfigSet.gameLevel == GameLevel_Super)
			return TrackSuperList.Count;

		if(ConfigSet.gameLevel == GameLevel_Extra)
			return TrackExtraList.Count;

		return 0;
	}
	
	public int GetTrackDataCount(int gameLevel)
	{
		if(gameLevel == GameLevel_Easy)
			return TrackEasyList.Count;
		
		if(gameLevel == GameLevel_Normal)
			return TrackNormalList.Count;
		
		if(gameLevel == GameLevel_Hard)
			return TrackHardList.Count;
		
		if(gameLevel == GameLevel_Super)
			return TrackSuperList.Count;
		
		if(gameLevel == GameLevel_Extra)
			return TrackExtraList.Count;
		
		return 0;
	}
	
	// ------------------------------------------------------------------
	
	public bool GetCarDataList(ref List<_CarData> carList)
	{
		// Copies every car record onto the end of carList; returns false at once when no cars are
		// loaded.
		if(CarDataList.Count == 0)
			return false;
		
		foreach(_CarData carDat in CarDataList)
		{
			carList.Add(carDat);
		}
		
		return carList.Count > 0;
	}
	
	/// <summary>
	/// No bounds check: carID must be a valid index, and the result is a copy.
	/// </summary>
	public _CarData GetCarData(int carID)
	{
		return CarDataList[carID];
	}

	public int GetCarDataCount()
	{
		return CarDataList.Count;
	}
	
	// ------------------------------------------------------------------
	
	public _PaintData GetCarPaint(int carID, int paintID)
	{
		// Unknown cars or paint IDs past the end yield default(_PaintData), which has null strings
		// and price 0.
		if(CarPaintMap.ContainsKey(carID))
		{
			List<_PaintData> paintList = CarPaintMap[carID];
			if(paintID < paintList.Count)
				return paintList[paintID];
		}
		
		return default(_PaintData);
	}
	
	public int GetCarPaintCount(int carID)
	{
		if(CarPaintMap.ContainsKey(carID))
		{
			List<_PaintData> paintList = CarPaintMap[carID];
			return paintList.Count;
		}
		
		return 0;
	}
	
	// ------------------------------------------------------------------
	
	private bool _loadTrackDataList(ref List<string> _levelList, TextAsset _textFile)
	{
		// Collects the scene attribute of every Track element in file order and adds each name
		// once; a Track without a scene attribute adds an empty string. The return value reflects
		// the whole list, including anything it held before the call.
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.LoadXml(_textFile.text);	
		XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("Track");
		
		for(int i = 0; i < xmlNodeList.Count; i++) 
		{				
			XmlNode node = xmlNodeList[i];
			string scene = string.Empty;
			
			for(int ii = 0; ii < node.Attributes.Count; ii++)
			{
				XmlAttribute attr = node.Attributes[ii];
				if(attr.Name == "scene") scene = attr.Value;
			}
			
			if(!_levelList.Contains(scene))
				_levelList.Add(scene);
		}
		
		return _levelList.Count > 0;
	}
	
	/// <summary>
	/// Reads TrackSettings into TrackAllList, then each per-level list file. A missing settings
	/// file is only logged, but a missing list file stops loading and returns false; later lists
	/// then keep whatever they held before.
	/// </summary>
	private bool _loadAllTracks()
	{
		TrackAllList.Clear();
		
		TextAsset trackSettingsFile = (TextAsset)Resources.Load("Settings/TrackSettings");
		
		if(null == trackSettingsFile)
		{				
			Debug.LogError("TheGame : Load all Tracks failed...");
		}
		else
		{				
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(trackSettingsFile.text);	
			XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("Track");
			
			for(int i = 0; i < xmlNodeList.Count; i++) 
			{				
				XmlNode node = xmlNodeList[i];
				string scene = string.Empty, title = string.Empty;
				string info  = string.Empty, icon  = string.Empty;
				string details = string.Empty, status = string.Empty;
				
				for(int ii = 0; ii < node.Attributes.Count; ii++)
				{
					XmlAttribute attr = node.Attributes[ii];
					if(attr.Name == "scene") scene = attr.Value;
					if(attr.Name == "name")  title = attr.Value;
					if(attr.Name == "info")  info  = attr.Value;
					if(attr.Name == "icon")  icon  = attr.Value;
					if(attr.Name == "details") details = attr.Value;
					if(attr.Name == "status")  status  = attr.Value;
				}
				
				// The first Track with a given scene wins, and later duplicates are dropped.
				if(!TrackAllList.ContainsKey(scene))
				{
					// The parameterless struct constructor zeroes every field, so type is 0,
					// unlocked is false and the strings are null until they are set below.
					_TrackData trackDat = new _TrackData();
					
					trackDat.scene = scene;
					trackDat.title = title;
					trackDat.info  = info;
					trackDat.icon  = icon;
					trackDat.details = details;
					trackDat.status  = status;
					
					// Level comes from the scene name, and later checks override earlier ones:
					// "normal_02" gives 2, "super_01" gives 3, and a name with none of these
					// prefixes keeps 1.
					trackDat.level = 1;
					if(scene.Contains("normal_")) trackDat.level = 2;
					if(scene.Contains("hard_"))  trackDat.level = 3;
					if(scene.Contains("super_")) trackDat.level = 3;
					if(scene.Contains("extra_")) trackDat.level = 2;
					
					TrackAllList.Add(scene, trackDat);
				}
			}
		}

		TrackEasyList.Clear();
		
		TextAsset trackEasyFile = (TextAsset)Resources.Load("Settings/TrackListEasy");
		
		if(null == trackEasyFile)
		{				
			Debug.LogError("TheGame : load Easy Tracks failed...");
			return false;
		}
		
		_loadTrackDataList(ref TrackEasyList, trackEasyFile);
		
		TrackNormalList.Clear();
		
		TextAsset trackNormalFile = (TextAsset)Resources.Load("Settings/TrackListNormal");
		
		if(null == trackNormalFile)
		{				
			Debug.LogError("TheGame : load Normal Tracks failed...");
			return false;
		}
		
		_loadTrackDataList(ref TrackNormalList, trackNormalFile);
		
		TrackHardList.Clear();
		
		TextAsset trackHardFile = (TextAsset)Resources.Load("Settings/TrackListHard");
		
		if(null == trackHardFile)
		{				
			Debug.LogError("TheGame : load Hard Tracks failed...");
			return false;
		}
		
		_loadTrackDataList(ref TrackHardList, trackHardFile);
		
		TrackSuperList.Clear();
		
		TextAsset trackSuperFile = (TextAsset)Resources.Load("Settings/TrackListSuper");
		
		if(null == trackSuperFile)
		{				
			Debug.LogError("TheGame : load Super Tracks failed...");
			return false;
		}
		
		_loadTrackDataList(ref TrackSuperList, trackSuperFile);
		
		TrackExtraList.Clear();
		
		TextAsset trackExtraFile = (TextAsset)Resources.Load("Settings/TrackListExtra");
		
		if(null == trackExtraFile)
		{				
			Debug.LogError("TheGame : load Extra Tracks failed...");
			return false;
		}
		
		_loadTrackDataList(ref TrackExtraList, trackExtraFile);
		
		// Success requires non-empty Easy, Normal, Hard and Extra lists.
		return TrackEasyList.Count > 0
			&& TrackNormalList.Count > 0
				&& TrackHardList.Count > 0
					&& TrackExtraList.Count > 0;
	}
	
	/// <summary>
	/// Builds CarDataList from the Car elements of CarSelections in file order, then sets fixed
	/// levels and prices by position.
	/// </summary>
	private bool _loadCarData()
	{
		CarDataList.Clear();
		
		TextAsset carSettingsFile = (TextAsset)Resources.Load("Settings/CarSelections");
		
		if(null == carSettingsFile)
		{				
			Debug.LogError("TheGame : _loadCarData failed...");
			return false;
		}
		
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.LoadXml(carSettingsFile.text);	
		XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("Car");
		
		if(xmlNodeList.Count > 0) 
		{
			int ctID = 0;
			
			foreach(XmlNode carNode in xmlNodeList)
			{
				// Each Car element's child elements are matched by name; unknown children are
				// ignored, and missing ones leave empty strings.
				XmlNodeList detailNodes = carNode.ChildNodes;

				_CarData carDat = new _CarData(string.Empty);
				string title = string.Empty, desc = string.Empty;
				string icon  = string.Empty, details = string.Empty, prefab = string.Empty;
				
				foreach(XmlNode detailNode in detailNodes)
				{
					if(detailNode.Name == "name")
						title = detailNode.InnerText;
					else if(detailNode.Name == "details")
						desc = detailNode.InnerText;
					else if(detailNode.Name == "iconPrefab")
						icon = detailNode.InnerText;
					else if(detailNode.Name == "detailPrefab")
						details = detailNode.InnerText;
					else if(detailNode.Name == "loadPrefab")
						prefab = detailNode.InnerText;
				}
				
				carDat.title   = title;
				carDat.info    = desc;
				carDat.icon    = icon;
				carDat.details = details;
				carDat.prefab  = prefab;
				
				// The first car in file order is the only one unlocked here.
				if(ctID == 0)
				{
					carDat.unlocked = true;
				}
				
				CarDataList.Add(carDat);
				
				ctID++;
			}
		}

		// Indexing a List of structs returns a copy, so each entry is read, changed and stored
		// back. Fixed values for the first six cars are prices 0, 4500, 13500, 26500, 40000 and
		// 52500.
		if(CarDataList.Count >= 1) 
		{
			_CarData carDat = CarDataList[0];
			carDat.level = 1;
			carDat.price = 0;
			CarDataList[0] = carDat;
		}

		if(CarDataList.Count >= 2) 
		{
			_CarData carDat = CarDataList[1];
			carDat.level = 2;
			carDat.price = 4500;
			CarDataList[1] = carDat;
		}

		if(CarDataList.Count >= 3) 
		{
			_CarData carDat = CarDataList[2];
			carDat.level = 3;
			carDat.price = 13500;
			CarDataList[2] = carDat;
		}

		if(CarDataList.Count >= 4) 
		{
			_CarData carDat = CarDataList[3];
			carDat.level = 3;
			carDat.price = 26500;
			CarDataList[3] = carDat;
		}

		if(CarDataList.Count >= 5) 
		{
			_CarData carDat = CarDataList[4];
			carDat.level = 4;
			carDat.price = 40000;
			CarDataList[4] = carDat;
		}

		if(CarDataList.Count >= 6) 
		{
			_CarData carDat = CarDataList[5];
			carDat.level = 4;
			carDat.price = 52500;
			CarDataList[5] = carDat;
		}

		return CarDataList.Count > 0;
	}
	
	/// <summary>
	/// Builds CarPaintMap from the Paint elements of CarSettings and prices each paint by its
	/// position within its car's run of entries.
	/// </summary>
	private bool _loadCarPaints()
	{
		CarPaintMap.Clear();
		
		TextAsset carSettingsFile = (TextAsset)Resources.Load("Settings/CarSettings");
		
		if(null == carSettingsFile)
		{				
			Debug.LogError("TheGame : _loadCarPaints failed...");
			return false;
		}
		
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.LoadXml(carSettingsFile.text);	
		XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("Paint");
		
		// price carries over between iterations; ctd counts the position of a paint within a run
		// of entries for the same car.
		int price = 0, ctd = 0, lastCarID = -1;
		
		for(int i = 0; i < xmlNodeList.Count; i++) 
		{				
			XmlNode node = xmlNodeList[i];			
			
			int carID = -1;
			string matName = string.Empty;
			string prefab  = string.Empty;
			
			for(int ii = 0; ii < node.Attributes.Count; ii++)
			{
				XmlAttribute attr = node.Attributes[ii];
				if(attr.Name == "car_id")   carID = Convert.ToInt32(attr.Value);
				if(attr.Name == "material") matName = attr.Value;
				if(attr.Name == "prefab")   prefab = attr.Value;
			}

			// ctd restarts at 0 whenever car_id differs from the previous entry, so a car's paints
			// must be contiguous in the file or its count starts over partway through. The first
			// entry restarts too, because lastCarID begins at -1, unless that entry lacks car_id.
			ctd++;
			if(lastCarID != carID)
			{
				lastCarID = carID;
				ctd = 0;
			}
			
			// The first paint of each car costs 0; later ones cost a base that rises by 250 per
			// position plus 500 per car ID. Example: carID 2, third paint (ctd 2) costs 1500 +
			// 2*500 = 2500. After the tenth paint none of these match, and the previous entry's
			// price is reused.
			if(ctd == 0) price = 0;
			if(ctd == 1) price = 1250 + carID * 500;
			if(ctd == 2) price = 1500 + carID * 500;
			if(ctd == 3) price = 1750 + carID * 500;
			if(ctd == 4) price = 2000 + carID * 500;
			if(ctd == 5) price = 2250 + carID * 500;
			if(ctd == 6) price = 2500 + carID * 500;
			if(ctd == 7) price = 2750 + carID * 500;
			if(ctd == 8) price = 3000 + carID * 500;
			if(ctd == 9) price = 3250 + carID * 500;

			// Entries without car_id, or whose material path lacks "Materials/Car", are not
			// stored, but they have already advanced ctd above.
			if(carID >= 0 && matName.Contains("Materials/Car"))
			{
				if(!CarPaintMap.ContainsKey(carID))
				{
					CarPaintMap.Add(carID, new List<_PaintData>());
				}
				
				_PaintData paintData = new _PaintData(matName);
				paintData.prefab = prefab;
				paintData.price = price;
				
				CarPaintMap[carID].Add(paintData);
			}
		}
		
		return CarPaintMap.Count > 0;
	}
	
	//------------------------- Locked-Levels --------------------------
	
	public string GetChallengeFile(int challengeID)
	{
		// Returns the stored "title:file" string, or an empty string for an ID past the end; a
		// negative ID throws.
		if(challengeID < ChallengeList.Count)
			return ChallengeList[challengeID];
		
		return string.Empty;
	}
	
	/// <summary>
	/// Hands back the stored list itself, not a copy, so changes made by the caller alter the
	/// challenge's track list.
	/// </summary>
	public bool GetChallengeTracks(int challengeID, ref List<string> trackList)
	{
		if(challengeID >= TrackChallenges.Count)
			return false;
		
		trackList = TrackChallenges[challengeID];
		return true;
	}
	
	/// <summary>
	/// Unchecked index: an ID past the end throws.
	/// </summary>
	public List<string> GetChallengeTracks(int challengeID)
	{
		return TrackChallenges[challengeID];
	}
	
	public int GetChallengeCount() 
	{
		return TrackChallenges.Count;
	}
	
	// --------------------------- Load&Save ----------------------------
	
	public bool LoadChallengeData()
	{
		// Each list is loaded only while it is empty, so repeat calls reuse what is already
		// loaded.
		if(ChallengeList.Count == 0) // Load the Challenge-List...
		{
			TextAsset challengeListFile = (TextAsset)Resources.Load("Settings/ChallengeList");
			
			if(null == challengeListFile)
			{				
				Debug.LogError("TheGame : load Challenge-List failed...");
				return false;
			}
			
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(challengeListFile.text);	
			XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("Challenge");
			
			for(int i = 0; i < xmlNodeList.Count; i++) 
			{				
				XmlNode node = xmlNodeList[i];			
				string chgTitle = string.Empty;
				
				for(int ii = 0; ii < node.Attributes.Count; ii++)
				{
					XmlAttribute attr = node.Attributes[ii];
					// Builds "title:file"; with no title attribute the entry is ":file".
					if(attr.Name == "title")    chgTitle += attr.Value;
					if(attr.Name == "chg_file") chgTitle += ':' + attr.Value;
				}
				
				ChallengeList.Add(chgTitle);
			}
		}
		
		if(TrackChallenges.Count == 0) // Load the Challenge-Files...
		{
			for(int i = 0; i < ChallengeList.Count; i++)
			{
				// The last ':'-separated piece is used as the resource path; entries without a
				// chg_file part split into fewer than two pieces and are skipped.
				string[] headArray = ChallengeList[i].Split(new char[]{':'});
				
				if(headArray.Length < 2) continue;
				
				TextAsset challengeFile = (TextAsset)Resources.Load(headArray[headArray.Length-1]);
				
				if(null == challengeFile)
				{				
					Debug.LogError("TheGame : load " + headArray[headArray.Length-1] + " failed...");
				}
				else
				{
					List<string> chgList = new List<string>();
					
					// A challenge whose file is missing or lists no tracks is not added, so
					// TrackChallenges indices line up with ChallengeList only when every file
					// loads.
					if(_loadTrackDataList(ref chgList, challengeFile))
					{
						TrackChallenges.Add(chgList);
					}
				}
			}
		}
		
		return ChallengeList.Count > 0 && TrackChallenges.Count > 0;
	}
	
	/// <summary>
	/// Restores settings from gameconfig.cfg in persistentDataPath, then loads tracks, cars and
	/// paints, and returns true only when all four steps succeed. An existing but empty file leaves
	/// the defaults in place and fails without a log message.
	/// </summary>
	public bool LoadConfig()
	{
		bool daTracks = false;
		bool daCars   = false;
		bool daPaints = false;
		bool daConfig = false;
		
		string docPath = Application.persistentDataPath;
		docPath += '/' + "gameconfig.cfg";
		
		if(File.Exists(docPath))
		{
			string content = File.ReadAllText(docPath);
			
			if(content.Length > 0)
			{
				// The file is a tag followed by 14 numbers, all joined by ':' as SaveConfig writes
				// them, so index 0 is the tag and indices 1 to 14 hold the fields; index 2, the
				// mode, is not read back. Fewer than 15 pieces is logged, and the defaults stay.
				string[] dataArray = content.Split(new char[]{':'});
				
				if(dataArray.Length >= 15)
				{
					ConfigSet.version = Convert.ToInt32(dataArray[1]);
					
					ConfigSet.gameLevel = Convert.ToInt32(dataArray[3]);
					
					ConfigSet.controller = Convert.ToInt32(dataArray[4]);
					ConfigSet.camStyle = Convert.ToInt32(dataArray[5]);
					ConfigSet.sensitive = Convert.ToInt32(dataArray[6]);
					ConfigSet.volSFX = Convert.ToInt32(dataArray[7]);
					ConfigSet.volBGM = Convert.ToInt32(dataArray[8]);
					ConfigSet.options = Convert.ToInt32(dataArray[9]);
					
					ConfigSet.rateCount = Convert.ToInt32(dataArray[10]);
					
					ConfigSet.tutorBase = Convert.ToInt32(dataArray[11]);
					ConfigSet.tutorEx = Convert.ToInt32(dataArray[12]);
					ConfigSet.tutorStatus = Convert.ToInt32(dataArray[13]);

					ConfigSet.reserved = Convert.ToInt32(dataArray[14]);
					
					daConfig = true;
				}
				else
				{
					Debug.LogError("TheGame : load GameConfig failed !");
				}
			}
		}
		else
		{
			// No file yet: the current defaults are written out, and this counts as a successful
			// load.
			SaveConfig();
			Debug.LogWarning("TheGame : new GameConfig saved !");
			
			daConfig = true;
		}
		
		// An option set of zero, as in a fresh config, defaults to MPH.
		if(ConfigSet.options == 0)
		{
			ConfigSet.options  |= AppOptions_SpdMPH;
		}
		
		if((ConfigSet.options & AppOptions_SpdMPH) > 0)
		{
			if((ConfigSet.options & AppOptions_SpdKMPH) > 0)
				ConfigSet.options |= AppOptions_SpdMPH;
		}

		// The tables load even when the config step failed; each loader clears its table first, so
		// calling LoadConfig again reloads them.
		daTracks = _loadAllTracks();
		daCars   = _loadCarData();
		daPaints = _loadCarPaints();
		
		return (daConfig && daTracks && daCars && daPaints);
	}
	
	/// <summary>
	/// Writes the settings as "dustyanddirt" followed by each field after a ':', in the order
	/// LoadConfig reads them, then a trailing NUL character.
	/// </summary>
	public void SaveConfig()
	{		
		string stringToSave = "dustyanddirt";
		
		// In {0,00000} the part after the comma is an alignment width, which parses as 0, so
		// numbers are written without padding or leading zeros.
		stringToSave += String.Format(":{0,00000}", ConfigSet.version);
		stringToSave += String.Format(":{0,00}", ConfigSet.gameMode);
		stringToSave += String.Format(":{0,00}", ConfigSet.gameLevel);
		
		stringToSave += String.Format(":{0,00}", ConfigSet.controller);
		stringToSave += String.Format(":{0,00}", ConfigSet.camStyle);
		stringToSave += String.Format(":{0,00}", ConfigSet.sensitive);
		stringToSave += String.Format(":{0,00}", ConfigSet.volSFX);
		stringToSave += String.Format(":{0,00}", ConfigSet.volBGM);
		stringToSave += String.Format(":{0,00}", ConfigSet.options);
		
		stringToSave += String.Format(":{0,00}", ConfigSet.rateCount);
		
		stringToSave += String.Format(":{0,00}", ConfigSet.tutorBase);
		stringToSave += String.Format(":{0,00}", ConfigSet.tutorEx);
		stringToSave += String.Format(":{0,00}", ConfigSet.tutorStatus);
		
		stringToSave += String.Format(":{0,00}", ConfigSet.reserved);

		stringToSave += '\0';
		
		string docPath = Application.persistentDataPath;
		docPath += '/' + "gameconfig.cfg";
		File.WriteAllText(docPath, stringToSave);
	}
	
	// ------------------------------------------------------------------
	
	public void PlayTouched(float x, float y)
	{
		// Does nothing until Start has loaded the touch icon; only x and y are set, and z stays 0.
		if(_touchIcon)
		{
			Vector3 pos = Vector3.zero;
			pos.x = x; pos.y = y;
			_touchIcon.Play(pos);
		}
	}
	
	public void PlayTouched(Vector3 pos)
	{
		if(_touchIcon)
		{	
			_touchIcon.Play(pos);
		}
	}
	
	// ------------------------------------------------------------------

	public void SetChampFinished(bool bDone) 
	{
		// Set and read by callers; nothing in this class sets it on its own.
		ChampFinished = bDone;
	}
	
	public bool ChampIsFinished() 
	{		
		return ChampFinished;
	}
	
	// --------------------------------------------------------------
		
	public bool RaceIsStarted()
	{
		return (RaceStarted == RaceStatus);
	}
	
	public bool RaceIsTimeOut()
	{
		return (RaceTimeOut == RaceStatus);
	}
	
	public bool RaceIsFinished()
	{
		return (RaceFinished == RaceStatus);
	}
	
	public bool RaceIsFailed()
	{
		return (RaceFailed == RaceStatus);
	}

	// --------------------------------------------------------------

	private void RaceCountDone(Component sender)
	{
		// The countdown has ended, so the race is now running.
		RaceStatus = RaceStarted;
	}

	private void OnGamePauseEvent(Component sender)
	{
		Paused = true;
	}

	private void OnGameResumeEvent(Component sender)
	{
		Paused = false;
	}
		
	/// <summary>
	/// A second TheGame destroys its own object, so only the first persists across scene loads. The
	/// rest of Awake still runs, and it only writes static fields, which every copy shares.
	/// </summary>
	private void Awake()
	{ 
		if(_instance) 
			DestroyImmediate(gameObject); 
		else 
		{ 
			_instance = this; 
			DontDestroyOnLoad(gameObject); 
		}

		RaceCurrRank = -1;
		RaceTotalRank = -1;

		// Every platform not listed, the editor included, counts as not mobile.
		switch(Application.platform)
		{
			case RuntimePlatform.Android:
			case RuntimePlatform.IPhonePlayer:
			case RuntimePlatform.WP8Player:
				RunOnMobile = true;
				break;
			default:
				RunOnMobile = false;
				break;
		}
	}

	private void Start()
	{
		// The icon is created once, kept in a static field and hidden at once.
		if(null == _touchIcon)
		{
			GameObject touchPrefab = (GameObject)Resources.Load("Prefabs/Touched_Icon");
			if(touchPrefab)
			{
				GameObject touchObject = (GameObject)Instantiate(touchPrefab);
				if(touchObject)
				{
					_touchIcon = touchObject.GetComponent<Touched_Icon>();
					_touchIcon.Hide();
				}
			}
			else
			{
				Debug.LogWarning("TheGame : could not load Touched-Icon...");
			}
		}
	}
	
	private void Update()
	{
		
	}
	
	/// <summary>
	/// While the app is paused the screen sleep timeout is 30 seconds; on resume the device's own
	/// sleep setting applies again.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		if(pauseStatus) // in pause
		{
			Screen.sleepTimeout = 30;
		}
		else // in active
		{
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
	}
	
	/// <summary>
	/// Race result record stored by SetResult and returned as a copy by GetResult.
	/// </summary>
	public struct _ResultData
	{
		public string trackName;
		public string scene;
		public int gameMode;
		public int gameLevel;
		public int ranking;
		public int rankTotal;
		public float totalTime;
		public float bestTime;
		public int drifts;
		public int points;
		public int rewards;
	}
	private static _ResultData ResultDat;

	public struct _UnlockData
	{
		public bool active;
		public string context;
	}
	/// <summary>
	/// context holds the '|'-terminated entries added by SetUnlockData, and active tells whether
	/// any are waiting to be read.
	/// </summary>
	private static _UnlockData UnlockDat;
}
