using UnityEngine;

// The loading cover between screens. StartFadeIn covers the screen, StartFadeOut uncovers it;
// each fade runs over frames and, once done, dispatches its Hud event on a later frame than
// the call (callers add their listener right after the call). Kept across scene loads.
public class LoadingFader : Singleton<LoadingFader>
{
	private const string LoadingInEnded = "OnLoadingInEnded";
	private const string LoadingOutEnded = "OnLoadingOutEnded";

	private const float FadeTime = 0.5f;

	private const int FadeNone = 0;
	private const int FadeIn = 1;
	private const int FadeOut = 2;

	// 0 : screen uncovered, 1 : screen covered
	private float _cover = 0.0f;
	private int _fade = FadeNone;
	private bool _waitFrame = false;

	// what the cover shows beside the fade
	private GameObject _car;
	private GameObject _tips;

	// doCoroutine : the fade always runs frame by frame (Update), as a coroutine would;
	// doCar, doTips : the cover also shows the car and the tips.
	public void StartFadeIn(bool doCoroutine, bool doCar, bool doTips)
	{
		_showParts(doCar, doTips);

		_fade = FadeIn;
		_waitFrame = true;
	}

	// A screen that fades out has just been loaded under the cover : it starts covered.
	public void StartFadeOut()
	{
		_cover = 1.0f;
		_fade = FadeOut;
		_waitFrame = true;
	}

	// Stop the fade in progress (its end event is not sent); the cover stays as it is.
	public void Rewind()
	{
		_fade = FadeNone;
		_waitFrame = false;
	}

	// Uncover at once, no event.
	public void HideAll()
	{
		Rewind();
		_cover = 0.0f;
		_showParts(false, false);
	}

	protected override void Awake()
	{
		base.Awake();

		_car = _createPart("LoadingCar");
		_tips = _createPart("LoadingTips");
	}

	private GameObject _createPart(string partName)
	{
		GameObject part = new GameObject();
		part.name = partName;
		part.transform.parent = transform;
		part.SetActive(false);
		return part;
	}

	private void _showParts(bool withCar, bool withTips)
	{
		if (_car)
		{
			_car.SetActive(withCar);
		}
		if (_tips)
		{
			_tips.SetActive(withTips);
		}
	}

	private void Update()
	{
		if (FadeNone == _fade)
		{
			return;
		}

		// never end on the frame of the call
		if (_waitFrame)
		{
			_waitFrame = false;
			return;
		}

		float step = Time.deltaTime / FadeTime;

		if (FadeIn == _fade)
		{
			_cover = Mathf.Clamp(_cover + step, 0.0f, 1.0f);
			if (_cover >= 1.0f)
			{
				_fade = FadeNone;
				HudEventsManager.Instance.Dispatch(this, LoadingInEnded);
			}
		}
		else
		{
			_cover = Mathf.Clamp(_cover - step, 0.0f, 1.0f);
			if (_cover <= 0.0f)
			{
				_fade = FadeNone;
				_showParts(false, false);
				HudEventsManager.Instance.Dispatch(this, LoadingOutEnded);
			}
		}
	}
}
