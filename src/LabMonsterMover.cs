/*
 * Moves the lab monster between appear locations when the camera target changes, playing the old
 * location's disappear curve and then the new one's appear curve. Tick does nothing unless
 * moverEnabled is set; it compares the camera controller's target ID with the last handled one,
 * asks AppearLocations for the next location and computes its world position from the reference
 * part and the location's scale. A three-state machine (None, Disappearing, Appearing) and
 * _animationTime, negative when idle, then move the monster each frame between computedPosition
 * plus movementAxis and computedPosition. Setup must run before Tick, since Tick uses the
 * references it caches.
 */
using UnityEngine;

[System.Serializable]
public class LabMonsterMover : MonsterSubComponent<LabMonster> {
	public bool moverEnabled;
	
    [Header("Refs")]
    private AppearLocations _appearLocations;
    private CameraController _cameraTargetController = null;
    private LabMonsterAnimator _monsterAnimator = null;

    /// <summary>
    /// -1 so the first enabled Tick treats any non-negative ID as a change.
    /// </summary>
    private int _cameraTarget = -1;
    /// <summary>
    /// _previousLocation plays its disappear curve and _targetLocation plays its appear curve.
    /// </summary>
    private AppearLocations.AppearLocation _previousLocation;
    private AppearLocations.AppearLocation _targetLocation;
    private AppearAnimationState _appearAnimationState = AppearAnimationState.None;
    private Laboratory _laboratory;
    enum AppearAnimationState {
        None,
        Disappearing,
        Appearing
    }

    /// <summary>
    /// Seconds into the current curve; any negative value means no curve is playing.
    /// </summary>
    private float _animationTime = -1f;

	//--------------------------------------------------------------------------

    // lifecycle ---------------------------------------------------------------

    public override void Init() {
        base.Init();
    }
    
    public override void Setup() {
		var laboratory = RootBehaviour<Game>.Instance.laboratoryRoom;
		_cameraTargetController = laboratory.cameraController;
		_appearLocations = laboratory.appearLocations;
        _monsterAnimator = monster.monsterAnimator;
        _laboratory = laboratory;
    }

