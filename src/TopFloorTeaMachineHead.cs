/*
 * Animates the tea machine's head each frame. Setup must run first: it stores the original poses,
 * the curve lengths and the shared particle systems that both frame methods read. Tick eases the
 * weights and builds the head pivot height, the eye group's local rotation and the peak's scale.
 * LateTick then adds the pouring turn and the look-at-glass turn to the eye group, moves the hat
 * with it, and drives the water stream and pressure particles. The public methods only set flags
 * and timers, and pressureWeight is never assigned here.
 */
using UnityEngine;

[System.Serializable]
public class TopFloorTeaMachineHead : TopFloorMagicObjectSubComponent<TopFloorTeaMachine>
{
	#region Parts
	
	[System.Serializable]
	public class Peak
	{
		[Header("References")]
		public Transform peakTransform;

		/// <summary>
		/// Not set in the inspector; Setup fills this from the shared particles hub.
		/// </summary>
		[System.NonSerialized]
		public ParticleSystem streamParticles;
		public Transform emitStreamTransform;

	}
	
	[System.Serializable]
	public class Hat
	{
		[Header("References")]
		public Transform hatTransform;

		[System.NonSerialized]
		public ParticleSystem hatPressureParticles;
		public Transform emitPressureParticlesTransform;

	}

	#endregion

	[Header("Parts")]
	public Peak peak;
	public Hat hat;

	[Header("References")]
	public Transform headBasePivot;
	public Transform eyeGroupPivot;
	public Transform headBaseGraphicsPivot;

	public Transform onTableWaterTrail;

	[Header("Head Appear Animations")]
	public AnimationCurve headAppearOffsetCurve;
	public AnimationCurve headAppearEyeGroupRotationCurve;
	public AnimationCurve headAppearPeakScaleCurve;

	public AnimationCurve headLookAtTargetCurve;
	public AnimationCurve headStopLookAtTargetCurve;


	/// <summary>
	/// These non-serialized curves are not filled from the inspector, yet Tick and LateTick
	/// evaluate them, so other code has to assign them first.
	/// </summary>
	[System.NonSerialized]
	public AnimationCurve startPouringTeaFactorCurve;
	[System.NonSerialized]
	public AnimationCurve pouringTeaRotationCurve;


	[System.NonSerialized]
	[Header("Head Celebration Animations")]
	public AnimationCurve headCelebrationOffsetCurve;
	[System.NonSerialized]
	public AnimationCurve headCelebrationEyeGroupRotationCurve;

	[System.NonSerialized]
	public AnimationCurve headVibrationDueToPressureCurve;
	[System.NonSerialized]
	public AnimationCurve headVibrationLoopCurve;

	[System.NonSerialized]
	public AnimationCurve headOffsetDueToPressureCurve;
	[System.NonSerialized]
	public AnimationCurve headOffsetDueToCompressionCurve;
	
	[System.NonSerialized]
	public AnimationCurve pressureParticlesCurve;

	[System.NonSerialized]
	public float startRotationFromPouringTeaDelay;

	/// <summary>
	/// Scales the time passed to pouringTeaRotationCurve; at 1 it changes nothing.
	/// </summary>
	private float ROTATION_MULTIPLIER = 1f;

	private Vector3 _headBasePivotOriginalLocalPosition;

	private Quaternion _eyeGroupOriginalLocalRotation;
	/// <summary>
	/// Tick turns this back into a local rotation through the parent's current rotation, so the eye
	/// group can keep its Setup world orientation while the parent moves.
	/// </summary>
	private Quaternion _eyeGrouporiginalWorldRotation;

	private Vector3 _peakOriginalLocalScale;

	private Vector3 _headBaseGraphicsOriginalLocalPosition;

	/// <summary>
	/// The hat's pose in eye-group space, so LateTick can carry the hat along with the eye group.
	/// </summary>
	private Vector3 _hatLocalToEyeGroupPosition;
	private Quaternion _hatLocalToEyeGroupRotation;


