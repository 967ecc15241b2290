/*
 * On Start, turns every RailCameraPoint under the rail 180 degrees about world up and reverses the
 * rail's movement direction.
 */
using UnityEngine;

public class FlipCameraTest : MonoBehaviour {
	public Rail rail;

	void Start() {
		var railPoints = rail.GetComponentsInChildren<RailCameraPoint>();
		for( var i = 0; i < railPoints.Length; i++ ) {
			railPoints[ i ].transform.Rotate( Vector3.up * 180.0f, Space.World );
		}

		rail.movementMultiplier *= -1.0f;
	}
}
