/*
 * Drives a draggable hose that, while held, either pulls nearby rigidbodies toward its nozzle and
 * swallows the closest one, or pushes bodies away and shoots nodes stored in the big monster back
 * out. FixedTick ramps a signed speed toward +1 (suck) or -1 (blow), applies the matching forces,
 * then slides any clogged object onto the nozzle tip. Tick orients the nozzle, drives the loop
 * audio and finishes a swallow once the clogged object deactivates. The clogging fields
 * (_cloggingCollider, _iSuctionable, _hosePoint) are shared by suction, blow-out and
 * UnCloggObject, which releases the object and clears them. Setup must run before LateSetup and
 * the ticks, since it fetches the rigidbody, joint and room references they use.
 */
using System;
using UnityEngine;


public class KitchenVacuum : MasterBehaviour, IDraggable, IDraggableExtraControl, IInterestedInTouch
{
    [Header("Refs")]
	public Transform jointAnchour;
	public Transform nozzleTip;
	public Transform hosePivot;
	public StretchableTube hose;
	private KitchenToy _toy;

    public enum VacuumStates
    {
        None,
        Suck,
        Blow
    }

	[Header("Vacuum")]
	public VacuumStates vacuumDirection;
	public LayerMask vacuumMask;
	public LayerMask blowCollisionMask;
	/// <summary>
	/// Evaluated with the approximate surface gap, which is centre distance minus the collider's
	/// bounds-extent radius and can be negative for large objects.
	/// </summary>
	public AnimationCurve vacuumForceDistanceDecrease;
	/// <summary>
	/// Evaluated in degrees between the body-to-nozzle direction and the nozzle's backward
	/// direction, so 0 means the body sits straight in front of the tip.
	/// </summary>
	public AnimationCurve vacuumForceAngleDecrease;

	[Header("Forces")]
	public float vacuumForce = 3000f;
	public float vacuumDistance = 4f;
    [Range(0, 1)]
    public float objectsBeetweenModifier = 1;

	[Header("Speed-Up/Down")]
	public AnimationCurve speedUpCurve;
	/// <summary>
	/// Seconds for a full ramp; with 1, the speed goes from 0 to 1 over one second of fixed steps.
	/// </summary>
	public float speedUpTime = 1f;
	private bool _isVacuumOn;
	private VacuumStates _vacuumState;
	/// <summary>
	/// Signed ramp in [-1, 1]: positive runs suction, negative runs blow.
	/// </summary>
	private float _vacuumSpeed;
	/// <summary>
	/// Non-allocating query buffers; overlaps and raycasts beyond eight results are dropped.
	/// </summary>
	private Collider2D[] _vacuumColliders = new Collider2D[8];
	private RaycastHit2D[] _hits = new RaycastHit2D[8];
	public Collider2D ignoredCollider;

    [Header("Clogging")]
    public float cloggingDistance = 0.25f;
	/// <summary>
	/// Multiplier on every force while anything is clogged (see GetCloggingForceFactor).
	/// </summary>
	public float cloggingForceFactor = 0.5f;
	private Collider2D _cloggingCollider;
    private float _cloggingColliderSize;
	/// <summary>
	/// Either the clogged object's own ISuctionable or the renderer returned by OnSuctionStart;
	/// Tick calls Suction on it until the object deactivates.
	/// </summary>
	private ISuctionable _iSuctionable;
	private float _cloggingTime;
	private Vector3 _cloggingStartPosition;
	private Quaternion _cloggingStartRotation;

    [Header("Suctioning")]
    public AnimationCurve suctionInBulgeAnimationCurve;
    private float _suctionInBulgeAnimationTime;

	public float blowAreaStrength = 3000f;
    [Header("Blower")]
	private AreaEffector2D[] _blowAreaEffectors;
	private float _blowAreaDistanceFactor;
	public AnimationCurve blowOutAnimationCurve;
	private float _blowOutAnimationTime;

