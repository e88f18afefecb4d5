/*
 * Drives the car selection screen: the player steps through selectable cars with arrow buttons,
 * cycles paints, and then confirms or goes back. Start reads the car list and stored car ID from
 * TheGame, spawns the chosen car on a rotating show base whose material depends on the track, sets
 * header texts by game mode, runs the tutorial overlay check and registers the button handlers
 * with HudEventsManager. carID indexes both carList and the save data's car statuses. Confirming
 * stores the car and paint in TheGame and waits for the fader event before Update goes to
 * RaceLoad. Going back sets carID to -1, so Update returns to the previous state instead.
 */
using UnityEngine;
using System.Collections.Generic;


public class CarSelection : MonoBehaviour {

    public string filePath = string.Empty;
    public TextAsset settingText;

    public GameObject carLayout;
    public GameObject carDetails;

    public GameObject carShowBase;
    public GameObject carShadow;
    public GameObject iconLocked;
    public GameObject newPostNote;

    public ButtonBasic arrowLeft;
    public ButtonBasic arrowRight;
    public ButtonBasic buttonBack;
    public ButtonBasic buttonNext;
    public ButtonBasic buttonCarPaint;

    public TextMesh textGameMode;
    public TextMesh textTrackName;
    public TextMesh textButtonStart;
    public TextMesh textButtonBack;
    public TextMesh textLockedInfo;
    public TextMesh textCarClass;

    /// <summary>
    /// Tutorial hint anchors. Start hides all of them, and _checkTutorial reactivates only the one
    /// named B04_GoTutorCar.
    /// </summary>
    public List<GameObject> tutorIndexList;
    GameObject tutorIndexCurr;
    GameObject tutorIndicator;
    GameObject tutorEx;

    /// <summary>
    /// Data of the car at carID. It is refreshed after each arrow tap, before _refreshShowCar reads
    /// its icon, details and level.
    /// </summary>
    TheGame._CarData currInfo;
    List<TheGame._CarData> carList;
    Dictionary<string, string> objDict;

    /// <summary>
    /// The car instance currently on the show base. It is destroyed and replaced whenever the shown
    /// car changes.
    /// </summary>
    GameObject  showCar;
    /// <summary>
    /// Euler step applied to carShowBase. Only its y component is ever set.
    /// </summary>
    Vector3     localRot = Vector3.zero;
    Vector3     inputPos;

    /// <summary>
    /// Index into carList and into the save data's car statuses. After Back it is -1, which makes
    /// Update return to the previous state.
    /// </summary>
    int carID;
    /// <summary>
    /// Index of the current paint. _checkCarPaintings resets it to 0 on each car change.
    /// </summary>
    int paintID;
    /// <summary>
    /// Position, within the current challenge's track list, of the track to race next. It stays -1
    /// outside challenge mode.
    /// </summary>
    int challengetrackID;
    
    /// <summary>
    /// Set when leaving the screen. Update then counts smallDelay down before changing state.
    /// </summary>
    bool stateEnd;
    /// <summary>
    /// True while the car tutorial step is shown. During that step only Next is enabled, and Next
    /// ignores other tutorial IDs.
    /// </summary>
    bool tutorActive;
    
    /// <summary>
    /// Whether carID sits at the first or last selectable car. These flags are mirrored into the
    /// arrow buttons.
    /// </summary>
    bool isMin;
    bool isMax;

    /// <summary>
    /// Seconds left before the state change once stateEnd is set: 0.33 after Back and 1.333 after
    /// Next.
    /// </summary>
    float smallDelay;

