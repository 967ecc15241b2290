// Stand-in for the Unity engine (UnityEngine.Collision, Collision2D, ContactPoint, ContactPoint2D): plain holders; nothing raises collisions here.
using System;

namespace UnityEngine
{
	public struct ContactPoint
	{
		public Vector3 point { get; set; }
	}

	public struct ContactPoint2D
	{
		public Vector2 point { get; set; }

		public Vector2 normal { get; set; }
	}

	public class Collision
	{
		public Collider collider { get; set; }

		public Vector3 relativeVelocity { get; set; }

		public ContactPoint[] contacts { get; set; } = new ContactPoint[0];

		public GameObject gameObject
		{
			get { return collider != null ? collider.gameObject : null; }
		}

		public Transform transform
		{
			get { return collider != null ? collider.transform : null; }
		}
	}

	public class Collision2D
	{
		public Collider2D collider { get; set; }

		public Rigidbody2D rigidbody { get; set; }

		public Vector2 relativeVelocity { get; set; }

		// What GetContacts copies from.
		public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];

		/// <summary>
		/// Always the collider's object; Unity gives the rigidbody's object when one is set.
		/// </summary>
		public GameObject gameObject
		{
			get { return collider != null ? collider.gameObject : null; }
		}

		public Transform transform
		{
			get { return collider != null ? collider.transform : null; }
		}

		public int GetContacts(ContactPoint2D[] contacts)
		{
			int count = Math.Min(this.contacts.Length, contacts.Length);
			Array.Copy(this.contacts, contacts, count);
			return count;
		}
	}
}
