// Part of the stand-in for the Unity engine: Component, Behaviour, MonoBehaviour and Transform (the hierarchy, local and world placement).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject go;
		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool started;

		public GameObject gameObject => go;
		public Transform transform => go.transform;

		public Renderer renderer => go.GetComponent<Renderer>();
		public Rigidbody rigidbody => go.GetComponent<Rigidbody>();
		public AudioSource audio => go.GetComponent<AudioSource>();
		public Camera camera => go.GetComponent<Camera>();
		public Collider collider => go.GetComponent<Collider>();
		public Animation animation => go.GetComponent<Animation>();
		public ParticleSystem particleSystem => go.GetComponent<ParticleSystem>();

		public Component GetComponent(Type type)
		{
			return go.GetComponent(type);
		}

		public T GetComponent<T>()
		{
			return go.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return go.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return go.GetComponentsInChildren<T>();
		}
	}

	public class Behaviour : Component
	{
		bool enabledValue = true;

		public bool enabled
		{
			get { return enabledValue; }
			// Setting enabled here only stores the flag, whereas Unity also calls OnEnable or
			// OnDisable on the script when the value changes on an active object.
			set { enabledValue = value; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		// Calls the method named after time seconds, then every repeatRate seconds of game time.
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Engine.AddInvoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			Engine.CancelInvokes(this);
		}
	}

	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform parentValue;
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 localPositionValue;
		internal Quaternion localRotationValue = Quaternion.identity;
		internal Vector3 localScaleValue = Vector3.one;

		internal Transform()
		{
		}

		public Vector3 localPosition
		{
			get { return localPositionValue; }
			set { localPositionValue = value; }
		}

		public Quaternion localRotation
		{
			get { return localRotationValue; }
			set { localRotationValue = value; }
		}

		public Vector3 localScale
		{
			get { return localScaleValue; }
			set { localScaleValue = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotationValue.eulerAngles; }
			set { localRotationValue = Quaternion.Euler(value.x, value.y, value.z); }
		}

		public Vector3 position
		{
			get { return parentValue is null ? localPositionValue : parentValue.TransformPoint(localPositionValue); }
			set { localPositionValue = parentValue is null ? value : parentValue.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentValue is null ? localRotationValue : parentValue.rotation * localRotationValue; }
			set { localRotationValue = parentValue is null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
		}

		public Vector3 forward
		{
			get { return Quaternion.Rotate(rotation, Vector3.forward); }
			set { rotation = Quaternion.LookRotation(value, Vector3.up); }
		}

		public Vector3 right
		{
			get { return Quaternion.Rotate(rotation, Vector3.right); }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Vector3 up
		{
			get { return Quaternion.Rotate(rotation, Vector3.up); }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		/// <summary>
		/// This is internal here, while Unity's lossyScale is public, so game code cannot read it
		/// from this stub.
		/// </summary>
		internal Vector3 lossyScale => parentValue is null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue);

		internal Vector3 TransformPoint(Vector3 p)
		{
			Vector3 q = Quaternion.Rotate(localRotationValue, Vector3.Scale(localScaleValue, p)) + localPositionValue;
			return parentValue is null ? q : parentValue.TransformPoint(q);
		}

		internal Vector3 InverseTransformPoint(Vector3 p)
		{
			if (parentValue is not null)
			{
				p = parentValue.InverseTransformPoint(p);
			}
			Vector3 q = Quaternion.Rotate(Quaternion.Inverse(localRotationValue), p - localPositionValue);
			return new Vector3(Divide(q.x, localScaleValue.x), Divide(q.y, localScaleValue.y), Divide(q.z, localScaleValue.z));
		}

		static float Divide(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		// Setting the parent keeps the world position, rotation and scale (as Unity's parent setter does).
		public Transform parent
		{
			get { return parentValue; }
			set
			{
				if (ReferenceEquals(value, parentValue))
				{
					return;
				}
				for (Transform p = value; p is not null; p = p.parentValue)
				{
					if (ReferenceEquals(p, this))
					{
						Debug.LogError("Cannot make " + name + " a child of its own descendant.");
						return;
					}
				}
				Vector3 worldPosition = position;
				Quaternion worldRotation = rotation;
				Vector3 worldScale = lossyScale;
				if (parentValue is not null)
				{
					parentValue.children.Remove(this);
				}
				parentValue = value;
				if (value is not null)
				{
					value.children.Add(this);
				}
				position = worldPosition;
				rotation = worldRotation;
				Vector3 ps = value is null ? Vector3.one : value.lossyScale;
				localScaleValue = new Vector3(Divide(worldScale.x, ps.x), Divide(worldScale.y, ps.y), Divide(worldScale.z, ps.z));
				if (value is not null && go.activeInHierarchy)
				{
					Engine.AwakeTree(go);
				}
			}
		}

		internal void SetParentLocal(Transform p)
		{
			parentValue = p;
			p.children.Add(this);
		}

		internal Transform Root()
		{
			return parentValue is null ? this : parentValue.Root();
		}

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 dir = worldPosition - position;
			if (dir.magnitude > 1e-6f)
			{
				rotation = Quaternion.LookRotation(dir, Vector3.up);
			}
		}

		public void Rotate(Vector3 eulerAngles)
		{
			localRotationValue = localRotationValue * Quaternion.Euler(eulerAngles.x, eulerAngles.y, eulerAngles.z);
		}

		public int childCount => children.Count;

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}

		// A direct child of that name (or a path of names); on a placeholder a new blank placeholder child when none is there.
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in t.children)
				{
					if (child.go.name == part)
					{
						next = child;
						break;
					}
				}
				// Unity's Find gives null for any missing child, while this stub makes one, but
				// only under a placeholder.
				if (next is null && t.go.placeholder)
				{
					next = Engine.MakePlaceholder(part, part, t).transform;
				}
				if (next is null)
				{
					return null;
				}
				t = next;
			}
			return t;
		}
	}
}
