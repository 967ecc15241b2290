// Stand-in for the Unity engine (UnityEngine.Collider, BoxCollider, SphereCollider, CapsuleCollider): shapes for bounds, closest points and raycasts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		private static readonly List<Collider> _colliders = new List<Collider>();

		public bool enabled { get; set; } = true;

		public bool isTrigger { get; set; }

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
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
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		public virtual Vector3 ClosestPoint(Vector3 position)
		{
			return bounds.ClosestPoint(position);
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			if (!IsLive)
			{
				return false;
			}
			Vector3 direction = ray.direction.normalized;
			if (!Cast(ray.origin, direction, 0f, out float distance, out Vector3 normal) || distance > maxDistance)
			{
				return false;
			}
			hitInfo = new RaycastHit(this, ray.origin + direction * distance, normal, distance);
			return true;
		}

		internal override void OnAttached()
		{
			_colliders.Add(this);
		}

		internal bool IsLive
		{
			get { return this != null && enabled && gameObject.activeInHierarchy; }
		}

		// Enabled colliders on active objects, in creation order.
		internal static List<Collider> Live()
		{
			_colliders.RemoveAll(c => c == null);
			return _colliders.FindAll(c => c.IsLive);
		}

		// Ray (normalized direction) against the shape grown by `inflate`; a ray starting inside misses.
		internal virtual bool Cast(Vector3 origin, Vector3 direction, float inflate, out float distance, out Vector3 normal)
		{
			Bounds b = bounds;
			Vector3 grow = new Vector3(inflate, inflate, inflate);
			return CastBox(origin, direction, b.min - grow, b.max + grow, out distance, out normal);
		}

		// Slab test against an axis-aligned box; `distance` is in units of `direction`.
		internal static bool CastBox(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			float near = float.NegativeInfinity;
			float far = float.PositiveInfinity;
			int nearAxis = 0;
			float nearSign = 0f;
			for (int axis = 0; axis < 3; axis++)
			{
				float o = Axis(origin, axis);
				float d = Axis(direction, axis);
				float lo = Axis(min, axis);
				float hi = Axis(max, axis);
				if (MathF.Abs(d) < 1e-12f)
				{
					if (o < lo || o > hi)
					{
						return false;
					}
					continue;
				}
				float t1 = (lo - o) / d;
				float t2 = (hi - o) / d;
				float sign = -1f;
				if (t1 > t2)
				{
					float swap = t1;
					t1 = t2;
					t2 = swap;
					sign = 1f;
				}
				if (t1 > near)
				{
					near = t1;
					nearAxis = axis;
					nearSign = sign;
				}
				far = MathF.Min(far, t2);
				if (near > far)
				{
					return false;
				}
			}
			if (near < 0f || float.IsInfinity(near))
			{
				return false;
			}
			distance = near;
			normal = new Vector3(nearAxis == 0 ? nearSign : 0f, nearAxis == 1 ? nearSign : 0f, nearAxis == 2 ? nearSign : 0f);
			return true;
		}

		private static float Axis(Vector3 v, int axis)
		{
			return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
		}

		internal static float MaxAbs(Vector3 v)
		{
			return MathF.Max(MathF.Abs(v.x), MathF.Max(MathF.Abs(v.y), MathF.Abs(v.z)));
		}

		// World bounds of a local axis-aligned box under the Transform.
		internal Bounds LocalBoxBounds(Vector3 center, Vector3 size)
		{
			Vector3 half = size * 0.5f;
			Vector3[] corners = new Vector3[8];
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) != 0 ? half.x : -half.x, (i & 2) != 0 ? half.y : -half.y, (i & 4) != 0 ? half.z : -half.z);
				corners[i] = transform.TransformPoint(center + corner);
			}
			return PointBounds(corners);
		}

		internal static Bounds PointBounds(Vector3[] points)
		{
			Vector3 min = points[0];
			Vector3 max = points[0];
			foreach (Vector3 p in points)
			{
				min = new Vector3(MathF.Min(min.x, p.x), MathF.Min(min.y, p.y), MathF.Min(min.z, p.z));
				max = new Vector3(MathF.Max(max.x, p.x), MathF.Max(max.y, p.y), MathF.Max(max.z, p.z));
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }

		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds ShapeBounds
		{
			get { return LocalBoxBounds(center, size); }
		}

		public override Vector3 ClosestPoint(Vector3 position)
		{
			Vector3 local = transform.InverseTransformPoint(position);
			Vector3 half = new Vector3(MathF.Abs(size.x), MathF.Abs(size.y), MathF.Abs(size.z)) * 0.5f;
			Vector3 min = center - half;
			Vector3 max = center + half;
			local = new Vector3(Math.Clamp(local.x, min.x, max.x), Math.Clamp(local.y, min.y, max.y), Math.Clamp(local.z, min.z, max.z));
			return transform.TransformPoint(local);
		}

		// Tested in the box's own space; the affine map keeps the ray parameter a world distance.
		internal override bool Cast(Vector3 origin, Vector3 direction, float inflate, out float distance, out Vector3 normal)
		{
			Matrix4x4 toLocal = transform.worldToLocalMatrix;
			Vector3 scale = transform.lossyScale;
			Vector3 half = new Vector3(MathF.Abs(size.x), MathF.Abs(size.y), MathF.Abs(size.z)) * 0.5f;
			if (inflate > 0f)
			{
				half += new Vector3(inflate / MathF.Abs(scale.x), inflate / MathF.Abs(scale.y), inflate / MathF.Abs(scale.z));
			}
			normal = Vector3.zero;
			if (!CastBox(toLocal.MultiplyPoint3x4(origin), toLocal.MultiplyVector(direction), center - half, center + half, out distance, out Vector3 localNormal))
			{
				return false;
			}
			normal = (transform.rotation * new Vector3(localNormal.x / scale.x, localNormal.y / scale.y, localNormal.z / scale.z)).normalized;
			return true;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }

		public float radius { get; set; } = 0.5f;

		private Vector3 WorldCenter
		{
			get { return transform.TransformPoint(center); }
		}

		private float WorldRadius
		{
			get { return MathF.Abs(radius) * MaxAbs(transform.lossyScale); }
		}

		internal override Bounds ShapeBounds
		{
			get { return new Bounds(WorldCenter, Vector3.one * (2f * WorldRadius)); }
		}

		public override Vector3 ClosestPoint(Vector3 position)
		{
			Vector3 c = WorldCenter;
			Vector3 offset = position - c;
			float r = WorldRadius;
			if (offset.sqrMagnitude <= r * r)
			{
				return position;
			}
			return c + offset.normalized * r;
		}

		internal override bool Cast(Vector3 origin, Vector3 direction, float inflate, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			Vector3 c = WorldCenter;
			float r = WorldRadius + inflate;
			Vector3 oc = origin - c;
			float b = Vector3.Dot(oc, direction);
			float cc = Vector3.Dot(oc, oc) - r * r;
			float disc = b * b - cc;
			if (cc <= 0f || disc < 0f)
			{
				return false;
			}
			float t = -b - MathF.Sqrt(disc);
			if (t < 0f)
			{
				return false;
			}
			distance = t;
			normal = (origin + direction * t - c).normalized;
			return true;
		}
	}

	// Upright capsule of radius 0.5 and height 2; queries use its bounding box.
	public class CapsuleCollider : Collider
	{
		/// <summary>
		/// Unity's CapsuleCollider has settable center, radius, height and direction. Here none of
		/// them exist, so the shape is always a box of 1 by 2 by 1 in local space, centred on the
		/// transform.
		/// </summary>
		internal override Bounds ShapeBounds
		{
			get { return LocalBoxBounds(Vector3.zero, new Vector3(1f, 2f, 1f)); }
		}
	}
}
