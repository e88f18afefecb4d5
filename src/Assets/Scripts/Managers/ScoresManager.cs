/*
 * Keeps racing results for ten tables, the champ and single modes at five difficulty levels each,
 * as lists of per-stage records in memory and as colon-separated text files under
 * Application.persistentDataPath. Load builds each table in turn: it writes a 12-record file if
 * none exists, reads the file back, sometimes adjusts and rewrites it, then fills in coin values
 * taken from a per-table percentage. Unlock, SetTimes and SetStatus change records in place.
 * GetScore, AllFinished and ResetScores read or rewrite one table, picked by the mode and level
 * constants from TheGame. None of these writes to disk; Save writes all ten files, and Load has to
 * run first because every scores list is null until then.
 */
using UnityEngine;
using System;
using System.IO;

public class ScoresManager : ScriptableObject {

	/// <summary>
	/// The private constructor keeps code outside the class from using new; the one instance comes
	/// from CreateInstance in the nested _substance class.
	/// </summary>
	private ScoresManager () {
	}

	/// <summary>
	/// One stage's record. Only the first seven fields go into the save file, in the order time1,
	/// time2, time3, timeTotal, drifts, status, carID. _rewards is not set by this class, and
	/// _coins is recomputed by _refreshCoins on every load.
	/// </summary>
	public struct _score {
		public float _time1;
		public float _time2;
		public float _time3;
		/// <summary>
		/// This is the value compared when a new run is offered; a value under 0.1 counts as no
		/// time recorded yet.
		/// </summary>
		public float _timeTotal;
		public float _drifts;
		/// <summary>
		/// Compared against TheGame.Level_Status values with &lt; and &gt;, so the order of those
		/// values matters: SetStatus only ever raises it, and Unlock lifts Locked or lower to New.
		/// </summary>
		public int _status;
		public int _carID;
		public int _rewards;
		public int _coins;
	}
	/// <summary>
	/// One table. ver holds the second field of its file, and scores holds one record per stage,
	/// indexed by stage number. Helpers take it by ref so their changes land on the field itself.
	/// </summary>
	public struct _stage {
		public int ver;
		public int count;
		public System.Collections.Generic.List<_score> scores;
	}

	/// <summary>
	/// New files are stamped with this through currVersion; the ver read back from a file is stored
	/// but not compared with it here.
	/// </summary>
	public const int Version = 100;
	/// <summary>
	/// Record count of a newly created file only; loading keeps however many records the file
	/// holds.
	/// </summary>
	public const int StageTotal = 12;
	/// <summary>
	/// Skips the leading tag and version fields of a split file, so the first record starts at
	/// index 2.
	/// </summary>
	const int startOffset = 2;
	/// <summary>
	/// Each name begins with a slash because it is appended straight onto
	/// Application.persistentDataPath.
	/// </summary>
	const string ChampEasyFile = "/champ_easy.score";
	const string ChampNormalFile = "/champ_normal.score";
	const string ChampHardFile = "/champ_hard.score";
	const string ChampSuperFile = "/champ_super.score";
	const string ChampExtraFile = "/champ_extra.score";
	const string SingleEasyFile = "/single_easy.score";
	const string SingleNormalFile = "/single_normal.score";
	const string SingleHardFile = "/single_hard.score";
	const string SingleSuperFile = "/single_super.score";
	const string SingleExtraFile = "/single_extra.score";

	/// <summary>
	/// Each table's scores list stays null until Load gives it a new list, so every accessor below
	/// depends on Load having run.
	/// </summary>
	public _stage ChampEasy;
	public _stage ChampNormal;
	public _stage ChampHard;
	public _stage ChampSuper;
	public _stage ChampExtra;
	public _stage SingleEasy;
	public _stage SingleNormal;
	public _stage SingleHard;
	public _stage SingleSuper;
	public _stage SingleExtra;

	/// <summary>
	/// A first-time file is stamped with this; it starts at Version.
	/// </summary>
	public int currVersion = Version;

	/// <summary>
	/// Appends each record as seven colon-prefixed fields to strScore, which already holds the tag
	/// and version. Example: times 20.5, 21 and 19.8, total 61.3, drifts 4, status 2 and car 1 add
	/// :20.5:21:19.8:61.3:4:2:1 under a culture with a dot decimal. Floats go through ToString with
	/// the current culture, as Convert.ToSingle does when they are read back.
	/// </summary>
	void _joinAllScoresString (ref string strScore, _stage stg) {
		for (int i = 0; i < stg.scores.Count; i++) {
			_score sc = stg.scores [i];
			strScore += ":" + sc._time1.ToString () + ":" + sc._time2.ToString () + ":" + sc._time3.ToString () + ":" + sc._timeTotal.ToString ()
				+ ":" + sc._drifts.ToString () + ":" + sc._status.ToString () + ":" + sc._carID.ToString ();
		}
	}
	/// <summary>
	/// Rebuilds stg.scores from a split file, reading seven fields per record from index 2 on. A
	/// file holding only the tag and version leaves the list empty. If the field count past index 2
	/// is not a multiple of seven, the last read runs off the array and throws.
	/// </summary>
	void _storeAllScoresFromString (ref _stage stg, string[] strList) {
		//extract from list and build the scores list
		stg.scores.Clear ();
		// The loop header has no step, so i advances only through the reads below.
		for (int i = startOffset; i < strList.Length; ) {
			_score tmpScore = new _score ();
			// Convert.ToSingle throws on a field that is not a number, which aborts the whole
			// load.
			tmpScore._time1 = System.Convert.ToSingle (strList [i++]);
			tmpScore._time2 = System.Convert.ToSingle (strList [i++]);
			tmpScore._time3 = System.Convert.ToSingle (strList [i++]);
			tmpScore._timeTotal = System.Convert.ToSingle (strList [i++]);
			tmpScore._drifts = System.Convert.ToSingle (strList [i++]);
			tmpScore._status = System.Convert.ToInt32 (strList [i++]);
			tmpScore._carID = System.Convert.ToInt32 (strList [i++]);

			stg.scores.Add (tmpScore);

			// Stop once every field is consumed.
			if (i >= strList.Length)
				break;
		}
	}
	/// <summary>
	/// Gives every record of a table the same coin value: that percentage of 10000, rounded.
	/// Example: 12 gives 0.12 * 10000 = 1200. Adding 0.5 gives 1200.5, and Math.Round's default
	/// to-even rounding returns 1200.
	/// </summary>
	void _refreshCoins (ref _stage stg, float percentage) {
		float percent = percentage / 100f;
		float minCoins = 10000f * percent;
		int totalCoins = (int)Math.Round( minCoins + 0.5f );
		for (int i = 0; i < stg.scores.Count; i++) {
			// Records are structs, so each one is copied out, changed and written back; changing
			// only the copy would leave the list untouched.
			_score tmpScore = stg.scores [i];
			tmpScore._coins = totalCoins;
			stg.scores [i] = tmpScore;
		}
	}
	/// <summary>
	/// Appends scoreCnt all-zero records without clearing, so it relies on the empty list Load has
	/// just made.
	/// </summary>
	void _createSave (ref _stage stg, int scoreCnt) {
		for (int i = 0; i < scoreCnt; i++) {
			stg.scores.Add (new _score ());
		}
	}

