/*
 * Displays a turn or jump sign with a voice clip when a path marker is entered during a race.
 * Start loads five sign materials, records a visible and an off-screen position, hides the sign
 * and listens for EnterPathObj. That handler maps the marker's text to a material and mirrors the
 * sign for right turns, then shows it, and Update moves it off-screen after InfoShowDelay seconds.
 */
using UnityEngine;

public class TurnInfo : MonoBehaviour
{
	/// <summary>
	/// Seconds the sign stays visible after each marker.
	/// </summary>
	public float InfoShowDelay;
	
	/// <summary>
	/// Indexed 0 easy, 1 medium, 2 hard, 3 hairpin, 4 jump, as loaded in Start.
	/// </summary>
	private Material[] materialList = new Material[5];
	private float showDelay = 1.0f;
	/// <summary>
	/// posShow sits at z 1 and posOff at z -100; the sign is hidden by moving it, not by disabling
	/// it.
	/// </summary>
	private Vector3 posShow, posOff;

	/// <summary>
	/// Markers entered before the race starts, or with empty or none text, are ignored.
	/// </summary>
	private void EnterPathObj(Component sender) 
	{
		if(!TheGame.Instance.RaceIsStarted())
			return;

		PathObj pathObj = (PathObj)sender;
		if(pathObj) 
		{
			if(pathObj.valueText.Length == 0 || pathObj.valueText.StringMatched("none", true))
				return;

			if(pathObj.valueText.StringMatched("easyleft", true)) 
			{
				AudioManager.Instance.PlayClip("Audios/SFX/UI/20_easyleft", Vector3.zero);
				if(renderer) 
				{
					// Every material slot of the renderer gets the same sign material.
					Material[] newList = new Material[renderer.materials.Length];
					for(int i = 0; i < renderer.materials.Length; i++)
						newList[i] = materialList[0];
					renderer.materials = newList;
				}
				Vector3 scaleTmp = gameObject.transform.localScale;
				// Left turns and jumps use an x scale of 0.75 and right turns -0.75, so one
				// texture faces both ways.
				scaleTmp.x = 0.75f;
				gameObject.transform.localScale = scaleTmp;
			}
			else if(pathObj.valueText.StringMatched("easyright", true)) 
			{
				AudioManager.Instance.PlayClip("Audios/SFX/UI/21_easyright", Vector3.zero);
				if(renderer) 
				{
					Material[] newList = new Material[renderer.materials.Length];
					for(int i = 0; i < renderer.materials.Length; i++)
						newList[i] = materialList[0];
					renderer.materials = newList;
				}
				Vector3 scaleTmp = gameObject.transform.localScale;
				scaleTmp.x = -0.75f;
				gameObject.transform.localScale = scaleTmp;
			}
			else if(pathObj.valueText.StringMatched("midleft", true)) 
			{
				AudioManager.Instance.PlayClip("Audios/SFX/UI/22_mediumleft", Vector3.zero);
				if(renderer) 
				{
					Material[] newList = new Material[renderer.materials.Length];
					for(int i = 0; i < renderer.materials.Length; i++)
						newList[i] = materialList[1];
					renderer.materials = newList;
				}
				Vector3 scaleTmp = gameObject.transform.localScale;
				scaleTmp.x = 0.75f;
				gameObject.transform.localScale = scaleTmp;
			}
			else if(pathObj.valueText.StringMatched("midright", true)) 
			{
				AudioManager.Instance.PlayClip("Audios/SFX/UI/23_mediumright", Vector3.zero);
				if(renderer) 
				{
					Material[] newList = new Material[renderer.materials.Length];
					for(int i = 0; i < renderer.materials.Length; i++)
						newList[i] = materialList[1];
					renderer.materials = newList;
				}
				Vector3 scaleTmp = gameObject.transform.localScale;
				scaleTmp.x = -0.75f;
				gameObject.transform.localScale = scaleTmp;
			}
			else if(pathObj.valueText.StringMatched("hardleft", true)) 
			{
				AudioManager.Instance.PlayClip("Audios/SFX/UI/24_squareleft", Vector3.zero);
				if(renderer) 
				{
					Material[] newList = new Material[renderer.materials.Length];
					for(int i = 0; i < renderer.materials.Length; i++)
						newList[i] = materialList[2];
					renderer.materials = newList;
				}
				Vector3 scaleTmp = gameObject.transform.localScale;
				scaleTmp.x = 0.75f;
				gameObject.transform.localScale = scaleTmp;
			}
			else if(pathObj.valueText.StringMatched("hardright", true)) 
			{
				AudioManager.Instance.PlayClip("Audios/SFX/UI/25_squareright", Vector3.zero);
				if(renderer) 
				{
					Material[] newList = new Material[renderer.materials.Length];
					for(int i = 0; i < renderer.materials.Length; i++)
						newList[i] = materialList[2];
					renderer.materials = newList;
				}
				Vector3 scaleTmp = gameObject.transform.localScale;
				scaleTmp.x = -0.75f;
				gameObject.transform.localScale = scaleTmp;
			}
			else if(pathObj.valueText.StringMatched("extleft", true)) 
			{
				AudioManager.Instance.PlayClip("Audios/SFX/UI/26_hairpinleft", Vector3.zero);
				if(renderer) 
				{
					Material[] newList = new Material[renderer.materials.Length];
					for(int i = 0; i < renderer.materials.Length; i++)
						newList[i] = materialList[3];
					renderer.materials = newList;
				}
				Vector3 scaleTmp = gameObject.transform.localScale;
				scaleTmp.x = 0.75f;
				gameObject.transform.localScale = scaleTmp;
			}
			else if(pathObj.valueText.StringMatched("extright", true)) 
			{
				AudioManager.Instance.PlayClip("Audios/SFX/UI/27_hairpinright", Vector3.zero);
				if(renderer) 
				{
					Material[] newList = new Material[renderer.materials.Length];
					for(int i = 0; i < renderer.materials.Length; i++)
						newList[i] = materialList[3];
					renderer.materials = newList;
				}
				Vector3 scaleTmp = gameObject.transform.localScale;
				scaleTmp.x = -0.75f;
				gameObject.transform.localScale = scaleTmp;
			}
			else if(pathObj.valueText.StringMatched("jump", true)) 
			{
				AudioManager.Instance.PlayClip("Audios/SFX/UI/28_jump", Vector3.zero);
				if(renderer) 
				{
					Material[] newList = new Material[renderer.materials.Length];
					for(int i = 0; i < renderer.materials.Length; i++)
						newList[i] = materialList[4];
					renderer.materials = newList;
				}
				Vector3 scaleTmp = gameObject.transform.localScale;
				scaleTmp.x = 0.75f;
				gameObject.transform.localScale = scaleTmp;
			}

			// Text matching no branch still shows the sign with its previous material and scale.
			// Each marker restarts the timer.
			transform.localPosition = posShow;
			showDelay = InfoShowDelay;
		}
	}

