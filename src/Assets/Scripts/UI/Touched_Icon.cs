using UnityEngine;

// Touch feedback (prefab "Prefabs/Touched_Icon", loaded once by TheGame and kept across scenes):
// Play shows it at the touched position for a moment.
public class Touched_Icon : MonoBehaviour
{
	private const float ShowTime = 0.3f;

	private float _showDelay = -1.0f;

	public void Play(Vector3 pos)
	{
		transform.position = pos;
		_showDelay = ShowTime;
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		_showDelay = -1.0f;
		gameObject.SetActive(false);
	}

	private void Awake()
	{
		// TheGame keeps the one it loads at start for the whole game
		DontDestroyOnLoad(gameObject);
	}

	private void Update()
	{
		if (_showDelay < 0.0f)
		{
			return;
		}

		_showDelay -= Time.deltaTime;
		if (_showDelay < 0.0f)
		{
			Hide();
		}
	}
}
