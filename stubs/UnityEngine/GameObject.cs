// Part of the stand-in for the Unity engine: GameObject (components, activity, look-ups).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool kept;
		internal bool placeholder;
		internal bool template;
		internal bool dying;
		Transform transformValue;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		internal GameObject(string name, bool template)
		{
			this.name = name;
			this.template = template;
			transformValue = new Transform();
			transformValue.go = this;
			components.Add(transformValue);
			if (!template)
			{
				Engine.Register(this);
			}
		}

		public Transform transform => transformValue;

		public int layer { get; set; }

		public bool activeSelf => activeSelfValue;

		public bool activeInHierarchy
		{
			get
			{
				Transform p = transformValue.parentValue;
				return activeSelfValue && (p is null || p.go.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelfValue == value)
			{
				return;
			}
			activeSelfValue = value;
			if (value)
			{
				Engine.AwakeTree(this);
			}
		}

		public Component AddComponent(Type componentType)
		{
			return Engine.AddComponent(this, componentType);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)Engine.AddComponent(this, typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c.destroyed)
				{
					return c;
				}
			}
			// Where no live component of that type is on the object, this stub falls back to
			// Engine.AddBlank, whereas Unity's GetComponent gives null.
			return Engine.AddBlank(this, type);
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public T GetComponentInChildren<T>()
		{
			List<T> found = new List<T>();
			Collect(typeof(T), found, true);
			if (found.Count > 0)
			{
				return found[0];
			}
			// With no match among the active objects of the tree, this stub again hands back
			// Engine.AddBlank's result, where Unity gives null.
			return (T)(object)Engine.AddBlank(this, typeof(T));
		}

		public T[] GetComponentsInChildren<T>()
		{
			List<T> found = new List<T>();
			Collect(typeof(T), found, false);
			return found.ToArray();
		}

		// The components of active objects of this tree, depth first (Unity leaves out inactive ones).
		void Collect<T>(Type type, List<T> found, bool firstOnly)
		{
			if (!activeInHierarchy)
			{
				return;
			}
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c.destroyed)
				{
					found.Add((T)(object)c);
					if (firstOnly)
					{
						return;
					}
				}
			}
			foreach (Transform child in transformValue.children)
			{
				child.go.Collect(type, found, firstOnly);
				if (firstOnly && found.Count > 0)
				{
					return;
				}
			}
		}

		public Renderer renderer => GetComponent<Renderer>();
		public Animation animation => GetComponent<Animation>();
		public ParticleSystem particleSystem => GetComponent<ParticleSystem>();
		public AudioSource audio => GetComponent<AudioSource>();
		public Camera camera => GetComponent<Camera>();
		public Rigidbody rigidbody => GetComponent<Rigidbody>();

		// An active object of that name in the scene (or kept); in a placeholder scene a new blank placeholder if the scene holds none.
		public static GameObject Find(string name)
		{
			string rest = null;
			int slash = name.Length > 1 ? name.IndexOf('/', 1) : -1;
			if (slash > 0)
			{
				rest = name.Substring(slash + 1);
				name = name.Substring(0, slash);
			}
			name = name.TrimStart('/');
			GameObject found = null;
			bool held = false;
			foreach (GameObject go in Engine.LiveObjects())
			{
				if (go.name == name)
				{
					held = true;
					if (go.activeInHierarchy)
					{
						found = go;
						break;
					}
				}
			}
			if (found is null && !held && Engine.placeholderScene)
			{
				found = Engine.MakePlaceholder(name, name, null);
			}
			if (found is not null && rest is not null)
			{
				Transform t = found.transform.Find(rest);
				return t is null ? null : t.gameObject;
			}
			return found;
		}
	}
}
