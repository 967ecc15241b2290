/*
 * Spins the orbit group about its local Z axis at orbitSpeed degrees per second. Each orbiting
 * object is reset to this object's world rotation every frame, so it stays upright instead of
 * turning with the group, and the ring turns by its own vector each frame.
 */
using UnityEngine;

public class AchievementFruitVisuals : MonoBehaviour
{
		public Transform orbitGroup;

		public Transform[] orbitObjects;

		public Transform orbitRing;

		public Vector3 ringRotationVector;

		public float orbitSpeed = 10f;

		public float ringRotationSpeed = 5f;

		private void Start()
		{
		}

		private void Update()
		{
				orbitGroup.Rotate(Vector3.forward * (Time.deltaTime * orbitSpeed));
				foreach (Transform orbitObject in orbitObjects)
				{
						orbitObject.rotation = base.transform.rotation;
				}
				orbitRing.Rotate(ringRotationVector * ringRotationSpeed);
		}
}
