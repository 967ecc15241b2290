/*
 * Drives a creature that peeks out and hides. It sits at its shown position and slides to a hidden
 * offset once the player has watched it while moving. It then waits a random time and slides back.
 * Setup registers it with the shared SimpleLurkerManager, which supplies curves, camera data and
 * the movement flag. Tick runs the state machine and then updates antennas and eyes. Each
 * LurkerAntenna layers an idle sway, a run wiggle and a scale pop onto its transform, and each
 * LurkerEye steers a pupil toward a look target. The manager's touch handling can also call Hide.
 */
using System;
using UnityEngine;

public class SimpleLurker : MasterBehaviour
{
    

    [Header("Lurker Setup")] 
    public LurkerType lurkerType = LurkerType.Runner;
    public Transform bodyTransform;
    /// <summary>
    /// Offset in this object's local space; Setup converts it to a world point.
    /// </summary>
    public Vector3 hiddenPosition;
    [Space]
    public LurkerAntenna[] antennas;
    public LurkerEye[] eyes;

    [Space]
    public float appearTime = 1f;
    public float disappearTime = 0.5f;
    public bool invertEyeMovement;
    
    [Space]
    public float soundEffectVolume = 0.25f;

    [Header("Body Rotation")]
    public bool rotateBody;
    public float bodyRotateTime = 3f;
    public float bodyRotateMultiplier = 1f;

    [Header("Shake")]
    public bool shake;
    public float shakeTime = 0.5f;
    public float shakeMultiplier = 1f;

    /// <summary>
    /// This interactible receives OnTouchStart(null) each time the lurker begins hiding.
    /// </summary>
    [Header("Advanced")] 
    public SimpleAnimationInteractible sendTouchToInteractible;

    // References
    private AnimationCurve _appearCurve;
    private AnimationCurve _disappearCurve;
    private AnimationCurve _bodyAngleCurve;
    private Vector2AnimationCurve _shakeCurve;
    
    /// <summary>
    /// Seconds the lurker has stayed inside the view border without a break; it drops to zero
    /// whenever the lurker leaves that area.
    /// </summary>
    private float _playerViewTimer;
    private float _timeUntilHide;
    private float _timeUntilShow;
    private float _lookAroundTimer;

    /// <summary>
    /// Normalized progress values; the appear and disappear values run from 0 to 1 over appearTime
    /// and disappearTime.
    /// </summary>
    private float _appearT;
    private float _disappearT;
    private float _currentHiddenT;
    private float _shakeT;
    private float _bodyRotateT;

    private LurkerState _lurkerState;
    private Vector3 _showingPosition;
    private Vector3 _hiddenPosition;

    private Vector3 _shakeInitPosition;
    private Quaternion _shakeInitRotation;
    
    private SASource _runLoopSource;

    private Vector3 _lookAroundPos;
    private float _nextLookPositionTimer;

    public override void Setup()
    {
        SingleBehaviour<SimpleLurkerManager>.Instance.AssignSimpleLurker(this);

        // Both endpoints are captured once in world space, so moving the object after Setup does
        // not change where it shows or hides.
        _showingPosition = trans.position;
        _hiddenPosition = trans.TransformPoint(hiddenPosition);
        
        foreach (var antenna in antennas)
        {
            // The antenna run wiggle lasts 90% of the lurker's appear time, for example 0.9 s when
            // appearTime is 1.
            antenna.InitAntenna(appearTime * 0.9f);
        }

        foreach (var eye in eyes)
        {
            eye.InitPupil();
        }

        _shakeCurve = SingleBehaviour<SimpleLurkerManager>.Instance.shakeCurve;
        _bodyAngleCurve = SingleBehaviour<SimpleLurkerManager>.Instance.bodyAngleCurve;
        
        // The rest pose is captured only when the matching effect is on; Tick applies shake and
        // rotation relative to it.
        if (shake)
        {
            _shakeInitPosition = bodyTransform.localPosition;
        }

        if (rotateBody)
        {
            _shakeInitRotation = bodyTransform.localRotation;
        }
        
        // Refresh leaves the state at IdlingHide, so the assignment after it is what makes the
        // lurker start out shown.
        Refresh();

        _lurkerState = LurkerState.IdlingShow;
    }