	public float shootOutStrength = 300f;
	public float recoilStrength = 300f;
	[Header("Shooting")]
	[MinMaxRange(0, 2)]
	public Vector2 shootFrequencyRange;
	/// <summary>
	/// Countdown to the next blow-out; OnDragStart sets it just below zero so the first shot starts
	/// on the first blow step, and each shot resets it randomly from shootFrequencyRange.
	/// </summary>
	private float _blowOutTimer = 0.5f;
	private float _blowAreaForceAngle = 90f;
	[Header("Rendering")]
	public KitchenVacuumHose vacuumHose;
	public KitchenVacuumSuctionRendering vaccumSuctionRenderer;
	/// <summary>
	/// The hose bulge currently owned by this hose; null when none is tracked.
	/// </summary>
	private KitchenVacuumHose.HosePoint _hosePoint;
	private bool _blowAreaActive;
	[Header("Particles")]
	public KitchenVacuumParticles vacuumParticles;
	private ContactFilter2D _vacuumContactFilter;
	private ContactFilter2D _blowContactFilter;
	private KitchenBigMonster _bigMonster;
	[NonSerialized]
	public Rigidbody2D _rigidbody;
	private SpringJoint2D _springJoint;

	[Header("Nozzle3DPivot")]
	public Transform nozzle3DPivot;
	private AnimatedVacuum _animatedVacuum;
	private StickyParticles _stickyParticles;

    private SASource _loop;
    /// <summary>
    /// Set when a blow drag starts with nodes stored, so a quick tap still keeps the hose running
    /// until one node is shot.
    /// </summary>
    private bool _isPendingToThrowNode;
    private bool _hasTouch;

    /// <summary>
    /// Starts far in the past so a comparison with Time.time sees no recent hit before the first
    /// collision.
    /// </summary>
    private float _lastHitTime = -100000;

    public float GetLastHitTime()
    {
        return _lastHitTime;
    }

	public float GetVacuumSpeedModifier()
	{
		return this.speedUpCurve.Evaluate(Mathf.Abs(_vacuumSpeed));
	}

	public float GetVacuumSpeed()
	{
		return _vacuumSpeed;
	}

	public bool IsVacuumOn()
	{
		return _isVacuumOn;
	}

	public bool IsClogged()
	{
		// Either field counts as clogged; both are set together by CloggObject, but a blow-out
		// sets only the collider briefly.
		return _cloggingCollider != null || _iSuctionable != null;
	}

	public int GetToyInstanceID()
	{
		return _toy.GetInstanceID();
	}

	public bool IsBlowAreaActive()
	{
		return _blowAreaActive;
	}

	public float GetBlowAreaForceAngle()
	{
		return _blowAreaForceAngle;
	}

	public float GetBlowAreaDistanceModifier()
	{
		return _blowAreaDistanceFactor;
	}

	private float GetCloggingForceFactor()
	{
		return this.IsClogged() ? this.cloggingForceFactor : 1f;
	}

	private float GetObjectsBetweenModifier(int numberOfObjectesBetween)
	{
		// Halves per obstacle: 0 gives 1, 1 gives 0.5, 3 gives 0.125.
		return Mathf.Pow(0.5f, numberOfObjectesBetween);
	}

	public override void Init()
	{
		base.Init();
		this.InitSubComponent<KitchenVacuumHose>(ref this.vacuumHose);
		this.InitSubComponent<KitchenVacuumSuctionRendering>(ref this.vaccumSuctionRenderer);
		this.InitSubComponent<KitchenVacuumParticles>(ref this.vacuumParticles);
		// Contact filters are built once here so the per-step overlap queries reuse them; this
		// must run before the first FixedTick.
		this._vacuumContactFilter = default(ContactFilter2D);
		this._vacuumContactFilter.SetLayerMask(this.vacuumMask);
		this._blowContactFilter = default(ContactFilter2D);
		this._blowContactFilter.SetLayerMask(this.blowCollisionMask);
	}


	public override void Setup()
	{
		base.Setup();
		this._rigidbody = base.GetComponent<Rigidbody2D>();
		this._springJoint = base.GetComponent<SpringJoint2D>();
		// The joint anchor is set from jointAnchour's position only here; later moves of
		// jointAnchour do not update it.
		this._springJoint.connectedAnchor = jointAnchour.position;
        _toy = GetComponent<KitchenToy>();
		// Kept kinematic until LateSetup releases it and places the initial pose.
		this._rigidbody.isKinematic = true;
		Kitchen kitchenRoom = RootBehaviour<Game>.Instance.kitchenRoom;
		this._bigMonster = kitchenRoom.bigMonster;
		this._stickyParticles = kitchenRoom.stickyParticles;
		this._blowAreaEffectors = kitchenRoom.blowAreaEffectors;
	}

