using UnityEngine;

public class Rotate : MonoBehaviour {
	public Vector3 rotation;
	Transform _transform;

	void Start () {
		_transform = transform;
	}
	
	// Update is called once per frame
	void Update () {
		// Rotation is degrees per second per axis, independent of frame rate.
		_transform.Rotate(rotation * Time.deltaTime, Space.Self);
	}
}
