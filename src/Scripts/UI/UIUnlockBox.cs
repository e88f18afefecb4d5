/*
 * Unlock message box that closes itself after its OK button is tapped or Hide is called: both
 * start a 0.33 s countdown, after which Update dispatches OnUIUnlockBoxEnded and destroys the
 * object.
 */
using UnityEngine;

public class UIUnlockBox : MonoBehaviour
{
	public const string OnUIUnlockBoxEnded = "OnUIUnlockBoxEnded";
	
	public ButtonBasic buttonOK;
	public TextMesh textContext;
	
	private bool stateEnd;
	private float smallDelay = 0.33f;
	
	// Use this for initialization
	void Start ()
	{
		HudEventsManager.Instance.AddListener(this, "UnlockButtonOK_Tap");
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (stateEnd) 
		{
			smallDelay -= Time.deltaTime;
								
			// Ends once less than one frame remains, after 19 frames at 60 fps.
			if (smallDelay < Time.deltaTime)
			{
				HudEventsManager.Instance.Dispatch(this, OnUIUnlockBoxEnded);
				DestroyObject(gameObject);
			}
		}
	}

	public void Show()
	{
		stateEnd = false;
		smallDelay = 0.33f;
		buttonOK.allowInputs = true;
	}
	
	public void Hide()
	{
		stateEnd = true;
		smallDelay = 0.33f;
	}
	
	public void SetContext(string context)
	{
		if (textContext)
		{
			textContext.text = string.Empty;
			
			// Each '|' starts a new line, and every part gets a trailing newline: A|B becomes A,
			// newline, B, newline.
			string[] values = context.Split(new char[] {'|'});
			for (int i = 0; i < values.Length; i++)
				textContext.text += string.Format("{0}\n", values[i]);
		}
	}

	private void UnlockButtonOK_Tap(Component sender)
	{
		stateEnd = true;
		smallDelay = 0.33f;
	}
}
