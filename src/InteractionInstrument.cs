/*
 * Base behaviour for a touchable part of the basement monster: it turns touches into sounds,
 * particles, monster animations and bone controller state, and maps values onto instrument tracks
 * through SetTrackObjectValue. Initialize must run first, since it caches the animation, audio hub
 * and particle references that the touch handlers use, and it subscribes OnBeat to the beat
 * instrument's marker events, which OnDisable removes. The touch field must hold the active touch
 * while OnTouchStart, OnTouchUpdate and OnTouchEnd run, because each of them reads it.
 * FrameLateUpdate keeps the touch point on the bone each frame and, when the bone scales on
 * selection, combines a selection scale with a beat pulse into its scale target. Subclasses
 * override the touch and frame methods and call the base versions.
 */
using System;
using UnityEngine;

public class InteractionInstrument : MasterBehaviour
{
	public enum InstrumentValueType
	{
		None,
		Volume,
		MasterPitch,
		FlangeDepth,
		MuffleBass,
		MasterHighpass,
		MasterLowpass
	}

	public enum TouchSound
	{
		None,
		BodyPartGeneral
	}

	public enum TouchLoopSound
	{
		None,
		MouthMove
	}

	/// <summary>
	/// Depth at which subclasses project the touch's screen position into world space; it is
	/// static, so changing it affects every instrument at once.
	/// </summary>
	public static float TouchDistance = 20f;

	[NonSerialized]
	public bool isAvailableForTouches = true;

	[Header("References")]
	public InstrumentTrackObject trackObject;

	public Transform transformRef;

	public BoneControllerObject boneController;

	public Collider col;

	public JiggleBone jiggleBone;

	public Transform touchTransform;

	protected Transform _jiggleTransform;

	[NonSerialized]
	public STTouch touch;

	[NonSerialized]
	protected BasementMonsterAnimation _monsterAnimation;

	[NonSerialized]
	protected BasementMonsterLookAt _monsterLookAt;

	[NonSerialized]
	protected BasementAudioHub _basementAudioHub;

	[Header("Touch Behaviour")]
	public bool receiveTouchByDistance = true;

	public bool onlyPlaysInstrumentOnTouch;

	public InstrumentNoteSequence touchNotes;

	[NonSerialized]
	internal float _touchValueMultiplier = 1f;

	public bool playPokeAnimation;

	public TouchSound touchSound;

	public TouchLoopSound touchLoopSound;

	private SASource _touchLoopSource;

	/// <summary>
	/// Ramps between 0 and 1 at 4 per second, up while the finger moves and down while it rests,
	/// and drives both the volume and the pitch of the dragging loop.
	/// </summary>
	private float _touchLoopVolumeMultiplier;

	[Header("Instrument Blocking")]
	public InteractionInstrument blockInstrumentOnThisTouch;

	[Header("Touch Animations")]
	public AnimationReactionObject animationObject;

	public AnimationClip touchStartAnimation;

	public AnimationClip touchEndAnimation;

	public AnimationClip tapAnimation;

	/// <summary>
	/// OnTouchEnd plays touchEndAnimation only when the bone's amountRepositioned is above this
	/// value; the default of -1 lets any non-negative amount pass.
	/// </summary>
	public float endAnimationBoneRepositionThreshold = -1f;

	private ParticleSystem _touchMusicalParticles;

	[Header("Touch Particles")]
	public bool playTouchMusicParticles = true;

	public InstrumentValueType valueType = InstrumentValueType.Volume;

	[Header("First Track")]
	public AnimationCurve curveValue;

	[Header("Second Track")]
	public InstrumentTrackObject secondaryTrackObject;

	public InstrumentValueType secondaryValueType = InstrumentValueType.Volume;

	public AnimationCurve secondaryCurveValue;

	public bool fadeOutFirstTrack = true;

	public bool fadeOutSecondTrack = true;

	[Header("Third Track")]
	public InstrumentTrackObject thirdTrackObject;

	public InstrumentValueType thirdValueType = InstrumentValueType.Volume;

