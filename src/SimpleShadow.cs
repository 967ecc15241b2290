/*
 * Each frame, keeps a shadow object under its target at its starting height and rotation. It
 * scales the shadow in x and z by how much the target's mesh bounds have grown since Start.
 */
using UnityEngine;

public class SimpleShadow : MonoBehaviour {

	public Transform target;

	private Vector3 _originalPosition;
	private Vector3 _originalScale;
	private Quaternion _originalRotation;
	private Vector3 _originalBounds;
	private Renderer _targetRenderer;

	private void Start() {
		_originalScale = this.transform.localScale;
		_originalPosition = this.transform.position;
		_originalRotation = this.transform.rotation;
		_targetRenderer = target.GetComponentInChildren<MeshRenderer>();
		if ( _targetRenderer != null ) {
			_originalBounds = _targetRenderer.bounds.size;
		}
	}
	
	private void LateUpdate() {
		Vector3 pos = target.position;
		pos.y = _originalPosition.y;
		this.transform.position = pos;
		if ( _targetRenderer != null ) {
			// Dividing zero by zero for an axis gives NaN, which is replaced by 0 so the scale
			// stays a valid number.
			Vector3 bounds = Utils.MemberWiseDivision( _targetRenderer.bounds.size, _originalBounds );
			bounds.y = _originalScale.y;
			if(float.IsNaN(bounds.x))
				bounds.x = 0f;
			if(float.IsNaN(bounds.y))
				bounds.y = 0f;
			if(float.IsNaN(bounds.z))
				bounds.z = 0f;
			this.transform.localScale = Vector3.Scale( _originalScale, bounds );
		}

		this.transform.rotation = _originalRotation;
	}
}
