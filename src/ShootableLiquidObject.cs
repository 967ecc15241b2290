/*
 * Drives one liquid balloon through its life: it rolls in along an intro spline to a slot in a
 * stacked lane, rests there, and can be grabbed and dragged by a touch, then is either dropped
 * back or thrown along a bent arc at a monster target. Two private enums (introduction state and
 * shoot state) decide what Tick does each frame. The touch callbacks StartTouch, UpdateTouch and
 * EndTouch switch those states, and the pool calls UpdateTargetPosition to re-stack resting
 * balloons. Intro, dragging, throwing and lane stacking all write _targetPosition, and Tick turns
 * it into the transform position. Setup must run first because it reads poolRef and jiggleBoneRef,
 * and Reset must run before StartIntroduction because Reset fetches the Rigidbody that
 * StartIntroduction makes kinematic.
 */
using UnityEngine;
using PlaygroundSplines;

public class ShootableLiquidObject : MasterBehaviour {
	/// <summary>
	/// While resting, Tick rolls this transform to match the distance moved. Its local space also
	/// gives the point that the balloon deform leans toward.
	/// </summary>
	public Transform				rotationTransform;
	
	[System.NonSerialized]
	public JiggleBone				jiggleBoneRef;
	
	[System.NonSerialized]
	public ShootablePool			poolRef;
	
	[System.NonSerialized]
	public PlaygroundSpline			introPathRef;
	
	[System.NonSerialized]
	public Collider					colliderRef;
	
	[System.NonSerialized]
	public TrailReferences			trailRef;
	
	/// <summary>
	/// Passed to poolRef.ClampFromHeldShootables so the pool can tell which held shootable is
	/// asking.
	/// </summary>
	private ShootableLiquidObject	_this;
	private Rigidbody				_rigidbody;
	private LiquidBalloon			_liquidBalloon;
	private Transform				_jiggleBoneTransform;
	
	/// <summary>
	/// Created in StartIntroduction only when null, and destroyed in Recycle, so one shadow lives
	/// from intro to recycle.
	/// </summary>
	private ShadowManager.Shadow _shadow;
	
	private IntroductionState		_introductionState;
	/// <summary>
	/// _splineProgress is linear intro time. _splineProgressCurved is that time after the pool's
	/// speed curve, and it is used as the spline parameter.
	/// </summary>
	private float					_splineProgress;
	private float					_splineProgressCurved;
	
	private int						_activeShootablesBeforeThis;
	private int						_previousActiveShootables;
	
	private ShootState				_shootState;
	/// <summary>
	/// Eases toward 1 while dragging and toward 0 otherwise. It scales how much of the fly-path
	/// shadow offset is used.
	/// </summary>
	private float					_inRailIdleWeight;
	
	private Vector3					_startingPosition;
	
	private float					_touchDeltaMagnitude;
	private float					_trajectoryProgress;
	/// <summary>
	/// Lies between 1 and 1.2, set from the touch speed in UpdateTouch. A higher value makes the
	/// throw faster and the arc flatter.
	/// </summary>
	private float					_trajectorySpeedMultiplier = 1.0f;
	
	private Vector3					_trajectoryPositionStart;
	/// <summary>
	/// Peak sideways and upward offset of the arc, applied with a sine so it is zero at both ends
	/// of the flight.
	/// </summary>
	private Vector3					_trajectoryBending;
	private Vector3					_trajectoryPositionEnd;
	private Vector2					_touchBending;
	
	/// <summary>
	/// While set, the resting branch of Tick plays a drop from _positionOnDropStart back to
	/// _startingPosition instead of easing there.
	/// </summary>
	private bool					_cameFromDragging;
	private float					_dragDropTime;
	private Vector3					_positionOnDropStart;
	private STTouch					_touch;
	private Vector2					_initTouchPos;
	private Vector2					_prevTouchPos;
	private Vector2					_currentTouchPos;
	private Vector3					_touchRepositionVelocity = Vector3.zero;
	private Vector3					_initTouchWorldPosition;
	private Vector3					_hangPosition;
	private Vector2					_touchPosAtDepth;
	
	private ParticleEffectPooled	_potionHitParticleEffect;
	
	private SASource				_balloonRollingLoopSource;
		
	[System.NonSerialized]
	public bool						isAvailable;
	
	[System.NonSerialized]
	public bool						canGrab;

	private Vector3					_targetPosition;
	private float					_SHADOW_PATH_OFFSET = -0.35f;
	private float					_SHADOW_PATH_OFFSET_ONLOADED = -0.2f;
	
	private Vector3					_SHADOW_END_INTRO_PATH_OFFSET = new Vector3(0f,0.15f,-0.1f);
	private Vector3 				_SHADOW_FLY_PATH_OFFSET = new Vector3(0f,0f,-0.1f);

	/// <summary>
	/// Both offsets are added to the rest position and decay by one unit per second in Tick. For
	/// example, 0.5 becomes zero after half a second.
	/// </summary>
	[System.NonSerialized]
	public float					offsetPositionX;
	
	[System.NonSerialized]
	public float					introBouncePositionX;
	
	private Vector3					_currentOffsetPosition;
	
	private Vector3					_monsterTargetPosition;
	
	private Vector3					_initScale;
	
