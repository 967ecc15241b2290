/*
 * Decides each frame where a kitchen monster's eyes point and passes that point to every
 * registered eye. LateTick asks UpdateLookat for a target. UpdateLookat tries sources in a fixed
 * priority: a pulled toy, a grabbed toy, a recent tap, its own motion while dragged, another
 * dragged object, its own free motion, a finger held on it, then a group mate. Pull and grab
 * callbacks and the touch controller's state feed these sources. Two random delays are rolled per
 * instance in Init and stretch the timings so monsters do not react in unison. Reset with
 * atBigMonster set stops all eye updates.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class KitchenMonsterLookAt : KitchenMonsterSubComponent
{

	/// <summary>
	/// The offset and speed are passed by value into each eye made in RegisterEye, so later edits
	/// to eyesLookAtOffset do not reach eyes already registered.
	/// </summary>
	private const float LOOK_AT_SPEED = 10f;
	private List<KitchenMonsterEye> _eyes;
	[Header("Offset")]
	public float eyesLookAtOffset = 0.3f;

	private Transform _transform;

	private float randomDelaySmall;
	private float randomDelayLarge;

	private bool _atBigMonster = false;

	/// <summary>
	/// The list is created on first use, so eyes can register before or after Init; until one does,
	/// UpdateEyePoisitions returns at once.
	/// </summary>
	public void RegisterEye(Transform white, Transform pupil)
	{
		if (_eyes == null)
		{
			_eyes = new List<KitchenMonsterEye>();
		}
		_eyes.Add(new KitchenMonsterEye(white, pupil, eyesLookAtOffset, LOOK_AT_SPEED));
	}

	public override void Init()
	{
		base.Init();
		_transform = master.transform;
		// These are rolled once per monster, small between 0 and 0.6 seconds and large between 0.2
		// and 0.8, and are added to the reaction and interest times below.
		randomDelaySmall = Random.Range(0, 0.6f);
		randomDelayLarge = Random.Range(0.2f, 0.8f);
	}

	public override void LateTick()
	{
		base.LateTick();
		if (!_atBigMonster)
		{
			Vector3 targetLookAt;
			// With no target the point is Vector3.zero, and the false flag goes with it to each
			// eye.
			bool haveTarget = UpdateLookat(out targetLookAt);
			UpdateEyePoisitions(targetLookAt, haveTarget);
		}
	}

	void UpdateEyePoisitions(Vector3 targetLookAt, bool haveTarget)
	{
		if (_eyes == null)
		{
			return;
		}

		for (int i = 0; i < _eyes.Count; i++)
		{
			_eyes[i].Update(targetLookAt, haveTarget);
		}
	}

	/// <summary>
	/// The first source that reports a target wins. Because the checks short-circuit, lower sources
	/// skip their own bookkeeping on frames where a higher one wins; for example, a pending tap is
	/// only promoted while no pull or grab is active.
	/// </summary>
	bool UpdateLookat(out Vector3 targetLookAt)
	{

		if (UpdatePull(out targetLookAt))
		{
			return true;
		}

		if (UpdateGrabbing(out targetLookAt))
		{
			return true;
		}

		if (UpdateTap(out targetLookAt))
		{
			return true;
		}

		// This first velocity check counts only while the monster itself is being dragged, which
		// ranks that motion above other dragged objects; the later call without the flag covers
		// free motion.
		if (UpdateLookAtVelocity(out targetLookAt, true))
		{
			return true;
		}

		if (UpdateLookAtDrag(out targetLookAt))
		{
			return true;
		}

		if (UpdateLookAtVelocity(out targetLookAt))
		{
			return true;
		}

		if (UpdateFingerTouch(out targetLookAt))
		{
			return true;
		}

		if (UpdateInGroup(out targetLookAt))
		{
			return true;
		}

		targetLookAt = Vector3.zero;
		return false;
	}

	public override void Reset(bool atBigMonster = false)
	{
		base.Reset(atBigMonster);
		this._atBigMonster = atBigMonster;
	}
		
	Transform _pullToyTransform;
	bool UpdatePull(out Vector3 targetLookAt)
	{
		if (_pullToyTransform != null)
		{
			targetLookAt = _pullToyTransform.position;
			return true;
		}

		targetLookAt = Vector3.zero;
		return false;
	}

	public override void OnPullStart(PulledInfo pulledInfo)
	{
		OnPullUpdate(pulledInfo);
	}

	/// <summary>
	/// Only the first pulled toy is kept; updates for another toy are ignored until OnPullEnd
	/// clears the tracked one.
	/// </summary>
	public override void OnPullUpdate(PulledInfo pulledInfo)
	{
		if (_pullToyTransform == null)
		{
			_pullToyTransform = pulledInfo.pulledToy.transform;
		}
	}

	public override void OnPullEnd(PulledInfo pulledInfo)
	{
		if (_pullToyTransform == pulledInfo.pulledToy.transform)
		{
			_pullToyTransform = null;
		}
	}

	const float DRAG_INTEREST_RADIUS = 6f;
	const float DRAG_INTEREST_TIME = 2f;
	const float DRAG_INTEREST_DELAY = 0.4f;
	Transform _currentDragTransform;
	Transform _potensialDragTransform;
	float _dragPickupTimestamp;
	float _dragReleaseTimestamp;
	/// <summary>
	/// A dragged object other than the monster becomes a candidate when it comes within
	/// DRAG_INTEREST_RADIUS. It is promoted to the current target after a delay, and interest holds
	/// until nothing has been dragged for a while.
	/// </summary>
	bool UpdateLookAtDrag(out Vector3 targetLookAt)
	{
		ObjectDragger dragger = RootBehaviour<Game>.Instance.kitchenRoom.touchController.GetMostRecentObjectDragger();
		if (dragger != null)
		{
			Transform dragTransform = dragger.GetDragableTransform();
			if (dragTransform != null && dragTransform != _transform)
			{
				Vector3 dragPosition = dragTransform.position;
				if (dragTransform != _currentDragTransform && dragTransform != _potensialDragTransform && Vector3.Distance(dragPosition, _transform.position) < DRAG_INTEREST_RADIUS)
				{
					//We found a potensial target
					_potensialDragTransform = dragTransform;
					_dragPickupTimestamp = Time.time;
				}

				// This is refreshed on every frame that any other object is dragged, even outside
				// the radius, so the current target keeps interest while some drag goes on.
				_dragReleaseTimestamp = Time.time;
			}
		}

		// Example: a candidate 3 units away is promoted after 0.4 + 3/6 + randomDelaySmall, which
		// is 0.9 to 1.5 seconds.
		if (_potensialDragTransform != null && Time.time - _dragPickupTimestamp > DRAG_INTEREST_DELAY + (Vector2.Distance(_potensialDragTransform.position, _transform.position) / DRAG_INTEREST_RADIUS) + randomDelaySmall)
		{
			//If the potensial target isnt potensial anymore. It becomes the current target.
			_currentDragTransform = _potensialDragTransform;
			_potensialDragTransform = null;
		}

		// Interest lasts DRAG_INTEREST_TIME + randomDelayLarge, 2.2 to 2.8 seconds, after the last
		// frame with a drag.
		if (_currentDragTransform != null && Time.time - _dragReleaseTimestamp < DRAG_INTEREST_TIME + randomDelayLarge)
		{
			//We still have a current target. The monster is intrested in this!
			targetLookAt = _currentDragTransform.position;
			return true;
		}

		//No target left. Monster not intrested
		//This will also delete the current target if the monster has lost interest.
		_currentDragTransform = null;
		targetLookAt = Vector3.zero;
		return false;
	}


	const float GRAB_DELAY = 0.2f;
	float _grabbingToyTimestamp;
	Transform _grabbingToyTransform;

	/// <summary>
	/// A grabbed toy is looked at only once it has been held for GRAB_DELAY.
	/// </summary>
	bool UpdateGrabbing(out Vector3 targetLookAt)
	{
		if (_grabbingToyTransform != null && Time.time - _grabbingToyTimestamp >= GRAB_DELAY)
		{
			targetLookAt = _grabbingToyTransform.transform.position;
			return true;
		}
		targetLookAt = Vector3.zero;
		return false;
	}

	public override void OnGrabStart(KitchenToy toy)
	{
		_grabbingToyTransform = toy.transform;
		_grabbingToyTimestamp = Time.time;
	}

	/// <summary>
	/// The grab is cleared only if the ending grab is the tracked toy, so an end event for an older
	/// toy does not drop a newer one.
	/// </summary>
	public override void OnGrabEnd(KitchenToy toy)
	{
		if (toy.transform == _grabbingToyTransform)
		{
			_grabbingToyTransform = null;
		}
	}

	const float VELOCITY_LOOKAT_DELAY = 0.2f;
	const float VELOCITY_LOOKAT_TIME = 0.4f;
	const float VELOCITY_THRESHOLD = 0.4f;
	const float VELOCITY_ANGULAR_THRESHOLD = 5f;
	float _velocityTimeoutStamp;
	float _velocityStartTimeStamp;
	bool _velocityActive;
	/// <summary>
	/// Looks ahead along the monster's own movement once linear or angular speed has stayed above
	/// threshold for more than VELOCITY_LOOKAT_DELAY. Dropping below threshold means the next
	/// movement restarts the start time.
	/// </summary>
	bool UpdateLookAtVelocity(out Vector3 targetLookAt, bool mustBeDragging = false)
	{
		var angularVelocity = monster._rigidbody.angularVelocity;
		Vector3 velocityVector = monster._rigidbody.velocity;
		float velocity = velocityVector.magnitude;
		if (!mustBeDragging || monster.dragger.IsDragging())
		{
			if (velocity > VELOCITY_THRESHOLD || angularVelocity > VELOCITY_ANGULAR_THRESHOLD)
			{
				if (!_velocityActive)
				{
					_velocityStartTimeStamp = Time.time;
				}
				_velocityActive = true;
				_velocityTimeoutStamp = Time.time;
			}
			else
			{
				_velocityActive = false;
			}

			if (Time.time - _velocityStartTimeStamp > VELOCITY_LOOKAT_DELAY && Time.time - _velocityTimeoutStamp < VELOCITY_LOOKAT_TIME)
			{
				if (velocity > VELOCITY_THRESHOLD || angularVelocity > VELOCITY_ANGULAR_THRESHOLD)
				{
					// The point is at least one unit ahead and farther at speed: at speed 0.5 it
					// is 1 unit out, at speed 3 it is 3 units out. With zero linear velocity it is
					// the monster's own position.
					targetLookAt = _transform.transform.position + velocityVector.normalized * Mathf.Max(1f, velocity);
					return true;
				}
			}
		}
		targetLookAt = Vector3.zero;
		return false;

	}

	const float GROUP_WAIT_TIME_RANGE = 2f;
	const float GROUP_WAIT_MIN_TIME = 4f;
	const float GROUP_LOOKAT_TIME = 2f;
	const float GROUP_LOOKEDAT_DELAY = 0.4f;
	float _groupWaitTimeStamp;
	float _groupWaitTime;
	float _groupLookAtTimeStamp;
	bool _groupIsWaiting = false;
	bool _groupIsLooking = false;
	KitchenNodeMonster _groupLookAtNode;

	/// <summary>
	/// This runs only in a group of more than one. It waits 4 to 6 seconds and picks a random other
	/// member, then looks at it for 2.2 to 2.8 seconds before starting a new wait.
	/// </summary>
	bool UpdateInGroup(out Vector3 targetLookAt)
	{
		if (monster.group.monsterNodes.Count > 1)
		{
			if (!_groupIsWaiting && !_groupIsLooking)
			{
				_groupIsWaiting = true;
				_groupWaitTime = GROUP_WAIT_MIN_TIME + Random.Range(0, GROUP_WAIT_TIME_RANGE);
				_groupWaitTimeStamp = Time.time;
			}

			if (Time.time - _groupWaitTimeStamp > _groupWaitTime && !_groupIsLooking)
			{
				if (_groupLookAtNode == null)
				{
					// A random pick can land on this monster and give null; the wait has already
					// run out, so the next frame simply tries again.
					_groupLookAtNode = GetRandomTransformFromGroup();
				}

				if (_groupLookAtNode != null)
				{
					_groupLookAtTimeStamp = Time.time;
					_groupIsLooking = true;
					_groupIsWaiting = false;
					// The chosen member is told to look back through LookAtEachOtherInGroup.
					_groupLookAtNode.lookAt.LookAtEachOtherInGroup(monster);
				}

			}

			if (_groupIsLooking && Time.time - _groupLookAtTimeStamp < GROUP_LOOKAT_TIME + randomDelayLarge)
			{
				targetLookAt = _groupLookAtNode.transform.position;
				return true;
			}
			else if (_groupIsLooking)
			{
				_groupIsLooking = false;
				_groupLookAtNode = null;
			}
		}
		else
		{
			// Being alone in the group drops any pending wait or look.
			_groupIsWaiting = false;
			_groupIsLooking = false;
			_groupLookAtNode = null;
		}

		targetLookAt = Vector3.zero;
		return false;
	}

	KitchenNodeMonster GetRandomTransformFromGroup()
	{
		if (monster.group.monsterNodes.Count <= 1)
		{
			return null;
		}
		int count = monster.group.monsterNodes.Count;
		// The int overload of Random.Range excludes count, so the index is always in range.
		int randomIndex = Mathf.RoundToInt(Random.Range(0, count));
		if (monster.group.monsterNodes[randomIndex].transform != monster.transform)
		{
			return monster.group.monsterNodes[randomIndex];
		}

		return null;
	}

	/// <summary>
	/// The request is ignored while this monster is already looking. Otherwise the next look goes
	/// to the caller after only GROUP_LOOKEDAT_DELAY + randomDelaySmall, 0.4 to 1 second, instead
	/// of the usual wait.
	/// </summary>
	public void LookAtEachOtherInGroup(KitchenNodeMonster node)
	{
		if (!_groupIsLooking)
		{
			_groupLookAtNode = node;
			_groupIsLooking = false;
			_groupIsWaiting = true;
			_groupWaitTime = GROUP_LOOKEDAT_DELAY + randomDelaySmall;
			_groupWaitTimeStamp = Time.time;
		}
	}

	const float TAP_DELEAY = 0.01f;
	const float TAP_TIME = 2f;

	Vector3 _potensialTapLocation;
	float _potensialTapTimestamp;
	bool _potensialTap;

	Vector3 _tapLocation;
	float _tapTimestamp;
	bool _tap;

	bool UpdateTap(out Vector3 targetLookAt)
	{
		var touchController = RootBehaviour<Game>.Instance.kitchenRoom.nodesManager.touchController;
		for (int i = 0; i < touchController.touches.Count; i++)
		{
			var touch = touchController.touches[i];
			// A released tap not marked used becomes the candidate; if several appear in one
			// frame, the last in the list wins.
			if (touch.State == STTouchState.Release && touch.Tapped && !touch.Used)
			{
				_potensialTap = true;
				_potensialTapTimestamp = Time.time;
				_potensialTapLocation = touchController.touchPositions[i];
			}
		}

		// The delay grows 0.05 seconds per unit of distance: a tap 10 units away waits 0.01 + 0.5
		// + randomDelaySmall, so nearer monsters react first.
		if (_potensialTap && Time.time - _potensialTapTimestamp > TAP_DELEAY + Vector2.Distance(_potensialTapLocation, this._transform.position) * 0.05f + randomDelaySmall)
		{
			_potensialTap = false;
			_tap = true;
			_tapTimestamp = Time.time;
			_tapLocation = _potensialTapLocation;

		}

		// The tap is looked at for TAP_TIME. Between TAP_TIME and TAP_TIME + randomDelayLarge no
		// target is given but _tap stays set, and it is cleared only after that.
		if (_tap && Time.time - _tapTimestamp < TAP_TIME)
		{
			targetLookAt = _tapLocation;
			return true;
		}
		else if (_tap && Time.time - _tapTimestamp > TAP_TIME + randomDelayLarge)
		{
			_tap = false;
			_tapLocation = Vector3.zero;
		}

		targetLookAt = Vector3.zero;
		return false;
	}

	const float FINGER_INTREST_RADIUS = 10f;
	const float FINGER_INTEREST_TIME = 0.5f;
	const float FINGER_INTEREST_DELAY = 0.4f;
	float _fingerPutDownTimestamp;
	float _fingerReleaseTimestamp;
	STTouch _fingerTrackingTouch;
	Vector3 _fingerLastLookAtLocation;
	/// <summary>
	/// Tracks one held, untapped touch that starts within 0.5 units of the monster, following its
	/// latest position.
	/// </summary>
	bool UpdateFingerTouch(out Vector3 targetLookAt)
	{
		var touchController = RootBehaviour<Game>.Instance.kitchenRoom.nodesManager.touchController;

		if (_fingerTrackingTouch != null)
		{
			// Tracking ends on release or when no touches remain, and the release time starts a
			// short after-look.
			if (_fingerTrackingTouch.State == STTouchState.Release || touchController.touches.Count == 0)
			{
				_fingerTrackingTouch = null;
				_fingerReleaseTimestamp = Time.time;
			}
		}

		for (int i = 0; i < touchController.touches.Count; i++)
		{
			var touch = touchController.touches[i];
			if (touch.State == STTouchState.Hold && !touch.Tapped && _fingerTrackingTouch == null)
			{
				if (Vector2.Distance(_transform.position, touchController.touchPositions[i]) < 0.5f)
				{
					_fingerTrackingTouch = touch;
					_fingerPutDownTimestamp = Time.time;
				}
			}

			if (touch == _fingerTrackingTouch)
			{
				_fingerLastLookAtLocation = touchController.touchPositions[i];
			}
		}

		// Since && binds tighter than ||, the eyes look at the last tracked position in two cases:
		// while a touch has been held past FINGER_INTEREST_DELAY + randomDelaySmall, or for
		// FINGER_INTEREST_TIME + randomDelaySmall after release.
		if (_fingerTrackingTouch != null && Time.time - _fingerPutDownTimestamp > FINGER_INTEREST_DELAY + randomDelaySmall || Time.time - _fingerReleaseTimestamp < FINGER_INTEREST_TIME + randomDelaySmall)
		{
			targetLookAt = _fingerLastLookAtLocation;
			return true;
		}

		targetLookAt = Vector3.zero;
		return false;
	}
}
