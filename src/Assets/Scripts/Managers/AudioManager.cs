using UnityEngine;
using System.Collections.Generic;

// Music (BGM titles, on an AudioSource of the manager's object) and sound effects
// (one-shot clips from Resources, sound prefabs registered by key), with the game's volumes.
public class AudioManager : Singleton<AudioManager>
{
	private const float MusicFadeTime = 1.0f;

	private float _volSFX = 1.0f;
	private float _volBGM = 1.0f;

	// music
	private AudioSource _music;
	private Dictionary<string, string> _musicTitles = new Dictionary<string, string>();
	private string _currTitle = string.Empty;
	private bool _musicOn = false;
	private float _musicFade = -1.0f;		// 1 -> 0 while fading, < 0 when not fading

	// sound prefabs by key
	private Dictionary<string, GameObject> _sounds = new Dictionary<string, GameObject>();

	public void SetVolumn(float sfx, float bgm)
	{
		_volSFX = Mathf.Clamp(sfx, 0.0f, 1.0f);
		_volBGM = Mathf.Clamp(bgm, 0.0f, 1.0f);
		_applyMusicVolume();
	}

	public void AddMusicTitle(string title, string resourcePath)
	{
		_musicTitles[title] = resourcePath;
	}

	public void PlayTitle(string title)
	{
		string path;
		if (null == title || !_musicTitles.TryGetValue(title, out path))
		{
			Debug.LogWarning("AudioManager : no music titled '" + title + "'.");
			return;
		}

		// the title already on (maybe fading) : keep it going
		if (_musicOn && _currTitle == title)
		{
			_musicFade = -1.0f;
			_applyMusicVolume();
			return;
		}

		_stopMusic();
		_currTitle = title;

		// music off : nothing to play until the volume is back (callers play the title again)
		if (_volBGM <= 0.0f)
		{
			return;
		}

		AudioClip clip = Resources.Load(path, typeof(AudioClip)) as AudioClip;
		if (!clip)
		{
			Debug.LogWarning("AudioManager : could not load music '" + path + "'.");
			return;
		}

		_music.clip = clip;
		_musicOn = true;
		_applyMusicVolume();
		_music.Play();
	}

	public void StopMusic()
	{
		_stopMusic();
	}

	public void FadeMusic()
	{
		if (_musicOn && _musicFade < 0.0f)
		{
			_musicFade = 1.0f;
		}
	}

	public void PlayClip(string resourcePath, Vector3 pos)
	{
		AudioClip clip = Resources.Load(resourcePath, typeof(AudioClip)) as AudioClip;
		if (!clip)
		{
			Debug.LogWarning("AudioManager : could not load clip '" + resourcePath + "'.");
			return;
		}
		PlayClip(clip, pos);
	}

	public void PlayClip(AudioClip clip, Vector3 pos)
	{
		if (!clip || _volSFX <= 0.0f)
		{
			return;
		}
		AudioSource.PlayClipAtPoint(clip, pos, _volSFX);
	}

	public void AddSound(string key, string prefabPath)
	{
		GameObject prefab = Resources.Load(prefabPath, typeof(GameObject)) as GameObject;
		if (!prefab)
		{
			Debug.LogWarning("AudioManager : could not load sound prefab '" + prefabPath + "'.");
			return;
		}
		_sounds[key] = prefab;
	}

	// A new instance of the sound's prefab (it carries an AudioSource); the caller places it.
	public GameObject GetSound(string key)
	{
		GameObject prefab = _getSoundPrefab(key);
		if (!prefab)
		{
			return null;
		}

		GameObject obj = Instantiate(prefab) as GameObject;
		if (obj)
		{
			obj.name = key;
		}
		return obj;
	}

	// The sound's clip, once, at pos.
	public void PlaySound(string key, Vector3 pos)
	{
		GameObject prefab = _getSoundPrefab(key);
		if (!prefab)
		{
			return;
		}

		AudioSource src = prefab.audio;
		if (src)
		{
			PlayClip(src.clip, pos);
		}
	}

	public void CleanSoundList()
	{
		_sounds.Clear();
	}

	private GameObject _getSoundPrefab(string key)
	{
		GameObject prefab;
		if (null == key || !_sounds.TryGetValue(key, out prefab) || !prefab)
		{
			Debug.LogWarning("AudioManager : no sound '" + key + "'.");
			return null;
		}
		return prefab;
	}

	private void _stopMusic()
	{
		_musicOn = false;
		_musicFade = -1.0f;
		if (_music)
		{
			_music.Stop();
		}
	}

	private void _applyMusicVolume()
	{
		if (!_music)
		{
			return;
		}

		float fade = (_musicFade < 0.0f) ? 1.0f : _musicFade;
		_music.volume = _volBGM * fade;
	}

	protected override void Awake()
	{
		base.Awake();

		_music = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
		_music.loop = true;
		_applyMusicVolume();
	}

	private void Update()
	{
		if (_musicFade < 0.0f)
		{
			return;
		}

		_musicFade -= Time.deltaTime / MusicFadeTime;
		if (_musicFade <= 0.0f)
		{
			_stopMusic();
		}
		else
		{
			_applyMusicVolume();
		}
	}
}
