/*
 * A soda bottle toy that runs a timed sequence in Tick. An impact lights a fuse, and after
 * FUSE_TIME the bottle sprays for SHOOT_TIME, thrusting itself, steering away from obstacles ahead
 * and pushing nearby bodies back from its nozzle. It then stays used for RESET_TIME before a short
 * reset shake makes it usable again. Each frame these timers drive the shake, the spray loop
 * volume and the material's inflate value. OnRecycle clears every timer and flag so a pooled
 * bottle starts idle.
 */
using UnityEngine;

public class KitchenToySodaBottle : KitchenToy {

  [Header ("Soda Bottle")]
  public Transform shootOutTransform;
  public Renderer sodaBottleRenderer;

  [Space]
  public LayerMask avoidMask;
  public LayerMask pushBackMask;

  [Header ("Soda Parricles")]
  public ParticleSystem slimeCollisionParticles;
  public ParticleSystem slimeShootingParticles;

  [Header ("Soda Sounds")]
  public AnimationCurve sodaBuildUpVolume;

  private Vector3 _graphicsOrigLocalPos;

  private bool _fuseLit;
  private float _fuseTime;
  private bool _shoot;
  private float _shootTime;
  private bool _used;
  private float _resetTime;
  private bool _resetShake;
  private float _resetShakeTime;

  private int _inflateID;
  private float _inflateAmmount;
  private Material _sodaMaterial;

  private const float RESET_TIME = 8;
  private const float RESET_SHAKE_TIME = .2f;
  private const float LOOK_AHEAD_DISTANCE = 2f;
  private const float FUSE_TIME = 1f;
  private const float SHOOT_TIME = 8f;
  private const float FLY_FORCE = 7500f;
  private const float AVOID_TORQUE_FORCE = 1500f;
  private const float PUSH_BACK_FORCE = 2000f;
  private const float PUSH_BACK_DISTANCE = 1f;

  private const float BASE_SHAKE_MAGNITUDE = 0;
  private const float RESET_SHAKE_MAGNITUDE = .11f;
  private const float SHOOTING_SHAKE_MAGNITUDE = .05f;
  private const float LIT_SHAKE_MAGNITUDE = .2f;

  private ContactFilter2D _avoidContactFilter;
  private RaycastHit2D[] _avoidHits = new RaycastHit2D[4];

  private Collider2D[] _pushBackHits = new Collider2D[16];

  private SASource _sodaLoop;

  public float GetPrecentageUsed () {
    // The value runs from 0 to 1 while spraying. It can end just above 1 because spraying stops
    // only once _shootTime exceeds SHOOT_TIME.
    return _shootTime / SHOOT_TIME;
  }

  public override void Setup () {
    base.Setup ();

    // The look-ahead raycast only considers layers in avoidMask.
    _avoidContactFilter = new ContactFilter2D ();
    _avoidContactFilter.layerMask = avoidMask.value;
    _avoidContactFilter.useLayerMask = true;

    _graphicsOrigLocalPos = graphicsPivot.localPosition;
    _inflateID = Shader.PropertyToID ("_inflateAmmount");

    // Reading material gives this renderer its own copy. Assigning it back as sharedMaterial keeps
    // each bottle's inflate value independent.
    _sodaMaterial = sodaBottleRenderer.material;
    sodaBottleRenderer.sharedMaterial = _sodaMaterial;

  }

  private float _stuckTime;
  private float _currentShakeMagnitude;

