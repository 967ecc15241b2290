/*
 * Lets a drag pull the top of the head open. The vertical pull, summed in world space, moves
 * several bone controllers, and passing distanceToDislocate opens the head, releases the stitches
 * and lets the brain spin instrument take touches. Each late frame sets bone targets, then
 * advances every StitchJoints, which lerps a chain end between a root bone and a target by a
 * release timer. Lifting the touch closes the head, while a tap plays a short tapCurve bounce.
 */
using UnityEngine;
using System;

public class InteractionInstrumentTopHead : InteractionInstrument {

	public AnimationCurve brainOverallScaleOnY;
	
	Vector3 _touchStartWorldPos;
	Vector3 _previousTouchWorldPos;
	Vector3 _initLocalPosition;
	Vector3 _touchRepositioning;
	Vector3 _touchRepositioningWorld;


	bool _dislocated;
	float _scalpDislocationOffset;

	bool _stitchesReleased;

	[Header("Axis Constraints")]
	public bool applyAxisConstraints;
	public Vector3 axisConstraintMin;
	public Vector3 axisConstraintMax;

	[Header("Movement")]
	public float repositionAmount = 1f;
	public float horizontalMoveMultiplier = 0.5f;
	public float repositionClamp = 1f;
	public float distanceToDislocate = 0.6f;

	[Header("Tap Behaviour")]
	public Vector3 tapMoveDirection = Vector3.up;
	public float stitchesReleaseSpeed = 10f;
	public float brainStringsReleaseSpeed = 6f;

	/// <summary>
	/// A value of -1 means no tap bounce is running. OnTap sets it to 1 and FrameLateUpdate counts
	/// down at 4 per second, so a bounce lasts about a quarter second; several branches wait for
	/// the value to be negative.
	/// </summary>
	float _moveOnTapTime = -1f;

	[Header("Connected Bones")]
	public MoveBone knotBase;
	public MoveBone forehead;
	public MoveBone scalp;
	public MoveBone brain;
	public InteractionInstrumentSpin brainInstrument;
	public AnimationCurve foreheadStretchSquash;
	public AnimationCurve tapCurve;

	[Header("Stitches")]
	public Transform stitchTargetTransformParent;
	public Transform searchStitchesTransform;
	public StitchJoints[] stitches;

	[Header("Brain Strings")]
	public Transform brainStringTargetTransformParent;
	public Transform searchBrainStringTransform;
	ParticleSystem _brainMukusParticles;
	public StitchJoints[] brainStrings;
	bool _brainStringsAreReleased;

	[Header("Custom Animations")]
	public AnimationClip snapBackAnimation;

	[Header("Eyes")]
	public IntereactionInstrumentEye[] eyes;


	public override void Initialize ()
	{
		base.Initialize ();

		_initLocalPosition = transformRef.localPosition;
		_brainMukusParticles = RootBehaviour<Game>.Instance.basement.brainMukusParticles;
		// References must be resolved before the loops below, because StitchJoints.Initialize
		// reads stitchEnd.position.
		SetRefs();

		for (int i = 0; i < stitches.Length; i++)
		{
			StitchJoints stitch = stitches[i];
			// Each stitch gets a random delay offset between 0.2 and 0.8, so their ends start
			// moving at different times.
			float extraReleaseTime = UnityEngine.Random.Range(0.2f, 0.8f);
			stitch.Initialize(stitchTargetTransformParent, stitchesReleaseSpeed, extraReleaseTime);
		}

		for (int i = 0; i < brainStrings.Length; i++)
		{
			StitchJoints stitch = brainStrings[i];
			// Brain strings are spaced evenly by index; for example, four strings get 0, 0.25, 0.5
			// and 0.75.
			float extraReleaseTime = (float)i / brainStrings.Length;
			stitch.Initialize(brainStringTargetTransformParent, brainStringsReleaseSpeed, extraReleaseTime, _brainMukusParticles);
		}

		brainInstrument.boneController.jiggle = false;
	}

