/*
 * Manages a fixed pool of draggable liquid balloons that queue along a rail, are introduced along
 * a spline, and are then shot or recycled. Init builds the pool once. CreateNewShootable takes a
 * free object, recycling the oldest active one when the pool is full, and appends it to
 * _activeShootables; RecycleShootable returns it to the pool. The order of _activeShootables is
 * the rail order, because UpdateAllActiveTargetPositions gives each balloon its list index as its
 * slot. Tick squashes balloons lined up with the one being dragged and, once the camera settles on
 * the throwing view, plays staggered bounce sequences as reminders.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShootablePool : MasterBehaviour
{
    [Header("Shooting")]
    public GameObject shootablePrefab;
    public GameObject jiggleBonePrefab;
    /// <summary>
    /// Also the limit on active balloons: once this many are active, the oldest is recycled before
    /// a new one is taken.
    /// </summary>
    public int shootablePoolCount = 5;
    public float shootingTime = 0.8f;

    [Header("Dropping")]
    public AnimationCurve dropOnCancelCurve;
    public float shootOverViewportThreshold = 0.6f;
    public float dropTime = 0.4f;
    
    [Header("Balloon Introduction (Spline)")]
    public PlaygroundSplines.PlaygroundSpline splinePath;
    public AnimationCurve introductionSpeedCurve;
    public float introductionTime = 1f;

    public float ballWidth = 0.05f;

    [Header("Lane Stacking")]
    public float laneStackingTime = 0.5f;
    public AnimationCurve laneStackingRollCurve;
    public AnimationCurve laneStackingInteruptionCurve;

    [System.NonSerialized]
    public LabMonster labMonster;
    [System.NonSerialized]
    public MonsterShootTarget monsterShootTarget;

    [System.NonSerialized]
    public ParticleEffectGroup particleEffects;
    [System.NonSerialized]
    public TrailEffectGroup trailEffects;

    [System.NonSerialized]
    public CameraController cameraController;

    [System.NonSerialized]
    public ParticleEffectPooled potionHitParticleEffect;
    [System.NonSerialized]
    public TrailEffectPooled potionTrails;

    /// <summary>
    /// Built in Init; entries are reused afterwards, never added or removed.
    /// </summary>
    private ShootableLiquidObject[] _shootablesPool;
    /// <summary>
    /// Balloons in use, oldest first; a balloon's index here is its rail slot.
    /// </summary>
    private List<ShootableLiquidObject> _activeShootables = new List<ShootableLiquidObject>();
    /// <summary>
    /// Camera id seen on the previous Tick, used to notice camera switches.
    /// </summary>
    private int _cameraCurrentID;
    
    [Header("Bounce feedback")]
    public AnimationCurve[] bounceSequenceCurves;
    /// <summary>
    /// Seconds since the last reminder; OnShoot sets it to -20, which pushes the next reminder back
    /// by 20 seconds.
    /// </summary>
    private float _lastBounceTime = -1f;
    /// <summary>
    /// Evaluated at the reminder count, giving the wait in seconds before each successive reminder.
    /// </summary>
    public AnimationCurve bounceReminderInterval;
    private int _bounceReminderIndex;

    /// <summary>
    /// -1 while no bounce sequence plays, otherwise the elapsed seconds of the current one.
    /// </summary>
    private float _bounceAnimationTime = -1f;
    private int _currentBounceSequence;
    private int _currentBounceBalloonIndex;
    private int _availableBalloonsToBounce;
    private float _bounceSequenceDuration;

    /// <summary>
    /// -1 while the camera is away from the throwing view, otherwise the seconds spent there.
    /// </summary>
    private float _inThrowingAreaTime;

    public override void Init()
    {
        // Skipped outside play mode so no pooled objects are instantiated in the editor.
        if (!Application.isPlaying) return;

        labMonster = Game.Instance.laboratoryRoom.labMonster;
        particleEffects = Game.Instance.laboratoryRoom.particleEffects;
        trailEffects = Game.Instance.laboratoryRoom.trailEffects;
        monsterShootTarget = GetComponentInChildren<MonsterShootTarget>();
        cameraController = Game.Instance.laboratoryRoom.cameraController;

        _shootablesPool = new ShootableLiquidObject[shootablePoolCount];
        for (int i = 0; i < _shootablesPool.Length; ++i)
        {
            // Each pooled balloon gets its own jiggle bone object, kept disabled; the balloon
            // starts inactive and marked available until CreateNewShootable activates it.
            GameObject go = Instantiate(shootablePrefab, transform);
            go.name = shootablePrefab.name + i;
            ShootableLiquidObject shootable = go.GetComponent<ShootableLiquidObject>();
            shootable.isAvailable = true;
            shootable.poolRef = this;
            shootable.introPathRef = splinePath;

            shootable.colliderRef = go.GetComponent<Collider>();

            GameObject jbObj = Instantiate(jiggleBonePrefab, transform);
            shootable.jiggleBoneRef = jbObj.GetComponent<JiggleBone>();
            shootable.jiggleBoneRef.SetEnabled(false, Vector3.one);

            _shootablesPool[i] = shootable;

            go.SetActive(false);
        }
    }

    public override void Setup()
    {
        // Relies on the effect groups fetched in Init, so Init must have run first.
        potionHitParticleEffect = particleEffects.GetEffect("PotionHit");
        potionTrails = trailEffects.GetEffect("Balloon");
    }

    public override void LateSetup()
    {
        _cameraCurrentID = cameraController.GetCameraCurrentID();
    }

    public override void Tick()
    {
        int camId = cameraController.GetCameraCurrentID();
        // On a switch back to camera 0 the targets are refreshed at once; they are also refreshed
        // below on every tick.
        if (camId != _cameraCurrentID)
        {
            if (camId == 0)
            {
                UpdateAllActiveTargetPositions();
            }
            _cameraCurrentID = camId;
        }        

        UpdateAllActiveTargetPositions();

        int dragIndex = -1;
        Vector2 dragPos = Vector2.zero;

        // find if there is a dragged balloon
        for (int i = 0; i < _activeShootables.Count; i++)
        {
            if(_activeShootables[i].PlayerIsDragging())
            {
                dragIndex = i;
                dragPos = new Vector2(_activeShootables[i].transform.position.x, _activeShootables[i].transform.position.y);
            }
        }

        bool isIntroducing = false;

        //start squashing at the dragged balloon
        for (int i = 0; i < _activeShootables.Count; i++)
        {
            var shootable = _activeShootables[i];

            if(dragIndex > -1)
            {
                if (!shootable.PlayerIsDragging() && !shootable.IsIntroducing())
                {
                    Vector3 targetPos = shootable.GetCurrentTargetPosition();

                    float verticalDist = Mathf.Abs(dragPos.y - targetPos.y);
                    float horizontalDist = Mathf.Abs(dragPos.x - targetPos.x);

                    bool isCLoseEnough = verticalDist < ballWidth * 0.8f;
                    bool isAligned = horizontalDist < ballWidth * 0.5f;

                    if (isCLoseEnough && isAligned)
                    {
                        shootable.SetSquashTarget((1f - (verticalDist / (ballWidth * 0.8f))) * 0.2f);
                    }
                }
                else
                {
                    shootable.offsetPositionX = 0f;
                }

                // Recorded only inside the drag branch, so it stays false whenever nothing is
                // dragged.
                if(shootable.IsIntroducing())
                {
                    isIntroducing = true;
                }
            }
            else
            {
                shootable.offsetPositionX = 0f;
            }
        }

        // INTRODUCTION FEEDBACK (bounces)

        var cameraTargetController = Game.Instance.laboratoryRoom.labCCameraTargetController;
        // Reminders run only while camera 1 is active and its transition has finished.
        if ((cameraTargetController.GetCameraCurrentID() == 1) && cameraTargetController.CameraTimeIsOne())
        {
            // First tick in the throwing view after being away: restart the timer and the reminder
            // schedule.
            if (_inThrowingAreaTime < 0f)
            {
                _inThrowingAreaTime = 0f;
                _lastBounceTime = 0f;
                _bounceReminderIndex = 0;
            }

            float oldTime = _inThrowingAreaTime;

            // Time in the area pauses while a balloon is being introduced, which delays the first
            // bounce.
            if(!isIntroducing)
            {
                _inThrowingAreaTime += Time.deltaTime;
            }

            if (_activeShootables.Count > 1)
            {
                bool newReminder = false;
                // Reminders count down only while no sequence plays; the interval curve is read at
                // the reminder count, so the wait can change from one reminder to the next.
                if (_bounceAnimationTime == -1f)
                {
                    _lastBounceTime += Time.deltaTime;
                    if (_lastBounceTime >= bounceReminderInterval.Evaluate(_bounceReminderIndex))
                    {
                        _bounceReminderIndex++;
                        _lastBounceTime = 0f;
                        newReminder = true;
                    }
                }

                // A sequence starts once when the time in the area crosses 0.5 seconds, and again
                // on each reminder.
                if ((oldTime < 0.5f && _inThrowingAreaTime >= 0.5f) || newReminder)
                {
                    _currentBounceSequence = Random.Range(0, bounceSequenceCurves.Length);
                    _bounceSequenceDuration = bounceSequenceCurves[_currentBounceSequence].Duration();

                    _bounceAnimationTime = 0f;
                    _currentBounceBalloonIndex = 0;
                    // Captured at start so the stagger thresholds stay fixed; the Count > 1 guard
                    // above keeps the divisor below from being zero.
                    _availableBalloonsToBounce = _activeShootables.Count;
                }
            }
        }
        else
        {
            _inThrowingAreaTime = -1f;
            _bounceAnimationTime = -1f;
        }

        if (_bounceAnimationTime >= 0f)
        {
            _bounceAnimationTime += Time.deltaTime;

            float currentCurveTime = bounceSequenceCurves[_currentBounceSequence].Evaluate(_bounceAnimationTime);

            // At most one balloon starts bouncing per tick, once the curve passes its share: with
            // 4 balloons the thresholds are 0, 1/3, 2/3 and 1, so index 0 bounces at once and the
            // last when the curve reaches 1.
            if (currentCurveTime >= _currentBounceBalloonIndex / (_availableBalloonsToBounce - 1f))
            {
                var shootable = _activeShootables[_currentBounceBalloonIndex];

                if (shootable != null)
                {
                    var liquidBalloon = shootable.GetLiquidBalloon();

                    if (liquidBalloon != null)
                    {
                        liquidBalloon.Bounce(1f);
                    }
                }

                _currentBounceBalloonIndex++;
            }

            // The sequence ends when its curve duration has passed, every balloon has bounced, or
            // a drag begins.
            if (_bounceAnimationTime > _bounceSequenceDuration || _currentBounceBalloonIndex >= _activeShootables.Count
                || dragIndex > -1)
            {
                _bounceAnimationTime = -1f;
            }
        }
    }

    public void OnShoot(ShootableLiquidObject shootable)
    {
        _lastBounceTime = -20f;

        // A shot ends the throwing tutorial flag in the save data.
        Game.Instance.laboratoryRoom.labSaveData.IsDoingThrowingTutorial(false);
    }

    public void TryRecycleFirstIfNeeded()
    {
        // With the default pool of 5 this fires at 5 active balloons, freeing the oldest at index
        // 0 so GetAvailableShootable finds a slot.
        if (_activeShootables.Count > shootablePoolCount - 1)
        {
            var target = _activeShootables[0];
            // Targets are set from the current order before the removal shifts every later index
            // down by one.
            UpdateAllActiveTargetPositions();
            RecycleShootable(target);
        }
    }

    public ShootableLiquidObject CreateNewShootable(Liquid liquid)
    {
        TryRecycleFirstIfNeeded();

        var shootable = GetAvailableShootable();
        shootable.isAvailable = false;

        // Runs before the new balloon is added, so only the existing balloons receive slots here.
        UpdateAllActiveTargetPositions();

        shootable.Reset();
        _activeShootables.Add(shootable);

        shootable.gameObject.SetActive(true);

        // Each activation takes a trail from the shared trail pool, passing this balloon's
        // transform, and leaves it stopped.
        shootable.trailRef = potionTrails.GetNext(shootable.transform);
        shootable.trailRef.Stop();

        return shootable;
    }

    public void StartIntroduction(ShootableLiquidObject shootable, bool isLoadedBalloon = false)
    {
        if (shootable != null)
        {
            shootable.enabled = true;

            Rigidbody rb = shootable.GetComponent<Rigidbody>();
            // Kinematic body and trigger collider stop physics from pushing the balloon while it
            // follows the intro path.
            rb.isKinematic = true;
            shootable.colliderRef.isTrigger = true;

            shootable.StartIntroduction(_activeShootables.Count, !isLoadedBalloon);

            // Save data is written only for newly made balloons, not ones restored by
            // SetBalloonsOnRail.
            if (!isLoadedBalloon)
            {
                Game.Instance.laboratoryRoom.UpdateSaveData();
            }
        }
    }

    /// <summary>
    /// Nudges the second-, third- and fourth-last balloons by 0.05, 0.1 and 0.05, peaking in the
    /// middle; with 5 active that is indices 3, 2 and 1, and nothing happens with 2 or fewer.
    /// </summary>
    public void BounceLeft()
    {
        int activeCount = _activeShootables.Count;
        if(activeCount > 2)
        {
            _activeShootables[activeCount-2].introBouncePositionX = 0.05f;
            _activeShootables[activeCount - 3].introBouncePositionX = 0.1f;
            if(activeCount > 3)
            {
                _activeShootables[activeCount - 4].introBouncePositionX = 0.05f;
            }
        }
    }

    /// <summary>
    /// Returns the first free object in pool order, or null when every one is taken.
    /// </summary>
    private ShootableLiquidObject GetAvailableShootable()
    {
        for (int i = 0; i < _shootablesPool.Length; ++i)
        {
            ShootableLiquidObject target = _shootablesPool[i];
            if (target.isAvailable)
            {
                return target;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns mixes in rail order, skipping balloons without a mix, so the list can be shorter
    /// than the active count.
    /// </summary>
    public List<LabMix> GetOnRailBalloonMixes()
    {
        List<LabMix> outList = new List<LabMix>(_activeShootables.Count);
        for(int i = 0; i < _activeShootables.Count; ++i)
        {
            var shootable = _activeShootables[i];
            if(shootable.HasLabMix())
            {
                outList.Add(shootable.GetLabMix());
            }
        }

        return outList;
    }

    /// <summary>
    /// Restores balloons from saved mixes in order; each prefers the ball hanging in the liquid
    /// tube and falls back to a new pooled balloon, recycling first so the active count stays
    /// within the pool size.
    /// </summary>
    public void SetBalloonsOnRail(List<LabMix> labMixes)
    {
        Liquid liquid = new Liquid();
        liquid.color = Color.red;

        for (int i = 0; i < labMixes.Count; ++i)
        {
            TryRecycleFirstIfNeeded();

            ShootableLiquidObject shootable = Game.Instance.laboratoryRoom.liquidTube.ReleaseHangingBall();
            if (shootable == null)
            {
                shootable = CreateNewShootable(liquid);
            }
            shootable.SetLabMix(labMixes[i]);
            // The balloon colour is set to opaque white after its mix is applied.
            shootable.GetLiquidBalloon().liquid.color = new Color(1f, 1f, 1f, 1f);
            StartIntroduction(shootable, true);
        }
    }

    /// <summary>
    /// The remaining balloons keep their old targets until UpdateAllActiveTargetPositions runs
    /// again, which Tick does every frame.
    /// </summary>
    public void RecycleShootable(ShootableLiquidObject shootableObject)
    {
        shootableObject.isAvailable = true;
        shootableObject.canGrab = false;

        shootableObject.gameObject.SetActive(false);
        shootableObject.GetComponent<LiquidBalloon>().Reset();

        shootableObject.trailRef.Stop();
        shootableObject.Recycle();

        _activeShootables.Remove(shootableObject);
    }

    /// <summary>
    /// Each balloon's slot is its list index, so the oldest sits at slot 0.
    /// </summary>
    public void UpdateAllActiveTargetPositions()
    {
        for(int i = 0; i < _activeShootables.Count; ++i)
        {
            ShootableLiquidObject shootable = _activeShootables[i];
            shootable.UpdateTargetPosition(i);
        }
    }

    public int ActiveShootableCount()
    {
        return _activeShootables.Count;
    }

    /// <summary>
    /// False while any active balloon is introducing or in flight; true when none is active.
    /// </summary>
    public bool IsReadyForCreatingNewShootable()
    {
        var count = _activeShootables.Count;

        for (int i = 0; i < count; ++i)
        {
            ShootableLiquidObject shootable = _activeShootables[i];
            if (shootable.IsIntroducing() || shootable.IsShooting())
            {
                return false;
            }
        }
        return true;
    }

    public bool HasIntroducingShootable()
    {
        var count = _activeShootables.Count;

        for (int i = 0; i < count; ++i)
        {
            var shootable = _activeShootables[i];
            if (shootable.IsIntroducing())
            {
                return true;
            }
        }

        return false;
    }

    public bool HasShootingShootable()
    {
        var count = _activeShootables.Count;

        for (int i = 0; i < count; ++i)
        {
            var shootable = _activeShootables[i];
            if (shootable.IsShooting())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Finds the active balloon owning the collider, ignoring ones already held by a touch or in
    /// flight; null if none matches.
    /// </summary>
    public ShootableLiquidObject GetActiveShootableLiquidObject(Collider col)
    {
        var count = _activeShootables.Count;

        for (int i = 0; i < count; ++i)
        {
            var shootable = _activeShootables[i];
            if (col == shootable.colliderRef && !shootable.HasTouch() && !shootable.IsShooting())
            {
                return shootable;
            }
        }

        return null;
    }

    /// <summary>
    /// Pushes a position out of a 0.8-ball-width circle around each other dragged balloon's touch
    /// point: with ballWidth 0.05 the radius is 0.04, so a point 0.01 away moves 0.03 further out,
    /// landing on the circle. No push happens with two or fewer active balloons.
    /// </summary>
    public Vector2 ClampFromHeldShootables(ShootableLiquidObject compareShootable, Vector2 comparePos)
    {
        float minDist = ballWidth * 0.8f;
        if (_activeShootables.Count > 2)
        {
            for (int i = 0; i < _activeShootables.Count; i++)
            {
                ShootableLiquidObject checkActiveBalloon = _activeShootables[i];
                if (checkActiveBalloon != null
                    && compareShootable != checkActiveBalloon
                    && checkActiveBalloon.PlayerIsDragging())
                {
                    Vector2 checkPos = checkActiveBalloon.TouchWorldPosition();
                    float dist = Vector2.Distance(comparePos, checkPos);
                    if (dist < minDist)
                    {
                        Vector2 dirAway = (comparePos - checkPos).normalized * (minDist - dist);
                        comparePos += new Vector2(dirAway.x, dirAway.y);
                    }
                }
            }
        }
        return comparePos;
    }
}