	/// <summary>
	/// Writes one champ table as its tag and version followed by its records, replacing the whole
	/// file. In {0,000} the ,000 is an alignment of zero, so the version goes out as plain digits,
	/// such as :100. A level that matches no constant writes nothing.
	/// </summary>
	void _saveChampMode (int gameLevel) {
		string path = Application.persistentDataPath;
		if (gameLevel == TheGame.GameLevel_Easy) {
			// The tag in field 0 is written but never checked on reading, since parsing starts at
			// startOffset.
			string tmpScore = "champeasy";
			tmpScore += string.Format (":{0,000}", ChampEasy.ver);
			_joinAllScoresString (ref tmpScore, ChampEasy);
			path += ChampEasyFile;
			File.WriteAllText (path, tmpScore);
		} 
		else if (gameLevel == TheGame.GameLevel_Normal) {
			string tmpScore = "champnormal";
			tmpScore += string.Format (":{0,000}", ChampNormal.ver);
			_joinAllScoresString (ref tmpScore, ChampNormal);
			path += ChampNormalFile;
			File.WriteAllText (path, tmpScore);
		}
		else if (gameLevel == TheGame.GameLevel_Hard) {
			string tmpScore = "champhard";
			tmpScore += string.Format (":{0,000}", ChampHard.ver);
			_joinAllScoresString (ref tmpScore, ChampHard);
			path += ChampHardFile;
			File.WriteAllText (path, tmpScore);
		}
		else if (gameLevel == TheGame.GameLevel_Super) {
			string tmpScore = "champsuper";
			tmpScore += string.Format (":{0,000}", ChampSuper.ver);
			_joinAllScoresString (ref tmpScore, ChampSuper);
			path += ChampSuperFile;
			File.WriteAllText (path, tmpScore);
		}
		else if (gameLevel == TheGame.GameLevel_Extra) {
			string tmpScore = "champextra";
			tmpScore += string.Format (":{0,000}", ChampExtra.ver);
			_joinAllScoresString (ref tmpScore, ChampExtra);
			path += ChampExtraFile;
			File.WriteAllText (path, tmpScore);
		}
	}

