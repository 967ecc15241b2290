/*
 * Collects the touches holding a blob and turns releases into taps, double taps or a flick.
 * OnDragStart adds each touch. FixedTick averages the held touches into a drag target, and
 * LimitDraggerPosition pulls the dragger toward it with a weight that ramps in while two or more
 * touches are held. OnDragEnd counts quick single-touch releases as taps. With several touches it
 * either flings the rigidbody along the combined direction or just drops the released touch. Setup
 * creates the list and must run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class KitchenMonsterDrag : MonsterSubComponent<KitchenNodeMonster>, IInterestedInTouch, IDraggable, IDraggableExtraControl
{
	[Header("Touch")]
	[Range(0f, 2f)]
	public float pickUpDistance = 0.5f;
	/// <summary>
	/// Stored squared so it can be compared directly with bounds.SqrDistance.
	/// </summary>
	private float _pickUpDistanceSqr;
	private List<STTouch> _touches;
	private Rigidbody2D _riggidBody2D;
	private float _lerpBackTime;

	[Header("Streatch and Squeeze")]
	public float stretchScaleFactor = 2f;
	public float squeezeScaleFactor = 1.5f;

	[Header("Release Force")]
	[Range(0f, 1000f)]
	public float releaseForce = 500f;

	private int _tapCount;
	private float _lastTapTime;
	private Vector3 _targetDragPos;
	private float _multiTouchWeight;

	private bool _isDraging { get { return _touches != null && _touches.Count > 0; } }
	private bool _isMultiTouch { get { return _touches != null && _touches.Count > 1; } }

	public bool IsDragging()
	{
		// Counts as dragging only after the first touch has been held longer than the tap time.
		return _isDraging && Time.time - _touches[0].StartTime > STTouch.timeForTap;
	}

	public bool HasTouch()
	{
		return _touches.Count > 0;
	}

	public override void Setup()
	{
		_riggidBody2D = monster._rigidbody;
		_touches = new List<STTouch>();
		_pickUpDistanceSqr = Mathf.Pow(pickUpDistance, 2);
	}

	public override void FixedTick()
	{
		base.FixedTick();
		if (_isDraging)
		{
			_targetDragPos = TouchCombinedPos();
		}
	}

	public override void Tick()
	{
		base.Tick();
		bool returnToOriginalPos = true;
		// Multi-touch holds the timer at 0, and afterward it accumulates until it passes 0.2 s.
		if (_isMultiTouch)
		{
			returnToOriginalPos = false;
			_lerpBackTime = 0f;
		}
		if (returnToOriginalPos && _lerpBackTime < 0.2f)
		{
			_lerpBackTime += Time.deltaTime;
		}
		// The weight ramps at 10 per second, reaching full blend in 0.1 s.
		_multiTouchWeight = Mathf.MoveTowards(_multiTouchWeight, _isMultiTouch ? 1 : 0, Time.deltaTime * 10f);
	}

	// IDraggable

	public void OnDragStart(Vector3 dragPosition, ObjectDragger objectDragger)
	{
		_touches.Add(objectDragger.GetTouch());
	}

	public void OnDragUpdate(Vector3 dragPosition, ObjectDragger objectDragger)
	{

	}

	public void OnDragEnd(Vector3 dragPosition, ObjectDragger objectDragger)
	{
		STTouch touch = objectDragger.GetTouch();
		// A release within 1.5 times the tap time of the previous one adds a tap, and the second
		// tap in a row fires DoubleTap. Any other release restarts the count at 1.
		if (!_isMultiTouch && Time.time - _lastTapTime < STTouch.timeForTap * 1.5f)
		{
			_tapCount++;
			if (_tapCount > 1)
			{
				monster.DoubleTap();
			}
		}
		else
		{
			_tapCount = 1;
		}
		_lastTapTime = Time.time;
		if (_isMultiTouch)
		{
			// The combined point still includes the released touch. A release more than 0.1 from
			// it clears all touches and adds an impulse from that touch toward the center.
			Vector3 dir = TouchCombinedDir(touch);
			if (dir.magnitude > 0.1f)
			{
				_touches.Clear();
				monster._dragJoint.enabled = false;
				_riggidBody2D.AddForce(dir * releaseForce, ForceMode2D.Impulse);
			}
			else
			{
				_touches.Remove(touch);
			}
		}
		else
		{
			monster._dragJoint.enabled = false;
			_touches.Remove(touch);
		}
	}

	public Vector3 LimitDraggerPosition(Vector3 dragPosition)
	{
		return Vector3.Lerp(dragPosition, _targetDragPos, _multiTouchWeight);
	}

	// IInterestedInTouch

	public bool IsInterestedInTouch(STTouch touch)
	{
		Vector3 pos = TouchToPosition(touch);
		return monster._collider.bounds.SqrDistance(pos) < _pickUpDistanceSqr;
	}

	// touch tools

	private Vector3 TouchToPosition(STTouch touch)
	{
		return touch.ScreenPositionAtZ(trans.position.z);
	}

	private Vector3 TouchCombinedPos()
	{
		Vector3 pos = Vector3.zero;
		if (_isDraging)
		{
			pos = TouchToPosition(_touches[0]);
			for (int i = 1; i < _touches.Count; i++)
			{
				// Repeated halving weights later touches more. Touches A, B and C give A/4 + B/4 +
				// C/2.
				pos = Vector3.Lerp(pos, TouchToPosition(_touches[i]), 0.5f);
			}
		}
		return pos;
	}

	private Vector3 TouchCombinedDir()
	{
		return TouchCombinedDir(TouchCombinedPos());
	}

	private Vector3 TouchCombinedDir(Vector3 combinedPos)
	{
		if (_isDraging)
		{
			// get the latest touch
			STTouch touch = _touches[_touches.Count - 1];
			return TouchCombinedDir(combinedPos, touch);
		}
		return Vector3.zero;
	}

	private Vector3 TouchCombinedDir(STTouch touch)
	{
		return TouchCombinedDir(TouchCombinedPos(), touch);
	}

	private Vector3 TouchCombinedDir(Vector3 combinedPos, STTouch touch)
	{
		if (_isDraging)
		{
			Vector3 pos = TouchToPosition(touch);
			Vector3 dir = combinedPos - pos;
			return dir;
		}
		return Vector3.zero;
	}
}