    private void Refresh()
    {
        if (lurkerType == LurkerType.Runner)
        {
            // Curves come round robin from the manager, so each refresh can hand out a different
            // curve.
            _appearCurve = SingleBehaviour<SimpleLurkerManager>.Instance.GetAppearCurve();
            _disappearCurve = SingleBehaviour<SimpleLurkerManager>.Instance.GetDisappearCurve();
        }
        else
        {
            _appearCurve = SingleBehaviour<SimpleLurkerManager>.Instance.GetSpiderAppearCurve();
            _disappearCurve = SingleBehaviour<SimpleLurkerManager>.Instance.GetSpiderDisappearCurve();
        }
       
        
        
        
        var hideWaitTime = SingleBehaviour<SimpleLurkerManager>.Instance.hideWaitTime;
        var showWaitTime = SingleBehaviour<SimpleLurkerManager>.Instance.showWaitTime;
    
        // New random wait times are drawn each cycle; with showWaitTime (2, 5) the lurker stays
        // hidden for 2 to 5 s.
        _timeUntilHide = UnityEngine.Random.Range(hideWaitTime.x, hideWaitTime.y);
        _timeUntilShow = UnityEngine.Random.Range(showWaitTime.x, showWaitTime.y);

        _lurkerState = LurkerState.IdlingHide;

        _appearT = 0f;
        _disappearT = 0f;
        _currentHiddenT = 0f;

        SetRandomLookPosition();
    }

    private void SetRandomLookPosition()
    {
        // The look target is a random point within 1.5 units of the camera.
        _lookAroundPos = SingleBehaviour<SimpleLurkerManager>.Instance.GetCameraPosition() +
                         UnityEngine.Random.insideUnitSphere * 1.5f;
        var nextPosTime = SingleBehaviour<SimpleLurkerManager>.Instance.nextLookAtPositionTime;
        _nextLookPositionTimer = UnityEngine.Random.Range(nextPosTime.x, nextPosTime.y);
    }

    public void Hide()
    {
        // Only a fully shown lurker starts hiding; in any other state the call just resets the
        // hidden timer.
        if (_lurkerState == LurkerState.IdlingShow)
        {
            _lurkerState = LurkerState.Disappearing;
            HideAntennas();
            // RunAntennas runs after HideAntennas, so an antenna with runOnAppear set ends in
            // Running rather than Hiding.
            RunAntennas();
            
            if (sendTouchToInteractible != null)
            {
                sendTouchToInteractible.OnTouchStart(null);
            }

            // The spider sound needs the lurker inside the 0.2 horizontal border and in front of
            // the camera.
            if (lurkerType == LurkerType.Spider && SingleBehaviour<SimpleLurkerManager>.Instance.IsWithinPlayerViewWorldPos(trans.position, 0.2f))
            {
                AudioManager.PlayEffect(AudioHub.generalHub.lurkerSpiderHide, trans.position, soundEffectVolume);
            }
        }

        _currentHiddenT = 0f;
    }

