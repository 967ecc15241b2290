/*
 * Drives one plate. Each Tick it looks for a ready plate object inside a sphere around the plate
 * and moves a small state machine between inactive, waiting, received, consuming and a debug
 * state. It then animates the plate's scale, its two halo tints and the floating ring color, using
 * curves held on the shared manager. SetState records the previous state, so Tick can pick the
 * halo transition from the (previous, current) pair. Touches reach the plate through OnTouch,
 * which keeps the presses that landed on it to drive a hover scale. The manager calls
 * StartEndSequence, then StartEating, then StopEndSequence, and Setup must run before Tick because
 * it caches the manager, the shader IDs and the touch plane.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class TopFloorPlate : MasterBehaviour
{
    /// <summary>
    /// Tick only re-queries objects in WaitingForObject and ReceivedObjectAndWaitingForConsumption.
    /// RecievedDebug is entered only through SetPlateObjectForConsumptionDebug, and
    /// SetWaitingForObjects returns early while the plate is in it.
    /// </summary>
    private enum State
    {
        None, WaitingForObject, ReceivedObjectAndWaitingForConsumption, Consuming, RecievedDebug
    }
    
    /// <summary>
    /// Maps an object type to the pivot that StartEating hands to the object; Setup hides every
    /// pivot.
    /// </summary>
    [Serializable]
    public class PlateObjectInfo
    {
        public Transform eatingPivot;
        public TopFloorPlateObjectType objectType;
    }

    [Header("Floating ring")]
    public Transform hoveringRingPivot;
    public Renderer hoveringRingRender;

    [Header("Halos")]
    public Renderer haloSmallRenderer;
    public Renderer haloBigRenderer;

    [NonSerialized] public Collider touchCollider;

    [Header("Configuration")]
    public TopFloorPlateTarget plateTarget;
    public PlateObjectInfo[] plateObjectInfos;
    
    [Header("Sound FX")]
    public int notePitch;
    
    private TopFloorPlateManager _manager;
    private ITopFloorPlateObject _plateObject;
    private Transform _particlesTarget;
    private ParticleSystem _eatingParticles;
    private Vector3 _eatingParticlesOriginalLocalScale;
    
    /// <summary>
    /// Buffer for the non-allocating overlap query, so colliders past the third overlapping one are
    /// not examined.
    /// </summary>
    private Collider[] _colliderResults = new Collider[3];
    /// <summary>
    /// Entries persist between queries: a query that finds fewer objects overwrites only the first
    /// slots, and StartEndSequence reads slot 0 as a fallback.
    /// </summary>
    private ITopFloorPlateObject[] _plateObjectResults = new ITopFloorPlateObject[3];
    private WaitForEndOfFrame _waitForEndOfFrame;

    private State _currState;
    /// <summary>
    /// Updated only on a real change, so it names the state the current one came from.
    /// </summary>
    private State _prevState;

    private Vector3 _origPos;
    private Vector3 _origScale;
    private Color _ringOrigColor;

    private float _ringColorTime;
    
    private bool _ringInAir;

    /// <summary>
    /// A value of -1 means not running; the halo times hold progress from 0 to 1, and
    /// _particlesEndTimer holds seconds left.
    /// </summary>
    private float _dropTime = -1f;
    private float _haloAnimTime = -1f;
    private float _introHaloAnimTime = -1f;
    private float _particlesEndTimer = -1f;

    private int _ringColorID;
    private int _haloColorTintID;
    private List<STTouch> _touches;
    private Plane _platePlane;

    private float _acceptTime;
    private float _hovertime;
    private bool _animateHover;

    private const float PLATE_RADIUS = 1.2f;
    private const float CAST_RADIUS = 1f;
    private const float TOUCH_DISTANCE = 0.3f;
    /// <summary>
    /// Seconds for _acceptTime and _hovertime to ramp fully between 0 and 1; at 60 fps a frame adds
    /// 0.0167/0.4 ≈ 0.042 to _acceptTime, so a full ramp takes about 24 frames.
    /// </summary>
    private const float ACCEPT_SCALE_TIME = 0.4f;
    private const float HOVER_TIME = 0.2f;
    
	private void SetState(State newState)
    {
        if (_currState != newState)
        {
            _prevState = _currState;
            _currState = newState;

            // Swapping between waiting and received reverses the halo from its current point
            // instead of restarting. If placement was at 0.3 when the object is removed, progress
            // becomes 0.7, and the removal branch samples 1 - 0.7 = 0.3 and plays back down to 0.
            if ((_prevState == State.ReceivedObjectAndWaitingForConsumption && _currState == State.WaitingForObject) || 
                (_prevState == State.WaitingForObject && _currState == State.ReceivedObjectAndWaitingForConsumption))
            {
                if (_haloAnimTime >= 0f)
                {
                    _haloAnimTime = 1f - _haloAnimTime;
                }
                else
                {
                    _haloAnimTime = 0f;
                }
            }
            else
            {
                // Any other change restarts the halo transition from 0.
                _haloAnimTime = 0f;
            }
        }
    }
    
    public override void Setup()
    {
        base.Setup();
        TopFloor topFloor = RootBehaviour<Game>.Instance.topFloor;

        touchCollider = gameObject.GetComponent<Collider>();

        _manager = topFloor.plateManager;

        _origPos = transform.position;
        _origScale = transform.localScale;

        _ringColorID = Shader.PropertyToID("_Color");
        _haloColorTintID = Shader.PropertyToID("_TintColor");
        _ringOrigColor = hoveringRingRender.material.GetColor(_ringColorID);

        _touches = new List<STTouch>();
        // Built once from the Setup pose, so touches are projected onto this plane even if the
        // plate later moves.
        _platePlane = new Plane(transform.up, transform.position);

        for (int i = 0; i < plateObjectInfos.Length; i++)
        {
            plateObjectInfos[i].eatingPivot.gameObject.SetActive(false);
        }

        // Only non-player plates get their own particle instance and the end-of-frame yield used
        // by DoParticlesTick. StartEating calls ParticlesStart only for those plates.
        if (plateTarget != TopFloorPlateTarget.Player)
        {
            _eatingParticles = Instantiate(topFloor.particlesHub.eatingParticlesPrefab, Vector3.up * 42f, Quaternion.identity);
            _eatingParticlesOriginalLocalScale = _eatingParticles.transform.localScale;
            _eatingParticles.gameObject.SetActive(false);

            _waitForEndOfFrame = new WaitForEndOfFrame();
        }
    }
    
    public override void Tick()
    {
        //Plate State
        if (_currState == State.WaitingForObject || _currState == State.ReceivedObjectAndWaitingForConsumption)
        {
            // Re-queried every frame, so lifting the object off returns the plate to
            // WaitingForObject, and the first ready object found becomes the plate object.
            int plateObjectCount = GetOverlappingReadyPlateObject(_plateObjectResults);
            
            if (plateObjectCount > 0)
            {
                _plateObject = _plateObjectResults[0];
                _animateHover = false;
                SetState(State.ReceivedObjectAndWaitingForConsumption);
            }
            else
            {
                _plateObject = null;
                SetState(State.WaitingForObject);
            }
        }
        else if (_currState == State.None)
        {
            _plateObject = null;
        }
        
        // Ramps up while an object sits on a received plate and down otherwise, clamped to 0..1;
        // it drives the accept scale curve.
        _acceptTime = Mathf.Clamp01(_acceptTime + ((HaveItem() && _currState == State.ReceivedObjectAndWaitingForConsumption ? 1f : -1f) * Time.deltaTime / ACCEPT_SCALE_TIME));

        bool isHittingPlate = false;

        if (_touches.Count > 0)
        {
            for (int i = 0; i < _touches.Count; i++)
            {
                if (IsHittingPlate(_touches[i]))
                {
                    isHittingPlate = true;
                    break;
                }
            }
        }

        // Hover ramps up while a tracked touch is over the plate or after a tap set _animateHover,
        // but never while the plate holds an item. Once it is full, the tap flag is cleared so the
        // hover falls back.
        _hovertime = Mathf.Clamp01(_hovertime + (((isHittingPlate || _animateHover) && !HaveItem() ? 1f : -1f) * Time.deltaTime / HOVER_TIME));
        if (_hovertime >= 1f)
        {
            _animateHover = false;
        }

        // Accept scale takes precedence, and hover applies only with no plate object; otherwise
        // the scale snaps back to the Setup scale.
        if (_acceptTime > 0f)
        {
            Vector3 scale = _origScale;
            // Component-wise multiply of the Setup scale by the curve's vector at the current
            // progress.
            scale.Scale(_manager.acceptScale.Evaluate(_acceptTime));
            transform.localScale = scale;
        }
        else if (_hovertime > 0f && _plateObject == null)
        {
            Vector3 scale = _origScale;
            scale.Scale(_manager.hoverScale.Evaluate(_hovertime));
            transform.localScale = scale;
        }
        else
        {
            transform.localScale = _origScale;
        }

        //plate Highlight
        if (_introHaloAnimTime >= 0f)
        {
            _introHaloAnimTime += Time.deltaTime / _manager.intro.time;

            // Each halo samples its own curve, and the result picks a position on the shared
            // gradient.
            float smallValue = _manager.intro.small.Evaluate(_introHaloAnimTime);
            float bigValue = _manager.intro.big.Evaluate(_introHaloAnimTime);
            
            haloSmallRenderer.material.SetColor(_haloColorTintID, _manager.intro.gradiant.Evaluate(smallValue));
            haloBigRenderer.material.SetColor(_haloColorTintID, _manager.intro.gradiant.Evaluate(bigValue));

            if (_introHaloAnimTime > 1f)
            {
                _introHaloAnimTime = -1f;
            }
        }
        else
        {
            // Transitions run only while progress is within 0..1, and the (previous, current) pair
            // selects which manager animation plays.
            if (_haloAnimTime >= 0f && _haloAnimTime <= 1f)
            {
                if (_prevState == State.None && _currState == State.WaitingForObject)
                {
                    _haloAnimTime += Time.deltaTime / _manager.inActiveToWaiting.time;

                    float smallValue = _manager.inActiveToWaiting.small.Evaluate(_haloAnimTime);
                    float bigValue = _manager.inActiveToWaiting.big.Evaluate(_haloAnimTime);

                    haloSmallRenderer.material.SetColor(_haloColorTintID, _manager.inActiveToWaiting.gradiant.Evaluate(smallValue));
                    haloBigRenderer.material.SetColor(_haloColorTintID, _manager.inActiveToWaiting.gradiant.Evaluate(bigValue));
                }
                else if (_prevState == State.None && (_currState == State.ReceivedObjectAndWaitingForConsumption || _currState == State.RecievedDebug))
                {
                    // Progress is exactly 0 only on the first frame after SetState restarts it, so
                    // the sound plays once per transition.
                    if (_haloAnimTime == 0f)
                    {
                        PlayEffect(SceneAudioHub.topFloorAudioHub.plate_activateDueToWaitingForObjectPlacementEffect);
                    }
                    
                    _haloAnimTime += Time.deltaTime / _manager.inActiveToAccepted.time;

                    float smallValue = _manager.inActiveToAccepted.small.Evaluate(_haloAnimTime);
                    float bigValue = _manager.inActiveToAccepted.big.Evaluate(_haloAnimTime);

                    haloSmallRenderer.material.SetColor(_haloColorTintID, _manager.inActiveToAccepted.gradiant.Evaluate(smallValue));
                    haloBigRenderer.material.SetColor(_haloColorTintID, _manager.inActiveToAccepted.gradiant.Evaluate(bigValue));
                }
                else if (_prevState == State.WaitingForObject && (_currState == State.ReceivedObjectAndWaitingForConsumption || _currState == State.RecievedDebug))
                {
                    // A reversed transition starts mid-way rather than at 0, so it plays no sound.
                    if (_haloAnimTime == 0f)
                    {
                        PlayEffect(SceneAudioHub.topFloorAudioHub.plate_activateDueToObjectPlacementEffect);
                    }
                    
                    _haloAnimTime += Time.deltaTime / _manager.waitingToAccepted.time;

                    float smallValue = _manager.waitingToAccepted.small.Evaluate(_haloAnimTime);
                    float bigValue = _manager.waitingToAccepted.big.Evaluate(_haloAnimTime);

                    haloSmallRenderer.material.SetColor(_haloColorTintID, _manager.waitingToAccepted.gradiant.Evaluate(smallValue));
                    haloBigRenderer.material.SetColor(_haloColorTintID, _manager.waitingToAccepted.gradiant.Evaluate(bigValue));
                }
                else if ((_prevState == State.ReceivedObjectAndWaitingForConsumption || _prevState == State.RecievedDebug) && _currState == State.WaitingForObject)
                {
                    if (_haloAnimTime == 0f)
                    {
                        PlayEffect(SceneAudioHub.topFloorAudioHub.plate_deactivateDueToObjectRemovalEffect);
                    }
                    _haloAnimTime += Time.deltaTime / _manager.waitingToAccepted.time;

                    // Samples the placement curves at 1 - progress, so removing an object plays
                    // the placement animation backwards.
                    float smallValue = _manager.waitingToAccepted.small.Evaluate(1 - _haloAnimTime);
                    float bigValue = _manager.waitingToAccepted.big.Evaluate(1 - _haloAnimTime);

                    haloSmallRenderer.material.SetColor(_haloColorTintID, _manager.waitingToAccepted.gradiant.Evaluate(smallValue));
                    haloBigRenderer.material.SetColor(_haloColorTintID, _manager.waitingToAccepted.gradiant.Evaluate(bigValue));
                }
                else if ((_prevState == State.ReceivedObjectAndWaitingForConsumption || _prevState == State.RecievedDebug) && (_currState == State.None || _currState == State.Consuming))
                {
                    if (_haloAnimTime == 0f)
                    {
                        PlayEffect(SceneAudioHub.topFloorAudioHub.plate_activateDueToWaitingForObjectPlacementEffect, Utils.ComputeNotePitch(-2));
                    }
                    
                    _haloAnimTime += Time.deltaTime / _manager.acceptedToInActive.time;

                    float smallValue = _manager.acceptedToInActive.small.Evaluate(_haloAnimTime);
                    float bigValue = _manager.acceptedToInActive.big.Evaluate(_haloAnimTime);

                    haloSmallRenderer.material.SetColor(_haloColorTintID, _manager.acceptedToInActive.gradiant.Evaluate(smallValue));
                    haloBigRenderer.material.SetColor(_haloColorTintID, _manager.acceptedToInActive.gradiant.Evaluate(bigValue));
                }
                else if (_prevState == State.WaitingForObject && (_currState == State.None || _currState == State.Consuming))
                {
                    // Unlike the other transitions, this one plays no sound.
                    _haloAnimTime += Time.deltaTime / _manager.waitingToInActive.time;

                    float smallValue = _manager.waitingToInActive.small.Evaluate(_haloAnimTime);
                    float bigValue = _manager.waitingToInActive.big.Evaluate(_haloAnimTime);

                    haloSmallRenderer.material.SetColor(_haloColorTintID, _manager.waitingToInActive.gradiant.Evaluate(smallValue));
                    haloBigRenderer.material.SetColor(_haloColorTintID, _manager.waitingToInActive.gradiant.Evaluate(bigValue));
                }
                else
                {
                    // Unlisted pairs, such as None to Consuming, end the transition at once.
                    _haloAnimTime = -1f;
                }

                if (_haloAnimTime > 1f)
                {
                    // The last tints set stay on the halos until another transition starts or the
                    // plate turns inactive.
                    _haloAnimTime = -1f;
                }
            }
            else if (_currState == State.None)
            {
                haloSmallRenderer.material.SetColor(_haloColorTintID, _manager.inActive);
                haloBigRenderer.material.SetColor(_haloColorTintID, _manager.inActive);
            }
        }
        
        // Ramps toward 1 while lifted and toward 0 after landing, over floatingRing.time seconds.
        // The curve reshapes the ramp before it picks the gradient color.
        _ringColorTime = Mathf.Clamp01(_ringColorTime + ((_ringInAir ? 1f : -1f) * Time.deltaTime / _manager.floatingRing.time));
        hoveringRingRender.material.SetColor(_ringColorID, _manager.floatingRing.gradiant.Evaluate(_manager.floatingRing.animation.Evaluate(_ringColorTime)));

        // Halos whose tint alpha is 0 are disabled, so fully faded halos are not drawn.
        EnabledBasedOnAlpha(haloSmallRenderer);
        EnabledBasedOnAlpha(haloBigRenderer);
    }

    private void EnabledBasedOnAlpha(Renderer renderer)
    {
        bool shouldEnable = renderer.material.GetColor(_haloColorTintID).a > 0f;
        if (shouldEnable != renderer.enabled)
        {
            renderer.enabled = shouldEnable;
        }
    }

    /// <summary>
    /// Pan comes from the plate's position relative to the main camera, and the pitch is passed
    /// through unchanged, -1 when none is given.
    /// </summary>
    private void PlayEffect(SAEffect effect, float pitch = -1f)
    {
        float pan = AudioManager.GetPan(transform.position, RootBehaviour<Game>.Instance.mainCamera);
        AudioManager.PlayEffect(effect, pan, -1f, pitch);
    }

    /// <summary>
    /// Resumes at the end of each frame to pin the particles to the animated object. Once
    /// StopEndSequence makes the timer positive, it counts down by frame time, then stops the
    /// particles and exits.
    /// </summary>
    private IEnumerator DoParticlesTick()
    {
        while(true)
        {
            yield return _waitForEndOfFrame;

            ParticlesTick();

            if (_particlesEndTimer > 0f)
            {
                _particlesEndTimer -= Time.deltaTime;
                if (_particlesEndTimer <= 0f)
                {
                    ParticlesStop();
                    break;
                }
            }
        }
    }

    private void ParticlesStart()
    {
        // The object's own factor multiplies the scale captured in Setup; a factor of 2 doubles
        // it.
        _eatingParticles.transform.localScale = _eatingParticlesOriginalLocalScale * _plateObject.GetEatingParticlesScale();

        _eatingParticles.Play();
        _eatingParticles.gameObject.SetActive(true);
        if (plateTarget != TopFloorPlateTarget.Player)
        {
            StartCoroutine(DoParticlesTick());
        }

        // The countdown stays off until StopEndSequence sets it.
        _particlesEndTimer = -1f;
    }

    private void ParticlesTick()
    {
        // Moves the particles only while they emit. _particlesTarget comes from StartEndSequence,
        // which must run before StartEating.
        if (_eatingParticles.isPlaying)
        {
            Quaternion rotation = _particlesTarget.rotation;
            _eatingParticles.transform.SetPositionAndRotation(_particlesTarget.position, rotation);
        }
    }

    private void ParticlesStop()
    {
        _eatingParticles.Stop();
    }

    /// <summary>
    /// Consuming stops Tick's per-frame query, which freezes the plate object. If none is held, it
    /// falls back to slot 0 of the last query and then to a fresh query; an object is needed here
    /// because its animated transform is read last.
    /// </summary>
    public void StartEndSequence()
    {
        SetState(State.Consuming);
        
        if (_plateObject == null)
        {
            _plateObject = _plateObjectResults[0];

            if (_plateObject == null)
            {
                int plateObjectCount = GetOverlappingReadyPlateObject(_plateObjectResults);
                _plateObject = _plateObjectResults[0];
            }
        }
        
        _particlesTarget = _plateObject.GetAnimatedTransform();
    }

    /// <summary>
    /// Uses the first pivot configured for the object's type, or null with no match. Non-player
    /// plates ask for continuous scaling and start the particles; the player plate does neither.
    /// </summary>
    public void StartEating()
    {
        Transform pivot = null;
        TopFloorPlateObjectType plateObjectType = _plateObject.GetPlateObjectType();

        for (int i = 0; i < plateObjectInfos.Length; i++)
        {
            PlateObjectInfo item = plateObjectInfos[i];
            if (item.objectType == plateObjectType)
            {
                pivot = item.eatingPivot;
                break;
            }
        }

        bool stufContiniousPlateObjectScale = plateTarget != TopFloorPlateTarget.Player;
        _plateObject.StartConsuming(pivot, stufContiniousPlateObjectScale);

        if (stufContiniousPlateObjectScale)
        {
            ParticlesStart();
        }
    }

    public void StopEndSequence()
    {
        _plateObject.StopConsuming();

        // DoParticlesTick counts this down to stop the particles. On the player plate no coroutine
        // runs, so the value is not read.
        _particlesEndTimer = 2.5f;
    }

    /// <summary>
    /// Collects up to result.Length objects that carry ITopFloorPlateObject and report ready. It
    /// searches colliders on the manager's layer mask within CAST_RADIUS of the plate's current
    /// position, and leaves entries past the returned count as they were.
    /// </summary>
    private int GetOverlappingReadyPlateObject(ITopFloorPlateObject[] result)
    {
        int objectCount = Physics.OverlapSphereNonAlloc(transform.position, CAST_RADIUS, _colliderResults, _manager.plateObjectLayerMask.value);

        int returnObjectCount = 0;
        for (int i = 0; i < objectCount; i++)
        {
            Collider collider = _colliderResults[i];
            ITopFloorPlateObject plateObject = collider.gameObject.GetComponent<ITopFloorPlateObject>();

            if (plateObject != null && returnObjectCount < result.Length && plateObject.IsItemReady())
            {
                result[returnObjectCount] = plateObject;
                ++returnObjectCount;
            }
        }

        return returnObjectCount;
    }

    /// <summary>
    /// Places an object directly. The RecievedDebug state keeps both Tick and SetWaitingForObjects
    /// from replacing it.
    /// </summary>
    public void SetPlateObjectForConsumptionDebug(ITopFloorPlateObject plateObject)
    {
        _animateHover = false;
        SetState(State.RecievedDebug);
        _plateObject = plateObject;
    }

    /// <summary>
    /// False deactivates the plate. True checks at once for a ready object, so a plate that already
    /// holds one goes straight from inactive to the accepted halo.
    /// </summary>
    public void SetWaitingForObjects(bool isWaitingForObjects)
    {
        if (_currState == State.RecievedDebug)
        {
            return;
        }

        if (isWaitingForObjects == false)
        {
            SetState(State.None);
        }
        else
        {
            int plateObjectCount = GetOverlappingReadyPlateObject(_plateObjectResults);

            if (plateObjectCount > 0)
            {
                _plateObject = _plateObjectResults[0];
                _animateHover = false;
                SetState(State.ReceivedObjectAndWaitingForConsumption);
            }
            else
            {
                SetState(State.WaitingForObject);
            }
        }
    }

    public bool HaveItem()
    {
        return _plateObject != null;
    }

    /// <summary>
    /// What the manager counts as ready: an object is present, reports ready and is not being
    /// touched.
    /// </summary>
    public bool ItemReadyAndDown()
    {
        return _plateObject != null && _plateObject.IsItemReady() && !_plateObject.IsTouched();
    }

    /// <summary>
    /// Requires HaveItem() to be true.
    /// </summary>
    public GameObject GetPlateGameObject()
    {
        return _plateObject.GetGameObject();
    }

    public ITopFloorPlateObject GetPlateObject()
    {
        return _plateObject;
    }

    /// <summary>
    /// Tracks only unused presses that land on the plate, then matches their hold and release by
    /// list membership. Press and release sounds play only on an empty plate, at this plate's note
    /// pitch.
    /// </summary>
    public void OnTouch(List<STTouch> touches)
    {
        for (int i = 0; i < touches.Count; i++)
        {
            STTouch touch = touches[i];

            if (touch.State == STTouchState.Press && !touch.Used && IsHittingPlate(touch))
            {
                if (_plateObject == null)
                {
                    PlayEffect(SceneAudioHub.topFloorAudioHub.plate_touchPressEffect, Utils.ComputeNotePitch(notePitch));   
                }
                
                _touches.Add(touch);
                OnTouchStart(touch);
            }
            else if (touch.State == STTouchState.Hold && _touches.Contains(touch))
            {
                OnTouchUpdate(touch);
            }
            else if (touch.State == STTouchState.Release && _touches.Contains(touch))
            {
                if (_plateObject == null)
                {
                    PlayEffect(SceneAudioHub.topFloorAudioHub.plate_touchReleaseEffect, Utils.ComputeNotePitch(notePitch));   
                }
                
                _touches.Remove(touch);
                OnTouchEnd(touch);
            }
        }
    }

    private void OnTouchStart(STTouch touch)
    {
        if (_dropTime < 0f)
        {
            Vector3 position = touch.ScreenPositionOnPlane(_platePlane);
        }

        _dropTime = -1f;
    }

    private void OnTouchUpdate(STTouch touch)
    {
    }

    /// <summary>
    /// A tap starts a hover pulse that Tick ramps up and then clears.
    /// </summary>
    private void OnTouchEnd(STTouch touch)
    {
        if (touch.Tapped)
        {
            _animateHover = true;
        }
    }

    private bool IsHittingPlate(STTouch touch)
    {
        Vector3 position = touch.ScreenPositionOnPlane(_platePlane);
        return IsHittingPlate(position, TOUCH_DISTANCE);
    }

    /// <summary>
    /// Hits when the point lies within distance of the collider's closest point; a point inside the
    /// collider is its own closest point, which the equality test accepts even at distance 0.
    /// </summary>
    private bool IsHittingPlate(Vector3 position, float distance)
    {
        Vector3 cp = touchCollider.ClosestPoint(position);
        if (Vector3.Distance(position, cp) < distance || position == cp)
        {
            return true;
        }
        return false;
    }

    public void DropOnPlate(Vector3 dropPosition, float magnitude = 1f, bool forceAnimation = false)
    {
        
    }

    /// <summary>
    /// Restarts the intro halo and lets the ring color ramp back down.
    /// </summary>
    public void PlateLanding()
    {
        _introHaloAnimTime = 0f;

        _ringInAir = false;
    }

    public void PlateLifting(bool skippAnimation = false)
    {
        _ringInAir = true;

        // Jumps the ring to its fully lifted color instead of ramping.
        if (skippAnimation)
        {
            _ringColorTime = 1f;
        }
    }
}
