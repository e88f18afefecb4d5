/*
 * Shows a finished race's results. Setup fills the text from TheGame's result. An OK tap disables
 * input and sets stateEnd, after which Update waits endDelay (0.133 s), dispatches
 * OnRaceResultScreenClosed and destroys the object. Show re-arms input and the delay.
 */
using UnityEngine;

public class RaceResultScreen : MonoBehaviour {
	
	public const string OnRaceResultScreenClosed = "OnRaceResultScreenClosed";
	
	public ButtonBasic  buttonOK;
	
	public GameObject postNote;
	
	public TextMesh   txtPostNote;
	
	public TextMesh   txtTrackTitle;
	public TextMesh   txtRanking;
	public TextMesh   txtTotalTime;
	public TextMesh   txtBestTime;
	public TextMesh   txtDrifts;
	public TextMesh   txtPoints;
	
	public TextMesh   txtDataRanking;
	public TextMesh   txtDataTotalTime;
	public TextMesh   txtDataBestTime;
	public TextMesh   txtDataDrifts;
	public TextMesh   txtDataPoints;
	
	
	bool  stateEnd  = false;
	float endDelay  = 0.133f;
		
	void _disableInputs() {
		buttonOK.allowInputs = false;
	}
	
	void _enableInputs() {
		buttonOK.allowInputs = true;	
	}
	
	// Use this for initialization
	void Start () {
	
		stateEnd = false;
		endDelay = 0.133f;
		
		HudEventsManager.Instance.AddListener(this, "ResultButtonOK_Tap");
		
		_enableInputs();
	}
	
	// Update is called once per frame
	void Update () {
		
		if(stateEnd) {
			endDelay -= Time.deltaTime;
			if(endDelay < 0) {
				
				HudEventsManager.Instance.Dispatch(this, OnRaceResultScreenClosed);
				DestroyObject(this.gameObject);
				return;
			}
		}
	}
	
	public void  Setup() {
	
		TheGame._ResultData  _result = TheGame.Instance.GetResult();
		int _mode = TheGame.Instance.GetMode();
	
		txtTrackTitle.text     = _result.trackName;
		
		txtDataRanking.text    = string.Format("{0:00} / {1:00}", _result.ranking, _result.rankTotal);
		
		// Times arrive in seconds and are shown as mm:ss:cc, with hundredths taken from
		// Milliseconds/10. For example, 75.456 s gives 01:15:45, and TimeSpan.Minutes drops whole
		// hours.
		System.TimeSpan tsBest  = System.TimeSpan.FromMilliseconds((double)(_result.bestTime * 1000));
		System.TimeSpan tsTotal = System.TimeSpan.FromMilliseconds((double)(_result.totalTime * 1000));
		
		txtDataBestTime.text   = string.Format("{0:00}:", tsBest.Minutes);
		txtDataBestTime.text  += string.Format("{0:00}:", tsBest.Seconds);	
		txtDataBestTime.text  += string.Format("{0:00}", tsBest.Milliseconds/10);
		
		txtDataTotalTime.text   = string.Format("{0:00}:", tsTotal.Minutes);
		txtDataTotalTime.text  += string.Format("{0:00}:", tsTotal.Seconds);	
		txtDataTotalTime.text  += string.Format("{0:00}", tsTotal.Milliseconds/10);
		
		// With no drifts, both the label and the value are blanked, hiding the row.
		if(_result.drifts > 0) {
			txtDataDrifts.text     = _result.drifts.ToString() + " R.P.";
		}
		else {
			txtDrifts.text = string.Empty;
			txtDataDrifts.text = string.Empty;
		}
		
		// The post note appears only when there are points. Rankings 1 to 3 get a message; any
		// other ranking leaves txtPostNote unchanged.
		if(_result.points > 0) {
			txtDataPoints.text     = _result.points.ToString();
			postNote.SetActive(true);
						
			if(_result.ranking == 3) {
				txtPostNote.text = "Well\nDone";
			}
			if(_result.ranking == 2) {
				txtPostNote.text = "Good\nJob";
			}
			if(_result.ranking == 1) {
				txtPostNote.text = "You are\nGreat !";
			}
		}
		else {
			txtPoints.text         = string.Empty;
			txtDataPoints.text     = string.Empty;
			postNote.SetActive(false);
			txtPostNote.text       = string.Empty;
		}
	}
	
	public void Show() {
		stateEnd  = false;
		endDelay  = 0.133f;		
		_enableInputs();
	}
	
	void ResultButtonOK_Tap() {
		_disableInputs();
		stateEnd  = true;
	}
}
