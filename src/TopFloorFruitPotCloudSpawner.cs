/*
 * Launches the fruit pot's cloud and drives the pot's tilting. A launch happens only on a drum
 * instrument marker trigger, and only when four things hold: spawning is enabled, the spawn delay
 * has run out, the object manager has finished its shoot-out chain, and the cloud is dead. Tick
 * advances several separate animation clocks, each idle at -1 and started at 0: the hole scale
 * pulse, a scale pulse per side spawner, the side-launch tilt and the release of the plant-pull
 * tilt. It combines the tilts into the magic object's rotation every frame. Setup must run first,
 * because it caches the cloud, particles and curve durations and subscribes the drum handler that
 * Unsetup removes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TopFloorFruitPotCloudSpawner : TopFloorMagicObjectSubComponent<TopFloorFruitPot>
{
    /// <summary>
    /// One side launch point: spawnPivot gives the launch position and direction, graphicsPivot
    /// receives the scale pulse, and soundNote sets the pitch of the launch sound through
    /// Utils.ComputeNotePitch.
    /// </summary>
    [Serializable]
    public class CloudSpawner
    {
        [Header("References")]
        public Transform spawnPivot;
        public Transform graphicsPivot;
        public int soundNote;

        /// <summary>
        /// -1 means idle; SpawnCloud sets it to 0 and Tick advances it until it passes the spawn
        /// scale curve's duration.
        /// </summary>
        [NonSerialized]
        public float spawnAnimationTime = -1;
    }

    [Header("References")]
    public CloudSpawner[] cloudSpawners;
    public TopFloorInstrument drumInstrument;

    ParticleSystem _puffParticles;

    [Header("Hole spawn scale animation")]
    public Vector2AnimationCurve holeSpawnScaleCurve;

    /// <summary>
    /// Written by Tick from holeSpawnScaleCurve while the hole animation runs; it keeps its last
    /// evaluated value after the animation stops.
    /// </summary>
    [NonSerialized]
    public Vector2 holeSpawnScale;
    float _holeSpawnAnimationDuration;
    float _holeSpawnAnimationTime = -1;

    [Header("Side spawn scale animation")]
    public Vector2AnimationCurve spawnScaleCurve;
    public Vector2AnimationCurve sideSpawnRotationCurve;
    float _spawnAnimationDuration;
    float _sideSpawnRotationAnimationDuration;
    float _sideSpawnRotationAnimationTime = -1;

    /// <summary>
    /// Horizontal axis built as (z, 0, -x) from a direction, so it lies at right angles to that
    /// direction in the XZ plane.
    /// </summary>
    Vector3 _sideSpawnRotationAxis;

    [Header("Release rotation animation")]
    public AnimationCurve releaseRotationAnimationCurve;
    float _releaseRotationAnimationSpeed = 1f;
    float _releaseRotationAnimationDuration;

    bool _canSpawn;
    bool _spawnFromSides;
    /// <summary>
    /// Next side spawner to use; SpawnFromSides starts it at 1, OnResetMagicObject sets it to 0,
    /// and each side launch advances it modulo the spawner count.
    /// </summary>
    int _cloudSpawnerIndex;

    /// <summary>
    /// Counts down only while it is zero or above, and launching needs it below zero; its default
    /// of 0 drops below zero after the first Tick.
    /// </summary>
    float _spawnTimer;
    /// <summary>
    /// Setup puts only the manager's single cloud here, so _spawnIndex computed modulo Count stays
    /// 0.
    /// </summary>
    List<TopFloorFruitPotCloud> _clouds;
    private TopFloorFruitPotCloud _cloud;
    private TopFloorFruitPotObjectManager _fruitPotObjectsManager;

    int _spawnIndex;

    Quaternion _plantPullRotation;
    bool _hasTouch;
    /// <summary>
    /// Clock for easing back from the plant-pull tilt: -1 when idle, reset to 0 when the plant
    /// touch ends.
    /// </summary>
    float _pullRotatationReleaseAnimationTime;

    float _rotationFactor = 1f;

    override public void Setup()
    {
        TopFloor topFloor = Game.Instance.topFloor;

        _cloud = topFloor.fruitPotObjectManager.cloud as TopFloorFruitPotCloud;
        _fruitPotObjectsManager = topFloor.fruitPotObjectManager;
        _puffParticles = topFloor.particlesHub.fruitPotParticles.cloudPuffParticles;

        // Durations are cached once; Tick compares each clock against its duration to know when to
        // stop.
        _spawnAnimationDuration = this.spawnScaleCurve.Duration();
        _holeSpawnAnimationDuration = this.holeSpawnScaleCurve.Duration();
        _sideSpawnRotationAnimationDuration = this.sideSpawnRotationCurve.Duration();
        _releaseRotationAnimationDuration = releaseRotationAnimationCurve.Duration();

        // start disabled
        _cloud.gameObject.SetActive(false);

        _clouds = new List<TopFloorFruitPotCloud>();
        _clouds.Add(_cloud);

        // Must be paired with the removal in Unsetup, or the handler stays subscribed to the
        // drum's marker events.
        drumInstrument.audioMarkerData.OnMarkerTrigger += OnDrumInstrumentMarkerTrigger;
    }

    public override void Unsetup()
    {
        drumInstrument.audioMarkerData.OnMarkerTrigger -= OnDrumInstrumentMarkerTrigger;
    }

    /// <summary>
    /// Hides the cloud, turns spawning off and returns to launches from the hole; the spawn timer
    /// and animation clocks keep their current values.
    /// </summary>
    public override void OnResetMagicObject()
    {
        _cloud.gameObject.SetActive(false);
        _canSpawn = false;
        _spawnFromSides = false;
        _cloudSpawnerIndex = 0;
    }

    /// <summary>
    /// Runs on every drum marker. For example, after SpawnFromSides the timer holds 1.5, so markers
    /// are ignored until about 1.5 seconds of Ticks have passed, and then still only while the
    /// previous cloud is dead.
    /// </summary>
    void OnDrumInstrumentMarkerTrigger()
    {
        bool isTimerReady = _canSpawn && _spawnTimer < 0;

        if (isTimerReady
            && _fruitPotObjectsManager.HasFinishedSpawning()
            && _cloud.IsDead())
        {
            SpawnCloud();
        }
    }

    override public void Tick()
    {
        // Once negative it stops changing, so any negative value means the delay is over.
        if (_spawnTimer >= 0)
        {
            _spawnTimer -= Time.deltaTime;
        }

        if (_holeSpawnAnimationTime >= 0)
        {
            _holeSpawnAnimationTime += Time.deltaTime;
            holeSpawnScale = holeSpawnScaleCurve.Evaluate(_holeSpawnAnimationTime);
            // The curve is evaluated before the end check, so the final frame samples slightly
            // past the duration.
            if (_holeSpawnAnimationTime > _holeSpawnAnimationDuration)
            {
                _holeSpawnAnimationTime = -1;
            }
        }

        // Detects when a touch on the plant starts or ends: ending starts the release clock at 0,
        // and a new touch cancels it.
        bool newHasTouch = magicObject.plant._touch != null;
        if (newHasTouch != _hasTouch)
        {
            _hasTouch = newHasTouch;
            if (!newHasTouch)
            {
                _pullRotatationReleaseAnimationTime = 0;
            }
            else
            {
                _pullRotatationReleaseAnimationTime = -1;
            }
        }

        Quaternion rotation = Quaternion.identity;
        // While the plant is held, the pot leans 10% of the way toward the bulb's world rotation,
        // and that lean is remembered. After release, LerpUnclamped blends from identity toward
        // the remembered lean by the release curve, so curve values above 1 or below 0 overshoot.
        if (_hasTouch || _pullRotatationReleaseAnimationTime >= 0)
        {
            if (_pullRotatationReleaseAnimationTime >= 0)
            {
                _pullRotatationReleaseAnimationTime += Time.deltaTime * _releaseRotationAnimationSpeed;
                rotation = Quaternion.LerpUnclamped(Quaternion.identity, _plantPullRotation, releaseRotationAnimationCurve.Evaluate(_pullRotatationReleaseAnimationTime));
                if (_pullRotatationReleaseAnimationTime > _releaseRotationAnimationDuration)
                {
                    _pullRotatationReleaseAnimationTime = -1;
                }
            }
            else
            {
                _plantPullRotation = Quaternion.Lerp(Quaternion.identity, magicObject.plant.bulbTransform.rotation, .1f);
                rotation = _plantPullRotation;
            }
        }

        if (_sideSpawnRotationAnimationTime >= 0)
        {
            _sideSpawnRotationAnimationTime += Time.deltaTime;
            if (_sideSpawnRotationAnimationTime > _sideSpawnRotationAnimationDuration)
            {
                _sideSpawnRotationAnimationTime = -1;
            }
            // The curve's x tilts about the side axis and its y turns about world forward; both
            // are applied on top of the pull rotation.
            Vector3 angles = sideSpawnRotationCurve.Evaluate(_sideSpawnRotationAnimationTime);

            rotation = Quaternion.AngleAxis(angles.x, _sideSpawnRotationAxis)
                * Quaternion.AngleAxis(angles.y, Vector3.forward)
                * rotation;
        }

        // Written every Tick, so the magic object returns to identity whenever no tilt is active.
        magicObject.transform.rotation = rotation;

        foreach (CloudSpawner cloudSpawner in cloudSpawners)
        {
            if (cloudSpawner.spawnAnimationTime >= 0)
            {
                cloudSpawner.spawnAnimationTime += Time.deltaTime;
                if (cloudSpawner.spawnAnimationTime > _spawnAnimationDuration)
                {
                    cloudSpawner.spawnAnimationTime = -1;
                }
                // Starts from unit scale each frame, with the curve's 2D value applied through
                // Add2D.
                Vector3 scale = Vector3.one;
                scale.Add2D(spawnScaleCurve.Evaluate(cloudSpawner.spawnAnimationTime));
                cloudSpawner.graphicsPivot.localScale = scale;
            }
        }
    }

    /// <summary>
    /// Always restarts the 1.5-second delay. Passing true also enables spawning and selects spawner
    /// 1 first; passing false switches back to hole launches but leaves spawning enabled.
    /// </summary>
    public void SpawnFromSides(bool spawnFromSides = true)
    {
        this._spawnFromSides = spawnFromSides;
        this._spawnTimer = 1.5f;

        if (_spawnFromSides)
        {
            SetSpawningEnabled(true);
            _cloudSpawnerIndex = 1;
        }
    }

    /// <summary>
    /// With disableCloud the current cloud is told to disappear; enabling spawning never re-shows a
    /// cloud by itself.
    /// </summary>
    public void SetSpawningEnabled(bool enabled, bool disableCloud = false)
    {
        this._canSpawn = enabled;

        if (disableCloud)
        {
            _cloud.Disappear();
        }
    }

    /// <summary>
    /// Starts the side tilt from outside; the axis is converted as in SpawnCloud, and
    /// startingOffset begins the clock partway into the curve.
    /// </summary>
    public void AnimateRotation(Vector3 axis, float startingOffset = 0, float rotationFactor = 1f)
    {
        _rotationFactor = rotationFactor;
        _sideSpawnRotationAxis = new Vector3(axis.z, 0, -axis.x);
        _sideSpawnRotationAnimationTime = startingOffset;
    }

    /// <summary>
    /// Launches from the pot hole with force 1, or from the next side spawner with force 3, playing
    /// a matching sound and a puff.
    /// </summary>
    void SpawnCloud()
    {
        _spawnIndex = (_spawnIndex + 1) % _clouds.Count;
        Transform origin = magicObject.pot.hole.spawnPivot;
        float force = 1;
        if (_spawnFromSides)
        {
            CloudSpawner cloudSpawner = cloudSpawners[_cloudSpawnerIndex];
            Vector3 axis = cloudSpawner.spawnPivot.position - magicObject.transform.position;
            this._sideSpawnRotationAxis = new Vector3(axis.z, 0, -axis.x);
            this._sideSpawnRotationAnimationTime = 0;
            this._rotationFactor = 1f;

            origin = cloudSpawner.spawnPivot;
            cloudSpawner.spawnAnimationTime = 0;
            // Mathf.Lerp clamps t, so axis.z of 0 or less gives pan 0.5 and 1 or more gives 1; for
            // example, axis.z 0.5 gives 0.75.
            float pan = Mathf.Lerp(.5f, 1, axis.z);
            float pitch = Utils.ComputeNotePitch(cloudSpawner.soundNote);
            AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.planting_shootCloudSideEffect, 0, pan, pitch);

            _cloudSpawnerIndex = (_cloudSpawnerIndex + 1) % cloudSpawners.Length;
            force = 3;
        }
        else
        {
            _holeSpawnAnimationTime = 0;
            AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.planting_shootCloudTopEffect);
        }

        // The puff is placed 0.6 units in front of the launch origin.
        _puffParticles.transform.position = origin.position + origin.forward * 0.6f;
        _puffParticles.Play();

        // The cloud is fired along the origin's forward direction, scaled by force.
        _clouds[_spawnIndex].SpawnAt(origin.position, origin.forward * force);
    }

    /// <summary>
    /// Returns the cloud at _spawnIndex, which is the one most recently launched.
    /// </summary>
    public TopFloorFruitPotCloud GetCloud()
    {
        return _clouds[_spawnIndex];
    }
}