	/// <summary>
	/// Parses one champ file into its table, makes sure stage 0 is at least New, then sets coin
	/// values. Reading throws if the file is missing or malformed, which is why Load creates the
	/// file first. A file with no records makes the scores[0] check throw.
	/// </summary>
	void _loadChampMode (int gameLevel) {
		string path = Application.persistentDataPath;
		if (gameLevel == TheGame.GameLevel_Easy) {
			path += ChampEasyFile;
			string tmpScores = File.ReadAllText (path);
			// Splitting on ':' puts the tag at index 0, the version at 1 and the record fields
			// after them.
			string[] strList = tmpScores.Split (new char[] { ':' });
			ChampEasy.ver = System.Convert.ToInt32 (strList [1]);
			_storeAllScoresFromString (ref ChampEasy, strList);
			
			//double check some infos
			if (ChampEasy.scores [0]._status < (int)TheGame.Level_Status.New) {
				_score sc = ChampEasy.scores [0];
				sc._status = (int)TheGame.Level_Status.New;
				ChampEasy.scores [0] = sc;
				_saveChampMode (TheGame.GameLevel_Easy);
			}
			// Each champ level uses its own rate: 12, 15, 25, 36 and 45 percent from easy to
			// extra.
			_refreshCoins (ref ChampEasy, 12.0f);
		}
		else if (gameLevel == TheGame.GameLevel_Normal) {
			path += ChampNormalFile;
			string tmpScores = File.ReadAllText (path);
			string[] strList = tmpScores.Split (new char[] { ':' });
			ChampNormal.ver = System.Convert.ToInt32 (strList [1]);
			_storeAllScoresFromString (ref ChampNormal, strList);
			
			//double check some infos
			if (ChampNormal.scores [0]._status < (int)TheGame.Level_Status.New) {
				_score sc = ChampNormal.scores [0];
				sc._status = (int)TheGame.Level_Status.New;
				ChampNormal.scores [0] = sc;
				_saveChampMode (TheGame.GameLevel_Normal);
			}
			_refreshCoins (ref ChampNormal, 15.0f);
		}
		else if (gameLevel == TheGame.GameLevel_Hard) {
			path += ChampHardFile;
			string tmpScores = File.ReadAllText (path);
			string[] strList = tmpScores.Split (new char[] { ':' });
			ChampHard.ver = System.Convert.ToInt32 (strList [1]);
			_storeAllScoresFromString (ref ChampHard, strList);
			
			//double check some infos
			if (ChampHard.scores [0]._status < (int)TheGame.Level_Status.New) {
				_score sc = ChampHard.scores [0];
				sc._status = (int)TheGame.Level_Status.New;
				ChampHard.scores [0] = sc;
				_saveChampMode (TheGame.GameLevel_Hard);
			}
			_refreshCoins (ref ChampHard, 25.0f);
		}
		else if (gameLevel == TheGame.GameLevel_Super) {
			path += ChampSuperFile;
			string tmpScores = File.ReadAllText (path);
			string[] strList = tmpScores.Split (new char[] { ':' });
			ChampSuper.ver = System.Convert.ToInt32 (strList [1]);
			_storeAllScoresFromString (ref ChampSuper, strList);
			
			//double check some infos
			if (ChampSuper.scores [0]._status < (int)TheGame.Level_Status.New) {
				_score sc = ChampSuper.scores [0];
				sc._status = (int)TheGame.Level_Status.New;
				ChampSuper.scores [0] = sc;
				_saveChampMode (TheGame.GameLevel_Super);
			}
			_refreshCoins (ref ChampSuper, 36.0f);
		}
		else if (gameLevel == TheGame.GameLevel_Extra) {
			path += ChampExtraFile;
			string tmpScores = File.ReadAllText (path);
			string[] strList = tmpScores.Split (new char[] { ':' });
			ChampExtra.ver = System.Convert.ToInt32 (strList [1]);
			_storeAllScoresFromString (ref ChampExtra, strList);
			
			//double check some infos
			if (ChampExtra.scores [0]._status < (int)TheGame.Level_Status.New) {
				_score sc = ChampExtra.scores [0];
				sc._status = (int)TheGame.Level_Status.New;
				ChampExtra.scores [0] = sc;
				_saveChampMode (TheGame.GameLevel_Extra);
			}
			_refreshCoins (ref ChampExtra, 45.0f);
		}
	}

	/// <summary>
	/// Single-mode twin of _saveChampMode, with its own tags and file names.
	/// </summary>
	void _saveSingleMode (int gameLevel) {
		string path = Application.persistentDataPath;
		if (gameLevel == TheGame.GameLevel_Easy) {
			string tmpScore = "singleeasy";
			tmpScore += string.Format (":{0,000}", SingleEasy.ver);
			_joinAllScoresString (ref tmpScore, SingleEasy);
			path += SingleEasyFile;
			File.WriteAllText (path, tmpScore);
		} 
		else if (gameLevel == TheGame.GameLevel_Normal) {
			string tmpScore = "singlenormal";
			tmpScore += string.Format (":{0,000}", SingleNormal.ver);
			_joinAllScoresString (ref tmpScore, SingleNormal);
			path += SingleNormalFile;
			File.WriteAllText (path, tmpScore);
		}
		else if (gameLevel == TheGame.GameLevel_Hard) {
			string tmpScore = "singlehard";
			tmpScore += string.Format (":{0,000}", SingleHard.ver);
			_joinAllScoresString (ref tmpScore, SingleHard);
			path += SingleHardFile;
			File.WriteAllText (path, tmpScore);
		}
		else if (gameLevel == TheGame.GameLevel_Super) {
			string tmpScore = "singlesuper";
			tmpScore += string.Format (":{0,000}", SingleSuper.ver);
			_joinAllScoresString (ref tmpScore, SingleSuper);
			path += SingleSuperFile;
			File.WriteAllText (path, tmpScore);
		}
		else if (gameLevel == TheGame.GameLevel_Extra) {
			string tmpScore = "singleextra";
			tmpScore += string.Format (":{0,000}", SingleExtra.ver);
			_joinAllScoresString (ref tmpScore, SingleExtra);
			path += SingleExtraFile;
			File.WriteAllText (path, tmpScore);
		}
	}

