/*
 * Animates a glass that can be dragged across a table. Each Tick plays a flip-upright animation,
 * follows the active touch with a damped spring or settles back to the table after release, leans
 * the glass in its direction of travel, and can overlay an appear animation. OnTouchStart stores
 * the touch and a grab offset, and DropGlass clears the touch and restarts the release timer that
 * Tick reads. Setup has to run before Tick because it sets the manager, the table plane and the
 * flip duration. Filling and consumption are handed off to the liquid and drinking-sequence
 * subcomponents.
 */
using System;
using UnityEngine;

[Serializable]
public class TopFloorGlass : MasterBehaviour, ITopFloorPlateObject
{
    #region PROPS

    [Header("References")]
    public Collider touchCollider;

    private TopFloorGlassManager _glassManager;

    [Header("Components")]
    public TopFloorGlassLiquid liquid;

    public TopFloorGlassSections sections;

    [Header("Consumption")]
    public TopFloorGlassDrinkingSequence drinkingSequence;

    public float eatingParticlesScaleFactor;

    [Header("Movement")]
    public AnimationCurve pickUpCurve;

    public AnimationCurve releaseCurve;
    /// <summary>
    /// Seconds after release at which the glass counts as landing. Tick plays the landing sound and
    /// calls HitGround on the single frame when _releaseTime crosses this value.
    /// </summary>
    public float releaseHitGroundTime = 0.1202273f;

    /// <summary>
    /// A negative value means no appear animation is running. Appear sets it to 0, and Tick sets it
    /// back to -1 once it passes _appearDuration.
    /// </summary>
    private float _appearTime = -1f;

    [Header("Appear")]
    public AnimationCurve appearRotationCurve;

    public AnimationCurve appearHeightCurve;
    public AnimationCurve appearPositionCurve;
    public AnimationCurve appearScaleCurve;
    public AnimationCurve appearUnfoldCurve;

    private float _appearStartTime;
    private float _appearDuration;
    private Vector3 _appearStartPosition;
    private Vector3 _appearEndPosition;
    private Vector3 _appearDirectionRotation;
    private Quaternion _appearEndRotation;
    private Vector3 _appearStartScale;
    private Vector3 _appearEndScale;

    [Header("UpsideDown")]
    public AnimationCurve upsideDownRotationCurve;

    public AnimationCurve upsideDownOffsetCurve;
    /// <summary>
    /// Equals 1 when fully upside down (animation time 0) and 0 when fully upright (animation time
    /// at full duration).
    /// </summary>
    private float _upsideDownWeight;

    /// <summary>
    /// Spring constants. toTarget pulls the velocity toward the touch target and damping bleeds it
    /// off; the private pair does the same for the lean vector _up.
    /// </summary>
    public float toTarget = 200f;
    public float damping = 20f;
    private float _upToTarget = 100f;
    private float _upDamping = 10f;

    [Header("Sound Fx")]
    public int notePitch;

    [NonSerialized] public float radius;
    private Vector3 _velocity;

    private STTouch _touch;

    private Vector3 _startingOffset;

    private Plane _tablePlane;
    private Vector3 _tableMiddle;

    private Vector3 _prevPosition;
    private Vector3 _pickUpPosition;
    private Vector3 _releasePosition;
    private float _releaseTime;

    private Vector3 _up;
    private Vector3 _upVelocity;

    private Vector3 _originalScale;

    /// <summary>
    /// Starts true. It becomes false on the first touch or on FillCompletely, and Reset sets it
    /// true again.
    /// </summary>
    private bool _isUpsideDown = true;
    private float _upsideDownAnimationTime;
    private float _upsideDownAnimationDuration;

    private float _glassHeight;

    private ShadowManager.Shadow _shadow;
    private float _lastFillTime;

    [NonSerialized]
    public ParticleSystem liquidParticles;

