/*
 * Drags a 2D body with a hidden kinematic anchor that a SpringJoint2D ties to the target's
 * Rigidbody2D. Start gathers the target's IDraggable and IDraggableExtraControl components, places
 * the anchor at the clamped collider centre and stores the offset to the touch. DoUpdate is meant
 * to run each frame until it returns false on release: it eases the anchor toward the touch,
 * clamps it, steers any TargetJoint2D and notifies draggables. End then notifies them, detaches
 * everything and hides the anchor so the instance can be reused.
 */
using UnityEngine;

public class ObjectDragger2D : ObjectDragger
{
	private Transform _transform;
	private GameObject _go;
	private SpringJoint2D _joint;
	private TargetJoint2D _targetJoint;
	private Vector3 _touchOffset;
	private IDraggable[] _draggableObjects;
	private IDraggableExtraControl[] _draggableObjectsLimits;
	private Rigidbody2D _targetRigidbody;
	private Collider2D _targetCollider;

	/// <summary>
	/// One anchor object is built per dragger and reused across drags.
	/// AddComponent&lt;SpringJoint2D&gt; brings a Rigidbody2D with it, which the GetComponent below
	/// finds and makes kinematic so only this code moves it.
	/// </summary>
	public ObjectDragger2D()
	{
		_go = new GameObject("Dragger");
		_transform = _go.transform;
		_joint = _go.AddComponent<SpringJoint2D>();
		_joint.frequency = 3f;
		_joint.dampingRatio = .5f;
		_joint.distance = 0.05f;
		
		Rigidbody2D rb2d = _go.GetComponent<Rigidbody2D>();
		rb2d.isKinematic = true;
		// The spring rest length stays at the fixed 0.05 instead of being taken from the starting
		// separation.
		_joint.autoConfigureDistance = false;
		_joint.autoConfigureConnectedAnchor = false;
	}

	public override ObjectDragger Start(GameObject colliderGo, STTouch touch)
	{
		Collider2D collider = colliderGo.GetComponent<Collider2D>();

		_touch = touch;
		_go.SetActive(true);
		Vector3 worldPosition = collider.bounds.center;
		_interactionPlane = new Plane(Vector3.forward, worldPosition);

		// The rigidbody on the collider's own object is preferred, otherwise the body the collider
		// is attached to.
		_targetRigidbody = collider.GetComponent<Rigidbody2D>();
		if (_targetRigidbody == null)
		{
			_targetRigidbody = collider.attachedRigidbody;
		}
		
		// Draggables and limiters come from the collider's object first, and from the rigidbody's
		// object only when none are found there.
		_draggableObjects = collider.GetComponents<IDraggable>();
		if (_draggableObjects.Length == 0)
		{
			_draggableObjects = _targetRigidbody.GetComponents<IDraggable>();
		}
		
		_draggableObjectsLimits = collider.GetComponents<IDraggableExtraControl>();
		if (_draggableObjectsLimits.Length == 0)
		{
			_draggableObjectsLimits = _targetRigidbody.GetComponents<IDraggableExtraControl>();
		}
		_targetCollider = collider;

		Vector3 touchPosition = TouchToPosition(_touch);
		
		// Checking joint limits for the dragger
		var limitsLength = _draggableObjectsLimits.Length;
		// Limiters are chained in array order, each one clamping the previous one's output.
		for (int i = 0; i < limitsLength; i++)
		{
			worldPosition = _draggableObjectsLimits[i].LimitDraggerPosition(worldPosition);
		}
		
		_transform.position = worldPosition;
		// Keeps the body from jumping to the finger; DoUpdate decays this offset toward zero.
		_touchOffset = worldPosition - touchPosition;
		_joint.autoConfigureConnectedAnchor = false;
		// A zero connected anchor makes the spring pull on the target body's local origin.
		_joint.connectedAnchor = Vector3.zero;
		_joint.connectedBody = _targetRigidbody;

		_targetJoint = _targetRigidbody.GetComponent<TargetJoint2D>();
		if (_targetJoint != null)
		{
			_targetJoint.enabled = true;
		}

		_isUsed = true;
		var draggableObjectsLength = _draggableObjects.Length;
		for (int i = 0; i < draggableObjectsLength; i++)
		{
			_draggableObjects[i].OnDragStart(worldPosition, this);
		}

		// A target without any IDraggable makes this return null.
		return draggableObjectsLength > 0 ? this : null;
	}

	public override bool DoUpdate()
	{
		// Vector3.Lerp clamps t to 1. At 60 fps, t is about 0.17 here and 0.33 in the next line,
		// so the offset loses about a sixth per frame and the anchor closes about a third of its
		// gap; at a deltaTime of 0.05 or more the anchor snaps.
		_touchOffset = Vector3.Lerp(_touchOffset, Vector3.zero, Time.deltaTime * 10f);

		Vector3 worldPosition = Vector3.Lerp(_transform.position, TouchToPosition(_touch) + _touchOffset, Time.deltaTime * 20f);

		// Check the joint limits for the dragger
		var limitsLength = _draggableObjectsLimits.Length;
		for (int i = 0; i < limitsLength; i++)
		{
			worldPosition = _draggableObjectsLimits[i].LimitDraggerPosition(worldPosition);
		}
		
		_go.transform.position = worldPosition;

		if (_targetJoint != null)
		{
			// The target joint aims 0.25 below the anchor.
			_targetJoint.target = worldPosition + Vector3.down * 0.25f;
		}

		var draggableObjectsLength = _draggableObjects.Length;
		for (int i = 0; i < draggableObjectsLength; i++)
		{
			_draggableObjects[i].OnDragUpdate(worldPosition, this);
		}

		// False tells the caller the touch has lifted and End should follow.
		return _touch.State != STTouchState.Release;
	}

	public override void End()
	{
		var draggableObjectsLength = _draggableObjects.Length;
		for (int i = 0; i < draggableObjectsLength; i++)
		{
			_draggableObjects[i].OnDragEnd(_go.transform.position, this);
		}

		_draggableObjects = null;
		_draggableObjectsLimits = null;
		// Applying a force also wakes the body, so it keeps simulating after the spring lets go.
		_targetRigidbody.AddForce(Vector3.up * 0.0001f);
		_targetRigidbody = null;
		_targetCollider = null;

		if (_targetJoint != null)
		{
			_targetJoint.enabled = false;
			_targetJoint = null;
		}

		_joint.connectedBody = null;

		// The anchor is deactivated, not destroyed, so the next Start reactivates it.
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

	public TargetJoint2D GetDragableJoint()
	{
		return _targetJoint;
	}

	public override Component GetCollider()
	{
		return _targetCollider;
	}
}
