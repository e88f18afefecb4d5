/*
 * Checkpoint trigger that reacts only to mesh colliders whose object name contains "GameCar".
 * While the race is running or timed out it plays the object's audio clip, and it always
 * dispatches an "EnterCheckPoint" HUD event with itself as sender.
 */
using UnityEngine;

public class CheckPointFrame : MonoBehaviour
{
	public int				value1			= 0;
	public int				value2			= 0;
	public int				value3			= 0;
	public string 			valueText;
    private AudioClip       sfxClip         = null;
	
	[HideInInspector]
	public string			collidName		= string.Empty;
	
    public int GetID(){ return GetInstanceID();}

    void Start()
    {
        if (gameObject.audio)
        {
            sfxClip = gameObject.audio.clip;
        }
    }
	void Update()
	{
		
	}
	
	void OnTriggerEnter(Collider colOther)
    {
        if (colOther.collider.GetType() != typeof(MeshCollider))
        {
            return;
        }

        collidName = colOther.name;
		// The event is sent in any race state; only the sound depends on the race status.
		if (collidName.Contains("GameCar"))
		{
            if (TheGame.Instance.GetRaceStatus() == TheGame.RaceStarted || TheGame.Instance.GetRaceStatus() == TheGame.RaceTimeOut)
            {
                if (null != sfxClip)
                {
                    AudioManager.Instance.PlayClip(sfxClip, Vector3.zero);
                }
            }
            HudEventsManager.Instance.Dispatch(this, "EnterCheckPoint");
		}
    }
}
