/*
 * Runs the 3-2-1-GO start sequence. Start plays a get-ready clip and parks at step 3 until
 * OnRacingPrepared shows the "3" word and sets step 1. In step 1, Update ticks about once a
 * second, swapping word prefabs and clips for 2 and 1. At zero it dispatches RaceCountDone through
 * EventsManager, shows GO and moves to step 0. Step 0 removes GO after about a second and stops at
 * step -1.
 */
using UnityEngine;

public class RaceCountDown : MonoBehaviour {

	/// <summary>
	/// Numbers left to count; 0 set in the inspector becomes 3 in Start.
	/// </summary>
	public int counter = 0;
	GameObject wordMesh;
	int   step      = 0;
	float timeDelay = 0;
	float finalDelay = 0;
	
	public const string RaceCountDone = "RaceCountDone";
		
	/// <summary>
	/// Places the word at local (0, 1, -3) under ControllerPanel. Without that panel, the word
	/// stays where Instantiate put it.
	/// </summary>
	void _attachToController() {
		
		GameObject _ctrlObj = Helpers.GetGameObjByName("ControllerPanel");
		if(_ctrlObj) {
			wordMesh.transform.parent = _ctrlObj.transform;
			Vector3 _mpos = Vector3.zero;
			_mpos.y += 1.0f;
			_mpos.z = -3.0f;
			wordMesh.transform.localPosition = _mpos;
		}		
	}
	
	// response system's events
	void OnRacingPrepared(Component sender) {
		
		step = 1;		
	
		GameObject _objRes = (GameObject)Resources.Load("Prefabs/UI/hud_word_3");
		if(_objRes) {
			wordMesh = (GameObject)Instantiate(_objRes);
			if(null == wordMesh) {			
				Debug.LogWarning("RaceCountDown : hud_word_3 load failed...");
			}
			else {
				_attachToController();
			}
		}
		
		if(counter == 3) {
			AudioManager.Instance.PlayClip("Audios/SFX/UI/12_three", Vector3.zero);
		}
	}
	
	// Use this for initialization
	void Start () {
		
		timeDelay      = 1.0f;
		finalDelay     = 1.0f;
		
		if(counter == 0) {
			counter = 3;
		}
		step = 3;
		
		HudEventsManager.Instance.AddListener(this, "OnRacingPrepared");
		
		AudioManager.Instance.PlayClip("Audios/SFX/UI/20_getready", Vector3.zero);
	}
	
	// Update is called once per frame
	void Update () {
		
		// count down ready ..
		if(step == 1) {
			
			timeDelay -= Time.deltaTime;
			// Adding 1 instead of resetting keeps the leftover fraction. For example, 0.01 left
			// becomes 1.01, so ticks stay about a second apart.
			if(timeDelay < Time.deltaTime) {
							
				counter --;
				
				if(counter <= 0) {
			
					EventsManager.Instance.Dispatch(this, RaceCountDone);  // Notify
					
					counter    = 0;
					timeDelay  = 0;
					finalDelay = 1.0f;
					step       = 0;
				
					DestroyImmediate(wordMesh);
					GameObject _objRes = (GameObject)Resources.Load("Prefabs/UI/hud_word_go");
					if(_objRes) {
						wordMesh = (GameObject)Instantiate(_objRes);
						if(null == wordMesh) {
							
							Debug.LogWarning("RaceCountDown : hud_word_go load failed...");
						}
						else {
							_attachToController();
						}
					}
					
					AudioManager.Instance.PlayClip("Audios/SFX/UI/15_go", Vector3.zero);
				}
				else {
					timeDelay ++;
				}
				
				if(counter == 2) {
					DestroyImmediate(wordMesh);
					GameObject _objRes = (GameObject)Resources.Load("Prefabs/UI/hud_word_2");
					if(_objRes) {
						wordMesh = (GameObject)Instantiate(_objRes);
						if(null == wordMesh) {
							
							Debug.LogWarning("RaceCountDown : hud_word_2 load failed...");
						}
						else {
							_attachToController();
						}
					}
					AudioManager.Instance.PlayClip("Audios/SFX/UI/13_two", Vector3.zero);
				}
				else if(counter == 1) {
					DestroyImmediate(wordMesh);
					GameObject _objRes = (GameObject)Resources.Load("Prefabs/UI/hud_word_1");
					if(_objRes) {
						wordMesh = (GameObject)Instantiate(_objRes);
						if(null == wordMesh) {
							
							Debug.LogWarning("RaceCountDown : hud_word_1 load failed...");
						}
						else {
							_attachToController();
						}
					}
					AudioManager.Instance.PlayClip("Audios/SFX/UI/14_one", Vector3.zero);
				}
			}
		}
	
		// count down go.. , final
		if(step == 0) {
		
			finalDelay -= Time.deltaTime;
			if(finalDelay < Time.deltaTime) {

				step = -1;
				DestroyObject(wordMesh);
			}
		}
	}
}
