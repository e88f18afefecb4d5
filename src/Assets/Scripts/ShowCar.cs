using UnityEngine;

/// <summary>
/// Holds references to a shown car's body, four wheels, shadow size and decal prefab.
/// </summary>
public class ShowCar : MonoBehaviour {

	public GameObject carBody;
	public GameObject carWheelFL;
	public GameObject carWheelFR;
	public GameObject carWheelRL;
	public GameObject carWheelRR;

	public Vector2 shadowSize;

	public GameObject decalPref;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