	public void SetRefs()
	{
		BasementMonsterBoneHookup boneHookup = RootBehaviour<Game>.Instance.basement.basementMonster.monsterBoneHookup;

		for (int i = 0; i < stitches.Length; i++)
		{
			StitchJoints stitch = stitches[i];
			stitch.SetRefs(boneHookup);
		}

		for (int i = 0; i < brainStrings.Length; i++)
		{
			StitchJoints stitch = brainStrings[i];
			stitch.SetRefs(boneHookup);
		}
	}

	public override void OnTouchStart ()
	{
		base.OnTouchStart ();

		// If the head is within 0.1 of rest vertically, a fresh drag starts from zero offsets. If
		// it is still displaced, the touch toggles the open state instead, unless a tap bounce is
		// running.
		if(Mathf.Abs(boneController.targetPosition.y - boneController.initialPosition.y) < 0.1f)
		{
			_touchStartWorldPos = touch.ScreenPositionAtDepth(TouchDistance);
			_previousTouchWorldPos = _touchStartWorldPos;

			_touchRepositioning = Vector3.zero;
			_touchRepositioningWorld = Vector3.zero;

			BrainStringsBack();
		}
		else if(_moveOnTapTime < 0f)
		{
			if(!_dislocated)
			{
				StartDislocation();
			}
			else
			{
				EndDislocation();
			}
		}

		SetEyeLids(false);
	}

	public override void OnTouchEnd ()
	{
		base.OnTouchEnd ();
		BrainStringsBack();
		StitchBack();

		// _dislocated is still set here, because FrameLateUpdate only clears it on the first frame
		// without a touch.
		if(_dislocated)
		{
			_monsterAnimation.PlayAnimation(snapBackAnimation, false);
			Tracking.CatchTouches(Tracking.FeatureTouches.Tophead);
		}

		SetEyeLids(true);
	}

	public override void OnTap ()
	{
		base.OnTap ();

		_moveOnTapTime = 1f;
		brainInstrument.boneController.jiggle = true;
	}