    /// <summary>
    /// Set when the glass is pressed while already upright. It suppresses the landing sound and
    /// lets DropGlass play the release sound.
    /// </summary>
    private bool _hasDoneTouchPress;
    private float _lastTouchPressTime;

    #endregion PROPS

    #region MASTER METHODS

    public override void Init()
    {
        // The liquid subcomponent is only initialised when it has a transform to drive.
        if (liquid.liquidTransform != null) InitSubComponent(ref liquid);

        InitSubComponent(ref sections);
        InitSubComponent(ref drinkingSequence);
    }

    public override void Setup()
    {
        TopFloor tf = Game.Instance.topFloor;

        _glassManager = tf.glassManager;

        _tableMiddle = tf.tableTransform.position;
        _tablePlane = new Plane(tf.tableTransform.up, _tableMiddle);

        _originalScale = trans.localScale;
        _up = Vector3.up;

        _releasePosition = trans.position;

        _upsideDownAnimationDuration = upsideDownOffsetCurve.Duration();

        // A glass with no sections starts fully upright, with the flip animation already at its
        // end.
        if (sections.sections.Length == 0)
        {
            //if it has no sections, it's always clean up
            _upsideDownAnimationTime = _upsideDownAnimationDuration;
            _isUpsideDown = false;
        }

        // The particles are spawned inactive; the liquid's ParticlesTick enables them once the
        // glass is more than half full.
        liquidParticles = Instantiate(tf.particlesHub.teaMachineParticles.teaGlassParticlesPrefab, liquid.liquidTransform.position, Quaternion.identity);
        liquidParticles.gameObject.SetActive(false);

        _appearDuration = appearPositionCurve.Duration();
    }

    public override void Tick()
    {
        liquid.ParticlesTick();

        // Advances the flip animation at one unit per second, toward 0 while upside down and
        // toward the full duration once upright.
        _upsideDownAnimationTime = Mathf.MoveTowards(_upsideDownAnimationTime, _isUpsideDown ? 0f : _upsideDownAnimationDuration, Time.deltaTime);

        // Example: with a duration of 0.5 and a time of 0.25, the weight is 0.5.
        _upsideDownWeight = 1f - _upsideDownAnimationTime / _upsideDownAnimationDuration;

        // The offset is scaled by _glassHeight, which stays 0 until SetGlassInfo runs.
        Vector3 verticalOffset = Vector3.up * (upsideDownOffsetCurve.Evaluate(_upsideDownAnimationTime) * _glassHeight);
        Quaternion upsideDownRotation = Quaternion.AngleAxis(upsideDownRotationCurve.Evaluate(_upsideDownAnimationTime), Vector3.right);

        Vector3 currentPosition = trans.position;
        Vector3 newPosition = currentPosition;

        bool hasJustHit = false;
        if (_touch != null)
        {
            newPosition = TouchToPosition(_touch);
            newPosition = _glassManager.ClampGlassPosition(newPosition, this);

            Vector3 delta = newPosition - currentPosition;

            // Damping removes up to the whole velocity in a frame, then the spring adds the
            // distance to the target times toTarget. Each step is clamped to 20 units.
            _velocity -= _velocity * Mathf.Min(1f, Time.deltaTime * damping);
            _velocity += delta * (toTarget * Time.deltaTime);

            newPosition = currentPosition + Vector3.ClampMagnitude(_velocity * Time.deltaTime, 20f);
            // Height follows pickUpCurve over the time since the touch began, but never drops
            // below the height at pickup.
            newPosition.y = Mathf.Max(_pickUpPosition.y, pickUpCurve.Evaluate(Time.time - _touch.StartTime));
        }
        else
        {
            // After release only the horizontal drift remains, and it decays toward zero.
            _velocity.y = 0f;

            newPosition += Vector3.ClampMagnitude(_velocity * Time.deltaTime, 20f);
            _velocity = Vector3.Lerp(_velocity, Vector3.zero, Time.deltaTime * 10f);

            float prevReleaseTime = _releaseTime;
            _releaseTime += Time.deltaTime;

            Vector3 hitPosition = currentPosition;
            newPosition.y = _tableMiddle.y;

            hitPosition.y = newPosition.y;
            // The landing height blends from table level toward the manager's glass height as the
            // glass turns upright (1 - weight).
            hitPosition.y = Mathf.Lerp(newPosition.y, _glassManager.GetGlassHeight(newPosition, this), 1f - _upsideDownWeight);

            // releaseCurve moves the glass from the release height (curve value 1) down to the
            // landing height (curve value 0). Max stops the start from being below the landing
            // height, and the unclamped lerp allows overshoot.
            newPosition.y = Mathf.LerpUnclamped(hitPosition.y, Mathf.Max(_releasePosition.y, hitPosition.y), releaseCurve.Evaluate(_releaseTime));

            // True only on the crossing frame. Example: with a threshold of 0.12, going from 0.11
            // to 0.127 gives true, and the next frame gives false.
            hasJustHit = prevReleaseTime < releaseHitGroundTime && _releaseTime >= releaseHitGroundTime;

            if (hasJustHit && !_hasDoneTouchPress)
            {
                float pan = AudioManager.GetPan(this.transform.position, Game.Instance.mainCamera);
                AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.pouring_glassesHitEffect, pan, -1f, -1f);
            }
        }

