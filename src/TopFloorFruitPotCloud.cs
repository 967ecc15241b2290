/*
 * Runs a touch-driven rain cloud. It plays a scale and offset appear animation, follows the
 * dragging finger with damped velocity and builds a shake factor from back-and-forth drag motion.
 * A smoothed copy of that factor sets the cloud tint, the rain particle width, the emission rate
 * and a looping rain sound. Init must run before Setup and Tick, because Tick writes to the
 * material Init caches and RainParticlesTick uses the particle lists Setup builds. SpawnAt
 * restarts the cycle, and CloudBlob sub-components ease outward from the cloud's centre during the
 * appear curve.
 */
using System;
using UnityEngine;

[Serializable]
public class TopFloorFruitPotCloud : TopFloorFruitPotObject
{
    /// <summary>
    /// Lifecycle: SpawnAt sets Appear; the offset curve ending or a touch moves to Interacted;
    /// Disappear sets Disappearing; rising above y 8 sets Dead.
    /// </summary>
    private enum State
    {
        None = 0,
        Appear = 1,
        Interacted = 2,
        Disappearing = 3,
        Dead = 4
    }

    [Serializable]
    public class CloudBlob : SubComponent
    {
        [NonSerialized]
        public TopFloorFruitPotCloud cloud;
        public Transform transform;
        public Transform parent;
        private Vector3 _originalLocalPosition;
        private Vector3 _originalLocalScale;
        private Vector3 _pos;
        private float _appearAnimationTime;
        private float _appearScaleAnimationTime;
        private float _appearScaleSpeed;
        private float _appearScaleTimer;

        public float speed = 20.0f;
        public float maxDistance = 0.1f;

        public override void Init()
        {
            // Kept in parent space so the rest position can be rebuilt wherever the parent has
            // moved or scaled to.
            _originalLocalPosition = parent.InverseTransformPoint(transform.position);
            _originalLocalScale    = transform.localScale;
            // Using the cloud's own material instance lets the shake colour set in the cloud's
            // Tick tint every blob too.
            transform.GetComponentInChildren<Renderer>().material = cloud._cloudMaterial;
            _pos = trans.position;

            this.ResetSpawnValues();
        }

        public void Spawn()
        {
            Vector3 blobSpawnPosition = parent.TransformPoint(_originalLocalPosition);

            _pos = blobSpawnPosition;
            transform.position = blobSpawnPosition;

            this.ResetSpawnValues();
        }

        /// <summary>
        /// Randomised per blob, so the blobs start their scale animation after different delays and
        /// run at different rates.
        /// </summary>
        private void ResetSpawnValues()
        {
            _appearAnimationTime = 0.0f;
            _appearScaleAnimationTime = 0.0f;
            _appearScaleSpeed = UnityEngine.Random.Range(0.5f, 0.7f);
            _appearScaleTimer = UnityEngine.Random.Range(0.05f, 0.1f);
        }

        public override void Tick()
        {
            _appearAnimationTime += Time.deltaTime;

            // The curve value scales the rest offset: 0 puts the target on the parent's origin, 1
            // on the rest position.
            float lerp = cloud.appearBlobLerpCurve.Evaluate(_appearAnimationTime);
            Vector3 localPosition = _originalLocalPosition * lerp;
            Vector3 targetPosition = parent.TransformPoint(localPosition);
            // Moves a fraction of the gap each frame; with speed 20 and a 0.02 s frame the blob
            // covers 40% of the remaining distance.
            _pos = Vector3.Lerp(_pos, targetPosition, Time.deltaTime * speed);

            // Limits each axis to within maxDistance of the target: a gap of +0.3 gives sign 1 and
            // min(0.3, 0.1), so x ends 0.1 past the target; a gap of -0.3 ends 0.1 short of it.
            float diff = _pos.x - targetPosition.x;
            float sign = Mathf.Sign(diff);
            _pos.x = sign * Mathf.Min(sign * diff, maxDistance) + targetPosition.x;

            diff = _pos.y - targetPosition.y;
            sign = Mathf.Sign(diff);
            _pos.y = sign * Mathf.Min(sign * diff, maxDistance) + targetPosition.y;

            diff = _pos.z - targetPosition.z;
            sign = Mathf.Sign(diff);
            _pos.z = sign * Mathf.Min(sign * diff, maxDistance) + targetPosition.z;

            transform.position = _pos;

            // The scale time only starts counting once the random 0.05 to 0.1 s delay has run out.
            if (_appearScaleTimer > 0.0f)
            {
                _appearScaleTimer -= Time.deltaTime;
            }
            else
            {
                _appearScaleAnimationTime += Time.deltaTime * _appearScaleSpeed;
            }
        }
    }