    public override void Tick()
    {
        var worldPos = trans.position;

        var viewPos = SingleBehaviour<SimpleLurkerManager>.Instance.GetPositionInView(worldPos);

        // Watching means the viewport point is in front of the camera, with x inside 0.1 to 0.9
        // and y inside 0 to 1.
        bool playerIsWatching =
            SingleBehaviour<SimpleLurkerManager>.Instance.IsWithinPlayerViewViewport(viewPos, 0.1f);

        if (playerIsWatching)
        {
            _playerViewTimer += Time.deltaTime;

            // Hiding needs a long enough look and detected player movement in the same frame; a
            // player who stands still while looking never hides it.
            if (_playerViewTimer > _timeUntilHide)
            {
                if (SingleBehaviour<SimpleLurkerManager>.Instance.PlayerMovementIsDetected())
                {
                    Hide();
                }
            }
        }
        else
        {
            _playerViewTimer = 0f;
        }

        var resultPos = trans.position;
        var shakeV3 = Vector3.zero;
        if (shake)
        {
            // Loops the shake phase in 0..1; with shakeTime 0.5 at 60 fps each frame adds about
            // 0.033, so one cycle takes half a second.
            _shakeT = (_shakeT + Time.deltaTime / shakeTime) % 1f;
            shakeV3 = (Vector3)_shakeCurve.Evaluate(_shakeT) * shakeMultiplier;
            bodyTransform.localPosition = _shakeInitPosition + shakeV3;
        }
        
        if (rotateBody)
        {
            _bodyRotateT = (_bodyRotateT + Time.deltaTime / bodyRotateTime) % 1f;
            // Rotation about local forward is applied on top of the captured rest rotation each
            // frame, not added to the previous frame.
            bodyTransform.localRotation = _shakeInitRotation * Quaternion.AngleAxis(_bodyAngleCurve.Evaluate(_bodyRotateT) * bodyRotateMultiplier, Vector3.forward);
        }
        

        if (_lurkerState == LurkerState.IdlingHide)
        {
            _currentHiddenT += Time.deltaTime;

            // While the player moves and watches, the hidden timer keeps resetting, so the lurker
            // reappears only after _timeUntilShow seconds without that.
            if (SingleBehaviour<SimpleLurkerManager>.Instance.PlayerMovementIsDetected() && playerIsWatching)
            {
                _currentHiddenT = 0.0f;
            }
            
            if (_currentHiddenT > _timeUntilShow)
            {
                _currentHiddenT = 0f;
                _lurkerState = LurkerState.Appearing;
                RunAntennas();
            }

            resultPos = _hiddenPosition;
        }
        else if (_lurkerState == LurkerState.IdlingShow)
        {
            resultPos = _showingPosition;
        }
        else if (_lurkerState == LurkerState.Appearing)
        {
            _appearT += Time.deltaTime / appearTime;

            // Progress is clamped to 1, and the curve is still evaluated at 1 this frame, so the
            // lurker lands on the curve's end value.
            if (_appearT > 1f)
            {
                AppearAntennas();

                _lurkerState = LurkerState.IdlingShow;
                _appearT = 1f;
                
                
            }

            var lt = _appearCurve.Evaluate(_appearT);
            // LerpUnclamped lets curve values outside 0..1 overshoot past either endpoint.
            resultPos = Vector3.LerpUnclamped(_hiddenPosition, _showingPosition, lt);

            if (playerIsWatching)
            {
                // When the player is watching, x lies in 0.1..0.9, so pan ranges from -0.4 to 0.4;
                // for example x 0.75 gives 0.25.
                float pan = Mathf.Clamp(viewPos.x - 0.5f, -0.8f, 0.8f);
                
                // The returned source is stored and passed back in, so the same loop keeps playing
                // instead of a new one starting each frame.
                _runLoopSource = AudioManager.PlayLoop(AudioHub.generalHub.lurkerRun, _runLoopSource, pan, soundEffectVolume);
            }
        }
        else if (_lurkerState == LurkerState.Disappearing)
        {
            _disappearT += Time.deltaTime / disappearTime;

            if (_disappearT > 1f)
            {
                _lurkerState = LurkerState.IdlingHide;
                _disappearT = 1f;
                // Refresh picks new curves and wait times; the early return skips positioning,
                // antennas and eyes for this one frame.
                Refresh();
                return;
            }

            var lt = _disappearCurve.Evaluate(_disappearT);
            resultPos = Vector3.LerpUnclamped(_showingPosition, _hiddenPosition, lt);
            
            if (playerIsWatching)
            {
                float pan = Mathf.Clamp(viewPos.x - 0.5f, -0.8f, 0.8f);
                
                _runLoopSource = AudioManager.PlayLoop(AudioHub.generalHub.lurkerRun, _runLoopSource, pan, soundEffectVolume);
            }
        }

        trans.position = resultPos;

        for (var index = 0; index < antennas.Length; index++)
        {
            var antenna = antennas[index];
            antenna.AntennaUpdate();
        }

        // While the player moves, the eyes follow the camera; otherwise they wander between random
        // targets on a timer.
        if (SingleBehaviour<SimpleLurkerManager>.Instance.PlayerMovementIsDetected())
        {
            _lookAroundPos = SingleBehaviour<SimpleLurkerManager>.Instance.GetCameraPosition();
        }
        else
        {
            _nextLookPositionTimer -= Time.deltaTime;

            if (_nextLookPositionTimer < 0f)
            {
                SetRandomLookPosition();
            }
        }

        for (int i = 0; i < eyes.Length; i++)
        {
            var eye = eyes[i];
            eye.EyeUpdate(_lookAroundPos, trans, invertEyeMovement);
        }
    }

