/*
 * Shared settings and helpers for kitchen toys. Setup caches the durations of the animation
 * curves. A collider-to-KitchenToy lookup is cached by instance ID. A per-second budget for
 * collision sounds is refilled by Tick.
 */
using System.Collections.Generic;
using UnityEngine;

public class KitchenToysManager : MasterBehaviour {

  [Header ("Animation")]
  public Vector2AnimationCurve onTouchPressScaleCurve;
  public AnimationCurve onTouchReleaseScaleCurve;
  public Vector2AnimationCurve onTouchPressWhenGrabbedScaleCurve;
  public Vector2AnimationCurve onCollisionScaleCurve;

  [System.NonSerialized] public float touchReleaseAnimationDuration;
  [System.NonSerialized] public float collisionAnimationDuration;

  public Vector2AnimationCurve onGrabScaleCurve;
  public AnimationCurve onGrabReleaseScaleCurve;

  [System.NonSerialized] public float grabAnimationDuration;
  [System.NonSerialized] public float grabReleaseAnimationDuration;

  [Header ("Bobbing animations")]
  public AnimationCurve bobbingRotationCurve;

  [Header ("Sounds")]
  public AnimationCurve soundToVelocityCurve;

  private Dictionary<int, KitchenToy> _cachedColliders;

  public static bool shadowsEnabled = true;

  public override void Setup () {

    // Durations are computed once in Setup, so they read 0 before Setup runs.
    touchReleaseAnimationDuration = onTouchReleaseScaleCurve.Duration ();
    collisionAnimationDuration = onCollisionScaleCurve.Duration ();

    grabAnimationDuration = onGrabScaleCurve.Duration ();
    grabReleaseAnimationDuration = onGrabReleaseScaleCurve.Duration ();

    _cachedColliders = new Dictionary<int, KitchenToy> (50);

  }

  public override void Tick () {

    base.Tick ();
    // The timer starts at 0, so the first Tick refills the budget to 15, and it refills again
    // every second after that.
    _resetCollisionCounterTimer -= Time.deltaTime;
    if (_resetCollisionCounterTimer < 0) {
      _resetCollisionCounterTimer = 1;
      _availableCollisions = MAX_COLLISIONS_PER_SECOND;

    }

  }

  public KitchenToy GetToy (Collider2D collider) {

    int key = collider.GetInstanceID ();
    KitchenToy toy = null;

    // Misses are cached too: a collider without a KitchenToy is stored as null, and later calls
    // return null without calling GetComponent.
    if (_cachedColliders.TryGetValue (key, out toy)) {
      // Value found
    } else {
      toy = collider.GetComponent<KitchenToy> ();
      _cachedColliders.Add (key, toy);
    }

    return toy;

  }

  private const int MAX_COLLISIONS_PER_SECOND = 15;
  private int _availableCollisions = MAX_COLLISIONS_PER_SECOND;
  private float _resetCollisionCounterTimer;

  public void PlayLimitedCollisionEffect (SAEffect effect, float volume, Transform transform) {
    // At most 15 plays are allowed per refill, and extra requests are dropped. Pan comes from the
    // given transform's position relative to the main camera.
    if (_availableCollisions > 0) {
      _availableCollisions--;
      float pan = AudioManager.GetPan (transform.position, RootBehaviour<Game>.Instance.mainCamera);
      AudioManager.PlayEffect (effect, pan, volume);
    }
  }

}