	/// <summary>
	/// Parses one single-mode file the way _loadChampMode does, but handles stage 0 differently.
	/// Only the easy level raises stage 0 to New, and every level rewrites its file after loading
	/// whether or not anything changed. Rates are 3, 3, 6, 10 and 17 percent; 3 gives 300 coins per
	/// record.
	/// </summary>
	void _loadSingleMode (int gameLevel) {
		string path = Application.persistentDataPath;
		if (gameLevel == TheGame.GameLevel_Easy) {
			path += SingleEasyFile;
			string tmpScores = File.ReadAllText (path);
			string[] strList = tmpScores.Split (new char[] { ':' });
			SingleEasy.ver = System.Convert.ToInt32 (strList [1]);
			_storeAllScoresFromString (ref SingleEasy, strList);
			
			//double check some infos
			if (SingleEasy.scores [0]._status < (int)TheGame.Level_Status.New) {
				_score sc = SingleEasy.scores [0];
				sc._status = (int)TheGame.Level_Status.New;
				SingleEasy.scores [0] = sc;
			}
			// Unlike the champ path, this save runs every time, so the file is rewritten on each
			// load.
			_saveSingleMode (TheGame.GameLevel_Easy);
			_refreshCoins (ref SingleEasy, 3.0f);
		}
		else if (gameLevel == TheGame.GameLevel_Normal) {
			path += SingleNormalFile;
			string tmpScores = File.ReadAllText (path);
			string[] strList = tmpScores.Split (new char[] { ':' });
			SingleNormal.ver = System.Convert.ToInt32 (strList [1]);
			_storeAllScoresFromString (ref SingleNormal, strList);
			
			// Normal and higher have no stage-0 check, so a freshly created file keeps stage 0 at
			// the default status 0 until Unlock or SetStatus raises it.
			_saveSingleMode (TheGame.GameLevel_Normal);
			_refreshCoins (ref SingleNormal, 3.0f);
		}
		else if (gameLevel == TheGame.GameLevel_Hard) {
			path += SingleHardFile;
			string tmpScores = File.ReadAllText (path);
			string[] strList = tmpScores.Split (new char[] { ':' });
			SingleHard.ver = System.Convert.ToInt32 (strList [1]);
			_storeAllScoresFromString (ref SingleHard, strList);
			
			_saveSingleMode (TheGame.GameLevel_Hard);
			_refreshCoins (ref SingleHard, 6.0f);
		}
		else if (gameLevel == TheGame.GameLevel_Super) {
			path += SingleSuperFile;
			string tmpScores = File.ReadAllText (path);
			string[] strList = tmpScores.Split (new char[] { ':' });
			SingleSuper.ver = System.Convert.ToInt32 (strList [1]);
			_storeAllScoresFromString (ref SingleSuper, strList);
			
			_saveSingleMode (TheGame.GameLevel_Super);
			_refreshCoins (ref SingleSuper, 10.0f);
		}
		else if (gameLevel == TheGame.GameLevel_Extra) {
			path += SingleExtraFile;
			string tmpScores = File.ReadAllText (path);
			string[] strList = tmpScores.Split (new char[] { ':' });
			SingleExtra.ver = System.Convert.ToInt32 (strList [1]);
			_storeAllScoresFromString (ref SingleExtra, strList);
			
			_saveSingleMode (TheGame.GameLevel_Extra);
			_refreshCoins (ref SingleExtra, 17.0f);
		}
	}

