/*
 * A liquid container shaped as a balloon hanging from a joint. Each Tick measures how far the
 * joint has pulled from its rest point and sends that as deform values to both shaders. It also
 * scales the body and mass with the fill level and can play a bounce scale animation. When the
 * joint's connected body is gone, the deform eases away. If FlyAway was called, the balloon drifts
 * toward z -15 while deflating, then turns back into a physics body and is recycled to its pool.
 * Awake caches the original scale, mass, drag and shader property IDs that Reset and
 * OnLiquidAmountChanged restore from.
 */
using System;
using UnityEngine;

public class LiquidBalloon : LiquidContainer, IDraggableExtraControl {

    [Header("Refs")]
    public Renderer renderer;
    public Renderer bubbleRenderer;
    public Joint connectedJoint;
    Rigidbody _rigidbody;
    private ShootableLiquidObject _shootable;

    [Header("Config")]
    public AnimationCurve scaleBasedOnLiquidCurve;

    [Header("Bounce")]
    public Vector2AnimationCurve bounceBubbleScaleCurve;
    public Vector2AnimationCurve bounceInsideScaleCurve;
    private float _bounceScaleAnimationDuration;
    private float _bounceScaleAnimationTime = -1.0f;

    [Header("Empty shading")]
    public Material emptyBalloonConfig;

    private Vector3 _originalScale;
    private float _originalMass;
    private float _originalAngularDrag;
    private float _originalDrag;

    private Vector3 _originalDeformPos;
    private bool _isAttached;
    private bool _isFlyingAway;
    private bool _recycleOnCollision;
    Vector3 _deformPos;
    float _deformAmount;
    int _deformPositionID;
    int _deformAmountID;
    Vector3 _flyAwayVelocity;
    public float flyAwayK = 20f;
    Vector3 _flyAwayTarget;
    float _flyAwayRandomizeTimer;
    int _colorSetID;
    int _mainTexID;
    int _mainTexOpacityID;
    int _panTimeID;
    float _panSpeed;
    private Vector3 _bubbleOriginalScale;
    private Vector3 _insideOriginalScale;
    private SASource _deflatingLoopSource;


    public void Awake()
    {
        _rigidbody = GetComponentInChildren<Rigidbody>();
        _shootable = GetComponent<ShootableLiquidObject>();

        _originalScale = transform.localScale;
        _originalMass = _rigidbody.mass;
        _originalDrag = _rigidbody.drag;
        _originalAngularDrag = _rigidbody.angularDrag;
        _bubbleOriginalScale = bubbleRenderer.transform.localScale;
        _insideOriginalScale = renderer.transform.localScale;
        if (connectedJoint != null)
        {
            // The rest point is the joint's position in the renderer's local space; without a
            // joint it stays the zero vector.
            _originalDeformPos = renderer.transform.InverseTransformPoint(connectedJoint.transform.position);
        }

        _deformPositionID = Shader.PropertyToID("_DeformPosition");
        _deformAmountID = Shader.PropertyToID("_DeformAmount");

        _isAttached = true;
        _deformPos = _originalDeformPos;
        _deformAmount = 0f;

        _colorSetID = Shader.PropertyToID("_ActColorSet");
        _mainTexID = Shader.PropertyToID("_MainTex");
        _mainTexOpacityID = Shader.PropertyToID("_MainTexOpacity");
        _panTimeID = Shader.PropertyToID("_PanTime");

        // Reading renderer.material gives this balloon its own material instance, so later
        // per-balloon shader changes do not touch the shared asset.
        _panSpeed = this.renderer.material.GetFloat("_BubbleSpeed");

        // Sizes the balloon and its mass from the curve at the current fill level before the first
        // Tick.
        OnLiquidAmountChanged(0f);

        // The bounce lasts as long as the longer of the two curves.
        _bounceScaleAnimationDuration = Mathf.Max(
            bounceInsideScaleCurve.Duration(),
            bounceBubbleScaleCurve.Duration());
    }

    public void Reset()
    {
        _isAttached = true;
        _isFlyingAway = false;
        _deformPos = _originalDeformPos;
        _deformAmount = 0f;
        _recycleOnCollision = false;
        if (_rigidbody != null)
        {
            _rigidbody.mass = _originalMass;
            _rigidbody.angularDrag = _originalAngularDrag;
            _rigidbody.drag = _originalDrag;
            _rigidbody.velocity *= 0f;
            _rigidbody.angularVelocity *= 0f;
        }
        // Emptying by full capacity always brings the level to zero, reshapes the balloon and
        // fires OnEmptyContainer if liquid had been blended in.
        Empty(liquidCapacity);
    }

