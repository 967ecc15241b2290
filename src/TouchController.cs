/*
 * Receives touches from the SimplyTouch delegate, lets a subclass pick a collider under each new
 * press, and starts a pooled ObjectDragger on it. FixedTick advances every dragger in use, ends
 * those whose update returns false, and refreshes the dragging flag. Subclasses supply the hit
 * test and the dragger type through the two virtual methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class TouchController : MasterBehaviour
{
	[Header ("Config")]
	public LayerMask draggableLayerMask = 1 << 12;
	public Vector3 defaultTouchOffset = new Vector3(0f, 0.5f, 0f);
	public Vector3 interactionPlanePosition = new Vector3(0f, 0f, 0f);

	protected List<STTouch> _touches;

	protected List<ObjectDragger> _objectDraggers;

	protected ObjectDragger _mostRecentDraggedObject;

	protected bool _isPlayerDraggingObject = false;

	public float lastTouchTime{ get; private set;}

	public override void Setup() {
		_touches = new List<STTouch>();
		SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.PLAYER);

		_objectDraggers = new List<ObjectDragger>();
	}

	public override void FixedTick() {
		bool anyDraggerInUse = false;

		for(int i = 0; i < _objectDraggers.Count; i++) {
			ObjectDragger objectDragger = _objectDraggers[i];

			if(objectDragger.IsUsed()) {
				if(!objectDragger.DoUpdate()) {
					objectDragger.End();
				}
			}

			if(objectDragger.IsUsed()) {
				anyDraggerInUse = true;
			}
		}

		_isPlayerDraggingObject = anyDraggerInUse;
	}

	public void StartDraggingObject(GameObject colliderGo, STTouch touch) {
		// Same as a press in OnTouch but without the hit test or marking the touch used.
		ObjectDragger objectDragger = GetObjectDragger();
		_mostRecentDraggedObject = objectDragger.Start(colliderGo, touch);
	}

	public bool IsPlayerDraggingObject() {
		return _isPlayerDraggingObject;
	}

	public ObjectDragger GetMostRecentObjectDragger() {
		return _mostRecentDraggedObject;
	}

	public Vector3 GetMostRecentObjectDraggerPosition() {
		// Only valid once a drag has started, since the field is otherwise null.
		return _mostRecentDraggedObject.GetPosition();
	}

	/// <summary>
	/// Reuses the first idle dragger, creating and pooling a new one only when all are busy; the
	/// offsets are copied every time so config changes reach reused draggers.
	/// </summary>
	ObjectDragger GetObjectDragger() {

		ObjectDragger objectDragger = null;
		for(int i = 0; i < _objectDraggers.Count; i++) {
			ObjectDragger objectDraggerTest = _objectDraggers[i];
			if(!objectDraggerTest.IsUsed()) {
				objectDragger = objectDraggerTest;
				break;
			}
		}

		if(objectDragger == null) {
			objectDragger = CreateObjectDragger();
			_objectDraggers.Add(objectDragger);
		}

		objectDragger.defaultTouchOffset = defaultTouchOffset;
		objectDragger.interactionPlanePosition = interactionPlanePosition;

		return objectDragger;
	}

	protected virtual ObjectDragger CreateObjectDragger() {
		return null;
	}

	protected virtual GameObject GetTouchableCollider(STTouch touch) {
		return null;
	}

	protected void OnTouch(List<STTouch> touches){
		for(int i = 0; i < touches.Count; i++) {
			STTouch touch = touches[i];
			// Updated for every touch in the batch, whatever its state.
			lastTouchTime = Time.time;
			if(touch.State == STTouchState.Press && !touch.Used) {
				GameObject colliderGo = GetTouchableCollider(touch);

				if(colliderGo != null) {
					// Marked used so this press is not picked up again as a new drag.
					touch.Used = true;
					_mostRecentDraggedObject = GetObjectDragger().Start(colliderGo, touch);
				}
			}
		}

		// When SimplyTouch reports it is releasing touches, every dragger is told to let go.
		if(SingleBehaviour<SimplyTouch>.Instance.IsReleasingTouches) {
			for(int i = 0; i < _objectDraggers.Count; i++) {
				_objectDraggers[i].ForceTouchRelease();
			}
		}
	}
}