	private int						_colorSet1ID;
	private int						_colorSetID;
	
	private Vector3					_smoothDeformPosition;
	private float					_smoothDeformAmount;
	
	private Vector3					_prevPos;

	private float					_squashing;
	private float					_squashTarget;

	private Vector3 				_touchWorldRepositionSmoothed;
	private SASource 				_source;
	
	private ShootType				_shootType;

	private float					_timeOnStartTouch;

	private float					_introductionSplineEndTime;
	
	/// <summary>
	/// Lane-stacking progress. It can start negative so that balloons further back start later, and
	/// it becomes finished once it passes 1.
	/// </summary>
	private float					_laneStackingT;
	private float					_smoothLaneStackingT;
	private Vector3 				_positionOnLaneStackChange;
	
	private bool					_isSettingLanePositionChange;
	
	private int						_shootablesOnLaneStackChange;
	
	private AnimationCurve			_laneStackCurve;

	private enum IntroductionState {
		None,
		Introducing,
		Idle
	}
	
	private enum ShootState {
		Idle,
		Dragging,
		Shooting
	}
	
	private enum ShootType {
		None,
		Slingshot,
		Flick
	}
	
	/// <summary>
	/// Caches references from the pool and the jiggle bone, and the shader property ids used later
	/// to colour the hit particles. poolRef and jiggleBoneRef must already be assigned.
	/// </summary>
	public override void Setup () {
		_this					= this;
		_liquidBalloon			= GetComponent<LiquidBalloon>();
		 
		_potionHitParticleEffect = poolRef.potionHitParticleEffect;
		_jiggleBoneTransform	= jiggleBoneRef.transform;

		_colorSet1ID			= Shader.PropertyToID("_ColorSet1");
		_colorSetID				= Shader.PropertyToID("_ActColorSet");
	}
	
	/// <summary>
	/// Returns the balloon to a fresh, non-touched, non-intro state with physics active and no
	/// deform. This is where _rigidbody is fetched for later calls.
	/// </summary>
	public void Reset() {
		_touch					= null;
		_introductionState		= IntroductionState.None;
		_splineProgress			= 0f;
		_splineProgressCurved	= 0f;
		_shootState				= ShootState.Idle;
		_trajectoryProgress		= 0f;
		_trajectorySpeedMultiplier	= 1.0f;
		
		_rigidbody				= GetComponent<Rigidbody>();
		_rigidbody.isKinematic	= false;
		
		_smoothDeformPosition	= Vector3.zero;
		_smoothDeformAmount		= 0f;
		
		if( _liquidBalloon != null ) {
			_liquidBalloon.SetDeform(_smoothDeformPosition, _smoothDeformAmount);
		}
	}

	/// <summary>
	/// Releases the shadow so the next StartIntroduction creates a new one.
	/// </summary>
	public void Recycle() {
		if( _shadow != null ) {
			_shadow.Destroy();
			_shadow = null;
		}
	}

