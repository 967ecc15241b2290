/*
 * Drives one pooled lab ingredient from its idle slot in a container, through dragging or an
 * automatic tap-throw, to falling, and then into the main flask, off it, or back to the pool.
 * SetState applies the rigidbody and collider settings for each state, and Tick runs the per-state
 * motion, the lazy shadow and the grow-in scale animation. Touch handling follows the IDraggable
 * callbacks in the order start, update, end. Collisions pick the next state, and the container's
 * pool supplies and reclaims instances through the IReusable methods. Setup must run before any
 * collision or tap-throw, since those read the main flask it caches.
 */
using System;
using UnityEngine;

public class LabIngredient : MasterBehaviour, IReusable, IDraggable
{
    [Header("Refs")]
    public Mesh[] meshVariants;

    /// <summary>
    /// Static, so all ingredients share one counter; each tap-throw advances it through 0..4, and
    /// the next plain press uses it for the pitch of its bounce sound.
    /// </summary>
    private static int _pressPitch = 0;

    private Rigidbody _rigidbody;

    private Collider _collider;
    private MeshFilter _meshFilter;

    private Flask _mainFlask;

    [NonSerialized]
    public LabIngredientContainer<LabIngredient> container;

    [NonSerialized]
    public StrengthBasedParticleSystem particles;

    private ObjectDragger _objectDragger;
    private ShadowManager.Shadow _shadow;

    [Header("Config")]
    public LabMixItem mixItem;
    public Color liquidColor;
    public ShadowShapeEnum shadowType;

    [Header("Sound")]
    public AnimationCurve velocityToSound;

    public enum StateEnum
    {
        None,
        Idle,
        Pulling,
        Dragging,
        Falling,
        GoingInsideFlask,
        BounceOffFlask,
        Disappearing
    }

    private StateEnum _state;

    /// <summary>
    /// Set by the container from the slot the ingredient was spawned into; it scales only the
    /// upward part of a tap-throw.
    /// </summary>
    [NonSerialized]
    public float throwExtraPushFactor = 1f;

    private Liquid _liquid;

    /// <summary>
    /// True between OnDragStart and OnDragEnd, so an ingredient that is already held ignores new
    /// touches.
    /// </summary>
    private bool _hasTouch;

    private FlaskOpening _opening;

    // Dragging
    private float _originalDrag;
    private float _originalAngularDrag;
    private Vector3 _fallingVelocity;

    // Going inside the flask
    private bool _doingJumpInsideFlask;
    private Vector3 _jumpVelocity;
    private Vector3 _jumpAxisRotation;
    private bool _forceSmoothGoIntoFlask;
    private float _goingIntoFlaskSpeed;
    private float _goingInsideFlaskTime;

    // Tap
    private float _dragStartTime;

    // Appear animation
    private float _appearAnimationTime = -1;
    private Vector3 _originalScale;

    private bool _dragedFromContainer;
    /// <summary>
    /// Counts up only while _dragedFromContainer is set; collision sounds stay silent until it
    /// reaches 0.2 seconds.
    /// </summary>
    private float _dragedFromContainerTime;

    public void Awake()
    {
        // Components are cached only in play mode.
        if (Application.isPlaying)
        {
            _rigidbody = GetComponent<Rigidbody>();
            _collider = GetComponent<Collider>();
            _meshFilter = GetComponentInChildren<MeshFilter>();

            _opening = new FlaskOpening();
            _opening.openingTransform = transform;
            _opening.openingRadius = 0.5f;

            _originalDrag = _rigidbody.drag;
            _originalAngularDrag = _rigidbody.angularDrag;

            _originalScale = transform.localScale;
        }
    }

    public override void Setup()
    {
        _mainFlask = Game.Instance.laboratoryRoom.mainFlask;

        _liquid = new Liquid();
        _liquid.componentType = mixItem.componentType;
        _liquid.color = liquidColor;
        _liquid.flaskEffectReaction = mixItem.flaskEffectReaction;
    }

