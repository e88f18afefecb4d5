using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs on a fresh engine stand-in, in its own PERSISTENT_DATA_PATH folder, with the log kept;
// scenes load as the player loads them (its scene scripts and inspector lists), and the game's session
// statics are back to a first start's.
public abstract class GameTest : IDisposable
{
	/// <summary>
	/// A fresh folder per test under the temp path; Dispose deletes it.
	/// </summary>
	protected readonly string DataPath;
	protected readonly List<string> Logs = new List<string>();
	readonly List<Action<string>> sceneHooks = new List<Action<string>>();

	protected GameTest()
	{
		DataPath = Path.Combine(Path.GetTempPath(), "dnd-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(DataPath);
		// This is process-wide, as are the Engine statics, which is why test parallelization is
		// turned off for the assembly.
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
		Engine.LogHandler = line => Logs.Add(line);
		Engine.SceneScript = Program.SceneScript;
		// Hooked before Restart and any Boot, so the very first scene load already gets its lists
		// linked.
		OnSceneLoaded(Program.LinkSceneLists);
		Restart();
	}

	// A new run of the game: the engine back to its start (frames of 1/30 s) and the session statics of
	// TheGame and the saves, which outlive a run here, back to a first start's; only the files are left.
	protected static void Restart()
	{
		Engine.Reset();
		TheGame.Instance.SetConfig(new TheGame._Config(0, TheGame.Control_AcceleRotate, 2, 2));
		TheGame.Instance.SetPause(false);
		TheGame.Instance.ClearUnlockData();
		TheGame.Instance.SetChampNewGame(false);
		TheGame.Instance.SetChallenge(-1);
		GameSaveData.Instance().SetRenew(false);
	}

	public void Dispose()
	{
		// SceneLoaded is static, so a hook left on it would run at the next test's scene loads.
		foreach (Action<string> hook in sceneHooks)
		{
			Engine.SceneLoaded -= hook;
		}
		Engine.SceneScript = name => name;
		Engine.Reset();
		Directory.Delete(DataPath, true);
	}

	// A hook run at each scene load of this test, as the player runs its own.
	protected void OnSceneLoaded(Action<string> hook)
	{
		sceneHooks.Add(hook);
		Engine.SceneLoaded += hook;
	}

	protected string DataFile(string name)
	{
		return Path.Combine(DataPath, name);
	}

	protected void AssertNoException()
	{
		Assert.DoesNotContain(Logs, line => line.Contains("Exception"));
	}

	// The real boot (the Boot scene's Bootup loads the config and saves) up to the title screen, faded in;
	// tutorialOver: the first steps tutorial is then over, as once declined.
	protected static void Boot(bool tutorialOver = false)
	{
		new GameObject("Boot").AddComponent<Bootup>().logoDelay = 1;
		// At most 150 frames (5 s at 1/30 s a frame); a boot that never reaches Title fails at the
		// assert instead of looping on.
		for (int i = 0; i < 150 && Application.loadedLevelName != "Title"; i++)
		{
			Engine.RunFrame();
		}
		Assert.Equal("Title", Application.loadedLevelName);
		Engine.Wait(1f);
		if (tutorialOver)
		{
			// Set after the boot, which loads the saved config; 99 is what declining the tutorial
			// saves, as the cancel test checks.
			TheGame.Instance.SetTutorStatus(99);
		}
	}

	// A button of the screen tapped as the player's tap does it (the HUD event it sends), then frames.
	protected static void Tap(string hudEvent, float wait = 1f)
	{
		HudEventsManager.Instance.Dispatch(null, hudEvent);
		Engine.Wait(wait);
	}

	// The player's click: mouse button 0 down, a frame, up, a frame.
	protected static void Click()
	{
		// Press and release each get a frame of their own.
		Engine.SetMouseButton(0, true);
		Engine.RunFrame();
		Engine.SetMouseButton(0, false);
		Engine.RunFrame();
	}

	// A real tap: Unity's OnMouseUpAsButton on the button, named as the scene names it, then a frame.
	protected static void TapButton(ButtonBasic button, string name)
	{
		button.gameObject.name = name;
		Engine.SendMessage(button.gameObject, "OnMouseUpAsButton");
		Engine.RunFrame();
	}

	// The state's scene, after its fade in; its root.
	protected static GameObject Go(string state, float wait = 1f)
	{
		StateManager.Instance.Goto(state, "loading");
		Engine.Wait(wait);
		return Obj(state);
	}

	// The player's "send GameCar OnCollisionEnter Base": the car lands on the ground.
	protected static void Land()
	{
		Engine.SendMessage(GameObject.Find("GameCar"), "OnCollisionEnter", new Collision(GameObject.Find("Base").GetComponent<Collider>()));
	}

	protected static GameObject Obj(string name)
	{
		return Engine.Objects.FirstOrDefault(o => o.name == name);
	}

	protected static string Text(string name)
	{
		return Obj(name).GetComponent<TextMesh>().text;
	}
}
