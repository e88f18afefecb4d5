// Part of the stand-in for the Unity engine: what draws, animates and sounds (Renderer, Material, TextMesh, Camera, Animation, ParticleSystem, AudioSource...): state kept, nothing drawn or played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Color colorValue = Color.white;

		internal Material(string name)
		{
			this.name = name;
		}

		internal Material(Material source)
		{
			name = source.name + " (Instance)";
			colorValue = source.colorValue;
		}

		public Color color
		{
			get { return colorValue; }
			set { colorValue = value; }
		}
	}

	// Starts with one blank material (the art it stands for). Reading material/materials makes this renderer's own copies once, as Unity does.
	public class Renderer : Component
	{
		Material[] shared = { new Material("Blank") };
		[NonSerialized] bool ownMaterials;
		bool enabledValue = true;

		public bool enabled
		{
			get { return enabledValue; }
			set { enabledValue = value; }
		}

		public Material[] materials
		{
			get
			{
				if (!ownMaterials)
				{
					for (int i = 0; i < shared.Length; i++)
					{
						shared[i] = shared[i] is null ? null : new Material(shared[i]);
					}
					ownMaterials = true;
				}
				return (Material[])shared.Clone();
			}
			set
			{
				shared = value is null ? new Material[0] : (Material[])value.Clone();
				ownMaterials = false;
			}
		}

		public Material material
		{
			get
			{
				Material[] all = materials;
				return all.Length > 0 ? all[0] : null;
			}
			set
			{
				sharedMaterial = value;
			}
		}

		public Material sharedMaterial
		{
			get { return shared.Length > 0 ? shared[0] : null; }
			set
			{
				if (shared.Length == 0)
				{
					shared = new Material[1];
				}
				else
				{
					shared = (Material[])shared.Clone();
				}
				shared[0] = value;
				ownMaterials = false;
			}
		}
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
	}

	public class Camera : Behaviour
	{
		// A perspective camera of 60 degrees over the 1280x720 screen.
		public Ray ScreenPointToRay(Vector3 position)
		{
			float tan = (float)Math.Tan(30.0 * Math.PI / 180.0);
			float aspect = (float)Screen.width / Screen.height;
			Vector3 local = new Vector3((2f * position.x / Screen.width - 1f) * tan * aspect, (2f * position.y / Screen.height - 1f) * tan, 1f);
			return new Ray(transform.position, Quaternion.Rotate(transform.rotation, local.normalized));
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}

		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}
	}

	public static class LayerMask
	{
		static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

		// The built-in layers; the project's own layers are not here (-1, as Unity answers an unknown name).
		public static int NameToLayer(string layerName)
		{
			int i = Array.IndexOf(builtIn, layerName);
			return string.IsNullOrEmpty(layerName) ? -1 : i;
		}
	}

	// Playback is not simulated: nothing is ever playing.
	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public AnimationState this[string name]
		{
			get
			{
				// An unknown name makes and keeps a fresh state here, so the lookup never comes
				// back null, unlike Unity, which gives null for a clip the component does not
				// hold.
				if (!states.TryGetValue(name, out AnimationState state))
				{
					states[name] = state = new AnimationState();
				}
				return state;
			}
		}

		public bool Play()
		{
			return false;
		}

		public bool Play(string animation)
		{
			return false;
		}

		public void Stop()
		{
		}

		public void Stop(string name)
		{
		}

		public bool IsPlaying(string name)
		{
			return false;
		}
	}

	public sealed class AnimationState
	{
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public float length => 0f;
		public bool enabled => false;

		public static implicit operator bool(AnimationState state)
		{
			return state is not null;
		}
	}

	public sealed class AnimationEvent
	{
	}

	public class Animator : Behaviour
	{
		public void Play(string stateName)
		{
		}
	}

	public class ParticleSystem : Component
	{
		[NonSerialized] bool stopped = true;

		public bool enableEmission { get; set; } = true;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public float playbackSpeed { get; set; } = 1f;
		public bool isStopped => stopped;

		public void Play()
		{
			stopped = false;
		}

		public void Pause()
		{
		}

		public void Stop()
		{
			stopped = true;
		}
	}

	public class AudioClip : Object
	{
		internal AudioClip(string name)
		{
			this.name = name;
		}
	}

	// No sound comes out; a source is playing from Play to Stop.
	public class AudioSource : Behaviour
	{
		[NonSerialized] bool playing;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool isPlaying => playing;

		public void Play()
		{
			playing = true;
		}

		public void Stop()
		{
			playing = false;
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
		}
	}

	public class AudioListener : Behaviour
	{
	}
}