    public override void Tick()
    {
        if (_isAttached)
        {
            if (connectedJoint != null)
            {
                _deformPos = renderer.transform.InverseTransformPoint(connectedJoint.transform.position);

                float scaleCancel = trans.localScale.x / _originalScale.x;
                // The first 0.25 of pull is a dead zone, and the result is scaled by current size.
                // A pull of 0.4 at original scale gives 0.15, and at half scale 0.075; a shorter
                // pull goes negative.
                _deformAmount = ((_deformPos - _originalDeformPos).magnitude - 0.25f) * scaleCancel;

                if (connectedJoint.connectedBody == null)
                {
                    // Losing the connected body switches the balloon to the released branch on
                    // later frames.
                    _isAttached = false;
                }
            }
        }
        else
        {
            // Deform eases toward zero at a rate of about ten times per second, depending on frame
            // rate.
            _deformPos = Vector3.Lerp(_deformPos, Vector3.zero, Time.deltaTime * 10f);
            _deformAmount = Mathf.Lerp(_deformAmount, 0f, Time.deltaTime * 10f);

            if (_isFlyingAway)
            {
                _flyAwayRandomizeTimer -= Time.deltaTime;

                if (_flyAwayRandomizeTimer < 0f)
                {
                    // Every 0.1 to 0.8 s a new velocity is picked, aimed at a random point near
                    // (0, 2, -15) with a speed of 3 to 5, which makes the flight wobble.
                    _flyAwayTarget = ((new Vector3(UnityEngine.Random.Range(-2f, 2f), 2f, -15f) - transform.position).normalized * UnityEngine.Random.Range(3f, 5f));
                    _flyAwayRandomizeTimer = UnityEngine.Random.Range(.1f, .8f);
                }

                _flyAwayVelocity = Vector3.Slerp(_flyAwayVelocity, _flyAwayTarget, Time.deltaTime * 10f);

                Vector3 pos = trans.position;
                // Depth is driven only by this ease toward -15, because the z part of the velocity
                // step is dropped below.
                pos.z = Mathf.Lerp(pos.z, -15f, Time.deltaTime * 1f);

                Vector3 deltaMovement = _flyAwayVelocity * (UnityEngine.Random.Range(0.5f, 2f) * Time.deltaTime);
                deltaMovement.z = 0;
                pos += deltaMovement;

                trans.position = pos;

                // Deflates at 0.5 units per second, so a balloon holding 1 unit lasts about 2 s in
                // flight.
                Empty(Time.deltaTime * 0.5f);

                if (IsEmpty())
                {
                    _isFlyingAway = false;
                    // Once empty, the balloon gets collisions back with low drag and its last
                    // flight velocity. It is recycled to its pool right away, and the recycle flag
                    // also makes OnCollisionEnter recycle it on its next hit.
                    _rigidbody.detectCollisions = true;
                    _rigidbody.angularDrag = .5f;
                    _rigidbody.drag = .01f;
                    _rigidbody.velocity = _flyAwayVelocity;
                    _recycleOnCollision = true;
                    if (_shootable != null)
                    {
                        _shootable.poolRef.RecycleShootable(_shootable);
                    }
                }
                else
                {
                    float ballonPan = AudioManager.GetPan(pos, Game.Instance.mainCamera);
                    // The previous loop source is passed back each frame, and the pan follows the
                    // balloon's screen position.
                    _deflatingLoopSource = AudioManager.PlayLoop(AudioHub.lab.balloonDeflatingLoop, _deflatingLoopSource, ballonPan);
                }
            }
        }

        // Deform is only pushed to the materials when the player is not dragging.
        if (!_shootable.PlayerIsDragging())
        {
            SetDeform(_deformPos, _deformAmount);
        }
        renderer.material.color = liquid.color;
        // The pan time cycles from 0 to 1; with a _BubbleSpeed of 1, one cycle takes 20 s.
        renderer.material.SetFloat(_panTimeID, Time.time / 20f * _panSpeed % 1f);

        if (_bounceScaleAnimationTime >= 0f)
        {
            _bounceScaleAnimationTime += Time.deltaTime;
            // Curve values are added to the cached original scales, so the bounce returns to rest
            // when the curves end at zero.
            renderer.transform.localScale = _insideOriginalScale + (Vector3)bounceInsideScaleCurve.Evaluate(_bounceScaleAnimationTime);
            bubbleRenderer.transform.localScale = _bubbleOriginalScale + (Vector3)bounceBubbleScaleCurve.Evaluate(_bounceScaleAnimationTime);
            if (_bounceScaleAnimationTime > _bounceScaleAnimationDuration)
            {
                _bounceScaleAnimationTime = -1f;
            }
        }
    }