    /// <summary>
    /// Counts the cars whose save status is positive and how many of them lie left of carID, then
    /// enables each arrow only if a selectable car exists in that direction. Example: statuses [1,
    /// 0, 1, 1] with carID 2 give 3 available and 1 to the left, so both arrows are on. With carID
    /// 3, 2 lie to the left, isMax becomes true and the right arrow is disabled.
    /// </summary>
    void _refreshArrowsColor()
    {
        textLockedInfo.text = string.Empty;
        if (iconLocked)
        {
            iconLocked.SetActive(false);
        }

        int car_status = 0;
        int num_avaible_car = 0;
        int num_avaible_left = 0;
        for (int i = 0; i < TheGame.Instance.GetCarDataCount(); i++)
        {
            car_status = GameSaveData.Instance().GetCarStatus(i);
            if (car_status > 0)
            {
                num_avaible_car++;
                if (i < carID) num_avaible_left++;
            }
        }

        if (num_avaible_car <= 1)
        {
            // With zero or one selectable car, both arrows are disabled.
            isMin = true;
            isMax = true;
        }
        else
        {
            isMin = (num_avaible_left <= 0);
            isMax = (num_avaible_left >= (num_avaible_car - 1));
            if (!isMax)
            {
                isMax = (num_avaible_car <= 1);
            }
        }

        if (isMin)
        {
            arrowLeft.SetEnable(false);
        }
        else
        {
            arrowLeft.SetEnable(true);
        }

        if (isMax)
        {
            arrowRight.SetEnable(false);
        }
        else
        {
            arrowRight.SetEnable(true);
        }
    }

