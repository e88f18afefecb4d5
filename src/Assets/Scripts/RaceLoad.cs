/*
 * A one-shot loader component that picks the scene for the next race. Start reads the mode, level
 * and track ID from TheGame once. The first Update asks StateManager to go to that scene, or back
 * to "Title" on a negative track ID, an unknown mode or missing challenge data. stateEnd makes
 * that transition happen a single time, and the following Update destroys the game object.
 */
using UnityEngine;

public class RaceLoad : MonoBehaviour
{
    private int gameMode = 0;
    private int gameLevel = 0;
    private int trackID = 0;
    /// <summary>
    /// Stays false until a Goto has been issued; after that, Update only destroys the object.
    /// </summary>
    private bool stateEnd = false;

    private void Start()
    {
        // Read the current game mode.
        gameMode = TheGame.Instance.GetMode();
        // Champion mode takes its level from GetChampLevel and other modes from GetLevel; Update
        // passes this level to GetTrackData.
        if (gameMode == TheGame.GameMode_Champ)
        {
            gameLevel = TheGame.Instance.GetChampLevel();
        }
        else
        {
            gameLevel = TheGame.Instance.GetLevel();
        }

        // Read the current track-ID.
        trackID = TheGame.Instance.GetTrackID();

        // Start the logic.
        stateEnd = false;
    }

    private void Update()
    {
        // Check for state-end.
        if (!stateEnd)
        {
            // Check if the track ID is valid.
            if (trackID < 0)
            {
                // Negative IDs stop here, so the challenge branch below only has to check the
                // upper bound.
                Debug.LogError("RaceLoad : Track-ID invalid...");
                StateManager.Instance.Goto("Title", "loading", false);
                stateEnd = true;
                return;
            }

            // Proceed to the game state based on game mode.
            switch(gameMode)
            {
                // The Champ and Single branches are the same code; they differ only in which level
                // source Start chose, and the scene name comes from the track data filled by ref.
                case TheGame.GameMode_Champ:
                    {
                        TheGame._TrackData trackData = new TheGame._TrackData();
                        TheGame.Instance.GetTrackData(gameLevel, trackID, ref trackData);
                        StateManager.Instance.Goto(trackData.scene, string.Empty, false);
                        stateEnd = true;
                    }
                    break;

                case TheGame.GameMode_Single:
                    {
                        TheGame._TrackData trackData = new TheGame._TrackData();
                        TheGame.Instance.GetTrackData(gameLevel, trackID, ref trackData);
                        StateManager.Instance.Goto(trackData.scene, string.Empty, false);
                        stateEnd = true;
                    }
                    break;

                case TheGame.GameMode_Challenge:
                    {
                        int challengeID = TheGame.Instance.GetChallengeID();
                        System.Collections.Generic.List<string> scenes = new System.Collections.Generic.List<string>();
                        // A false result means the challenge data is not ready yet, so the loader
                        // goes back to Title instead of a race.
                        if (TheGame.Instance.GetChallengeTracks(challengeID, ref scenes))
                        {
                            // trackID indexes the challenge's scene list: with 3 scenes, IDs 0 to
                            // 2 load, and 3 falls back to Title.
                            if (trackID < scenes.Count)
                            {
                                StateManager.Instance.Goto(scenes[trackID], string.Empty, false);
                            }
                            else
                            {
                                Debug.Log("RaceLoad : Challenge track not available...");
                                StateManager.Instance.Goto("Title", "loading", false);
                            }
                        }
                        else
                        {
                            Debug.Log("RaceLoad : Challenge data not yet ready...");
                            StateManager.Instance.Goto("Title", "loading", false);
                        }
                        // Set after every outcome, including the fallbacks, so the next Update
                        // destroys this loader.
                        stateEnd = true;
                    }
                    break;

                default:
                    Debug.LogError("RaceLoad : something wrong here, Game-Mode invalid...");
                    StateManager.Instance.Goto("Title", "loading", false);
                    stateEnd = true;
                    break;
            }
        }
        else
        {
            // Done and dispose this object.
            Object.DestroyObject(this.gameObject);
        }
    }
}