	private bool _isHeadOut;
	private float _headAppearAnimationTime;
	private float _headAppearAnimationDuration;
	
	
	private bool _isCelebrating;
	private float _celebrationAnimationTime;
	private float _celebrationAnimationDuration;
	
	[System.NonSerialized]
	public float celebrationAnimationNormalizedTime;

	private bool _isPouring;

	[System.NonSerialized]
	public float appearWeight;

	[System.NonSerialized]
	public float pressureWeight;
	
	[System.NonSerialized]
	public float celebratingWeight;

	[System.NonSerialized]
	public float pouringWeight;

	private float _prevPressureWeight;
	private float _pressureLoopTime;

	private float _pressureParticlesMaxFactor;
	private ParticleSystem.EmissionModule _pressureParticlesEmission;
	
	private float _startPouringFadeIn;

	/// <summary>
	/// -1 means the pouring turn is inactive; StartPouring sets 0 and Reset sets -1 again.
	/// </summary>
	private float _headRotationAnimationTime = -1f;
	private Quaternion _headStartRotation;

	/// <summary>
	/// -1 means look-at is inactive; LookAtGlass sets it to 0.
	/// </summary>
	private float _lookAtGlassAnimationTime = -1f;
	private float _lookAtGlassWeight = 1f;
	private Quaternion _lookAtRot;
	private Vector3 _lookAtTarget;

	/// <summary>
	/// StopPouring sets this to 0.25. While it is positive, LateTick counts it down and freezes the
	/// rotation time, and Tick stops easing pouringWeight and _lookAtGlassWeight.
	/// </summary>
	private float _stopRotationTimer;

	public override void Init()
	{
		base.Init();
	}
	
	public override void Setup()
	{
		base.Setup();

		_headBasePivotOriginalLocalPosition = headBasePivot.localPosition;

		_headAppearAnimationDuration = headAppearOffsetCurve.Duration();
		_celebrationAnimationDuration = headCelebrationOffsetCurve.Duration();

		_eyeGroupOriginalLocalRotation = eyeGroupPivot.localRotation;
		_eyeGrouporiginalWorldRotation = eyeGroupPivot.rotation;

		_peakOriginalLocalScale = peak.peakTransform.localScale;

		_hatLocalToEyeGroupPosition = eyeGroupPivot.InverseTransformPoint(hat.hatTransform.position);
		_hatLocalToEyeGroupRotation = Quaternion.Inverse(eyeGroupPivot.rotation) * hat.hatTransform.rotation;

		_headBaseGraphicsOriginalLocalPosition = headBaseGraphicsPivot.localPosition;
		
		var topFloor = Game.Instance.topFloor;

		peak.streamParticles = topFloor.particlesHub.teaMachineParticles.waterStreamParticles.waterStream;

		hat.hatPressureParticles = topFloor.particlesHub.teaMachineParticles.pumpingPressureParticles;
		_pressureParticlesEmission = hat.hatPressureParticles.emission;

		// The emission rate found at Setup is the maximum; LateTick only scales it down from this.
		_pressureParticlesMaxFactor = _pressureParticlesEmission.rateOverTimeMultiplier;

	}

