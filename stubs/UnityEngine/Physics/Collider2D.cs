// Stand-in for the Unity engine (UnityEngine.Collider2D and its shapes, AreaEffector2D): shapes in the XY plane for bounds, raycasts and overlaps.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		private static readonly List<Collider2D> _colliders = new List<Collider2D>();

		public Vector2 offset { get; set; }

		public Rigidbody2D attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody2D body = t.GetComponent<Rigidbody2D>();
					if (body != null)
					{
						return body;
					}
				}
				return null;
			}
		}

		// Empty while the collider is disabled or its object inactive, as in the engine.
		public Bounds bounds
		{
			get { return IsLive ? ShapeBounds : new Bounds(Vector3.zero, Vector3.zero); }
		}

		internal virtual Bounds ShapeBounds
		{
			get { return new Bounds(transform.TransformPoint(offset), Vector3.zero); }
		}

		// Casts from the collider's position, leaving the collider itself out.
		public int Raycast(Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = Physics2D.DefaultRaycastLayers)
		{
			return Physics2D.Fill(Physics2D.CastAll(transform.position, direction, distance, c => c != this && Physics2D.InMask(c, layerMask)), results);
		}

		public int Raycast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity)
		{
			return Physics2D.Fill(Physics2D.CastAll(transform.position, direction, distance, c => c != this && contactFilter.Accepts(c)), results);
		}

		internal override void OnAttached()
		{
			_colliders.Add(this);
		}

		internal bool IsLive
		{
			get { return this != null && enabled && gameObject.activeInHierarchy; }
		}

		internal static List<Collider2D> Live()
		{
			_colliders.RemoveAll(c => c == null);
			return _colliders.FindAll(c => c.IsLive);
		}

		// Outline in world XY; the default is the bounds rectangle.
		internal virtual Vector2[] Outline()
		{
			Bounds b = bounds;
			return new Vector2[] { new Vector2(b.min.x, b.min.y), new Vector2(b.max.x, b.min.y), new Vector2(b.max.x, b.max.y), new Vector2(b.min.x, b.max.y) };
		}

		// Ray with a normalized direction; a ray starting inside hits at distance 0 facing back.
		internal virtual bool Cast(Vector2 origin, Vector2 direction, out float distance, out Vector2 normal)
		{
			Vector2[] outline = Outline();
			distance = 0f;
			normal = -direction;
			if (outline.Length < 3)
			{
				return false;
			}
			if (Contains(outline, origin))
			{
				return true;
			}
			bool hit = false;
			distance = float.PositiveInfinity;
			for (int i = 0; i < outline.Length; i++)
			{
				Vector2 a = outline[i];
				Vector2 edge = outline[(i + 1) % outline.Length] - a;
				float denom = Cross(direction, edge);
				if (MathF.Abs(denom) < 1e-12f)
				{
					continue;
				}
				Vector2 w = a - origin;
				float t = Cross(w, edge) / denom;
				float u = Cross(w, direction) / denom;
				if (t < 0f || u < 0f || u > 1f || t >= distance)
				{
					continue;
				}
				hit = true;
				distance = t;
				normal = new Vector2(edge.y, -edge.x).normalized;
				if (Vector2.Dot(normal, direction) > 0f)
				{
					normal = -normal;
				}
			}
			return hit;
		}

		internal virtual bool OverlapsCircle(Vector2 center, float radius)
		{
			Vector2[] outline = Outline();
			if (outline.Length == 0)
			{
				return false;
			}
			if (outline.Length >= 3 && Contains(outline, center))
			{
				return true;
			}
			for (int i = 0; i < outline.Length; i++)
			{
				Vector2 a = outline[i];
				Vector2 edge = outline[(i + 1) % outline.Length] - a;
				float lengthSq = Vector2.Dot(edge, edge);
				float u = lengthSq > 0f ? Math.Clamp(Vector2.Dot(center - a, edge) / lengthSq, 0f, 1f) : 0f;
				Vector2 gap = a + edge * u - center;
				if (Vector2.Dot(gap, gap) <= radius * radius)
				{
					return true;
				}
			}
			return false;
		}

		internal Vector2[] WorldPoints(Vector2[] localPoints)
		{
			Vector2[] result = new Vector2[localPoints.Length];
			for (int i = 0; i < localPoints.Length; i++)
			{
				result[i] = transform.TransformPoint(localPoints[i] + offset);
			}
			return result;
		}

		internal Vector2[] LocalRectangle(Vector2 size)
		{
			Vector2 half = size * 0.5f;
			return WorldPoints(new Vector2[] { new Vector2(-half.x, -half.y), new Vector2(half.x, -half.y), new Vector2(half.x, half.y), new Vector2(-half.x, half.y) });
		}

		internal Bounds PointsBounds(Vector2[] points)
		{
			float z = transform.position.z;
			if (points.Length == 0)
			{
				return new Bounds(new Vector3(transform.position.x, transform.position.y, z), Vector3.zero);
			}
			Vector3[] flat = new Vector3[points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				flat[i] = new Vector3(points[i].x, points[i].y, z);
			}
			return Collider.PointBounds(flat);
		}

		private static float Cross(Vector2 a, Vector2 b)
		{
			return a.x * b.y - a.y * b.x;
		}

		// Even-odd rule, so concave outlines work too.
		private static bool Contains(Vector2[] outline, Vector2 point)
		{
			bool inside = false;
			for (int i = 0, j = outline.Length - 1; i < outline.Length; j = i++)
			{
				Vector2 a = outline[i];
				Vector2 b = outline[j];
				if ((a.y > point.y) != (b.y > point.y) && point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x)
				{
					inside = !inside;
				}
			}
			return inside;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;

		internal override Bounds ShapeBounds
		{
			get { return PointsBounds(Outline()); }
		}

		internal override Vector2[] Outline()
		{
			return LocalRectangle(size);
		}
	}

	// Queries use its bounding rectangle.
	public class CapsuleCollider2D : Collider2D
	{
		/// <summary>
		/// Only a getter in this stub, so the size stays (0.5, 1); Unity's CapsuleCollider2D.size
		/// can also be set.
		/// </summary>
		public Vector2 size { get; } = new Vector2(0.5f, 1f);

		internal override Bounds ShapeBounds
		{
			get { return PointsBounds(LocalRectangle(size)); }
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		public Vector2[] points { get; set; } = new Vector2[0];

		internal override Bounds ShapeBounds
		{
			get { return PointsBounds(Outline()); }
		}

		internal override Vector2[] Outline()
		{
			return WorldPoints(points);
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;

		private Vector2 WorldCenter
		{
			get { return transform.TransformPoint(offset); }
		}

		private float WorldRadius
		{
			get
			{
				Vector3 scale = transform.lossyScale;
				return MathF.Abs(radius) * MathF.Max(MathF.Abs(scale.x), MathF.Abs(scale.y));
			}
		}

		internal override Bounds ShapeBounds
		{
			get
			{
				float r = WorldRadius;
				Vector2 c = WorldCenter;
				return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(2f * r, 2f * r, 0f));
			}
		}

		internal override bool Cast(Vector2 origin, Vector2 direction, out float distance, out Vector2 normal)
		{
			distance = 0f;
			normal = -direction;
			Vector2 oc = origin - WorldCenter;
			float r = WorldRadius;
			float b = Vector2.Dot(oc, direction);
			float cc = Vector2.Dot(oc, oc) - r * r;
			if (cc <= 0f)
			{
				return true;
			}
			float disc = b * b - cc;
			if (disc < 0f)
			{
				return false;
			}
			float t = -b - MathF.Sqrt(disc);
			if (t < 0f)
			{
				return false;
			}
			distance = t;
			normal = (oc + direction * t).normalized;
			return true;
		}

		internal override bool OverlapsCircle(Vector2 center, float radius)
		{
			Vector2 gap = center - WorldCenter;
			float reach = WorldRadius + radius;
			return Vector2.Dot(gap, gap) <= reach * reach;
		}
	}

	public class AreaEffector2D : Behaviour
	{
		public float forceVariation { get; set; }
	}
}
