/*
 * Picks a non-kinematic rigidbody hit by a sphere cast along the touch ray and creates 3D draggers
 * for it.
 */
using UnityEngine;

public class TouchController3D : TouchController
{
	protected override ObjectDragger CreateObjectDragger() {
		return new ObjectDragger3D();
	}

	protected override GameObject GetTouchableCollider(STTouch touch) {
		Ray ray = touch.ToRay();

		float raycastRadius = 0.3f;

		// Casts a 0.3 radius sphere up to 100 units along the ray on the draggable layers; the hit
		// with the smallest Utils.DistanceToRay result wins.
		RaycastHit[] hits = Physics.SphereCastAll(ray, raycastRadius, 100f, draggableLayerMask.value);

		float closestDist = float.PositiveInfinity;
		Collider closestCollider = null;
		for(int i = 0; i < hits.Length; i++) {
			Rigidbody rb = hits[i].collider.attachedRigidbody;
			if(rb == null || rb.isKinematic) continue;

			float distanceToRay = Utils.DistanceToRay(hits[i].point, ray);
			if(distanceToRay < closestDist) {
				closestCollider = hits[i].collider;
				closestDist = distanceToRay;
			}
		}

		return closestCollider != null ? closestCollider.gameObject : null;
	}
}