    public void SetState(StateEnum state)
    {
        switch (state)
        {
            case StateEnum.Idle:
                // Idle ingredients sit kinematic and ignore collisions, so they stay exactly where
                // the container placed them.
                _rigidbody.detectCollisions = false;
                _rigidbody.isKinematic = true;
                _rigidbody.drag = _originalDrag;
                _rigidbody.angularDrag = _originalAngularDrag;

                break;
            case StateEnum.Dragging:
                _rigidbody.detectCollisions = true;
                _rigidbody.isKinematic = false;
                _rigidbody.drag = 5f;
                _rigidbody.angularDrag = 8f;

                if (_appearAnimationTime >= 0)
                    _appearAnimationTime = Mathf.Max(_appearAnimationTime, container.appearStartAnimationTime);

                break;
            case StateEnum.Falling:
                // Only the drag values are restored; the body stays non-kinematic, so physics
                // carries it after release.
                _rigidbody.drag = _originalDrag;
                _rigidbody.angularDrag = _originalAngularDrag;
                break;
            case StateEnum.GoingInsideFlask:
                // Both flask states make the collider a trigger so the ingredient passes through
                // the flask walls; PrepareForRecycle turns this off again.
                _collider.isTrigger = true;
                GoingInsideFlaskStart();
                break;
            case StateEnum.BounceOffFlask:
                _collider.isTrigger = true;
                BounceOffFlaskStart();
                break;
            case StateEnum.Disappearing:
                break;
        }

        // The state is stored after the start methods run, so these methods see the previous
        // state.
        _state = state;
    }

    public override void Tick()
    {
        switch (_state)
        {
            case StateEnum.Falling:
                FallingTick();
                break;
            case StateEnum.GoingInsideFlask:
                GoingInsideFlaskTick();
                break;
            case StateEnum.BounceOffFlask:
                BounceOffFlaskTick();
                break;
        }

        // The shadow is created once, the first time a Tick runs outside Idle, and is kept until
        // the ingredient is recycled.
        if (_state != StateEnum.Idle && _shadow == null)
        {
            _shadow = ShadowManager.DoShadowFor(gameObject, _collider.bounds.size, 0.01f, shadowType);
            _shadow.FollowRendererBounds();
            _shadow.LockShadowPlane(Game.Instance.laboratoryRoom.tableTransform.position.y, false);
        }

        if (_dragedFromContainer)
            _dragedFromContainerTime += Time.deltaTime;

        if (_appearAnimationTime >= 0)
        {
            _appearAnimationTime += Time.deltaTime;
            // The scale is the original scale times the curve value; Tick advances this time, and
            // the container sets the scale to zero at spawn.
            transform.localScale = (_originalScale * container.appearScaleCurve.Evaluate(_appearAnimationTime)).ClampScale();

            if (_appearAnimationTime > container.appearAnimationDuration)
            {
                _appearAnimationTime = -1;
            }
        }
    }

    public Collider GetCollider()
    {
        return _collider;
    }

    public Rigidbody GetRigidbody()
    {
        return _rigidbody;
    }

    public void SetMeshVariantIndex(int index)
    {
        // The index wraps around; for example, index 5 with three meshes picks mesh 2.
        _meshFilter.sharedMesh = meshVariants[index % meshVariants.Length];
    }

    #region IReusable

    int IReusable.GetRetainCount()
    {
        // An active object counts as retained once, an inactive one not at all.
        return gameObject.activeSelf ? 1 : 0;
    }

    void IReusable.PrepareForRecycle()
    {
        _collider.isTrigger = false;
        _dragedFromContainer = false;

        if (_shadow != null)
        {
            _shadow.target = null;
            _shadow = null;
        }

        // The state is set directly rather than through SetState, so the rigidbody settings stay
        // as they were until the container calls SetState(Idle) on reuse.
        _state = StateEnum.Idle;
        gameObject.SetActive(false);
    }

    void IReusable.Retain()
    {
        if (!gameObject.activeSelf)
        {
            // A random mesh is picked only when the object comes back from inactive; a slot's
            // meshVariantIndex can override it afterwards.
            _meshFilter.sharedMesh = meshVariants[UnityEngine.Random.Range(0, meshVariants.Length)];
            gameObject.SetActive(true);
        }

        // Restarts the grow-in on every retain when the container animates appearance.
        if (container.animateAppear)
            _appearAnimationTime = 0;
    }

