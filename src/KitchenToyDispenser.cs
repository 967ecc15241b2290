/*
 * Keeps a pool of kitchen toys split between a hidden queue (_disabledToys), the toys in the scene
 * (_activeToys) and toys handed to the recycler. Each Tick does three things. It moves toys that
 * were deactivated elsewhere back into the queue. It feeds the recycler when the reserve falls
 * below AVAILABLE_POOL_SIZE or the scene holds too many toys. It shoots a toy while the lid is
 * open and held, at an interval shaped by shootOutFrequency. OnTouch claims a press on the lid
 * collider, and a tap shoots once on release. Init creates the lists that Register, Setup and
 * LateSetup rely on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class KitchenToyDispenser : MasterBehaviour {

  [Header ("Components")]
  public KitchenToyDispenserLid lid;
  public KitchenToyDispenserShooter shooter;
  public KitchenToyDispencerRecycler recycler;
  public KitchenToyDispenserParticles particles;

  public static int AVAILABLE_POOL_SIZE = 11;
  public static int MAX_TOYS_IN_SCENE = 30;
  private const float SHOOT_INTERVALL_MACHINEGUN = .1f;

  [Space]
  public AspectRatioPositioner positioner;
  public Transform toyCollider;

  [Header ("Shootout")]
  public AnimationCurve shootOutFrequency;
  private Collider _lidCollider;
  private List<KitchenToy> _disabledToys;
  private List<KitchenToy> _activeToys;

  private STTouch _lidTouch;

  private SASource _source;

  private AudioMarkerData _kitchenMusicAudioMarkerData;
  private bool _isShotAchievement;

  private float _shootTimeStamp;
  private int _maxNumberOfToys;

  // Set up

  private int NumbAvalableToysInQueue () {
    // The reserve counts queued toys plus toys held by the recycler. CanShoot requires this to be
    // at least AVAILABLE_POOL_SIZE.
    return _disabledToys.Count + recycler.Count ();
  }

  private int NumbActiveToys () {
    return _activeToys.Count;
  }

  private int NumbActiveRecycableToys () {
    int numb = 0;

    for (int i = 0; i < _activeToys.Count; i++) {
      KitchenToy toy = _activeToys[i];
      if (toy.IsAvailableForRecycling ()) {
        numb++;
      }
    }

    return numb;
  }

  private int NumbActiveNonRecycableToys () {
    return NumbActiveToys () - NumbActiveRecycableToys ();
  }

  private int NumbToysLeftToShootOut () {
    // Example: max 30 with 12 active toys, 4 of them recyclable, leaves 8 non-recyclable, so 22
    // are left to shoot.
    return _maxNumberOfToys - NumbActiveNonRecycableToys ();
  }

  private float CalculateShootingIntervall () {
    // Both operands are cast to float so that, for example, 5 / 11 gives 0.45 instead of integer
    // 0. With 22 left the curve is read at 2.0, so its shape beyond 1 matters.
    float numbMulitpillier = (float) NumbToysLeftToShootOut () / (float) AVAILABLE_POOL_SIZE;
    float intervall = SHOOT_INTERVALL_MACHINEGUN * shootOutFrequency.Evaluate (numbMulitpillier);

    return intervall;
  }

  public override void Init () {
    base.Init ();
    // The first collider found under this object serves as the lid's hit test in OnTouch.
    _lidCollider = GetComponentInChildren<Collider> ();

    _disabledToys = new List<KitchenToy> ();
    _activeToys = new List<KitchenToy> ();

    this.InitSubComponent<KitchenToyDispenserLid> (ref lid);
    this.InitSubComponent<KitchenToyDispenserShooter> (ref shooter);
    this.InitSubComponent<KitchenToyDispencerRecycler> (ref recycler);
    this.InitSubComponent<KitchenToyDispenserParticles> (ref particles);
  }

  public override void Setup () {
    // Set position

    if (positioner.gameObject.activeSelf) {
      transform.position = positioner.transform.position;
    }
    _maxNumberOfToys = CalculatingMaxNumberOfToys ();

    // Player priority, above the room side-scroll (PLAYER - 1 ties with it and comes after the
    // swipe, which claims every press), so the lid can mark a touch as used.
    SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate (OnTouch, STTouchPriority.PLAYER);
  }

  public override void LateSetup () {

    // Init queue
    InitQueue ();

    // Find new toy possiotion
    Camera mainCamera = RootBehaviour<Game>.Instance.mainCamera;
    CameraTargetController cameraTargetController = RootBehaviour<Game>.Instance.kitchenRoom.cameraController as CameraTargetController;

    float curFoV = mainCamera.fieldOfView;
    Vector3 currPosition = mainCamera.transform.position;
    // The camera's current pose is saved here so it can be restored below. The projection has to
    // be done from the kitchen camera's first target pose.
    Quaternion currRotation = mainCamera.transform.rotation;

    CameraTarget target = cameraTargetController.targets[0];
    mainCamera.transform.position = target.targetPosition;
    mainCamera.transform.rotation = target.targetRotation;
    mainCamera.fieldOfView = target.fieldOfView;

    Vector3 screenPosition = mainCamera.WorldToScreenPoint (toyCollider.transform.position);
    // This plane has a forward normal through the origin, which makes it the z = 0 plane. The toy
    // collider is re-placed where it appears on screen from the target view, projected onto that
    // plane.
    Plane discPlane = new Plane (Vector3.forward, Vector3.zero);
    Ray discRay = RootBehaviour<Game>.Instance.mainCamera.ScreenPointToRay (screenPosition);

    float distanceToDiscPlane;

    discPlane.Raycast (discRay, out distanceToDiscPlane);
    toyCollider.transform.position = discRay.GetPoint (distanceToDiscPlane);
    // The camera is restored right after the projection, so only this calculation sees the target
    // pose.
    mainCamera.fieldOfView = curFoV;
    mainCamera.transform.position = currPosition;
    mainCamera.transform.rotation = currRotation;

    // Check if there are any marker
    _kitchenMusicAudioMarkerData = RootBehaviour<Game>.Instance.kitchenRoom.kitchenMusicAudioMarkerData;
    // Unsetup removes this handler. Its null check covers an Unsetup that runs before LateSetup.
    _kitchenMusicAudioMarkerData.OnMarkerTrigger += OnAudioMarker;
  }

  public override void Unsetup () {

    if (_kitchenMusicAudioMarkerData != null) {
      _kitchenMusicAudioMarkerData.OnMarkerTrigger -= OnAudioMarker;
    }
  }

  // Tick

  public override void Tick () {
    // Availability runs first, so CanShoot sees this frame's queue and recycler counts.
    CheckAvailablityTick ();
    CheckShootabilityTick ();

    if (lid.IsOpen ()) {
      particles.StartSpitParticle ();
    } else {
      particles.StopSpitParticle ();
    }
  }

  private void OnAudioMarker () {
    // Half the shooting interval is used. When the lid is open and held but no toy may be shot,
    // the marker plays the shoot-out particle instead.
    float waitIntervall = CalculateShootingIntervall () / 2f;

    if (lid.IsOpen () && lid.IsTouch () && Time.time - _shootTimeStamp > waitIntervall && !CanShoot ()) {
      particles.PlayToyShootOut ();
    }
  }

  // Public API

  public void Register (KitchenToy toy) {
    // Active toys count as in the scene. Inactive ones go straight into the queue with the lid
    // receive animation.
    if (toy.gameObject.activeSelf) {
      AddToActive (toy);
    } else {
      AddToQueue (toy, true);
    }
  }

  private void PrepareToyForQueue (KitchenToy toy, bool isAddedToQueue) {
    // Queued toys are inactive, kinematic and have no colliders; leaving the queue reverses all
    // three.
    toy.EnableColliders (!isAddedToQueue);
    toy._rigidbody.isKinematic = isAddedToQueue;
    toy.gameObject.SetActive (!isAddedToQueue);
  }

  public void AddToQueue (KitchenToy toy, bool animate = true) {
    PrepareToyForQueue (toy, true);

    // Add if no Contains
    if (!_disabledToys.Contains (toy)) {
      _disabledToys.Add (toy);
      toy.OnRecycle ();
      toy.EnableColliders (false);

      if (animate) {
        lid.PlayRecieveToy ();
      }
    }

    // Remove if Contains
    if (_activeToys.Contains (toy)) {
      _activeToys.Remove (toy);
    }
  }

  public void AddToActive (KitchenToy toy) {
    _activeToys.Add (toy);
  }

  public List<KitchenToy> GetActiveToys () {
    // This returns the live list, so changes made by a caller affect the dispenser.
    return _activeToys;
  }

  public KitchenToy GetToy (ToyShapeEnum toyShape) {
    // A toy of this shape already in the scene is preferred. Otherwise the first queued match is
    // reactivated and tracked as active. Toys in the recycler are not searched, and the result is
    // null if nothing matches.
    for (int i = 0; i < _activeToys.Count; i++) {
      KitchenToy toy = _activeToys[i];
      if (toy.toyShape == toyShape) {
        return toy;
      }
    }

    for (int i = 0; i < _disabledToys.Count; i++) {
      KitchenToy toy = _disabledToys[i];
      if (toy.toyShape == toyShape) {
        _activeToys.Add (toy);
        return RemoveFromQueueAt (i);
      }
    }

    return null;
  }

  public void CleanPlayArea () {
    AddAllToQueue (false);
  }

  private void AddAllToQueue (bool animate = true) {
    // The loop goes backwards because AddToQueue removes each toy from _activeToys.
    for (int i = _activeToys.Count - 1; i >= 0; i--) {
      AddToQueue (_activeToys[i], animate);
    }
  }

  // Other methodes
  private void CheckAvailablityTick () {
    // Check for non available toys
    for (int i = _activeToys.Count - 1; i >= 0; i--) {
      KitchenToy toy = _activeToys[i];

      if (!toy.gameObject.activeSelf) {
        AddToQueue (toy);
      }
    }

    // See if toys need to be recycled
    if (NumbAvalableToysInQueue () < KitchenToyDispenser.AVAILABLE_POOL_SIZE) {
      TriggerRecycle ();
    }

    if (NumbActiveToys () > _maxNumberOfToys) {
      TriggerRecycle ();
    }
  }

  private void CheckShootabilityTick () {
    float intervall = CalculateShootingIntervall ();

    // A held, open lid keeps shooting. _shootTimeStamp is set by ShootToy.
    if (lid.IsOpen () && lid.IsTouch () && Time.time - _shootTimeStamp > intervall && CanShoot ()) {
      ShootToy ();
    }
  }
  // Queue methods

  private void InitQueue () {
    for (int i = 0; i < _activeToys.Count; i++) {
      KitchenToy toy = _activeToys[i];

      if (toy.IsAvailableForRecycling ()) {
        // AddToQueue takes the toy out of _activeToys, so the next one moves into this index.
        AddToQueue (toy);
        i--;
      }

      // Filling stops once the reserve reaches the pool size.
      if (NumbAvalableToysInQueue () >= KitchenToyDispenser.AVAILABLE_POOL_SIZE) {
        break;
      }
    }
  }

  private void TriggerRecycle () {
    // Add to recycle
    for (int i = 0; i < _activeToys.Count; i++) {
      KitchenToy toy = _activeToys[i];

      if (toy.IsAvailableForRecycling ()) {
        recycler.Add (toy);
        _activeToys.RemoveAt (i);
        break;
      }
    }
  }

  private KitchenToy GetNextToyFromDisabled () {
    if (_disabledToys.Count == 0) {
      return null;
    }

    // Toys are taken from the front, so the queue is first in, first out.
    return RemoveFromQueueAt (0);
  }

  public bool CanShoot () {
    // Shooting needs a reserve of at least AVAILABLE_POOL_SIZE. It is also refused when the scene
    // is full with nothing recyclable, for example 30 active toys with none recyclable. With
    // exactly 11 queued, one shot leaves 10, and the next Tick hands a recyclable active toy to
    // the recycler.
    if (NumbAvalableToysInQueue () < KitchenToyDispenser.AVAILABLE_POOL_SIZE || (NumbActiveToys () >= _maxNumberOfToys && NumbActiveRecycableToys () == 0)) {
      return false;
    }

    return true;
  }

  private KitchenToy GetNextToy () {
    if (!CanShoot ()) {
      return null;
    }

    // This can still return null when CanShoot passes, if the reserve sits in the recycler, since
    // only _disabledToys is drawn from.
    KitchenToy toyFromQueue = GetNextToyFromDisabled ();
    if (toyFromQueue != null) {
      return toyFromQueue;
    }

    return null;
  }

  public KitchenToy ShootToy () {
    // The timestamp is set before the null check, so a failed attempt still delays the next shot
    // from a held lid.
    _shootTimeStamp = Time.time;
    KitchenToy nextToy = GetNextToy ();

    if (nextToy == null) {
      return null;
    }

    if (_source == null) {
      _source = SingleBehaviour<SimplyAudio>.Instance.PlayEffect (AudioHub.kitchen.toyDispenserRelease);
    }

    // The release sound restarts only after the previous one has stopped, so rapid shots don't
    // stack it.
    if (_source != null && !_source.Source.isPlaying) {
      _source = SingleBehaviour<SimplyAudio>.Instance.PlayEffect (AudioHub.kitchen.toyDispenserRelease);
    }

    shooter.ShootToy (nextToy);

    // The achievement is reported once per dispenser instance.
    if (!_isShotAchievement) {
      Achievements.SetAchievementCompleted (Achievements.AchievementsList.toySpitt);
      _isShotAchievement = true;
    }

    return nextToy;
  }

  public void RecycleToy (KitchenToy toy) {
    // Unlike TriggerRecycle, this path does not check IsAvailableForRecycling.
    recycler.Add (toy);
    _activeToys.Remove (toy);
  }

  private KitchenToy RemoveFromQueueAt (int index) {
    KitchenToy toy = _disabledToys[index];
    _disabledToys.RemoveAt (index);
    PrepareToyForQueue (toy, false);

    return toy;
  }

  // Touch
  private void OnTouch (List<STTouch> touches) {
    // With no lid touch held, the first unused press whose ray hits the lid collider within 100
    // units is claimed. Marking it Used stops later handlers from taking it.
    if (_lidTouch == null) {
      for (int i = 0; i < touches.Count; i++) {
        STTouch touch = touches[i];

        // Calling touch.ToRay is not performant (creates a new object every time instead of using referecne)
        if (touch.State == STTouchState.Press && !touch.Used && _lidCollider.Raycast (touch.ToRay (), out RaycastHit hit, 100f)) {
          touch.Used = true;

          _lidTouch = touch;
          lid.RegisterTouch (touch);

          if (_lidTouch.State == STTouchState.Press) {
            AudioManager.PlayEffect (AudioHub.kitchen.toyDispenserGrab, _lidTouch);
          }

          break;
        }
      }
    } else {
      // Releases that are not taps only clear the touch, because held shooting runs in
      // CheckShootabilityTick. A tap shoots once, or plays a short particle when no toy may be
      // shot.
      if (_lidTouch.State == STTouchState.Release) {
        lid.ClearTouch ();

        if (_lidTouch.Tapped) {
          if (CanShoot ()) {
            ShootToy ();
          } else {
            particles.PlayToyShootOut (.05f);
          }
        }

        _lidTouch = null;
      }
    }
  }

  private int CalculatingMaxNumberOfToys () {
    return MAX_TOYS_IN_SCENE;
  }
}
