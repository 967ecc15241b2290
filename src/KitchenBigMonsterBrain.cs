/*
 * Drives the big kitchen monster's body as a chain of spring-like segments that ease toward a rest
 * pose carried by their parents, while the main pivot is pushed by the hold points' middle point
 * and by touches. Setup captures each segment's rest pose and pairs its first child with a
 * same-named transform in the animation rig. Tick then moves the main pivot, advances every
 * segment and layers the rig's motion on top. OnTouchStart and OnTouchEnd set the touch push
 * target and pick poke and release sounds through shared flags and a timer.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class KitchenBigMonsterBrain : KitchenBigMonsterSubComponent {

	// Config
	[Header("Config")]
	public Segment[] segments;


	// Properties
	List<AnimatedTransform> _animatedTransforms;

	// Animation
	[Header("Animation")]
	public AnimationCurve offsetDampingCurve;
    public AnimationCurve touchOffsetDampingCurve;

	// Calculations
	Transform _mainPivot;
	Vector3 _originalPosition;
	Vector3 _originalLocalPosition;
	/// <summary>
	/// Middle of the hold points at Setup; later offsets are measured from here.
	/// </summary>
	Vector3 _originalOffset;

	/// <summary>
	/// Current touch push, eased toward _touchOffsetTarget in Tick and added to the main pivot
	/// position.
	/// </summary>
	Vector3 _touchOffset;

	Vector3 _touchOffsetTarget;

	/// <summary>
	/// Seconds since the last poke sound; reset whenever one plays, and used as a 0.3 s throttle.
	/// </summary>
	float timer;

	bool bodyPokeHasPlayed = false;
	bool eyesPokehasplayed = false;
	/// <summary>
	/// Set by the first eye poke sound so later eye pokes skip the throttle until a release clears
	/// it.
	/// </summary>
	bool multiplEyesWerePoked = false;

	/// <summary>
	/// Needs monster.animator and monster.holdPoints ready and at least one segment, since
	/// segments[0] is read below.
	/// </summary>
	public override void Setup () {
		_animatedTransforms = new List<AnimatedTransform>();
		Transform animationRoot = monster.animator.mainAnimation.transform;

		for (int i = 0; i < segments.Length; i++) {
			Segment segment = segments[i];
			segment.position = segment.pivot.position;
			segment.rotation = segment.pivot.rotation;
			segment.prevPosition = segment.position;
			segment.originalPosition = segment.position;
			segment.originalRotation = segment.rotation;
			// Rest pose kept relative to the parent so Tick can rebuild it in world space after
			// the parent moves.
			segment.originalLocalPosition = segment.parent.InverseTransformPoint(segment.position);
			segment.targetRotation = segment.pivot.rotation;
			segment.originalLocalRotation = Quaternion.Inverse(segment.parent.rotation) * segment.rotation;
			// A point one unit ahead of the pivot; Tick aims the segment at a smoothed copy of
			// this point.
			segment.originalLocalRotPosition = segment.pivot.position + segment.pivot.forward;

			// GetChild(0) requires the pivot to have a child; that child is paired by name with a
			// transform anywhere under the animation root.
			Transform pivotRootProcedural = segment.pivot.GetChild(0);
			if (pivotRootProcedural != null) {
				Transform pivotRootAnimated = animationRoot.FindRecursively(pivotRootProcedural.name);
				if (pivotRootAnimated != null) {
					segment.animatedTransform = new AnimatedTransform(){
						proceduralTransform = pivotRootProcedural, 
						animatedTransform = pivotRootAnimated, 
						originalPosition = pivotRootAnimated.position,
						originalRotation = pivotRootAnimated.rotation,
						originalLocalPosition = pivotRootProcedural.localPosition
					};
					_animatedTransforms.Add(segment.animatedTransform);

					List<AnimatedTransform> animatedChildren = new List<AnimatedTransform>();
					// Children are paired by index, so the procedural root needs at least as many
					// children as the animated one, in the same order.
					for (int j = 0; j < pivotRootAnimated.childCount; j++) {
						Transform childProc = pivotRootProcedural.GetChild(j);
						Transform childAnim = pivotRootAnimated.GetChild(j);
						animatedChildren.Add(new AnimatedTransform(){
							proceduralTransform = childProc, 
							animatedTransform = childAnim, 
							originalPosition = childAnim.position,
							originalRotation = childAnim.rotation,
							originalLocalPosition = childProc.localPosition
						});
					}
					segment.animatedChildrenTransforms = animatedChildren;
				}
			}
		}

		// The first segment's parent is the transform Tick moves with hold points and touches.
		_mainPivot = segments[0].parent;

		_originalPosition = _mainPivot.position;
		_originalOffset = monster.holdPoints.GetMiddlePoint();
		// Holds the pivot's position relative to the hold points' middle point.
		_originalLocalPosition = _originalPosition - _originalOffset;
	}

	public override void Tick () {
		Vector3 middlePoint = monster.holdPoints.GetMiddlePoint();
		// Soft-clamped so sideways travel stays near -1..1 and vertical near -5..0.25; z passes
		// through unchanged.
		Vector3 holdPosOffset = middlePoint - _originalOffset;
		holdPosOffset = new Vector3(
			Utils.SoftClampPositional(holdPosOffset.x, new Vector2(-1f, 1f), 0.5f),
			Utils.SoftClampPositional(holdPosOffset.y, new Vector2(-5f, 0.25f), 0.5f),
			holdPosOffset.z
		);
		Vector3 originalMiddlePos = _originalOffset + holdPosOffset;

		Vector3 showingMiddlePos = originalMiddlePos + _originalLocalPosition;
		// The sums cancel, so this equals the clamped holdPosOffset; only its length is then
		// remapped by offsetDampingCurve along the same direction.
		Vector3 diffMiddlePos = showingMiddlePos - _originalPosition;

		Vector3 newMainPivotPosition = _touchOffset + _originalPosition + (diffMiddlePos.normalized * offsetDampingCurve.Evaluate(diffMiddlePos.magnitude));
		// Z stays locked to the rest depth so the body moves only in the screen plane.
		newMainPivotPosition.z = _originalPosition.z;
		_mainPivot.position = newMainPivotPosition;

		timer += Time.deltaTime;

		// Caps the step at 1/15 s so a frame hitch cannot overshoot; for example dt * 10 never
		// exceeds about 0.67.
		float dt = Mathf.Min(1f / 15f, Time.deltaTime);

		// Update touch offset
		_touchOffset = Vector3.Lerp(_touchOffset, _touchOffsetTarget, dt * 10f);

		for (int i = 0; i < segments.Length; i++) {
			Segment segment = segments[i];

			Quaternion parentRot = segment.parent.rotation;
			// Rest rotation and position are rebuilt from the parent's current transform each
			// frame, so segments trail a moving parent.
			Quaternion targetOrigLocalRot = parentRot * segment.originalLocalRotation;
			Vector3 targetOriginalLocalPos = segment.parent.TransformPoint(segment.originalLocalPosition);
			Vector3 forward = targetOrigLocalRot * Vector3.forward;
			// The aim point eases at lerpRotationSpeed, which gives the rotation its lag before
			// the fixed 10/s rotation easing.
			segment.originalLocalRotPosition = Vector3.Lerp(segment.originalLocalRotPosition, targetOriginalLocalPos + forward, dt * segment.lerpRotationSpeed);
			Vector3 dir = segment.originalLocalRotPosition - segment.position;
			Quaternion targetRotation = Quaternion.LookRotation(dir, Vector3.up);

			Quaternion lerpedRotation = Quaternion.Lerp(segment.rotation, targetRotation, dt * 10f);

			Vector3 newPos = Vector3.Lerp(segment.position, targetOriginalLocalPos, dt * segment.lerpSpeed);
			// Default -1 disables the leash; a positive value keeps the segment within that many
			// units of its rest position.
			if (segment.maxDistanceFromParent > 0f) {
				Vector3 diff = newPos - targetOriginalLocalPos;
				diff = Vector3.ClampMagnitude(diff, segment.maxDistanceFromParent);
				newPos = diff + targetOriginalLocalPos;
			}

			// prevPosition is written here but not read in this class.
			segment.prevPosition = segment.position;
			segment.position = newPos;

			// Lerp clamps its factor to 1, so rotations within the limit are unchanged; with limit
			// 20 and angle 40 the factor is 0.5, pulling the rotation about halfway back toward
			// rest. With angle 0 the division gives infinity, which also clamps to 1.
			if (segment.maxAngleFromParent > 0f) {
				var angle = Quaternion.Angle(targetOrigLocalRot, lerpedRotation);
				lerpedRotation = Quaternion.Lerp(targetOrigLocalRot, lerpedRotation, segment.maxAngleFromParent / angle);
			}
			segment.rotation = lerpedRotation;

			Vector3 animatedOffset = Vector3.zero;
			if (segment.animatedTransform != null) {
				// The rig's drift from its Setup position, with z removed, is applied only to the
				// pivot, so segment.position stays pure spring state.
				animatedOffset = segment.animatedTransform.animatedTransform.position - segment.animatedTransform.originalPosition;
				animatedOffset.z = 0;
			}

			// extraOffset is not set in this class; it is added every frame on top of the
			// animation offset.
			Vector3 totalOffset = animatedOffset + segment.extraOffset;
			segment.pivot.SetPositionAndRotation(segment.position + totalOffset, segment.rotation);

			if (segment.animatedTransform != null) {
				segment.animatedTransform.proceduralTransform.localScale = segment.animatedTransform.animatedTransform.localScale;
			}

			if (segment.animatedChildrenTransforms != null) {
				// Children copy the rig's local pose directly, apart from z.
				for (int j = 0; j < segment.animatedChildrenTransforms.Count; j++) {
					AnimatedTransform at = segment.animatedChildrenTransforms[j];
					Vector3 localPos = at.animatedTransform.localPosition;
					localPos.z = at.originalLocalPosition.z; // keep these at their original z
					at.proceduralTransform.localPosition = localPos;
					at.proceduralTransform.localRotation = at.animatedTransform.localRotation;
					at.proceduralTransform.localScale = at.animatedTransform.localScale;
				}
			}
		}
	}

	[System.Serializable]
	public class Segment {
		public Transform pivot;
		public Transform parent;

		[System.NonSerialized]
		public Quaternion targetRotation;

		[System.NonSerialized]
		public Vector3 originalLocalPosition;

		[System.NonSerialized]
		public Vector3 originalLocalRotPosition;

		[System.NonSerialized]
		public Quaternion originalLocalRotation;

		[System.NonSerialized]
		public Vector3 position;

		[System.NonSerialized]
		public Quaternion rotation;

		[System.NonSerialized]
		public Vector3 prevPosition;

		[System.NonSerialized]
		public Vector3 originalPosition;

		[System.NonSerialized]
		public Quaternion originalRotation;

		[System.NonSerialized]
		public AnimatedTransform animatedTransform;

		[System.NonSerialized]
		public List<AnimatedTransform> animatedChildrenTransforms;

		[System.NonSerialized]
		public Vector3 extraOffset;

		[System.NonSerialized]
		public Quaternion extraRotation;

		public float lerpSpeed = 10f;
		public float lerpRotationSpeed = 2f;
		public float maxDistanceFromParent = -1f;
		public float maxAngleFromParent = -1f;
	}

	/// <summary>
	/// Pairs a procedurally moved transform with its animated counterpart and stores the
	/// counterpart's starting pose.
	/// </summary>
	public class AnimatedTransform {
		public Transform proceduralTransform;
		public Transform animatedTransform;
		public Vector3 originalPosition;
		public Quaternion originalRotation;
		public Vector3 originalLocalPosition;
	}

    public override void OnTouchStart(STTouch touch)
    {
        // find where towards the touch is in relation to the monster
        Ray ray = touch.ToRay();
        // The touch ray is intersected with a plane facing the camera axis through the monster.
        Plane monsterPlane = new Plane(Vector3.forward, trans.position);
        float dist;
        monsterPlane.Raycast(ray, out dist);
        Vector3 pt = ray.GetPoint(dist);
        Vector3 difference = pt - _originalPosition;

        // The offsetDampingCurve maps touch distance to the maximum push; if a touch 2 units away
        // evaluates to 0.3, the target is 0.3 units toward the touch.
        _touchOffsetTarget = Vector3.ClampMagnitude(difference, touchOffsetDampingCurve.Evaluate(difference.magnitude));

        // The contextual poke audio is only for body pokes
        if (timer > 0.3f && !monster.eyes.IsAnyEyePoked() && !monster.eyes.IsInterestedInTouch(touch))
        {
            AudioManager.PlayEffect(AudioHub.kitchen.bigMonsterPoke);
            bodyPokeHasPlayed = true;
            timer = 0;
        }
        else if (multiplEyesWerePoked || timer > 0.3f)
        {
            AudioManager.PlayEffect(AudioHub.kitchen.bigMonsterEyesPoke);
            eyesPokehasplayed = true;
            multiplEyesWerePoked = true;
            timer = 0;
        }

        // Each poked eye is reported separately, whichever sound played.
        if(monster.eyes.IsLeftEyePoked())
        {
            Tracking.CatchTouches(Tracking.FeatureTouches.BlobLeftEye);
            Achievements.CheckBlobUsage(Achievements.BlobType.L, true);
        }

        if (monster.eyes.IsRightEyePoked())
        {
            Tracking.CatchTouches(Tracking.FeatureTouches.BlobRightEye);
            Achievements.CheckBlobUsage(Achievements.BlobType.R, true);
        }

        if (monster.eyes.IsMiddleEyePoked())
        {
            Tracking.CatchTouches(Tracking.FeatureTouches.BlobMiddleEye);
            Achievements.CheckBlobUsage(Achievements.BlobType.M, true);
        }
    }

    public override void OnTouchEnd(STTouch touch)
    {
        _touchOffsetTarget = Vector3.zero;
        
        // The body release is checked first. For eyes, a set multiplEyesWerePoked is cleared
        // first, and eyesPokehasplayed is cleared on a later release.
        if (bodyPokeHasPlayed)
        {
            AudioManager.PlayEffect(AudioHub.kitchen.bigMonsterRelease);
            bodyPokeHasPlayed = false;
        }
        else if (eyesPokehasplayed)
        {
            AudioManager.PlayEffect(AudioHub.kitchen.bigMonsterEyesRelease);
            if(!multiplEyesWerePoked)
            {
                eyesPokehasplayed = false;
            }
            else
            {
                multiplEyesWerePoked = false;
                eyesPokehasplayed = true;
            }
        }
    }

    /// <summary>
    /// Linear search by pivot reference; returns null when no segment uses that transform.
    /// </summary>
    public Segment GetSegment(Transform pivotTransform) {
	    for (int i = 0; i < segments.Length; i++) {
	        Segment segment = segments[i];
	        if (segment.pivot == pivotTransform) return segment;
	    }
	    return null;
	}
}