    void IReusable.Unretain()
    {
    }

    #endregion

    #region IDraggable

    public bool IsInterestedInTouch(STTouch touch)
    {
        if (!_hasTouch)
        {
            var ray = touch.ToRay();

            RaycastHit hit;
            // Hit test against this ingredient's own collider, up to 100 units along the touch
            // ray.
            return _collider.Raycast(ray, out hit, 100f);
        }

        return false;
    }

    private bool IsTapped()
    {
        // While a dragger is attached it decides; otherwise the tap is judged by time since
        // OnDragStart against STTouch.timeForTap.
        if (_objectDragger != null)
            return _objectDragger.IsTapped();
        else
            return Time.time - _dragStartTime < STTouch.timeForTap;
    }

    public void OnDragStart(Vector3 dragPosition, ObjectDragger objectDragger)
    {
        _hasTouch = true;
        _objectDragger = objectDragger;
        SetState(StateEnum.Dragging);
        _dragStartTime = Time.time;

        switch (mixItem.componentType)
        {
            case LabFluidComponentType.Flower:
                AudioManager.PlayEffect(AudioHub.lab.ingredientFlowerShot);
                break;

            case LabFluidComponentType.Eye:
                AudioManager.PlayEffect(AudioHub.lab.ingredientJarEyesShot);
                break;

            case LabFluidComponentType.Salt:
                AudioManager.PlayEffect(AudioHub.lab.ingredientSkullSaltShot);
                break;

            default:
                AudioManager.PlayEffect(AudioHub.lab.ingredientBounce, pitch: _pressPitch.ComputeNotePitch());
                break;
        }
    }

    public void OnDragUpdate(Vector3 dragPosition, ObjectDragger objectDragger)
    {
        // Once the press lasts longer than a tap it counts as a real drag out of the container,
        // which lets collision sounds start after their delay.
        if (!IsTapped() && !_dragedFromContainer)
            _dragedFromContainer = true;
    }

    public void OnDragEnd(Vector3 dragPosition, ObjectDragger objectDragger)
    {
        // The pitch comes from horizontal speed at release through velocityToSound, times the
        // configured throw pitch; releases that give 0.4 or less make no throw sound.
        var throwPitch = velocityToSound.Evaluate(Mathf.Abs(_rigidbody.velocity.x)) * AudioHub.lab.ingredientSkullSaltThrow.GetPitch();

        if (throwPitch > 0.4f)
        {
            switch (mixItem.componentType)
            {
                case LabFluidComponentType.Salt:
                    AudioManager.PlayEffect(AudioHub.lab.ingredientSkullSaltThrow, pitch: throwPitch);
                    break;

                case LabFluidComponentType.Flower:
                    AudioManager.PlayEffect(AudioHub.lab.ingredientFlowerThrow, pitch: throwPitch);
                    break;

                case LabFluidComponentType.Eye:
                    AudioManager.PlayEffect(AudioHub.lab.ingredientFlowerThrow, pitch: throwPitch);
                    break;
            }
        }

        _hasTouch = false;
        // The dragger is cleared before IsTapped below, so that check always uses the time since
        // OnDragStart.
        _objectDragger = null;
        SetState(StateEnum.Falling);

        if (IsTapped())
        {
            // A tap throws the ingredient toward the flask opening. The velocity starts as the
            // offset to the opening, with its height capped at 0.8 before being scaled.
            var xz = _mainFlask.opening.openingTransform.position - _rigidbody.position;
            xz.y = Mathf.Min(xz.y, 0.8f);

            // Angular velocity
            var tangent = Vector3.Cross(xz, Vector3.up);

            // Some vertical force to get on the flask
            xz.y *= 8f * UnityEngine.Random.Range(0.95f, 1.05f) * throwExtraPushFactor;

            // Some randomness to not all the experiments be exactly the same
            xz.x *= UnityEngine.Random.Range(0.98f, 1.01f);
            xz.z *= UnityEngine.Random.Range(0.98f, 1.01f);

            // The spin is around the horizontal axis across the throw direction, with random
            // direction and 10 to 20 times the offset length.
            _rigidbody.angularVelocity = tangent * (Utils.RandomSign() * UnityEngine.Random.Range(10f, 20f));
            _rigidbody.velocity = xz;

            _pressPitch = (_pressPitch + 1) % 5;
            _dragedFromContainer = true;
        }
    }

