/*
 * Registers a touch handler one priority step below the room side scroll. Each callback keeps the
 * touch list and projects every touch onto the z-facing plane through this object, storing the
 * world points by touch index.
 */
using System.Collections.Generic;
using UnityEngine;

public class KitchenNodeMonsterManagerTouchController : SubComponent {
	public Vector3[] touchPositions;
	private Plane _interactionPlane;

	public List<STTouch> touches;

	public override void Setup() {
		touches = new List<STTouch>();
		touchPositions = new Vector3[20];
		SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.ROOM_SIDESCROLL - 1);
		_interactionPlane = new Plane(Vector3.forward, trans.position);
	}

	private void OnTouch(List<STTouch> touches) {
		this.touches = touches;
		for(int i = 0; i < touches.Count; i++) {
			Ray inputMouseRay = touches[i].ToRay();
			_interactionPlane.Raycast(inputMouseRay, out float enter);
			touchPositions[i] = inputMouseRay.GetPoint(enter);
		}
	}

}
