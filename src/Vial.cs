/*
 * Drives one draggable vial: physics while held, tilting and pouring into its target flask,
 * breaking on hard impacts and pooled reuse. Drag callbacks set the dragging state and the drag
 * point. FixedTick uses them to rotate the vial over the target's opening and, once it is in
 * filling position, starts an emptying that keeps going every physics step, even after release.
 * Tick lowers the liquid mesh to match the level and asks the manager for a spiller. The retain
 * flag and recycle reset let the manager reuse the object.
 */
using UnityEngine;

public class Vial : MasterBehaviour, IDraggable, IReusable
{
    [Header("Refs")]
    private Rigidbody _rigidbody;

    private bool _isDragging;
    private Flask _flask;
    private VialManager _vialManager;
    private ShadowManager.Shadow _shadow;
    private CapsuleCollider _collider;

    public Transform spillPivot;
    public Transform liquidGroup;

    public Flask targetFlask;
    public VialSpawner vialSpawner;

    [Header("Sound")]
    public AnimationCurve velocityToSound;

    [Header("Empty animation")]
    public AnimationCurve emptyLiquidAnimation;

    private float _originalDrag;
    private float _originalAngularDrag;

    private Vector3 _draggingPos;

    private bool _hasMixed;
    private bool _isRetained;
    private bool _isDisappearing;
    /// <summary>
    /// Set on the first drag so the pick-up sound plays once per use of a pooled vial.
    /// </summary>
    private bool _dragedFromContainer;

    /// <summary>
    /// Set when the vial is detached from its spawner; used to ignore hits against the holder just
    /// after pick-up.
    /// </summary>
    private float _dragStartTimeStamp;

    /// <summary>
    /// Set in FixedTick and cleared in the next Tick, so IsPouring is true only between a physics
    /// step that poured and the following frame.
    /// </summary>
    private bool _isPouring;
    private bool _hasPoured;

    private VialSpiller _vialSpiller;

    private Vector3 _liquidStartingPosition;
    private Vector3 _liquidEmptyPosition;

    private const float INVULNERABLE_TIME = 0.5f;

    public void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();
        _flask = GetComponent<Flask>();
        _collider = GetComponent<CapsuleCollider>();