    #endregion

    #region Collision

    public void OnCollisionEnter(Collision collision)
    {
        // Contact only counts as reaching the flask when the ingredient's bounds come within the
        // opening radius. Touching the flask body elsewhere goes to the Falling branch only if the
        // ingredient is falling.
        if (collision.gameObject == _mainFlask.gameObject && IsOverFlask())
        {
            if (_mainFlask.CanBeFilled())
            {
                _forceSmoothGoIntoFlask = false;

                if (_objectDragger != null)
                {
                    // A drag that reaches the opening ends the drag and forces the smooth slide in
                    // rather than the jump.
                    _forceSmoothGoIntoFlask = true;
                    _objectDragger.End();
                }

                SetState(StateEnum.GoingInsideFlask);
            }
            else
            {
                if (_objectDragger != null)
                {
                    _objectDragger.End();
                    _objectDragger = null;
                }

                SetState(StateEnum.BounceOffFlask);
            }
        }
        else if (_state == StateEnum.Falling)
        {
            var other = collision.gameObject.GetComponent<LabIngredient>();
            // Hitting anything except another ingredient of the same component type ends a falling
            // ingredient with particles and a return to the pool.
            if (other == null || other.mixItem.componentType != mixItem.componentType)
                OnCollisionReaction();
        }

        // Runs in every branch, including after the ingredient was just recycled.
        PlayCollisionSound(collision);
    }

    private void PlayCollisionSound(Collision collision)
    {
        if (_dragedFromContainerTime < 0.2f)
            return;

        SAEffect sound = null;
        switch (mixItem.componentType)
        {
            case LabFluidComponentType.Eye:
                sound = AudioHub.lab.ingredientJarEyesCollide;
                break;

            case LabFluidComponentType.Salt:
                sound = AudioHub.lab.ingredientSkullSaltCollide;
                break;

            case LabFluidComponentType.Flower:
                sound = AudioHub.lab.ingredientFlowerCollide;
                break;

            default:
                break;
        }

        if (sound != null)
        {
            // Louder for harder hits: relative speed is mapped through velocityToSound and scaled
            // by the sound's configured volume.
            var volume = velocityToSound.Evaluate(collision.relativeVelocity.magnitude) * sound.GetVolume();
            AudioManager.PlayEffect(sound, volume: volume);
        }
    }

    #endregion

    #region Auxiliars

    private bool IsOverFlask()
    {
        var bounds = _collider.bounds;
        var openingPosition = _mainFlask.opening.openingTransform.position;
        var closestPoint = bounds.ClosestPoint(openingPosition);
        // Uses the point of the collider bounds closest to the opening, so a large ingredient
        // counts once any edge is near the opening.
        return Vector3.Distance(closestPoint, openingPosition) < _mainFlask.opening.openingRadius;
    }

    #endregion

    #region States

    public virtual void FallingTick()
    {
    }

    public virtual void GoingInsideFlaskStart()
    {
        _goingInsideFlaskTime = 0f;

        // The speed at impact is kept before the body turns kinematic, and the tick then moves it
        // by hand.
        _fallingVelocity = _rigidbody.velocity;
        _rigidbody.isKinematic = true;

        var openingPosition = _mainFlask.opening.openingTransform.position;
        var currentPosition = transform.position;
        // The opening's height is flattened to the ingredient's, so the spin axis and the distance
        // check below use only the horizontal offset.
        openingPosition.y = currentPosition.y;

        var xz = openingPosition - currentPosition;
        _jumpAxisRotation = Vector3.Cross(xz, Vector3.up);

        // The entry speed is the impact speed clamped to 2..10; for example, 12 becomes 10 and 1
        // becomes 2.
        _goingIntoFlaskSpeed = Mathf.Clamp(_fallingVelocity.magnitude, 2f, 10f);

        _doingJumpInsideFlask = false;
        // Ingredients that land well off centre, more than a fifth of the radius away, hop 2 to 3
        // units per second upward before dropping in. Drag-forced entries always slide.
        if (!_forceSmoothGoIntoFlask && Vector3.Distance(currentPosition, openingPosition) > _mainFlask.opening.openingRadius * 0.2f)
        {
            _doingJumpInsideFlask = true;
            _jumpVelocity = Vector3.up * UnityEngine.Random.Range(2f, 3f);
        }
        // The forced-smooth flag applies to this one entry only.
        _forceSmoothGoIntoFlask = false;
    }