	/// <summary>
	/// Writes all ten files in a fixed order. An exception from File.WriteAllText stops the loop,
	/// so the files after it keep their old contents.
	/// </summary>
	public void Save () {
		_saveChampMode (TheGame.GameLevel_Easy);
		_saveChampMode (TheGame.GameLevel_Normal);
		_saveChampMode (TheGame.GameLevel_Hard);
		_saveChampMode (TheGame.GameLevel_Super);
		_saveChampMode (TheGame.GameLevel_Extra);

		_saveSingleMode (TheGame.GameLevel_Easy);
		_saveSingleMode (TheGame.GameLevel_Normal);
		_saveSingleMode (TheGame.GameLevel_Hard);
		_saveSingleMode (TheGame.GameLevel_Super);
		_saveSingleMode (TheGame.GameLevel_Extra);
	}
	/// <summary>
	/// Builds every table in a fixed order, each through the same steps: a fresh default stage with
	/// a new list, a 12-record file written if none exists, then a full reload from that file. The
	/// reload replaces the blank records, so a new table's values come from the text just written.
	/// Run it before any other public method, since those index into the lists.
	/// </summary>
	public void Load () {
		string path = Application.persistentDataPath + ChampEasyFile;

		//check if champ easy combats file already exists
		ChampEasy = default (_stage);
		// _createSave fills this list and _storeAllScoresFromString later clears it.
		ChampEasy.scores = new System.Collections.Generic.List<_score> ();
		if (!File.Exists (path)) {
			//first time playing ... create the save file
			ChampEasy.ver = currVersion;
			_createSave (ref ChampEasy, StageTotal);
			// Among new champ tables, only easy marks stage 0 New before its first write; the
			// others get the same raise from _loadChampMode.
			SetStatus (TheGame.GameMode_Champ, TheGame.GameLevel_Easy, 0, (int)TheGame.Level_Status.New);
			// Writing before loading sends a first-time table through the same parsing as an
			// existing file.
			_saveChampMode (TheGame.GameLevel_Easy);
		}
		//load champ easy combats file
		_loadChampMode (TheGame.GameLevel_Easy);


		//check if champ normal combats file already exists
		path = Application.persistentDataPath + ChampNormalFile;
		ChampNormal = default (_stage);
		ChampNormal.scores = new System.Collections.Generic.List<_score> ();
		if (!File.Exists (path)) {
			//first time playing ... create the save file
			ChampNormal.ver = currVersion;
			_createSave (ref ChampNormal, StageTotal);
			_saveChampMode (TheGame.GameLevel_Normal);
		}
		//load champ normal combats file
		_loadChampMode (TheGame.GameLevel_Normal);

		//check if champ hard combats file already exists
		path = Application.persistentDataPath + ChampHardFile;
		ChampHard = default (_stage);
		ChampHard.scores = new System.Collections.Generic.List<_score> ();
		if (!File.Exists (path)) {
			//first time playing ... create the save file
			ChampHard.ver = currVersion;
			_createSave (ref ChampHard, StageTotal);
			_saveChampMode (TheGame.GameLevel_Hard);
		}
		//load champ hard combats file
		_loadChampMode (TheGame.GameLevel_Hard);

		//check if champ super combats file already exists
		path = Application.persistentDataPath + ChampSuperFile;
		ChampSuper = default (_stage);
		ChampSuper.scores = new System.Collections.Generic.List<_score> ();
		if (!File.Exists (path)) {
			//first time playing ... create the save file
			ChampSuper.ver = currVersion;
			_createSave (ref ChampSuper, StageTotal);
			_saveChampMode (TheGame.GameLevel_Super);
		}
		//load champ super combats file
		_loadChampMode (TheGame.GameLevel_Super);

		//check if champ extra combats file already exists
		path = Application.persistentDataPath + ChampExtraFile;
		ChampExtra = default (_stage);
		ChampExtra.scores = new System.Collections.Generic.List<_score> ();
		if (!File.Exists (path)) {
			//first time playing ... create the save file
			ChampExtra.ver = currVersion;
			_createSave (ref ChampExtra, StageTotal);
			_saveChampMode (TheGame.GameLevel_Extra);
		}
		//load champ extra combats file
		_loadChampMode (TheGame.GameLevel_Extra);


		//check if single easy combats file already exists
		path = Application.persistentDataPath + SingleEasyFile;
		SingleEasy = default (_stage);
		SingleEasy.scores = new System.Collections.Generic.List<_score> ();
		if (!File.Exists (path)) {
			//first time playing ... create the save file
			SingleEasy.ver = currVersion;
			_createSave (ref SingleEasy, StageTotal);
			// Among the single tables, only easy gets this; the others start with stage 0 at
			// status 0.
			SetStatus (TheGame.GameMode_Single, TheGame.GameLevel_Easy, 0, (int)TheGame.Level_Status.New);
			_saveSingleMode (TheGame.GameLevel_Easy);
		}
		//load single easy combats file
		_loadSingleMode (TheGame.GameLevel_Easy);


		//check if single normal combats file already exists
		path = Application.persistentDataPath + SingleNormalFile;
		SingleNormal = default (_stage);
		SingleNormal.scores = new System.Collections.Generic.List<_score> ();
		if (!File.Exists (path)) {
			//first time playing ... create the save file
			SingleNormal.ver = currVersion;
			_createSave (ref SingleNormal, StageTotal);
			_saveSingleMode (TheGame.GameLevel_Normal);
		}
		//load single normal combats file
		_loadSingleMode (TheGame.GameLevel_Normal);

		//check if single hard combats file already exists
		path = Application.persistentDataPath + SingleHardFile;
		SingleHard = default (_stage);
		SingleHard.scores = new System.Collections.Generic.List<_score> ();
		if (!File.Exists (path)) {
			//first time playing ... create the save file
			SingleHard.ver = currVersion;
			_createSave (ref SingleHard, StageTotal);
			_saveSingleMode (TheGame.GameLevel_Hard);
		}
		//load single hard combats file
		_loadSingleMode (TheGame.GameLevel_Hard);

		//check if single super combats file already exists
		path = Application.persistentDataPath + SingleSuperFile;
		SingleSuper = default (_stage);
		SingleSuper.scores = new System.Collections.Generic.List<_score> ();
		if (!File.Exists (path)) {
			//first time playing ... create the save file
			SingleSuper.ver = currVersion;
			_createSave (ref SingleSuper, StageTotal);
			_saveSingleMode (TheGame.GameLevel_Super);
		}
		//load single super combats file
		_loadSingleMode (TheGame.GameLevel_Super);

		//check if single extra combats file already exists
		path = Application.persistentDataPath + SingleExtraFile;
		SingleExtra = default (_stage);
		SingleExtra.scores = new System.Collections.Generic.List<_score> ();
		if (!File.Exists (path)) {
			//first time playing ... create the save file
			SingleExtra.ver = currVersion;
			_createSave (ref SingleExtra, StageTotal);
			_saveSingleMode (TheGame.GameLevel_Extra);
		}
		//load single extra combats file
		_loadSingleMode (TheGame.GameLevel_Extra);


		Debug.Log ("ScoresManager : load all scores data DONE.");
	}

