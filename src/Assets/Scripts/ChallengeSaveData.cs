/*
 * Keeps the challenge-mode progress in one ScriptableObject reached through Instance(). Load
 * resets SavData, reads the "Settings/ChallengeList" resource to make one state per listed
 * challenge file, builds each challenge's track list and coin total from that file's XML, then
 * reads the save file from persistent storage, creating it first if absent, and decrypts and
 * parses its colon-separated fields. Save writes the same fields in the same order and encrypts
 * them with the same key. Because _challengeState and _challengeData are structs, every setter
 * edits a copy and writes it back into its list. refresh unlocks challenges whose tracks are all
 * open and can unlock a car.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Xml;

public class ChallengeSaveData : ScriptableObject
{
	/// <summary>
	/// Static description of one challenge read from XML. _loadChallengeSetting builds it with the
	/// parameterless constructor, so the title constructor's default of 100 coins never applies
	/// there.
	/// </summary>
	public struct _challenge
	{
		public string			name;
		public List<string>		trackList;
		public int				status;
		public int				coins;
		public int				rewards;
		public _challenge(string title)
		{
			name		= title;
			trackList	= new List<string>();
			status		= 0;
			coins		= 100;
			rewards		= 0;
		}
	}

    /// <summary>
    /// Per-track progress, one entry per slot in a challenge's dataList.
    /// </summary>
    public struct _challengeData
    {
        public int		status;
        public int		drifts;
		public float	timeTotal;
    }
    
    /// <summary>
    /// Per-challenge progress; dataList is padded to Max_Tracks entries by _createDefaultDataList.
    /// </summary>
    public struct _challengeState
    {
        public int		status;
        public int		doneCount;
        public List<_challengeData> dataList;
    }

    /// <summary>
    /// A class, not a struct, so SavData's fields can be assigned in place.
    /// </summary>
    public class _challengeSave
    {
        public int version;
        public int challengeID;
        public int challengeTrackID;
        public int challengeCarID;
        public int challengePaintID;
        public int challengeRank;
        public int challengeDriftPoints;
        public List<_challengeState> challengeStates;
    }
	
	public const int	Status_Disabled				= 0;
	public const int	Status_GreenLite			= 1;
	public const int	Status_WIP					= 2;
	public const int	Status_Finished				= 3;
    public const int	Status_Bronze               = 7;
    public const int	Status_Silver               = 8;
    public const int	Status_Gold                 = 9;

	private bool		loaded						= false;
	private bool		renewSave					= false;
	
    private _challengeSave SavData = new _challengeSave();

	/// <summary>
	/// Written as the second field of the save string; Load sets it as the default, but a value
	/// read from the file replaces it.
	/// </summary>
	public const int	Version						= 10;	
	public const int	ChallengeTotal				= 40;	

	/// <summary>
	/// Number of default track entries created per challenge, whatever the length of its real track
	/// list.
	/// </summary>
	private const int 	Max_Tracks					= 10;	
    private const string SaveFileName               = "/challengesave.dat";
    private const string encoderStr                 = "siuhferuibnvxkmnjbzdcfouhsrovbnx";
    private const string encoderStrEx				= "lsugrisubngvasdijayebfihbzsdxcfo"; 
    
    /// <summary>
    /// An entry is added only when a challenge file loads and has at least one track, so its
    /// indices match challengeStates only when every listed file does.
    /// </summary>
    private List<_challenge> ChallengeList = new List<_challenge>();

    private ChallengeSaveData()
    {
    }

    /// <summary>
    /// Creates Max_Tracks disabled entries when the list is null or empty and returns true. The
    /// caller holds a copy of the struct and must store it back into challengeStates when this
    /// returns true, or a newly created list is lost.
    /// </summary>
    private bool _createDefaultDataList(ref _challengeState _chgSt)
    {
        bool fillNew = false;

        if (null == _chgSt.dataList)
        {
            _chgSt.dataList = new List<_challengeData>();
        }
        if ( _chgSt.dataList.Count == 0 )
        {
            fillNew = true;
            for (int i = 0; i < Max_Tracks; i++)
            {
                _challengeData chgData = new _challengeData();
                chgData.status = Status_Disabled;
                chgData.drifts = 0;
                chgData.timeTotal = 0f;
                _chgSt.dataList.Add(chgData);
            }
        }

        return fillNew;
    }
    /// <summary>
    /// Appends the fields after the header, each preceded by ':'. With one challenge and all zeros
    /// the text continues ":0:0:0:0:0:0:1:0:0" and then ten ":0:0:0" triples, so each challenge
    /// takes 2 + 3 × 10 = 32 fields.
    /// </summary>
    private void _storeDataToString(ref string strData)
    {
        strData += ":" + SavData.challengeID.ToString();
        strData += ":" + SavData.challengeTrackID.ToString();
        strData += ":" + SavData.challengeCarID.ToString();
        strData += ":" + SavData.challengePaintID.ToString();
        strData += ":" + SavData.challengeRank.ToString();
        strData += ":" + SavData.challengeDriftPoints.ToString();
        strData += ":" + SavData.challengeStates.Count.ToString();

        for (int j = 0; j < SavData.challengeStates.Count; j++)
        {
            _challengeState chgSt = SavData.challengeStates[j];
            strData += ":" + chgSt.status.ToString();
            strData += ":" + chgSt.doneCount.ToString();

            // Empty lists are padded here so every challenge writes a full block of track triples,
            // which the parser expects.
            if (_createDefaultDataList(ref chgSt))
            {
                SavData.challengeStates[j] = chgSt;
            }

            for (int i = 0; i < chgSt.dataList.Count; i++)
            {
                _challengeData chgData = chgSt.dataList[i];
                strData += ":" + chgData.status.ToString();
                strData += ":" + chgData.drifts.ToString();
                strData += ":" + chgData.timeTotal.ToString();
            }
        }

        strData += "\0";
    }
    /// <summary>
    /// Index 0 is the "CHALLENGESAVE" header and is skipped; fields are read in the order
    /// _storeDataToString writes them.
    /// </summary>
    private void _storeStringToData(string[] strList)
    {
        int index = 1;
        SavData.version			= System.Convert.ToInt32(strList[index++]);
        SavData.challengeID		= System.Convert.ToInt32(strList[index++]);
        SavData.challengeTrackID			= System.Convert.ToInt32(strList[index++]);
        SavData.challengeCarID			= System.Convert.ToInt32(strList[index++]);
        SavData.challengePaintID			= System.Convert.ToInt32(strList[index++]);
        SavData.challengeRank				= System.Convert.ToInt32(strList[index++]);
        SavData.challengeDriftPoints = System.Convert.ToInt32(strList[index++]);
        // Skips the stored challenge count; the loop uses the count built in Load from the
        // challenge list resource instead.
        index++;

        // fill total states
        for (int j = 0; j < SavData.challengeStates.Count; j++)
        {
            // When the file holds fewer challenges than are listed now, the remaining states keep
            // their defaults. The check runs only once per challenge, so each block must be
            // complete.
            if (index >= strList.Length)
            {
                return;
            }

            _challengeState chgSt = SavData.challengeStates[j];
            chgSt.status					= System.Convert.ToInt32(strList[index++]);
            chgSt.doneCount					= System.Convert.ToInt32(strList[index++]);
            // The lists created in Load are empty, so the first parse pads them to Max_Tracks
            // before reading one triple per entry.
            if (_createDefaultDataList(ref chgSt))
            {
                SavData.challengeStates[j] = chgSt;
            }
            for (int i = 0; i < chgSt.dataList.Count; i++)
            {
                _challengeData chgData = chgSt.dataList[i];
                chgData.status		= System.Convert.ToInt32(strList[index++]);
                chgData.drifts		= System.Convert.ToInt32(strList[index++]);
                chgData.timeTotal	= System.Convert.ToSingle(strList[index++]);
                chgSt.dataList[i]	= chgData;
            }

            SavData.challengeStates[j] = chgSt;
        }
    }

    /// <summary>
    /// Loads one challenge resource and keeps the unique "scene" attributes of its Track elements
    /// in order. Coins add up by name prefix: easy_a, easy_b and hard_c give 50 + 50 + 120 = 220. A
    /// repeated scene adds nothing, a name with no known prefix adds 0, and a Track with no scene
    /// attribute is stored as an empty string.
    /// </summary>
    private void _loadChallengeSetting(string chgXmlFile)
    {
        TextAsset textAsset = (TextAsset)Resources.Load(chgXmlFile);
        if (null == textAsset)
        {
            Debug.LogWarning("ChallengeSaveData : _loadChallenge \"" + chgXmlFile + "\" failed...");
            return;
        }
        XmlDocument xmldoc = new XmlDocument();
        xmldoc.LoadXml(textAsset.text);

        XmlNodeList xmlNodeList = xmldoc.GetElementsByTagName("Track");
        // Default construction leaves coins and rewards at 0 and name null until the track list
        // proves non-empty.
        _challenge thisChl = new _challenge();
        thisChl.trackList = new List<string>();
        int coins			= 0;

        foreach (XmlNode xmlNode in xmlNodeList)
        {
            string track = string.Empty;
            for (int a = 0; a < xmlNode.Attributes.Count; a++)
            {
                XmlAttribute attr = xmlNode.Attributes[a];
                if (attr.Name == "scene")
                {
                    track = attr.Value;
                }
            }

            if (!thisChl.trackList.Contains(track))
            {
                thisChl.trackList.Add(track);
				// coins
				if ( Helpers.StringContains(track, "easy_") )
				{
					coins += 50;// Easy
				}
				else if ( Helpers.StringContains(track, "normal_") )
				{
					coins += 80;// Normal
				}				
				else if ( Helpers.StringContains(track, "hard_") )
				{
					coins += 120;// Hard
				}				
				else if ( Helpers.StringContains(track, "super_") )
				{
					coins += 200;// Super
				}				
            }
        }
		
		if (0 < thisChl.trackList.Count)
		{
			thisChl.name	= textAsset.name;
			thisChl.coins	= coins;
			ChallengeList.Add(thisChl);
		}
    }

    /// <summary>
    /// Writes the current in-memory defaults so that Load can read the file straight back.
    /// </summary>
    private void _createNewSave()
    {
        string wholepath = Application.persistentDataPath + SaveFileName;
        string strData = "CHALLENGESAVE:" + SavData.version.ToString();
        _storeDataToString(ref strData);
        string cipherText = Helpers.Encrypt(strData, encoderStr);
        File.WriteAllText(wholepath, cipherText);
    }

    /// <summary>
    /// Must run before the other accessors, since challengeStates is only built here. Calling it
    /// again discards any unsaved progress.
    /// </summary>
    public void Load()
    {
        // default
        SavData.version						= Version;
        SavData.challengeID					= 0;
        SavData.challengeTrackID			= 0;
        SavData.challengeCarID				= 0;
        SavData.challengePaintID			= 0;
        SavData.challengeRank				= 0;
        SavData.challengeDriftPoints		= 0;
        SavData.challengeStates				= new List<_challengeState>();
		
		// load challenge settings
		TextAsset cSettingAsset = (TextAsset)Resources.Load("Settings/ChallengeList");
        if ( null == cSettingAsset)
        {
			Debug.LogError("ChallengeSaveData : Load Challenge list failed...");
			return;
		}
        List<string> chgFileNames   = new List<string>();
        XmlDocument xmldoc			= new XmlDocument();
		xmldoc.LoadXml(cSettingAsset.text);
		
        XmlNodeList navInfoList				= xmldoc.GetElementsByTagName("Challenge");
        foreach ( XmlNode subXmlNode in navInfoList )
		{
			string cFileStr = string.Empty;
            for (int a = 0; a < subXmlNode.Attributes.Count; a++)
			{
				XmlAttribute attr = subXmlNode.Attributes[a];
                if (attr.Name == "chg_file")
                {
					cFileStr = attr.Value;
				}
            }

            // Only chg_file values containing "challenge" count, each adding an empty state in
            // document order.
            if (cFileStr.Contains("challenge"))
            {
                chgFileNames.Add(cFileStr);
                _challengeState cState = new _challengeState();
                cState.dataList = new List<_challengeData>();
                SavData.challengeStates.Add(cState);
            }
		}
        // With no challenges listed, the save file is neither created nor read.
        if (chgFileNames.Count == 0)
        {
            return;
        }

        // load challenge files
        for (int i = 0; i < chgFileNames.Count; i++)
        {
            _loadChallengeSetting(chgFileNames[i]);
        }

        string wholepath = Application.persistentDataPath + SaveFileName;
        if (!File.Exists(wholepath))
        {
            // The new file holds the defaults just set, so the read below yields those same
            // values.
            _createNewSave();
        }
		
        string cipherText = File.ReadAllText(wholepath);
        string plainText  = Helpers.Decrypt(cipherText, encoderStr);
        // Splitting on ':' gives header, version, the six ID fields, the count and then the
        // per-challenge blocks.
        string[] strList = plainText.Split(':');
        _storeStringToData(strList);
    }
	
    public void Save()
    {
        // Writes only when the file already exists, which Load ensures unless it returned early.
        string wholepath = Application.persistentDataPath + SaveFileName;
        if (File.Exists(wholepath))
		{
            string strData = "CHALLENGESAVE:" + SavData.version.ToString();
            _storeDataToString(ref strData);
			
			string cipherText = Helpers.Encrypt(strData, encoderStr);
			File.WriteAllText(wholepath, cipherText);    		
		}
    }
	
    // Reset
    public void Reset(int chgID)
    {
        // Clears the challenge's status, done count and every track record. refresh then raises
        // the status to GreenLite again if all its tracks are open.
        if (chgID < SavData.challengeStates.Count)
        {
            _challengeState chgSt = SavData.challengeStates[chgID];
            
            chgSt.status		= Status_Disabled;
            chgSt.doneCount		= 0;
            for (int i = 0; i < chgSt.dataList.Count; i++)
            {
                _challengeData chgData = chgSt.dataList[i];
                
                chgData.status		= Status_Disabled;
                chgData.drifts		= 0;
                chgData.timeTotal	= 0;
                chgSt.dataList[i]	= chgData;
            }
            SavData.challengeStates[chgID] = chgSt;

            refresh();
        }
    }

    /// <summary>
    /// Clears _targetList without refilling it. Returns true when the track's status from
    /// GameSaveData is at least Level_Status.New.
    /// </summary>
    private bool _findMatchedTrackHasOpened(string _trackName, ref List<string> _targetList)
    {
		_targetList.Clear();
		int trackStatus = GameSaveData.Instance().GetTrackStatus(_trackName);
		if ( (int)TheGame.Level_Status.New <= trackStatus )
		{
			Debug.Log(_trackName + " has opened ");
			return true;
		}
		return false;
    }
    /// <summary>
    /// For each challenge whose track list TheGame supplies, checks that every track is open. If
    /// so, the status is raised to at least GreenLite but never lowered, and the challenge counts
    /// as complete when doneCount &gt; 0. Challenges with any closed track are left unchanged and
    /// not counted.
    /// </summary>
    public void refresh()
    {
        // status
        int totalComplete = 0;
        List<string> thisTracklist = new List<string>();
        List<string> openedTracklist = new List<string>();
        for (int j = 0; j < SavData.challengeStates.Count; j++)
        {
            if (TheGame.Instance.GetChallengeTracks(j, ref thisTracklist))
            {
                _challengeState chgSt       = SavData.challengeStates[j];
                // check if tracks has opened
                bool tracksHasOpened = true;
                for (int i = 0; i < thisTracklist.Count; i++)
                {
                    string thisTrackName = thisTracklist[i];
                    if (!_findMatchedTrackHasOpened(thisTrackName, ref openedTracklist))
                    {
                        tracksHasOpened = false;
                        break;
                    }
                }

                if (tracksHasOpened)
                {
                    if (chgSt.status < Status_GreenLite)
                    {
                        chgSt.status = Status_GreenLite;
                    }
                    if (chgSt.doneCount > 0)
                    {
                        totalComplete++;
                    }
                    SavData.challengeStates[j] = chgSt;
                }
            }
        }

        // car
        if (totalComplete >= 10)
        {
			// At 10 or more completed open challenges, a car whose status is below 0 is set to 0
			// and an unlock message is queued; a car at 0 or above is left as is.
			int carStatus	= GameSaveData.Instance().GetCarStatus(TheGame.GameCar_Strata);
			if ( 0 > carStatus )
			{
				GameSaveData.Instance().SetCarStatus(TheGame.GameCar_Strata, 0);
				TheGame.Instance.SetUnlockData("- Car L.S.");
			}
        }
    }
    
	/// <summary>
	/// IDs at or beyond the list length give 0; a negative ID is not caught and makes the list
	/// indexer throw.
	/// </summary>
	public int	GetCoins(int chgID)
	{ 
		if(chgID < ChallengeList.Count)
		{
			return ChallengeList[chgID].coins;
		}
		return 0;
	}
	public int	GetRewards(int chgID)
	{ 
		if(chgID < ChallengeList.Count)
		{
			return ChallengeList[chgID].rewards;
		}
		return 0;
	}

    /// <summary>
    /// Only chgID is range-checked; trackID must already be a valid dataList index. The time is
    /// added to the stored total, not assigned.
    /// </summary>
    public void AddTime(int chgID, int trackID, float timeThis)
    {
        if (chgID < SavData.challengeStates.Count)
        {
            _challengeState chgSt = SavData.challengeStates[chgID];
            _challengeData chgData = chgSt.dataList[trackID];
            chgData.timeTotal += timeThis;
            chgSt.dataList[trackID] = chgData;
            SavData.challengeStates[chgID] = chgSt;
        }
    }
    /// <summary>
    /// refresh counts a challenge as complete once this has run for it at least once.
    /// </summary>
    public void AddDone(int chgID) 
    {
        if (chgID < SavData.challengeStates.Count)
        {
            _challengeState chgSt = SavData.challengeStates[chgID];
            chgSt.doneCount++;
            SavData.challengeStates[chgID] = chgSt;
        }
    }
    public int GetDoneCount(int chgID) { return (chgID >= SavData.challengeStates.Count) ? 0 : SavData.challengeStates[chgID].doneCount; }

    /// <summary>
    /// trackID is not range-checked against the track list.
    /// </summary>
    public string GetSceneName(int chgID, int trackID)
    {
        return (chgID >= ChallengeList.Count) ? string.Empty : ChallengeList[chgID].trackList[trackID];
    }
    
    /// <summary>
    /// trackID is checked against TheGame's track list for the challenge, not against dataList.
    /// Both drift and time values are overwritten.
    /// </summary>
    public void SetTrackData(int chgID, int trackID, int driftBonus, float timeTotal)
    {
        if (chgID < SavData.challengeStates.Count)
        {
            _challengeState chgSt           = SavData.challengeStates[chgID];
            List<string> thisTracklist      = TheGame.Instance.GetChallengeTracks(chgID);
            if (trackID < thisTracklist.Count)
            {
                _challengeData chgData      = chgSt.dataList[trackID];
                chgData.drifts              = driftBonus;
                chgData.timeTotal           = timeTotal;
                chgSt.dataList[trackID]     = chgData;
                SavData.challengeStates[chgID] = chgSt;
            }
        }
    }

    public void SetStatus(int chgID, int trackID, int status)
    {
        if (chgID < SavData.challengeStates.Count)
        {
            _challengeState chgSt       = SavData.challengeStates[chgID];
            if (trackID < chgSt.dataList.Count)
            {
                _challengeData chgData      = chgSt.dataList[trackID];
                chgData.status              = status;
                chgSt.dataList[trackID]     = chgData;
                SavData.challengeStates[chgID] = chgSt;
            }
        }
    }
    /// <summary>
    /// Writes back only when the status differs; no lower bound is enforced, unlike refresh.
    /// </summary>
    public void SetStatus(int chgID, int status)
    {
        if (chgID < SavData.challengeStates.Count)
        {
            _challengeState chgSt       = SavData.challengeStates[chgID];
            if (chgSt.status != status)
            {
                chgSt.status            = status;
                SavData.challengeStates[chgID]  = chgSt;
            }
        }
    }
    /// <summary>
    /// Out-of-range IDs read as Status_Disabled.
    /// </summary>
    public int GetStatus(int chgID, int trackID) 
    {
        if (chgID < SavData.challengeStates.Count)
        {
            _challengeState chgSt       = SavData.challengeStates[chgID];
            if (trackID < chgSt.dataList.Count)
            {
                return chgSt.dataList[trackID].status;
            }
        }
        return Status_Disabled;
    }
    public int GetStatus(int chgID)
    {
        if (chgID < SavData.challengeStates.Count)
        {
            return SavData.challengeStates[chgID].status;
        }
        return Status_Disabled;
    }
    public void SetChallengeID(int chgID)
    {
        SavData.challengeID = chgID;
    }
    public int GetChallengeID(){ return SavData.challengeID;}

    private void Start ()
	{
		loaded						= false;
	}
	
	private void Update ()
	{
	}
	
    void Awake()
    {
        //make sure only one good save
        DontDestroyOnLoad(this);
    }
    //access singleton
    static public ChallengeSaveData Instance()
    {
        // The nested class's static initializer creates the single instance with
        // ScriptableObject.CreateInstance, and every call returns that same object.
        return _substance.instance;
    }
    class _substance
    {
        static internal readonly ChallengeSaveData instance = (ChallengeSaveData)ScriptableObject.CreateInstance("ChallengeSaveData");
    }
}