	/// <summary>
	/// Per-frame driver. It updates the side offset, then the intro, idle or shooting motion, then
	/// position, squash and the shadow offset, in that order.
	/// </summary>
	public override void Tick () {
		if(_introductionState != IntroductionState.Introducing) {
			// Outside the intro, the visible offset eases toward the decaying side offsets at a
			// rate of 8 per second. During the intro it is held at zero.
			_currentOffsetPosition = Vector3.Lerp(_currentOffsetPosition, new Vector3(offsetPositionX+introBouncePositionX, 0f), 8f * Time.deltaTime);
			if(offsetPositionX > 0f) {
				offsetPositionX -= Time.deltaTime;
				if(offsetPositionX < 0f) {
					offsetPositionX = 0f;
				}
			}
			if(introBouncePositionX > 0f) {
				introBouncePositionX -= Time.deltaTime;
				if(introBouncePositionX < 0f) {
					introBouncePositionX = 0f;
				}
			}
		} else {
			_currentOffsetPosition = Vector3.zero;
		}
		
		if(_introductionState == IntroductionState.Introducing) {
			// fix bug if user has fast device and first balloon come early and camera is not targetting the start of the line
			bool cameraTargetIsStart = poolRef.cameraController.GetCameraTargetID() == 1 && poolRef.cameraController.CameraTimeIsOne();
			// When the camera already shows the start of the line, the roll skips ahead to half
			// its timeline.
			if(_splineProgress < 0.5f && cameraTargetIsStart) {
				_splineProgress = 0.5f;
			}
			
			float normalLength			= poolRef.introductionTime;
			
			// The rate is shortened by how early this balloon stops on the path. With
			// introductionTime 2 and an end time of 0.8, progress gains deltaTime/1.8 each frame
			// instead of deltaTime/2.
			_splineProgress				+= Time.deltaTime / (normalLength-(1f-_introductionSplineEndTime));
			// Progress is divided by the curve's duration so that the curve is sampled across its
			// whole length.
			_splineProgressCurved		= poolRef.introductionSpeedCurve.Evaluate(_splineProgress / poolRef.introductionSpeedCurve.Duration());
 
			_targetPosition				= introPathRef.GetPoint(_splineProgressCurved);

			float pan = AudioManager.GetPan(transform.position, RootBehaviour<Game>.Instance.mainCamera) ;
            float vol = AudioManager.GetVolume(transform.position, RootBehaviour<Game>.Instance.mainCamera);

            // When the curved parameter reaches this balloon's slot, the position snaps to the
            // slot and EndIntroduction moves the state to Idle. The shadow lock and rolling loop
            // below still run for this last frame.
            if ( _splineProgressCurved >= _introductionSplineEndTime ) {
				Vector3 introEndPnt		= introPathRef.GetPoint(_introductionSplineEndTime);
				
				_targetPosition			= introEndPnt;
				// The rail-end sound plays only when the balloon is loud enough from the camera,
				// meaning a volume above 0.5.
				if (vol > 0.5f) {
					AudioManager.PlayEffect (AudioHub.lab.ballonRailEnd, pan);
				}
				EndIntroduction(_targetPosition);
			}
			
			// shadow
			_shadow.LockShadowPlane(_targetPosition.y+_SHADOW_PATH_OFFSET, false);
			
			// PlayLoop returns the source, and that source is passed back in each frame so one
			// looping sound is kept.
			_balloonRollingLoopSource = AudioManager.PlayLoop (AudioHub.lab.balloonRollingLoop, _balloonRollingLoopSource, pan, vol);
		}
		
		
		// Rolling: the rotation axis is built from the movement direction, and the angle is 200
		// degrees per unit moved. A move of 0.01 turns the balloon 2 degrees.
		if(_shootState == ShootState.Idle) {
			Vector3 diff			= trans.position - _prevPos;
			Vector3 rotAxis			= diff.normalized;
			rotAxis					= new Vector3(-rotAxis.z, rotAxis.y, -rotAxis.x);
			Debug.DrawRay(trans.position, rotAxis, Color.blue);
			rotationTransform.Rotate(rotAxis, diff.magnitude*200f);
			_prevPos				= trans.position;
			
			// Lerp clamps its factor, so t is 0 until the curved progress reaches 90% of the end
			// time and rises to 1 at the end time. With an end time of 0.8, it ramps between 0.72
			// and 0.8, turning the balloon to face forward.
			float t					= Mathf.Lerp(0f, 1f, (_splineProgressCurved-_introductionSplineEndTime*0.9f) / (_introductionSplineEndTime * 0.1f));
			rotationTransform.rotation = Quaternion.Lerp(rotationTransform.rotation, Quaternion.LookRotation(Vector3.forward, rotationTransform.up), t);
			
			// After a throw or a drag, the deform fades out by one unit per second while its lean
			// point eases back to the centre.
			if(_smoothDeformAmount > 0f) {
				_smoothDeformAmount	-= Time.deltaTime;
				if(_smoothDeformAmount < 0f) {
					_smoothDeformAmount = 0f;
				}
				_smoothDeformPosition	= Vector3.Lerp(_smoothDeformPosition, Vector3.zero, 12f*Time.deltaTime);
				_liquidBalloon.SetDeform(_smoothDeformPosition, _smoothDeformAmount);
			}
		}
		
		// Flight progress advances at the speed multiplier over the pool's shooting time. With a
		// multiplier of 1.2, the flight ends in 1/1.2 of shootingTime.
		if(_shootState == ShootState.Shooting) {
			float oldTrajectoryProgress		= _trajectoryProgress;
			float normalTime				= poolRef.shootingTime;
			
			_trajectoryProgress				+= Time.deltaTime*_trajectorySpeedMultiplier/normalTime;
			
			const float HIDE_SHADOW_TIME 	= 0.05f;
			// Runs only on the frame the progress crosses 0.05. It swaps the shadow to the
			// colour-only material and pins it to the floor height.
			if(oldTrajectoryProgress < HIDE_SHADOW_TIME && _trajectoryProgress >= HIDE_SHADOW_TIME) {
				_shadow.SetMaterial(SingleBehaviour<ShadowManager>.Instance.shadowColorOnlyMaterial);
				// Lock shadow on floor
				_shadow.LockShadowPlane(RootBehaviour<Game>.Instance.laboratoryRoom.floorTransform.position.y, false);
			}
			
			_targetPosition					= TrajectoryPosition(Mathf.Clamp01(_trajectoryProgress));
			
			// During flight, the balloon leans toward the next arc point in its own local space,
			// with the deform amount capped at 0.1.
			Vector3 diff					= rotationTransform.InverseTransformPoint(_targetPosition);
			_smoothDeformPosition			= Vector3.Lerp(_smoothDeformPosition, diff, 12f*Time.deltaTime);
			
			if(_smoothDeformAmount < 0.1f) {
				_smoothDeformAmount			+= Time.deltaTime;
				if(_smoothDeformAmount > 0.1f) {
					_smoothDeformAmount = 0.1f;
				}
			}
			
			_liquidBalloon.SetDeform(_smoothDeformPosition, _smoothDeformAmount);
			
			// Finishing the flight plays the hit effect and returns this balloon to the pool.
			if(_trajectoryProgress >= 1f) {
				EndShooting();
			}
		}
		
		// A squash of 1 would lower the balloon by 0.2 so that it stays on its base while
		// flattened.
		Vector3 squashOffset				= new Vector3(0f, -_squashing*0.2f, 0f);
		// Resting: either the drop animation after a cancelled drag, or a smooth follow of the
		// rest position plus the side offset.
		if(_introductionState == IntroductionState.Idle && _shootState == ShootState.Idle) {
			if(_cameFromDragging) {
				_dragDropTime				= Mathf.Min(_dragDropTime + Time.deltaTime/poolRef.dropTime, 1f);
				float t						= poolRef.dropOnCancelCurve.Evaluate(_dragDropTime);
				_targetPosition				= Vector3.Lerp(_positionOnDropStart, _startingPosition, t);
				
				transform.position			= _targetPosition;
				
				// Mathf.Min caps the drop time at exactly 1, so this ends the drop on its last
				// frame.
				if(Mathf.Approximately(_dragDropTime, 1f)) {
					_cameFromDragging			= false;
				}
			} else {
				_targetPosition				= Vector3.Lerp(_targetPosition, _startingPosition+_currentOffsetPosition, 10f * Time.deltaTime);
				transform.position			= _targetPosition + squashOffset;
			}
		} else {
			// During the intro, dragging or shooting, the position is placed directly at the
			// computed target.
			transform.position				= _targetPosition + _currentOffsetPosition + squashOffset;
		}
		
		
		// squash
		_squashing							= Mathf.Lerp(_squashing, _squashTarget, 8f*Time.deltaTime);
		// Only the y scale shrinks with squash. The target decays by 6 per second, so a squash
		// target of 0.3 fades within 0.05 s while the actual squash eases after it.
		transform.localScale				= new Vector3(_initScale.x, _initScale.y*(1f-_squashing), _initScale.z);
		
		if(_squashTarget > 0f) {
			_squashTarget					-= Time.deltaTime*6f;
			if(_squashTarget < 0f) {
				_squashTarget				= 0f;
			}
		}

		// shadows
		if (_shadow != null) {

			// The offset is built from the previous frame's weight. It is kept only while dragging
			// or while fully resting, and is zero during the intro and flight.
			Vector3 currentOffset = _SHADOW_FLY_PATH_OFFSET * _inRailIdleWeight + _SHADOW_END_INTRO_PATH_OFFSET;


			float inRailIdleWeightTarget = (_shootState == ShootState.Dragging) ? 1f : 0f;
			if(_shootState == ShootState.Dragging) {
			} else if(_shootState == ShootState.Idle && _introductionState == IntroductionState.Idle) {
			} else { currentOffset *= 0f; }

			// The weight moves by 10 per second, reaching its target within 0.1 s.
			_inRailIdleWeight = Mathf.MoveTowards(_inRailIdleWeight, inRailIdleWeightTarget, Time.deltaTime*10f);

			_shadow.SetShadowOffset(currentOffset);
		}
	}
	