    [Header("References")]
    public Transform                     rainParticlesPivot;
    public Transform                     graphicsPivot;
    public CloudBlob[]                   blobs;

    [Header("Appear animation")]
    public Vector2AnimationCurve         appearScaleCurve;
    public AnimationCurve                appearOffsetCurve;
    public Vector2AnimationCurve         lifeTimeToScaleCurve;
    public AnimationCurve                appearBlobLerpCurve;
    private float                        _appearScaleAnimationDuration;
    private float                        _appearOffsetAnimationDuration;
    private float                        _appearTime;
    private float                        _lifeTime;

    [Header("Idle animation")]
    public Vector3AnimationCurve         idleOffsetCurve;
    private float                        _idleWeight;
    private Vector3                      _graphicsOriginalLocalPosition;

    [Header("Movement")]
    public float                         toTarget = 100.0f;
    public float                         dampingFactor = 20.0f;
    public float                         maxSpeed = 20.0f;

    [Header("Release movement")]
    public float                         releaseUpSpeedTarget = 2.0f;
    public float                         releaseUpSpeed = 1.0f;
    public float                         releaseDampSpeed = 2.5f;

    [Header("Rain")]
    public Gradient                      shakeFactorToCloudColorGradient;
    public AnimationCurve                shakeFactorToRainStrengthCurve;
    public AnimationCurve                rainFactorToUpSpeedCurve;
    private State                        _state = State.Dead;
    private float                        _shakeFactor;
    private float                        _shakeFactorLerped;
    private RainParticleSystem[]         _rainParticles;
    private Vector3                      _rainParticlesDisappearVelocity;
    private Vector3                      _rainParticlesOriginalScale;
    private Vector3                      _rainParticlesScale;
    private Material                     _rainParticlesMaterial;
    private bool                         _isFadingOutRainParticles;
    private GradientAlphaKey[]           _rainAlphaKeys;
    private Gradient                     _rainGradient;
    private ParticleSystem.TrailModule   _rainParticleTrails;
    private bool                         _hasRainDisappearedCompletely;
    private float                        _keepShakeFactorTimer;
    private float                        _rainStrength;

    private Vector3                      _velocity;
    private float                        _releaseUpVelocity = 0.0f;

    private Vector3                      _touchVelocity;
    private Vector3                      _prevTouchVelocity;
    private Vector3                      _prevTouchPosition;

    private Vector3                      _appearStartPosition;
    private Vector3                      _appearDirection;
    private Vector3                      _originalLocalScale;

    private float                        _appearScaleAnimationTime = -1.0f;

    private Transform                    _rainParticlesTransform;
    private Material                     _cloudMaterial;
    private SASource                     _cloudRainLoopSource;

    /// <summary>
    /// Cached per child system so emission can be scaled from its starting rate; systems with
    /// trails are marked to keep their rate.
    /// </summary>
    private class RainParticleSystem
    {
        public ParticleSystem               particleSystem;
        public ParticleSystem.EmissionModule emission;
        public float                        initialRate;
        public bool                         changeRate;
    }