	public override void Tick()
	{
		// Moves at one unit per second, so showing or hiding the head takes as long as the appear
		// curve.
		_headAppearAnimationTime = Mathf.MoveTowards(_headAppearAnimationTime, _isHeadOut ? _headAppearAnimationDuration : 0f, Time.deltaTime);
		// While celebrating, this time runs at four times real speed with no upper bound; once
		// stopped, it rewinds to 0 at the same speed.
		_celebrationAnimationTime = Mathf.MoveTowards(_celebrationAnimationTime, _isCelebrating ? Mathf.Infinity : 0f, Time.deltaTime * 4f);

		if(_stopRotationTimer <= 0)
		{
			_lookAtGlassWeight = Mathf.MoveTowards(_lookAtGlassWeight,magicObject.pouringTeaSequence.IsCompleted() ? 0 : 1f, Time.deltaTime * 2f);
		}

		celebrationAnimationNormalizedTime = _celebrationAnimationTime/_celebrationAnimationDuration;

		appearWeight = _headAppearAnimationTime / _headAppearAnimationDuration;

		// Reaches full weight at curve time 0.1, which is 0.025 s at four-times speed. For
		// example, time 0.05 gives 0.5, and the result is then multiplied by appearWeight.
		celebratingWeight = Mathf.Min(1,_celebrationAnimationTime / 0.1f) * appearWeight;

		if(_stopRotationTimer <= 0)
		{
			// Takes 0.1 s to go from 0 to 1.
			pouringWeight= Mathf.MoveTowards(pouringWeight,_isPouring ? 1f : 0, Time.deltaTime*10f);
		}

		var headLocalPosition = _headBasePivotOriginalLocalPosition;
		
		headLocalPosition.y += headAppearOffsetCurve.Evaluate(_headAppearAnimationTime);

		var offsetDueToCompressionWeight = headOffsetDueToCompressionCurve.Evaluate(magicObject.open.normalizedCompression);

		// Compression gates the pressure offset, while the vibration loop keeps at least half its
		// size. At compression weight 0 only half the vibration remains.
		var offsetDueToPressure = headOffsetDueToPressureCurve.Evaluate(pressureWeight) * offsetDueToCompressionWeight;
		offsetDueToPressure += headVibrationLoopCurve.Evaluate(_pressureLoopTime) * Mathf.Lerp(0.5f, 1f, offsetDueToCompressionWeight);

		headLocalPosition.y += magicObject.pumpingSequence.pumpingWeight * offsetDueToPressure;

		// celebratingWeight already contains appearWeight, so appearWeight counts twice here.
		headLocalPosition.y += headCelebrationOffsetCurve.Evaluate(_celebrationAnimationTime) * (celebratingWeight*appearWeight);
		
		headBasePivot.localPosition = headLocalPosition;
		
		// Drops the graphics 0.5 units when hidden, easing linearly back to 0 by appearWeight 0.2
		// (0.1 gives 0.25). Lerp clamps, so above 0.2 the offset is 0.
		headBaseGraphicsPivot.localPosition = _headBaseGraphicsOriginalLocalPosition + (Vector3.down * Mathf.Lerp(0.5f,0f,appearWeight/0.2f)); 

		var eyeLocalRotation = _eyeGroupOriginalLocalRotation;

		eyeLocalRotation *= Quaternion.AngleAxis(headAppearEyeGroupRotationCurve.Evaluate(_headAppearAnimationTime), Vector3.right);

		// At weight 0 the eye group keeps its Setup world orientation; at 1 it uses the animated
		// local rotation.
		eyeLocalRotation = Quaternion.Lerp(Quaternion.Inverse( eyeGroupPivot.parent.rotation) * _eyeGrouporiginalWorldRotation,  eyeLocalRotation,pouringWeight*appearWeight);

		eyeLocalRotation *= Quaternion.AngleAxis(headCelebrationEyeGroupRotationCurve.Evaluate(_celebrationAnimationTime) * celebratingWeight, Vector3.right);
		
		eyeGroupPivot.localRotation = eyeLocalRotation;


		var peakLocalScale = _peakOriginalLocalScale;

		peakLocalScale.z *= headAppearPeakScaleCurve.Evaluate(_headAppearAnimationTime);

		peak.peakTransform.localScale = peakLocalScale;
		
	}

