/*
 * Defines empty virtual hooks for touch start, update and end, magic-object reset and gizmo
 * drawing, which derived sub-components override.
 */
using UnityEngine;

[System.Serializable]
public class TopFloorMagicObjectBaseSubComponent : SubComponent
{
	public virtual void OnTouchStart(STTouch touch) {}
	public virtual void OnTouchUpdate(STTouch touch) {}
	public virtual void OnTouchEnd(STTouch touch) {}
	public virtual void OnResetMagicObject() {}
	public virtual void OnDrawGizmos() {}
}