	public override void LateSetup()
	{
		this._rigidbody.isKinematic = false;
		// A blow hose is nudged one unit right and down and tilted 45 degrees; a suction hose only
		// moves one unit down.
		float blowFactor = (vacuumDirection == VacuumStates.Blow) ? 1f : 0f;
		this._rigidbody.MovePosition(this._rigidbody.position + new Vector2(blowFactor, -1));
		this._rigidbody.rotation = blowFactor * 45f;
	}

	public override void Tick()
	{
		this.VacuumAudioTick();
		this.OrientMuzzle();
		// CloggObject sets _iSuctionable together with _cloggingCollider, so the collider is read
		// here without a null check.
		if (this._iSuctionable != null)
		{
			// Deactivation means the swallow has finished; the node is handed to the big monster
			// and a bulge is sent down the hose.
			if (!this._cloggingCollider.gameObject.activeSelf)
			{
				this._bigMonster.Add(this._cloggingCollider.GetComponent<KitchenNodeMonster>());
				// A bounds diagonal of 1 gives 0.75; 2 or more clamps to 1.
				float scaleTarget = Mathf.Lerp(0.5f, 1f, this._cloggingColliderSize / 2f);
				// Mass 10 gives 5; 20 or more clamps to 6.
				float velocity = Mathf.Lerp(4f, 6f, this._cloggingCollider.attachedRigidbody.mass / 20f);
				if (_hosePoint != null)
				{
					_hosePoint.velocity = velocity;
					_hosePoint.scaleTarget = scaleTarget;
					if (_hosePoint.targetIndex == 0)
						_hosePoint.InvertDirection();
					_hosePoint.FollowCurve(suctionInBulgeAnimationCurve);
					// Ownership of the bulge passes to the hose so UnCloggObject does not touch
					// it.
					_hosePoint = null;
				}
				PlaySuckingInSound(this._cloggingCollider);
				// Called with the default true, so an object that supplied its own ISuctionable
				// keeps its colliders and physics disabled.
				UnCloggObject();
			}
			else
			{
				this._iSuctionable.Suction(this.nozzleTip.position, this.nozzleTip.forward);
			}
		}
	}

	public override void FixedTick()
	{
		this.SetVacuumSpeed();
		// At zero speed no forces are applied, but a clogged object is still moved to the tip.
		if (Mathf.Abs(_vacuumSpeed) > 0f)
		{
			this.HandleVacuum();
		}
		this.MoveCloggedObject();
	}

	private void OrientMuzzle()
	{
		// Turns the body so its local up points at the anchor, letting the hose hang from it.
		Vector3 toAnchor = this.jointAnchour.position - base.transform.position;
		base.transform.rotation = Quaternion.FromToRotation(Vector3.up, toAnchor);
		Quaternion targetRotation = this.nozzle3DPivot.parent.rotation;
		float turnSpeed = 20f;
		if (_cloggingCollider != null)
		{
			Vector3 toClogged = this._cloggingCollider.transform.position - nozzle3DPivot.position;
			toClogged.z += 1;
			// While clogged, the 3D nozzle is blended 35% toward the swallowed object and turns
			// faster.
			targetRotation = Quaternion.Lerp(targetRotation, Quaternion.LookRotation(toClogged, Vector3.Cross(toClogged, Vector3.right)), 0.35f);
			turnSpeed = 30f;
		}
		// Frame-rate-dependent easing; at turnSpeed 20 and 60 fps each frame covers about a third
		// of the remaining angle.
		this.nozzle3DPivot.rotation = Quaternion.Lerp(nozzle3DPivot.rotation, targetRotation, Time.deltaTime * turnSpeed);
	}