	public AnimationCurve thirdCurveValue;

	public AnimationCurve thirdClipPitchValue;

	[Header("Touch Transform")]
	public Vector3 touchPositionOffset;

	[Header("Beat Matching")]
	public InstrumentTrackObject beatInstrument;

	public AnimationCurve beatScalingCurve;

	public float beatScaleTime = 0.4f;

	public bool alternateBeatScale;

	[MinMaxRange(0f, 2f)]
	public Vector2 alternatingBeatScale = new Vector2(0.5f, 1f);

	/// <summary>
	/// Progress through beatScalingCurve, from 0 to 1. OnBeat resets it to 0 and FrameLateUpdate
	/// advances it over beatScaleTime seconds.
	/// </summary>
	private float _beatScaleT;

	private float _beatScaleSmooth;

	private int _currentBeat;

	private float _altBeatScale = 1f;

	[Header("Analytics Tracking")]
	public Tracking.FeatureTouches bodyPart;

	/// <summary>
	/// Selection progress, which moves toward 1 while touched and toward 0 after release at
	/// 1/scaleTime per second. _scaleWeightT moves four times faster and weights the selection
	/// scale against the unselection scale.
	/// </summary>
	private float _scaleT;

	private float _smoothScaleT;

	private float _scaleWeightT;

	private float _selectScale;

	private float _unselectScale;

	private bool isAchivEye;

	[Header("Monster Look At")]
	public bool monsterLookAt = true;

	public float lookAtZ = 20f;

	protected float _touchTimer;

	public virtual void Initialize()
	{
		_monsterAnimation = RootBehaviour<Game>.Instance.basement.basementMonster.monsterAnimation;
		_basementAudioHub = AudioHub.basementAudioHub;
		_touchMusicalParticles = RootBehaviour<Game>.Instance.basement.touchMusicalParticles;
		touchTransform = base.transform;
		// Order matters here: transformRef is taken from the bone controller before the fallback
		// to this transform, so the bone wins when one is set, and the touch transform is placed
		// at the bone plus the offset before the first frame.
		if (boneController != null)
		{
			transformRef = boneController.mainBone;
			touchTransform.position = transformRef.position + touchPositionOffset;
		}
		if (transformRef == null)
		{
			transformRef = base.transform;
		}
		if (col == null)
		{
			col = GetComponentInChildren<Collider>();
		}
		if (jiggleBone == null)
		{
			jiggleBone = GetComponentInChildren<JiggleBone>();
		}
		if (jiggleBone != null)
		{
			_jiggleTransform = jiggleBone.transform;
		}
		if (beatInstrument != null && beatInstrument.audioMarkerData != null)
		{
			// Each marker restarts the beat pulse that FrameLateUpdate reads; the subscription is
			// removed again in OnDisable.
			beatInstrument.audioMarkerData.OnMarkerTrigger += OnBeat;
		}
	}

	private void OnDisable()
	{
		if (beatInstrument != null && beatInstrument.audioMarkerData != null)
		{
			beatInstrument.audioMarkerData.OnMarkerTrigger -= OnBeat;
		}
	}

	internal void SetTrackObjectValue(InstrumentTrackObject trackObj, InstrumentValueType valType, float val)
	{
		// The multiplier is applied before dispatch, so with a multiplier of 0.5 a curve value of
		// 0.8 sets the volume to 0.4. None matches no case and sets nothing.
		val *= _touchValueMultiplier;
		switch (valType)
		{
		case InstrumentValueType.Volume:
			trackObj.SetAudioVolume(val);
			break;
		case InstrumentValueType.MasterPitch:
			trackObj.SetMasterPitch(val);
			break;
		case InstrumentValueType.MasterHighpass:
			trackObj.SetMasterHighpass(val);
			break;
		case InstrumentValueType.MasterLowpass:
			trackObj.SetMasterLowpass(val);
			break;
		case InstrumentValueType.FlangeDepth:
			trackObj.SetFlangeDepth(val);
			break;
		case InstrumentValueType.MuffleBass:
			trackObj.SetMuffleBass(val);
			break;
		}
	}

