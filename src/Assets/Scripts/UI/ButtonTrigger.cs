using UnityEngine;

// A two-step "are you sure" button: the first tap dispatches the Hud event "<name>_Tap",
// the next one "<name>_Trigger" (then it starts over). ResetTrigger starts over at once.
public class ButtonTrigger : MonoBehaviour
{
	public bool allowInputs = true;

	private bool _armed = false;

	public void ResetTrigger()
	{
		_armed = false;
	}

	private void OnMouseUpAsButton()
	{
		if (!allowInputs)
		{
			return;
		}

		TheGame.Instance.PlayTouched(transform.position);

		if (!_armed)
		{
			_armed = true;
			HudEventsManager.Instance.Dispatch(this, gameObject.name + "_Tap");
		}
		else
		{
			_armed = false;
			HudEventsManager.Instance.Dispatch(this, gameObject.name + "_Trigger");
		}
	}
}