	private void SetVacuumSpeed()
	{
		// Suck ramps toward +1 and Blow toward -1; None eases back to 0 from either side, clamped
		// so it never crosses zero.
		if (this._vacuumState == VacuumStates.Suck)
		{
			this._vacuumSpeed = Mathf.Clamp(this._vacuumSpeed + Time.deltaTime / this.speedUpTime, -1f, 1f);
		}
		else if (this._vacuumState == VacuumStates.Blow)
		{
			this._vacuumSpeed = Mathf.Clamp(this._vacuumSpeed - Time.deltaTime / this.speedUpTime, -1f, 1f);
		}
		else if (this._vacuumState == VacuumStates.None && this._vacuumSpeed > 0f)
		{
			this._vacuumSpeed = Mathf.Clamp(this._vacuumSpeed - Time.deltaTime / this.speedUpTime, 0f, 1f);
		}
		else if (this._vacuumState == VacuumStates.None && this._vacuumSpeed < 0f)
		{
			this._vacuumSpeed = Mathf.Clamp(this._vacuumSpeed + Time.deltaTime / this.speedUpTime, -1f, 0f);
		}
	}

	private void HandleVacuum()
	{
		if (_vacuumSpeed > 0f)
		{
			this.HandleSuction();
		}
		else if (_vacuumSpeed <= 0f)
		{
			this.HandleBlow();
		}
	}


	private void HandleSuction()
	{
		// The circle has radius half the range and is centred half the range ahead, so it spans
		// from the tip to vacuumDistance ahead; with 4 that is centre 2 ahead, radius 2.
		float halfRange = vacuumDistance / 2;
		Vector3 position = this.nozzleTip.position;
		Vector3 forward = nozzleTip.forward;
		Vector3 pointVector = position + forward * halfRange;
		this._stickyParticles.AttractParticles(position + forward, nozzleTip, halfRange * 2);
		int count = Physics2D.OverlapCircle(pointVector, halfRange, _vacuumContactFilter, _vacuumColliders);
		for (int i = 0; i < count; i++)
		{
			Collider2D nearbyCollider = this._vacuumColliders[i];
			IKitchenVacuumable vacuumable = nearbyCollider.GetComponent<IKitchenVacuumable>();
			// Skips this object, the ignored collider and vacuumables that currently refuse
			// suction.
			if (nearbyCollider != null && nearbyCollider.gameObject == base.gameObject 
                || (nearbyCollider == this.ignoredCollider || (vacuumable != null && !vacuumable.Vacuumable())))
			{
				continue;
			}
			Rigidbody2D attachedRigidbody = nearbyCollider.attachedRigidbody;
			Vector3 colliderPosition = nearbyCollider.transform.position;
			Vector2 pointNormalized = (position - colliderPosition).normalized;
			float distance = Vector2.Distance(position, colliderPosition) - nearbyCollider.bounds.extents.magnitude;
			float angle = Vector2.Angle(pointNormalized, -forward);
			// Collider2D.Raycast casts from the body toward the nozzle and counts vacuumMask hits
			// in between; each halves the force.
			int obstacleCount = nearbyCollider.Raycast(pointNormalized, this._hits, distance, this.vacuumMask.value);
			// Example: 3000 force, one obstacle (0.5), full speed, not clogged and both curves at
			// 1 gives 1500.
			float forceAmount = this.vacuumForce * GetObjectsBetweenModifier(obstacleCount) * this.GetVacuumSpeedModifier() * GetCloggingForceFactor() * this.vacuumForceDistanceDecrease.Evaluate(distance) * vacuumForceAngleDecrease.Evaluate(angle);
            
			if (attachedRigidbody != null)
			{

					// Swallowing needs the hose held, the gap under cloggingDistance and nothing
					// already clogged, so only one object is held at a time.
					if (this.IsVacuumOn() && distance < this.cloggingDistance && !this.IsClogged())
					{
						this.CloggObject(nearbyCollider);
					}
					else
					{
						// Applied at the nozzle position rather than the body's centre, so
						// off-centre bodies also receive torque.
						attachedRigidbody.AddForceAtPosition(pointNormalized * forceAmount, position);
					}
			}
		}
	}

