using UnityEngine;
using System.Collections.Generic;

// The game's states : each state is a scene (Bootup adds them all).
// Goto loads the state's scene and remembers the state it left.
public class StateManager : Singleton<StateManager>
{
	// state name -> scene name
	private Dictionary<string, string> _states = new Dictionary<string, string>();
	private string _currState = string.Empty;
	private string _prevState = string.Empty;

	// extra : always empty in the game, nothing reads it
	public void Add(string stateName, string sceneName, string extra)
	{
		if (string.IsNullOrEmpty(stateName) || string.IsNullOrEmpty(sceneName))
		{
			Debug.LogError("StateManager : a state needs a name and a scene.");
			return;
		}

		_states[stateName] = sceneName;
	}

	public void Goto(string stateName, string transition)
	{
		Goto(stateName, transition, false);
	}

	// transition : "loading" between screens (the screens drive the LoadingFader themselves),
	// empty from RaceLoad into a track; flag : always false in the game.
	public void Goto(string stateName, string transition, bool flag)
	{
		string scene;
		if (null == stateName || !_states.TryGetValue(stateName, out scene))
		{
			// not added (a scene played on its own, without the Boot scene) : the scene of that name, as Bootup notes
			scene = stateName;
		}
		if (string.IsNullOrEmpty(scene))
		{
			Debug.LogError("StateManager : no state to go to, staying in '" + _currState + "'.");
			return;
		}

		_prevState = _currState;
		_currState = stateName;

		Application.LoadLevel(scene);
	}

	public string GetPrevState()
	{
		return _prevState;
	}
}