    /// <summary>
    /// Only in play mode: each blob needs its back-reference before InitSubComponent, since blob
    /// Init reads _cloudMaterial.
    /// </summary>
    public override void Init()
    {
        if (Application.isPlaying)
        {
            _cloudMaterial = this.GetComponentInChildren<Renderer>().material;

            for (int i = 0; i < blobs.Length; i++)
            {
                blobs[i].cloud = this;
                this.InitSubComponent(ref blobs[i]);
            }

            // Zero scale keeps the cloud hidden until SpawnAt runs the appear scale curve.
            trans.localScale = Vector3.zero;
        }
    }

    public override void Setup()
    {
        // Rain starts with zero x width; RainParticlesTick widens it as the shake grows.
        _rainParticlesTransform        = RootBehaviour<Game>.Instance.topFloor.particlesHub.fruitPotParticles.rainParticles;
        _rainParticlesOriginalScale    = _rainParticlesTransform.localScale;
        _rainParticlesScale            = _rainParticlesOriginalScale;
        _rainParticlesScale.x          = 0.0f;
        _graphicsOriginalLocalPosition = graphicsPivot.localPosition;

        ParticleSystem[] particleSystems = _rainParticlesTransform.GetComponentsInChildren<ParticleSystem>(true);
        _rainParticles = new RainParticleSystem[particleSystems.Length];
        for (int i = 0; i < _rainParticles.Length; i++)
        {
            ParticleSystem particleSystem = particleSystems[i];
            ParticleSystem.EmissionModule emission = particleSystem.emission;
            // Only systems without trails get their emission rate driven by rain strength.
            _rainParticles[i] = new RainParticleSystem()
            {
                particleSystem      = particleSystem,
                emission            = emission,
                initialRate         = emission.rateOverTimeMultiplier,
                changeRate          = !particleSystem.trails.enabled,
            };
        }

        // Index 0 is the master system, so the rain hub needs at least one particle system and its
        // trail gradient at least two alpha keys, indices 0 and 1 being used by the fade-out.
        ParticleSystem rainMasterParticleSystem = _rainParticles[0].particleSystem;
        _rainParticleTrails = rainMasterParticleSystem.trails;

        _rainGradient       = _rainParticleTrails.colorOverTrail.gradient;
        _rainAlphaKeys      = _rainGradient.alphaKeys;
    }

    /// <summary>
    /// Caches the curve durations that Tick compares the running timers against to end each
    /// animation.
    /// </summary>
    public void SetScale()
    {
        _originalLocalScale             = Vector3.one;
        _appearScaleAnimationDuration   = this.appearScaleCurve.Duration();
        _appearOffsetAnimationDuration  = this.appearOffsetCurve.Duration();
    }