    private void AppearAntennas()
    {
        for (int i = 0; i < antennas.Length; i++)
        {
            LurkerAntenna antenna = antennas[i];
            antenna.AntennaAppear();
        }
    }

    private void HideAntennas()
    {
        for (int i = 0; i < antennas.Length; i++)
        {
            LurkerAntenna antenna = antennas[i];
            antenna.AntennaHide();
        }
    }

    private void RunAntennas()
    {
        for (int i = 0; i < antennas.Length; i++)
        {
            LurkerAntenna antenna = antennas[i];
            antenna.AntennaRun();
        }
    }

    public Vector3 GetTransformPosition()
    {
        return trans.position;
    }

    [Serializable]
    public class LurkerAntenna
    {
        public Transform antennaTransform;
        public Vector3 antennaAxis = Vector3.forward;

        public bool scaleOnAppear = true;
        public bool runOnAppear = true;
        public bool idle = true;

        public float appearTime = 1f;
        public float disappearTime = 1f;

        private AnimationCurve _antennaMovementCurve;
        private AnimationCurve _antennaRunCurve;
        private float _currentAntennaMoveTime;
        private Quaternion _initAntennaRot;
        private Vector3 _initAntennaScale;

        private Quaternion _currentRunRot = Quaternion.identity;
        private float _antennaAppearT;
        private float _antennaHideT;
        private float _antennaRunT;
        private float _runTime;

        private AntennaState _antennaState = AntennaState.None;

        /// <summary>
        /// Must run before AntennaUpdate, because it stores the rest pose that all later rotations
        /// and scales are relative to.
        /// </summary>
        public void InitAntenna(float runDuration)
        {
            _initAntennaScale = antennaTransform.localScale;
            _initAntennaRot = antennaTransform.localRotation;
            _antennaMovementCurve = SingleBehaviour<SimpleLurkerManager>.Instance.GetAntennaCurve();
            _antennaRunCurve = SingleBehaviour<SimpleLurkerManager>.Instance.GetRunCycleCurve();
            _runTime = runDuration;
            _antennaState = AntennaState.IdleShowing;
        }