        // Clamps again so that both branches respect the manager's bounds, then adds the flip
        // lift.
        newPosition = _glassManager.ClampGlassPosition(newPosition, this) + verticalOffset;

        trans.position = newPosition;

        if (hasJustHit)
        {
            _glassManager.HitGround(this, newPosition);
        }

        // Lean spring: _up chases this frame's movement minus itself, so the horizontal motion
        // tips the glass toward its direction of travel.
        Vector3 positionDelta = newPosition - _prevPosition;

        _upVelocity -= _upVelocity * Mathf.Min(1f, Time.deltaTime * _upDamping);
        _upVelocity += (positionDelta - _up) * (Time.deltaTime * _upToTarget);
        _upVelocity = Vector3.ClampMagnitude(_upVelocity, 20f);
        _up += Vector3.ClampMagnitude(_upVelocity * Time.deltaTime, 20f);

        //if is closer to table, make it go straight up
        float weight = 1f - Mathf.Clamp01((newPosition.y - _tableMiddle.y) / 0.02f);

        _up = Vector3.Lerp(_up, Vector3.up, weight);
        // Fixing y at 1 makes the x and z components act as lean amounts relative to a unit
        // vertical.
        _up.y = 1f;

        trans.up = Vector3.Lerp(_up, upsideDownRotation * Vector3.up, _upsideDownWeight);

        _prevPosition = newPosition;

        // The appear animation overrides the position, rotation and scale set above. Each curve
        // value of 0 gives the end pose and 1 gives the start pose.
        if (_appearTime >= 0f)
        {
            _appearTime = Time.time - _appearStartTime;
            Vector3 appearPosition = Vector3.LerpUnclamped(_appearEndPosition, _appearStartPosition, appearPositionCurve.Evaluate(_appearTime));
            appearPosition.y = Mathf.LerpUnclamped(_appearEndPosition.y, _appearStartPosition.y, appearHeightCurve.Evaluate(_appearTime));

            // The flip offset is faded in between 0.4 and 0.45 seconds of elapsed time, because
            // Mathf.Lerp clamps its weight.
            trans.position = appearPosition + trans.up * (-verticalOffset.y * Mathf.Lerp(0f, 1f, (_appearTime - 0.4f) / 0.05f));

            Quaternion appearRotationOffset = Quaternion.AngleAxis(appearRotationCurve.Evaluate(_appearTime), _appearDirectionRotation);
            Quaternion appearEndRotation = appearRotationOffset * _appearEndRotation;


            trans.rotation = upsideDownRotation * appearEndRotation;

            Vector3 appearScale = Vector3.LerpUnclamped(_appearEndScale, _appearStartScale, appearScaleCurve.Evaluate(_appearTime));

            trans.localScale = appearScale;

            if (_appearTime > _appearDuration)
            {
                // Ends once the elapsed time passes the position curve's duration, which Setup
                // stores.
                _appearTime = -1f;
            }
        }