    public override void Tick()
    {
        // A Dead cloud skips movement but still updates its colour and rain particles below.
        if (_state != State.Dead)
        {
            _appearTime += Time.deltaTime;

            Vector3 scale = _originalLocalScale;
            // -1 marks the scale animation as finished; life time only advances after that.
            if (_appearScaleAnimationTime >= 0.0f)
            {
                _appearScaleAnimationTime += Time.deltaTime;

                Vector2 scaleFactor = this.appearScaleCurve.Evaluate(_appearScaleAnimationTime);
                scale.x *= scaleFactor.x;
                scale.y *= scaleFactor.y;
                // Depth uses the x factor, so the cloud scales evenly in width and depth.
                scale.z *= scaleFactor.x;

                if (_appearScaleAnimationTime > _appearScaleAnimationDuration)
                {
                    _appearScaleAnimationTime = -1.0f;
                }
            }
            else
            {
                _lifeTime += Time.deltaTime;
            }

            Utils.Add2D(ref scale, this.lifeTimeToScaleCurve.Evaluate(_lifeTime));

            trans.localScale = scale;
            if (_shadow != null)
            {
                _shadow.SetShadowScaleFactor(scale.x);
            }

            Vector3 returnPosition = trans.position;
            if (_state == State.Appear)
            {
                Vector3 prevPosition = returnPosition;

                // Positions along the spawn direction by the offset curve, ignoring touches and
                // velocity.
                returnPosition = _appearStartPosition + _appearDirection * this.appearOffsetCurve.Evaluate(_appearTime);

                // When the offset curve ends the cloud becomes touch-driven even without a touch.
                if (_appearTime >= _appearOffsetAnimationDuration)
                {
                    _state = State.Interacted;
                }
                else
                {
                    // Velocity is taken from the appear motion so the cloud keeps its momentum
                    // when it switches to Interacted.
                    _velocity = (returnPosition - prevPosition) / Time.deltaTime;
                }
            }
            else
            {
                // Fades the idle bob in at 5 per second, reaching full weight in 0.2 s after
                // Appear ends.
                _idleWeight = Mathf.MoveTowards(_idleWeight, 1.0f, Time.deltaTime * 5.0f);
            }

            if (_state == State.Interacted || _state == State.Disappearing)
            {
                Vector3 touchedTransformPos  = trans.position;

                if (_touch != null)
                {
                    Vector3 touchPosition = _objectManager.TouchToPosition(_touch);
                    Vector3 currentTouchVelocity = (touchPosition - _prevTouchPosition) / Time.deltaTime;

                    float d = Vector3.Dot(_prevTouchVelocity, currentTouchVelocity);
                    // With && binding tighter than ||, a frame counts as a shake when the dot
                    // product of the last two drag velocities is negative (direction reversed),
                    // between 0.0001 and 0.5, or above 1000 in size.
                    if (d < 0.5f && ((d < 0.0f) || (Mathf.Abs(d) > 0.0001f)) || Mathf.Abs(d) > 1000.0f)
                    {
                        _shakeFactor += 10.0f * Time.deltaTime;
                        _keepShakeFactorTimer += 1.0f;
                    }

                    _prevTouchVelocity = currentTouchVelocity;
                    _prevTouchPosition = touchPosition;

                    Vector3 targetPosition = _objectManager.ClampPosition(touchPosition, _touch != null ? 1.0f : 0.0f);

                    Vector3 distFromTouchToTarget = targetPosition - touchedTransformPos;

                    Vector3 prevVelocity = _velocity;
                    // Damping removes min(1, dt × dampingFactor) of the velocity; with a 0.02 s
                    // frame and factor 20, 40% goes each frame.
                    _velocity -= _velocity * Mathf.Min(1.0f, Time.deltaTime * dampingFactor);

                    // Spring pull toward the clamped touch point, proportional to the distance.
                    _velocity += distFromTouchToTarget * (toTarget * Time.deltaTime);

                    _velocity = Vector3.ClampMagnitude(_velocity, maxSpeed);

                    // Holding the cloud cancels any upward drift built up after a release.
                    _releaseUpVelocity = 0.0f;
                }
                else
                {
                    // Released: the cloud coasts to a stop and rises at a rate set by how hard it
                    // is raining.
                    _velocity = Vector3.Lerp(_velocity, Vector3.zero, Time.deltaTime * releaseDampSpeed);

                    // Clamped at zero so a negative curve value cannot pull the drift down; with
                    // no rain the cloud does not rise.
                    float rainFactor = Mathf.Max(0.0f, rainFactorToUpSpeedCurve.Evaluate(shakeFactorToRainStrengthCurve.Evaluate(_shakeFactorLerped)));

                    _releaseUpVelocity = Mathf.MoveTowards(_releaseUpVelocity, releaseUpSpeedTarget, Time.deltaTime * (releaseUpSpeed * rainFactor));
                }

                // Caps the hold time at 4 s however many shake frames piled up.
                _keepShakeFactorTimer = Mathf.Min(_keepShakeFactorTimer, 4.0f);

                if (_keepShakeFactorTimer > 0.0f)
                {
                    _keepShakeFactorTimer -= Time.deltaTime;
                }
                else
                {
                    // After the hold runs out, shake drops 0.5 per second, so a full factor of 1
                    // fades out in 2 s.
                    _shakeFactor -= Time.deltaTime * 0.5f;
                }

                _shakeFactor = Mathf.Clamp01(_shakeFactor);
                if (_state != State.Disappearing)
                {
                    // While disappearing, the smoothed factor is driven toward zero further down
                    // instead.
                    _shakeFactorLerped = Mathf.Lerp(_shakeFactorLerped, _shakeFactor, Time.deltaTime * 5.0f);
                }

                returnPosition = _objectManager.ClampPosition(touchedTransformPos + _velocity * Time.deltaTime);
                // Recomputing velocity from the clamped move drops any speed pushing past the play
                // bounds.
                _velocity = (returnPosition - touchedTransformPos) / Time.deltaTime;

                // Added after the velocity update so the upward drift is not stored in _velocity.
                returnPosition.y += (_releaseUpVelocity * Time.deltaTime);
            }

            trans.position = returnPosition;

            // Above y 8 the cloud is off the play area and ends its life.
            if (returnPosition.y > 8.0f)
            {
                bool finish = true;
                if (_state == State.Disappearing)
                {
                    // A disappearing cloud waits until its rain fade-out has finished before it is
                    // switched off.
                    finish = !_isFadingOutRainParticles;
                }

                if (finish)
                {
                    if (_state == State.Disappearing)
                    {
                        this.gameObject.SetActive(false);

                        _rainParticlesTransform.gameObject.SetActive(false);
                    }

                    // Dead with shake reset; a cloud that drifted off while Interacted stays
                    // active but no longer moves.
                    _state = State.Dead;
                    _shakeFactor        = 0.0f;
                    _shakeFactorLerped  = 0.0f;
                }
            }

            // Using Time.time means the idle bob phase depends on the global clock, not on when
            // this cloud spawned.
            graphicsPivot.localPosition = _graphicsOriginalLocalPosition + _idleWeight * idleOffsetCurve.Evaluate(Time.time);

            float previousRainStrength = _rainStrength;
            _rainStrength = shakeFactorToRainStrengthCurve.Evaluate(_shakeFactorLerped);

            // The rain start sound plays once per rise from zero strength, not during
            // disappearing.
            if (previousRainStrength == 0.0f && _rainStrength > 0.0f && _state != State.Disappearing)
            {
                float rainPan = AudioManager.GetPan(this.transform.position, RootBehaviour<Game>.Instance.mainCamera);
                AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.planting_cloudRainStartEffect, rainPan);
            }

            if (_state == State.Disappearing)
            {
                // Lerp by dt fades the smoothed factor gradually, while rain strength is cut to
                // zero at once so emission stops.
                _shakeFactorLerped = Mathf.Lerp(_shakeFactorLerped, 0.0f, Time.deltaTime);
                _rainStrength = 0.0f;
            }
        }

