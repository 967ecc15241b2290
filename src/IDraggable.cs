using UnityEngine;

/// <summary>
/// Receives the drag of its collider's body from an ObjectDragger, with the dragger's world position.
/// </summary>
public interface IDraggable
{
	void OnDragStart(Vector3 dragPosition, ObjectDragger objectDragger);
	void OnDragUpdate(Vector3 dragPosition, ObjectDragger objectDragger);
	void OnDragEnd(Vector3 dragPosition, ObjectDragger objectDragger);
}
