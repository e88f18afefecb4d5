/*
 * Shows a one-image tutorial overlay and closes it on the first tap or click. Show picks the image
 * from the flag passed in and enables input; Update then waits for input, and on the following
 * frame dispatches OnTutorExEnded and deactivates the object.
 */
using UnityEngine;

public class TutorialExOverlay : MonoBehaviour 
{
	public const string OnTutorExEnded = "OnTutorExEnded";
	
	public GameObject showTexture;

	[HideInInspector]
	public bool allowInputs;
	private bool stateEnd;
	private float smallDelay;
	
	// Use this for initialization
	void Start() 
	{
		stateEnd = false;
	}
	
	// Update is called once per frame
	void Update() 
	{
		if (stateEnd) 
		{
			// smallDelay is never assigned, so from its default of zero it goes negative on the
			// first frame after input, ending the overlay one frame after the tap.
			smallDelay -= Time.deltaTime;
								
			if (smallDelay < 0.0f)
			{
				HudEventsManager.Instance.Dispatch(this, OnTutorExEnded);
				gameObject.SetActive(false);
				return;
			}
		}

		if (allowInputs) 
		{
			if(TheGame.Instance.IsRunningMobile()) 
			{
	        	// Any touch that began this frame closes the overlay.
	        	foreach(Touch tap in Input.touches) 
				{
	            	if(tap.phase == TouchPhase.Began) 
					{
						stateEnd = true;
						allowInputs = false;
						break;
					}
					
				}
			}
			else if(Input.GetMouseButtonDown(0)) 
			{
				stateEnd = true;
				allowInputs = false;
			}
		}
	}
	
	public bool Show(TutorialEnums.TTEx tutorID)
	{
		gameObject.SetActive(true);
		stateEnd = false;

		string spriteName = "Materials/UI/";
		// Each set flag appends its image name; E02_ShowCarSelect (4) alone gives
		// Materials/UI/ui_tutor_carselect_01.
		if ((tutorID & TutorialEnums.TTEx.E01_ShowTrackSelect) != 0)
			spriteName += "ui_tutor_trackselect_01";
		if ((tutorID & TutorialEnums.TTEx.E02_ShowCarSelect) != 0)
			spriteName += "ui_tutor_carselect_01";
		if ((tutorID & TutorialEnums.TTEx.E03_ShowRaceHUD) != 0) 
		{
			// race layout type.
			int trackID = TheGame.Instance.GetTrackID();
			int level = TheGame.Instance.GetLevel();

			// In championship mode the track data is looked up by the championship level.
			if (TheGame.Instance.GetMode() == TheGame.GameMode_Champ)
				level = TheGame.Instance.GetChampLevel();
				
			TheGame._TrackData trackData = new TheGame._TrackData();
			TheGame.Instance.GetTrackData(level, trackID, ref trackData);
			TheGame._Config gameConfig = TheGame.Instance.GetConfig();
			
			// The race image depends on the control scheme and on whether the track's scene name
			// contains Desert.
			if (gameConfig.controller == TheGame.Control_SliderPad)
			{
				if (trackData.scene.Contains("Desert"))
					spriteName += "ui_tutor_racec_03";
				else	
					spriteName += "ui_tutor_racec_01";
			}
			else
			{
				if (trackData.scene.Contains("Desert"))
					spriteName += "ui_tutor_racec_02";
				else
					spriteName += "ui_tutor_racec_00";
			}
		}
		if ((tutorID & TutorialEnums.TTEx.E04_ShowGarage) != 0)
			spriteName += "ui_tutor_shop_01";
		if ((tutorID & TutorialEnums.TTEx.E05_ShowChampNew) != 0)
			spriteName += "ui_tutor_champnew_01";

		// If the material can't be set, the overlay hides again and Show returns false without
		// enabling input.
		bool result = Helpers.SetMaterial(showTexture, spriteName);
		if (result)
		{
			allowInputs = true;
		}
		else
			gameObject.SetActive(false);

		return result;
	}

	public void Hide()
	{
		allowInputs = false;
		gameObject.SetActive(false);
	}
}
