/*
 * Show(true) clears decision to -1, shows the box and its buttons and subscribes to the two
 * buttons' tap events. A tap then records the choice and calls Show(false), which unsubscribes and
 * hides everything, before the tapped event goes out. So a listener of that event always finds the
 * box hidden and decision set to 0 or 1. SetStyle accepts only the yes/no style, so the cancel
 * button is always shown with OK.
 */
using UnityEngine;

// The yes/no message box (prefab "Prefabs/UI/UIMessageBox"). Its buttons are the ButtonBasic
// children "MessageBoxOK" and "MessageBoxCancel"; while shown, a tap on either sets decision
// (1 OK, 0 cancel), hides the box and dispatches the Hud event "OnMessageBoxButtonTapped".
public class UIMessageBox : MonoBehaviour
{
	private const int StyleYesNo = 2;

	private const string ButtonOK = "MessageBoxOK";
	private const string ButtonCancel = "MessageBoxCancel";
	private const string ButtonTapped = "OnMessageBoxButtonTapped";

	public TextMesh textContent;

	[HideInInspector]
	public int decision = -1;

	private int _style = StyleYesNo;

	public void SetStyle(int style)
	{
		if (StyleYesNo != style)
		{
			Debug.LogWarning("UIMessageBox : unknown style " + style + ", keeping the yes/no style.");
			return;
		}
		_style = style;
	}

	public void SetContent(string text)
	{
		if (textContent)
		{
			textContent.text = text;
		}
	}

	public void Show(bool bShow)
	{
		ButtonBasic ok = _getButton(ButtonOK);
		ButtonBasic cancel = _getButton(ButtonCancel);

		if (bShow)
		{
			// -1 means no answer yet for this showing, so a value from an earlier showing is not
			// read as a new choice.
			decision = -1;
			gameObject.SetActive(true);

			// yes/no : both buttons
			bool both = (StyleYesNo == _style);
			_setButton(ok, true);
			_setButton(cancel, both);

			// The handlers below are named exactly after these two event names.
			HudEventsManager.Instance.AddListener(this, ButtonOK + "_Tap");
			HudEventsManager.Instance.AddListener(this, ButtonCancel + "_Tap");
		}
		else
		{
			HudEventsManager.Instance.RemoveListener(this, ButtonOK + "_Tap");
			HudEventsManager.Instance.RemoveListener(this, ButtonCancel + "_Tap");

			_setButton(ok, false);
			_setButton(cancel, false);
			gameObject.SetActive(false);
		}
	}

	private void MessageBoxOK_Tap(Component sender)
	{
		_decide(1);
	}

	private void MessageBoxCancel_Tap(Component sender)
	{
		_decide(0);
	}

	private void _decide(int value)
	{
		decision = value;
		// Hiding comes before the dispatch, so a listener that shows the box again from its
		// handler is not undone afterwards.
		Show(false);
		HudEventsManager.Instance.Dispatch(this, ButtonTapped);
	}

	private ButtonBasic _getButton(string buttonName)
	{
		GameObject obj = Helpers.GetGameObjectInChild(gameObject, buttonName);
		if (!obj)
		{
			return null;
		}
		// This gives null when the child has no ButtonBasic, and _setButton then skips it.
		return obj.GetComponent(typeof(ButtonBasic)) as ButtonBasic;
	}

	private void _setButton(ButtonBasic button, bool bOn)
	{
		if (!button)
		{
			return;
		}
		button.gameObject.SetActive(bOn);
		button.allowInputs = bOn;
	}
}
