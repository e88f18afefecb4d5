using UnityEngine;

// A tappable UI button. A tap (Unity's OnMouseUpAsButton on its collider), while allowInputs
// and enabled, dispatches the Hud event "<its GameObject's name>_Tap" with the button as sender.
// SetEnable greys the button and blocks taps; SetMaterial changes its art.
public class ButtonBasic : MonoBehaviour
{
	private const float DisabledShade = 0.5f;

	public bool allowInputs = true;

	private bool _enabled = true;

	public void SetEnable(bool bEnable)
	{
		_enabled = bEnable;
		_applyShade();
	}

	public void SetMaterial(string resourcePath)
	{
		Material mat = Resources.Load(resourcePath, typeof(Material)) as Material;
		if (!mat)
		{
			Debug.LogWarning("ButtonBasic : could not load material '" + resourcePath + "'.");
			return;
		}

		Renderer rend = gameObject.renderer;
		if (!rend)
		{
			return;
		}

		rend.material = mat;
		_applyShade();
	}

	private void _applyShade()
	{
		Renderer rend = gameObject.renderer;
		if (!rend || !rend.material)
		{
			return;
		}

		float shade = _enabled ? 1.0f : DisabledShade;
		Color c = rend.material.color;
		rend.material.color = new Color(shade, shade, shade, c.a);
	}

	private void OnMouseUpAsButton()
	{
		if (!allowInputs || !_enabled)
		{
			return;
		}

		TheGame.Instance.PlayTouched(transform.position);
		HudEventsManager.Instance.Dispatch(this, gameObject.name + "_Tap");
	}
}