	public override void FrameLateUpdate ()
	{
		base.FrameLateUpdate ();

		Vector3 tapOffset = Vector3.zero;

		if(_moveOnTapTime > 0f)
		{
			// For example, 0.1 s after a tap the timer is 1 - 0.4 = 0.6, and that value is sampled
			// from tapCurve.
			_moveOnTapTime -= Time.deltaTime * 4f;

			if(_moveOnTapTime < 0f)
			{
				_moveOnTapTime = -1f;
			}

			tapOffset = tapMoveDirection * tapCurve.Evaluate(_moveOnTapTime);
		}

		#region On Touch Input
		if(touch != null)
		{
			Vector3 touchPos = touch.ScreenPositionAtDepth(TouchDistance);
			Vector3 touchMove = touchPos - _previousTouchWorldPos;

			// Once the head is open, horizontal drag is dropped and vertical drag counts for a
			// quarter.
			if(_dislocated)
			{
				touchMove.x = 0f;
			}

			if(_dislocated)
			{
				touchMove.y *= 0.25f;
			}

			// The local offset follows the controller's look rotation and positions the main bone;
			// the world sum is kept separately because its y alone measures the pull.
			Vector3 localTouchMove = boneController.localLookRotation * touchMove;

			_previousTouchWorldPos = touchPos;
			_touchRepositioningWorld += touchMove * repositionAmount;
			_touchRepositioning += localTouchMove * repositionAmount;
			// Limits the length of the local offset to repositionClamp; the world sum has no
			// length cap.
			_touchRepositioning = Vector3.ClampMagnitude(_touchRepositioning, repositionClamp);

			if(applyAxisConstraints)
			{
				_touchRepositioning = ClampMinMax(_touchRepositioning, boneController.localLookRotation);
				// The world sum is clamped to the unrotated constraint bounds.
				_touchRepositioningWorld = ClampMinMax(_touchRepositioningWorld, Quaternion.identity);
			}

			Vector3 hSpotCenter = new Vector3(_touchRepositioning.x * horizontalMoveMultiplier, _touchRepositioning.y);
			Vector3 moveSpotWorld = _initLocalPosition + hSpotCenter;

			Vector3 newSpot = Vector3.Lerp(boneController.targetPosition, moveSpotWorld, 12f * Time.deltaTime);

			// Subtracting this vector raises the target by the forehead wobble and lowers it by
			// half the scalp wobble.
			boneController.targetPosition = newSpot - new Vector3(0f, -forehead.currentDislocationWobble + scalp.currentDislocationWobble * 0.5f);
			float currentDist = _touchRepositioningWorld.y;

			// Pull past the threshold as a fraction of the remaining range: with the defaults 0.6
			// and 1, a world y of 0.8 gives 0.5, 0.6 gives 0, and 0.3 gives -0.75.
			float dDist = (currentDist - distanceToDislocate) / (repositionClamp - distanceToDislocate);

			// A running tap bounce prevents the head from opening.
			if(dDist > 0f && !_dislocated && _moveOnTapTime < 0f)
			{
				StartDislocation();
				_dislocated = true;
			}

			float knotBaseDistance = knotBase.repositionCurve.Evaluate(Mathf.Clamp01(currentDist));
			Vector3 knotBaseTargetSpot = knotBase.boneController.initialPosition + knotBase.boneController.localLookRotation * new Vector3(0f, knotBaseDistance + scalp.currentDislocationWobble);

			knotBase.boneController.targetPosition = Vector3.Lerp(knotBase.boneController.targetPosition, knotBaseTargetSpot, 12f * Time.deltaTime);


			if(_dislocated)
			{
				// Each dislocationT starts at 0 in StartDislocation, grows by
				// 1/dislocationDuration per second, and drives that bone's wobble curve.
				scalp.dislocationT += Time.deltaTime / scalp.dislocationDuration;
				float scalpDistance = scalp.repositionCurve.Evaluate(dDist);
				// If the pull drops back below the threshold while the head is open, the scalp
				// distance fades toward zero as dDist nears -1; for example, -0.5 halves it.
				if(dDist < 0f)
				{
					scalpDistance = Mathf.Lerp(scalpDistance, 0f, Mathf.Abs(dDist));
				}

				scalp.currentDislocationWobble = scalp.dislocationWobble.Evaluate(scalp.dislocationT);

				Vector3 scalpTargetSpot = scalp.boneController.initialPosition + scalp.boneController.localLookRotation * new Vector3(0f, scalpDistance + scalp.currentDislocationWobble);
				scalp.boneController.targetPosition = Vector3.Lerp(scalp.boneController.targetPosition, scalpTargetSpot, 12f * Time.deltaTime);
				scalp.boneController.jiggleAmount = Vector3.Lerp(scalp.boneController.jiggleAmount, boneController.jiggleAmount * 0.5f, 8f * Time.deltaTime);


				brain.dislocationT += Time.deltaTime / brain.dislocationDuration;

				float brainDistance = brain.repositionCurve.Evaluate(dDist);
				brain.currentDislocationWobble = brain.dislocationWobble.Evaluate(brain.dislocationT);

				Vector3 brainTargetSpot = brain.boneController.initialPosition + brain.boneController.localLookRotation * new Vector3(0f, brainDistance + brain.currentDislocationWobble);
				brain.boneController.targetPosition = Vector3.Lerp(brain.boneController.targetPosition, brainTargetSpot, 12f * Time.deltaTime);
				brain.boneController.jiggleMultiplier = Mathf.Clamp01(scalpDistance);


				forehead.dislocationT += Time.deltaTime / forehead.dislocationDuration;


				forehead.currentDislocationWobble = forehead.dislocationWobble.Evaluate(forehead.dislocationT);
			}


			// While open, the forehead delta is measured from the threshold; while closed, it is
			// the raw pull.
			float foreheadDelta = _dislocated ? currentDist - distanceToDislocate : currentDist;
			if(!_dislocated || (_dislocated && foreheadDelta < 0f))
			{
				// The curve is sampled at the pull as a fraction of distanceToDislocate; a
				// negative pull becomes a squash of 0.3 times the curve value.
				float yStretchSquash = foreheadStretchSquash.Evaluate(Mathf.Abs(foreheadDelta / distanceToDislocate));
				if(foreheadDelta < 0f)
				{
					yStretchSquash = -yStretchSquash * 0.3f;
				}

				forehead.boneController.targetPosition = forehead.boneController.initialPosition + forehead.boneController.localLookRotation * new Vector3(0f, yStretchSquash);
			}

			if(_dislocated && foreheadDelta > 0f)
			{
				// When open and past the threshold, the forehead eases back to rest at 6 per
				// second, with its wobble added on top.
				forehead.boneController.targetPosition = Vector3.Lerp(forehead.boneController.targetPosition, forehead.boneController.initialPosition, 6f * Time.deltaTime) + forehead.boneController.localLookRotation * new Vector3(0f, forehead.currentDislocationWobble);
			}
		}
		#endregion

		#region End Of Touch Relocation
		else
		{
			if(_dislocated)
			{
				EndDislocation();
				_dislocated = false;
			}

			brain.boneController.targetPosition = Vector3.Lerp(brain.boneController.targetPosition, brain.boneController.initialPosition, 16f * Time.deltaTime);
			forehead.boneController.targetPosition = Vector3.Lerp(forehead.boneController.targetPosition, forehead.boneController.mainBone.localPosition, 16f * Time.deltaTime);

			// tapOffset is applied to the scalp in its look space, and to the knot base and main
			// bone unrotated, so the tap bounce only shows while no touch is held.
			scalp.boneController.targetPosition = Vector3.Lerp(scalp.boneController.targetPosition, scalp.boneController.initialPosition + scalp.boneController.localLookRotation * tapOffset, 16f * Time.deltaTime);
			scalp.currentDislocationWobble = Mathf.Lerp(scalp.currentDislocationWobble, 0f, 10f * Time.deltaTime);
			scalp.boneController.jiggleAmount = Vector3.Lerp(scalp.boneController.jiggleAmount, Vector3.zero, 8f * Time.deltaTime);

			knotBase.boneController.targetPosition = Vector3.Lerp(knotBase.boneController.targetPosition, knotBase.boneController.initialPosition + tapOffset, 8f * Time.deltaTime);

			Vector3 newPos = Vector3.Lerp(boneController.targetPosition, _initLocalPosition + tapOffset, 8f * Time.deltaTime);
			boneController.targetPosition = newPos;
		}
		#endregion

		// Horizontal offset of the scalp target from rest, divided by the scalp curve's value at
		// 1, gives the input for the brain scale curve.
		float yScalp = scalp.boneController.targetPosition.x - scalp.boneController.initialPosition.x;

		brain.boneController.overallScale = brainOverallScaleOnY.Evaluate(-yScalp / scalp.repositionCurve.Evaluate(1f));

		// The strings are released once per spin; the flag is cleared only by BrainStringsBack.
		if(brainInstrument.IsSpinning() && !_brainStringsAreReleased)
		{
			BrainStringsRelease();
		}

		for (int i = 0; i < stitches.Length; i++)
		{
			StitchJoints stitch = stitches[i];
			stitch.StitchLateUpdate();
		}
		
		for (int i = 0; i < brainStrings.Length; i++)
		{
			StitchJoints brainString = brainStrings[i];
			brainString.StitchLateUpdate();
		}
	}