	internal void SetClipPitchValue(InstrumentTrackObject trackObj, float pitchVal)
	{
		trackObj.SetClipPitch(pitchVal);
	}

	public virtual void OnTouchStart()
	{
		if (touchNotes != null)
		{
			touchNotes.Play();
		}
		if (animationObject != null)
		{
			animationObject.play = true;
		}
		if (touchSound == TouchSound.BodyPartGeneral)
		{
			AudioManager.PlayEffect(_basementAudioHub.bodyPartGeneralGrab, touch);
		}
		if (boneController != null)
		{
			boneController.hasTouch = true;
		}
		_touchTimer = 0f;
		if (playTouchMusicParticles)
		{
			// Places the musical particles halfway between the bone and the finger while keeping
			// the finger's depth; a bone at (0,2,10) and a finger at (2,0,4) give (1,1,4).
			Vector3 fingerPos = touch.ScreenPositionAtZ(4f);
			Vector3 particlePos = (boneController.mainBone.position + fingerPos) / 2f;
			particlePos.z = fingerPos.z;
			_touchMusicalParticles.transform.position = particlePos;
			_touchMusicalParticles.Play(true);
		}
		if (touchStartAnimation != null)
		{
			_monsterAnimation.PlayAnimation(touchStartAnimation, false);
		}
		if (blockInstrumentOnThisTouch != null)
		{
			// The linked instrument stays blocked until OnTouchEnd sets its flag back.
			blockInstrumentOnThisTouch.isAvailableForTouches = false;
		}
	}

	public virtual void OnTouchUpdate()
	{
		// A move of more than one unit, measured as squared distance between frames, counts as
		// dragging.
		if ((touch.Position - touch.PrevPosition).sqrMagnitude > 1f)
		{
			_touchLoopVolumeMultiplier = Mathf.Min(_touchLoopVolumeMultiplier + Time.deltaTime * 4f, 1f);
		}
		else
		{
			_touchLoopVolumeMultiplier = Mathf.Max(_touchLoopVolumeMultiplier - Time.deltaTime * 4f, 0f);
		}
		if (touchLoopSound == TouchLoopSound.MouthMove)
		{
			// The returned source is stored and passed back on the next frame. Volume follows the
			// multiplier, and pitch runs from 0.2 at rest to 1.2 at full drag.
			_touchLoopSource = AudioManager.PlayLoop(_basementAudioHub.mouthDraggingLoop, _touchLoopSource, transformRef.position, _touchLoopVolumeMultiplier, 0.2f + _touchLoopVolumeMultiplier);
		}
		_touchTimer += Time.deltaTime;
	}

	public virtual void OnTouchEnd()
	{
		// Analytics are recorded on every touch end; isAchivEye limits the eye achievement call to
		// once per instance.
		Tracking.CatchTouches(bodyPart);
		if (bodyPart == Tracking.FeatureTouches.Eyes && !isAchivEye)
		{
			Achievements.SetAchievementCompleted(Achievements.AchievementsList.eyballSound);
			isAchivEye = true;
		}
		if (animationObject != null)
		{
			animationObject.play = false;
		}
		if (touchSound == TouchSound.BodyPartGeneral)
		{
			AudioManager.PlayEffect(_basementAudioHub.bodyPartGeneralRelease, touch);
		}
		if (boneController != null)
		{
			boneController.hasTouch = false;
		}
		// A touch shorter than STTouch.timeForTap also counts as a tap, handled after the release
		// steps above.
		if (_touchTimer < STTouch.timeForTap)
		{
			OnTap();
		}
		if (touchEndAnimation != null && boneController != null && boneController.amountRepositioned > endAnimationBoneRepositionThreshold)
		{
			_monsterAnimation.PlayAnimation(touchEndAnimation, false);
		}
		if (blockInstrumentOnThisTouch != null)
		{
			blockInstrumentOnThisTouch.isAvailableForTouches = true;
		}
	}