        if (Application.isPlaying && liquidGroup != null)
        {
            _liquidStartingPosition = liquidGroup.transform.localPosition;
            // Empty means the liquid group moved 3.5 units up in local space from where it
            // started.
            _liquidEmptyPosition = _liquidStartingPosition + (Vector3.up * 3.5f);
        }
    }

    public override void Setup()
    {
        _vialManager = SingleBehaviour<VialManager>.Instance;
        // Base drag values; dragging multiplies them by 10 and release restores them.
        _originalDrag = 0.5f;
        _originalAngularDrag = 0.8f;
    }

    public void Restart()
    {
        // Called each time the vial is spawned. It makes a new shadow pinned to the lab table
        // height and clears the pour and mix flags.
        _shadow = ShadowManager.DoShadowFor(gameObject, _collider.bounds.size, 0.01f);
        _shadow.FollowRendererBounds(new[] { _flask.GetComponentInChildren<Renderer>() });
        _shadow.LockShadowPlane(RootBehaviour<Game>.Instance.laboratoryRoom.tableTransform.position.y, false);

        _hasPoured = false;
        _hasMixed = false;
    }

    public void ResetMixing()
    {
        // An emptied vial keeps its mixed flag, so it cannot mix into the target again.
        if (!_flask.IsEmpty())
        {
            _hasMixed = false;
        }
    }

    /// <summary>
    /// True for vials the manager must not remove: already disappearing, held by the player, or
    /// still attached to a spawner.
    /// </summary>
    public bool IsDisappearing()
    {
        return _isDisappearing || _isDragging || vialSpawner != null;
    }

    public void Disappear()
    {
        if (!_isDisappearing)
        {
            _isDisappearing = true;
            // Break runs before Unretain because the manager only breaks and recycles a vial that
            // is still retained.
            _vialManager.Break(this, trans.position, Vector3.up, 0.1f);
            Unretain();
        }
    }

    public override void Tick()
    {
        if (_isPouring)
        {
            if (_vialSpiller == null)
            {
                _vialSpiller = _vialManager.GetVialSpiller(this);
            }

            // The spiller is fetched once and kept until ReleaseSpiller; the flag is cleared every
            // frame.
            _isPouring = false;
        }

        if (_hasPoured && liquidGroup != null)
        {
            // The offset follows the emptied fraction, e.g. a level of 0.25 puts the liquid 0.75
            // of the way to empty, 2.625 units up.
            liquidGroup.localPosition = Vector3.LerpUnclamped(_liquidStartingPosition, _liquidEmptyPosition,
                1f - _flask.GetNormalizedLiquidLevel());
        }
    }

    public bool IsPouring()
    {
        return _isPouring;
    }

    public override void FixedTick()
    {
        if (_isDragging)
        {
            Quaternion rotation = Quaternion.identity;
            float slerpFactor = Time.fixedDeltaTime * 10f;
            float magneticRange = 10.5f;
            // Within the magnetic range the target rotation faces the opening on the horizontal
            // plane and is flipped 180 degrees about x so the vial turns upside down.
            if (targetFlask.IsOverOpening(_flask.opening, magneticRange))
            {
                Vector3 diff = targetFlask.opening.openingTransform.position - _draggingPos;
                diff.y = 0f;
                rotation = Quaternion.LookRotation(diff, Vector3.up);
                rotation *= Quaternion.AngleAxis(180f, Vector3.right);
                // The blend is 1 at the opening's center and 0 at 1.5 radii or more, e.g. radius 2
                // at distance 1.5 gives 1.5/3 = 0.5 and SmoothStep 0.5.
                slerpFactor = Mathf.SmoothStep(1f, 0f, diff.magnitude / (targetFlask.opening.openingRadius * 1.5f));
                rotation = Quaternion.Slerp(_rigidbody.rotation, rotation, slerpFactor);
            }

            if (!_flask.IsEmpty() && targetFlask.CanBeFilled())
            {
                if (targetFlask.IsInFillingPosition(_flask.opening))
                {
                    _isPouring = true;

                    // Mixing into the target happens once per fill, until ResetMixing clears the
                    // flag.
                    if (!_hasMixed)
                    {
                        _hasMixed = true;
                        targetFlask.MixItem(_flask);
                    }

                    _hasPoured = true;
                }

                if (targetFlask.IsOverOpening(_flask.opening, 1f))
                {
                    // Outside the magnetic range the rotation stays identity, so this turns the
                    // vial back upright.
                    _rigidbody.MoveRotation(Quaternion.Lerp(_rigidbody.rotation, rotation, Time.fixedDeltaTime * 30f));
                }
            }
        }

        if (!_flask.IsEmpty() && _hasPoured)
        {
            // Pouring runs at 5 units per second of physics time, e.g. 0.1 per step at a 0.02 s
            // step. Liquid is taken out even when the target cannot be filled.
            float poured = _flask.Empty(Time.fixedDeltaTime * 5f);

            if (targetFlask.CanBeFilled())
            {
                targetFlask.Fill(poured, _flask.liquid, null);
            }
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // A hit can break the vial only when it is free, not held and not disappearing, and not a
        // hit on the vial holder within 0.5 s of being taken from the spawner. Every other hit
        // only plays a collide sound.
        if (vialSpawner == null &&
            !_isDragging &&
            !_isDisappearing &&
            (Time.time - _dragStartTimeStamp > INVULNERABLE_TIME ||
            collision.collider != RootBehaviour<Game>.Instance.laboratoryRoom.vialHolderCillider))
        {
            if (collision.relativeVelocity.magnitude > 3f)
            {
                _isDisappearing = true;
                Vector3 position = collision.contacts[0].point;
                position.y += 0.5f;
                // The break strength grows with impact speed beyond 3, e.g. 5 gives (5 - 3) / 2 =
                // 1.
                _vialManager.Break(this, position, collision.relativeVelocity, ((collision.relativeVelocity.magnitude - 3f) / 2f));
                AudioManager.PlayEffect(AudioHub.lab.vialBreak);
            }
        }
        else
        {
            // The collide volume comes from the impact speed through the inspector curve, scaled
            // by the effect's volume.
            float velocityVolume = velocityToSound.Evaluate(collision.relativeVelocity.magnitude);
            float volume = velocityVolume * AudioHub.lab.vialCollide.GetVolume();
            AudioManager.PlayEffect(AudioHub.lab.vialCollide, 0f, volume);
        }
    }

    public Color GetColor()
    {
        // White when empty, the liquid's color when full, blended by level in between.
        return Color.Lerp(Color.white, _flask.liquid.color, _flask.GetNormalizedLiquidLevel());
    }

    public Flask GetFlask()
    {
        return _flask;
    }

    public void ReleaseSpiller()
    {
        if (_vialSpiller != null)
        {
            _vialSpiller.Unretain();
            _vialSpiller = null;
        }
    }

    void IDraggable.OnDragStart(Vector3 draggingPos, ObjectDragger dragger)
    {
        _isDragging = true;
        _rigidbody.drag = _originalDrag * 10f;
        _rigidbody.angularDrag = _originalAngularDrag * 10f;

        // Taking the vial from a spawner detaches it there and starts the invulnerable window used
        // in OnCollisionEnter.
        if (vialSpawner != null)
        {
            vialSpawner.DettachVial(this);
            vialSpawner = null;
            _dragStartTimeStamp = Time.time;
        }

        if (!_dragedFromContainer)
        {
            _dragedFromContainer = true;
            AudioManager.PlayEffect(AudioHub.lab.vialDragFromContainer);
        }
    }

    void IDraggable.OnDragUpdate(Vector3 draggingPos, ObjectDragger dragger)
    {
        _draggingPos = draggingPos;
    }

    void IDraggable.OnDragEnd(Vector3 draggingPos, ObjectDragger dragger)
    {
        _isDragging = false;
        float velocityMagnitude = _rigidbody.velocity.magnitude;

        if (velocityMagnitude > 5f)
        {
            // Throws faster than 5 play a sound whose volume rises with speed, e.g. 8 gives base
            // volume + 4.
            float volume = AudioHub.lab.vialThrow.BaseVolume + (velocityMagnitude / 2f);
            AudioManager.PlayEffect(AudioHub.lab.vialThrow, 0f, volume);
        }

        _rigidbody.drag = _originalDrag;
        _rigidbody.angularDrag = _originalAngularDrag;
    }

    public void PrepareForRecycle()
    {
        // Setup runs again so a recycled vial gets the manager reference and base drag values. The
        // flags, liquid position, spiller and shadow are then reset for the next use.
        Setup();
        _isRetained = false;
        _isDisappearing = false;
        _dragedFromContainer = false;
        _hasPoured = false;
        gameObject.SetActive(false);

        if (liquidGroup != null)
        {
            liquidGroup.localPosition = _liquidStartingPosition;
        }

        ReleaseSpiller();

        if (_shadow != null)
        {
            _shadow.DestroyWithAnimation();
            _shadow = null;
        }
    }

    public void Unretain()
    {
        _isRetained = false;
        gameObject.SetActive(false);
    }

    public void Retain()
    {
        _isRetained = true;
    }

    public int GetRetainCount()
    {
        // Retain is a single flag, so the count is only 0 or 1.
        return _isRetained ? 1 : 0;
    }

    public void CopyFrom(Vial vial)
    {
        // The flask takes on the template's contents and is then reset.
        _flask.CopyFrom(vial._flask);
        _flask.Reset();
    }
}
