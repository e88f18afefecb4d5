/*
 * Runs once in the boot scene to prepare the game before the title screen. Start registers the
 * menu and track states with the state manager, resets and loads config and save data, sets audio
 * volumes and music titles, caps the frame rate and starts ads where they are supported. Update
 * then counts down logoDelay, and when it runs out it subscribes to the fader event and starts a
 * fade. OnLoadingInEnded is reached through that subscription: it moves to the Title state and
 * sets stateEnd, so the next Update removes this component.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System.IO;

public class Bootup : MonoBehaviour
{
    /// <summary>
    /// Seconds to wait before the fade to the title starts, set in the Inspector. Only a positive
    /// starting value makes Update run the countdown and start the fade.
    /// </summary>
    public float logoDelay = 0;
    /// <summary>
    /// Set by OnLoadingInEnded. Once it is true, the next Update destroys this component.
    /// </summary>
    bool stateEnd = false;
    const string BootupEventEnd = "BootupEnded";
	// Use this for initialization
	void Start () {

        // Always write the last saved Application PersistentData Path to Assets folder 
        bool targetStandalone   = Application.platform == RuntimePlatform.WindowsPlayer     || Application.platform == RuntimePlatform.OSXPlayer;
        bool targetEditorMode   = Application.platform == RuntimePlatform.WindowsEditor     || Application.platform == RuntimePlatform.OSXEditor;
        // Only desktop players and the editor write the note. Mobile platforms skip the file write
        // entirely.
        if ( targetStandalone || targetEditorMode )
        {
            try
            {
                // Application.dataPath is the Assets folder in the editor and the data folder of a
                // desktop build, so the text file ends up beside the game data.
                File.WriteAllText(Application.dataPath + "/persistpath.txt", Application.persistentDataPath);
            }
            catch (System.Exception e)
            {
                // a read-only install (an app bundle, a protected folder): the note is left out, the boot goes on
                Debug.LogWarning("Bootup : persistpath.txt not written : " + e.Message);
            }
        }

        // Add states to manager
        StateManager.Instance.Add("Title", "Title", string.Empty);
        // Each call registers a state name and the scene loaded for it. The third argument is left
        // empty for all of them.
        StateManager.Instance.Add("GameSelection", "GameSelection", string.Empty);
        StateManager.Instance.Add("ShopMainMenu", "ShopMainMenu", string.Empty);
        StateManager.Instance.Add("IAPMenu", "IAPMenu", string.Empty);
        StateManager.Instance.Add("TrackSelection", "TrackSelection", string.Empty);
        StateManager.Instance.Add("CarSelection", "CarSelection", string.Empty);
        StateManager.Instance.Add("ChampionStartMenu", "ChampionStartMenu", string.Empty);
        StateManager.Instance.Add("ChampionTrackInfo", "ChampionTrackInfo", string.Empty);
        StateManager.Instance.Add("ChampionCarSelect", "ChampionCarSelect", string.Empty);
        StateManager.Instance.Add("ChallengeStartMenu", "ChallengeStartMenu", string.Empty);
        StateManager.Instance.Add("OptionsMenu", "OptionsMenu", string.Empty);
        StateManager.Instance.Add("CreditsPage", "CreditsPage", string.Empty);
        // RaceLoad is the state that CarSelection moves to once a car has been confirmed.
        StateManager.Instance.Add("RaceLoad", "RaceLoad", string.Empty);

        // NOTE : SceneName must be the same as State.name
        // Run this in "Boot" scene to add all scenes into Manager
        // Single race tracks
        StateManager.Instance.Add("easy_Tutorial01", "easy_Tutorial01", string.Empty);
        // Single-race scenes are named by difficulty prefix and track, and each difficulty is
        // registered as its own scene.
        StateManager.Instance.Add("easy_Desert01", "easy_Desert01", string.Empty);
        StateManager.Instance.Add("easy_Snow01", "easy_Snow01", string.Empty);
        StateManager.Instance.Add("easy_Wastepark01", "easy_Wastepark01", string.Empty);
        StateManager.Instance.Add("easy_City01", "easy_City01", string.Empty);

        StateManager.Instance.Add("normal_Tutorial01", "normal_Tutorial01", string.Empty);
        StateManager.Instance.Add("normal_Desert01", "normal_Desert01", string.Empty);
        StateManager.Instance.Add("normal_Snow01", "normal_Snow01", string.Empty);
        StateManager.Instance.Add("normal_Wastepark01", "normal_Wastepark01", string.Empty);
        StateManager.Instance.Add("normal_City01", "normal_City01", string.Empty);

        StateManager.Instance.Add("hard_Tutorial01", "hard_Tutorial01", string.Empty);
        StateManager.Instance.Add("hard_Desert01", "hard_Desert01", string.Empty);
        StateManager.Instance.Add("hard_Snow01", "hard_Snow01", string.Empty);
        StateManager.Instance.Add("hard_Wastepark01", "hard_Wastepark01", string.Empty);
        StateManager.Instance.Add("hard_City01", "hard_City01", string.Empty);
        StateManager.Instance.Add("hard_Mountain01", "hard_Mountain01", string.Empty);

        StateManager.Instance.Add("super_Wastepark01", "super_Wastepark01", string.Empty);
        StateManager.Instance.Add("super_City01", "super_City01", string.Empty);
        StateManager.Instance.Add("super_Mountain01", "super_Mountain01", string.Empty);
        StateManager.Instance.Add("super_Industrial01", "super_Industrial01", string.Empty);

        // Challenges tracks
        StateManager.Instance.Add("easy_Tutorial01_m", "easy_Tutorial01_m", string.Empty);

        // Challenge scenes carry the _m suffix and are registered separately from the single-race
        // scenes of the same track.
        StateManager.Instance.Add("normal_Desert01_m", "normal_Desert01_m", string.Empty);
        StateManager.Instance.Add("normal_Snow01_m", "normal_Snow01_m", string.Empty);
        StateManager.Instance.Add("normal_Wastepark01_m", "normal_Wastepark01_m", string.Empty);

        StateManager.Instance.Add("hard_City01_m", "hard_City01_m", string.Empty);
        StateManager.Instance.Add("hard_Mountain01_m", "hard_Mountain01_m", string.Empty);

        StateManager.Instance.Add("super_Industrial01_m", "super_Industrial01_m", string.Empty);    

        // Init data
        TheGame.Instance.ClearUnlockData();
        
        // it must be after clear unlock data...
        if (TheGame.Instance.LoadConfig() == false)
        {
            // A failed config load is only logged, and booting continues regardless.
            Debug.LogWarning("TheGame : LoadConfig failed...");
        }

        // always init game data before loading saves because
        // the worst case is save data maybe upgraded while config data changed.
        TheGame.Instance.SetRaceStatus(TheGame.__RaceStatus.Ready);
        // A value of -1 means no car or track is chosen yet. CarSelection clamps a negative car ID
        // to 0 when it opens.
        TheGame.Instance.SetCar(-1);
        TheGame.Instance.SetTrack(-1);
        TheGame.Instance.SetMode(0);

        // Load save data (when there is no save, SetDefault() will be call)
        GameSaveData.Instance().Load();
        // Save files are loaded in this order: game data, scores, then challenge progress. The
        // champion level set next reads from the game save, so it has to come after these loads.
        ScoresManager.Instance().Load();
        ChallengeSaveData.Instance().Load();

        // Init data again
        TheGame.Instance.SetChampLevel(GameSaveData.Instance().GetChampLevel());
        // Load Inputs
        InputsManager.Instance.RemoveRedundancies();
        // Load Events mapping
        EventsManager.Instance.RemoveRedundancies();
        // Load HudEvents mapping
        HudEventsManager.Instance.RemoveRedundancies();

        // Setup volumn
        float volmn_sfx = TheGame.Instance.GetVolSFX();
        float volmn_bgm = TheGame.Instance.GetVolBGM();
        // The volumes are read from TheGame after the config load and are passed together before
        // any music title is registered.
        AudioManager.Instance.SetVolumn(volmn_sfx, volmn_bgm);
        // Registers a key and a Resources path for each background track.
        AudioManager.Instance.AddMusicTitle("Menu",   "Audios/BGM/Zap Beat");
        AudioManager.Instance.AddMusicTitle("Shopping", "Audios/BGM/Chipper");
        AudioManager.Instance.AddMusicTitle("Racing01", "Audios/BGM/Exhilarate");
        AudioManager.Instance.AddMusicTitle("Racing02", "Audios/BGM/Neolith");
        AudioManager.Instance.AddMusicTitle("Racing03", "Audios/BGM/What You Want");

        // Fake 30 frame rate
        Application.targetFrameRate = 30;

        DebugText.Instance.print("Bootup::Start creates Banner !");
        // Ads are initialised only where Unity Ads reports support. The second argument to
        // Initialize turns test mode off.
        if (Advertisement.isSupported)
        {
            Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);
        }
        
        // Cleared again here so that Update does not destroy the component before the fade has
        // run.
        stateEnd = false;

	}
	
	// Update is called once per frame
	void Update () {
        // Destroy(this) removes only this component, not its GameObject. Returning early stops
        // logoDelay from being touched in the same frame.
        if (stateEnd) { Destroy(this); return; }
        if (logoDelay > 0)
        {
            logoDelay -= Time.deltaTime;
            // Fires once less than one frame of delay remains. For example, logoDelay 1.0 at 30
            // fps (deltaTime about 0.033) fires after roughly 30 frames. Setting -1 keeps the
            // outer check false from then on, so the listener and the fade are added only once.
            if (logoDelay < Time.deltaTime)
            {
                logoDelay = -1;
                // The listener is added before the fade starts so that the end-of-fade event
                // reaches OnLoadingInEnded.
                HudEventsManager.Instance.AddListener(this, "OnLoadingInEnded");
                LoadingFader.Instance.StartFadeIn(false, false, false);
            }
        }
	}

    void OnLoadingInEnded(Component sender)
    {
        // The second argument is the same "loading" value that CarSelection uses for its own
        // transitions.
        StateManager.Instance.Goto("Title", "loading");

        // This indicate the function has be called.
        stateEnd = true;
    }

}
