// Plays the Unity player's part for Dusty and Dirt on the engine stand-in: makes the Boot scene
// (or loads the scene named on the command line), runs frames, and reads commands from standard input.
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
	const float FrameTime = 1.0f / 30.0f;

	public static int Main(string[] args)
	{
		Engine.SceneLoaded += BuildTrack;
		Engine.deltaTime = FrameTime;
		Engine.SceneScript = SceneScript;
		Engine.SceneLoaded += name => Console.WriteLine("scene: " + name);
		Engine.SceneLoaded += LinkSceneLists;

		if(args.Length > 0)
		{
			Application.LoadLevel(args[0]);
		}
		else
		{
			GameObject boot = new GameObject("Boot");
			Bootup bootup = boot.AddComponent<Bootup>();
			bootup.logoDelay = 1;
		}
		Engine.RunFrame();

		string line;
		while((line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if(words.Length == 0) continue;

			switch(words[0])
			{
			case "wait":
				Engine.Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
				break;
			case "tap":
				HudEventsManager.Instance.Dispatch(null, words[1]);
				Engine.RunFrame();
				break;
			case "click":
				Engine.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
				Engine.SetMouseButton(0, true);
				Engine.RunFrame();
				Engine.SetMouseButton(0, false);
				Engine.RunFrame();
				break;
			case "press":
			case "release":
				Engine.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]), words[0] == "press");
				Engine.RunFrame();
				break;
			case "send":
				Send(words);
				Engine.RunFrame();
				break;
			case "show":
				Show();
				break;
			case "quit":
				return 0;
			default:
				Console.WriteLine("unknown command: " + line);
				break;
			}
		}
		return 0;
	}

	// The objects of a track scene that the race cannot go without and that no code looks up by a name
	// the stand-in could answer: the path's loop of path objects in order (GameCar.Start places the car on
	// the first child of "Path"; a lap counts when the car comes back to the first from the last), the
	// first checkpoint's time (RaceTimeInfo starts the clock from "CheckPointFrame01"; its inspector value
	// is not known: a minute), the count down that starts the race (RaceCountDown), and the scene's
	// inspector value of the cars the track holds (RacingState.totalRanking: the player's car alone).
	public static void BuildTrack(string scene)
	{
		if(SceneScript(scene) != "RacingState") return;

		GameObject.Find(scene).GetComponent<RacingState>().totalRanking = 1;
		GameObject path = new GameObject("Path");
		for(int i = 1; i <= 4; i++)
		{
			GameObject pathObj = new GameObject("PathObj0" + i);
			pathObj.transform.parent = path.transform;
			pathObj.AddComponent<PathObj>();
		}
		path.AddComponent<PathManager>();
		new GameObject("CheckPointFrame01").AddComponent<CheckPointFrame>().value1 = 60;
		new GameObject("RaceCountDown").AddComponent<RaceCountDown>();
	}

	// The scripts of the scenes whose names differ from them.
	public static string SceneScript(string scene)
	{
		if(scene == "ChampionTrackInfo") return "ChampTrackInfo";
		if(scene == "ChampionCarSelect") return "ChampCarSelection";
		if(scene.StartsWith("easy_") || scene.StartsWith("normal_") || scene.StartsWith("hard_") || scene.StartsWith("super_"))
			return "RacingState";
		return scene;
	}

	// The lists a scene's inspector fills and its screen cannot go without (placeholder lists are empty):
	// the challenge menu's six items (its ItemButton1_Tap ... ItemButton6_Tap), the IAP menu's three packs (its ItemButton1_Tap ...
	// ItemButton3_Tap) and the tutorial arrows' anchors named in the code.
	public static void LinkSceneLists(string scene)
	{
		GameObject root = GameObject.Find(scene);
		switch(SceneScript(scene))
		{
		case "ChallengeStartMenu":
			ChallengeStartMenu menu = root.GetComponent<ChallengeStartMenu>();
			for(int i = 1; i <= 6; i++)
			{
				menu.itemButtons.Add(Child(root, "ItemButton" + i).GetComponent<ButtonBasic>());
				menu.itemTexts.Add(Child(root, "ItemText" + i).GetComponent<TextMesh>());
				menu.itemSigns.Add(Child(root, "ItemSign" + i));
				menu.itemMarks.Add(Child(root, "ItemMark" + i));
			}
			break;
		case "IAPMenu":
			IAPMenu iap = root.GetComponent<IAPMenu>();
			iap.buttonsIAP = new ButtonBasic[3];
			iap.titlesIAP = new TextMesh[3];
			iap.textsIAP = new TextMesh[3];
			iap.pricesIAP = new TextMesh[3];
			for(int i = 0; i < 3; i++)
			{
				iap.buttonsIAP[i] = Child(root, "ItemButton" + (i + 1)).GetComponent<ButtonBasic>();
				iap.titlesIAP[i] = Child(root, "ItemTitle" + (i + 1)).GetComponent<TextMesh>();
				iap.textsIAP[i] = Child(root, "ItemText" + (i + 1)).GetComponent<TextMesh>();
				iap.pricesIAP[i] = Child(root, "ItemPrice" + (i + 1)).GetComponent<TextMesh>();
			}
			break;
		case "GameSelection":
			root.GetComponent<GameSelection>().tutorIndexList.AddRange(new[] { Child(root, "B02_GoSingle"), Child(root, "B06_GoChampion") });
			break;
		case "TrackSelection":
			root.GetComponent<TrackSelection>().tutorIndexList.Add(Child(root, "B03_GoTutorTrack"));
			break;
		case "CarSelection":
			root.GetComponent<CarSelection>().tutorIndexList.Add(Child(root, "B04_GoTutorCar"));
			break;
		}
	}

	// A placeholder child of that name (Transform.Find makes it).
	static GameObject Child(GameObject root, string name)
	{
		return root.transform.Find(name).gameObject;
	}

	// send OBJECT MESSAGE [OTHER]: a message the stand-in does not make itself (animation event, physics contact).
	static void Send(string[] words)
	{
		GameObject target = GameObject.Find(words[1]);
		if(!target)
		{
			Console.WriteLine("no object: " + words[1]);
			return;
		}
		if(words.Length < 4)
		{
			Engine.SendMessage(target, words[2]);
			return;
		}
		GameObject other = GameObject.Find(words[3]);
		if(!other)
		{
			Console.WriteLine("no object: " + words[3]);
			return;
		}
		// the contact carries OTHER's body collider, as the cars' is (a MeshCollider)
		Collider collider = other.GetComponent<MeshCollider>();
		if(words[2].StartsWith("OnCollision"))
		{
			Engine.SendMessage(target, words[2], new Collision(collider));
		}
		else
		{
			Engine.SendMessage(target, words[2], collider);
		}
	}

	static void Show()
	{
		foreach(GameObject go in Engine.Objects)
		{
			foreach(TextMesh text in go.GetComponentsInChildren<TextMesh>())
			{
				if(text.gameObject == go && !string.IsNullOrEmpty(text.text))
				{
					Console.WriteLine(go.name + ": " + text.text.Replace("\n", "\\n"));
				}
			}
			foreach(Renderer rend in go.GetComponentsInChildren<Renderer>())
			{
				string material = rend.sharedMaterial ? rend.sharedMaterial.name.Replace(" (Instance)", "") : "Blank";
				if(rend.gameObject == go && material != "Blank")
				{
					Console.WriteLine(go.name + ": [" + material + "]");
				}
			}
		}
	}
}
