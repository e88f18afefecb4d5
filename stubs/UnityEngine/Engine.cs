// Part of the stand-in for the Unity engine: Engine, the stand-in's own controls (frames, scenes, input, messages) and its object bookkeeping.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		const float DefaultDeltaTime = 1f / 30f;

		// Scene name -> name of the script that the scene's placeholder root carries.
		public static Func<string, string> SceneScript = name => name;
		public static event Action<string> SceneLoaded;
		// Every Debug.Log* line and logged exception goes through it.
		public static Action<string> LogHandler = Console.WriteLine;

		public static float deltaTime { get; set; } = DefaultDeltaTime;
		public static Vector3 mousePosition { get; set; }

		static readonly Assembly engineAssembly = typeof(Engine).Assembly;
		static readonly object[] noArgs = new object[0];
		static readonly List<GameObject> live = new List<GameObject>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		static readonly Dictionary<string, List<Type>> typesByName = new Dictionary<string, List<Type>>();
		static readonly HashSet<Assembly> scannedAssemblies = new HashSet<Assembly>();
		static bool gameAssemblyLoaded;
		static string pendingLoad;
		static bool inFrame;
		static bool loading;
		internal static bool placeholderScene;
		internal static string loadedLevelName = "";
		internal static double time;

		internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		internal static readonly bool[] buttons = new bool[3];
		internal static readonly bool[] buttonsDown = new bool[3];
		internal static readonly bool[] buttonsUp = new bool[3];
		internal static Touch[] touches = new Touch[0];
		internal static Vector3 acceleration;

		class InvokeEntry
		{
			public MonoBehaviour target;
			public string method;
			public double due;
			public float rate;
			public bool cancelled;
		}

		// The live objects: those of the scene and those kept with DontDestroyOnLoad.
		public static IEnumerable<GameObject> Objects => live.ToArray();

		// One frame: Start for the components not yet started, FixedUpdate, Update, LateUpdate, due invokes,
		// the end-of-frame destroys, a pending LoadLevel; then the clock moves on and the input edges end.
		public static void RunFrame()
		{
			List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
			foreach (GameObject go in live.ToArray())
			{
				foreach (Component c in go.components)
				{
					if (c is MonoBehaviour mb)
					{
						behaviours.Add(mb);
					}
				}
			}
			inFrame = true;
			try
			{
				foreach (MonoBehaviour mb in behaviours)
				{
					if (Runnable(mb) && !mb.started)
					{
						mb.started = true;
						Call(mb, "Start");
					}
				}
				foreach (string message in new[] { "FixedUpdate", "Update", "LateUpdate" })
				{
					foreach (MonoBehaviour mb in behaviours)
					{
						if (mb.started && Runnable(mb))
						{
							Call(mb, message);
						}
					}
				}
				RunInvokes();
				FlushDestroys();
			}
			finally
			{
				inFrame = false;
			}
			LoadPending();
			time += deltaTime;
			keysDown.Clear();
			Array.Clear(buttonsDown, 0, 3);
			Array.Clear(buttonsUp, 0, 3);
		}

		// Runs the frames of that many seconds.
		public static void Wait(float seconds)
		{
			int frames = Mathf.RoundToInt(seconds / deltaTime);
			for (int i = 0; i < frames; i++)
			{
				RunFrame();
			}
		}

		// For tests: every object destroyed at once (kept ones too), nothing pending, input and clock back to the start.
		public static void Reset()
		{
			loading = true;
			try
			{
				foreach (GameObject go in live.ToArray())
				{
					if (go.transform.parentValue is null)
					{
						DestroyTree(go);
					}
				}
			}
			finally
			{
				loading = false;
			}
			foreach (GameObject go in live)
			{
				go.destroyed = true;
			}
			live.Clear();
			pendingDestroy.Clear();
			invokes.Clear();
			Resources.Clear();
			pendingLoad = null;
			inFrame = false;
			loading = false;
			placeholderScene = false;
			loadedLevelName = "";
			time = 0;
			deltaTime = DefaultDeltaTime;
			keys.Clear();
			keysDown.Clear();
			Array.Clear(buttons, 0, 3);
			Array.Clear(buttonsDown, 0, 3);
			Array.Clear(buttonsUp, 0, 3);
			touches = new Touch[0];
			acceleration = Vector3.zero;
			mousePosition = Vector3.zero;
		}

		public static void SetKey(KeyCode key, bool down)
		{
			if (down && keys.Add(key))
			{
				keysDown.Add(key);
			}
			else if (!down)
			{
				keys.Remove(key);
			}
		}

		public static void SetMouseButton(int button, bool down)
		{
			if (buttons[button] != down)
			{
				buttons[button] = down;
				(down ? buttonsDown : buttonsUp)[button] = true;
			}
		}

		public static void SetTouches(Touch[] touches)
		{
			Engine.touches = touches ?? new Touch[0];
		}

		public static void SetAcceleration(Vector3 a)
		{
			acceleration = a;
		}

		// Calls the method of that name (private too) with a matching count of parameters on every script of the object.
		public static void SendMessage(GameObject go, string message, params object[] args)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (c is MonoBehaviour && !c.destroyed)
				{
					Call(c, message, args ?? noArgs);
				}
			}
		}

		internal static void Log(string line)
		{
			LogHandler?.Invoke(line);
		}

		// ---- messages ----

		static bool Runnable(MonoBehaviour mb)
		{
			return !mb.destroyed && mb.awoken && mb.enabled && !mb.go.template && mb.go.activeInHierarchy;
		}

		internal static bool Call(object target, string name, params object[] args)
		{
			MethodInfo method = FindMethod(target.GetType(), name, args.Length);
			if (method is null)
			{
				return false;
			}
			try
			{
				method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return true;
		}

		static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			if (methods.TryGetValue((type, name, argCount), out MethodInfo found))
			{
				return found;
			}
			for (Type t = type; found is null && t is not null && t.Assembly != engineAssembly; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (m.Name == name && m.GetParameters().Length == argCount && !m.ContainsGenericParameters)
					{
						found = m;
						break;
					}
				}
			}
			methods[(type, name, argCount)] = found;
			return found;
		}

		internal static void AddInvoke(MonoBehaviour target, string method, float delay, float rate)
		{
			invokes.Add(new InvokeEntry { target = target, method = method, due = time + delay, rate = rate });
		}

		internal static void CancelInvokes(MonoBehaviour target)
		{
			foreach (InvokeEntry e in invokes)
			{
				if (ReferenceEquals(e.target, target))
				{
					e.cancelled = true;
				}
			}
			invokes.RemoveAll(e => e.cancelled);
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry e in invokes.ToArray())
			{
				if (e.cancelled || e.target.destroyed || e.due > time + 1e-6)
				{
					continue;
				}
				if (e.rate > 0f)
				{
					e.due += e.rate;
				}
				else
				{
					e.cancelled = true;
				}
				Call(e.target, e.method);
			}
			invokes.RemoveAll(e => e.cancelled || e.target.destroyed);
		}

		// ---- objects ----

		internal static void Register(GameObject go)
		{
			live.Add(go);
		}

		internal static List<GameObject> LiveObjects()
		{
			return live;
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type is null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
			{
				Debug.LogError("AddComponent: " + (type is null ? "null" : type.Name) + " can't be added to " + go.name + ".");
				return null;
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = go;
			go.components.Add(c);
			if (go.placeholder && c is MonoBehaviour)
			{
				FillPlaceholderFields(c);
			}
			if (!go.template && go.activeInHierarchy)
			{
				Awake(c);
			}
			return c;
		}

		static void Awake(Component c)
		{
			if (c.awoken || c.destroyed)
			{
				return;
			}
			c.awoken = true;
			if (c is MonoBehaviour)
			{
				Call(c, "Awake");
			}
		}

		// Awake for the components of the active objects of that tree that have not had it (an object activated or made).
		internal static void AwakeTree(GameObject root)
		{
			if (root.template || root.destroyed)
			{
				return;
			}
			foreach (GameObject go in Subtree(root))
			{
				if (go.activeInHierarchy)
				{
					foreach (Component c in go.components.ToArray())
					{
						Awake(c);
					}
				}
			}
		}

		static List<GameObject> Subtree(GameObject root)
		{
			List<GameObject> list = new List<GameObject> { root };
			for (int i = 0; i < list.Count; i++)
			{
				foreach (Transform child in list[i].transform.children)
				{
					list.Add(child.go);
				}
			}
			return list;
		}

		internal static void DestroyLater(Object obj)
		{
			if (obj is null || obj.destroyed || pendingDestroy.Contains(obj))
			{
				return;
			}
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			pendingDestroy.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj.destroyed)
			{
				return;
			}
			if (obj is GameObject go)
			{
				DestroyTree(go);
				live.RemoveAll(g => g.destroyed);
			}
			else if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			}
			else if (obj is Component c)
			{
				bool awoken = c.awoken;
				c.awoken = false;
				if (awoken && c is MonoBehaviour)
				{
					Call(c, "OnDestroy");
				}
				c.destroyed = true;
				c.go.components.Remove(c);
			}
			else
			{
				obj.destroyed = true;
				Call(obj, "OnDestroy");
			}
		}

		// OnDestroy for every awoken script of the tree, then the whole tree is gone.
		static void DestroyTree(GameObject root)
		{
			if (root.destroyed || root.dying)
			{
				return;
			}
			List<GameObject> tree = Subtree(root);
			foreach (GameObject go in tree)
			{
				go.dying = true;
			}
			foreach (GameObject go in tree)
			{
				foreach (Component c in go.components.ToArray())
				{
					if (c.awoken && !c.destroyed && c is MonoBehaviour)
					{
						Call(c, "OnDestroy");
					}
				}
			}
			foreach (GameObject go in tree)
			{
				go.destroyed = true;
				foreach (Component c in go.components)
				{
					c.destroyed = true;
				}
			}
			Transform parent = root.transform.parentValue;
			if (parent is not null)
			{
				parent.children.Remove(root.transform);
				root.transform.parentValue = null;
			}
		}

		static void FlushDestroys()
		{
			while (pendingDestroy.Count > 0)
			{
				Object[] batch = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object obj in batch)
				{
					DestroyNow(obj);
				}
			}
		}

		// Instantiate: the object, its children and its components' public field values, references inside the copied tree pointing to the copies.
		internal static GameObject CloneGameObject(GameObject original, Dictionary<Object, Object> map)
		{
			map ??= new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CloneTree(original, null, map);
			copy.name = original.name + "(Clone)";
			copy.transform.localPositionValue = original.transform.position;
			copy.transform.localRotationValue = original.transform.rotation;
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component c && !(c is Transform))
				{
					CopyFields(c, (Component)pair.Value, map);
				}
			}
			AwakeTree(copy);
			return copy;
		}

		static GameObject CloneTree(GameObject source, GameObject parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name, false);
			go.activeSelfValue = source.activeSelfValue;
			go.layer = source.layer;
			go.placeholder = source.placeholder;
			Transform t = go.transform;
			t.localPositionValue = source.transform.localPositionValue;
			t.localRotationValue = source.transform.localRotationValue;
			t.localScaleValue = source.transform.localScaleValue;
			if (parent is not null)
			{
				t.SetParentLocal(parent.transform);
			}
			map[source] = go;
			map[source.transform] = t;
			foreach (Component c in source.components)
			{
				if (!(c is Transform) && !c.destroyed)
				{
					Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
					copy.go = go;
					go.components.Add(copy);
					map[c] = copy;
				}
			}
			foreach (Transform child in source.transform.children.ToArray())
			{
				CloneTree(child.go, go, map);
			}
			return go;
		}

		// The fields Unity serializes: of a script, its public ones of a serializable type; of an engine component, its state.
		static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
		{
			for (Type t = source.GetType(); t != typeof(Component); t = t.BaseType)
			{
				bool engine = t.Assembly == engineAssembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (IsSerializedField(f, engine))
					{
						f.SetValue(copy, CopyValue(f.GetValue(source), map, 0));
					}
				}
			}
		}

		static bool IsSerializedField(FieldInfo f, bool engine)
		{
			if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral)
			{
				return false;
			}
			return engine || (f.IsPublic && IsSerializable(f.FieldType));
		}

		static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == engineAssembly)
			{
				return true;
			}
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
			}
			if (t.IsGenericType)
			{
				return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0]);
			}
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.Assembly == typeof(object).Assembly)
			{
				return false;
			}
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value is null)
			{
				return null;
			}
			if (value is Object o)
			{
				return map.TryGetValue(o, out Object mapped) ? mapped : o;
			}
			Type t = value.GetType();
			if (t.IsValueType || value is string)
			{
				return value;
			}
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
				}
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value)
				{
					list.Add(CopyValue(item, map, depth));
				}
				return list;
			}
			if (depth < 7 && IsSerializable(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) is not null)
			{
				object copy = Activator.CreateInstance(t, true);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public))
				{
					if (IsSerializedField(f, false))
					{
						f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
					}
				}
				return copy;
			}
			return null;
		}

		// ---- placeholders (DESIGN.md, "Missing art and scenes") ----

		// Rule 1: a blank object of that name, carrying the game script of that name where one exists.
		internal static GameObject MakePlaceholder(string name, string scriptName, Transform parent, bool template = false)
		{
			template = template || (parent is not null && parent.go.template);
			GameObject go = new GameObject(name, template);
			go.placeholder = true;
			if (parent is not null)
			{
				go.transform.SetParentLocal(parent);
			}
			Type script = string.IsNullOrEmpty(scriptName) ? null : FindType(scriptName, typeof(MonoBehaviour));
			if (script is not null)
			{
				AddComponent(go, script);
			}
			return go;
		}

		// Rule 3: a placeholder gets a blank component of a type it lacks on first asking.
		// Its game script is one: the first asked of it (a renamed prefab's); another one asked is not there.
		internal static Component AddBlank(GameObject go, Type type)
		{
			if (!go.placeholder || go.destroyed || !CanBeBlank(type) || (IsGameScript(type) && go.components.Exists(c => IsGameScript(c.GetType()) && !c.destroyed)))
			{
				return null;
			}
			return AddComponent(go, type);
		}

		static bool IsGameScript(Type type)
		{
			return typeof(MonoBehaviour).IsAssignableFrom(type) && type.Assembly != engineAssembly;
		}

		static bool CanBeBlank(Type type)
		{
			return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters
				&& type != typeof(Transform) && type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour);
		}

		// Rule 2: the public object fields of a script on a placeholder get blank placeholder children named after them; arrays and lists are empty.
		// A script field whose type the object or one above it already carries is linked to that one instead.
		// On a child found by name (rule 4, named after its script) the game-script fields stay empty: the game links them at run time.
		static void FillPlaceholderFields(Component script)
		{
			bool found = script.go.transform.parentValue is not null && script.go.name == script.GetType().Name;
			foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(HideInInspector), true) || f.GetValue(script) is not null
					|| (found && IsGameScript(f.FieldType)))
				{
					continue;
				}
				Type ft = f.FieldType;
				if (ft == typeof(GameObject))
				{
					f.SetValue(script, MakePlaceholder(f.Name, null, script.go.transform));
				}
				else if (typeof(MonoBehaviour).IsAssignableFrom(ft) && Owner(script.go, ft) is Component owner)
				{
					f.SetValue(script, owner);
				}
				else if (typeof(Component).IsAssignableFrom(ft) && (ft == typeof(Transform) || CanBeBlank(ft)))
				{
					GameObject child = MakePlaceholder(f.Name, null, script.go.transform);
					f.SetValue(script, ft == typeof(Transform) ? child.transform : AddComponent(child, ft));
				}
				else if (ft.IsArray && ft.GetArrayRank() == 1)
				{
					f.SetValue(script, Array.CreateInstance(ft.GetElementType(), 0));
				}
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
				{
					f.SetValue(script, Activator.CreateInstance(ft));
				}
			}
		}

		// A script of that type on the object or above it: what a script field pointing back at its owner was linked to
		// (a car's wheel linked to its car); a new child there would carry the owner's script again, endlessly.
		static Component Owner(GameObject go, Type type)
		{
			for (Transform t = go.transform; t is not null; t = t.parentValue)
			{
				foreach (Component c in t.go.components)
				{
					if (type.IsInstanceOfType(c) && !c.destroyed)
					{
						return c;
					}
				}
			}
			return null;
		}

		// A class of that name deriving from baseType, in any loaded assembly built against the engine.
		internal static Type FindType(string name, Type baseType)
		{
			if (!gameAssemblyLoaded)
			{
				gameAssemblyLoaded = true;
				try
				{
					Assembly.Load(new AssemblyName("Assembly-CSharp"));
				}
				catch (Exception)
				{
					// No game assembly beside the engine: only the loaded ones are searched.
				}
			}
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (scannedAssemblies.Add(asm) && BuiltAgainstEngine(asm))
				{
					Type[] types;
					try
					{
						types = asm.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						types = e.Types;
					}
					foreach (Type t in types)
					{
						if (t is null)
						{
							continue;
						}
						if (!typesByName.TryGetValue(t.Name, out List<Type> list))
						{
							typesByName[t.Name] = list = new List<Type>();
						}
						list.Add(t);
					}
				}
			}
			if (typesByName.TryGetValue(name, out List<Type> candidates))
			{
				foreach (Type t in candidates)
				{
					if (baseType.IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
					{
						return t;
					}
				}
			}
			return null;
		}

		static bool BuiltAgainstEngine(Assembly asm)
		{
			if (asm == engineAssembly || asm.IsDynamic)
			{
				return false;
			}
			foreach (AssemblyName reference in asm.GetReferencedAssemblies())
			{
				if (reference.Name == engineAssembly.GetName().Name)
				{
					return true;
				}
			}
			return false;
		}

		// ---- scenes ----

		internal static void LoadLevel(string name)
		{
			pendingLoad = name;
			if (!inFrame && !loading)
			{
				LoadPending();
			}
		}

		// The scene's objects are destroyed (not the kept ones), then the scene is made: its placeholder root carrying the scene's script.
		static void LoadPending()
		{
			while (pendingLoad is not null && !loading)
			{
				string name = pendingLoad;
				pendingLoad = null;
				loading = true;
				try
				{
					FlushDestroys();
					foreach (GameObject go in live.ToArray())
					{
						if (go.transform.parentValue is null && !go.kept)
						{
							DestroyTree(go);
						}
					}
					live.RemoveAll(g => g.destroyed);
					invokes.RemoveAll(e => e.target.destroyed);
					loadedLevelName = name;
					placeholderScene = true;
					string script = null;
					try
					{
						script = SceneScript?.Invoke(name);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
					MakePlaceholder(name, script, null);
					try
					{
						SceneLoaded?.Invoke(name);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
				finally
				{
					loading = false;
				}
			}
		}
	}
}