        if (drinkingSequence.IsEating())
        {
            // Drains one fill on every frame that eating is reported.
            liquid.Eat();
        }
        else if (drinkingSequence.IsDisappearing())
        {
            if (_shadow != null)
            {
                // The shadow is removed once the graphics pivot has shrunk below 0.1 in y.
                if (drinkingSequence.graphicsPivot.lossyScale.y < 0.1f)
                {
                    _shadow.DestroyWithAnimation();
                    _shadow = null;
                }
            }
        }
    }

    /// <summary>
    /// A zero targetPosition means a random spot is chosen: 4 to 4.5 units from the table middle,
    /// 30 to 85 degrees to either side of +z, with x clamped to ±3. Example: 30° and 4 units gives
    /// an offset of (2, 0, 3.46).
    /// </summary>
    public void Appear(Vector3 targetPosition = new Vector3())
    {
        _appearTime = 0f;

        _appearStartTime = Time.time;
        _appearStartPosition = Game.Instance.topFloor.teaMachine.head.eyeGroupPivot.position;

        _appearEndPosition = targetPosition;

        if (_appearEndPosition.sqrMagnitude == 0f)
        {
            float dist = UnityEngine.Random.Range(4f, 4.5f);
            float angle = UnityEngine.Random.Range(30f, 85f) * Utils.RandomSign() * Mathf.Deg2Rad;
            _appearEndPosition = _tableMiddle + new Vector3(Mathf.Sin(angle) * dist, 0f, Mathf.Cos(angle) * dist);
            _appearEndPosition.x = Mathf.Clamp(_appearEndPosition.x, -3f, 3f);
        }

        _appearEndRotation = Quaternion.identity;

        // The glass starts flattened in y and unfolds to its original scale.
        _appearStartScale = Vector3.Scale(_originalScale, new Vector3(1f, 0f, 1f));
        _appearEndScale = _originalScale;

        _appearDirectionRotation = (_appearEndPosition - _appearStartPosition).normalized;
        // Mapping (x, z) to (z, -x) gives a horizontal axis perpendicular to the path, so the
        // glass tips along its direction of travel.
        _appearDirectionRotation = new Vector3(_appearDirectionRotation.z, 0f, -_appearDirectionRotation.x);

        if (_shadow == null)
        {
            // The shadow is slightly wider than the collider and locked to table height.
            float diameter = radius * 2.1f;
            _shadow = ShadowManager.DoShadowFor(drinkingSequence.graphicsPivot.gameObject, new Vector3(diameter, .25f, diameter), .01f, ShadowShapeEnum.None);
            _shadow.LockShadowPlane(Game.Instance.topFloor.tableTransform.position.y, true);
        }

        // Ticks immediately so that the start pose is applied without waiting a frame.
        Tick();
    }

    #endregion MASTER METHODS

    #region TOUCH

    /// <summary>
    /// Tests the ray against the collider's axis-aligned bounds. On a hit, the drag plane keeps its
    /// normal but moves through the hit point, so dragging continues at the grabbed height.
    /// </summary>
    protected bool IsInterestedInTouch(STTouch touch)
    {
        Ray ray = touch.ToRay();

        float rayDist;
        if (touchCollider.bounds.IntersectRay(ray, out rayDist))
        {
            _tablePlane = new Plane(_tablePlane.normal, ray.GetPoint(rayDist));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns Vector3.zero when the ray misses the plane.
    /// </summary>
    public Vector3 TouchToPosition(STTouch touch)
    {
        Ray ray = touch.ToRay();

        float collisionDist;
        if (_tablePlane.Raycast(ray, out collisionDist))
        {
            Vector3 touchCollision = ray.GetPoint(collisionDist);
            return touchCollision + _startingOffset;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Plays the flip sound if the glass is upside down; otherwise plays the press sound, throttled
    /// to one every 0.2 seconds.
    /// </summary>
    public void OnTouchStart(STTouch touch, Vector3 touchCollision = new Vector3())
    {
        _pickUpPosition = trans.position;

        if (_isUpsideDown)
        {
            PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.pouring_glassesFlipEffect);
        }
        else
        {
            _hasDoneTouchPress = true;

            if (Time.time - _lastTouchPressTime > .2f)
            {
                _lastTouchPressTime = Time.time;
                PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.pouring_glassesTouchPressEffect);
            }
        }

        _isUpsideDown = false;

        _touch = touch;
        _touch.Used = true;

        // When touchCollision is omitted, the plane passes through the origin.
        _tablePlane = new Plane(_tablePlane.normal, touchCollision);

        // Zeroing the offset first makes TouchToPosition return the raw hit. The offset then runs
        // from that hit to the glass at table height, with x zeroed so the glass tracks the finger
        // exactly in x.
        _startingOffset *= 0f;
        Vector3 touchPos = TouchToPosition(touch);
        Vector3 glassPos = trans.position;

        glassPos.y = _tableMiddle.y;

        _startingOffset = glassPos - touchPos;
        _startingOffset.x = 0;
    }

    private void PlayEffect(SAEffect effect)
    {
        float pan = AudioManager.GetPan(transform.position, Game.Instance.mainCamera);
        float pitch = Utils.ComputeNotePitch(notePitch);
        AudioManager.PlayEffect(effect, pan, -1f, pitch);
    }

    /// <summary>
    /// Drops the glass once its own touch reaches the Release state.
    /// </summary>
    public void OnTouch(System.Collections.Generic.List<STTouch> touches)
    {
        if (_touch != null && _touch.State == STTouchState.Release)
        {
            DropGlass();
        }
    }

    public void DropGlass()
    {
        if (_touch != null)
        {
            if (_hasDoneTouchPress)
            {
                _hasDoneTouchPress = false;

                // The release sound needs a press on an upright glass and a hold longer than 0.1
                // seconds.
                if (Time.time - _touch.StartTime > .1f)
                    PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.pouring_glassesTouchReleaseEffect);
            }

            _touch = null;

            _releaseTime = 0f;
            // Restarts the landing curve that Tick plays from this position.
            _releasePosition = trans.position;
        }
    }

    #endregion TOUCH

    /// <summary>
    /// Optionally swaps the first section's mesh. It then refits the box collider to the renderer's
    /// world bounds, converted into the collider's local space, and derives radius, height and
    /// particle scale from them. touchCollider must be a BoxCollider.
    /// </summary>
    public void SetGlassInfo(TopFloorGlassManager.GlassInfo glassInfo)
    {
        liquid.maxFills = glassInfo.fillsNeeded;

        if (glassInfo.glassMesh != null)
        {
            Transform pivot = sections.sections[0].pivot;
            MeshFilter mesh = pivot.GetComponentInChildren<MeshFilter>();

            mesh.sharedMesh = glassInfo.glassMesh;
            liquid.SetTopLocationAndScale(glassInfo.liquidLocalPos, glassInfo.liquidScale);
        }

        Renderer ren = sections.sections[0].pivot.GetComponentInChildren<Renderer>();

        Bounds bounds = ren.bounds;

        BoxCollider boxCollider = touchCollider as BoxCollider;

        boxCollider.center = boxCollider.transform.InverseTransformPoint(bounds.center);
        boxCollider.size = boxCollider.transform.InverseTransformVector(bounds.size);

        radius = touchCollider.bounds.extents.x;

        // Example: bounds 1 unit tall give a _glassHeight of 1.1, which scales the flip lift in
        // Tick.
        _glassHeight = bounds.size.y * 1.1f;

        eatingParticlesScaleFactor = radius * 3f;

        notePitch = glassInfo.notePitch;
    }

    public void SetTargetPosition(Vector3 targetPosition)
    {
        trans.position = targetPosition;

        // Placing the glass directly cancels any running appear animation.
        if (_appearTime >= 0f)
        {
            _appearTime = -1f;
        }
    }

    public void Fill(Color32 color)
    {
        // Fills only when nearly upright.
        if (_upsideDownWeight < .1f)
        {
            liquid.Fill(color);

            ParticleSystem fillParticles = Game.Instance.topFloor.particlesHub.teaMachineParticles.waterFillParticles;
            // Particles are emitted 0.1 units above the last section's pivot, along the glass's
            // up.
            Vector3 position = sections.sections[sections.sections.Length - 1].pivot.position + trans.up * .1f;

            fillParticles.transform.SetPositionAndRotation(position, trans.rotation);

            var mainModule = fillParticles.main;
            ParticleSystem.MinMaxGradient startColor = mainModule.startColor;
            startColor.color = color;
            mainModule.startColor = startColor;

            fillParticles.Emit(1);

            // The pour sound plays at most every 0.5 seconds, with its pitch rising from note -1
            // to note +1 as the level goes from 0 to 1.
            if (Time.time - _lastFillTime > .5f)
            {
                float pan = AudioManager.GetPan(transform.position, Game.Instance.mainCamera);
                float pitch = Mathf.Lerp(Utils.ComputeNotePitch(-1), Utils.ComputeNotePitch(1), liquid.normalizedLiquidLevel);
                AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.pouring_glassesLiquidFillEffect, pan, -1f, pitch);
                _lastFillTime = Time.time;
            }
        }
    }

    public void FillCompletely()
    {
        if (_isUpsideDown)
        {
            _isUpsideDown = false;
        }
        liquid.FillCompletely();
    }

    public bool IsFilled()
    {
        return liquid.IsFilled();
    }

    public bool IsUpsideDown()
    {
        // A glass partway through the flip counts as not upside down.
        return _upsideDownWeight > .99f;
    }

    //PLATE OBJECT INTERFACE
    public bool IsItemReady()
    {
        return IsFilled();
    }

    public float GetTopY()
    {
        return touchCollider.bounds.max.y;
    }

    public void StartConsuming(Transform eatingPivot, bool autoConsume)
    {
        drinkingSequence.StartConsumptionRitual(eatingPivot, autoConsume);
    }

    public void StopConsuming()
    {
        drinkingSequence.StopConsumptionRitual();
    }

    public bool IsTouched()
    {
        // _releaseTime is only reset by DropGlass, so this is true only while the glass is held
        // and its previous landing curve had already finished.
        return _touch != null && _releaseTime >= releaseCurve.Duration();
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public float GetEatingParticlesScale()
    {
        return eatingParticlesScaleFactor;
    }

    public Transform GetAnimatedTransform()
    {
        return drinkingSequence.graphicsPivot;
    }

    public Transform GetEyesPivotTransform()
    {
        return drinkingSequence.eyesPivot;
    }

    public TopFloorPlateObjectType GetPlateObjectType()
    {
        return TopFloorPlateObjectType.Glass;
    }

    /// <summary>
    /// Returns the glass to the upside-down start of the flip, empties the liquid and resets the
    /// drinking sequence.
    /// </summary>
    public void Reset()
    {
        _appearTime = 0f;
        _upsideDownAnimationTime = 0f;
        _isUpsideDown = true;

        liquid.Empty();

        liquidParticles.Stop();

        drinkingSequence.Reset();
    }
}
