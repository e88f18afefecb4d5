/*
 * Keeps the player's progress in memory and persists it to two encrypted text files under
 * Application.persistentDataPath. Load must run first: it fills defaults, creates each file with
 * starter content if it is missing, then always parses the file back, so a first run and a later
 * run take the same read path. The main file is a colon-separated record written by
 * _storeDataToString and read by position in _storeStringToData, so the two must change together;
 * the track file holds scene:status:reserved triples. Getters and setters only change memory;
 * Save, PurchaseIAP, Reset and ApplyRenew write to disk.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A single instance is reached through Instance(); the constructor is private so the only copy
/// comes from ScriptableObject.CreateInstance.
/// </summary>
public class GameSaveData : ScriptableObject
{
	/// <summary>
	/// Fields are in the order _storeDataToString writes them, except version, which comes from the
	/// header written before that method runs.
	/// </summary>
	public class _saveData
	{
		public int	version ;

		public int	champLevel ;
		public int	champTrackID ;
		public int	champCarID ;
		public int	champPaintID ;
		public int	champRank ;
		public int	champDriftPoints ;

		public int  coins ;
		public int	iapItems ;
		public int	unlocks ;

		/// <summary>
		/// One array per difficulty, each TrackTotal long and indexed by track ID; they stay null
		/// until Load allocates them, so every accessor below needs Load to have run.
		/// </summary>
		public int[] tracksEasy = null ;
		public int[] tracksNormal = null ;
		public int[] tracksHard = null ;
		public int[] tracksSuper = null ;
		public int[] tracksExtra = null ;

		public int[] cars = null ;
		/// <summary>
		/// Flat array of CarTotal*PaintTotal = 60 entries; paint p of car c lives at
		/// c*PaintTotal+p.
		/// </summary>
		public int[] paints = null ;
	}

	/// <summary>
	/// Written into the header of new saves; on load savData.version is replaced by whatever number
	/// the file holds.
	/// </summary>
	public const int Version = 10 ;
	/// <summary>
	/// These sizes fix the array lengths. The writer emits each count but the reader skips it and
	/// trusts these constants, so changing one misaligns files written with the old value.
	/// </summary>
	public const int TrackTotal = 32; 
	public const int CarTotal = 12; 
	public const int PaintTotal = 5 ; 

	public enum _CarData_Status
	{
		AVAILABLE	= 1,
		USED		= 2
	}

	const string SaveFileName  = "/gamesave.dat";
	const string TrackSaveFile = "/tracksave.dat";
	
	/// <summary>
	/// Key for encrypting and decrypting the track save file; the main file uses the device ID
	/// instead.
	/// </summary>
	const string encodeTrackStr = "cbmwrvjkhxdbimanbxcvhefmjhbvakqu"; // must be 32 length string.

	const string _editorStr = "qiwyutrytkbsnxbzmjshjggorepwohjf"; // must be 32 length string.

	bool	loaded = false;
	_saveData savData = new _saveData();

	public class _trackSave
	{
		public string scene;
		public int	 status;
		public int   reserved;
	}

	/// <summary>
	/// Per-scene status keyed by scene name; Load only inserts scenes not already present, so
	/// entries already in memory win over the file.
	/// </summary>
	Dictionary<string, _trackSave> TrackSaveData = new Dictionary<string, _trackSave>();

	/// <summary>
	/// Set by SetRenew and consumed once by ApplyRenew.
	/// </summary>
	bool renewSave = false;

    private GameSaveData()
    {
    }

	/// <summary>
	/// Appends each field with a leading ':', so the caller must start strData with the header and
	/// version. Resulting layout:
	/// CHAMPIONSAVE:10:level:track:car:paint:rank:drift:coins:iap:unlocks:32:&lt;160 track
	/// values&gt;:12:&lt;12 cars&gt;:60:&lt;60 paints&gt;, then a NUL character.
	/// </summary>
	void _storeDataToString(ref string strData)
	{
		// Game data
		strData += ":" + savData.champLevel.ToString();
		strData += ":" + savData.champTrackID.ToString();
		strData += ":" + savData.champCarID.ToString();
		strData += ":" + savData.champPaintID.ToString();
		strData += ":" + savData.champRank.ToString();
		strData += ":" + savData.champDriftPoints.ToString();

		strData += ":" + savData.coins.ToString();

		strData += ":" + savData.iapItems.ToString();
		strData += ":" + savData.unlocks.ToString();

		// The count precedes each array block; _storeStringToData skips it rather than reading it.
		strData += ":" + TrackTotal.ToString();
		for(int i=0; i<TrackTotal; i++)
		{
			strData += ":" + savData.tracksEasy[i].ToString();
		}
		for(int i=0; i<TrackTotal; i++)
		{
			strData += ":" + savData.tracksNormal[i].ToString();
		}
		for(int i=0; i<TrackTotal; i++)
		{
			strData += ":" + savData.tracksHard[i].ToString();
		}

		for(int i=0; i<TrackTotal; i++)
		{
			strData += ":" + savData.tracksSuper[i].ToString();
		}
		for(int i=0; i<TrackTotal; i++)
		{
			strData += ":" + savData.tracksExtra[i].ToString();
		}

		strData += ":" + CarTotal.ToString();
		for(int i=0; i<CarTotal; i++)
		{
			strData += ":" + savData.cars[i].ToString();
		}

		int maxPaint = CarTotal * PaintTotal ;
		strData += ":" + maxPaint.ToString();
		for(int i=0; i<maxPaint; i++)
		{
			strData += ":" + savData.paints[i].ToString();
		}

		// end data
		strData += "\0";
	}

	/// <summary>
	/// Reads the split record by position: index 0 is the header, index 1 the version. Counter c
	/// must advance exactly as the writer wrote, including one skip per count field; a missing
	/// element or non-numeric text throws from the indexer or Convert.ToInt32.
	/// </summary>
	void _storeStringToData(string[] strList)
	{
		// Game data
		int c = 1;

		savData.version			= Convert.ToInt32(strList[c]);	c++;

		savData.champLevel      = Convert.ToInt32(strList[c]);	c++;
		savData.champTrackID	= Convert.ToInt32(strList[c]);	c++;
		savData.champCarID		= Convert.ToInt32(strList[c]);	c++;
		savData.champPaintID    = Convert.ToInt32(strList[c]);	c++;
		savData.champRank		= Convert.ToInt32(strList[c]);	c++;
		savData.champDriftPoints = Convert.ToInt32(strList[c]);c++;

		savData.coins			= Convert.ToInt32(strList[c]);	c++;
		savData.iapItems		= Convert.ToInt32(strList[c]);	c++;
		savData.unlocks			= Convert.ToInt32(strList[c]);	c++;

		// Skips the TrackTotal count written before the easy block.
		c++;

		// Reset before each difficulty block so the previous block's last status is never compared
		// with this block's first track.
		int pre_status = 0;

		for(int i=0; i<TrackTotal; i++)
		{
			savData.tracksEasy[i]	= Convert.ToInt32(strList[c]);
			// Promotes a Locked track to New when the track before it is Finished or higher, e.g.
			// if easy track 4 is Finished and track 5 Locked, track 5 loads as New.
			if(pre_status>=(int)TheGame.Level_Status.Finished && savData.tracksEasy[i]==(int)TheGame.Level_Status.Locked)
				savData.tracksEasy[i]=(int)TheGame.Level_Status.New;
			pre_status = savData.tracksEasy[i];

			c++ ;
		}
		pre_status = 0;
		for(int i=0; i<TrackTotal; i++)
		{
			savData.tracksNormal[i]	= Convert.ToInt32(strList[c]);
			if(pre_status>=(int)TheGame.Level_Status.Finished && savData.tracksNormal[i]==(int)TheGame.Level_Status.Locked)
				savData.tracksNormal[i]=(int)TheGame.Level_Status.New;
			pre_status = savData.tracksNormal[i];
			c++ ;
		}
		pre_status = 0;
		for(int i=0; i<TrackTotal; i++)
		{
			savData.tracksHard[i]	= Convert.ToInt32(strList[c]);
			if(pre_status>=(int)TheGame.Level_Status.Finished && savData.tracksHard[i]==(int)TheGame.Level_Status.Locked)
				savData.tracksHard[i]=(int)TheGame.Level_Status.New;
			pre_status = savData.tracksHard[i];
			c++ ;
		}
		pre_status = 0;
		for(int i=0; i<TrackTotal; i++)
		{
			savData.tracksSuper[i]	= Convert.ToInt32(strList[c]);
			if(pre_status>=(int)TheGame.Level_Status.Finished && savData.tracksSuper[i]==(int)TheGame.Level_Status.Locked)
				savData.tracksSuper[i]=(int)TheGame.Level_Status.New;
			pre_status = savData.tracksSuper[i];
			c++ ;
		}
		pre_status = 0;
		for(int i=0; i<TrackTotal; i++)
		{
			savData.tracksExtra[i]	= Convert.ToInt32(strList[c]);
			if(pre_status>=(int)TheGame.Level_Status.Finished && savData.tracksExtra[i]==(int)TheGame.Level_Status.Locked)
				savData.tracksExtra[i]=(int)TheGame.Level_Status.New;
			pre_status = savData.tracksExtra[i];
			c++ ;
		}

		// Skips the CarTotal count.
		c++;

		for(int i=0; i<CarTotal; i++)
		{
			savData.cars[i]		= Convert.ToInt32(strList[c]);
			c++ ;
		}

		// Skips the paint count.
		c++;
		int maxPaint = CarTotal * PaintTotal ;
		for(int i=0; i<maxPaint; i++)
		{
			savData.paints[i]		= Convert.ToInt32(strList[c]);
			c++ ;
		}
	}

	/// <summary>
	/// Resets every savData field and reallocates the arrays before reading, so calling it again
	/// discards unsaved changes to savData. Returns true once both files are parsed; read or parse
	/// failures surface as exceptions instead.
	/// </summary>
	public bool Load()
	{
		int maxPaint = CarTotal * PaintTotal ;

		savData.version = Version;

		savData.champLevel = TheGame.GameLevel_Easy ;
		savData.champTrackID = -1 ;
		savData.champCarID = -1 ;
		savData.champPaintID = 0 ;
		savData.champRank = 24;
		savData.champDriftPoints = 0;

		savData.coins     = 0 ;
		savData.iapItems  = 0 ;
		savData.unlocks	  = 0 ;

		savData.tracksEasy   = new int[TrackTotal] ; 
		savData.tracksNormal = new int[TrackTotal] ; 
		savData.tracksHard   = new int[TrackTotal] ; 
		savData.tracksSuper  = new int[TrackTotal] ; 
		savData.tracksExtra  = new int[TrackTotal] ; 

		savData.cars         = new int[CarTotal] ;	
		savData.paints       = new int[maxPaint] ;

		//> Check-Save-Data-Encrypted
		string DEVICE_ID = Helpers.GetDeviceID ();
		
		// The device ID from Helpers is the key for both writing and reading this file.
		string path = Application.persistentDataPath + SaveFileName;
		// First run: seed starter values and write them, then fall through so the new file is read
		// back like an existing one.
		if(!File.Exists(path))
		{
			// Set first data.
			savData.coins = 100 ;

			// Track 0 starts New on easy, normal and hard, and easy track 1 as well.
			savData.tracksEasy[0] = (int)TheGame.Level_Status.New ;
			savData.tracksNormal[0] = (int)TheGame.Level_Status.New ;
			savData.tracksHard[0] = (int)TheGame.Level_Status.New ;

			savData.tracksEasy[1] = (int)TheGame.Level_Status.New ;
			
			// Car 0 starts AVAILABLE, car 1 at 0 and cars 2–5 at -1; cars 6–11 keep the array
			// default 0.
			savData.cars[0] = (int)_CarData_Status.AVAILABLE ;

			savData.cars[1] = 0 ;
			savData.cars[2] = -1 ;
			savData.cars[3] = -1 ;
			savData.cars[4] = -1 ;
			savData.cars[5] = -1 ;

			// Sets paint slot 0 of each car to 2: indices 0, 5, 10 … 55.
			for(int i=0; i<maxPaint; i+=PaintTotal) {
				savData.paints[i] = 2 ;
			}

			// Store data to string
			string strData = "CHAMPIONSAVE:" + savData.version.ToString() ;
			_storeDataToString(ref strData);

			// Enctyped
			string strEncode = Helpers.Encrypt (strData, DEVICE_ID);

			File.WriteAllText (path, strEncode);
		}

		string strEncodeData = File.ReadAllText (path);
		string strDecodeData = Helpers.Decrypt (strEncodeData, DEVICE_ID);
	
		// ':' separates fields, so no stored value may contain it.
		string[] strList = strDecodeData.Split (':');
		_storeStringToData(strList);

		int currentTracks = TheGame.Instance.GetTrackDataCount(savData.champLevel);

		// A saved championship track index past the level's track count marks the championship
		// finished; with 8 tracks, champTrackID 9 triggers it and 8 does not.
		if(savData.champTrackID>currentTracks) {
			TheGame.Instance.SetChampFinished(true);
		}

		// Load extra track-save

		path = Application.persistentDataPath + TrackSaveFile;
		if(!File.Exists(path))
		{
			// First run of the track save: one entry per scene known to TheGame with status and
			// reserved 0, then five tutorial and desert scenes get fixed statuses. Those five keys
			// must exist in the track data or the indexer throws.
			Dictionary<string, TheGame._TrackData> tracks = TheGame.Instance.GetAllTrackData() ;

			foreach (KeyValuePair<string, TheGame._TrackData> trackData in tracks)
			{
				if(!TrackSaveData.ContainsKey(trackData.Value.scene))
				{
					_trackSave data = new _trackSave();
					data.scene = trackData.Value.scene ;
					data.status = 0 ;
					data.reserved = 0 ;
					TrackSaveData[trackData.Value.scene]=data ;
				}
			}

			TrackSaveData["easy_Tutorial01"].status = (int)TheGame.Level_Status.New;
			TrackSaveData["normal_Tutorial01"].status = (int)TheGame.Level_Status.Finished;
			TrackSaveData["hard_Tutorial01"].status = (int)TheGame.Level_Status.Finished;
			TrackSaveData["normal_Desert01"].status = (int)TheGame.Level_Status.Finished;
			TrackSaveData["hard_Desert01"].status = (int)TheGame.Level_Status.Finished;

			// Save
			string strTrackData = "TRACKSAVE" ;
			// Dictionary enumeration order sets the order of triples in the file; the reader does
			// not depend on it.
			foreach (KeyValuePair<string, _trackSave> trackData in TrackSaveData)
			{
				strTrackData += ":" + trackData.Key.ToString() + ":" + trackData.Value.status.ToString() + ":" + trackData.Value.reserved.ToString();
			}

			string encodesav = Helpers.Encrypt(strTrackData, encodeTrackStr);
			File.WriteAllText(path, encodesav);
		}
		
		strEncodeData = File.ReadAllText (path);
		strDecodeData = Helpers.Decrypt (strEncodeData, encodeTrackStr);
	
		// Load the track data here.
		strList = strDecodeData.Split (':');
		// strList[0] is the TRACKSAVE header and each following group of three is scene, status,
		// reserved. Only scenes missing from TrackSaveData are added, so values already in memory,
		// such as first-run seeding or an earlier Load, are kept over the file's.
		for(int i=1; i<strList.Length; i+=3)
		{
			string scene  = strList[i] ;
			string status = strList[i+1] ;
			string reserv = strList[i+2] ;

			if(!TrackSaveData.ContainsKey(scene))
			{
				_trackSave data = new _trackSave();
				data.scene = scene ;
				data.status = Convert.ToInt32(status);
				data.reserved = Convert.ToInt32(reserv) ;
				TrackSaveData[scene]=data ;
			}
		}

		loaded = true;
		return loaded ;
	}

	/// <summary>
	/// Writes each file only if it already exists, so nothing is persisted until Load has created
	/// them; each file is rewritten in full from memory.
	/// </summary>
	public void Save()
	{
		string path = Application.persistentDataPath + SaveFileName;
		
		if(File.Exists(path))
		{
			// Store data to string
			string strData = "CHAMPIONSAVE:" + savData.version.ToString() ;
			_storeDataToString(ref strData);
			
			string DEVICE_ID = Helpers.GetDeviceID ();
			string strEncode = Helpers.Encrypt (strData, DEVICE_ID);
			
			File.WriteAllText (path, strEncode);
		}

		// Extra
		path = Application.persistentDataPath + TrackSaveFile;

		if(File.Exists(path))
		{
			// Save
			string strTrackData = "TRACKSAVE" ;
			
			foreach (KeyValuePair<string, _trackSave> trackData in TrackSaveData)
			{
				strTrackData += ":" + trackData.Key.ToString() + ":" + trackData.Value.status.ToString() + ":" + trackData.Value.reserved.ToString();
			}
			
			string encodesav = Helpers.Encrypt(strTrackData, encodeTrackStr);
			File.WriteAllText(path, encodesav);
		}
	}

	/// <summary>
	/// Clears championship progress only, leaving coins, tracks, cars and purchases, sets rank to
	/// 16 and saves.
	/// </summary>
	public void Reset()
	{
		string path = Application.persistentDataPath + SaveFileName;
		
		if(File.Exists(path))
		{
			savData.champLevel = TheGame.GameLevel_Easy ;
			savData.champRank = 16;
			savData.champTrackID = -1 ;
			savData.champCarID = -1 ;
			savData.champPaintID = 0 ;
			savData.champDriftPoints = 0;

			// Store data to string
			Save();
		}
	}

	/// <summary>
	/// itemIAP is a bit mask and any overlapping bit counts: iapItems 0b0101 with itemIAP 0b0011
	/// gives 0b0001, so true.
	/// </summary>
	public bool IsPurchasedIAP(int itemIAP)
	{
		if((savData.iapItems & itemIAP)==0) 
			return false ;
		return true ;
	}

	/// <summary>
	/// Sets the bits and saves at once only when none of them is set; returns 1 when it recorded
	/// the purchase, 0 when any bit was already present, in which case no other bits are added.
	/// </summary>
	public int PurchaseIAP(int itemIAP)
	{
		if((savData.iapItems & itemIAP)==0)
		{
			savData.iapItems |= itemIAP ;
			Save();
			return 1 ;
		}
		return 0 ;
	}

	/// <summary>
	/// Opens every scene in the track dictionary; the arrays and disk are untouched until Save.
	/// </summary>
	public void UnlockTracks()
	{
		foreach (KeyValuePair<string, _trackSave> trackData in TrackSaveData)
		{
			trackData.Value.status = (int)TheGame.Level_Status.Open;
		}
	}

	/// <summary>
	/// Makes car 1 AVAILABLE and sets cars 2–4 to 0, without saving.
	/// </summary>
	public void UnlockCars()
	{
		savData.cars[1] = (int)_CarData_Status.AVAILABLE;
		savData.cars[2] = 0;
		savData.cars[3] = 0;
		savData.cars[4] = 0;
	}

	public bool IsRenew()
	{
		return renewSave ;
	}

	public void SetRenew(bool bNewSav)
	{
		renewSave = bNewSav ;
	}

	/// <summary>
	/// Acts only after SetRenew(true): copies the current track, car and paint from TheGame into
	/// the championship fields, clears drift points, relocks the current level's array leaving
	/// track 0 Open and track 1 New, saves, then clears the flag so it runs once. Other levels'
	/// arrays are untouched.
	/// </summary>
	public void ApplyRenew()
	{
		if(renewSave)
		{
			savData.champTrackID	= TheGame.Instance.GetTrackID();
			savData.champCarID		= TheGame.Instance.GetCarID();
			savData.champPaintID    = TheGame.Instance.GetPaintID();
			savData.champDriftPoints = 0;

			if(savData.champLevel==TheGame.GameLevel_Easy)
			{
				// Leave first two tracks for play.
				for (int i=0; i<TrackTotal; ++i) savData.tracksEasy[i] = (int)TheGame.Level_Status.Locked ;
				savData.tracksEasy[0] = (int)TheGame.Level_Status.Open ;
				savData.tracksEasy[1] = (int)TheGame.Level_Status.New ;
			}
			if(savData.champLevel==TheGame.GameLevel_Normal)
			{
				for (int i=0; i<TrackTotal; ++i) savData.tracksNormal[i] = (int)TheGame.Level_Status.Locked ;
				savData.tracksNormal[0] = (int)TheGame.Level_Status.Open ;
				savData.tracksNormal[1] = (int)TheGame.Level_Status.New ;
			}
			if(savData.champLevel==TheGame.GameLevel_Hard)
			{
				for (int i=0; i<TrackTotal; ++i) savData.tracksHard[i] = (int)TheGame.Level_Status.Locked ;
				savData.tracksHard[0] = (int)TheGame.Level_Status.Open ;
				savData.tracksHard[1] = (int)TheGame.Level_Status.New ;
			}
			if(savData.champLevel==TheGame.GameLevel_Super)
			{
				for (int i=0; i<TrackTotal; ++i) savData.tracksSuper[i] = (int)TheGame.Level_Status.Locked ;
				savData.tracksSuper[0] = (int)TheGame.Level_Status.Open ;
				savData.tracksSuper[1] = (int)TheGame.Level_Status.New ;
			}
			if(savData.champLevel==TheGame.GameLevel_Extra)
			{
				for (int i=0; i<TrackTotal; ++i) savData.tracksExtra[i] = (int)TheGame.Level_Status.Locked ;
				savData.tracksExtra[0] = (int)TheGame.Level_Status.Open ;
				savData.tracksExtra[1] = (int)TheGame.Level_Status.New ;
			}

			Save();
			renewSave = false ;
		}
	}

	/// <summary>
	/// True while both championship IDs are negative, as Load's defaults and Reset leave them.
	/// </summary>
	public bool IsFreshNew()
	{
		if(savData.champTrackID<0 && savData.champCarID<0) {
			return true ;
		}
		return false ;
	}

	public void SetCarStatus(int carID, int status)
	{
		if(carID<0 || carID>=CarTotal) return ;

		savData.cars[carID] = status ;
	}

	/// <summary>
	/// Flat index carID*PaintTotal+paintID, e.g. car 2, paint 3 → 13. Only carID is checked;
	/// paintID must be 0–4 to stay within this car's slots.
	/// </summary>
	public void SetCarPaintStatus(int carID, int paintID, int status)
	{
		if(carID<0 || carID>=CarTotal) return ;

		savData.paints[carID*PaintTotal + paintID] = status ;
	}

	/// <summary>
	/// Unknown scenes are ignored rather than added.
	/// </summary>
	public void SetTrackStatus(string scene, int status, int reserved)
	{
		if(TrackSaveData.ContainsKey(scene))
		{
			_trackSave data = TrackSaveData[scene];
			data.status   = status;
			data.reserved = reserved;
			TrackSaveData[scene]=data;
		}
	}

	/// <summary>
	/// Writes to the current championship level's array; IDs at or past TheGame's track count for
	/// that level are ignored even when below TrackTotal.
	/// </summary>
	public void SetTrackStatus(int trackID, int status)
	{
		if(trackID<0 || trackID>=TrackTotal) return ;

		if(trackID>=TheGame.Instance.GetTrackDataCount(savData.champLevel))
			return ;

		if(savData.champLevel==TheGame.GameLevel_Easy) savData.tracksEasy[trackID] = status ;
		if(savData.champLevel==TheGame.GameLevel_Normal) savData.tracksNormal[trackID] = status ;
		if(savData.champLevel==TheGame.GameLevel_Hard) savData.tracksHard[trackID] = status ;
		if(savData.champLevel==TheGame.GameLevel_Super) savData.tracksSuper[trackID] = status ;
		if(savData.champLevel==TheGame.GameLevel_Extra) savData.tracksExtra[trackID] = status ;
	}

	/// <summary>
	/// Same rule for an explicit level; a level matching none of the five writes nothing.
	/// </summary>
	public void SetTrackStatus(int gameLevel, int trackID, int status)
	{
		if(trackID<0 || trackID>=TrackTotal) return ;
		
		if(trackID>=TheGame.Instance.GetTrackDataCount(gameLevel))
			return ;
		
		if(gameLevel==TheGame.GameLevel_Easy) savData.tracksEasy[trackID] = status ;
		if(gameLevel==TheGame.GameLevel_Normal) savData.tracksNormal[trackID] = status ;
		if(gameLevel==TheGame.GameLevel_Hard) savData.tracksHard[trackID] = status ;
		if(gameLevel==TheGame.GameLevel_Super) savData.tracksSuper[trackID] = status ;
		if(gameLevel==TheGame.GameLevel_Extra) savData.tracksExtra[trackID] = status ;
	}

	/// <summary>
	/// Scenes not in the dictionary read as 0.
	/// </summary>
	public int GetTrackStatus(string scene)
	{
		if(TrackSaveData.ContainsKey(scene))
		{
			_trackSave data = TrackSaveData[scene];
			return data.status;
		}
		return 0;
	}

	/// <summary>
	/// Out-of-range IDs read as 0.
	/// </summary>
	public int GetCarStatus(int carID)
	{
		if(carID<0 || carID>=CarTotal) return 0 ;

		return savData.cars[carID] ;
	}

	/// <summary>
	/// Same flat index as SetCarPaintStatus, with the same unchecked paintID.
	/// </summary>
	public int GetCarPaintStatus(int carID, int paintID)
	{
		if(carID<0 || carID>=CarTotal) return 0 ;
		
		return savData.paints[carID*PaintTotal + paintID] ;
	}

	public int GetCoins()
	{
		return savData.coins ;
	}

	public int GetUnlocks()
	{
		return savData.unlocks ;
	}

	public int GetChampLevel()
	{
		return savData.champLevel ;
	}

	public int GetChampTrack()
	{
		return savData.champTrackID ;
	}

	public int GetChampCar()
	{
		return savData.champCarID ;
	}

	public int GetChampPaint()
	{
		return savData.champPaintID ;
	}

	public int GetChampRank()
	{
		return savData.champRank ;
	}

	public int GetChampDriftBonus()
	{
		return savData.champDriftPoints ;
	}
	
	/// <summary>
	/// Reads the current level's array without checking TheGame's track count; an out-of-range ID
	/// or unmatched level gives 0.
	/// </summary>
	public int GetTrackStatus(int trackID)
	{
		if(trackID<0 || trackID>=TrackTotal) return 0 ;

		if(savData.champLevel==TheGame.GameLevel_Easy) return savData.tracksEasy[trackID];
		if(savData.champLevel==TheGame.GameLevel_Normal) return savData.tracksNormal[trackID];
		if(savData.champLevel==TheGame.GameLevel_Hard) return savData.tracksHard[trackID];
		if(savData.champLevel==TheGame.GameLevel_Super) return savData.tracksSuper[trackID];
		if(savData.champLevel==TheGame.GameLevel_Extra) return savData.tracksExtra[trackID];

		return 0 ;
	}

	public int GetTrackStatus(int gameLevel, int trackID)
	{
		if(trackID<0 || trackID>=TrackTotal) return 0 ;
		
		if(gameLevel==TheGame.GameLevel_Easy) return savData.tracksEasy[trackID];
		if(gameLevel==TheGame.GameLevel_Normal) return savData.tracksNormal[trackID];
		if(gameLevel==TheGame.GameLevel_Hard) return savData.tracksHard[trackID];
		if(gameLevel==TheGame.GameLevel_Super) return savData.tracksSuper[trackID];
		if(gameLevel==TheGame.GameLevel_Extra) return savData.tracksExtra[trackID];
		
		return 0 ;
	}

	public void SetChampLevel(int gameLevel)
	{
		savData.champLevel = gameLevel ;
	}

	public void SetChampTrack(int trackID)
	{
		savData.champTrackID = trackID ;
	}
	
	public void SetChampCar(int carID)
	{
		savData.champCarID = carID ;
	}

	public void SetChampPaint(int paintID)
	{
		savData.champPaintID = paintID ;
	}

	public void SetChampRank(int currRank)
	{
		savData.champRank = currRank;
	}

	public void SetChampDriftBonus(int driftBonus)
	{
		savData.champDriftPoints = driftBonus;
	}

	/// <summary>
	/// Non-positive amounts are ignored; the balance reaches disk only on a later Save.
	/// </summary>
	public void AddCoins(int amount)
	{
		if(amount>0){
			savData.coins += amount ; 
		}
	}

	/// <summary>
	/// Fails on non-positive amounts or too few coins, leaving the balance unchanged: with 100
	/// coins, spending 30 leaves 70 and returns true; spending 150 gives rest -50 and returns
	/// false.
	/// </summary>
	public bool SpendCoins(int amount)
	{
		if(amount>0){ 
			int rest = savData.coins ; 
			rest -= amount ;
			if(rest<0) return false;
			savData.coins = rest ;
			return true ;
		}
		return false;
	}

	/// <summary>
	/// Same bit rule as PurchaseIAP: returns false and adds nothing if any bit is already set; does
	/// not save.
	/// </summary>
	public bool AddUnlocks(int unlocks)
	{
		if((savData.unlocks & unlocks) == 0) {
			savData.unlocks |= unlocks ;
			return true ;
		}
		return false ;
	}

	/// <summary>
	/// Replaces the whole mask.
	/// </summary>
	public void SetUnlocks(int unlocks)
	{
		savData.unlocks = unlocks ;
	}

    void Start()
	{
		loaded    = false;
    }

	void Awake() {
		// Keeps the instance alive across scene loads.
		UnityEngine.Object.DontDestroyOnLoad(this);
	}

    /// <summary>
    /// Returns the one instance, created when the nested holder class is first initialized.
    /// </summary>
    public static GameSaveData Instance()
    {
		return _substance.instance;
    }
    private class _substance
    {
		internal static readonly GameSaveData instance = ((GameSaveData)ScriptableObject.CreateInstance("GameSaveData"));
    }
}
