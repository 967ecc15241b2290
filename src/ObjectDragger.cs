/*
 * Base for touch draggers: it holds the active touch, an in-use flag and the plane that touches
 * are projected onto, with virtual no-op members that the 2D and 3D draggers override.
 */
using System;
using UnityEngine;

public class ObjectDragger
{
	protected bool _isUsed;
	protected STTouch _touch;
	protected Plane _interactionPlane;

	[NonSerialized] public Vector3 defaultTouchOffset = Vector3.up * 0.5f;
	[NonSerialized] public Vector3 interactionPlanePosition = Vector3.zero;

	public virtual ObjectDragger Start(GameObject colliderGo, STTouch touch) { return null; }
	public virtual void ForceTouchRelease() { }
	public virtual bool DoUpdate() { return false; }
	public virtual void End() { }
	public virtual bool IsUsed() { return _isUsed; }
	public virtual bool IsTapped() { return _touch != null ? _touch.Tapped : false; }
	public virtual Vector3 GetPosition() { return Vector3.one; }
	public virtual Component GetCollider() { return null; }
	public virtual Transform GetDragableTransform() { return null; }

	/// <summary>
	/// _interactionPlane must be set by a subclass's Start before this is called. The Raycast
	/// result is not checked, so whatever distance it writes is used, and the point is then raised
	/// by defaultTouchOffset (0.5 up by default).
	/// </summary>
	protected Vector3 TouchToPosition(STTouch touch)
	{
		Ray r = touch.ToRay();
		float distance;
		_interactionPlane.Raycast(r, out distance);
		return r.GetPoint(distance) + defaultTouchOffset;
	}

	public STTouch GetTouch()
	{
		return _touch;
	}
}