	private void HandleBlow()
	{
		// Unlike suction, the circle has radius equal to the full range and is centred a full
		// range ahead, reaching twice the range.
		float range = vacuumDistance;
		Vector3 position = this.nozzleTip.position;
		Vector3 forward = nozzleTip.forward;
		Vector3 pointVector = position + forward * range;
		this._stickyParticles.WobbleParticles(position, range);
		this._blowAreaActive = (this.GetVacuumSpeedModifier() > 0.01f);
		// Weakens the room's blow areas with nozzle height: y 0 gives 1, y 3 gives 0.5, y 6 or
		// above gives 0.
		this._blowAreaDistanceFactor = 1f - Mathf.Clamp01(position.y / 6f);
		// 57.29578 converts radians to degrees; the result is halved and subtracted from 90.
		this._blowAreaForceAngle = 90f - Vector2Extensions.AngleDir(Vector2.down, forward) * 57.29578f * 0.5f;
		for (int i = 0; i < this._blowAreaEffectors.Length; i++)
		{
			AreaEffector2D blowAreaEffector = this._blowAreaEffectors[i];
			blowAreaEffector.forceVariation = Mathf.Lerp(0f, this.blowAreaStrength, this.GetVacuumSpeedModifier()) * this.GetCloggingForceFactor() * this._blowAreaDistanceFactor;
			blowAreaEffector.gameObject.SetActive(_blowAreaActive);
		}
		Vector3 blowTarget;
		bool hitDetected = false;
		// The blow target is the first blowCollisionMask hit within range, otherwise the point at
		// full range.
		RaycastHit2D rayCastHit = Physics2D.Raycast(position, forward, vacuumDistance, blowCollisionMask.value);
		if (rayCastHit.collider != null)
		{
			blowTarget = rayCastHit.point;
			hitDetected = true;
		}
		else
		{
			blowTarget = position + forward * vacuumDistance;
		}
		int count = Physics2D.OverlapCircle(pointVector, range, this._vacuumContactFilter, this._vacuumColliders);
		for (int j = 0; j < count; j++)
		{
			Collider2D nearbyCollider = this._vacuumColliders[j];
			if (nearbyCollider != null && nearbyCollider.gameObject == base.gameObject || nearbyCollider == this.ignoredCollider)
			{
				continue;
			}
			Rigidbody2D attachedRigidbody = nearbyCollider.attachedRigidbody;
			if (attachedRigidbody != null)
			{
				Vector3 colliderPosition = nearbyCollider.transform.position;
				Vector2 toNozzle = (position - colliderPosition).normalized;
				var oppositeDirection = -toNozzle;
				float distance = Vector2.Distance(position, colliderPosition) - nearbyCollider.bounds.extents.magnitude;
				Vector3 fromTarget = colliderPosition - blowTarget;
				float distanceAngle = Vector2.Angle(fromTarget, forward);
				// Bodies beyond the target, or any body when a wall was hit, are pushed away from
				// the target; the rest are pushed straight away from the nozzle.
				if (hitDetected || distanceAngle < 90)
                {
					Vector2 pushDirection = fromTarget.normalized;
					int obstacleCount = nearbyCollider.Raycast(-pushDirection, this._hits, fromTarget.magnitude, blowCollisionMask.value);
					// The distance curve is sampled at 1 minus the distance to the target, so a
					// body 0.25 away samples 0.75.
					float forceAmount = this.vacuumForce * GetObjectsBetweenModifier(obstacleCount) * GetVacuumSpeedModifier() * GetCloggingForceFactor() * vacuumForceDistanceDecrease.Evaluate(1 - fromTarget.magnitude);
					attachedRigidbody.AddForceAtPosition(pushDirection * forceAmount, blowTarget);
					Debug.DrawRay(colliderPosition, pushDirection * forceAmount / this.vacuumForce, Color.red);
				}
				else
				{
					float angle = Vector3.Angle(toNozzle, -forward);
					int obstacleCount = nearbyCollider.Raycast(toNozzle, this._hits, distance, this.blowCollisionMask.value);
					float forceAmount = this.vacuumForce * GetObjectsBetweenModifier(obstacleCount) * this.GetVacuumSpeedModifier() * GetCloggingForceFactor() * vacuumForceDistanceDecrease.Evaluate(distance) * vacuumForceAngleDecrease.Evaluate(angle);
					attachedRigidbody.AddForceAtPosition(oppositeDirection * forceAmount, position);
					Debug.DrawRay(colliderPosition, oppositeDirection, Color.blue);
				}
			}
		}
		// Blow-outs run only while Blow is active, not while the speed ramps down after release.
		if (_vacuumState == VacuumStates.Blow)
		{
			if (_blowOutTimer > 0)
			{
				_blowOutTimer -= Time.deltaTime;
			}
			if (_blowOutTimer < 0)
			{
				// A new bulge starts only when the big monster has nodes; it then follows
				// blowOutAnimationCurve until the curve's duration has passed.
				if (_hosePoint == null)
				{
					if (_bigMonster.HasNodes())
					{
						_hosePoint = vacuumHose.AddPoint(0.8f, 0, false);
						_blowOutAnimationTime = 0;
					}
				}
				else
				{
					_blowOutAnimationTime += Time.deltaTime;
					_hosePoint.SetTime(blowOutAnimationCurve.Evaluate(_blowOutAnimationTime));
					if (_blowOutAnimationTime > blowOutAnimationCurve.Duration())
					{
						_hosePoint.velocity = 10;
						_hosePoint.scaleTarget = 0;
						_hosePoint = null;
						KitchenNodeMonster storedNode = _bigMonster.Get();
						if (storedNode != null)
						{
							// The node is placed ahead of the tip by 1.2 times its extent radius
							// so it clears the nozzle.
							Vector3 spawnPosition = this.nozzleTip.position + this.nozzleTip.forward * storedNode._collider.bounds.extents.magnitude * 1.2f;
							storedNode.ResetAtPosition(spawnPosition, false);
							storedNode.EnablePhysics();
							// Briefly set as the clogging collider so UnCloggObject shoots it out
							// with an impulse and, while held, applies recoil to the hose.
							_cloggingCollider = storedNode._collider;
							this._cloggingTime = 0f;
							PlayBlowingInSound(_cloggingCollider);
							UnCloggObject();
							_blowOutTimer = Vector2Extensions.Random(shootFrequencyRange);
							// After the first shot of a tap, a lifted finger ends the drag here;
							// the pending flag is cleared first, so OnDragEnd skips the branch
							// that reads its null dragger.
							if (_isPendingToThrowNode)
							{
								_isPendingToThrowNode = false;
								if (!_hasTouch)
								{
									OnDragEnd(Vector3.zero, null);
								}
							}
						}
					}
				}
			}
		}
	}

