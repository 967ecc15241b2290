/*
 * Spins a transform around rotationAxis when touched, with an angular velocity that decays
 * linearly back to zero, or swings it as a pendulum whose amplitude follows that velocity.
 * OnTouchStart and ApplyVelocity add clamped velocity, and Tick turns the velocity into an angle
 * each frame, drives an optional loop sound, and either writes the rotation onto the transform
 * relative to the rest pose captured in Setup or stores it for GetCurrentAppliedRotation. An
 * accepted touch also plays a one-shot sound and fires every linked trigger.
 */
using UnityEngine;

public class SimpleRotateInteractible : SimpleAnimationInteractible 
{
    [Header ("References")]
	public Transform rotationTransform;
	public bool spammable;

	[Header ("Touch")]
    public Vector2 velocityOnTouch = new Vector2(100f, 200f);
	
	[Header ("Rotation Settings")]
	public float directionMultiplier = 1f;
	public Vector3 rotationAxis = Vector3.forward;
	public float maxAngularVelocity = 1000f;
	public float dampening = 100f;
	public bool applyOnTransform = true;

	[Header ("Pendulum Settings")]
	public float pendulumSpeed = 10f;
	public bool hasPendulumMotion = false;

	[Header ("Sound")]
	public SALoop soundEffectLoop;
	public bool playContinousLoop;
	public SAEffect soundEffect;
	private SASource _soundEffectSource;

	[Header ("Trigger")]
	public SimpleTriggerInteractible[] triggerInteractible;

	Quaternion _initLocalRot;
	/// <summary>
	/// Degrees per second, kept within plus or minus maxAngularVelocity.
	/// </summary>
	float _angularVelocity = 0;
	float _currentRotationAngle = 0f;

	/// <summary>
	/// Time of the last push; the pendulum phase is measured from it.
	/// </summary>
	float _timeOnTouch;

	Quaternion _appliedRotation = Quaternion.identity;

	SASource effectSource;

	public override void Init() {
		base.Init();
		if(rotationTransform == null) 
			rotationTransform = transform;
	}

	public override void Setup() {
		base.Setup();
		_initLocalRot = rotationTransform.localRotation;
	}

	public void ApplyVelocity(float applyVelocity) {
		_angularVelocity += applyVelocity * directionMultiplier;
		_angularVelocity = Mathf.Clamp(_angularVelocity, -maxAngularVelocity, maxAngularVelocity);
		_timeOnTouch = Time.time;
	}

	public override void Tick() {
		base.Tick();

		// Linear decay toward zero without overshoot: at 150 with dampening 100 the spin stops
		// after 1.5 s.
		if(_angularVelocity > 0) {
			_angularVelocity -= Time.deltaTime * dampening;
			if(_angularVelocity < 0) _angularVelocity = 0f;
		} else if(_angularVelocity < 0) {
			_angularVelocity += Time.deltaTime * dampening;
			if(_angularVelocity > 0) _angularVelocity = 0f;
		}

		if(!hasPendulumMotion) {
			_currentRotationAngle += _angularVelocity * Time.deltaTime; 
			_currentRotationAngle = _currentRotationAngle % 360f; // wrap back around after 360f
			if(_currentRotationAngle < -360f) {
				_currentRotationAngle = 360f - _currentRotationAngle;
			}
		} else {
			// Sine of the time since the last push, scaled by velocity as a fraction of the
			// maximum, so the swing shrinks as dampening drains the velocity; the Lerp at 10 times
			// deltaTime eases the angle toward it.
			float pendulumAngle = Mathf.Sin((_timeOnTouch - Time.time) * pendulumSpeed) * (_angularVelocity / maxAngularVelocity) * directionMultiplier;
			_currentRotationAngle = Mathf.Lerp(_currentRotationAngle, pendulumAngle, 10f * Time.deltaTime);
		}

		if(soundEffectLoop != null) {
			if(playContinousLoop) {
				_soundEffectSource = AudioManager.PlayLoop(soundEffectLoop, _soundEffectSource, transform.position);	
			} else {
				// Loop volume follows spin speed: at 500 of a 1000 maximum it is 0.3.
				float volumeMod = (_angularVelocity / maxAngularVelocity) * 0.6f;
				_soundEffectSource = AudioManager.PlayLoop(soundEffectLoop, _soundEffectSource, rotationTransform.position, volumeMod, float.MinValue);
			}
		}

		Quaternion newRotation = Quaternion.AngleAxis(_currentRotationAngle, rotationAxis);
		if(applyOnTransform) {
			rotationTransform.localRotation = _initLocalRot * newRotation;
		} else {
			_appliedRotation = newRotation;
		}
	}

	public override void OnTouchStart(STTouch touch) {
		base.OnTouchStart(touch);
		
		// Unless spammable, touches are ignored while the object is still turning.
		if(!spammable && !Mathf.Approximately(_angularVelocity,0f)) {
			return;
		}

		if (soundEffect != null) {
			if (effectSource != null)
				SingleBehaviour<SimplyAudio>.Instance.StopSource (effectSource, 0f);
			
			effectSource = SingleBehaviour<SimplyAudio>.Instance.PlayEffect (soundEffect, 1f);		
		}

		if(triggerInteractible != null && triggerInteractible.Length > 0) {
			for(int i = 0; i < triggerInteractible.Length; i++) {
				triggerInteractible[i].Trigger();
			}
		}
		
		// Adds a random amount between the two components of velocityOnTouch, signed by
		// directionMultiplier.
		_angularVelocity += Random.Range(velocityOnTouch.x, velocityOnTouch.y) * directionMultiplier;
		if(_angularVelocity > maxAngularVelocity) {
			_angularVelocity = maxAngularVelocity;
		} else if(_angularVelocity < -maxAngularVelocity) {
			_angularVelocity = -maxAngularVelocity;
		}

		_timeOnTouch = Time.time;
	}

	public override void OnTouchUpdate(STTouch touch) {
		base.OnTouchUpdate(touch);
	}

	public override void OnTouchEnd(STTouch touch) {
		base.OnTouchEnd(touch);
	}

	public float GetNormalizedAngularVelocity() {
		return _angularVelocity / maxAngularVelocity;
	}

	public Quaternion GetCurrentAppliedRotation() {
		return _appliedRotation;
	}
}