	/// <summary>
	/// Replaces a record's times, drifts and car when the stored total is under 0.1 (nothing
	/// recorded) or the new total is lower, and reports whether it did. Example: stored 0 and new
	/// 61.3 replaces; stored 61.3 and new 58.2 replaces; stored 58.2 and new 60 keeps the old
	/// record and returns false. Status, coins and rewards stay as they are.
	/// </summary>
	bool _applyTimeAndScore (ref _score sc, float time1, float time2, float time3, float timeTotal, float drifts, int carID) {
		if (sc._timeTotal < 0.1f || sc._timeTotal > timeTotal) {
			sc._time1 = time1;
			sc._time2 = time2;
			sc._time3 = time3;
			sc._timeTotal = timeTotal;
			sc._drifts = drifts;
			sc._carID = carID;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Moves one stage from Locked or lower to New and leaves higher statuses alone, so unlocking a
	/// Finished stage does nothing. Unlike SetStatus and GetScore, this method does no range check,
	/// so stage must be below the table's record count or the list indexer throws. Nothing is saved
	/// until Save runs.
	/// </summary>
	public void Unlock (int gameMode, int level, int stage) {
		if (gameMode == TheGame.GameMode_Champ) {
			if (level == TheGame.GameLevel_Easy) {
				_score sc = ChampEasy.scores [stage];
				if (sc._status <= (int)TheGame.Level_Status.Locked) {
					sc._status = (int)TheGame.Level_Status.New;
					ChampEasy.scores [stage] = sc;
				}
			}
			if (level == TheGame.GameLevel_Normal) {
				_score sc = ChampNormal.scores [stage];
				if (sc._status <= (int)TheGame.Level_Status.Locked) {
					sc._status = (int)TheGame.Level_Status.New;
					ChampNormal.scores [stage] = sc;
				}
			}
			if (level == TheGame.GameLevel_Hard) {
				_score sc = ChampHard.scores [stage];
				if (sc._status <= (int)TheGame.Level_Status.Locked) {
					sc._status = (int)TheGame.Level_Status.New;
					ChampHard.scores [stage] = sc;
				}
			}
			if (level == TheGame.GameLevel_Super) {
				_score sc = ChampSuper.scores [stage];
				if (sc._status <= (int)TheGame.Level_Status.Locked) {
					sc._status = (int)TheGame.Level_Status.New;
					ChampSuper.scores [stage] = sc;
				}
			}
			if (level == TheGame.GameLevel_Extra) {
				_score sc = ChampExtra.scores [stage];
				if (sc._status <= (int)TheGame.Level_Status.Locked) {
					sc._status = (int)TheGame.Level_Status.New;
					ChampExtra.scores [stage] = sc;
				}
			}
		} else if (gameMode == TheGame.GameMode_Single) {
			if (level == TheGame.GameLevel_Easy) {
				_score sc = SingleEasy.scores [stage];
				if (sc._status <= (int)TheGame.Level_Status.Locked) {
					sc._status = (int)TheGame.Level_Status.New;
					SingleEasy.scores [stage] = sc;
				}
			}
			if (level == TheGame.GameLevel_Normal) {
				_score sc = SingleNormal.scores [stage];
				if (sc._status <= (int)TheGame.Level_Status.Locked) {
					sc._status = (int)TheGame.Level_Status.New;
					SingleNormal.scores [stage] = sc;
				}
			}
			if (level == TheGame.GameLevel_Hard) {
				_score sc = SingleHard.scores [stage];
				if (sc._status <= (int)TheGame.Level_Status.Locked) {
					sc._status = (int)TheGame.Level_Status.New;
					SingleHard.scores [stage] = sc;
				}
			}
			if (level == TheGame.GameLevel_Super) {
				_score sc = SingleSuper.scores [stage];
				if (sc._status <= (int)TheGame.Level_Status.Locked) {
					sc._status = (int)TheGame.Level_Status.New;
					SingleSuper.scores [stage] = sc;
				}
			}
			if (level == TheGame.GameLevel_Extra) {
				_score sc = SingleExtra.scores [stage];
				if (sc._status <= (int)TheGame.Level_Status.Locked) {
					sc._status = (int)TheGame.Level_Status.New;
					SingleExtra.scores [stage] = sc;
				}
			}
		}
	}

	//set times (return true if these are the best)
	public bool SetTimes (int gameMode, int level, int stage, float time1, float time2, float time3, float timeTotal, float drifts, int carID) {
		//get the best time
		bool ret = false;
		// Times apply only to stages above Locked; a locked stage returns false and is left
		// untouched. As with Unlock, stage must be a valid index. ret also stays false for an
		// unknown mode or level, or when the new total is not better.
		if (gameMode == TheGame.GameMode_Champ) {
			if (level == TheGame.GameLevel_Easy) {
				if (ChampEasy.scores [stage]._status > (int)TheGame.Level_Status.Locked) {
					_score sc = ChampEasy.scores [stage];
					ret = _applyTimeAndScore (ref sc, time1, time2, time3, timeTotal, drifts, carID);
					ChampEasy.scores [stage] = sc;
				}
			} else if (level == TheGame.GameLevel_Normal) {
				if (ChampNormal.scores [stage]._status > (int)TheGame.Level_Status.Locked) {
					_score sc = ChampNormal.scores [stage];
					ret = _applyTimeAndScore (ref sc, time1, time2, time3, timeTotal, drifts, carID);
					ChampNormal.scores [stage] = sc;
				}
			} else if (level == TheGame.GameLevel_Hard) {
				if (ChampHard.scores [stage]._status > (int)TheGame.Level_Status.Locked) {
					_score sc = ChampHard.scores [stage];
					ret = _applyTimeAndScore (ref sc, time1, time2, time3, timeTotal, drifts, carID);
					ChampHard.scores [stage] = sc;
				}
			} else if (level == TheGame.GameLevel_Super) {
				if (ChampSuper.scores [stage]._status > (int)TheGame.Level_Status.Locked) {
					_score sc = ChampSuper.scores [stage];
					ret = _applyTimeAndScore (ref sc, time1, time2, time3, timeTotal, drifts, carID);
					ChampSuper.scores [stage] = sc;
				}
			} else if (level == TheGame.GameLevel_Extra) {
				if (ChampExtra.scores [stage]._status > (int)TheGame.Level_Status.Locked) {
					_score sc = ChampExtra.scores [stage];
					ret = _applyTimeAndScore (ref sc, time1, time2, time3, timeTotal, drifts, carID);
					ChampExtra.scores [stage] = sc;
				}
			}
		} else if (gameMode == TheGame.GameMode_Single) {
			if (level == TheGame.GameLevel_Easy) {
				if (SingleEasy.scores [stage]._status > (int)TheGame.Level_Status.Locked) {
					_score sc = SingleEasy.scores [stage];
					ret = _applyTimeAndScore (ref sc, time1, time2, time3, timeTotal, drifts, carID);
					SingleEasy.scores [stage] = sc;
				}
			} else if (level == TheGame.GameLevel_Normal) {
				if (SingleNormal.scores [stage]._status > (int)TheGame.Level_Status.Locked) {
					_score sc = SingleNormal.scores [stage];
					ret = _applyTimeAndScore (ref sc, time1, time2, time3, timeTotal, drifts, carID);
					SingleNormal.scores [stage] = sc;
				}
			} else if (level == TheGame.GameLevel_Hard) {
				if (SingleHard.scores [stage]._status > (int)TheGame.Level_Status.Locked) {
					_score sc = SingleHard.scores [stage];
					ret = _applyTimeAndScore (ref sc, time1, time2, time3, timeTotal, drifts, carID);
					SingleHard.scores [stage] = sc;
				}
			} else if (level == TheGame.GameLevel_Super) {
				if (SingleSuper.scores [stage]._status > (int)TheGame.Level_Status.Locked) {
					_score sc = SingleSuper.scores [stage];
					ret = _applyTimeAndScore (ref sc, time1, time2, time3, timeTotal, drifts, carID);
					SingleSuper.scores [stage] = sc;
				}
			} else if (level == TheGame.GameLevel_Extra) {
				if (SingleExtra.scores [stage]._status > (int)TheGame.Level_Status.Locked) {
					_score sc = SingleExtra.scores [stage];
					ret = _applyTimeAndScore (ref sc, time1, time2, time3, timeTotal, drifts, carID);
					SingleExtra.scores [stage] = sc;
				}
			}
		}

		return ret;
	}

	//set stage as unlocked/solved
	public void SetStatus (int gameMode, int level, int stage, int status) {
		// status only ever rises: an equal or lower value leaves the record as it is, so passing
		// New to a Finished stage changes nothing. A stage at or past the record count is ignored,
		// but a negative one still throws.
		if (gameMode == TheGame.GameMode_Champ) {
			if (level == TheGame.GameLevel_Easy) {
				if (stage < ChampEasy.scores.Count) {
					_score sc = ChampEasy.scores [stage];
					if (sc._status < status) {
						sc._status = status;
					}
					ChampEasy.scores [stage] = sc;
				}
			} else if (level == TheGame.GameLevel_Normal) {
				if (stage < ChampNormal.scores.Count) {
					_score sc = ChampNormal.scores [stage];
					if (sc._status < status) {
						sc._status = status;
					}
					ChampNormal.scores [stage] = sc;
				}
			} else if (level == TheGame.GameLevel_Hard) {
				if (stage < ChampHard.scores.Count) {
					_score sc = ChampHard.scores [stage];
					if (sc._status < status) {
						sc._status = status;
					}
					ChampHard.scores [stage] = sc;
				}
			} else if (level == TheGame.GameLevel_Super) {
				if (stage < ChampSuper.scores.Count) {
					_score sc = ChampSuper.scores [stage];
					if (sc._status < status) {
						sc._status = status;
					}
					ChampSuper.scores [stage] = sc;
				}
			} else if (level == TheGame.GameLevel_Extra) {
				if (stage < ChampExtra.scores.Count) {
					_score sc = ChampExtra.scores [stage];
					if (sc._status < status) {
						sc._status = status;
					}
					ChampExtra.scores [stage] = sc;
				}
			}
		} else if (gameMode == TheGame.GameMode_Single) {
			if (level == TheGame.GameLevel_Easy) {
				if (stage < SingleEasy.scores.Count) {
					_score sc = SingleEasy.scores [stage];
					if (sc._status < status) {
						sc._status = status;
					}
					SingleEasy.scores [stage] = sc;
				}
			} else if (level == TheGame.GameLevel_Normal) {
				if (stage < SingleNormal.scores.Count) {
					_score sc = SingleNormal.scores [stage];
					if (sc._status < status) {
						sc._status = status;
					}
					SingleNormal.scores [stage] = sc;
				}
			} else if (level == TheGame.GameLevel_Hard) {
				if (stage < SingleHard.scores.Count) {
					_score sc = SingleHard.scores [stage];
					if (sc._status < status) {
						sc._status = status;
					}
					SingleHard.scores [stage] = sc;
				}
			} else if (level == TheGame.GameLevel_Super) {
				if (stage < SingleSuper.scores.Count) {
					_score sc = SingleSuper.scores [stage];
					if (sc._status < status) {
						sc._status = status;
					}
					SingleSuper.scores [stage] = sc;
				}
			} else if (level == TheGame.GameLevel_Extra) {
				if (stage < SingleExtra.scores.Count) {
					_score sc = SingleExtra.scores [stage];
					if (sc._status < status) {
						sc._status = status;
					}
					SingleExtra.scores [stage] = sc;
				}
			}
		}
	}

	/// <summary>
	/// Returns a copy of the record, so changing the result does not touch the table; use the
	/// setters for that. An unknown mode or level, or a stage at or past the record count, yields
	/// an all-zero record.
	/// </summary>
	public _score GetScore (int gameMode, int level, int stage) {
		_score sc = new _score ();
		if (gameMode == TheGame.GameMode_Champ) {
			if (level == TheGame.GameLevel_Easy) {
				if (stage < ChampEasy.scores.Count) {
					sc = ChampEasy.scores [stage];
				}
			} else if (level == TheGame.GameLevel_Normal) {
				if (stage < ChampNormal.scores.Count) {
					sc = ChampNormal.scores [stage];
				}
			} else if (level == TheGame.GameLevel_Hard) {
				if (stage < ChampHard.scores.Count) {
					sc = ChampHard.scores [stage];
				}
			} else if (level == TheGame.GameLevel_Super) {
				if (stage < ChampSuper.scores.Count) {
					sc = ChampSuper.scores [stage];
				}
			} else if (level == TheGame.GameLevel_Extra) {
				if (stage < ChampExtra.scores.Count) {
					sc = ChampExtra.scores [stage];
				}
			}
		} else if (gameMode == TheGame.GameMode_Single) {
			if (level == TheGame.GameLevel_Easy) {
				if (stage < SingleEasy.scores.Count) {
					sc = SingleEasy.scores [stage];
				}
			} else if (level == TheGame.GameLevel_Normal) {
				if (stage < SingleNormal.scores.Count) {
					sc = SingleNormal.scores [stage];
				}
			} else if (level == TheGame.GameLevel_Hard) {
				if (stage < SingleHard.scores.Count) {
					sc = SingleHard.scores [stage];
				}
			} else if (level == TheGame.GameLevel_Super) {
				if (stage < SingleSuper.scores.Count) {
					sc = SingleSuper.scores [stage];
				}
			} else if (level == TheGame.GameLevel_Extra) {
				if (stage < SingleExtra.scores.Count) {
					sc = SingleExtra.scores [stage];
				}
			}
		}

		return sc;
	}

	/// <summary>
	/// True only if no record's status is below Finished; an empty list counts as finished.
	/// </summary>
	bool _checkAllFinished (ref _stage stg) { 
		for (int i = 0; i < stg.scores.Count; i++) {
			if (stg.scores [i]._status < (int)TheGame.Level_Status.Finished) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Returns false for a mode or level that matches no constant.
	/// </summary>
	public bool AllFinished (int gameMode, int gameLevel) {
		bool ret = false;
		if (gameMode == TheGame.GameMode_Champ) {
			if (gameLevel == TheGame.GameLevel_Easy) {
				ret = _checkAllFinished (ref ChampEasy);
			} else if (gameLevel == TheGame.GameLevel_Normal) {
				ret = _checkAllFinished (ref ChampNormal);
			} else if (gameLevel == TheGame.GameLevel_Hard) {
				ret = _checkAllFinished (ref ChampHard);
			} else if (gameLevel == TheGame.GameLevel_Super) {
				ret = _checkAllFinished (ref ChampSuper);
			} else if (gameLevel == TheGame.GameLevel_Extra) {
				ret = _checkAllFinished (ref ChampExtra);
			}
		} else if (gameMode == TheGame.GameMode_Single) {
			if (gameLevel == TheGame.GameLevel_Easy) {
				ret = _checkAllFinished (ref SingleEasy);
			} else if (gameLevel == TheGame.GameLevel_Normal) {
				ret = _checkAllFinished (ref SingleNormal);
			} else if (gameLevel == TheGame.GameLevel_Hard) {
				ret = _checkAllFinished (ref SingleHard);
			} else if (gameLevel == TheGame.GameLevel_Super) {
				ret = _checkAllFinished (ref SingleSuper);
			} else if (gameLevel == TheGame.GameLevel_Extra) {
				ret = _checkAllFinished (ref SingleExtra);
			}
		}

		return ret;
	}

	/// <summary>
	/// Sets every record back to Locked with zero times, drifts and car, then marks stage 0 Open
	/// and stage 1 New. The table therefore needs at least two records, or indexing stage 1 throws.
	/// Coins and rewards are kept, and the result is always true.
	/// </summary>
	bool _resetScores (ref _stage stg) {
		for (int i = 0; i < stg.scores.Count; i++) {
			_score tmpScore = stg.scores [i];
			tmpScore._carID = 0;
			tmpScore._drifts = 0.0f;
			tmpScore._status = (int)TheGame.Level_Status.Locked;
			tmpScore._time1 = 0.0f;
			tmpScore._time2 = 0.0f;
			tmpScore._time3 = 0.0f;
			tmpScore._timeTotal = 0.0f;
			stg.scores [i] = tmpScore;
		}
		_score tmpScoreZeroth = stg.scores[0];
		tmpScoreZeroth._status = (int)TheGame.Level_Status.Open;
		stg.scores[0] = tmpScoreZeroth;
		tmpScoreZeroth = stg.scores[1];
		tmpScoreZeroth._status = (int)TheGame.Level_Status.New;
		stg.scores[1] = tmpScoreZeroth;
		return true;
	}

	/// <summary>
	/// Changes memory only; the files keep the old results until Save. Returns false when the mode
	/// or level matches nothing.
	/// </summary>
	public bool ResetScores (int gameMode, int gameLevel) {
		if (gameMode == TheGame.GameMode_Champ) {
			if (gameLevel == TheGame.GameLevel_Easy) {
				return _resetScores (ref ChampEasy);
			} else if (gameLevel == TheGame.GameLevel_Normal) {
				return _resetScores (ref ChampNormal);
			} else if (gameLevel == TheGame.GameLevel_Hard) {
				return _resetScores (ref ChampHard);
			} else if (gameLevel == TheGame.GameLevel_Super) {
				return _resetScores (ref ChampSuper);
			} else if (gameLevel == TheGame.GameLevel_Extra) {
				return _resetScores (ref ChampExtra);
			}
		} else if (gameMode == TheGame.GameMode_Single) {
			if (gameLevel == TheGame.GameLevel_Easy) {
				return _resetScores (ref SingleEasy);
			} else if (gameLevel == TheGame.GameLevel_Normal) {
				return _resetScores (ref SingleNormal);
			} else if (gameLevel == TheGame.GameLevel_Hard) {
				return _resetScores (ref SingleHard);
			} else if (gameLevel == TheGame.GameLevel_Super) {
				return _resetScores (ref SingleSuper);
			} else if (gameLevel == TheGame.GameLevel_Extra) {
				return _resetScores (ref SingleExtra);
			}
		}

		return false;
	}
	// Use this for initialization
	void Start () {
	}
	void Awake () {
		DontDestroyOnLoad (this);
	}

	/// <summary>
	/// Every caller gets the same object, so tables loaded or changed through one reference are
	/// seen through all of them.
	/// </summary>
	public static ScoresManager Instance () {
		return _substance.instance;
	}

	class _substance {

		/// <summary>
		/// Created by class name through ScriptableObject.CreateInstance; the static readonly field
		/// holds that single instance for the rest of the process.
		/// </summary>
		internal static readonly ScoresManager instance =
			(ScoresManager)ScriptableObject.CreateInstance ("ScoresManager");
	}
}
