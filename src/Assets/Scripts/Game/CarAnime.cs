using UnityEngine;

// The car model's animation states (GameCar keeps the current one).
public class CarAnime : MonoBehaviour
{
	public enum CarAnimState
	{
		CAS_Idle
	}
}
