/*
 * Animates one edible object through a sequence: it rises to an eating pivot, idles, gets eaten
 * and then shrinks away. It is either eaten automatically for travellers or driven by the player's
 * taps. StartConsumptionRitual stores the starting transform and pivot and enters GoingUp. From
 * then on LateTick advances every timer that is zero or more, moves the root toward the pivot, and
 * layers idle, eating and disappear curves onto graphicsPivot. OnTouch only sets flags that
 * LateTick reads on later frames. StopConsumptionRitual starts the disappear phase after a short
 * random delay, and Reset restores the rest pose and meshes cached in Setup.
 */
using System.Collections.Generic;
using UnityEngine;

public class TopFloorConsumableEndSequence : SubComponent
{
    #region Classes
    /// <summary>
    /// Alternative eating curves that LateTick uses instead of the main ones, only for automatic
    /// eating and only while overrideTravellerEatingCurves is set.
    /// </summary>
    [System.Serializable]
    public class TravellerEatingOverride
    {
        public bool overrideTravellerEatingCurves;
        public Vector3AnimationCurve eatingOffsetCurve;
        public Vector3AnimationCurve eatingRotationCurve;
        public Vector3AnimationCurve eatingScaleCurve;
    }

    /// <summary>
    /// One mesh swap. LateTick applies it once eatingTime / 4 passes normalizedEatingTime, or in
    /// interactive eating when the bite step advances. The last entry's mesh is never assigned,
    /// because reaching that entry hides the eating mesh object instead.
    /// </summary>
    [System.Serializable]
    public class MeshChangeInfo
    {
        public Mesh mesh;
        public float normalizedEatingTime;
    }
    #endregion

    #region Private Types
    /// <summary>
    /// LateTick makes only the GoingUp to Idling to Eating transitions. StopConsumptionRitual sets
    /// Disappearing, Reset sets None, and LateTick does nothing at all while the state is None.
    /// </summary>
    private enum State { None, GoingUp, Idling, Eating, Disappearing}
    #endregion

    #region Public Variables
    [Header("References")]
    private Transform _eatingPivot;
    public Transform graphicsPivot;
    public Transform eyesPivot;
    private Collider _collider;

    [Header("Going up")]
    public float travellersStartGoingUpDelay = 0.0f;
    /// <summary>
    /// Vector2 curve whose x drives the horizontal lerp toward the eating pivot and whose y drives
    /// the vertical lerp.
    /// </summary>
    public Vector2AnimationCurve raiseUpCurve;
    public AnimationCurve raiseRotationLerpCurve;
    /// <summary>
    /// Cached in Setup. 20% of it ends GoingUp, 50% enables player-driven eating, and 100% starts
    /// automatic Eating.
    /// </summary>
    private float _raiseAnimationDuration;

    [Header("Idling")]
    public Vector3AnimationCurve idlingOffsetCurve;
    public Vector3AnimationCurve idlingRotationCurve;
    private float _idlingAnimationDuration;

    [Header("Eating")]
    public Vector3AnimationCurve eatingOffsetCurve;
    public Vector3AnimationCurve eatingRotationCurve;
    public Vector3AnimationCurve eatingScaleCurve;
    /// <summary>
    /// Uniform multiplier applied after all additive scale offsets, sampled at the same eating
    /// time.
    /// </summary>
    public AnimationCurve eatingOverallScaleCurve;
    public float eatingParticlesOffset = 1.0f;
    public TopFloorMagicObject.TopFloorMagicObjectType magicObjectType;

    /// <summary>
    /// Fetched from the particles hub in Setup by magicObjectType. It may be null, and each use
    /// checks for that.
    /// </summary>
    [System.NonSerialized] public ParticleSystem eatingParticles;

    [Header("Eating Mesh")]
    public MeshFilter fullPieceMeshFilter;
    public MeshFilter eatingMeshFilter;
    public MeshChangeInfo[] eatingMeshChangeInfos;
    private Mesh _originalEatingMesh;
    /// <summary>
    /// Index of the next eatingMeshChangeInfos entry to apply. It advances by at most one per frame
    /// and equals the array length once the piece is fully eaten.
    /// </summary>
    private int _eatingMeshChangeIndex;
    private float _eatingSpeed;
    private float _eatingRandomDelay;