    public override void Tick() {
		if (!moverEnabled) {
			return;
		}
		
        int cameraTargetID = _cameraTargetController.GetCameraTargetID();

        // Target 1 arriving while the monster is still appearing in the Middle location turns the
        // appear into a disappear from where it stands; _cameraTarget is not updated in this
        // branch.
        if (_cameraTarget != cameraTargetID && _appearAnimationState == AppearAnimationState.Appearing && cameraTargetID == 1 && _targetLocation.appearLocation == AppearLocations.AppearLocationEnum.Middle) {
            _appearAnimationState = AppearAnimationState.Disappearing;
            _previousLocation = _targetLocation;
            _targetLocation = _appearLocations.GetAppearLocation(IndexToLabEnum(cameraTargetID), _laboratory.labIntroductionController.IsDoingTableIntroduction());
        
            var bounds = monster.monsterRenderer.GetBounds();
            var screenBounds = RootBehaviour<Game>.Instance.laboratoryRoom.cameraController.mainCamera.WorldToViewportPoint(bounds.min);
        
            // Outside the middle 70% of the viewport width the disappear is cut short with a 20 s
            // time, which ends it at the next check whenever the curve is shorter.
            if (screenBounds.x < 0.15f || screenBounds.x > 0.85f) {
                _animationTime = 20f;
                monster.monsterAnimator.animator.SetTrigger("CancelAppearingInMiddleScreen");
            } else {
                // Otherwise the disappear curve is sampled at 100 evenly spaced times up to 99% of
                // its duration, and the time whose point lies nearest the monster is kept so the
                // disappear resumes from where it stands; e.g. a 2 s curve is sampled every 0.02
                // s.
                var shortestDistance = float.MaxValue;
                var maxTime = _previousLocation.disappearCurve.Duration();
                var sampleCount = 100;
                for (int i = 0; i < sampleCount; ++i) {
                    var timestamp = i / 100f * maxTime;
                    var timeStampInScale = _previousLocation.disappearCurve.Evaluate(timestamp);
                    var lerped = Vector3.LerpUnclamped(_previousLocation.computedPosition + _previousLocation.movementAxis, _previousLocation.computedPosition, timeStampInScale);
                    var dist = Vector3.SqrMagnitude(lerped - monster.transform.position);
                    if (dist < shortestDistance) {
                        shortestDistance = dist;
                        _animationTime = timestamp;
                    }
                }
            }
        } else if ((_cameraTarget != cameraTargetID) && !_monsterAnimator.IsDoingTransformationProcess()) {
            // A pending disappear toward target 1 whose new location is not Throwing is reset to
            // idle without moving the monster.
            if (_appearAnimationState == AppearAnimationState.Disappearing && cameraTargetID == 1 && _targetLocation.appearLocation != AppearLocations.AppearLocationEnum.Throwing) {
                _appearAnimationState = AppearAnimationState.None;
                _animationTime = -1f;
                _cameraTarget = 1;
                _previousLocation = _targetLocation;
                _targetLocation = _appearLocations.GetAppearLocation(IndexToLabEnum(cameraTargetID), _laboratory.labIntroductionController.IsDoingTableIntroduction());
            } else if (_appearAnimationState == AppearAnimationState.None) {
                _cameraTarget = cameraTargetID;
                
                // if starting off
                if (_appearAnimationState == AppearAnimationState.None) {
                    _previousLocation = _targetLocation;
                }
                
                _targetLocation = _appearLocations.GetAppearLocation(IndexToLabEnum(cameraTargetID), _laboratory.labIntroductionController.IsDoingTableIntroduction());
                
                Vector3 monsterPosition = monster.transform.position;
                // Offset from the reference part to the root, so placing the part on the
                // location's transform means adding this offset, scaled by the location's y scale.
                Vector3 positionOffset = monsterPosition - monster.monsterReferences.MonsterPartToTransform(_targetLocation.referencePart).position;

                Vector3 modelSpace = Vector3.zero;
                if (_targetLocation.referencePart == MonsterPartEnum.Head) {
                    modelSpace = monster.monsterRenderer.GetBounds().size;
                    // Head-referenced locations also push the root back along world z by 70% of
                    // the bounds depth before scaling; e.g. a depth of 2 moves it 1.4.
                    positionOffset.z -= modelSpace.z * 0.7f;
                } 

                var worldCoord = _targetLocation.transform.position + positionOffset * _targetLocation.scale.y;
                _targetLocation.computedPosition = worldCoord;
                
                // The monster's estimated top is the root plus the scaled bounds height, which is
                // zero unless the part is Head. When that top shows above the mix panel on screen,
                // the location chosen with the introduction flag forced to true is used instead,
                // at its bare transform position.
                if (_targetLocation.doNotSelectIfMonsterCoversMixpanel) {
                    var cam = RootBehaviour<Game>.Instance.laboratoryRoom.cameraController.mainCamera;
                    var screenCoord = cam.WorldToScreenPoint(worldCoord + Vector3.up * (modelSpace.y * _targetLocation.scale.y));
                    var mixpanelScreenCoord = cam.WorldToScreenPoint(RootBehaviour<Game>.Instance.laboratoryRoom.mixPanel.transform.position);
                    if (screenCoord.y > mixpanelScreenCoord.y) {
                        _targetLocation = _appearLocations.GetAppearLocation(IndexToLabEnum(cameraTargetID), true);
                        _targetLocation.computedPosition = _targetLocation.transform.position;
                    }
                }
                

                if (_appearAnimationState == AppearAnimationState.None) {
                    // With no previous location, as on the first placement, the monster always
                    // jumps straight to the target.
                    if (_previousLocation != null && _previousLocation.disappearCurve.length > 0) {
                        _appearAnimationState = AppearAnimationState.Disappearing;
                    } else if (_previousLocation != null && _targetLocation.appearCurve.length > 0) {
                        _appearAnimationState = AppearAnimationState.Appearing;
                        monster.transform.localScale = _targetLocation.scale;
                    } else {
                        _appearAnimationState = AppearAnimationState.None;
                        monster.transform.position = _targetLocation.computedPosition;
                        monster.transform.localScale = _targetLocation.scale;
                    }
                    
                    if (_appearAnimationState != AppearAnimationState.None) {
                        _animationTime = 0f;
                    }
                }
            }
		} 
        
        if (_animationTime >= 0f) {
            var location = _appearAnimationState == AppearAnimationState.Disappearing ? _previousLocation : _targetLocation;
            var curve = _appearAnimationState == AppearAnimationState.Disappearing ? location.disappearCurve : location.appearCurve;
            
            // if the timer is too high, its time to get ready for appearing, jim
            if (_animationTime > curve.Duration()) {
                // can't disappear without anything to appear, jim
                if (_appearAnimationState == AppearAnimationState.Disappearing) {
                    // The appear starts from computedPosition plus movementAxis at the target's
                    // scale.
                    _animationTime = 0f;
                    monster.transform.localScale = _targetLocation.scale;
                    monster.transform.position = _targetLocation.computedPosition + location.movementAxis;
                    _appearAnimationState = AppearAnimationState.Appearing;
                } else {
                    _appearAnimationState = AppearAnimationState.None;
                    // Negative, so the animation block below is skipped until a curve is started
                    // again.
                    _animationTime = -42;
                }
            }
            
            // if the timer is within disappearing or appearing, its time to do some animation, jim
            if (_animationTime >= 0f) {
                _animationTime += Time.deltaTime;
                
                // Re-read because the block above may have switched from Disappearing to Appearing
                // in this frame.
                location = _appearAnimationState == AppearAnimationState.Disappearing ? _previousLocation : _targetLocation;
                curve = _appearAnimationState == AppearAnimationState.Disappearing ? location.disappearCurve : location.appearCurve;
                
                var timeStampInScale = curve.Evaluate(_animationTime);
                // A curve value of 0 places the monster at computedPosition plus movementAxis and
                // a value of 1 at computedPosition; the lerp is unclamped, so values outside 0..1
                // overshoot.
                monster.transform.position = Vector3.LerpUnclamped(location.computedPosition + location.movementAxis, location.computedPosition, timeStampInScale);
            }
        }
    }
    
    /// <summary>
    /// Camera target 0 maps to the table and every other ID to balloon throwing.
    /// </summary>
    private LaboratoryLocation IndexToLabEnum(int index) {
        switch(index) {
            case 0: return LaboratoryLocation.Table;
            default: return LaboratoryLocation.BalloonThrowing;
        }
    }
    
    public bool IsInLocation(AppearLocations.AppearLocationEnum location) {
        // False until a location has been chosen.
        return _targetLocation != null && _targetLocation.appearLocation == location;
    }
}