  public override void Tick () {
    base.Tick ();

    // Smooth transition shake magnitude 
    _currentShakeMagnitude = Mathf.MoveTowards (_currentShakeMagnitude, _used ? BASE_SHAKE_MAGNITUDE : BASE_SHAKE_MAGNITUDE, Time.deltaTime);

    if (_fuseLit) {
      _fuseTime += Time.deltaTime;

      if (_fuseTime >= FUSE_TIME) {
        _fuseLit = false;
        _shoot = true;
        _shootTime = 0;
        SetParticleSystems (true);
        AudioManager.PlayEffect (AudioHub.kitchen.toySodaOpenEffect, transform.position);
        graphicsPivot.localPosition = _graphicsOrigLocalPos;
      }

      // The shake ramps from 0 to 0.2 over the fuse, so it is 0.1 at half a second. Loop volume
      // follows sodaBuildUpVolume.
      _currentShakeMagnitude = Mathf.Lerp (BASE_SHAKE_MAGNITUDE, LIT_SHAKE_MAGNITUDE, _fuseTime / FUSE_TIME);
      float sodaVolume = sodaBuildUpVolume.Evaluate (_fuseTime / FUSE_TIME);
      // The previous source is passed back in so a single loop keeps playing.
      _sodaLoop = AudioManager.PlayLoop (AudioHub.kitchen.toySodaSprayLoop, _sodaLoop, transform.position, sodaVolume, float.MinValue);
    }

    if (_shoot) {
      _shootTime += Time.deltaTime;

      if (_shootTime > SHOOT_TIME) {
        _used = true;
        _resetTime = 0;
        _shoot = false;
        SetParticleSystems (false);
        graphicsPivot.localPosition = _graphicsOrigLocalPos;
      }

      // Thrust averages world up with the bottle's up. An upright bottle pushes straight up, while
      // one pointing right pushes at 45 degrees.
      Vector2 force = (Vector3.up + transform.up).normalized * FLY_FORCE;
      _rigidbody.AddForce (force, ForceMode2D.Force);

      // If bottle is hitting something that isn't toy, avoid 
      int raycastHits = Physics2D.Raycast (transform.position, transform.up, _avoidContactFilter, _avoidHits, LOOK_AHEAD_DISTANCE);

      if (raycastHits > 0) {
        // Check if it is only ourselves (prevent bug were the bottle starts to spin in weird sircles)
        if (NotOnlySelf (_avoidHits, raycastHits)) {
          RaycastHit2D hit = _avoidHits[0];
          float signedAngle = Vector2.SignedAngle (transform.up, hit.normal);

          // Example: a signed angle of 150 degrees with _stuckTime 0 gives -1 × 1500 × (-60/90) =
          // +1000. After one second still blocked, the (1 + _stuckTime) factor doubles it.
          float torqueForce = -Mathf.Sign (signedAngle) * AVOID_TORQUE_FORCE * ((90 - Mathf.Abs (signedAngle)) / 90) * (1 + _stuckTime);
          _rigidbody.AddTorque (torqueForce);

          _stuckTime += Time.deltaTime;
        } else {
          _stuckTime = 0;
        }
      } else {
        _stuckTime = 0;
      }

      // The circle's centre lies one radius behind the nozzle, so its edge touches the nozzle.
      Vector3 pushBackPosition = shootOutTransform.position + -transform.up * PUSH_BACK_DISTANCE;
      int numbHit = Physics2D.OverlapCircleNonAlloc (pushBackPosition, PUSH_BACK_DISTANCE, _pushBackHits, pushBackMask);

      for (int i = 0; i < numbHit; i++) {
        Collider2D collider = _pushBackHits[i];
        // The bottle's own collider and colliders without a rigidbody are skipped.
        if (collider.attachedRigidbody != null && collider.gameObject != gameObject) {
          // dir is not normalised, so the push grows with distance; a body 0.5 units away gets
          // 1000.
          Vector2 dir = (collider.transform.position - shootOutTransform.position);
          Vector2 pushbackForce = dir * PUSH_BACK_FORCE;

          collider.attachedRigidbody.AddForce (pushbackForce, ForceMode2D.Force);
        }
      }

      _sodaLoop = AudioManager.PlayLoop (AudioHub.kitchen.toySodaSprayLoop, _sodaLoop, transform.position);
      _currentShakeMagnitude = SHOOTING_SHAKE_MAGNITUDE;
      // Inflation rises from 0 to 1 over the spray.
      _inflateAmmount = _shootTime / SHOOT_TIME;
    }

    if (_used) {
      _resetTime += Time.deltaTime;

      if (_resetTime >= RESET_TIME) {
        _used = false;
        _resetShake = true;
        _resetShakeTime = 0;
        AudioManager.PlayEffect (AudioHub.kitchen.toySodaResetEffect, transform.position);
      }
    }

    if (_resetShake) {
      _resetShakeTime += Time.deltaTime;
      _currentShakeMagnitude = RESET_SHAKE_MAGNITUDE;
      // _resetTime stays at or just above RESET_TIME here, so inflation drops to about 0.
      _inflateAmmount = 1 - _resetTime / RESET_TIME;

      if (_resetShakeTime >= RESET_SHAKE_TIME) {
        graphicsPivot.localPosition = _graphicsOrigLocalPos;
        _resetShake = false;
      }
    }

    // Assign shake and uses
    if (_currentShakeMagnitude > 0) {
      // A new random offset within the magnitude is applied every frame.
      graphicsPivot.localPosition = _graphicsOrigLocalPos + Random.insideUnitSphere * _currentShakeMagnitude;
    } else {
      graphicsPivot.localPosition = _graphicsOrigLocalPos;
    }

    _sodaMaterial.SetFloat (_inflateID, _inflateAmmount);
  }

  /// <summary>
  /// This returns true if any hit belongs to another object, since the bottle's own collider can
  /// match avoidMask.
  /// </summary>
  private bool NotOnlySelf (RaycastHit2D[] hits, int numb) {
    for (int i = 0; i < numb; i++) {
      if (hits[i].collider.gameObject != gameObject) {
        return true;
      }
    }

    return false;
  }

  private void SetParticleSystems (bool play) {
    if (play) {
      slimeCollisionParticles.Play ();
      slimeShootingParticles.Play ();
    } else {
      slimeCollisionParticles.Stop ();
      slimeShootingParticles.Stop ();
    }
  }

  public void LiteFuse () {
    // A fuse cannot restart while it is lit, while spraying or while the bottle is used.
    if (!_fuseLit && !_shoot && !_used) {
      _fuseLit = true;
      _fuseTime = 0;
    }
  }

  public override void OnToyImpact (bool pulled = false) {
    LiteFuse ();
  }

  public override void OnDragEnd (Vector3 dragPosition, ObjectDragger objectDragger) {
    // A tap triggers the group impact, and the base drag end still runs.
    if (objectDragger.GetTouch ().Tapped) {
      OnImpactToyGroupGroup ();
    }

    base.OnDragEnd (dragPosition, objectDragger);
  }

  protected override void OnCollisionEnter2D (Collision2D collision) {
    base.OnCollisionEnter2D (collision);

    // Check if OnlyFlying
    if (_shoot) {
      if (collision.rigidbody != null) {
        KitchenToy toy = (collision.rigidbody.gameObject.GetComponent<KitchenToy> ());
        if (toy != null && toy != this) {
          if (toy.group == null || toy.group != group) {
            toy.OnImpactToyGroupGroup ();
          }
        }
      }
    }
  }

  public override void OnRecycle () {
    base.OnRecycle ();
    _used = false;
    _resetTime = 0;
    _fuseLit = false;
    _fuseTime = 0;
    _shoot = false;
    _shootTime = 0;
    _stuckTime = 0;
    _resetShake = false;
    _resetShakeTime = 0;
    _inflateAmmount = 0;
  }

}