	public override void LateTick()
	{
		// Rotation time advances only after StartPouring, scaled by pouringWeight and by the
		// fade-in curve.
		if(_headRotationAnimationTime >= 0)
		{
			_startPouringFadeIn += Time.deltaTime;
			if(_stopRotationTimer > 0)
			{
				_stopRotationTimer -= Time.deltaTime;
			}
			else
			{
				_headRotationAnimationTime += Time.deltaTime * pouringWeight * startPouringTeaFactorCurve.Evaluate(_startPouringFadeIn);
			}
				
		}

		// Negative while the delay is still running; the look-at branch below switches on this
		// sign.
		var rotationTime = _headRotationAnimationTime - startRotationFromPouringTeaDelay;

		var pouringRotation = Quaternion.AngleAxis(pouringTeaRotationCurve.Evaluate(rotationTime * ROTATION_MULTIPLIER), Vector3.up);

		// _lookAtGlassWeight falls to 0 when the pouring sequence completes, which fades this turn
		// out.
		pouringRotation = Quaternion.Lerp(Quaternion.identity,pouringRotation , _lookAtGlassWeight);
		

		// Applied in the eye group's own frame on top of the rotation from Tick. Because Tick
		// rewrites localRotation, this does not build up from frame to frame.
		eyeGroupPivot.transform.rotation = eyeGroupPivot.transform.rotation * pouringRotation;
		
		if(_lookAtGlassAnimationTime >= 0)
		{
			var lookAtRotation = Quaternion.identity;
			_lookAtGlassAnimationTime += Time.deltaTime;

			// Before the delay ends, the glass position is tracked every frame. Halving y reduces
			// the tilt, and LerpUnclamped lets the curve overshoot past 1.
			if(rotationTime < 0)
			{
				_lookAtTarget = Game.Instance.topFloor.glassManager.GetGlassPosition();
				
				var worldDir = _lookAtTarget - eyeGroupPivot.position;
				
				worldDir.y *= 0.5f;

				var localDir = eyeGroupPivot.InverseTransformDirection(worldDir);
				
				var r = Quaternion.LookRotation(localDir,Vector3.up);
				
				_lookAtRot = Quaternion.LerpUnclamped(Quaternion.identity,r, headLookAtTargetCurve.Evaluate(_lookAtGlassAnimationTime));
				
				lookAtRotation = _lookAtRot;
			}

			// After the delay, the last look rotation is frozen. A curve value of 1 keeps it
			// whole, while 0 keeps only its yaw with the tilt removed.
			if(rotationTime >= 0)
			{
				var flatLookDirection = _lookAtRot * Vector3.forward;
				flatLookDirection.y = 0;

				var originalRot = Quaternion.LookRotation(flatLookDirection, Vector3.up);

				lookAtRotation = Quaternion.Lerp(originalRot, _lookAtRot, headStopLookAtTargetCurve.Evaluate(rotationTime));

				lookAtRotation = Quaternion.Lerp(Quaternion.identity, lookAtRotation, _lookAtGlassWeight);
			}

			eyeGroupPivot.transform.rotation = eyeGroupPivot.transform.rotation * lookAtRotation;
		}

		var hatWorldPosition = eyeGroupPivot.TransformPoint(_hatLocalToEyeGroupPosition);
		// The hat's rotation moves from world identity toward following the eye group as
		// appearWeight grows.
		var hatWorldRotation =
			Quaternion.Lerp(Quaternion.identity, eyeGroupPivot.rotation * _hatLocalToEyeGroupRotation, appearWeight);


		hat.hatTransform.SetPositionAndRotation(hatWorldPosition, hatWorldRotation);

		// The stream system is shared from the hub, so it is moved to the emit point every frame.
		peak.streamParticles.transform.SetPositionAndRotation(peak.emitStreamTransform.position,peak.emitStreamTransform.rotation);

		// Plays on the frame pressure rises above 0 (0 to 0.3) and stops on the frame it reaches 1
		// (0.9 to 1); otherwise it is left as it is.
		if(_prevPressureWeight <=0 && pressureWeight >0)
		{
			hat.hatPressureParticles.Play();
		}
		else if(_prevPressureWeight < 1 && pressureWeight >= 1)
		{
			hat.hatPressureParticles.Stop();
		}

		_prevPressureWeight = pressureWeight;

		hat.hatPressureParticles.transform.position = hat.emitPressureParticlesTransform.position;

		// Rate equals the maximum times the curve times a value from 0.5 to 1 set by compression.
		// For example, 40 × 0.5 × 0.5 = 10 at zero compression.
		var pressureParticlesFactor = _pressureParticlesMaxFactor * pressureParticlesCurve.Evaluate(pressureWeight);

		pressureParticlesFactor *= Mathf.Lerp(0.5f, 1f, magicObject.open.normalizedCompression);

		_pressureParticlesEmission.rateOverTimeMultiplier = pressureParticlesFactor;

		// Higher pressure, as set by the curve, plays the vibration loop faster.
		_pressureLoopTime += Time.deltaTime * headVibrationDueToPressureCurve.Evaluate(pressureWeight);

		if(_isPouring)
		{
			// Keeps the trail 4 units ahead of the eye group at the trail's own height.
			var pos = eyeGroupPivot.position + eyeGroupPivot.forward*4f;
			pos.y = onTableWaterTrail.position.y;
			onTableWaterTrail.position = pos;
		}
	}