	// Use this for initialization
	void Start () 
	{
		materialList[0] = (Material)Resources.Load("Materials/UI/ui_trackinfo_turneasy");
		materialList[1] = (Material)Resources.Load("Materials/UI/ui_trackinfo_turnmid");
		materialList[2] = (Material)Resources.Load("Materials/UI/ui_trackinfo_turnhard");
		materialList[3] = (Material)Resources.Load("Materials/UI/ui_trackinfo_turnext");
		materialList[4] = (Material)Resources.Load("Materials/UI/ui_trackinfo_jump");

		// Both positions keep the editor x and y and differ only in z.
		posShow = transform.localPosition;
		posShow.z = 1.0f;
		posOff = transform.localPosition;
		posOff.z = -100;

		// -1 marks the timer idle, so Update does nothing until a marker arrives.
		showDelay = -1.0f;
		transform.localPosition = posOff;
		HudEventsManager.Instance.AddListener(this, "EnterPathObj");
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(showDelay > 0.0f) 
		{
			showDelay -= Time.deltaTime;
			// Hides once less than one frame remains; with InfoShowDelay 2 and frames of 0.02 s,
			// the sign stays up about 2 seconds.
			if(showDelay < Time.deltaTime) 
			{
				showDelay = -1.0f;
				transform.localPosition = posOff;
			}
		}
	}
}
