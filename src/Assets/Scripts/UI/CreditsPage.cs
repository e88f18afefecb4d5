/*
 * Shows a scrolling credits page. Start builds the text, places it below view, and begins the
 * fade-out, enabling Back only when the fade ends. Update moves the text upward each frame and
 * wraps it. Back starts a fade-in, whose end sets stateEnd, and the next Update goes to the
 * options menu.
 */
using UnityEngine;

public class CreditsPage : MonoBehaviour {
	// ===================
	// public;
	public TextMesh 			textCredits;
	public ButtonBasic			buttonBack;

	// ===================
	// private;
	private bool				stateEnd;
	
	Vector3 pos = Vector3.zero;
	string textMsg = string.Empty;
	
	// ===================
	void Start () {
		// setup credits msg;
		textMsg = "Game Planner,\nGame Design,\nGraphic Design,\nGame Programmer :\n";
		textMsg += "Alex Rowan\n\n\n";
		textMsg += "Artworks :\nAlex Rowan\nJordan Vale\n\n\n";
		textMsg += "3D Modeling :\nAlex Rowan\nJordan Vale\n\n\n";
		textMsg += "Music :\nChipper - Kevin MacLeod\nExhilarate - Kevin MacLeod\nNeolith - Kevin MacLeod\nWhat You Want - Kevin MacLeod\nZap Beat - Kevin MacLeod\n(incompetech.com)\n\n\n";
		textMsg += "Sound FX :\nwww.freesfx.co.uk\n\n\n";
		textMsg += "Special Thanks : \n";
		textMsg += "Morgan Hale\n\n\n";
		textMsg += "Thanks :\nJordan Vale\nCasey Brook\nDrew Paxton\nRobin Tate\nQuinn Marsh\n\n\n";
		
		if (textCredits) {
			textCredits.text = textMsg;
			
			// init position;
			pos = textCredits.transform.position;
			// The text starts below the view and scrolls upward.
			pos.y = -3.65f;
			textCredits.transform.position = pos;
		}
		
		// Back stays locked until OnLoadingOutEnded.
		buttonBack.allowInputs = false;
		stateEnd = false;
		HudEventsManager.Instance.AddListener (this, "CreditsButtonBack_Tap");
		LoadingFader.Instance.StartFadeOut();
		HudEventsManager.Instance.AddListener (this, "OnLoadingOutEnded");
	}

	// ===================
	void Update () {
		// The frame after the fade-in ends, the page switches state and removes itself.
		if (stateEnd) {
			StateManager.Instance.Goto ("OptionsMenu", "loading", false);
			Destroy (this);
			return;
		}
		
		// scroll credits message;
		// text;
		pos.y += 200f/300f  * Time.deltaTime;
		// The text rises 2/3 unit per second; past y = 24 it restarts at -3.5, so one pass takes
		// about 41 seconds.
		if (pos.y > 24f) {
			pos.y = -3.5f;
		}
		textCredits.transform.position = pos;
	}
	
	// ===================
	void CreditsButtonBack_Tap (Component sender) {
		// disable everything;
		buttonBack.allowInputs = false;
		
		// slide out;
		LoadingFader.Instance.StartFadeIn (false, false, false);
		// The state change waits for this fade to finish.
		HudEventsManager.Instance.AddListener (this, "OnLoadingInEnded");
	}
	
	// ===================
	void OnLoadingInEnded (Component sender) {
		// go back;
		stateEnd = true;
	}
	
	// ===================
	void OnLoadingOutEnded (Component sender) {
		buttonBack.allowInputs = true;
	}
}