        public void AntennaUpdate()
        {
            // The idle sway phase loops every second of game time.
            _currentAntennaMoveTime = (_currentAntennaMoveTime + Time.deltaTime) % 1f;

            var localAntennaRot = Quaternion.identity;

            if (idle)
            {
                var angle = _antennaMovementCurve.Evaluate(_currentAntennaMoveTime);
                localAntennaRot = Quaternion.AngleAxis(angle, antennaAxis);
            }

            // Rotations compose in order: rest rotation, then idle sway, then run wiggle.
            antennaTransform.localRotation = _initAntennaRot * localAntennaRot * _currentRunRot;

            // The default scale is 0 only when fully hidden and 1 otherwise; while appearing or
            // hiding with scaleOnAppear, a curve sample replaces it.
            var scale = _antennaState == AntennaState.IdleHidden ? 0f : 1f;

            if (_antennaState == AntennaState.Appearing)
            {
                _antennaAppearT += Time.deltaTime / appearTime;

                if (_antennaAppearT > 1f)
                {
                    _antennaAppearT = 1f;
                    _antennaState = AntennaState.IdleShowing;
                }

                if (scaleOnAppear)
                {
                    scale = SingleBehaviour<SimpleLurkerManager>.Instance.antennaAppearScaleCurve.Evaluate(_antennaAppearT);
                }
            }
            else if (_antennaState == AntennaState.Hiding)
            {
                _antennaHideT += Time.deltaTime / disappearTime;

                if (_antennaHideT > 1f)
                {
                    _antennaHideT = 1f;
                    _antennaState = AntennaState.IdleHidden;
                }

                if (scaleOnAppear)
                {
                    scale = SingleBehaviour<SimpleLurkerManager>.Instance.antennaDisappearScaleCurve.Evaluate(_antennaHideT);
                }
            }
            else if (_antennaState == AntennaState.Running)
            {
                _antennaRunT += Time.deltaTime / _runTime;

                if (_antennaRunT > 1f)
                {
                    _antennaRunT = 1f;
                    _antennaState = AntennaState.IdleShowing;
                    _currentRunRot = Quaternion.identity;
                }

                var angle = _antennaRunCurve.Evaluate(_antennaRunT);
                _currentRunRot = Quaternion.AngleAxis(angle, antennaAxis);

                // On the frame the run ends, the sampled angle is discarded so the antenna returns
                // to rest.
                if (_antennaState == AntennaState.IdleShowing)
                {
                    _currentRunRot = Quaternion.identity;
                }
            }

            antennaTransform.localScale = _initAntennaScale * scale;
        }

        public void AntennaHide()
        {
            if (!scaleOnAppear)
            {
                return;
            }
            
            _antennaHideT = 0f;
            _antennaState = AntennaState.Hiding;
        }

        public void AntennaAppear()
        {
            if (!scaleOnAppear)
            {
                return;
            }

            // Starting below zero delays the scale-up by up to 0.3 of appearTime, so several
            // antennas do not pop in together.
            _antennaAppearT = UnityEngine.Random.Range(0f,-0.3f);
            _antennaState = AntennaState.Appearing;
        }

        public void AntennaRun()
        {
            if (!runOnAppear)
            {
                return;
            }

            _antennaRunT = 0f;
            _antennaState = AntennaState.Running;
        }

        private enum AntennaState
        {
            None,
            Hiding,
            Appearing,
            IdleHidden,
            IdleShowing,
            Running
        }
    }

    [Serializable]
    public class LurkerEye
    {
        public Transform pupilTransform;
        public float pupilSpeed = 10f;
        public float pupilLookDist = 0.97f;
        public float pupilMoveMax = 0.18f;

        private Vector3 _initPos;

        private Vector3 _pupilSmoothPos;

        public void InitPupil()
        {
            _initPos = pupilTransform.localPosition;
            _pupilSmoothPos = _initPos;
        }

        public void EyeUpdate(Vector3 camPos, Transform lurkerTransform, bool invertEyeMovement)
        {
            // The target sits 97% of the way from the camera to the lurker (pupilLookDist 0.97);
            // in lurker space it becomes a small offset pointing toward the camera.
            Vector3 pupilTarget = Vector3.Lerp(camPos, lurkerTransform.position, pupilLookDist);
            pupilTarget = lurkerTransform.InverseTransformPoint(pupilTarget);
            if (invertEyeMovement)
            {
                pupilTarget.x = -pupilTarget.x;
            }
            // Depth is dropped so the pupil only slides on the local XY plane, and the offset is
            // then limited to pupilMoveMax.
            pupilTarget.z = 0f;
            pupilTarget = Vector3.ClampMagnitude(pupilTarget, pupilMoveMax);

            // Exponential smoothing: at pupilSpeed 10 and 60 fps, each frame closes about 17% of
            // the remaining gap.
            _pupilSmoothPos = Vector3.Lerp(_pupilSmoothPos, _initPos + pupilTarget, pupilSpeed * Time.deltaTime);

            pupilTransform.localPosition = _pupilSmoothPos;
        }
    }

    private enum LurkerState
    {
        None,
        Appearing,
        Disappearing,
        IdlingShow,
        IdlingHide
    }

    public enum LurkerType
    {
        None,
        Runner,
        Spider
    }
}
