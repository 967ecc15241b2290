/*
 * Finds draggable 2D bodies under a touch and creates 2D draggers for them.
 */
using UnityEngine;

public class TouchController2D : TouchController
{
	Collider2D[] _colliderHits;
	ContactFilter2D _filter = new ContactFilter2D();

	public override void Setup() {
		base.Setup();

		// Only the first 10 colliders found by the overlap test are considered.
		_colliderHits = new Collider2D[10];
		_filter.SetLayerMask(draggableLayerMask.value);
	}

	protected override ObjectDragger CreateObjectDragger() {
		return new ObjectDragger2D();
	}

	protected override GameObject GetTouchableCollider(STTouch touch) {
		Vector3 worldPosition = touch.ScreenPositionAtZ(0f);

		float raycastRadius = 1.5f;
		// The touch is converted to world space at z 0 and tested with a 1.5 unit circle on the
		// draggable layers.
		int collidersHit = Physics2D.OverlapCircle(worldPosition, raycastRadius, _filter, _colliderHits);

		float closestDist = float.PositiveInfinity;
		Collider2D closestCollider = null;
		for(int i = 0; i < collidersHit; i++) {
			Rigidbody2D rb = _colliderHits[i].attachedRigidbody;
			if(rb == null) continue;

			// Squared XY distance from the touch to the collider's bounds; a touch inside the
			// bounds gives 0.
			Vector3 closestPoint = _colliderHits[i].bounds.ClosestPoint(worldPosition);
			closestPoint.x -= worldPosition.x; closestPoint.y -= worldPosition.y;
			float dist = closestPoint.x * closestPoint.x + closestPoint.y * closestPoint.y;
			if(dist < closestDist) {
				IInterestedInTouch interested = _colliderHits[i].GetComponent<IInterestedInTouch>();
				if(interested == null) interested = _colliderHits[i].attachedRigidbody.GetComponent<IInterestedInTouch>();
				// A collider wins if it has no IInterestedInTouch on itself or its rigidbody, or
				// if that component accepts the touch.
				if(interested == null || interested.IsInterestedInTouch(touch)) {
					closestCollider = _colliderHits[i];
					closestDist = dist;
				}
			}
		}

		return closestCollider != null ? closestCollider.gameObject : null;
	}
}