	private void CloggObject(Collider2D cloggedCollider)
	{
        // The bounds diagonal drives the bulge scale here and in Tick.
        _cloggingColliderSize = cloggedCollider.bounds.size.magnitude;
		float scaleTarget = Mathf.Lerp(0.5f, 1f, _cloggingColliderSize / 2f);
		// An existing bulge is reused and frozen rather than adding a second one.
		if (_hosePoint == null)
		{
			_hosePoint = vacuumHose.AddPoint(scaleTarget, 0, true);
		}
		else
		{
			_hosePoint.scaleTarget = scaleTarget;
			_hosePoint.velocity = 0;
		}
		this._cloggingCollider = cloggedCollider;
		KitchenToy toy = this._cloggingCollider.gameObject.GetComponent<KitchenToy>();
		if (toy != null)
		{
			toy.EnableColliders(false);
		}
		else
		{
			cloggedCollider.enabled = false;
		}
		// Physics is switched off so MoveCloggedObject can drive the transform directly.
		this._cloggingCollider.attachedRigidbody.isKinematic = true;
		this._cloggingCollider.attachedRigidbody.simulated = false;
		this._cloggingTime = 0f;
		this._cloggingStartPosition = cloggedCollider.transform.position;
		this._cloggingStartRotation = cloggedCollider.transform.rotation;
		GameObject cloggedObject = cloggedCollider.gameObject;
		// The object's own ISuctionable is preferred; otherwise the renderer supplies one.
		this._iSuctionable = cloggedObject.GetComponent<ISuctionable>();
		if (this._iSuctionable == null)
		{
			this._iSuctionable = this.vaccumSuctionRenderer.OnSuctionStart(cloggedObject);
		}
	}