	/// <summary>
	/// Places the balloon at the path end shifted left by one ball width per balloon before it. For
	/// example, with 3 active and ballWidth 0.5, the slot is 1.0 left of the path end. With animate
	/// false, it is filled at once and the introduction ends immediately.
	/// </summary>
	public void StartIntroduction(int currentActiveShootables, bool animate = true) {
		if(animate) {
			AudioManager.PlayEffect (AudioHub.lab.balloonCompleted, 0f);
		} else {
			_liquidBalloon.Fill(_liquidBalloon.liquidCapacity, _liquidBalloon.liquid, null);
		}
		
		_activeShootablesBeforeThis		= currentActiveShootables-1;
		_previousActiveShootables 		= _activeShootablesBeforeThis;
		
		_shootablesOnLaneStackChange	= _activeShootablesBeforeThis;
		
		_introductionState				= IntroductionState.Introducing;
		_rigidbody.isKinematic			= true;
		_initScale						= transform.localScale;
		float ballTotalWidth			= poolRef.ballWidth*_activeShootablesBeforeThis;
		Vector3 introEndPnt				= introPathRef.GetPoint(1f);
		_targetPosition					= introEndPnt-new Vector3(ballTotalWidth,0f);
		_positionOnLaneStackChange		= _targetPosition;
		
		// Introducing have mixing colors and shadow
		if(_shadow == null) {
			// The shadow is sized to half the collider bounds, using the stencil material while on
			// the rail.
			_shadow						= ShadowManager.DoShadowFor(this.gameObject, _rigidbody.GetComponent<Collider>().bounds.size*0.5f, 0.15f);
			_shadow.SetMaterial(SingleBehaviour<ShadowManager>.Instance.stencilShadowMaterial);
			// Lock shadow on preview
			if(!animate) _shadow.LockShadowPlane(_SHADOW_PATH_OFFSET_ONLOADED, false);
		}
		
		// The spline parameter nearest the slot is where this balloon's roll stops.
		_introductionSplineEndTime		= introPathRef.ClosestTimeFromPoint(_targetPosition);
		
		
		if(!animate) {
			// Pushing progress past the curve's duration keeps the curve evaluated at its end if
			// anything reads it later.
			_splineProgress					= poolRef.introductionSpeedCurve.Duration()*1.1f;
			_splineProgressCurved			= _introductionSplineEndTime;
			EndIntroduction(introPathRef.GetPoint(_introductionSplineEndTime), animate);
		}
	}
	
