// Stand-in for the Unity engine (UnityEngine.Physics2D, RaycastHit2D, ContactFilter2D): queries against the live 2D colliders in the XY plane, no simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit2D
	{
		/// <summary>
		/// Unity's RaycastHit2D exposes distance and converts to bool, true when a collider was
		/// hit. This stub keeps the distance internal, for sorting only, and has no such
		/// conversion.
		/// </summary>
		internal float _distance;

		internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance)
		{
			this.collider = collider;
			this.point = point;
			this.normal = normal;
			_distance = distance;
		}

		public Collider2D collider { get; set; }

		public Vector2 point { get; set; }

		public Vector2 normal { get; set; }
	}

	public struct ContactFilter2D
	{
		/// <summary>
		/// Private here; Unity's ContactFilter2D has useDepth, minDepth and maxDepth as public
		/// fields.
		/// </summary>
		private bool _useDepth;
		private float _minDepth;
		private float _maxDepth;

		public bool useLayerMask;

		public LayerMask layerMask;

		public void SetLayerMask(LayerMask layerMask)
		{
			this.layerMask = layerMask;
			useLayerMask = true;
		}

		// Depth is the collider's transform z.
		public void SetDepth(float minDepth, float maxDepth)
		{
			_minDepth = minDepth;
			_maxDepth = maxDepth;
			_useDepth = true;
		}

		internal bool Accepts(Collider2D collider)
		{
			if (useLayerMask && !Physics2D.InMask(collider, layerMask))
			{
				return false;
			}
			float z = collider.transform.position.z;
			return !_useDepth || (z >= _minDepth && z <= _maxDepth);
		}
	}

	public static class Physics2D
	{
		/// <summary>
		/// Internal here, unlike Unity's public Physics2D.DefaultRaycastLayers; the value is the
		/// same.
		/// </summary>
		internal const int DefaultRaycastLayers = ~(1 << 2);

		public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

		public static float maxRotationSpeed { get; set; } = 360f;

		public static float velocityThreshold { get; set; } = 1f;

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit2D> hits = CastAll(origin, direction, distance, c => InMask(c, layerMask));
			return hits.Count > 0 ? hits[0] : default(RaycastHit2D);
		}

		public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity)
		{
			return Fill(CastAll(origin, direction, distance, c => contactFilter.Accepts(c)), results);
		}

		public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Fill(CastAll(origin, direction, distance, c => InMask(c, layerMask)), results);
		}

		public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, Collider2D[] results)
		{
			return Fill(Overlap(point, radius, c => contactFilter.Accepts(c)), results);
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
		{
			return Overlap(point, radius, c => InMask(c, layerMask)).ToArray();
		}

		public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
		{
			return Fill(Overlap(point, radius, c => InMask(c, layerMask)), results);
		}

		internal static bool InMask(Collider2D collider, int layerMask)
		{
			return (layerMask & (1 << collider.gameObject.layer)) != 0;
		}

		internal static int Fill<T>(List<T> found, T[] results)
		{
			int count = Math.Min(found.Count, results.Length);
			found.CopyTo(0, results, 0, count);
			return count;
		}

		// Hits sorted nearest first.
		internal static List<RaycastHit2D> CastAll(Vector2 origin, Vector2 direction, float distance, Predicate<Collider2D> accept)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			if (Vector2.Dot(direction, direction) == 0f)
			{
				return hits;
			}
			direction = direction.normalized;
			foreach (Collider2D collider in Collider2D.Live())
			{
				if (accept(collider) && collider.Cast(origin, direction, out float t, out Vector2 normal) && t <= distance)
				{
					hits.Add(new RaycastHit2D(collider, origin + direction * t, normal, t));
				}
			}
			hits.Sort((a, b) => a._distance.CompareTo(b._distance));
			return hits;
		}

		private static List<Collider2D> Overlap(Vector2 point, float radius, Predicate<Collider2D> accept)
		{
			return Collider2D.Live().FindAll(c => accept(c) && c.OverlapsCircle(point, radius));
		}
	}
}
