using UnityEngine;

public class DriftBonusInfo : MonoBehaviour {

	public TextMesh textBonus;
	private	bool	bStarted = false;
	private float	EndDelay = 2.0f;
	
	// Use this for initialization
	void Start () {
		// Clear any text set in the editor so no bonus shows before drifting.
		textBonus.text = string.Empty;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnLeftDrifting(Component sender) {
	}
	
	void OnRightDrifting(Component sender) {
	}
	
	void OnDisableDrifting(Component sender) {
	}
}