	/// <summary>
	/// Makes the given point the rest position, enables grabbing, sets the sphere collider radius,
	/// and tells the pool to bounce the row.
	/// </summary>
	public void EndIntroduction(Vector3 introductionEndPosition, bool animate = true) {
		_startingPosition				= introductionEndPosition;
		_introductionState				= IntroductionState.Idle;
		
		canGrab							= true;
		
		(colliderRef as SphereCollider).radius = 0.65f;

		poolRef.BounceLeft();
	}
	
	public bool IsIntroducing() {
		return _introductionState == IntroductionState.Introducing;
	}
	
	/// <summary>
	/// The target decays in Tick, so a single call gives a short squash pulse.
	/// </summary>
	public void SetSquashTarget(float amount) {
		_squashTarget = amount;
	}
	
	/// <summary>
	/// Restores the trail timing, notifies the pool and starts the monster's animation set for this
	/// balloon's mix.
	/// </summary>
	private void StartShooting() {
		_shootState						= ShootState.Shooting;
		
		trailRef.RestoreInitTime();
		
		poolRef.OnShoot(this);
		
		RootBehaviour<Game>.Instance.laboratoryRoom.mixingController.ApplyAnimationSetOnMonster(_liquidBalloon.labMix);
		
		AudioManager.PlayEffect (AudioHub.lab.balloonThrow);
	}
	
	/// <summary>
	/// Colours the shared hit-particle material with the first colour of the balloon's colour set,
	/// plays it at the impact point, and then recycles this balloon.
	/// </summary>
	private void EndShooting() {
		Material sharedMat					= _potionHitParticleEffect.GetMaterial();
		int colorSetId						= _liquidBalloon.GetLiquidMaterial().GetInt(_colorSetID);
		sharedMat.SetColor(_colorSet1ID, RootBehaviour<Game>.Instance.laboratoryRoom.labMonsterColorSetController.ColorSetToColors(colorSetId).colors[0]);
		_potionHitParticleEffect.Play(transform.position);
		
		_shootState = ShootState.Idle;
		
		poolRef.RecycleShootable(this);
		
		RootBehaviour<Game>.Instance.laboratoryRoom.mixingController.PrepareMixResultOnMonster(_liquidBalloon.labMix);
		
		AudioManager.PlayEffect (AudioHub.lab.balloonHitMonster);
	}
	
	/// <summary>
	/// Straight lerp from start to end plus the bending scaled by sin(pi*t). At t 0.5 the full bend
	/// is added, and at 0 and 1 none. It also rewrites _trajectoryPositionEnd from the current
	/// touch bend, so OnDrawGizmos updates it too.
	/// </summary>
	private Vector3 TrajectoryPosition(float normalizedTime) {
		_trajectoryPositionEnd				= _monsterTargetPosition + new Vector3(-_touchBending.x, _touchBending.y);
		
		normalizedTime						= Mathf.Clamp01(normalizedTime);
		Vector3 pos							= Vector3.Lerp(_trajectoryPositionStart, _trajectoryPositionEnd, normalizedTime);
		pos									+= _trajectoryBending * Mathf.Sin(normalizedTime*Mathf.PI);
		
		return pos;
	}
	
	/// <summary>
	/// The touch delta becomes a screen fraction clamped to length 0.2. A 200 px upward delta on a
	/// 1000 px screen gives 0.2, so with a multiplier of 1 the upward bend is 1 + 1 + 0.1 = 2.1.
	/// </summary>
	private void UpdateAim(Vector2 touchDelta) {
		_touchBending			= new Vector2(touchDelta.x / Screen.width, touchDelta.y / Screen.height);
		_touchBending			= Vector2.ClampMagnitude(_touchBending, 0.2f);
		
		_trajectoryBending.x	= -_touchBending.x * (10f*_trajectorySpeedMultiplier);
		_trajectoryBending.y	= (1f/_trajectorySpeedMultiplier) + _touchBending.y * 5f + 0.1f;
		_trajectoryBending.z	= 0f;
	}
	