    /// <summary>
    /// Resets paintID to 0 and shows the paint button only when the current car has more than one
    /// paint with a positive status.
    /// </summary>
    void _checkCarPaintings()
    {
        if (buttonCarPaint)
        {
            paintID = 0;
            int num_avaible_paint = 0;
            for (int i = 0; i < GameSaveData.PaintTotal; i++)
            {
                if ( GameSaveData.Instance().GetCarPaintStatus(carID, i) > 0 )
                {
                    num_avaible_paint++;
                }
            }
            
            if (num_avaible_paint > 1)
            {
                buttonCarPaint.gameObject.SetActive(true);
            }
            else
            {
                buttonCarPaint.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Loads one material from Resources and puts it into every slot of the renderer, so a
    /// multi-material mesh ends up in a single paint. Objects without a renderer are left
    /// untouched.
    /// </summary>
    void _changeMaterial(ref GameObject gObj, string strMat)
    {
        if (gObj.renderer)
        {
            Material newMat = Resources.Load(strMat) as Material;

            Material[] newMats = new Material[gObj.renderer.materials.Length];
            for (int i = 0; i < gObj.renderer.materials.Length; i++)
            {
                newMats[i] = newMat;
            }
            // Renderer.materials returns a copy of the array, so the new array has to be assigned
            // back for the change to show.
            gObj.renderer.materials = newMats;
        }
    }

    /// <summary>
    /// Instantiates the decal prefab as a child of the car at its local origin and keeps it in
    /// decalPref, so the next paint change can destroy it. Nothing is added if the prefab path does
    /// not load.
    /// </summary>
    void _addDecalsToCar(ref ShowCar showCar, string strDecal)
    {
        if (showCar)
        {
            GameObject pref = Resources.Load(strDecal) as GameObject;
            if (pref)
            {
                showCar.decalPref = Instantiate(pref) as GameObject;
                if (showCar.decalPref)
                {
                    showCar.decalPref.transform.parent = showCar.gameObject.transform;
                    showCar.decalPref.transform.localPosition = Vector3.zero;
                    showCar.decalPref.transform.localRotation = Quaternion.identity;
                }
            }
        }
    }

    /// <summary>
    /// Advances paintID to the next paint with a positive status, wrapping to paint 0. Example with
    /// 4 paints where 0 and 2 are owned: from 0 it stops at 2; from 2 it tries 3, reaches 4 and
    /// wraps to 0. The wrap takes paint 0 without checking it, which is why its status is checked
    /// again before applying.
    /// </summary>
    void CarSelectPaintButton_Tap(Component sender)
    {

        while ( paintID < GameSaveData.PaintTotal )
        {
            paintID++;
            if (paintID >= GameSaveData.PaintTotal)
            {
                paintID = 0;
                break;
            }

            if ( GameSaveData.Instance().GetCarPaintStatus(carID, paintID) > 0 )
            {
                break;
            }
        }

        // just in case is right...
        if (GameSaveData.Instance().GetCarPaintStatus(carID, paintID) > 0)
        {
            TheGame._PaintData currPaint = TheGame.Instance.GetCarPaint(carID, paintID);
            string strMat = currPaint.material;
            string strDecal = currPaint.prefab;

            ShowCar _showCar = showCar.GetComponent<ShowCar>();
            // The material swap applies only to the body. Any existing decal is destroyed, and a
            // new one is added only when the paint's prefab path contains Prefabs.
            if (_showCar)
            {
                // Replace whole sets of material into one new paintMat
                if (strMat.Contains("Materials"))
                {
                    _changeMaterial(ref _showCar.carBody, strMat);
                }

                // Destroy original decal and add a new decal
                if (_showCar.decalPref)
                    Object.DestroyObject(_showCar.decalPref);

                if (strDecal.Contains("Prefabs"))
                {
                    _addDecalsToCar(ref _showCar, strDecal);
                }
            }
        }
    }

    /// <summary>
    /// Steps carID left to the nearest car with status 1 or higher. If none is found before index
    /// 0, the previous ID is restored. The show car and paints are rebuilt only when the ID
    /// actually changed, so a blocked tap keeps the current paint.
    /// </summary>
    void CarLeftButton_Tap(Component sender)
    {
        int carID_pre = carID;
        carID--;
        int car_status = GameSaveData.Instance().GetCarStatus(carID);

        // STATUS 1 : Available
        // STATUS 0 : Disable
        // STATUS -1: Locked
        while ( 1 > car_status )
        {
            carID--;
            if (carID < 0 )
            {
                // Running past the start means no selectable car lies to the left, so the
                // selection stays where it was.
                carID = carID_pre;
                break;
            }
            car_status = GameSaveData.Instance().GetCarStatus(carID);
        }

        _refreshArrowsColor();

        // currInfo has to be set before _refreshShowCar, which reads it.
        currInfo = carList[carID];

        if (carID_pre != carID)
        {
            _refreshShowCar();
            _checkCarPaintings();
        }
    }

    /// <summary>
    /// Mirror of CarLeftButton_Tap, bounded by the car data count instead of 0.
    /// </summary>
    void CarRightButton_Tap(Component sender)
    {
        int carID_pre = carID;
        carID++;
        int car_status = GameSaveData.Instance().GetCarStatus(carID);

        // STATUS 1 : Available
        // STATUS 0 : Disable
        // STATUS -1: Locked
        while (1 > car_status)
        {
            carID++;
            if (carID >= TheGame.Instance.GetCarDataCount())
            {
                carID = carID_pre;
                break;
            }
            car_status = GameSaveData.Instance().GetCarStatus(carID);
        }

        _refreshArrowsColor();

        currInfo = carList[carID];

        if (carID_pre != carID)
        {
            _refreshShowCar();
            _checkCarPaintings();
        }
    }

    /// <summary>
    /// Goes back without a fade. It stores car -1 and paint 0 in TheGame and sets stateEnd at once,
    /// so after 0.33 s Update sees carID below 0 and returns to the previous state.
    /// </summary>
    void CarBackButton_Tap(Component sender)
    {
        _disableButtons();
        carID = -1;
        paintID = 0;
        TheGame.Instance.SetCar( carID );
        TheGame.Instance.SetPaint( paintID );
        stateEnd = true;
        smallDelay = 0.33f;
    }

    void CarNextButton_Tap(Component sender)
    {
        // Tutorial waitting for next
        if (tutorActive)
        {
            // During the tutorial, Next does nothing unless the tutorial is at the car step. In
            // that case the tutorial is advanced to its next step.
            if (TheGame.Instance.GetTutorID() != (int)TutorialEnums.TTBase.B04_GoTutorCar)
                return;
            TheGame.Instance.GoNextTutor();
        }

        _disableButtons();

        TheGame.Instance.SetCar(carID);
        TheGame.Instance.SetPaint(paintID);

        // Do some work before goto next scene or state
        if (TheGame.Instance.GetMode() == TheGame.GameMode_Challenge)
        {
            // Get challengeID
            int challengeID = TheGame.Instance.GetChallengeID();
            // challengetrackID was chosen in Start as the first track of the challenge still
            // marked Disabled.
            TheGame.Instance.SetTrack(challengetrackID);
            
            // Starting from the first track resets every track of this challenge to Disabled, so
            // the run begins from scratch.
            if (challengetrackID == 0)
            {
                List<string> tracksList = TheGame.Instance.GetChallengeTracks(challengeID);
                for (int i = 0; i < tracksList.Count; i++ )
                {
                    ChallengeSaveData.Instance().SetStatus(challengeID, i, ChallengeSaveData.Status_Disabled);
                }
            }

            // Marks the challenge as in progress and saves right away, before the race scene
            // loads.
            ChallengeSaveData.Instance().SetChallengeID(challengeID);
            if (ChallengeSaveData.Instance().GetStatus(challengeID) != ChallengeSaveData.Status_WIP)
            {
                ChallengeSaveData.Instance().SetStatus(challengeID, ChallengeSaveData.Status_WIP);
            }
            // Force saving !
            ChallengeSaveData.Instance().Save();
        }

        // get "OnLoadingInEnded" first
        smallDelay = 1.333f;
        // The listener is added before StartFadeIn so that OnLoadingInEnded can set stateEnd.
        // Update then waits the 1.333 s before going to RaceLoad.
        HudEventsManager.Instance.AddListener(this, "OnLoadingInEnded");
        LoadingFader.Instance.StartFadeIn(false, true, true);

        // The race AI list is cleared and the menu music faded as the screen is left.
        CarAIManager.Instance.Clear();
        AudioManager.Instance.FadeMusic();
    }

    /// <summary>
    /// Replaces material slot 1 with the CarCleanWhite material while keeping slot 0 and any later
    /// slots. Renderers with only one material are left alone.
    /// </summary>
    void _hideCarDarkenLayer(ref GameObject _carObj)
    {
        if (_carObj && _carObj.renderer)
        {
            Material cleanMat = Resources.Load("Materials/Car/CarCleanWhite") as Material;
            if (_carObj.renderer.materials.Length > 1)
            {
                Material[] newMats = _carObj.renderer.materials;
                newMats[0] = _carObj.renderer.materials[0];
                // 1 means the darken layer, 1 ~ n meaning lights.
                newMats[1] = cleanMat;
                _carObj.renderer.materials = newMats;
            }
        }
    }

    /// <summary>
    /// Destroys the previous show car and instantiates the prefab named by currInfo.icon under
    /// carShowBase. It then sizes the shadow from the car's ShowCar component and swaps the details
    /// panel material to currInfo.details. The new-car note and class text are updated from carID
    /// and currInfo.
    /// </summary>
    void _refreshShowCar()
    {
        // Instantiate a new Car object to the scene
        string strPath = "Prefabs/Cars/" + currInfo.icon;

        if (showCar)
        {
            DestroyObject(showCar);
        }

        GameObject car = Resources.Load("Prefabs/Cars/" + currInfo.icon) as GameObject;
        if (car)
        {
            showCar = Instantiate(car) as GameObject;
            if (showCar)
            {
                // Make sure its in the origin of loca axis!!!!!
                // It may have some bug cause the rotation of showbase is wrong
                Vector3 snapshotPos = showCar.transform.localPosition;
                // Keeps the prefab's height but centres it on the base. For example, local (2,
                // 0.5, -1) becomes (0, 0.5, 0).
                snapshotPos.x = 0.0f;
                snapshotPos.z = 0.0f;
                showCar.transform.parent = carShowBase.transform;
                showCar.transform.localPosition = snapshotPos;
                showCar.transform.localRotation = Quaternion.identity;

                if (carShadow)
                {
                    ShowCar s_car = showCar.GetComponent<ShowCar>();
                    if (s_car)
                    {
                        // The shadow's x and y scale come from shadowSize, and z stays at 1.
                        Vector3 s = Vector3.one;
                        s.x = s_car.shadowSize.x;
                        s.y = s_car.shadowSize.y;
                        carShadow.transform.localScale = s;

                        // Applied to the body and each of the four wheels of the show car.
                        _hideCarDarkenLayer( ref s_car.carBody );
                        _hideCarDarkenLayer( ref s_car.carWheelFL );
                        _hideCarDarkenLayer( ref s_car.carWheelFR );
                        _hideCarDarkenLayer( ref s_car.carWheelRL );
                        _hideCarDarkenLayer( ref s_car.carWheelRR );
                    }
                }
            }

            if (carDetails)
            {
                strPath = "Materials/UI/" + currInfo.details;
                Material newMat = Resources.Load(strPath) as Material;

                // Replace all material with new one
                Material[] newMats = new Material[carDetails.renderer.materials.Length];
                for (int i = 0; i < carDetails.renderer.materials.Length; i++)
                {
                    newMats[i] = newMat;
                }
                carDetails.renderer.materials = newMats;
            }
        }

        // The note shows only for a status of exactly 1.
        if ( GameSaveData.Instance().GetCarStatus(carID) == 1 )
        {
            newPostNote.SetActive(true);
        }
        else
        {
            newPostNote.SetActive(false);
        }

        // Change Hud Texts
        if (textCarClass)
        {
            textCarClass.text = "Class " + currInfo.level.ToString();
        }

    }

    /// <summary>
    /// While the tutorial is active only Next is enabled. Every other button stays as
    /// _disableButtons left it.
    /// </summary>
    void _enableButtons()
    {
        if (tutorActive)
        {
            buttonNext.allowInputs = true;
        }
        else
        {
            arrowLeft.allowInputs = true;
            arrowRight.allowInputs = true;
            buttonBack.allowInputs = true;
            buttonNext.allowInputs = true;
            buttonCarPaint.allowInputs = true;
        }
       
    }

    void _disableButtons()
    {
        arrowLeft.allowInputs = false;
        arrowRight.allowInputs = false;
        buttonBack.allowInputs = false;
        buttonNext.allowInputs = false;
        buttonCarPaint.allowInputs = false;
    }

    void _prepareToRace()
    {
        TheGame.Instance.SetCar(carID);
        TheGame.Instance.SetRaceStatus(TheGame.RacePrepare);
    }

    /// <summary>
    /// When the tutorial is at the car step, hides every hint except the one named B04_GoTutorCar
    /// and attaches a TutorialIndicator under it. Outside the tutorial, all hints are hidden.
    /// </summary>
    void _checkTutorial()
    {
        tutorActive = false;

        if (TheGame.Instance.IsTutorActive())
        {
            if (TheGame.Instance.GetTutorID() == (int)TutorialEnums.TTBase.B04_GoTutorCar)
            {
                // DeActive EVERYTHING before setup the tutorial
                foreach (GameObject indexObj in tutorIndexList)
                {
                    if (indexObj.name == "B04_GoTutorCar")
                    {
                        tutorIndexCurr = indexObj;
                    }
                    else
                    {
                        indexObj.SetActive(false);
                    }
                }
            }

            // If no matching hint was found, no indicator is created and tutorActive stays false.
            if ( tutorIndexCurr )
            {
                // Tutorial hint
                tutorIndexCurr.SetActive(true);

                GameObject prefTutor = Resources.Load("Prefabs/UI/TutorialIndicator") as GameObject;
                tutorIndicator = Instantiate(prefTutor) as GameObject;
                tutorIndicator.transform.parent = tutorIndexCurr.transform;
                tutorIndicator.transform.localPosition = Vector3.zero;
                tutorIndicator.transform.localRotation = Quaternion.identity;
                tutorActive = true;
            }
        }
        else
        {
            foreach (GameObject indexObj in tutorIndexList)
            {
                indexObj.SetActive(false);
            }
        }

    }
    /// <summary>
    /// Reached through HudEventsManager when the overlay closes. It resumes the same path
    /// _showTutorEx takes when no overlay is needed.
    /// </summary>
    void OnTutorExEnded(Component sender)
    {
        _checkTutorial();
        _enableButtons();
    }    

    /// <summary>
    /// TutorExID is treated as a bit set. The overlay is shown only when the E02_ShowCarSelect bit
    /// is clear, and that value is then passed to SetTutorExID. Buttons stay disabled until
    /// OnTutorExEnded enables them again.
    /// </summary>
    void _showTutorEx()
    {
        _disableButtons();

        int status = TheGame.Instance.GetTutorExID();
            
        if ( (status & (int)TutorialEnums.TTEx.E02_ShowCarSelect) == 0 )
        {
            // The overlay is instantiated only once and then reused.
            if (null == tutorEx)
            {
                GameObject prefTutorEx = Resources.Load("Prefabs/UI/TutorialExOverlay") as GameObject;
                tutorEx = Instantiate(prefTutorEx) as GameObject;
            }
                
            TutorialExOverlay tutorEx_ctrl = tutorEx.GetComponent<TutorialExOverlay>();
            if (tutorEx_ctrl)
            {
                tutorEx_ctrl.Show(TutorialEnums.TTEx.E02_ShowCarSelect);
                TheGame.Instance.SetTutorExID((int)TutorialEnums.TTEx.E02_ShowCarSelect);
                HudEventsManager.Instance.AddListener(this, "OnTutorExEnded");
            }
        }
        else
        {
            _checkTutorial();
            _enableButtons();
        }
    }

	// Use this for initialization
	void Start()
    {
        carList = new List<TheGame._CarData> ();
        // GetCarDataList fills carList, and a failure is only logged.
        if (false == TheGame.Instance.GetCarDataList(ref carList))
        {
            Debug.LogError("CarSelection : Startup get car data list error !");
        }
        
        smallDelay = 0;
        stateEnd = false;
        tutorActive = false;
        paintID = 0;
        challengetrackID = -1;

        carID = TheGame.Instance.GetCarID();

        // Clamps the stored car ID into carList's range. For example, -1 from a fresh boot becomes
        // 0, and 7 with 5 cars becomes 4.
        if (carID < 0)
        {
            carID = 0;
        }

        if (carID > carList.Count - 1)
        {
            carID = carList.Count - 1;
        }

        _refreshArrowsColor();
        currInfo = carList[carID];
        _refreshShowCar();
        _checkCarPaintings();
        // The note is hidden on entry, even when the starting car's status is 1.
        newPostNote.SetActive(false);

        if (textGameMode)
        {
            textGameMode.text = "NONE";
            textButtonBack.text = "NONE";
            int currMode = TheGame.Instance.GetMode();
            switch (currMode)
            {
                case TheGame.GameMode_Single:
                    textGameMode.text = "Single Race";
                    textButtonBack.text = "Track Select";
                    if (textTrackName)
                    {
                        textTrackName.text = "NONE";
                        // Single-race mode shows the title of the track already chosen in TheGame.
                        int currTrack = TheGame.Instance.GetTrackID();

                        TheGame._TrackData data;
                        data = new TheGame._TrackData();
                        TheGame.Instance.GetTrackData(currTrack, ref data);
                        textTrackName.text = data.title;
                    }
                    break;
                case TheGame.GameMode_Challenge:
                    textGameMode.text = "Challenges";
                    textButtonBack.text = "Challenges";
                    break;
            }
        }

        // might be careless, i did not check the mat material list is empty or not...
        if ( carShowBase )
        {
            TheGame._TrackData data;
            data = new TheGame._TrackData();
            
            string strPath = string.Empty;
            if (TheGame.Instance.GetMode() == TheGame.GameMode_Challenge)
            {
                // The challenge's next track is the first one still marked Disabled. Its track
                // data status picks the show base material; for example, status 2 gives
                // Materials/UI/showbase_2.
                bool bChallengeTrackFound = false;

                int challengeId = TheGame.Instance.GetChallengeID();
                List<string> trackList = TheGame.Instance.GetChallengeTracks(challengeId);
                for (int i = 0; i < trackList.Count; i++)
                {
                    int trackStatus = ChallengeSaveData.Instance().GetStatus(challengeId, i);
                    if (trackStatus == ChallengeSaveData.Status_Disabled)
                    {
                        bChallengeTrackFound = true;
                        string strTrackName = ChallengeSaveData.Instance().GetSceneName(challengeId, i);
                        TheGame.Instance.GetTrackData(strTrackName, ref data);
                        strPath = "Materials/UI/showbase_" + data.status.ToString();
                        challengetrackID = i;
                        break;
                    }
                }

                // If no track is still Disabled, track 0 is used both for the show base and as
                // challengetrackID, which Next then treats as a fresh start.
                if (bChallengeTrackFound == false)
                {
                    Debug.LogWarning("CarSelection : Challenge mode track not found !!!");
                    Debug.Log("CarSelection : Challenge mode track set to 1st track...");
                    
                    challengetrackID = 0;
                    string strTrackName = ChallengeSaveData.Instance().GetSceneName(challengeId, 0);
                    TheGame.Instance.GetTrackData(strTrackName, ref data);
                    strPath = "Materials/UI/showbase_" + data.status.ToString();
                }
            }
            else
            {
                TheGame.Instance.GetTrackData( TheGame.Instance.GetTrackID(), ref data);
                strPath = "Materials/UI/showbase_" + data.status.ToString();
            }

            if ( carShowBase.renderer)
            {
                Material newMat = Resources.Load(strPath) as Material;
                Material[] newMats = new Material[carShowBase.renderer.materials.Length];
                for (int i = 0; i < carShowBase.renderer.materials.Length; i++)
                {
                    newMats[i] = newMat;
                }
                carShowBase.renderer.materials = newMats;
            }


            // Gives the base an initial turn of one frame's delta, in degrees, about y.
            localRot.y = Time.deltaTime;
            carShowBase.transform.Rotate(localRot);
        }

        _enableButtons();

        // All hints are hidden before _showTutorEx, so that _checkTutorial can reveal only the
        // current one.
        foreach (GameObject indexObj in tutorIndexList)
        {
            indexObj.SetActive(false);
        }

        // show ex before tutorial index activated... i guess so...
        _showTutorEx();

        // Event mapping
        HudEventsManager.Instance.AddListener(this, "CarLeftButton_Tap");
        // Listeners are registered by method name, so these strings must match the handler methods
        // above.
        HudEventsManager.Instance.AddListener(this, "CarRightButton_Tap");
        HudEventsManager.Instance.AddListener(this, "CarBackButton_Tap");
        HudEventsManager.Instance.AddListener(this, "CarNextButton_Tap");
        HudEventsManager.Instance.AddListener(this, "CarSelectPaintButton_Tap");
    }

    // Update is called once per frame
    void Update()
    {
        // Save data and go to next state
        if (stateEnd)
        {
            // Counts smallDelay down. A non-negative carID means a car was confirmed and the race
            // loads; the -1 set by Back returns to the previous state instead.
            smallDelay -= Time.deltaTime;
            if (smallDelay < 0)
            {
                if (carID >= 0)
                {
                    StateManager.Instance.Goto("RaceLoad", "loading");
                }
                else
                {
                    // Back to previous state
                    string stateBack = StateManager.Instance.GetPrevState();
                    StateManager.Instance.Goto(stateBack, "loading");
                }
                // Only this component is destroyed, so the transition runs once.
                Destroy(this);
            }
            return;
        }

        if ( carShowBase )
        {
            // Turns the base 10 degrees per second about y, independent of frame rate.
            localRot.y = 10 * Time.deltaTime;
            carShowBase.transform.Rotate(localRot);
            DebugText.Instance.print(localRot.ToString());
        }

        DebugText.Instance.print("curr. car : " + carID);
    }

    /// <summary>
    /// Reached after the fader finishes. From here Update counts down the 1.333 s set by
    /// CarNextButton_Tap.
    /// </summary>
    void OnLoadingInEnded(Component sender)
    {
        stateEnd = true;
    }

}
