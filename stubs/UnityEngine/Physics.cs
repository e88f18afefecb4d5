// Part of the stand-in for the Unity engine: physics types (Rigidbody, colliders, rays, contacts); no motion or contact is simulated.
using System;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		VelocityChange = 2,
		Acceleration = 5
	}

	public struct Ray
	{
		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction.normalized;
		}

		public Vector3 origin { get; set; }
		internal Vector3 direction { get; }
	}

	public struct RaycastHit
	{
		public Collider collider => null;
		public float distance => 0f;
		public Vector2 textureCoord => new Vector2(0f, 0f);
	}

	// No collider is in a physics world here: rays hit nothing.
	public static class Physics
	{
		public static Vector3 gravity { get; } = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float distance)
		{
			return new RaycastHit[0];
		}
	}

	// Keeps what the code sets; forces move nothing.
	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public float mass { get; set; } = 1f;
		public Vector3 centerOfMass { get; set; }
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public void AddForce(Vector3 force)
		{
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
		}

		public void AddRelativeTorque(float x, float y, float z)
		{
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position)
		{
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class MeshCollider : Collider
	{
	}

	public class SphereCollider : Collider
	{
		public float radius { get; set; } = 0.5f;
	}

	public struct ContactPoint
	{
		public Vector3 normal { get; set; }
	}

	// Made by the player program or a test to send an OnCollision* message.
	public class Collision
	{
		public Collision()
		{
		}

		public Collision(Collider collider)
		{
			this.collider = collider;
		}

		public Collider collider { get; set; }
		public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
		public Vector3 relativeVelocity { get; set; }
	}
}
