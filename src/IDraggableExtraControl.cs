using UnityEngine;

/// <summary>
/// Lets a dragged body limit where the dragger may go; returns the allowed world position.
/// </summary>
public interface IDraggableExtraControl
{
	Vector3 LimitDraggerPosition(Vector3 dragPosition);
}
