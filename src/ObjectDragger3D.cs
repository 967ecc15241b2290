/*
 * Dragger for 3D bodies that moves a hidden kinematic anchor whose SpringJoint pulls the
 * collider's Rigidbody toward the touch. Touches are projected onto a plane facing +Z through
 * interactionPlanePosition. Only one IDraggable is handled, and it also supplies position limits
 * when it implements IDraggableExtraControl. ForceTouchRelease lets callers end a drag before the
 * finger lifts, because DoUpdate then returns false.
 */
using UnityEngine;

public class ObjectDragger3D : ObjectDragger
{
	private Transform _transform;
	private GameObject _go;
	private SpringJoint _joint;
	private Vector3 _touchOffset;
	private IDraggable _draggableObject;
	private IDraggableExtraControl _draggableObjectLimits;
	private Rigidbody _targetRigidbody;
	private bool _disabledTouch;

	public ObjectDragger3D()
	{
		_go = new GameObject("Dragger");
		_transform = _go.transform;
		_joint = _go.AddComponent<SpringJoint>();
		_joint.spring = 100f;
		_joint.damper = 0.8f;
		
		Rigidbody rb = _go.GetComponent<Rigidbody>();
		rb.isKinematic = true;
		// With auto-configuration Unity works out the connected anchor from current positions when
		// a body is attached.
		_joint.autoConfigureConnectedAnchor = true;
	}

	public override ObjectDragger Start(GameObject colliderGo, STTouch touch)
	{
		Collider collider = colliderGo.GetComponent<Collider>();

		_touch = touch;
		_go.SetActive(true);
		_draggableObject = collider.GetComponent<IDraggable>();
		// Limits exist only when the found draggable itself implements IDraggableExtraControl.
		_draggableObjectLimits = _draggableObject as IDraggableExtraControl;
		Vector3 worldPosition = collider.bounds.center;
		// Unlike the 2D dragger, the plane passes through interactionPlanePosition and not the
		// collider centre.
		_interactionPlane = new Plane(Vector3.forward, interactionPlanePosition);

		Vector3 touchPosition = TouchToPosition(_touch);
		
		// Checking joint limits for the dragger position
		if (_draggableObjectLimits != null)
		{
			worldPosition = _draggableObjectLimits.LimitDraggerPosition(worldPosition);
		}
		
		_transform.position = worldPosition;
		_touchOffset = worldPosition - touchPosition;
		
		_targetRigidbody = collider.GetComponent<Rigidbody>();
		_joint.autoConfigureConnectedAnchor = true;
		_joint.connectedBody = _targetRigidbody;

		// Custom validation for avoiding center mass jitter
		Vial vial = collider.GetComponent<Vial>();
		if (vial != null)
		{
			_joint.autoConfigureConnectedAnchor = false;
			// For vials the spring attaches at the flask opening, turned into the collider
			// object's local space. The vial's object is expected to carry a Flask.
			_joint.connectedAnchor = colliderGo.transform.InverseTransformPoint(vial.GetComponent<Flask>().opening.openingTransform.position);
		}

		_isUsed = true;
		_disabledTouch = false;
		
		// OnDragStart runs, and this returns itself, only when an IDraggable was found.
		if (_draggableObject != null)
		{
			_draggableObject.OnDragStart(worldPosition, this);
			return this;
		}

		return null;
	}

	public override void ForceTouchRelease()
	{
		base.ForceTouchRelease();

		if (_touch != null)
		{
			// Only a drag that has a touch gets flagged; the flag takes effect in the next
			// DoUpdate, and Start clears it.
			_disabledTouch = true;
		}
	}

	public override bool DoUpdate()
	{
		_touchOffset = Vector3.Lerp(_touchOffset, Vector3.zero, Time.deltaTime * 10f);

		Vector3 worldPosition = Vector3.Lerp(_transform.position, TouchToPosition(_touch) + _touchOffset, Time.deltaTime * 20f);
		
		// Check the joint limits for the dragger position
		if (_draggableObjectLimits != null)
		{
			worldPosition = _draggableObjectLimits.LimitDraggerPosition(worldPosition);
		}
		
		_go.transform.position = worldPosition;

		if (_draggableObject != null)
		{
			_draggableObject.OnDragUpdate(worldPosition, this);
		}

		return !_disabledTouch && _touch.State != STTouchState.Release;
	}

	public override void End()
	{
		if (_draggableObject != null)
		{
			_draggableObject.OnDragEnd(_go.transform.position, this);
			_draggableObject = null;
		}
		
		// The tiny force also wakes the body so it keeps simulating once released.
		_targetRigidbody.AddForce(Vector3.up * 0.0001f);
		_targetRigidbody = null;

		_joint.connectedBody = null;

		_go.SetActive(false);
		_isUsed = false;
	}
	
	public override Vector3 GetPosition()
	{
		return _go.transform.position;
	}
	
	public override Transform GetDragableTransform()
	{
		if (_targetRigidbody != null)
		{
			return _targetRigidbody.transform;
		}

		return null;
	}
}
