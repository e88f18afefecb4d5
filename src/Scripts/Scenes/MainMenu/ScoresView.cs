/*
 * Runs the scores screen. Tapping the championship or single tab swaps which title pair is shown.
 * Tapping back switches the buttons off and waits about a third of a second. It then moves to the
 * GameSelection state and destroys this screen's GameObject. Start registers the tap handlers as
 * named hub events.
 */
using UnityEngine;

public class ScoresView : MonoBehaviour {

	// define button shutter
	public ButtonBasic buttonChamp;
	public ButtonBasic buttonSingle;
	public ButtonBasic buttonDrift;
	public ButtonBasic buttonBack;

	public GameObject scrollIndicator;

	// define titles
	public GameObject titleChampON;
	public GameObject titleChampOFF;
	
	public GameObject titleSingleON;
	public GameObject titleSingleOFF;
	
	public GameObject titleDriftON;
	public GameObject titleDriftOFF;

	public float scrollBarTop;
	public float scrollBarBottom;
	/// <summary>
	/// This offset is added to scrollBarTop to place the indicator; it stays 0, so the indicator
	/// sits at scrollBarTop.
	/// </summary>
	private float scrollOffY;

	/// <summary>
	/// stateEnd and smallDelay form the exit countdown that the back tap arms and Update runs.
	/// </summary>
	private bool stateEnd;
	private float smallDelay;

	// Use this for initialization
	void Start () {
		buttonDrift.SetEnable(false);
		scrollOffY=0.0f;
		Vector3 pos=scrollIndicator.transform.position;
		pos.y=scrollBarTop+scrollOffY;
		scrollIndicator.transform.position=pos;
		
		// assign button shutter center
		HudEventsManager.Instance.AddListener(this, "ScoresButtonBack_Tap");
		HudEventsManager.Instance.AddListener(this, "ScoresButtonChamp_Tap");
		HudEventsManager.Instance.AddListener(this, "ScoresButtonSingle_Tap");
	}
	
	// Update is called once per frame
	void Update () {
		if(stateEnd)
		{
			smallDelay-=Time.deltaTime;
			// smallDelay falls by each frame's time: 0.33 at 60 fps runs out after about 20
			// frames, and then the screen leaves.
			if(smallDelay<0.0f)	
			{
				StateManager.Instance.Goto("GameSelection","loading",false);
				Destroy(this.gameObject);
			}
		}
	}

	
	private void _disableInputs()
	{
		buttonChamp.allowInputs=false;
		buttonSingle.allowInputs=false;
		buttonDrift.allowInputs=false;
		buttonBack.allowInputs=false;
	}
	
	private void ScoresButtonBack_Tap (Component sender){
		stateEnd=true;
		smallDelay=0.33f;
		_disableInputs();
	}
	
	private void ScoresButtonChamp_Tap (Component sender){
		titleChampON.SetActive(true);
		titleChampOFF.SetActive(false);
		
		titleSingleON.SetActive(false);
		titleSingleOFF.SetActive(true);
	}

	private void ScoresButtonSingle_Tap (Component sender){
		titleChampON.SetActive(false);
		titleChampOFF.SetActive(true);
		
		titleSingleON.SetActive(true);
		titleSingleOFF.SetActive(false);
	}
	
	private void ScoresButtonDrift_Tap (Component sender){
		titleChampON.SetActive(false);
		titleChampOFF.SetActive(true);
		
		titleSingleON.SetActive(false);
		titleSingleOFF.SetActive(true);
	}
	
	
}