    public void BounceOffFlaskStart()
    {
        // Crossing the velocity with up gives (-vz, 0, vx): a horizontal vector at right angles to
        // the motion, used both as spin axis and sideways kick.
        var rot = Vector3.Cross(_rigidbody.velocity, Vector3.up);
        rot *= Utils.RandomSign() * UnityEngine.Random.Range(0.5f, 1f);
        _rigidbody.angularVelocity += rot * 100f;

        // The kick gets an upward 6 to 8, so the ingredient pops up and to the side of the flask.
        rot.y += UnityEngine.Random.Range(6f, 8f);
        _rigidbody.velocity += rot;
    }

    public void BounceOffFlaskTick()
    {
    }

    public virtual void GoingInsideFlaskTick()
    {
        _goingInsideFlaskTime += Time.deltaTime;

        var pos = transform.position;
        var nextPos = pos;
        var flaskPos = _mainFlask.transform.position;

        if (_doingJumpInsideFlask)
        {
            // In jump mode the ingredient moves by its own vertical velocity, drifts horizontally
            // toward the flask at a rate of 1.5 per second with height kept, and loses 10 per
            // second of upward speed.
            nextPos += _jumpVelocity * Time.deltaTime;

            var currentY = nextPos.y;
            nextPos = Vector3.Lerp(nextPos, flaskPos, Time.deltaTime * 1.5f);
            nextPos.y = currentY;
            _jumpVelocity.y -= Time.deltaTime * 10f;
            // The step toward the flask is the downward speed. With a start of 2.5, the vertical
            // velocity turns downward after 0.25 s, and from then on the ingredient also closes in
            // on the flask centre.
            nextPos = Vector3.MoveTowards(nextPos, flaskPos, -_jumpVelocity.y * Time.deltaTime);

            // Spins 1000 degrees per second around the axis across the horizontal offset, the same
            // as in the slide branch.
            _rigidbody.MoveRotation(_rigidbody.rotation * Quaternion.AngleAxis(1000f * Time.deltaTime, _jumpAxisRotation));
        }
        else
        {
            // Acceleration ramps from 5 to 30 over the first half second; Mathf.Lerp clamps later
            // times at 30.
            _goingIntoFlaskSpeed += Time.deltaTime * Mathf.Lerp(5f, 30f, _goingInsideFlaskTime / 0.5f);
            nextPos = Vector3.MoveTowards(pos, _mainFlask.transform.position, _goingIntoFlaskSpeed * Time.deltaTime);

            _rigidbody.MoveRotation(_rigidbody.rotation * Quaternion.AngleAxis(1000f * Time.deltaTime, _jumpAxisRotation));
        }

        _rigidbody.MovePosition(nextPos);

        // The ingredient is done once it is below the flask's liquid surface. It goes back to the
        // pool, and the flask receives its mix item plus a fill of a fifth of its capacity in this
        // ingredient's colour.
        if (_mainFlask.GetLiquidLevelPosition().y > transform.position.y)
        {
            container.RecylceIngredient(this);

            _mainFlask.MixItem(mixItem);
            _mainFlask.AnimatedFill(_mainFlask.liquidCapacity * 0.2f, _liquid);
        }
    }

    #endregion

    #region Collision reaction

    private void OnCollisionReaction()
    {
        if (particles != null)
        {
            var vel = _rigidbody.velocity;
            // Particles face the travel direction, and the strength passed in is the impact speed.
            particles.Emit(transform.position, Quaternion.LookRotation(vel), vel.magnitude);
        }

        container.RecylceIngredient(this);
    }

    #endregion
}
