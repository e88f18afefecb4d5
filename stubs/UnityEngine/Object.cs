// Part of the stand-in for the Unity engine: the base object (Object, ScriptableObject), its lifetime and Unity's fake null.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int lastInstanceId;

		[NonSerialized] string objectName = "";
		[NonSerialized] int instanceId = ++lastInstanceId;
		[NonSerialized] internal bool destroyed;

		public string name
		{
			get
			{
				Component c = this as Component;
				if (c is not null && c.go is not null)
				{
					return c.go.name;
				}
				return objectName;
			}
			set
			{
				Component c = this as Component;
				if (c is not null && c.go is not null)
				{
					c.go.name = value;
				}
				else
				{
					objectName = value;
				}
			}
		}

		public int GetInstanceID()
		{
			return instanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		internal static bool IsAlive(Object o)
		{
			return o is not null && !o.destroyed;
		}

		// Unity's fake null: a destroyed object equals null.
		public static bool operator ==(Object a, Object b)
		{
			if (a is null || b is null)
			{
				return !IsAlive(a) && !IsAlive(b);
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return IsAlive(o);
		}

		public static Object Instantiate(Object original)
		{
			if (original is null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			if (original is GameObject go)
			{
				return Engine.CloneGameObject(go, null);
			}
			if (original is Component c)
			{
				Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
				Engine.CloneGameObject(c.go, map);
				return map[c];
			}
			// This is a shallow field copy, so reference-typed fields such as lists stay shared
			// with the original, unlike Unity, which copies serialized fields into the clone.
			Object copy = (Object)original.MemberwiseClone();
			copy.instanceId = ++lastInstanceId;
			copy.destroyed = false;
			copy.objectName = original.objectName + "(Clone)";
			return copy;
		}

		public static void Destroy(Object obj)
		{
			Engine.DestroyLater(obj);
		}

		public static void DestroyObject(Object obj)
		{
			Engine.DestroyLater(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			Engine.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (target is Component c)
			{
				target = c.go;
			}
			if (target is GameObject go)
			{
				go.transform.Root().gameObject.kept = true;
			}
		}

		/// <summary>
		/// This walks only the GameObjects of live scene objects and their components, so a
		/// ScriptableObject instance is never found, unlike Unity, which returns every loaded
		/// object of the type.
		/// </summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.LiveObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
				}
				foreach (Component c in go.components)
				{
					if (type.IsInstanceOfType(c) && !c.destroyed)
					{
						found.Add(c);
					}
				}
			}
			return found.ToArray();
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			Object[] found = FindObjectsOfType(typeof(T));
			return found.Length > 0 ? (T)found[0] : null;
		}
	}

	public class ScriptableObject : Object
	{
		// Finds the class by name in the loaded assemblies and calls its (possibly private) parameterless constructor, then Awake.
		public static ScriptableObject CreateInstance(string className)
		{
			Type type = Engine.FindType(className, typeof(ScriptableObject));
			if (type is null)
			{
				Debug.LogWarning("Instance of " + className + " couldn't be created because there is no script with that name.");
				return null;
			}
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Engine.Call(so, "Awake");
			return so;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}
}
