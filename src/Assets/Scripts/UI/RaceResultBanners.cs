/*
 * Forwards the finished and failed banner animation events to HudEventsManager under the two names
 * below.
 */
using UnityEngine;

public class RaceResultBanners : MonoBehaviour {
	
	public const string OnRaceResultBannersEnded = "OnRaceResultBannersEnded";
	public const string OnRaceResultFailedEnded  = "OnRaceResultFailedEnded";
	
	void OnRaceFinishedEnded(AnimationEvent animEvt) {
	
		HudEventsManager.Instance.Dispatch(this, OnRaceResultBannersEnded);	
	}
	
	void OnRaceFailedEnded(AnimationEvent animEvt) {
	
		HudEventsManager.Instance.Dispatch(this, OnRaceResultFailedEnded);	
	}
}