	/// <summary>
	/// While dragging, the jiggle bone follows the smoothed touch offset. A hang point trails below
	/// it within one ball width. The hang point is the visible ball position and the start of the
	/// arc, and the deform, squash and moving sound are derived from it.
	/// </summary>
	private void RepositionBallOnAim() {
		Vector2 touchDelta	= _prevTouchPos - _currentTouchPos;
		
		Vector3 moveDiff	= new Vector3(_touchPosAtDepth.x - _initTouchWorldPosition.x, _touchPosAtDepth.y - _initTouchWorldPosition.y);
		_touchWorldRepositionSmoothed	= Vector3.Lerp(_touchWorldRepositionSmoothed, moveDiff, 14f*Time.deltaTime);
		
		Vector3 ballWorldPosition		= _initTouchWorldPosition + _touchWorldRepositionSmoothed;
		
		// The bone is kept at least one ball width above the rest height.
		if( ballWorldPosition.y < _startingPosition.y+poolRef.ballWidth ) {
			ballWorldPosition.y		= _startingPosition.y+poolRef.ballWidth;
		}
		
		// Same point as the bone, but only clamped to the rest height. It is used for the deform
		// and its vertical weight.
		Vector3 touchDiff				= _initTouchWorldPosition + _touchWorldRepositionSmoothed;
		
		if( touchDiff.y < _startingPosition.y ) {
			touchDiff.y = _startingPosition.y;
		}
		
		_jiggleBoneTransform.position	= ballWorldPosition;
		
		// Equals 1 when the drag is level with or above the start, falling to 0 at one unit below.
		float yDistForSqueeze			= Mathf.Clamp01(moveDiff.y +1f);
		
		// Squash based on jiggle bone velocity
		_touchRepositionVelocity		+= new Vector3(Mathf.Abs(-touchDelta.x), Mathf.Abs(-touchDelta.y)) * 0.01f;
		// Grows by 0.01 per pixel of touch movement and decays each frame. It is limited to length
		// 3 and damped when dragged low.
		_touchRepositionVelocity		= Vector3.Lerp(_touchRepositionVelocity, Vector3.zero, Time.deltaTime);
		_touchRepositionVelocity		= Vector3.ClampMagnitude(_touchRepositionVelocity, 3f)*yDistForSqueeze;

		// Raw quaternion components of the bone's local rotation act as a swing direction. They
		// tilt the hang point and set the sound volume.
		Vector2 dir						= new Vector2(_jiggleBoneTransform.localRotation.y, _jiggleBoneTransform.localRotation.x);
		Vector2 vel						= new Vector2(dir.x*_touchRepositionVelocity.x, dir.y*_touchRepositionVelocity.y);
		
		// The hang point rests ballWidth/1.5 below the bone, offset by the swing, and is smoothed
		// at a rate of 12 per second.
		_hangPosition					= Vector3.Lerp(_hangPosition, ballWorldPosition - new Vector3(-vel.x, poolRef.ballWidth/1.5f+vel.y) , 12f*Time.deltaTime);
		
		if(_hangPosition.y < _startingPosition.y) {
			_hangPosition.y				= _startingPosition.y;
		}
		
		// stretch
		float maxStretch				= poolRef.ballWidth;
		float dist						= (ballWorldPosition-_hangPosition).magnitude;

		// Rope limit: with ballWidth 0.5 and a distance of 0.8, the hang point is pulled 0.3
		// toward the bone.
		if(dist > maxStretch) {
			Vector3 normal				= (ballWorldPosition-_hangPosition).normalized;
			normal						*= (dist-maxStretch);
			_hangPosition				+= normal;
		}
		
		_trajectoryPositionStart		= _hangPosition;
		
		_targetPosition					= _hangPosition;
		
		// A vertical gap of 0.5 or more gives full weight, so a purely sideways stretch barely
		// deforms the balloon.
		float verticalDistanceWeight	= Mathf.Clamp01(Mathf.Abs(touchDiff.y-_hangPosition.y) * 2f);
		float deformAmount				= Mathf.Clamp(Vector3.Distance(_hangPosition, touchDiff), 0f, maxStretch) * verticalDistanceWeight;
		
		Vector3 diff					= rotationTransform.InverseTransformPoint(touchDiff);
		_smoothDeformPosition			= Vector3.Lerp(_smoothDeformPosition, diff, 10f*Time.deltaTime);
		_smoothDeformAmount				= Mathf.Lerp(_smoothDeformAmount, deformAmount, 10f*Time.deltaTime);
		
		_liquidBalloon.SetDeform(_smoothDeformPosition, _smoothDeformAmount);

		// Squash
		if(_touchPosAtDepth.y < _startingPosition.y ) {
			// Squash grows by 0.3 per unit that the touch goes below the rest height, with a
			// maximum of 0.3.
			_squashTarget			= Mathf.Clamp01(_startingPosition.y - _touchPosAtDepth.y) * 0.3f;
		} else {
			_squashTarget			= 0f;
		}

		// Sound based on jiggle bone rotation
		float volume				= AudioHub.lab.balloonMovingLoop.GetVolume() * dir.magnitude;
		_source						= AudioManager.PlayLoop(AudioHub.lab.balloonMovingLoop, _source, 0f, volume, AudioHub.lab.balloonMovingLoop.GetPitch());
	}
	
	/// <summary>
	/// Draws 30 points along the current arc, for t from 0 to 29/30, while dragging or flying.
	/// </summary>
	private void OnDrawGizmos() {
		if(_shootState == ShootState.Dragging || _shootState == ShootState.Shooting) {
			const int STEPS				= 30;
			for(int i = 0; i < STEPS; i++) {
				float t					= (float)i/(float)STEPS;
				Vector3 pos				= TrajectoryPosition(t);
				Gizmos.DrawWireSphere(pos, 0.03f);
			}
		}
	}
	
	public bool PlayerIsDragging() {
		return _shootState == ShootState.Dragging;
	}
	
	/// <summary>
	/// Counts dragging as shooting as well as the flight itself.
	/// </summary>
	public bool IsShooting() {
		return _shootState == ShootState.Shooting || _shootState == ShootState.Dragging;
	}
	
	/// <summary>
	/// Reflects the throw type set by the most recent UpdateTouch. No other method here changes
	/// _shootType.
	/// </summary>
	public bool IsFlying() {
		return _shootType != ShootType.None;
	}
	