    [Header("Eating travellers")]
    public float travellersStartEatingDelay = 0.0f;
    public TravellerEatingOverride overrideEatingCurvesForTravellers;

    [Header("Eating player")]
    public AnimationCurve playerDrivenEatingCurve;
    /// <summary>
    /// Eating-time thresholds, one per bite. Each bite ends when it passes the next threshold, and
    /// that threshold becomes the base time of the following bite. With an empty array, each tap
    /// plays the player curve from time 0 for up to one second.
    /// </summary>
    public float[] eatingSteps;
    private float _playerDrivenEatingDuration;
    private float _playerDrivenLastEatingTime;
    /// <summary>
    /// Starts at -1, so the base eating time stays 0 until the first step is reached.
    /// </summary>
    private int _currentEatingStep;

    [Header("Disappear")]
    public Vector3AnimationCurve disappearOffsetCurve;
    public Vector2AnimationCurve disappearScaleCurve;

    [Header("Sound Fx")]
    public SAEffect eatingPlayerSoundFx;
    public SAEffect eatingTravellerSoundFx;
    public SAEffect disappearSoundFx;
    public float triggerEatingParticlesTime = 2.0f;
    public bool triggerSoundAtStart = true;

    /// <summary>
    /// Previous frame's delayed eating time for automatic eating. It is used to detect the crossing
    /// of zero and of each multiple of triggerEatingParticlesTime.
    /// </summary>
    private float _prevEatingTime;

    private State _state;
    private Vector3 _startPosition;
    private Quaternion _startRotation;
    private Vector3 _startScale;
    private Vector3 _graphicsOriginalLocalPosition;
    private Quaternion _graphicsOriginalLocalRotation;
    private Vector3 _graphicsOriginalLocalScale;

    // Timers
    private float _raiseAnimationTime = -1.0f;
    /// <summary>
    /// Like every timer here, -1 means not running. LateTick only advances a timer after something
    /// has set it to 0 or more.
    /// </summary>
    private float _idlingAnimationTime = -1.0f;
    private float _eatingAnimationTime = -1.0f;
    /// <summary>
    /// Progress through playerDrivenEatingCurve for the current bite. It is zero whenever no bite
    /// is in progress, which PlayEatingSound checks.
    /// </summary>
    private float _playerDrivenEatingTime = -1.0f;
    private float _disappearAnimationTime = -1.0f;

    // Interactive eating
    private bool _isInteractiveEating;
    /// <summary>
    /// Keeps a bite going after the finger lifts. Without eating steps it lasts _tapTimer seconds;
    /// with steps it lasts until the next step is reached.
    /// </summary>
    private bool _isReactingToTap;
    private float _tapTimer;
    STTouch _touch;
    /// <summary>
    /// Set by each accepted press or tap and cleared when IsEating reads it.
    /// </summary>
    private bool _hasEaten;

    // Disappear start delay
    private float _startDisappearDelay = -1.0f;
    /// <summary>
    /// The delay above and this speed are randomised by StopConsumptionRitual. The delay counts
    /// down in LateTick and starts the disappear timer when it drops below zero.
    /// </summary>
    private float _disappearSpeed;

    // Eyes pivot
    private Vector3 _eyesPivotOriginalPosition;
    #endregion

    #region MasterBehaviour methods
    /// <summary>
    /// Caches curve durations and the graphics pivot's rest pose. LateTick adds its offsets to that
    /// pose and Reset restores it.
    /// </summary>
    public override void Setup()
    {
        // Cache animation durations
        _raiseAnimationDuration = raiseUpCurve.Duration();
        _idlingAnimationDuration = Mathf.Max(idlingOffsetCurve.Duration(), idlingRotationCurve.Duration());
        _playerDrivenEatingDuration = playerDrivenEatingCurve.Duration();

        _collider = master.GetComponent<Collider>();
        _graphicsOriginalLocalScale = graphicsPivot.localScale;
        _graphicsOriginalLocalPosition = graphicsPivot.localPosition;
        _graphicsOriginalLocalRotation = graphicsPivot.localRotation;
        // A random delay of 0–0.1 s and a speed factor of 0.85–1.15 per instance keep otherwise
        // identical automatic eaters out of step.
        _eatingRandomDelay = Random.Range(0.0f, 0.1f);
        _eatingSpeed = Random.Range(0.85f, 1.15f);

        if (eatingMeshFilter != null)
        {
            // A separate eating mesh stays hidden until the first mesh change; if it is the full
            // piece itself, it stays visible.
            if (eatingMeshFilter != fullPieceMeshFilter)
            {
                eatingMeshFilter.gameObject.SetActive(false);
            }
            // Kept so Reset can undo the meshes swapped in by the eating steps.
            _originalEatingMesh = eatingMeshFilter.sharedMesh;
        }
        eatingParticles = RootBehaviour<Game>.Instance.topFloor.particlesHub.GetEatingParticles(magicObjectType);

        _eyesPivotOriginalPosition = eyesPivot.localPosition;
    }

