// Stand-in for the Unity engine (UnityEngine.Physics, RaycastHit): queries against the live colliders, no simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
		{
			this.collider = collider;
			this.point = point;
			this.normal = normal;
			this.distance = distance;
		}

		public Collider collider { get; set; }

		public Vector3 point { get; set; }

		public Vector3 normal { get; set; }

		public float distance { get; set; }
	}

	public static class Physics
	{
		/// <summary>
		/// Private in this stub, unlike Unity's public Physics.DefaultRaycastLayers; the value is
		/// the same, every layer but Ignore Raycast (layer 2).
		/// </summary>
		private const int DefaultRaycastLayers = ~(1 << 2);

		private static readonly List<KeyValuePair<Collider, Collider>> _ignoredPairs = new List<KeyValuePair<Collider, Collider>>();

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> hits = CastAll(origin, direction, 0f, maxDistance, layerMask);
			hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
			return hits.Count > 0;
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> hits = CastAll(ray.origin, ray.direction, radius, maxDistance, layerMask);
			hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
			return hits.Count > 0;
		}

		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return CastAll(ray.origin, ray.direction, radius, maxDistance, layerMask).ToArray();
		}

		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = ~0)
		{
			int count = 0;
			foreach (Collider collider in Collider.Live())
			{
				if (count >= results.Length)
				{
					break;
				}
				if (InMask(collider, layerMask) && (collider.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
				{
					results[count++] = collider;
				}
			}
			return count;
		}

		// Stored only: nothing collides here.
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			_ignoredPairs.RemoveAll(p => (p.Key == collider1 && p.Value == collider2) || (p.Key == collider2 && p.Value == collider1));
			if (ignore)
			{
				_ignoredPairs.Add(new KeyValuePair<Collider, Collider>(collider1, collider2));
			}
		}

		private static bool InMask(Collider collider, int layerMask)
		{
			return (layerMask & (1 << collider.gameObject.layer)) != 0;
		}

		// Hits sorted nearest first. A sphere cast is a ray against shapes grown by the radius;
		// its point is moved back onto the real surface.
		private static List<RaycastHit> CastAll(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			if (direction.sqrMagnitude == 0f)
			{
				return hits;
			}
			direction = direction.normalized;
			foreach (Collider collider in Collider.Live())
			{
				if (!InMask(collider, layerMask) || !collider.Cast(origin, direction, radius, out float distance, out Vector3 normal) || distance > maxDistance)
				{
					continue;
				}
				hits.Add(new RaycastHit(collider, origin + direction * distance - normal * radius, normal, distance));
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}
	}
}