	/// <summary>
	/// Accepts a touch only while resting after the intro. It pins the grab point at the balloon's
	/// depth, at least one ball width above rest, and picks a new random monster target.
	/// </summary>
	public void StartTouch(STTouch touch) {
		if(_introductionState != IntroductionState.Idle) {
			return;
		}
		_touch									= touch;
		_touch.Used								= true;
		
		_hangPosition							= _startingPosition;
		
		_trajectoryPositionStart				= _startingPosition;
		
		_timeOnStartTouch						= Time.time;
		
		// Multi-touch related things
		_initTouchPos							= _touch.Position;
		_prevTouchPos							= _initTouchPos;
		_currentTouchPos						= _initTouchPos;
		
		_initTouchWorldPosition					= _touch.ScreenPositionAtDepth(Camera.main.transform.position.z  - _startingPosition.z);
		_initTouchWorldPosition.z				+= 0.1f; 	// move A LITTLE the ball on initial touch so if the ball is at some z 0 and particle, the particle dont go over the ball
		
		if(_initTouchWorldPosition.y < _startingPosition.y+poolRef.ballWidth) {
			_initTouchWorldPosition.y			= _startingPosition.y+poolRef.ballWidth;
		}
		
		_touchWorldRepositionSmoothed			= Vector3.zero;
		
		poolRef.monsterShootTarget.SetNextRandomTarget();
		_monsterTargetPosition					= poolRef.monsterShootTarget.GetTargetPosition();
		
		_jiggleBoneTransform.position			= _initTouchWorldPosition;
		
		jiggleBoneRef.ResetJiggleValues();
		jiggleBoneRef.SetEnabled(true, Vector3.one);
		
		AudioManager.PlayEffect (AudioHub.lab.balloonPickUp);
	}
	
	/// <summary>
	/// Ignores any touch but the one that grabbed the balloon. The first move switches to Dragging,
	/// then the ball is repositioned before the gesture is classified.
	/// </summary>
	public void UpdateTouch(STTouch touch) {
		if(touch != _touch) {
			return;
		}
		_shootState				= ShootState.Dragging;
		
		_prevTouchPos			= touch.PrevPosition;
		_currentTouchPos		= touch.Position;
		
		_touchDeltaMagnitude	= (_currentTouchPos - _prevTouchPos).magnitude;
		// A 50 px move this frame gives a multiplier of 1.1, and 100 px or more gives 1.2.
		_trajectorySpeedMultiplier	= Mathf.Lerp(1.0f, 1.2f, Mathf.Clamp01(_touchDeltaMagnitude/100.0f));
		
		float zDistToVector		= Camera.main.transform.position.z - _startingPosition.z;
		_touchPosAtDepth		= touch.ScreenPositionAtDepth(zDistToVector);
		
		_touchPosAtDepth		= poolRef.ClampFromHeldShootables(_this, _touchPosAtDepth);
		
		// Shifts the point toward the side of the screen. At the right edge this adds 0.15.
		float touchWidth		= _touch.Position.x / Screen.width - 0.5f;
		_touchPosAtDepth.x		+= touchWidth * 0.3f;
		
		Vector2 dir				= (_currentTouchPos - _prevTouchPos).normalized;
		float angle				= Vector2.Angle(dir, Vector2.down);
		
		RepositionBallOnAim();
		
		
		
		// Moving at more than 45 degrees from straight down at or above the rest height is a flick
		// if faster than 6 px per frame. Going below the rest height is a slingshot, whose aim
		// uses the reversed pull.
		if(angle > 45f && _touchPosAtDepth.y >= _startingPosition.y) {
			if(_touchDeltaMagnitude > 6f) {
				// Flick
				_shootType		= ShootType.Flick;
			} else {
				// stoped, cancel
				_shootType		= ShootType.None;
			}
			UpdateAim(_currentTouchPos - _initTouchPos);
			
		} else if(_touchPosAtDepth.y < _startingPosition.y) {
			// slingshot
			_shootType		= ShootType.Slingshot;
			UpdateAim(_initTouchPos - _currentTouchPos);
			
		} else {
			_shootType		= ShootType.None;
		}
	}
	/// <summary>
	/// Throws when the camera target id is 1 and the touch was a quick tap, a flick, a slingshot,
	/// or released above the viewport threshold. The final aim uses current minus initial position.
	/// Otherwise the balloon drops back to rest.
	/// </summary>
	public void EndTouch(STTouch touch) {
		if(touch != _touch) {
			return;
		}
		bool cameraIsInBall			= RootBehaviour<Game>.Instance.laboratoryRoom.cameraController.GetCameraTargetID() == 1;
		
		
		float touchTime				= Time.time - _timeOnStartTouch;
		bool shootFromOverViewport	= touch.Position.y / Screen.height >= poolRef.shootOverViewportThreshold;
		
		if(cameraIsInBall && (touchTime < STTouch.timeForTap || _shootType == ShootType.Flick || _shootType == ShootType.Slingshot || shootFromOverViewport)) {
			_monsterTargetPosition	= poolRef.monsterShootTarget.GetTargetPosition();
			UpdateAim(_currentTouchPos - _initTouchPos);
			StartShooting();
		} else {
			_shootState						= ShootState.Idle;
			_cameFromDragging				= true;
			
			_dragDropTime					= 0f;
			
			_positionOnDropStart			= transform.position;
		}
		
		jiggleBoneRef.SetEnabled(false, Vector3.one);
		
		_touch									= null;
	}
	