	/// <summary>
	/// Hiding the head also stops pouring.
	/// </summary>
	public void ToggleHead()
	{
		_isHeadOut = !_isHeadOut;

		if(!_isHeadOut)
		{
			StopPouring();
		}
	}

	/// <summary>
	/// Repeat calls while already pouring do nothing; the first call restarts the rotation time and
	/// fade-in from 0.
	/// </summary>
	public void StartPouring()
	{
		if(!_isPouring)
		{
			peak.streamParticles.Play();
			_isPouring = true;

			_headStartRotation = eyeGroupPivot.rotation;
			_headRotationAnimationTime = 0;
			_startPouringFadeIn = 0;
		}
	}
	
	/// <summary>
	/// A call while look-at is already running does not restart it.
	/// </summary>
	public void LookAtGlass()
	{
		if(_lookAtGlassAnimationTime < 0)
		{
			_lookAtGlassAnimationTime = 0;
		}
	}

	/// <summary>
	/// Rotation time is not reset here; the 0.25 s timer only holds everything in place briefly.
	/// </summary>
	public void StopPouring()
	{
		_isPouring = false;

		peak.streamParticles.Stop();

		_stopRotationTimer = 0.25f;
	}

	/// <summary>
	/// Starting a celebration ends any pouring.
	/// </summary>
	public void StartCelebration()
	{
		if(!_isCelebrating)
		{
			_isCelebrating = true;
			_celebrationAnimationTime = 0;


			StopPouring();
		}
	}

	/// <summary>
	/// Wraps the time into one cycle so the rewind starts from there. With duration 2, time 5.5
	/// becomes 1.5, which takes 0.375 s to rewind.
	/// </summary>
	public void StopCelebration()
	{
		if(_isCelebrating)
		{
			_isCelebrating = false;
			_celebrationAnimationTime = _celebrationAnimationTime % _celebrationAnimationDuration;
		}
	}

	/// <summary>
	/// Puts the head back in, ends the celebration and restores the -1 markers, so neither turn
	/// runs until StartPouring or LookAtGlass is called. _isPouring is not changed.
	/// </summary>
	public void Reset()
	{
		_isHeadOut = false;
		_isCelebrating = false;
		_headRotationAnimationTime = -1f;
		_startPouringFadeIn = -1;
		_lookAtGlassAnimationTime = -1;

		_celebrationAnimationTime = 0;
		_lookAtGlassWeight = 1;
	}

	public bool IsPouring()
	{
		return _isPouring;
	}

	/// <summary>
	/// Returns the height Tick last wrote, with all offsets included.
	/// </summary>
	public float GetHeadCurrentOffset()
	{
		return headBasePivot.localPosition.y;
	}
}