	#region Parameters

	void StartDislocation()
	{
		scalp.dislocationT = 0f;
		forehead.dislocationT = 0f;
		brain.dislocationT = 0f;
		brainInstrument.isAvailableForTouches = true;
		brainInstrument.boneController.jiggle = true;

		// The poke, the sound and the string renderers only run when the stitches were not already
		// released.
		if(!_stitchesReleased)
		{
			// audio
			_monsterAnimation.Poke();
			AudioManager.PlayEffect(_basementAudioHub.openTopHead, touch);

			for (int i = 0; i < brainStrings.Length; i++)
			{
				StitchJoints brainString = brainStrings[i];
				brainString.SetRendererEnabled(true);
			}
		}

		StitchRelease();
	}

	void EndDislocation()
	{
		brainInstrument.isAvailableForTouches = false;

		// A brain drag in progress is ended and its touch cleared, because that instrument stops
		// accepting touches here.
		if(brainInstrument.touch != null)
		{
			AudioManager.PlayEffect(_basementAudioHub.closeTopHead, touch);
			brainInstrument.OnTouchEnd();
			brainInstrument.touch = null;
		}
		StitchBack();
		BrainStringsBack();
	}

	void SetEyeLids(bool active)
	{
		for (int i = 0; i < eyes.Length; i++)
		{
			eyes[i].SetActiveEyeLidContent(active);
		}
	}