        // Tint follows the smoothed shake factor every frame, including when Dead.
        _cloudMaterial.color = shakeFactorToCloudColorGradient.Evaluate(_shakeFactorLerped);

        this.RainParticlesTick();
    }

    private void RainParticlesTick()
    {
        Vector3 particlesPivotPosition = rainParticlesPivot.position;

        // Lerp clamps its t, so width is 0 up to a factor of 0.1 and full from 0.6; at 0.35, t is
        // 0.5 and the width is half.
        float scaleFactor = Mathf.Lerp(0.0f, _rainParticlesOriginalScale.x, (_shakeFactorLerped - 0.1f) / 0.5f);
        if (_state == State.Disappearing && _hasRainDisappearedCompletely)
        {
            scaleFactor = 0.0f;
        }

        if (_isFadingOutRainParticles)
        {
            ParticleSystem rainMasterParticlesSystem = _rainParticles[0].particleSystem;
            Color newColor = Color.white;
            newColor.a = 0.0f;

            // A cloud respawned while its old rain was still showing leaves that rain drifting
            // with the stored velocity at its current width.
            if (_state != State.Disappearing)
            {
                particlesPivotPosition  = _rainParticlesTransform.position;
                particlesPivotPosition += _rainParticlesDisappearVelocity * Time.deltaTime;
                scaleFactor             = _rainParticlesScale.x;
            }

            // Moves the first alpha key toward the second by 5 × dt of the gap each frame, fading
            // the trails.
            float alphaKeyTime = Mathf.Lerp(_rainAlphaKeys[0].time, _rainAlphaKeys[1].time, Time.deltaTime * 5.0f);
            // Once the keys meet, the master system is stopped and cleared, the width reset, and
            // the key time set back to 0 for the next rain.
            if (Mathf.Abs(alphaKeyTime - _rainAlphaKeys[1].time) < 0.01f)
            {
                _isFadingOutRainParticles = false;
                // Marks a full fade only for a disappearing cloud, which keeps its target width at
                // zero from then on.
                _hasRainDisappearedCompletely = (_state == State.Disappearing);

                rainMasterParticlesSystem.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);

                _rainParticlesScale.x = 0.0f;

                alphaKeyTime = 0.0f;
            }

            _rainAlphaKeys[0].time = alphaKeyTime;
            _rainGradient.alphaKeys = _rainAlphaKeys;
            _rainParticleTrails.colorOverTrail = _rainGradient;
        }

        // Rain is switched on once the target width passes 5% and is never switched off here.
        if (scaleFactor > 0.05f && !_rainParticlesTransform.gameObject.activeSelf)
        {
            _rainParticlesTransform.gameObject.SetActive(true);
        }

        _rainParticlesTransform.position = particlesPivotPosition;

        // Width eases slowly, about half of the gap per second.
        _rainParticlesScale.x = Mathf.Lerp(_rainParticlesScale.x, scaleFactor, Time.deltaTime * 0.5f);
        _rainParticlesTransform.localScale = _rainParticlesScale;

        if (_rainParticlesTransform.gameObject.activeSelf)
        {
            float pan = AudioManager.GetPan(this.transform.position, RootBehaviour<Game>.Instance.mainCamera);
            // Volume scales with the current width relative to full width, and the returned loop
            // source is stored so the next call can pass it back.
            float rainVolume = this.GetRainVolume() * (_rainParticlesScale.x / _rainParticlesOriginalScale.x);

            _cloudRainLoopSource = AudioManager.PlayLoop(SceneAudioHub.topFloorAudioHub.fruitPot.planting_cloudRainLoop,
                                                            _cloudRainLoopSource, pan, rainVolume, float.MinValue);
        }

        for (int i = 0; i < _rainParticles.Length; i++)
        {
            RainParticleSystem particleSys = _rainParticles[i];
            // Emission rate follows rain strength, so rate drops to zero while strength is zero.
            if (particleSys.changeRate)
            {
                particleSys.emission.rateOverTimeMultiplier = particleSys.initialRate * _rainStrength;
            }
        }
    }

    /// <summary>
    /// Full volume in the middle 80% of screen height, falling to 0.5 at the top or bottom edge; at
    /// 95% height, |0.45| × 2 = 0.9, t = 0.5, volume 0.75.
    /// </summary>
    private float GetRainVolume()
    {
        Vector3 screenPosition = RootBehaviour<Game>.Instance.mainCamera.WorldToScreenPoint(this.transform.position);
        return Mathf.Lerp(1.0f, 0.5f, (Mathf.Abs((screenPosition.y / Screen.height) - 0.5f) * 2.0f - 0.8f) / 0.2f);
    }

    /// <summary>
    /// The state is set first so the OnTouchEnd call below plays no release sound.
    /// </summary>
    public void Disappear()
    {
        _state = State.Disappearing;

        _isFadingOutRainParticles = true;
        _hasRainDisappearedCompletely = false;

        if (_touch != null)
        {
            this.OnTouchEnd(_touch);
            _touch = null;
        }
    }

    /// <summary>
    /// A single press jumps shake to full after clamping and holds it for 2 s; it also ends Appear
    /// early.
    /// </summary>
    protected override void OnTouchStart(STTouch touch)
    {
        if (_state != State.Disappearing)
        {
            _state = State.Interacted;
            _shakeFactor += 1.0f;
            _keepShakeFactorTimer += 2.0f;

            float pan = AudioManager.GetPan(this.transform.position, RootBehaviour<Game>.Instance.mainCamera);
            AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.planting_cloudTouchPressEffect, pan);
        }
    }
    protected override void OnTouchUpdate(STTouch touch) { }
    protected override void OnTouchEnd(STTouch touch)
    {
        // No release sound for a disappearing cloud, including the touch ended by Disappear.
        if (_state != State.Disappearing)
        {
            float pan = AudioManager.GetPan(this.transform.position, RootBehaviour<Game>.Instance.mainCamera);
            AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.planting_cloudTouchReleaseEffect, pan);
        }
    }

    public bool IsDead() => (_state == State.Dead);
    /// <summary>
    /// Only an Interacted cloud with strength above 0.1 counts as raining.
    /// </summary>
    public bool IsRaining() => (_state == State.Interacted && _rainStrength > 0.1f);
    /// <summary>
    /// True when the point is more than 0.5 below the rain pivot and within 0.6 of it on x; z is
    /// ignored.
    /// </summary>
    public bool IsRainingOver(Vector3 position)
    {
        Vector3 diff = position - rainParticlesPivot.position;

        float diffY = diff.y;
        diff.y = 0.0f;
        float diffXAbs = Mathf.Abs(diff.x);

        return diffY < -0.5f && diffXAbs < 0.6f;
    }

    public void SpawnAt(Vector3 position, Vector3 direction)
    {
        this.gameObject.SetActive(true);

        // On first spawn the transform and curve durations are cached here.
        bool isTransformNull = trans == null;
        if (isTransformNull)
        {
            trans = transform;
            this.SetScale();
        }

        _state = State.Appear;
        _appearDirection = direction;
        _appearStartPosition = position;
        _appearScaleAnimationTime = 0.0f;
        _appearTime = 0.0f;
        _lifeTime = 0.0f;

        // Rain still visible from the previous life fades out and drifts off, upward at no less
        // than 2.
        _isFadingOutRainParticles = !Mathf.Approximately(_rainParticlesScale.x, 0.0f);
        if (_isFadingOutRainParticles)
        {
            _rainParticlesDisappearVelocity = _velocity;
            _rainParticlesDisappearVelocity.y = Mathf.Max(_rainParticlesDisappearVelocity.y, 2.0f);
        }

        _velocity *= 0.0f;
        _releaseUpVelocity = 0.0f;

        _idleWeight = 0.0f;
        _shakeFactor = 0.0f;
        _shakeFactorLerped = 0.0f;
        // A negative hold timer lets shake start decaying at once.
        _keepShakeFactorTimer = -1.0f;
        _rainStrength = 0.0f;

        if (_shadow != null)
        {
            _shadow.ResetScale();
        }

        trans.position = _appearStartPosition + _appearDirection * this.appearOffsetCurve.Evaluate(0.0f);

        // Only respawns reset scale and blobs; on first spawn Init has already zeroed the scale.
        if (!isTransformNull)
        {
            trans.localScale = Vector3.zero;
            for (int i = 0; i < blobs.Length; i++)
            {
                blobs[i].Spawn();
            }
        }
    }
    /// <summary>
    /// Clears only the rain fade flags; motion and shake are reset by SpawnAt.
    /// </summary>
    public override void Reset()
    {
        _hasRainDisappearedCompletely   = false;
        _isFadingOutRainParticles       = false;
    }

    public override bool IsInterestedInTouch(STTouch touch, out float distanceToCollider)
    {
        distanceToCollider = float.MaxValue;
        // Disappearing or dead clouds refuse touches, reporting the largest possible distance.
        if (_state == State.Disappearing || _state == State.Dead) return false;

        return base.IsInterestedInTouch(touch, out distanceToCollider);
    }
}