    /// <summary>
    /// Runs the whole sequence each frame in a fixed order: timers, state changes, conversion of
    /// taps into eating time, then position, rotation, scale and mesh swaps.
    /// </summary>
    public override void LateTick()
    {
        // If they are moving or whatever, do the stuff
        if (_state != State.None)
        {
            // Increase timers of animations
            if (_raiseAnimationTime >= 0)
            {
                _raiseAnimationTime += Time.deltaTime;
            }

            if(_idlingAnimationTime >= 0)
            {
                _idlingAnimationTime += Time.deltaTime;
            }

            if (_eatingAnimationTime >= 0)
            {
                // For interactive eating, the block further down writes this value directly every
                // frame, so only automatic eating really depends on this increment.
                _eatingAnimationTime += Time.deltaTime * (_isInteractiveEating ? 1.0f : _eatingSpeed);
            }

            // Aviod playing the start disappear thing until toggled
            if (_startDisappearDelay > 0)
            {
                // The delay only counts down while positive. The frame it drops below zero starts
                // the disappear timer, and because it stays negative afterwards this happens once
                // per StopConsumptionRitual.
                float prevDisappearStartDelay = _startDisappearDelay;
                _startDisappearDelay -= Time.deltaTime;
                if(_startDisappearDelay < 0)
                {
                    // The disappear sound plays only for interactive eating, and only if the mesh
                    // changes have not already used up every entry.
                    if(prevDisappearStartDelay > 0 && _isInteractiveEating)
                    {
                        if(eatingMeshChangeInfos.Length == 0 || _eatingMeshChangeIndex < eatingMeshChangeInfos.Length)
                        {
                            float pan = AudioManager.GetPan(
                                trans.position,
                                Game.Instance.mainCamera);
                            float gain = _isInteractiveEating ? 1.0f : 0.5f;
                            AudioManager.PlayEffect(disappearSoundFx, pan, gain);
                        }
                    }
                    _disappearAnimationTime = 0;
                }
            }

            if (_disappearAnimationTime >= 0)
            {
                _disappearAnimationTime += Time.deltaTime * _disappearSpeed;
            }

            // For travellers, raiseTime is shifted by their delay, so it stays negative for the
            // first travellersStartGoingUpDelay seconds.
            float raiseTime = _raiseAnimationTime;
            if (!_isInteractiveEating)
            {
                raiseTime -= travellersStartGoingUpDelay;
            }

            // Check state changes
            if (_state == State.GoingUp)
            {
                // Idling starts once the raise is 20% done; for example, a 1.5 s raise moves to
                // Idling after 0.3 s.
                if(raiseTime > _raiseAnimationDuration * 0.2f)
                {
                    _state = State.Idling;
                    _idlingAnimationTime = 0;
                }
            }
            else if(_state == State.Idling)
            {
                // Only automatic eating enters Eating, after the full raise. Interactive eating
                // stays in Idling and its eating time comes from the block below.
                if(raiseTime > _raiseAnimationDuration && !_isInteractiveEating)
                {
                    _state = State.Eating;
                    _eatingAnimationTime = 0;
                }
            }

            bool shouldChangeEatingMesh = false;

            // Modify the eating animation time in case of interactive eating
            if (_isInteractiveEating && _raiseAnimationTime > _raiseAnimationDuration * 0.5f)
            {
                // Player-driven eating begins once the raise is half done. It sets
                // _eatingAnimationTime to the current step's base time plus the bite curve, and
                // before the first step (-1) the base stays 0.
                float baseEatingTime = 0;
                // Autoeat if the eating steps aren't specified
                if (eatingSteps.Length > 0)
                {
                    if(_currentEatingStep >= 0)
                    {
                        baseEatingTime = eatingSteps[_currentEatingStep];
                    }
                }

                // A bite is in progress while a finger is held, or during the reaction period
                // after a tap.
                bool startEating = _touch != null || _isReactingToTap;
                // Manage tap reaction time
                if (eatingSteps.Length == 0 && _tapTimer > 0.0f)
                {
                    // Without steps, the tap reaction ends after _tapTimer runs out; with steps,
                    // it ends only when the next step is reached.
                    _tapTimer -= Time.deltaTime;
                    if (_tapTimer <= 0.0f)
                    {
                        _isReactingToTap = false;
                    }
                }

                // While biting, progress rises at 1 per second toward the curve's duration. When
                // not biting, the else branch below sets it to 0.
                _playerDrivenEatingTime = Mathf.MoveTowards(_playerDrivenEatingTime, startEating ? _playerDrivenEatingDuration : 0, (startEating ? 1 : 2) * Time.deltaTime);
                if (startEating)
                {
                    _eatingAnimationTime = baseEatingTime + playerDrivenEatingCurve.Evaluate(_playerDrivenEatingTime);

                    // Move on to the next state after eating
                    if (eatingSteps.Length > 0 && _currentEatingStep < eatingSteps.Length - 1 && _eatingAnimationTime > eatingSteps[_currentEatingStep + 1])
                    {
                        // Example with eatingSteps {0, 1.5, 3}: the first bite starts at step -1
                        // and moves to step 0 as soon as the time exceeds 0. Once the curve pushes
                        // the time past 1.5, the step becomes 1, bite progress restarts and the
                        // next frame's base is 1.5. Clearing the tap reaction means every step
                        // needs a new tap.
                        _currentEatingStep++;
                        shouldChangeEatingMesh = true;
                        _playerDrivenEatingTime = 0.0f;
                        _isReactingToTap = false;
                    }

                    _playerDrivenLastEatingTime = _eatingAnimationTime;
                }
                else
                {
                    // Without input, the time eases back toward the step's base by 10 × deltaTime
                    // of the gap per frame, so an unfinished bite springs back.
                    _eatingAnimationTime = Mathf.Lerp(_eatingAnimationTime, baseEatingTime, Time.deltaTime * 10.0f);
                    _playerDrivenEatingTime = 0.0f;
                }
            }

            // Calculate lerps
            Vector3 objectLerpValues = raiseUpCurve.Evaluate(raiseTime, 1);
            // Copying x into z gives the horizontal axes one shared lerp factor while y keeps its
            // own. The pivot's position is read every frame, so the object follows a moving pivot.
            objectLerpValues.z = objectLerpValues.x;
            Vector3 newPosition = Utils.MemberWiseLerp(_startPosition, _eatingPivot.position, objectLerpValues);
            trans.position = newPosition;

            // LerpUnclamped lets curve values outside 0–1 overshoot or undershoot the pivot's
            // rotation.
            Quaternion newRotation = Quaternion.LerpUnclamped(_startRotation, _eatingPivot.rotation, raiseRotationLerpCurve.Evaluate(raiseTime));
            trans.rotation = newRotation;

            // Calculate eating curves for travellers
            Vector3AnimationCurve eatingRotationCurveToUse = eatingRotationCurve;
            Vector3AnimationCurve eatingOffsetCurveToUse = eatingOffsetCurve;
            Vector3AnimationCurve eatingScaleCurveToUse = eatingScaleCurve;
            if(!_isInteractiveEating && overrideEatingCurvesForTravellers.overrideTravellerEatingCurves)
            {
                eatingRotationCurveToUse = overrideEatingCurvesForTravellers.eatingRotationCurve;
                eatingOffsetCurveToUse = overrideEatingCurvesForTravellers.eatingOffsetCurve;
                eatingScaleCurveToUse = overrideEatingCurvesForTravellers.eatingScaleCurve;
            }

            float eatingTime = _eatingAnimationTime;
            if (!_isInteractiveEating)
            {
                // Each traveller's time is shifted by the shared delay plus its own random delay.
                // It is negative before Eating starts, because the timer is still -1, and for that
                // many seconds after.
                eatingTime -= travellersStartEatingDelay + _eatingRandomDelay;
                if (_state == State.Eating)
                {
                    // The start sound fires on the frame the delayed time crosses from negative to
                    // zero or above.
                    if(_prevEatingTime < 0 && eatingTime >= 0 && triggerSoundAtStart)
                    {
                        PlayEatingSound();
                    }

                    // Particles fire whenever the time enters a new multiple of
                    // triggerEatingParticlesTime; with 2.0, moving from 1.98 to 2.01 gives buckets
                    // 0 and 1. The int cast truncates toward zero, so every time between -2 and 2
                    // falls in bucket 0.
                    if((int)(_prevEatingTime / triggerEatingParticlesTime) != (int)(eatingTime / triggerEatingParticlesTime))
                    {
                        TriggerParticles();
                    }
                }

                _prevEatingTime = eatingTime;
            }

            // Calculate graphic local stuff
            Vector3 graphicsLocalPosition = _graphicsOriginalLocalPosition;
            // Idle and eating offsets are added on top of the cached rest position.
            Vector3 idlingPosition = idlingOffsetCurve.Evaluate(_idlingAnimationTime, 1);
            Vector3 eatingPosition = eatingOffsetCurveToUse.Evaluate(eatingTime, 1);
            graphicsLocalPosition += idlingPosition + eatingPosition;
            graphicsPivot.localPosition = graphicsLocalPosition;

            Quaternion graphicsRotation = _graphicsOriginalLocalRotation;
            Quaternion idlingRotation = Quaternion.Euler(idlingRotationCurve.Evaluate(_idlingAnimationTime, 1));
            Quaternion eatingRotation = Quaternion.Euler(eatingRotationCurveToUse.Evaluate(eatingTime, 1));
            // Rotations compose as rest, then idle, then eating, each applied in the frame of the
            // one before.
            graphicsRotation = graphicsRotation * idlingRotation * eatingRotation;
            graphicsPivot.localRotation = graphicsRotation;

            Vector3 graphicsScale = _graphicsOriginalLocalScale;
            // Eating scale is an additive offset on the rest scale, and the disappear curve's two
            // values are added through Utils.Add2D.
            graphicsScale += eatingScaleCurveToUse.Evaluate(eatingTime, 1);

            Vector2 disappearScale = disappearScaleCurve.Evaluate(_disappearAnimationTime, 1);
            Utils.Add2D(ref graphicsScale, disappearScale);

            float overallEatingCurveSample = eatingOverallScaleCurve.Evaluate(eatingTime);

            // Mesh swaps use eatingTime / 4 as their normalized time, so normalizedEatingTime 0.5
            // switches after 2 seconds of eating.
            float eatingMeshChangePercentageTime = eatingTime / 4.0f;

            // Change the main pizza mesh that's getting coliders and all that stuff core!
            if (eatingMeshFilter != null && _eatingMeshChangeIndex < eatingMeshChangeInfos.Length)
            {
                bool needsEatingStepUpdate = false;
                if (_isInteractiveEating)
                {
                    // In interactive eating the index must be one past the current step. Moving
                    // from step -1 to 0 leaves index 0 ≠ 1, so entry 0 is applied at once, with at
                    // most one entry per frame.
                    needsEatingStepUpdate = _eatingMeshChangeIndex != _currentEatingStep + 1;
                }
                if (needsEatingStepUpdate || eatingMeshChangePercentageTime > eatingMeshChangeInfos[_eatingMeshChangeIndex].normalizedEatingTime)
                {
                    int lastEatingMeshChangeIndex = eatingMeshChangeInfos.Length - 1;
                    // Disable pizza colliders when it's fully eaten
                    if (_eatingMeshChangeIndex == lastEatingMeshChangeIndex)
                    {
                        // On the last entry, the eating mesh object is deactivated rather than
                        // given a new mesh.
                        eatingMeshFilter.gameObject.SetActive(false);
                    }
                    else
                    {
                        eatingMeshFilter.sharedMesh = eatingMeshChangeInfos[_eatingMeshChangeIndex].mesh;
                        // Eyes sink by index / lastIndex units; with 3 entries, index 1 lowers
                        // them by 0.5. This branch only runs while index < lastIndex, so lastIndex
                        // is at least 1 here.
                        eyesPivot.localPosition = _eyesPivotOriginalPosition + Vector3.down * Mathf.Lerp(0.0f,1.0f, (float)_eatingMeshChangeIndex / lastEatingMeshChangeIndex);
                        // Be sure that the mesh we change isn't the pizza itself
                        if (eatingMeshFilter != fullPieceMeshFilter)
                        {
                            fullPieceMeshFilter.gameObject.SetActive(false);
                            // The first swap hides the full piece and shows the separate eating
                            // mesh in its place.
                            if (_eatingMeshChangeIndex == 0)
                            {
                                eatingMeshFilter.gameObject.SetActive(true);
                            }
                        }
                    }

                    shouldChangeEatingMesh = true;
                    _eatingMeshChangeIndex++;
                }
            }

            // Once the final y scale drops below 0.01, the graphics object is deactivated, and
            // only Reset turns it back on.
            Vector3 finalScale = overallEatingCurveSample * graphicsScale;
            graphicsPivot.localScale = finalScale;
            if(graphicsPivot.gameObject.activeSelf && finalScale.y < 0.01f)
            {
                graphicsPivot.gameObject.SetActive(false);
            }

            // A mesh swap or step advance also plays the eating sound and particles, but only when
            // particles exist.
            if(shouldChangeEatingMesh && eatingParticles != null)
            {
                PlayEatingSound();
            }
        }
    }
    #endregion

