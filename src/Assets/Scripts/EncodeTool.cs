using System.Security.Cryptography;

using UnityEngine;

public class EncodeTool : MonoBehaviour {
	
	const string ITEM_ENCODE = "YOUR_ITEM_ENCODE_KEY";
	
	// Use this for initialization
	void Start () {
		string code = "YOUR_LICENSE_PUBLIC_KEY";
		
		// encode key string -> item code for codebook;
		string item_code = Helpers.Encrypt (code, ITEM_ENCODE);
		// The result is only logged to the console; this component keeps no copy.
		Debug.Log (item_code);
	}
	
	// Update is called once per frame
	void Update () {
	}
}