	private void UnCloggObject(bool hasSuctionedObject = true)
	{
		if (this._cloggingCollider != null)
		{
			Vector3 position = this._cloggingCollider.transform.position;
			// The object is flattened back to z 0 before any release.
			position.z = -0f;
			this._cloggingCollider.transform.position = position;
			// Colliders and physics are restored only when the renderer handled suction or the
			// release is a cancel from OnDragEnd.
			if (this._iSuctionable == this.vaccumSuctionRenderer || !hasSuctionedObject)
			{
				this.vaccumSuctionRenderer.OnSuctionEnd();
				KitchenToy toy = this._cloggingCollider.gameObject.GetComponent<KitchenToy>();
				if (toy != null)
				{
					toy.EnableColliders(true);
				}
				else
				{
					this._cloggingCollider.enabled = true;
				}
				this._cloggingCollider.attachedRigidbody.isKinematic = false;
				this._cloggingCollider.attachedRigidbody.simulated = true;
			}
			// Only a body with an enabled collider is shot out; the recoil applies only while the
			// hose is held.
			if (this._cloggingCollider.enabled)
			{
				Vector3 releasePosition = this._cloggingCollider.transform.position;
				releasePosition.z = 0f;
				this._cloggingCollider.transform.position = releasePosition;
				this._cloggingCollider.attachedRigidbody.AddForce(nozzleTip.forward * this.shootOutStrength, ForceMode2D.Impulse);
				if (_isVacuumOn)
				{
					_rigidbody.AddForce(-nozzleTip.forward * recoilStrength, ForceMode2D.Impulse);
                    AudioManager.PlayEffect(AudioHub.kitchen.birthHoseShootOut[0]);
				}
			}
			this._cloggingCollider = null;
			this._iSuctionable = null;
		}

		// On cancel the bulge shrinks to zero and reverses its direction.
		if (!hasSuctionedObject && _hosePoint != null)
		{
			_hosePoint.velocity = 4;
			_hosePoint.scaleTarget = 0;
			_hosePoint.InvertDirection();
		}

		// The bulge reference is always dropped, whether or not anything was clogged.
		_hosePoint = null;
	}

	private void MoveCloggedObject()
	{
		if (this._cloggingCollider != null)
		{
			this._cloggingTime += Time.deltaTime;
			// The slide lasts 0.2 s: at 0.1 s the object is halfway, after that it snaps to the
			// tip each step.
			float slideProgress = this._cloggingTime / 0.2f;
			Vector3 position = this.nozzleTip.position;
			this._cloggingCollider.transform.position = ((slideProgress >= 1f) ? position : Vector3.Lerp(this._cloggingStartPosition, position, slideProgress));
			Quaternion tipRotation = Quaternion.LookRotation(this.nozzleTip.up, this.nozzleTip.forward);
			this._cloggingCollider.transform.rotation = ((slideProgress >= 1f) ? tipRotation : Quaternion.Lerp(this._cloggingStartRotation, tipRotation, slideProgress));
		}
	}

    /// <summary>
    /// LimitDraggerPosition shifts the drag point 0.1 along the nozzle's forward direction.
    /// </summary>
    private const float _nozzleFingerOffset = 0.1f;

    public void OnDragStart(Vector3 dragPosition, ObjectDragger objectDragger)
	{
        _hasTouch = true;
		this._isVacuumOn = true;
		this._vacuumState = this.vacuumDirection;

        if (_vacuumState == VacuumStates.Blow)
        {
            // A pending throw is set only when the big monster has stored nodes.
            _isPendingToThrowNode = _bigMonster.nodes.Count > 0;
        }

		objectDragger.defaultTouchOffset.y = 0;
		// Just below zero, so the first Blow step starts a blow-out at once.
		this._blowOutTimer = -0.1f;
		_toy.DisconnectFromJoints();
        if (_vacuumState == VacuumStates.Suck)
        {
            Tracking.CatchTouches(Tracking.FeatureTouches.Vaccuum);
            AudioManager.PlayEffect(AudioHub.kitchen.vacuumHoseGrab);
        }
        if (_vacuumState == VacuumStates.Blow)
        {
            Tracking.CatchTouches(Tracking.FeatureTouches.Blower);
            AudioManager.PlayEffect(AudioHub.kitchen.birtHoseGrab);
        }
	}

	public void OnDragUpdate(Vector3 dragPosition, ObjectDragger objectDragger)
	{
	}