	void StitchRelease()
	{
		for (int i = 0; i < stitches.Length; i++)
		{
			StitchJoints stitch = stitches[i];
			stitch.StitchRelease();
		}
		_stitchesReleased = true;
	}

	void StitchBack()
	{
		for (int i = 0; i < stitches.Length; i++)
		{
			StitchJoints stitch = stitches[i];
			stitch.StitchBack();
		}
		_stitchesReleased = false;
	}

	void BrainStringsRelease()
	{
		bool hasSpun = brainInstrument.IsSpinning();
		for (int i = 0; i < brainStrings.Length; i++)
		{
			StitchJoints brainString = brainStrings[i];
			if(hasSpun)
			{
				// Restaggers the strings by index (for example, 0 and 0.5 for two strings),
				// replacing the delays set in Initialize.
				float normalizedTime = (float)i / brainStrings.Length;
				brainString.SetExtraReleaseTime(normalizedTime);
			}
			// With unparent set, StitchLateUpdate detaches each target once its timer passes its
			// delay.
			brainString.StitchRelease(unparent: true);
		}
		_brainStringsAreReleased = true;
	}

	void BrainStringsBack()
	{
		for (int i = 0; i < brainStrings.Length; i++)
		{
			StitchJoints brainString = brainStrings[i];
			brainString.StitchBack();
		}
		_brainStringsAreReleased = false;
	}

	/// <summary>
	/// The bounds are rotated, then each axis takes its min and max again because rotation can swap
	/// them; for example, 180 degrees about z turns x bounds -1 and 2 into 1 and -2, which clamps x
	/// to [-2, 1].
	/// </summary>
	Vector3 ClampMinMax(Vector3 v, Quaternion axisRotation)
	{
		Vector3 axisMin = axisRotation * axisConstraintMin;
		Vector3 axisMax = axisRotation * axisConstraintMax;

		v.x = Mathf.Clamp(v.x, Mathf.Min(axisMin.x, axisMax.x), Mathf.Max(axisMin.x, axisMax.x));
		v.y = Mathf.Clamp(v.y, Mathf.Min(axisMin.y, axisMax.y), Mathf.Max(axisMin.y, axisMax.y));
		v.z = Mathf.Clamp(v.z, Mathf.Min(axisMin.z, axisMax.z), Mathf.Max(axisMin.z, axisMax.z));

		return v;
	}
	#endregion

	/// <summary>
	/// Per-bone settings; dislocationT and currentDislocationWobble are runtime state written by
	/// this class and are not serialized.
	/// </summary>
	[Serializable]
	public class MoveBone
	{
		public BoneControllerObject boneController;
		public AnimationCurve repositionCurve;
		public AnimationCurve dislocationWobble;
		
		[NonSerialized]
		public float dislocationT;
		
		[NonSerialized]
		public float currentDislocationWobble;
		
		public float dislocationDuration = 1f;
	}

	/// <summary>
	/// A chain whose end bone is lerped each frame between a root bone and stitchTarget, using a
	/// release timer that stays between minus the delay and 1 plus the delay.
	/// </summary>
	[Serializable]
	public class StitchJoints
	{
		public Transform stitchTarget;
		
		public string stitchRootName;
		public BoneHookupEnum stitchRootHookup;
		public Transform stitchRoot;
		
		public string stitchEndName;
		public BoneHookupEnum stitchEndHookup;
		public Transform stitchEnd;

		public SkinnedMeshRenderer stitchRenderer;

		ParticleSystem _releaseParticles;
		bool _stitchReleased;
		float _stitchReleaseTime;
		float _extraReleaseTime;
		float _releaseSpeed;
		Transform _stitchTargetParent;
		bool _unparent;
		Vector3 _stitchEndInitLocalPos;