	/// <summary>
	/// Cancels a hold without any throw check, taking the same drop-back path.
	/// </summary>
	public void EndTouch() {
		_shootState						= ShootState.Idle;
		_cameFromDragging				= true;
		
		_dragDropTime					= 0f;
		
		_positionOnDropStart			= transform.position;
		
		jiggleBoneRef.SetEnabled(false, Vector3.one);
		
		_touch							= null;
	}
	
	/// <summary>
	/// False when nothing is held, otherwise compares with ==.
	/// </summary>
	public bool CompareTouch(STTouch compareTouch) {
		if(_touch == null) {
			return false;
		}
		if(compareTouch == _touch) {
			return true;
		}
		return false;
	}
	
	public bool HasTouch() {
		return _touch != null;
	}
	
	public Vector2 TouchWorldPosition() {
		return _touchPosAtDepth;
	}
	
	public void UpdateTargetPosition(int shootablesBeforeThis) {
		// when lanes change and the player is dragging a shootable, the lane position changes but the Shootable remains on the same position
		if(HasTouch() || _introductionState != IntroductionState.Idle) {
			return;
		}
		
		if(_previousActiveShootables != shootablesBeforeThis) {
			if(!_isSettingLanePositionChange) {
				// The start is delayed by 0.1 per balloon ahead. With 2 ahead, t starts at -0.2
				// and reaches 0 after 0.2 of laneStackingTime.
				_laneStackingT				= 0f - 0.1f * shootablesBeforeThis;
				_smoothLaneStackingT		= _laneStackingT;
				_positionOnLaneStackChange	= _targetPosition;
				_isSettingLanePositionChange	= true;
				
				_shootablesOnLaneStackChange	= shootablesBeforeThis;
				
				_laneStackCurve				= poolRef.laneStackingRollCurve;
			}
			
			// If the count changes again mid-move, the move restarts from the current spot using
			// the interruption curve.
			if(shootablesBeforeThis != _shootablesOnLaneStackChange) {
				// Interrupt animation
				_laneStackingT = 0f - 0.1f * shootablesBeforeThis;
				_smoothLaneStackingT		= _laneStackingT;
				_positionOnLaneStackChange	= _targetPosition;
				
				_shootablesOnLaneStackChange = shootablesBeforeThis;
				_laneStackCurve				= poolRef.laneStackingInteruptionCurve;
			}

			if(_laneStackingT < 1f && _isSettingLanePositionChange) {
				_laneStackingT				+= Time.deltaTime / poolRef.laneStackingTime;

				if(_laneStackingT > 1f) {
					_isSettingLanePositionChange	= false;
					_previousActiveShootables		= shootablesBeforeThis;
				}

				// Both ends of this Lerp are the same, so the value is the curve at
				// _laneStackingT.
				_smoothLaneStackingT		= Mathf.Lerp(_laneStackCurve.Evaluate(_laneStackingT), _laneStackCurve.Evaluate(_laneStackingT), 12f*Time.deltaTime);
				

				// rail lenght without smooth transion, just curved (same as _introductionSplineEndTime, but _laneStackingCurve is curved in the graphs too)
				_introductionSplineEndTime = introPathRef.ClosestTimeFromPoint(_targetPosition);
			}
		}

		// Once no move is running, the factor settles on 1 so the balloon sits in its slot.
		if(!_isSettingLanePositionChange) {
			_smoothLaneStackingT = Mathf.Lerp(_smoothLaneStackingT, 1f, 12f*Time.deltaTime);
		}
		
		_activeShootablesBeforeThis		= shootablesBeforeThis;
		float ballTotalWidth			= poolRef.ballWidth*_activeShootablesBeforeThis;
		Vector3 introEndPnt				= introPathRef.GetPoint(1f);
		
		// Blends from the spot held when the move began to the new slot. The rest position
		// follows, so drops and idle easing go to the new slot.
		_targetPosition					= Vector3.Lerp(_positionOnLaneStackChange, introEndPnt-new Vector3(ballTotalWidth,0f), _smoothLaneStackingT);
		
		_startingPosition				= _targetPosition;
	}
	
	public Vector3 GetCurrentTargetPosition() {
		return _targetPosition;
	}
	
	/// <summary>
	/// Fetches the LiquidBalloon itself, so it works even if Setup has not cached it yet.
	/// </summary>
	public void SetLabMix(LabMix mix) {
		if(_liquidBalloon == null) {
			_liquidBalloon				= GetComponent<LiquidBalloon>();
		}
		_liquidBalloon.SetMix(mix);
	}
	
	/// <summary>
	/// Returns false when no LiquidBalloon component exists, or when its mix list is empty.
	/// </summary>
	public bool HasLabMix() {
		if( _liquidBalloon == null ) {
			_liquidBalloon				= GetComponent<LiquidBalloon>();
		}
		if( _liquidBalloon != null) {
			return _liquidBalloon.labMix.mix.Count > 0;
		}
		return false;
	}
	
	public LabMix GetLabMix(){
		return _liquidBalloon.labMix;
	}
	
	public LiquidBalloon GetLiquidBalloon () {
		return _liquidBalloon;
	}
}
