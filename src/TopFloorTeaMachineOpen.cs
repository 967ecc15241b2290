/*
 * Drives the tea machine's opening. The top semisphere rides a damped spring towards a height
 * taken from the grabbing touch, or towards openNonInteractedTarget when nobody holds it. While
 * section popping is on, the opening is capped just below the next inside section, which is marked
 * Stuck at the cap and popped after a short delay, raising the cap to the following section;
 * closing back below a section's cap hides it again. The resulting distance places the top and
 * bottom semisphere transforms and sets normalizedCompression, which the pouring sequence reads.
 * Above 0.7 of full opening the sequence completes.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class TopFloorTeaMachineOpen : TopFloorTeaMachineSequenciableSubComponent
{
    #region Inspector SerializedFields
    [Header("Open Animation")]
    public AnimationCurve openDefaultCurve;

    [Header("Positions")]
    public Transform hidingPosition;
    public Transform stuckPosition;

    [Header("Open")]
    public AnimationCurve headPopUpPosition;
    public Vector2AnimationCurve headPopUpScale;
    public AnimationCurve bodyPopUpPosition;
    public Vector2AnimationCurve bodyPopUpScale;

    [Header("Stuck")]
    public AnimationCurve headStuckPosition;
    public Vector2AnimationCurve headStuckScale;

    [Header("Hide")]
    public AnimationCurve headHidePosition;
    public Vector2AnimationCurve headHideScale;
    public AnimationCurve bodyHidePosition;
    public Vector2AnimationCurve bodyHideScale;

    [Header("Active")]
    public float stuckTime = 0.1f;
    #endregion
    /// <summary>
    /// Gap between a section's pivot depth and the opening cap; e.g. a pivot at local y -1.5 gives
    /// a cap of 1.3.
    /// </summary>
    const float STUCK_OFFSET = 0.2f;
    const float FORCE_HIDING_OFFSET = 0.4f;

    // Private 
    [System.NonSerialized]
    TopFloorTeaMachineInsideSections _insides;

    List<STTouch> _touches;

    bool _isSectionPopingEnabled;
    bool _isCompletelyClosed;

    /// <summary>
    /// Opening distances above the closed height, in the top semisphere's parent space;
    /// _maxDistance is the full opening.
    /// </summary>
    float _targetDistanceY;
    float _currentDistanceY;
    float _maxDistance;
    /// <summary>
    /// Fraction of the full opening available between fully open and the lowest allowed height; 1
    /// allows the whole range, and lower values keep the top further up.
    /// </summary>
    float maxNormalizedCompression = 1f;

    [System.NonSerialized]
    public float normalizedCompression;

    /// <summary>
    /// _stuckTime is the last time the opening was below its cap; _stuck stays set while it sits at
    /// the cap.
    /// </summary>
    float _stuckTime;
    bool _stuck;

    /// <summary>
    /// Index of the next section to pop; equals the section count once all have popped.
    /// </summary>
    int _currentSection;

    [System.NonSerialized]
    public AnimationCurve openCurve;
    [System.NonSerialized]
    public float openToTarget = 100f;
    [System.NonSerialized]
    public float openDamping = 10f;
    [System.NonSerialized]
    public float openNonInteractedTarget;
    [System.NonSerialized]
    public float openDampingDistance;
    /// <summary>
    /// Spring settings captured in Setup so OnResetMagicObject can undo overrides such as the ones
    /// the pouring sequence applies.
    /// </summary>
    float _originalToTarget;
    float _originalDamping;
    float _minHeight;
    float _springVelocity;
    Vector3 _bottomPartOriginalLocalPosition;
    bool _aboveTop;

    // Public
    public float GetOpenAmmount()
    {
        // Fraction of full opening, above 1 when stretched past the top.
        return _currentDistanceY / _maxDistance;
    }

    public float GetStretchAmmount()
    {
        if(_aboveTop)
        {
            // Maps the stretch range of 1 to 1.0375 times full opening onto 0 to 1; e.g. a ratio
            // of 1.01875 gives 0.5.
            return (_currentDistanceY / _maxDistance - 1f) / (1.0375f - 1f);
        }
        return 0f;
    }

    public override void Setup()
    {
        base.Setup();

        // The closed height is the machine root's height in the top semisphere's parent space; the
        // top's local height at Setup minus that becomes the full opening distance.
        _minHeight = teaMachine.topSemisphereTransform.parent.InverseTransformPoint(teaMachine.transform.position).y;
        _maxDistance = teaMachine.topSemisphereTransform.localPosition.y - _minHeight;
        _bottomPartOriginalLocalPosition = teaMachine.bottomSemisphereTransform.localPosition;

        _currentSection = 0;

        _originalToTarget = openToTarget;
        _originalDamping = openDamping;

        openCurve = openDefaultCurve;
 
        _insides = teaMachine.insides;
        _isSectionPopingEnabled = true;
        if(_isSectionPopingEnabled)
        {
            _insides.Show();
        }
        else
        {
            _insides.Hide();
        }

        _currentDistanceY = _minHeight;
        _touches = new List<STTouch>();

        SetClosePosition();
    }

    public override void Tick()
    {
        // Before activation the spring is held at zero and nothing moves; any other state,
        // Completed included, runs the code below.
        if(state == TopFloorSequenceState.None)
        {
            _currentDistanceY = _targetDistanceY = 0f;
            return;
        }

        if(touchOffsetTimer > 0f)
        {
            touchOffsetTimer -= Time.deltaTime;
        }

        if (_currentDistanceY < _maxDistance)
        {
            _aboveTop = false;
        }

        float prevDistance = _currentDistanceY;
        // Default cap lets the top stretch 3.75% past full opening.
        float newTargetDistance = _maxDistance * 1.0375f;

        if (_currentSection != -1 && _currentSection < _insides.insideSections.Length && _isSectionPopingEnabled)
        {
            // While the current section is pending, the cap sits STUCK_OFFSET short of its pivot
            // depth.
            newTargetDistance = _insides.insideSections[_currentSection].mainPivot.localPosition.y * -1f - STUCK_OFFSET;
        }
        else if (!_aboveTop && _currentSection == _insides.insideSections.Length && _isSectionPopingEnabled)
        {
            // After the last section pops but before the stretch is unlocked, the cap is exactly
            // full opening.
            newTargetDistance = _maxDistance;
        }

        float prevSectionHeight = 0f;
        // Cap of the previous section, used below to detect closing back past it; zero when there
        // is none.
        if (_currentSection > 0 && _currentSection < _insides.insideSections.Length + 1 && _isSectionPopingEnabled)
        {
            prevSectionHeight = _insides.insideSections[_currentSection - 1].mainPivot.localPosition.y * -1f - STUCK_OFFSET;
        }

        if (_touches.Count > 0 && teaMachine.CanOpenTeaMachine() && !_isCompletelyClosed)
        {
            // Touch height is shifted down by the compression space, normalized by _maxDistance,
            // then shaped by openCurve with a floor of 0.05; e.g. with maxNormalizedCompression
            // 0.78 and _maxDistance 2, a touch height of 1.44 gives (1.44 - 0.44) / 2 = 0.5.
            float normalizedTouchHeight = Mathf.Max(0f, (GetTouchHeight(_touches[0]) - (1f - maxNormalizedCompression) * _maxDistance) / _maxDistance);
            _targetDistanceY = Mathf.Max(0.05f, openCurve.Evaluate(normalizedTouchHeight)) * _maxDistance;
        }
        else
        {
            _targetDistanceY = openNonInteractedTarget;
        }

        float diff = _targetDistanceY - _currentDistanceY;
        // Damped spring: velocity loses openDamping*dt of itself (all of it once that reaches 1),
        // then gains the gap times openToTarget*dt; with damping 10 at dt 0.02 a fifth is lost
        // each tick.
        _springVelocity -= _springVelocity * Mathf.Min(1f, openDamping * Time.deltaTime);
        _springVelocity += diff * openToTarget * Time.deltaTime;
        // The new distance is clamped between 0 and the lower of the current cap and the stretch
        // limit.
        _currentDistanceY = Mathf.Clamp(_currentDistanceY + _springVelocity * Time.deltaTime, 0f, Mathf.Min(newTargetDistance, _maxDistance * 1.0375f));

        _springVelocity = (_currentDistanceY - prevDistance) / Time.deltaTime; // Compute velocity after clamping to make it even more buttery

        if (_isSectionPopingEnabled)
        {
            // Below the cap the stuck timer keeps restarting, so it only measures time spent at
            // the cap; dropping off the cap hides a section that was shown as stuck.
            if (_currentDistanceY < newTargetDistance)
            {
                _stuckTime = Time.time;

                if (_stuck)
                {
                    if (_currentSection < _insides.insideSections.Length && _currentSection >= 0)
                        _insides.insideSections[_currentSection].Hide();
                }

                _stuck = false;
            }
            else if (!_stuck)
            {
                if (_currentSection < _insides.insideSections.Length && _currentSection >= 0)
                    _insides.insideSections[_currentSection].Stuck();

                _stuck = true;
            }

            if (_stuck)
            {
                // After stuckTime at the cap (0.3 s once all sections are done), the current
                // section pops, or past the last one the stretch above the top is unlocked; the
                // index then advances, never beyond the section count.
                if (Time.time - _stuckTime > (_currentSection < _insides.insideSections.Length ? stuckTime : 0.3f))
                {
                    if (_currentSection < _insides.insideSections.Length && _currentSection >= 0)
                    {
                        if (!_isCompletelyClosed)
                            _insides.insideSections[_currentSection].PopUp();
                    }
                    else if (_currentSection == _insides.insideSections.Length)
                    {
                        _aboveTop = true;
                    }

                    _currentSection = Mathf.Clamp(_currentSection + 1, 0, _insides.insideSections.Length);
                }
            }

            // Closing below the previous section's cap steps back one section and hides it.
            if (_currentDistanceY < prevSectionHeight && _currentSection > 0)
            {
                _currentSection--;
                _insides.insideSections[_currentSection].Hide();
            }

            // Each section whose predecessor's cap is at or above the current distance is forced
            // into hiding; the first section's threshold is 0, so it is forced only when fully
            // shut.
            for (int i = 0; i < _insides.insideSections.Length; i++)
            {
                float targetPosition = 0f;
                if (i > 0)
                {
                    targetPosition = _insides.insideSections[i - 1].mainPivot.localPosition.y * -1f - STUCK_OFFSET;
                }

                if (_currentDistanceY <= targetPosition)
                {
                    _insides.insideSections[i].ForceInHiding();
                }
            }
        }

        Vector3 newPosition = teaMachine.topSemisphereTransform.localPosition;
        float compressionSpace = _maxDistance * (1f - maxNormalizedCompression);
        float useMinHeight = _minHeight + compressionSpace;

        float y = _currentDistanceY;

        y += _insides.insideSections[0].GetFullyAlignedScale(0f).y;

        // The top's height is soft-clamped between useMinHeight and _maxDistance + 2 * _minHeight,
        // with openDampingDistance passed to Utils.SoftClampPositional.
        newPosition.y = Utils.SoftClampPositional(_minHeight + y, new Vector2(useMinHeight, _maxDistance + _minHeight * 2f), openDampingDistance);

        // normalizedCompression is 1 at useMinHeight and 0 at a span of _maxDistance -
        // compressionSpace above it; e.g. with compression 1, _maxDistance 2 and the top 1 above
        // _minHeight it is 0.5.
        normalizedCompression = 1f - (newPosition.y - useMinHeight) / (_maxDistance - compressionSpace);
        // Past 0.8 compression the top sinks up to 0.3 further, scaled by the pumping weight; Lerp
        // clamps its factor, so compression 0.9 with weight 1 gives -0.15.
        float easeoutCompression = Mathf.Lerp(0f, -0.3f, (normalizedCompression - 0.8f) / STUCK_OFFSET * teaMachine.pumpingSequence.pumpingWeight);
        newPosition.y += easeoutCompression;

        teaMachine.topSemisphereTransform.localPosition = newPosition;

        Vector3 newBottomPosition = _bottomPartOriginalLocalPosition;
        if (teaMachine.legs.areLegsUnfolded)
        {
            // With legs unfolded the bottom drops up to STUCK_OFFSET as compression goes from 0.9
            // to 1, e.g. 0.1 at 0.95; otherwise it eases back towards its original height.
            newBottomPosition.y -= Mathf.Clamp01((normalizedCompression - 0.9f) / 0.1f) * STUCK_OFFSET;
        }
        else
        {
            newBottomPosition.y = Mathf.Lerp(teaMachine.bottomSemisphereTransform.localPosition.y, newBottomPosition.y, Time.deltaTime * 5f);
        }

        teaMachine.bottomSemisphereTransform.localPosition = newBottomPosition;

        // SetState ignores repeats, so OnCompleted runs only on the first crossing of 70%.
        if(_currentDistanceY / _maxDistance > 0.7f)
        {
            // All requirements to complete are met
            SetState(TopFloorSequenceState.Completed);
        }
    }

    public override void OnActivated()
    {
        SetEnablePoping(true);
    }

    public override void OnCompleted()
    {
        base.OnCompleted();
    }

    /// <summary>
    /// Enabling popping hides all insides so that Tick's Stuck, PopUp and Hide calls control the
    /// sections one by one; disabling shows them all.
    /// </summary>
    public void SetEnablePoping(bool enabled)
    {
        if (enabled)
        {
            _isSectionPopingEnabled = true;
            teaMachine.insides.Hide();
        }
        else
        {
            _isSectionPopingEnabled = false;
            teaMachine.insides.Show();
        }
    }

    /// <summary>
    /// The closed flag blocks new grabs, touch-driven targets and section pops until
    /// OnResetMagicObject clears it, so the spring follows openNonInteractedTarget.
    /// </summary>
    public void CloseTeaMachineCompletely()
    {
        SetEnablePoping(true);
        _isCompletelyClosed = true;

        AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.pouring_hideMachineEffect);
    }

    public bool IsPopingEnabled()
    {
        return _isSectionPopingEnabled;
    }

    /// <summary>
    /// Returns the first section whose pivot depth is at or beyond the current distance, or -1 past
    /// all of them.
    /// </summary>
    int GetCurrentSection()
    {
        for (int i = 0; i < _insides.insideSections.Length; i++)
        {
            float sectionHeight = _insides.insideSections[i].mainPivot.localPosition.y * -1f;
            if (_currentDistanceY <= sectionHeight)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Section pivot height above the floor pivot, as a fraction of full opening.
    /// </summary>
    public float GetOpenPosition(TopFloorTeaMachineSection section)
    {
        return teaMachine.floorPivotTransform.InverseTransformPoint(section.mainPivot.position).y / _maxDistance;
    }

    public void SetMaxCompression(float compression)
    {
        maxNormalizedCompression = compression;
    }

    /// <summary>
    /// Restores the spring settings captured in Setup and the default curve, undoing overrides from
    /// other sequences, then snaps the top closed.
    /// </summary>
    public override void OnResetMagicObject()
    {
        base.OnResetMagicObject();
        _isSectionPopingEnabled = true;

        _currentDistanceY = _targetDistanceY = 0f;
        _stuck = false;
        _currentSection = 0;
        _currentDistanceY = _targetDistanceY = 0f;
        openNonInteractedTarget = 0f;
        openDampingDistance = 0f;
        openToTarget = _originalToTarget;
        openDamping = _originalDamping;
        openCurve = openDefaultCurve;

        _isCompletelyClosed = false;

        _touches.Clear();
        
        SetClosePosition();
    }

    public void SetClosePosition()
    {
        Vector3 newPosition = teaMachine.topSemisphereTransform.localPosition;
        newPosition.y = _minHeight;
        teaMachine.topSemisphereTransform.localPosition = newPosition;
    }

    public bool IsPulling()
    {
        return _touches.Count > 0;
    }

    /// <summary>
    /// Projects the touch to the top's depth and adds the temporary offset while its timer runs.
    /// Returns the height above the floor pivot less half the bouncy ball's base height, never
    /// below 0.
    /// </summary>
    float GetTouchHeight(STTouch touch)
    {
        Vector3 position = touch.ScreenPositionAtZ(teaMachine.topSemisphereTransform.position.z);
        if(touchOffsetTimer > 0f)
        {
            position.y += touchOffset.y;
        }

        float actualHeight = Mathf.Max(0f, teaMachine.floorPivotTransform.InverseTransformPoint(position).y - teaMachine.bouncyBall.GetBaseHeightFromFloorPivot() * 0.5f);

        return actualHeight;
    }

    const float GRAB_DISTANCE = 1.75f;

    /// <summary>
    /// A touch grabs the top when its projection at the top's depth lies within GRAB_DISTANCE of
    /// the top semisphere.
    /// </summary>
    bool IsInterestedInTouch(STTouch touch)
    {
        Vector3 worldSpaceTouchPosition = touch.ScreenPositionAtZ(teaMachine.topSemisphereTransform.position.z);
        return Vector3.Distance(worldSpaceTouchPosition, teaMachine.topSemisphereTransform.position) < GRAB_DISTANCE;
    }

    public override void OnTouchStart(STTouch touch)
    {
        // Grabbed touches are also handed to the bouncy ball; a touch that misses while the
        // machine is fully shut bounces the ball instead.
        if (!_isCompletelyClosed && 
            (IsInterestedInTouch(touch) || teaMachine.bouncyBall.IsInterestedInTouch(touch)))
        {
            // Check if we are touching the top
            if (!_isCompletelyClosed)
            {
                // The press sound plays only for the first grabbing touch.
                if (_touches.Count == 0)
                {
                    AudioManager.PlayEffect(GetTouchPressEffect());
                }

                _touches.Add(touch);

                teaMachine.bouncyBall.AddTouch(touch);
            }
        }
        else
        {
            if (!_isCompletelyClosed && _currentDistanceY <= 0)
            {
                teaMachine.bouncyBall.Bounce(0.6f);
            }
        }
    }

    /// <summary>
    /// Picks the pumping or opening sound depending on whether the pumping sequence is active.
    /// </summary>
    public SAEffect GetTouchPressEffect()
    {
        if(teaMachine.pumpingSequence.IsActive())
        {
            return SceneAudioHub.topFloorAudioHub.teaMachine.pumping_touchPressEffect;
        }
        else
        {
            return SceneAudioHub.topFloorAudioHub.teaMachine.opening_touchPressEffect;
        }
    }

    public SAEffect GetTouchReleaseEffect()
    {
        if (teaMachine.pumpingSequence.IsActive())
        {
            return SceneAudioHub.topFloorAudioHub.teaMachine.pumping_touchReleaseEffect;
        }
        else
        {
            return SceneAudioHub.topFloorAudioHub.teaMachine.opening_touchReleaseEffect;
        }
    }

    float touchOffsetTimer;
    Vector3 touchOffset;
    /// <summary>
    /// For touchOffsetTimer seconds, 1 by default, GetTouchHeight raises touch heights by
    /// touchOffset.y; Tick counts the timer down.
    /// </summary>
    public void AddTouchOffset(Vector3 touchOffset, float touchOffsetTimer = 1f)
    {
        this.touchOffsetTimer = touchOffsetTimer;
        this.touchOffset = touchOffset;
    }

    public override void OnTouchEnd(STTouch touch)
    {
        // Ignores touches it never grabbed; the release sound plays when the last one lets go.
        if (_touches.Contains(touch))
        {
            _touches.Remove(touch);
            teaMachine.bouncyBall.RemoveTouch(touch);

            if (_touches.Count == 0)
                AudioManager.PlayEffect(GetTouchReleaseEffect());
        }
    }

    public void ReleaseTouches()
    {
        int limit = _touches.Count;
        // Walks backwards because OnTouchEnd removes each touch from _touches.
        for (int i = limit - 1; i >= 0; i--)
        {
            OnTouchEnd(_touches[i]);
        }
    }
}