	public void OnDragEnd(Vector3 dragPosition, ObjectDragger objectDragger)
	{
        _hasTouch = false;

        if (_isPendingToThrowNode)
        {
            // A tapped blow drag keeps running until HandleBlow shoots a node and ends the drag
            // itself.
            if (objectDragger.GetTouch().Tapped)
            {
                return;
            }
            _isPendingToThrowNode = false;
        }

        if (!_isPendingToThrowNode)
        {
            if (_vacuumState == VacuumStates.Suck)
            {
                AudioManager.PlayEffect(AudioHub.kitchen.vacuumHoseRelease);
            }
            if (_vacuumState == VacuumStates.Blow)
            {
                AudioManager.PlayEffect(AudioHub.kitchen.birthHoseRelease);
            }
            _isVacuumOn = false;
            _vacuumState = VacuumStates.None;
            // Passing false releases any clogged object with physics restored and retracts the
            // bulge.
            this.UnCloggObject(false);
        }
	}

	public Vector3 LimitDraggerPosition(Vector3 dragPosition)
	{
		return dragPosition + this.nozzleTip.forward * KitchenVacuum._nozzleFingerOffset;
	}

	public bool IsInterestedInTouch(STTouch touch)
	{
		CameraTargetController cameraTargetController = RootBehaviour<Game>.Instance.kitchenRoom.cameraController as CameraTargetController;
		// Touches are accepted only while the kitchen camera is at target index 0.
		return cameraTargetController.GetCurrentTargetIndex() == 0;
	}

	private void VacuumAudioTick()
	{
		if (this.IsVacuumOn())
		{
			if (this.vacuumDirection == VacuumStates.Suck)
			{
				// The sucking loop plays at half volume while clogged; the blow loop follows the
				// blow-out curve at the current animation time.
				float volumeModifier = this.IsClogged() ? 0.5f : 1f;
				this._loop = AudioManager.PlayLoop(AudioHub.kitchen.vacuumHoseSuckingLoop, this._loop, 0f, this.GetVacuumSpeedModifier() * volumeModifier);
                return;
			}
			else if (this.vacuumDirection == VacuumStates.Blow)
			{
                float volumeModifier = blowOutAnimationCurve.Evaluate(_blowOutAnimationTime);
				this._loop = AudioManager.PlayLoop(AudioHub.kitchen.birthHoseBlowLoop, this._loop, 0f, this.GetVacuumSpeedModifier() * volumeModifier);
                return;
			}
		}
	}

	private void PlaySuckingInSound(Collider2D cloggingCollider)
	{
		// Light maps to 0, Sphere to 1, Heavy to 2; other shapes or a missing node use 0.
		int soundIndex = 0;
		KitchenNodeMonster node = cloggingCollider.GetComponent<KitchenNodeMonster>();
		if (node != null)
		{
			if (node.nodeShape == NodeShapeEnum.Light)
			{
				soundIndex = 0;
			}
			else
			{
				if (node.nodeShape == NodeShapeEnum.Sphere)
				{
					soundIndex = 1;
				}
				else
				{
					if (node.nodeShape == NodeShapeEnum.Heavy)
					{
						soundIndex = 2;
					}
				}
			}
		}
        AudioManager.PlayEffect(AudioHub.kitchen.vacuumHoseAbsorb[soundIndex]);
	}

	private void PlayBlowingInSound(Collider2D cloggingCollider)
	{
		// Uses the same shape mapping as the sucking sound and also reports the blob type to
		// Achievements.
		int soundIndex = 0;
		KitchenNodeMonster node = cloggingCollider.GetComponent<KitchenNodeMonster>();
		if (node != null)
		{
			if (node.nodeShape == NodeShapeEnum.Light)
			{
                soundIndex = 0;
                Achievements.CheckBlobUsage(Achievements.BlobType.R, false, true);
			}
			else
			{
				if (node.nodeShape == NodeShapeEnum.Sphere)
				{
                    soundIndex = 1;
                    Achievements.CheckBlobUsage(Achievements.BlobType.M, false, true);
				}
				else
				{
					if (node.nodeShape == NodeShapeEnum.Heavy)
					{
                        soundIndex = 2;
                        Achievements.CheckBlobUsage(Achievements.BlobType.L, false, true);
					}
				}
			}
		}
        AudioManager.PlayEffect(AudioHub.kitchen.birthHoseShootOut[soundIndex]);
	}

    public void OnCollisionEnter2D (Collision2D collision)
    {
        // Records the time of any collision for GetLastHitTime.
        _lastHitTime = Time.time;
    }

}
