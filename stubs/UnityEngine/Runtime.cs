// Part of the stand-in for the Unity engine: Application, Resources, Time, Input, Debug, Screen, SystemInfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		WP8Player = 20
	}

	public static class Application
	{
		// The game runs as a desktop build.
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

		/// <summary>
		/// The program's base directory without its trailing separator, whereas Unity points at the
		/// game's data folder beside the player.
		/// </summary>
		public static string dataPath => Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);

		// PERSISTENT_DATA_PATH when set (read at each call), else DustyAndDirt in the user's local application data; made if missing.
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
					path = Path.Combine(string.IsNullOrEmpty(local) ? Path.GetTempPath() : local, "DustyAndDirt");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static int targetFrameRate { get; set; } = -1;

		public static string loadedLevelName => Engine.loadedLevelName;

		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL: " + url);
		}

		// At the end of the current frame (at once outside a frame).
		public static void LoadLevel(string name)
		{
			Engine.LoadLevel(name);
		}
	}

	public class TextAsset : Object
	{
		readonly string content;

		internal TextAsset(string name, string content)
		{
			this.name = name;
			this.content = content;
		}

		public string text => content;
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> made = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		// A file under Resources/ gives a TextAsset; else a blank prefab, material or audio clip (placeholder rules 1 and 5); else null.
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance ?? typeof(Object);
			string file = FindFile(path);
			if (file is not null)
			{
				TextAsset asset = new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllText(file));
				return type.IsInstanceOfType(asset) ? asset : null;
			}
			Type kind = null;
			if (type == typeof(GameObject) || type == typeof(Material) || type == typeof(AudioClip))
			{
				kind = type;
			}
			else if (type == typeof(Object))
			{
				if (path.StartsWith("Prefabs/", StringComparison.OrdinalIgnoreCase))
				{
					kind = typeof(GameObject);
				}
				else if (path.StartsWith("Materials/", StringComparison.OrdinalIgnoreCase))
				{
					kind = typeof(Material);
				}
				else if (path.StartsWith("Audios/", StringComparison.OrdinalIgnoreCase))
				{
					kind = typeof(AudioClip);
				}
			}
			if (kind is null)
			{
				return null;
			}
			string key = kind.Name + ":" + path;
			if (made.TryGetValue(key, out Object known) && known)
			{
				return known;
			}
			string last = path.Substring(path.LastIndexOf('/') + 1);
			Object blank;
			if (kind == typeof(GameObject))
			{
				blank = Engine.MakePlaceholder(last, last, null, true);
			}
			else if (kind == typeof(Material))
			{
				blank = new Material(last);
			}
			else
			{
				blank = new AudioClip(last);
			}
			made[key] = blank;
			return blank;
		}

		// Resources paths ignore case, as in Unity.
		static string FindFile(string path)
		{
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources");
			string[] parts = path.Split('/');
			for (int i = 0; i < parts.Length; i++)
			{
				if (!Directory.Exists(dir))
				{
					return null;
				}
				string next = null;
				if (i < parts.Length - 1)
				{
					foreach (string d in Directory.GetDirectories(dir))
					{
						if (string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase))
						{
							next = d;
							break;
						}
					}
				}
				else
				{
					foreach (string f in Directory.GetFiles(dir))
					{
						if (string.Equals(Path.GetFileNameWithoutExtension(f), parts[i], StringComparison.OrdinalIgnoreCase) && !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
						{
							next = f;
							break;
						}
					}
				}
				if (next is null)
				{
					return null;
				}
				dir = next;
			}
			return dir;
		}

		internal static void Clear()
		{
			foreach (Object o in made.Values)
			{
				o.destroyed = true;
			}
			made.Clear();
		}
	}

	public static class Time
	{
		public static float deltaTime => Engine.deltaTime;
		public static float time => (float)Engine.time;
	}

	public enum KeyCode
	{
		Q = 113,
		X = 120,
		Z = 122,
		RightArrow = 275,
		LeftArrow = 276
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public TouchPhase phase { get; set; }
		public Vector2 position { get; set; }
	}

	// Set by the player program or a test through Engine.
	public static class Input
	{
		public static bool GetKey(KeyCode key)
		{
			return Engine.keys.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return Engine.keysDown.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return button >= 0 && button < 3 && Engine.buttons[button];
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button >= 0 && button < 3 && Engine.buttonsDown[button];
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button >= 0 && button < 3 && Engine.buttonsUp[button];
		}

		public static Vector3 mousePosition => Engine.mousePosition;
		public static Touch[] touches => (Touch[])Engine.touches.Clone();
		public static int touchCount => Engine.touches.Length;
		public static Vector3 acceleration => Engine.acceleration;
		public static bool anyKey => Engine.keys.Count > 0 || Engine.buttons[0] || Engine.buttons[1] || Engine.buttons[2];
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Engine.Log(message is null ? "Null" : message.ToString());
		}

		public static void LogWarning(object message)
		{
			// Warnings and errors go through Log as plain lines, with no severity mark, where
			// Unity keeps them apart as warnings and errors.
			Log(message);
		}

		public static void LogError(object message)
		{
			Log(message);
		}

		// One line "Exception: <type>: <message>", then the stack (the game's frames, without those of the stand-in's reflection call).
		public static void LogException(Exception exception)
		{
			Engine.Log("Exception: " + exception.GetType().Name + ": " + exception.Message);
			List<string> frames = new List<string>();
			foreach (string line in (exception.StackTrace ?? "").Split('\n'))
			{
				string frame = line.TrimEnd('\r');
				if (frame.Length > 0 && !frame.TrimStart().StartsWith("at System.Reflection.") && !frame.TrimStart().StartsWith("at InvokeStub_"))
				{
					frames.Add(frame);
				}
			}
			if (frames.Count > 0)
			{
				Engine.Log(string.Join(Environment.NewLine, frames));
			}
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest)
		{
		}
	}

	public static class Screen
	{
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		/// <summary>
		/// A fixed 1280x720 here, whatever the window, whereas Unity reports the current screen or
		/// window size.
		/// </summary>
		public static int width => 1280;
		public static int height => 720;
	}

	public static class SleepTimeout
	{
		public const int SystemSetting = -2;
	}

	public static class SystemInfo
	{
		static string id;

		// Stable for this machine: a SHA-1 of /etc/machine-id, or of the machine name where there is none.
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (id is null)
				{
					string seed = null;
					try
					{
						seed = File.ReadAllText("/etc/machine-id").Trim();
					}
					catch (Exception)
					{
						// No machine id here: the machine name stands for it.
					}
					if (string.IsNullOrEmpty(seed))
					{
						seed = Environment.MachineName;
					}
					id = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(seed))).ToLowerInvariant();
				}
				return id;
			}
		}
	}
}
