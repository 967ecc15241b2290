// Stand-in for the Unity engine (UnityEngine.Rigidbody, Rigidbody2D and their enums): data holders, no simulation; forces change velocity once.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Only two modes in this stub; Unity's ForceMode also has Acceleration and VelocityChange.
	/// </summary>
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1
	}

	public enum ForceMode2D
	{
		Force = 0,
		Impulse = 1
	}

	/// <summary>
	/// No Static member here, unlike Unity's RigidbodyType2D.
	/// </summary>
	public enum RigidbodyType2D
	{
		Dynamic = 0,
		Kinematic = 1
	}

	public class PhysicsMaterial2D : Object
	{
	}

	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }

		public bool useGravity { get; set; } = true;

		public bool detectCollisions { get; set; } = true;

		public float mass { get; set; } = 1f;

		public float drag { get; set; }

		public float angularDrag { get; set; } = 0.05f;

		public Vector3 velocity { get; set; }

		public Vector3 angularVelocity { get; set; }

		public Vector3 position
		{
			get { return transform.position; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
		}

		public void MovePosition(Vector3 position)
		{
			transform.position = position;
		}

		public void MoveRotation(Quaternion rot)
		{
			transform.rotation = rot;
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			velocity += force * (mode == ForceMode.Impulse ? 1f / mass : Time.fixedDeltaTime / mass);
		}
	}

	public class Rigidbody2D : Component
	{
		public RigidbodyType2D bodyType { get; set; }

		public bool isKinematic
		{
			get { return bodyType == RigidbodyType2D.Kinematic; }
			set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
		}

		public bool simulated { get; set; } = true;

		public float mass { get; set; } = 1f;

		public float gravityScale { get; set; } = 1f;

		public float angularDrag { get; set; } = 0.05f;

		public PhysicsMaterial2D sharedMaterial { get; set; }

		public Vector2 centerOfMass { get; set; }

		public Vector2 velocity { get; set; }

		// Degrees per second.
		public float angularVelocity { get; set; }

		public Vector2 position
		{
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		// Degrees about z.
		public float rotation
		{
			get { return transform.eulerAngles.z; }
			set
			{
				Vector3 euler = transform.eulerAngles;
				transform.rotation = Quaternion.Euler(euler.x, euler.y, value);
			}
		}

		public void MovePosition(Vector2 position)
		{
			this.position = position;
		}

		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
		{
			velocity += force * Scale(mode);
		}

		/// <summary>
		/// The position is ignored, so no torque results. In Unity a force applied away from the
		/// centre of mass also turns the body.
		/// </summary>
		public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
		{
			velocity += force * Scale(mode);
		}

		// The moment of inertia is taken as the mass.
		public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
		{
			angularVelocity += torque * Scale(mode) * Mathf.Rad2Deg;
		}

		private float Scale(ForceMode2D mode)
		{
			return mode == ForceMode2D.Impulse ? 1f / mass : Time.fixedDeltaTime / mass;
		}
	}
}
