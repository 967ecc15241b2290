/*
 * Runs a set of curve-driven position, rotation and scale animations on chosen transforms when
 * touched, along with a sound effect and a particle system. Setup records each transformer's rest
 * pose, Play restarts them all, and LateTick advances only those still animating while counting
 * the time since the last Play for the spam delay. A transformer can wait out a delay, fire its
 * own particles once, and start another SimpleTransformation partway through its run, so several
 * components can be chained into a sequence.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SimpleTransformation : SimpleAnimationInteractible
{
	[Header ("Settings")]
	public bool spammable;
	public bool resetAllOnSpam;
	public float minSpammDelay;

	float _currentPlayTime = 0f;

	[Header ("Transformers")]
	public CurveTransformer[] transformers;

	[Header ("Particles")]
	public ParticleSystem particles;

	[Header ("Sound")]
	public SAEffect SAEffect;

	SASource _currentSASource;

	public override void Setup() {
		base.Setup();

		for(int i = 0; i < transformers.Length; i++) {
			transformers[i].Init();
		}
	}  

	public override void LateTick()
	{
		//Only tick when we are running the actual game
		if (!Application.isPlaying)
			return;
		
		for(int i = 0; i < transformers.Length; i++) {
			if(!transformers[i].IsAnimating()) {
				continue;
			}
			transformers[i].Update();
		}

		// Seconds since the last accepted Play, compared against minSpammDelay.
		_currentPlayTime += Time.deltaTime;
	}

	[System.Serializable]
	public class CurveTransformer
	{
		[Header ("Settings")]
		public Transform curveTransform;
		public float delayedStartTime = 0f;

		[Header("Position")]
		public bool setPosition;
		public VectorCurve3D positionCurve;
		Vector3 _initLocalPosition;
		Vector3 _animPosition;

		[Header("Rotation")]
		public bool setRotation;
		public VectorCurve3D rotationCurve;
		Quaternion _initLocalRotation;
		Quaternion _animRotation;

		[Header("Scale")]
		public bool setScale;
		public VectorCurve3D scaleCurve;
		Vector3 _initLocalScale;
		Vector3 _animScale;

		[Header ("Particles")]
		public ParticleSystem particles;
		public bool playChildren;

		[Header ("Advanced Sequencing")]
		public SimpleTransformation externalTransformer;
		[Range (0, 1.0f)]
		public float playOnNormalizedTime;
		bool _didCallExternalSequence;

		public float animationTime = 1f;
		float _currentAnimationTime = 0f;

		/// <summary>
		/// Countdown of delayedStartTime that Update decrements each frame.
		/// </summary>
		float _delayedStartingT;

		bool _isAnimating = false;

		bool _didPlayParticleEffect = false;

		public void Init()
		{
			if(curveTransform != null)
			{
				_initLocalPosition = curveTransform.localPosition;
				_initLocalRotation = curveTransform.localRotation;
				_initLocalScale = curveTransform.localScale;

				_animPosition = Vector3.zero;
				_animRotation = Quaternion.identity;
				_animScale = Vector3.zero;
			}
		}

		public void Reset()
		{
			if(curveTransform != null)
			{
				curveTransform.localPosition = _initLocalPosition;
				curveTransform.localRotation = _initLocalRotation;
				curveTransform.localScale = _initLocalScale;

				_currentAnimationTime = 0f;
			}
		}

		public void Play() {
			_currentAnimationTime = 0f;
			_delayedStartingT = delayedStartTime;
			_isAnimating = true;
			_didCallExternalSequence = false;
			_didPlayParticleEffect = false;
		}

		public void Update() {
			_delayedStartingT -= Time.deltaTime;
			// With no delay configured this check is skipped, so animation starts on the first
			// Update.
			if(delayedStartTime > 0 && _delayedStartingT > 0) {
				return;
			}

			// Fires the particles once, on the first frame the countdown has passed zero; Play
			// clears the flag so each run fires them again.
			if(_delayedStartingT < 0  && !_didPlayParticleEffect) {
				if(particles != null) {
					particles.Play(playChildren);
				}
				_didPlayParticleEffect = true;
			}

			_currentAnimationTime += Time.deltaTime;
			float normalizedTime = Mathf.Clamp01(_currentAnimationTime / animationTime);

			// Starts the external sequence once this transformer reaches playOnNormalizedTime:
			// with animationTime 2 and a value of 0.5 it starts 1 s after the delay ends.
			if(externalTransformer != null && !_didCallExternalSequence) {
				if(normalizedTime >= playOnNormalizedTime) {
					externalTransformer.Play();
					_didCallExternalSequence = true;
				}
			}

			AnimateTransformation(normalizedTime);
			ApplyAnimationOnTransform();

			// The frame that crosses animationTime still applies the clamped time 1, so the
			// transform ends on the curves' final values.
			if(_currentAnimationTime > animationTime) {
				_isAnimating = false;
			}
		}

		public bool IsAnimating() {
			return _isAnimating;
		}

		public void AnimateTransformation(float normalizedTime)
		{
			Vector3 evaluatedPosition = Vector3.zero;
			Quaternion evaluatedRotation = Quaternion.identity;
			Vector3 evaluatedScale = Vector3.zero;

			if(setPosition) {
				evaluatedPosition = positionCurve.Evaluate(normalizedTime);
				// Position and scale curves are offsets added to the rest pose captured by Init.
				_animPosition = _initLocalPosition + evaluatedPosition;
			}

			if(setRotation) {
				// Curve values count full turns: 0.25 becomes 90 degrees, and a default curve
				// ending at 1 ends on a full 360 degree turn.
				evaluatedRotation = Quaternion.Euler(rotationCurve.Evaluate(normalizedTime) * 360f);
				_animRotation = _initLocalRotation * evaluatedRotation;
			}
			
			if(setScale) {
				evaluatedScale = scaleCurve.Evaluate(normalizedTime);
				_animScale = _initLocalScale + evaluatedScale;	
			}
		}

		public void ApplyAnimationOnTransform() {
			if(setPosition) {
				curveTransform.localPosition = _animPosition;
			}

			if(setRotation) {
				curveTransform.localRotation = _animRotation;
			}

			if(setScale) {
				curveTransform.localScale = _animScale;
			}
		}
	}

	public void Play() {
		// Accepted when spammable and minSpammDelay has elapsed, or when no transformer is
		// animating, whatever spammable is set to.
		if(spammable && IsSpammDelayDone() || !IsAnimating()) {
			_currentPlayTime = 0f;

			if (_currentSASource != null && _currentSASource.Source != null && _currentSASource.Source.isPlaying) {
				_currentSASource.Source.Stop ();
			}

			_currentSASource = AudioManager.PlayEffect (SAEffect);
		
			for(int i = 0; i < transformers.Length; i++) {
				// Snaps each transform back to its rest pose before restarting, so a restart
				// begins from rest rather than from the current pose.
				if(resetAllOnSpam) {
					transformers[i].Reset();
				}
				
				transformers[i].Play();
			}

			PlayParticles();
		}
	}

	bool PlayParticles ()
	{
		if (particles == null)
			return false;

		particles.Play ();
		return true;
	}

	bool IsAnimating() {
		for(int i = 0; i < transformers.Length; i++) {
			if(transformers[i].IsAnimating()) {
				return true;
			}
		}

		return false;
	}

	bool IsSpammDelayDone() {
		if(_currentPlayTime >= minSpammDelay) {
			return true;
		}

		return false;
	}

	public override void OnTouchStart(STTouch touch) {
		base.OnTouchStart(touch);
		Play();
	}

}