		public void SetRefs(BasementMonsterBoneHookup boneHookup)
		{
			// If no hookup is set, both enums are parsed from the name strings; transforms that
			// are already assigned are kept, and only missing ones are looked up.
			if(stitchRootHookup == BoneHookupEnum.none) // old school
			{
				stitchRootHookup = boneHookup.ParseHookupEnum(stitchRootName);
				stitchEndHookup = boneHookup.ParseHookupEnum(stitchEndName);
			}

			if(stitchRoot == null)
			{
				stitchRoot = boneHookup.GetBone(stitchRootHookup);
			}

			if(stitchEnd == null)
			{
				stitchEnd = boneHookup.GetBone(stitchEndHookup);
			}
		}

		/// <summary>
		/// Needs stitchEnd to be set, so SetRefs runs first. The target is parented and moved onto
		/// the end, and the end's local position is stored for reattaching.
		/// </summary>
		public void Initialize(Transform stitchTargetTransformParent, float releaseSpeed, float extraReleaseTime, ParticleSystem releaseParticles = null)
		{
			_stitchTargetParent = stitchTargetTransformParent;
			stitchTarget.parent = stitchTargetTransformParent;
			stitchTarget.position = stitchEnd.position;

			_extraReleaseTime = extraReleaseTime;
			_releaseSpeed = releaseSpeed;
			_releaseParticles = releaseParticles;
			_stitchEndInitLocalPos = stitchEnd.localPosition;

			SetRendererEnabled(false);
		}

		public void SetRendererEnabled(bool enabled)
		{
			if(stitchRenderer != null)
			{
				stitchRenderer.enabled = enabled;
			}
		}

		public void StitchLateUpdate()
		{
			if(_stitchReleased)
			{
				// Detaching happens once, when the timer passes the delay; with a delay of 0.5,
				// that is halfway through the end's movement.
				if(_unparent && stitchTarget.parent != null && _stitchReleaseTime > _extraReleaseTime)
				{
					stitchTarget.parent = null;

					if(_releaseParticles != null)
					{
						_releaseParticles.transform.position = stitchTarget.position;
						_releaseParticles.Play();
					}
				}

				// The timer rises at _releaseSpeed per second up to 1 plus the delay, and at that
				// point the renderer is hidden.
				if(_stitchReleaseTime < (1f + _extraReleaseTime))
				{
					_stitchReleaseTime += Time.deltaTime * _releaseSpeed;

					if(_stitchReleaseTime > (1f + _extraReleaseTime))
					{
						_stitchReleaseTime = (1f + _extraReleaseTime);
						SetRendererEnabled(false);
					}
				}
			}
			else
			{
				// On return, the timer falls to minus the delay, so the next release waits that
				// long before the end starts moving.
				if(_stitchReleaseTime > (0f - _extraReleaseTime))
				{
					_stitchReleaseTime -= Time.deltaTime * _releaseSpeed;

					if(_stitchReleaseTime < (0f - _extraReleaseTime))
					{
						_stitchReleaseTime = (0f - _extraReleaseTime);
					}
				}

				if(_unparent && stitchTarget.parent == null)
				{
					stitchTarget.parent = _stitchTargetParent;
					stitchTarget.localPosition = _stitchEndInitLocalPos;
					stitchEnd.parent = _stitchTargetParent;
					stitchEnd.localPosition = _stitchEndInitLocalPos;
				}
			}

			// The lerp factor is 1 minus the timer: at 0 or below the end sits on the target, and
			// at 1 or above it sits on the root; for example, a timer of 0.25 places the end 75%
			// of the way from root to target.
			stitchEnd.position = Vector3.Lerp(stitchRoot.position, stitchTarget.position, Mathf.Clamp01(1f - _stitchReleaseTime));
		}

		public void StitchRelease(bool unparent = false)
		{
			_stitchReleased = true;

			if(unparent)
			{
				// This class never clears _unparent, so every later return also reattaches the
				// target.
				_unparent = true;
			}
		}

		public void StitchBack()
		{
			_stitchReleased = false;
		}

		public void SetExtraReleaseTime(float extraTime)
		{
			_extraReleaseTime = extraTime;
		}
	}
}