	public virtual void OnTap()
	{
		if (tapAnimation != null)
		{
			_monsterAnimation.PlayAnimation(tapAnimation, false);
		}
	}

	public virtual void FrameLateUpdate()
	{
		// When another instrument blocks this one mid-touch, the touch is ended and dropped here,
		// so the rest of this frame and later frames run the released branches.
		if (!isAvailableForTouches && touch != null)
		{
			OnTouchEnd();
			boneController.hasTouch = false;
			touch = null;
		}
		touchTransform.position = transformRef.position + touchPositionOffset;
		if (_jiggleTransform != null)
		{
			// Copies the jiggle bone's local rotation quaternion components, with x and y swapped,
			// into the controller's jiggleAmount; these values are quaternion components, not
			// angles.
			Vector3 localRotation = Vector3.zero;
			localRotation.x = _jiggleTransform.localRotation.y;
			localRotation.y = _jiggleTransform.localRotation.x;
			boneController.jiggleAmount = localRotation;
		}
		// Everything below only drives scaleTarget, so bones without selection scaling stop here.
		if (!boneController.scaleOnSelection)
		{
			return;
		}
		if (touch != null)
		{
			// With a scaleTime of 0.5, _scaleT reaches 1 after 0.5 s, while _scaleWeightT rises at
			// 8 per second and, once clamped below, saturates after 0.125 s.
			if (_scaleT < 1f)
			{
				_scaleT += Time.deltaTime / boneController.scaleTime;
				_scaleWeightT += Time.deltaTime / boneController.scaleTime * 4f;
			}
			else
			{
				_scaleT = 1f;
			}
			// Only the selection scale is refreshed while touched, and only the unselection scale
			// after release, so the other one keeps its last value for the blend below.
			_smoothScaleT = Mathf.Lerp(_smoothScaleT, _scaleT, 12f * Time.deltaTime);
			_selectScale = boneController.selectionScaleCurve.Evaluate(_smoothScaleT);
		}
		else
		{
			if (_scaleT > 0f)
			{
				_scaleT -= Time.deltaTime / boneController.scaleTime;
				_scaleWeightT -= Time.deltaTime / boneController.scaleTime * 4f;
			}
			else
			{
				_scaleT = 0f;
			}
			_smoothScaleT = Mathf.Lerp(_smoothScaleT, _scaleT, 12f * Time.deltaTime);
			_unselectScale = boneController.unselectionScaleCurve.Evaluate(_smoothScaleT);
		}
		_scaleWeightT = Mathf.Clamp01(_scaleWeightT);
		if (beatInstrument != null)
		{
			if (_beatScaleT < 1f)
			{
				_beatScaleT += Time.deltaTime / beatScaleTime;
				if (_beatScaleT > 1f)
				{
					_beatScaleT = 1f;
				}
			}
			// The beat pulse is multiplied by 1 - _scaleWeightT, so it fades out as the part is
			// selected and is zero at full weight.
			_beatScaleSmooth = Mathf.Lerp(_beatScaleSmooth, beatScalingCurve.Evaluate(_beatScaleT) * _altBeatScale, 10f * Time.deltaTime) * (1f - _scaleWeightT);
		}
		// At a weight of 0.25, with an unselect scale of 1.0 and a select scale of 1.4, the base
		// scale is 1.1, and the current beat pulse is added to it.
		boneController.scaleTarget = Mathf.Lerp(_unselectScale, _selectScale, _scaleWeightT) + _beatScaleSmooth;
	}

	public virtual void OnBeat()
	{
		_beatScaleT = 0f;
		_currentBeat++;
		if (alternateBeatScale)
		{
			// Odd beat counts use the upper bound and even counts the lower one, so the first
			// beat, with a count of 1, uses alternatingBeatScale.y.
			_altBeatScale = ((_currentBeat % 2 != 0) ? alternatingBeatScale.y : alternatingBeatScale.x);
		}
	}

	/// <summary>
	/// Empty in this class; subclasses override it to drop their drag offset.
	/// </summary>
	public virtual void BrainReset()
	{
	}
}