    public void SetColor(Color color)
    {
        renderer.material.color = color;
        liquid.color = color;
        // Besides the color, this copies the color set and texture from the empty balloon
        // material.
        SetRenderInfo(emptyBalloonConfig);
    }

    public void Bounce(float pitch = 1f)
    {
        _bounceScaleAnimationTime = 0f;

        float pan = AudioManager.GetPan(transform.position, Game.Instance.mainCamera);
        AudioManager.PlayEffect(AudioHub.lab.balloonPickUp, pan, -1f, pitch);
    }

    public void SetMix(LabMix mix)
    {
        // The main flask turns the mix into render settings, and labMix keeps its own copy of the
        // mix.
        FlaskLiquidRenderInfo renderInfo = Game.Instance.laboratoryRoom.mainFlask.LabMixToRenderInfo(mix);
        renderInfo.ApplyToMaterial(renderer.material);
        labMix.Set(mix);
    }

    public Material GetLiquidMaterial()
    {
        return renderer.material;
    }

    public void SetRenderInfo(Material material)
    {
        Texture tex = material.GetTexture(_mainTexID);
        renderer.material.SetInt(_colorSetID, material.GetInt(_colorSetID));
        renderer.material.SetTexture(_mainTexID, tex);
        // Texture opacity is 1 when the source material has a main texture and 0 when it has none.
        renderer.material.SetFloat(_mainTexOpacityID, tex != null ? 1 : 0);
    }

    /// <summary>
    /// Both the liquid and bubble materials get the same deform, so the two shells bend together.
    /// </summary>
    public void SetDeform(Vector3 deformPosition, float deformAmount)
    {
        _deformPos = deformPosition;
        _deformAmount = deformAmount;
        renderer.material.SetVector(_deformPositionID, _deformPos);
        renderer.material.SetFloat(_deformAmountID, _deformAmount);

        bubbleRenderer.material.SetVector(_deformPositionID, _deformPos);
        bubbleRenderer.material.SetFloat(_deformAmountID, _deformAmount);
    }

    protected override void OnLiquidAmountChanged(float deltaLiquidChange)
    {
        // Size and mass share one curve factor taken from the fill fraction; a factor of 0.5
        // halves both.
        float scale = scaleBasedOnLiquidCurve.Evaluate(_relativeLiquidLevel);
        transform.localScale = _originalScale * scale;

        if (_rigidbody != null)
        {
            _rigidbody.mass = _originalMass * scale;
        }
    }

    public void FlyAway()
    {
        _isFlyingAway = true;
        // Collisions stay off for the whole flight and come back only once the balloon is empty.
        _rigidbody.detectCollisions = false;
        _flyAwayRandomizeTimer = UnityEngine.Random.Range(.05f, .1f);
        // The starting flight velocity points back and to the right, with 3 to 5 units on each
        // axis; the first re-aim follows within 0.05 to 0.1 s.
        _flyAwayVelocity = Vector3.back * UnityEngine.Random.Range(3f, 5f) + Vector3.right * UnityEngine.Random.Range(3f, 5f);
        _flyAwayTarget = transform.position + _flyAwayVelocity;
    }

    public void OnCollisionEnter(Collision collision)
    {
        if (_recycleOnCollision)
        {
            ShootableLiquidObject shootableLiquidObject = GetComponent<ShootableLiquidObject>();
            shootableLiquidObject.poolRef.RecycleShootable(shootableLiquidObject);
            // The flag is cleared so the balloon is recycled only once per release.
            _recycleOnCollision = false;
        }
    }

    public Vector3 LimitDraggerPosition(Vector3 dragPosition)
    {
        Vector3 position = connectedJoint.transform.position;
        // Keeps the drag point within 0.2 units of the joint.
        return position + Vector3.ClampMagnitude(dragPosition - position, .2f);
    }


    /// <summary>
    /// The drag callbacks do nothing here; only LimitDraggerPosition affects dragging.
    /// </summary>
    public void OnDragStart(Vector3 dragPosition, ObjectDragger objectDragger)
    {
    }

    public void OnDragUpdate(Vector3 dragPosition, ObjectDragger objectDragger)
    {
    }

    public void OnDragEnd(Vector3 dragPosition, ObjectDragger objectDragger)
    {
    }
}
