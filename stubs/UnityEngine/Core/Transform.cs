// Stand-in for the Unity engine (UnityEngine.Transform, RectTransform, Space): the hierarchy and local/world poses.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		private Vector3 _localPosition = Vector3.zero;
		private Quaternion _localRotation = Quaternion.identity;
		private Vector3 _localScale = Vector3.one;

		public bool hasChanged { get; set; } = true;

		internal void CopyLocalFrom(Transform other)
		{
			_localPosition = other._localPosition;
			_localRotation = other._localRotation;
			_localScale = other._localScale;
		}

		// Unity raises hasChanged on the transform and everything below it.
		private void MarkChanged()
		{
			hasChanged = true;
			foreach (Transform child in _children)
			{
				child.MarkChanged();
			}
		}

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p is not null && p._destroyed)
			{
				p = null;
			}
			if (ReferenceEquals(p, _parent))
			{
				return;
			}
			for (Transform t = p; t is not null; t = t._parent)
			{
				if (ReferenceEquals(t, this))
				{
					Debug.LogError("Can't parent a Transform under itself or one of its children.");
					return;
				}
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			GameObject oldRoot = _gameObject.Root;
			SetParentRaw(p);
			// A scene load spares what sits under a DontDestroyOnLoad root.
			_gameObject._dontDestroyOnLoad = p is null && oldRoot._dontDestroyOnLoad;
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				Vector3 parentScale = p is null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
			}
			MarkChanged();
			Lifecycle.RefreshSubtree(_gameObject);
		}

		internal void SetParentRaw(Transform p)
		{
			if (_parent is not null)
			{
				_parent._children.Remove(this);
			}
			_parent = p;
			if (p is not null)
			{
				p._children.Add(this);
			}
		}

		private static float Divide(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		private static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(Divide(a.x, b.x), Divide(a.y, b.y), Divide(a.z, b.z));
		}

		public int childCount
		{
			get { return _children.Count; }
		}

		public Transform GetChild(int index)
		{
			return _children[index];
		}

		/// <summary>
		/// A root object gives 0 here, while Unity gives its index among the scene's root objects.
		/// </summary>
		public int GetSiblingIndex()
		{
			return _parent is null ? 0 : _parent._children.IndexOf(this);
		}

		public Vector3 localPosition
		{
			get { return _localPosition; }
			set
			{
				_localPosition = value;
				MarkChanged();
			}
		}

		public Quaternion localRotation
		{
			get { return _localRotation; }
			set
			{
				_localRotation = value;
				MarkChanged();
			}
		}

		public Vector3 localScale
		{
			get { return _localScale; }
			set
			{
				_localScale = value;
				MarkChanged();
			}
		}

		public Vector3 position
		{
			get { return _parent is null ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { localPosition = _parent is null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return _parent is null ? _localRotation : _parent.rotation * _localRotation; }
			set { localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		// Component-wise product up the chain (exact without rotated non-uniform scale).
		public Vector3 lossyScale
		{
			get { return _parent is null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
		}

		public Vector3 localEulerAngles
		{
			get { return _localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
				return _parent is null ? local : _parent.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return localToWorldMatrix.inverse; }
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = _localPosition + _localRotation * Vector3.Scale(_localScale, position);
			return _parent is null ? p : _parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = _parent is null ? position : _parent.InverseTransformPoint(position);
			return Divide(Quaternion.Inverse(_localRotation) * (p - _localPosition), _localScale);
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(rotation) * direction;
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			Vector3 v = _parent is null ? vector : _parent.InverseTransformVector(vector);
			return Divide(Quaternion.Inverse(_localRotation) * v, _localScale);
		}

		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self)
			{
				localRotation = _localRotation * q;
			}
			else
			{
				rotation = q * rotation;
			}
		}

		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			if (relativeTo == Space.Self)
			{
				localRotation = _localRotation * q;
			}
			else
			{
				rotation = q * rotation;
			}
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Transform target)
		{
			LookAt(target.position, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 direction = worldPosition - position;
			if (direction != Vector3.zero)
			{
				rotation = Quaternion.LookRotation(direction, worldUp);
			}
		}

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}
	}

	/// <summary>
	/// anchoredPosition is a plain stored value here, not tied to localPosition as in Unity, and
	/// sizeDelta is always zero with no setter, while Unity lets it be set.
	/// </summary>
	public sealed class RectTransform : Transform
	{
		public Vector2 anchoredPosition { get; set; }

		public Vector2 sizeDelta { get; }
	}

	public enum Space
	{
		World = 0,
		Self = 1
	}
}
