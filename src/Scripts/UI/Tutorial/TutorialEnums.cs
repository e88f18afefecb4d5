/*
 * Tutorial step codes: TTBase numbers the basic sequence, while TTEx values are powers of two so
 * they can be combined and tested with & as bit flags.
 */
using UnityEngine;

public class TutorialEnums
{
	public enum TTBase
	{
		B02_GoSingle	= 1,
		B03_GoTutorTrack	= 2,
		B04_GoTutorCar	= 3,
		B05_BasicHUD	= 4,
		B06_GoChampion	= 5,
		B07_GoChampNew	= 6,
		B08_GoChampTrack	= 7,
		B09_GoChampCar	= 8,
		B99_Ended		= 99
	}
	
	public enum TTEx
	{
		E01_ShowTrackSelect	= 2,
		E02_ShowCarSelect	= 4,
		E03_ShowRaceHUD	= 8,
		E04_ShowGarage	= 16,
		E05_ShowChampNew	= 32,
		E06_ShowChallenge	= 64,
		E99_Ended		= 65536
	}
	
	public const string OnTutorShowBasicHUD  = "OnTutorShowBasicHUD";
	public const string OnTutorShowBasicHUDEnded = "OnTutorShowBasicHUDEnded";
}