    // Start animation
    public void StartConsumptionRitual(Transform eatingPivot, bool autoConsume = true)
    {
        // Sets up a run toward eatingPivot; autoConsume false makes eating follow the player's
        // touches. Only the raise timer is restarted here, while Reset returns the other timers to
        // -1.
        _state = State.GoingUp;
        _raiseAnimationTime = 0;
        _eatingPivot = eatingPivot;
        _eatingMeshChangeIndex = 0;
        _isInteractiveEating = !autoConsume;
        _startScale = trans.localScale;
        _startPosition = trans.position;
        _startRotation = trans.rotation;
        _currentEatingStep = -1;
        eyesPivot.localPosition = _eyesPivotOriginalPosition;

        if (_isInteractiveEating)
        {
            // Registered at priority PLAYER + 10 and removed again in Reset.
            SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.PLAYER + 10);
        }

        if(eatingParticles != null)
        {
            eatingParticles.gameObject.SetActive(true);
        }
    }

    // Stop interactive eating animation for the sandwich
    public void StopConsumptionRitual()
    {
        // A random delay of 0–0.2 s and a speed of 0.9–1.1 stagger the disappearance of several
        // pieces.
        _state = State.Disappearing;
        _startDisappearDelay = Random.Range(0.0f, 0.2f);
        _disappearSpeed = Random.Range(0.9f, 1.1f);

        if(eatingParticles != null)
        {
            eatingParticles.Stop();
        }
    }

    // Was this sandwich tapped and eaten?
    // Useful for interactive eating
    public bool IsEating()
    {
        // Read and clear, so each accepted tap is reported once.
        bool wasEaten = _hasEaten;
        _hasEaten = false;
        return wasEaten;
    }

    public bool IsDisappearing()
    {
        return _state == State.Disappearing;
    }

    /// <summary>
    /// Returns to None with all timers stopped and the rest pose, original mesh and piece
    /// visibility restored. Touch handling is unregistered according to the mode of the last
    /// StartConsumptionRitual.
    /// </summary>
    public void Reset()
    {
        _state = State.None;
        _disappearAnimationTime = -1;
        _eatingAnimationTime = -1;
        _idlingAnimationTime = -1;
        _raiseAnimationTime = -1;
        _isReactingToTap = false;
        graphicsPivot.localRotation = _graphicsOriginalLocalRotation;
        graphicsPivot.localScale = _graphicsOriginalLocalScale;
        graphicsPivot.localPosition = _graphicsOriginalLocalPosition;
        graphicsPivot.gameObject.SetActive(true);
        if(eatingMeshFilter != null)
        {
            eatingMeshFilter.mesh = _originalEatingMesh;
            if(eatingMeshFilter != fullPieceMeshFilter)
            {
                fullPieceMeshFilter.gameObject.SetActive(true);
                eatingMeshFilter.gameObject.SetActive(false);
            }
            else
            {
                eatingMeshFilter.gameObject.SetActive(true);
            }
        }

        // End touch delegates for the next time
        if (_isInteractiveEating)
        {
            // Ending a held touch here leaves _touch null for the next run.
            SingleBehaviour<SimplyTouch>.Instance.RemoveTouchDelegate(OnTouch);
            if (_touch != null)
            {
                OnTouchEnd(_touch);
            }
        }
    }

    #region Touch Delegates
    /// <summary>
    /// While no touch is held, an unused press on the collider is claimed and marked Used. After
    /// that, only the claimed touch is followed until it is released.
    /// </summary>
    public void OnTouch(List<STTouch> touches)
    {
        // Check for a new touch
        if (_touch == null)
        {
            for (int i = 0; i < touches.Count; i++)
            {
                STTouch t = touches[i];
                if (t.State == STTouchState.Press && !t.Used && IsInterestedInTouch(t))
                {
                    _touch = t;
                    // use it now!
                    _touch.Used = true;
                    // PlayEatingSound skips both sound and particles if a bite is already
                    // progressing at this moment.
                    PlayEatingSound();
                    OnTouchStart(_touch);
                }
            }
        }
        else
        {
            if (_touch.State == STTouchState.Release)
            {
                OnTouchEnd(_touch);
            }
            else
            {
                OnTouchUpdate(_touch);
            }
        }
    }

    private void OnTouchStart(STTouch touch)
    {
        // Ignored while a reaction is already running, so a press does not restart the timer.
        if (!_isReactingToTap)
        {
            _isReactingToTap = true;
            _hasEaten = true;
            _tapTimer = 1.0f;
        }
    }

    private void OnTouchUpdate(STTouch touch)
    {
    }

    private void OnTouchEnd(STTouch touch)
    {
        // A release only starts a new bite if no reaction is running at that moment, for example
        // when the 1 s tap timer expired during a long hold.
        if (touch.Tapped && !_isReactingToTap)
        {
            _isReactingToTap = true;
            _hasEaten = true;
            _tapTimer = 1.0f;
        }
        _touch = null;
    }

    private void PlayEatingSound()
    {
        // No sound or particles before the ritual starts, or once disappearing has begun (either
        // the delay is counting down or the disappear timer is running).
        if(_state != State.None && _disappearAnimationTime < 0 && _startDisappearDelay < 0)
        {
            // No sound or particles while the player is in the middle of a bite
            if(_isInteractiveEating && _playerDrivenEatingTime != 0)
            {
                return;
            }

            float pan = AudioManager.GetPan(
                 trans.position,
                 Game.Instance.mainCamera);
            float gain = _isInteractiveEating ? 1.0f : 0.5f;

            AudioManager.PlayEffect(_isInteractiveEating ? eatingPlayerSoundFx : eatingTravellerSoundFx, pan, gain);
            TriggerParticles();
        }
    }

    private void TriggerParticles()
    {
        if (eatingParticles == null)
        {
            return;
        }
        // Particles are placed eatingParticlesOffset units along the eating pivot's up direction.
        eatingParticles.transform.position = _eatingPivot.transform.position + _eatingPivot.transform.up * eatingParticlesOffset;
        eatingParticles.Play();
    }

    /// <summary>
    /// Maps the touch to a world point at the z of the collider bounds' centre and accepts it
    /// within 1 unit of the bounds; a point inside the bounds has distance 0.
    /// </summary>
    private bool IsInterestedInTouch(STTouch touch)
    {
        // Make sure this touch is more or less inside the sandwiches bounds (aka being touched)
        Bounds bounds = _collider.bounds;
        Vector3 positionInCameraDistance = touch.ScreenPositionAtZ(bounds.center.z, Game.Instance.mainCamera);
        Vector3 closestPoint = _collider.bounds.ClosestPoint(positionInCameraDistance);
        return (Vector3.SqrMagnitude(closestPoint - positionInCameraDistance) < 1.0f);
    }

    #endregion
}
