/*
 * Grows the fruit-pot plant from two energy levels, one for the sun and one for the moon, each
 * kept in the range 0..1 and stored on the plant as offsetGrowFactor and glowGrowFactor. Each Tick
 * reads both values back from the plant and checks whether each body is orbiting. An orbiting body
 * raises its level according to its angle around the pot, and a body that is not orbiting drains
 * its level by one per second. The new levels drive the plant, the arcing energy particles, the
 * bulb's flower particles and the receiving-energy sounds. Setup must run before Tick, and Tick
 * marks the step Completed once the plant is fully grown.
 */
using System;
using UnityEngine;

[Serializable]
public class TopFloorFruitPotGrowing : TopFloorFruitPotSequenciableSubComponent {
    /// <summary>
    /// Draws the particle arc between one astronomical body and the plant bulb. It streams at the
    /// original rate while the body orbits, and only sends out small manual bursts while it does
    /// not.
    /// </summary>
    private class EnergyParticles {
        // data
        public Transform transform;
        public ParticleSystem particles;
        [NonSerialized] private ParticleSystem.ShapeModule _shape;
        [NonSerialized] private ParticleSystem.EmissionModule _emission;
        /// <summary>
        /// Maps the body-to-bulb distance to a multiplier for the size of each manual burst.
        /// </summary>
        [NonSerialized] private AnimationCurve _distToPlantToRateMultiplierCurve;
        // runtime
        private float _originalRateModifier;
        private float _lastParticleEmitTime;

        public EnergyParticles(Transform transform, ParticleSystem particles) {
            this.transform = transform;
            this.particles = particles;
            _shape = particles.shape;
            _emission = particles.emission;
            _originalRateModifier = _emission.rateOverTimeMultiplier;
            // Reads the curve through the game singleton instead of taking it as a constructor
            // argument.
            _distToPlantToRateMultiplierCurve = Game.Instance.topFloor.fruitPot.growingSequence.distanceToPlantEmitCountCurve;
        }

        public void Tick(Vector3 plantPos) {
            // move transform
            Vector3 pos = transform.position;
            Vector3 dif = pos - plantPos;
            // Turns the horizontal part of the offset 90 degrees around the y axis, so the system
            // faces across the body-to-bulb line instead of along it.
            Vector3 angleVector = new Vector3(dif.z, dif.y, -dif.x);
            particles.transform.SetPositionAndRotation((plantPos + pos) * 0.5f, Quaternion.LookRotation(angleVector, Vector3.Cross(dif, angleVector)));
            // The system sits at the midpoint, so half the distance is the gap from there to
            // either end.
            _shape.radius = dif.magnitude * 0.5f;

            // noew check manual emit particles
            if (_isEmiting && !_isOrbiting && Time.time > _lastParticleEmitTime) {
                float dist = Vector3.Distance(plantPos, pos);
                float distRateMultiplier = _distToPlantToRateMultiplierCurve.Evaluate(dist);
                particles.Emit((int)(UnityEngine.Random.Range(1, 3) * distRateMultiplier));
                _lastParticleEmitTime = Time.time + UnityEngine.Random.Range(0.25f, 0.75f);
            }
        }

        /// <summary>
        /// Starts as true, so the first SetOrbiting(false) counts as a change and sets the rate to
        /// zero.
        /// </summary>
        private bool _isOrbiting = true;

        /// <summary>
        /// Enabling only activates the object, because Play happens in SetOrbiting. Disabling stops
        /// the system.
        /// </summary>
        public void SetEmission(bool isEmiting) {
            if (isEmiting != _isEmiting) {
                _isEmiting = isEmiting;
                if (_isEmiting) {
                    particles.gameObject.SetActive(true);
                } else {
                    particles.Stop();
                }
            }
        }

        private bool _isEmiting = true;
        /// <summary>
        /// Returns true only on a switch into orbiting, which restores the original rate and emits
        /// a burst of 10. Switching out leaves the rate at zero, so only the manual bursts in Tick
        /// remain.
        /// </summary>
        public bool SetOrbiting(bool isOrbiting) {
            if (_isOrbiting != isOrbiting) {
                _isOrbiting = isOrbiting;
                particles.Play();
                if (_isOrbiting) {
                    _emission.rateOverTimeMultiplier = _originalRateModifier;
                    particles.Emit(10);
                    return true;
                }
                _emission.rateOverTimeMultiplier = _originalRateModifier * 0;
            }
            return false;
        }
    }

    // inspector
    public AnimationCurve angleToVisibilityFactorCurve;
    public AnimationCurve angleToGrowIndicatorFactorCurve;
    public AnimationCurve astroPowerToParticleRateMultiplierCurve;
    public AnimationCurve distanceToPlantEmitCountCurve;

    //runtime
    [NonSerialized] public bool isSunOrbiting;
    [NonSerialized] public bool isMoonOrbiting;
    private TopFloorFruitPotAstronomicalBody _moon;
    private TopFloorFruitPotAstronomicalBody _sun;

    private float _moonPower;
    private float _sunPower;

    // special particles
    private ParticleSystem _magicFlowerParticles;
    private float _magicFlowerParticlesOriginalEmission;
    private ParticleSystem.EmissionModule _magicFlowerParticlesEmission;

    /// <summary>
    /// Index 0 follows the moon and index 1 follows the sun. Tick relies on this order.
    /// </summary>
    private EnergyParticles[] _energyParticles;


    public override void Setup() {
        TopFloor topFloor = Game.Instance.topFloor;
        _moon = topFloor.fruitPotObjectManager.moon;
        _sun = topFloor.fruitPotObjectManager.sun;
        _magicFlowerParticles = topFloor.particlesHub.fruitPotParticles.flowerMagicParticles;
        var mainModule = _magicFlowerParticles.main;
        // Keeps the flower particles from starting by themselves, so only the power check in Tick
        // starts them.
        mainModule.playOnAwake = false;
        _magicFlowerParticlesEmission = _magicFlowerParticles.emission;
        _magicFlowerParticlesOriginalEmission = _magicFlowerParticlesEmission.rateOverTimeMultiplier;

        _energyParticles = new EnergyParticles[2];
        _energyParticles[0] = new EnergyParticles(_moon.transform, UnityEngine.Object.Instantiate(topFloor.particlesHub.fruitPotParticles.energizeFlowerParticlesPrefab));
        _energyParticles[1] = new EnergyParticles(_sun.transform, UnityEngine.Object.Instantiate(topFloor.particlesHub.fruitPotParticles.energizeFlowerParticlesPrefab));
    }

    public override void OnCompleted() {
        // plant is full grown
        // set plant to full growth just in case
        if (!fruitPot.plant.IsFullyGrown()) {
            fruitPot.plant.FullyGrow();
        }
        // Tick returns early once completed, so these zeroed factors stay as they are.
        fruitPot.plant.offsetGrowFactor = 0;
        fruitPot.plant.glowGrowFactor = 0;
        // disable special particles

        // cleanup
        _energyParticles[0].SetEmission(false);
        _energyParticles[1].SetEmission(false);
        isMoonOrbiting = false;
        isSunOrbiting = false;
        _magicFlowerParticles.Stop();
        // enable reaction object
        Game.Instance.topFloor.travellersManager.ReactionObject();
    }

    public override void OnActivated() {
        // enable special particles
        _magicFlowerParticles.gameObject.SetActive(true);
    }

    /// <summary>
    /// Tick reloads both powers from the plant factors, so these zeros are overwritten on the next
    /// tick.
    /// </summary>
    public override void OnResetMagicObject() {
        _sunPower = 0;
        _moonPower = 0;
        // disable special particles
        _magicFlowerParticles.gameObject.SetActive(false);
    }

    public override void Tick() {
        if (IsCompleted()) {
            return;
        }


        // The plant factors are the stored state, so any outside write to them, such as the
        // zeroing in OnCompleted, is picked up here.
        _sunPower = fruitPot.plant.offsetGrowFactor;
        _moonPower = fruitPot.plant.glowGrowFactor;

        bool isActive = state == TopFloorSequenceState.Active;

        isMoonOrbiting = isActive && IsAtroOrbiting(_moon);
        isSunOrbiting = isActive && IsAtroOrbiting(_sun);

        // An angle of 180 is kept when the body is not orbiting, and the grow indicator only uses
        // the angle when the moon is orbiting.
        float moonPowerDelta = 0f;
        float moonAngle = 180f;
        if (isMoonOrbiting) {
            moonAngle = GetAngle(_moon);
            // Gains twice the curve value per second. For example, a curve value of 0.5 gives +1
            // per second and fills the level from 0 to 1 in one second. A body that is not
            // orbiting drains at 1 per second.
            moonPowerDelta = 2 * angleToVisibilityFactorCurve.Evaluate(moonAngle);
        } else {
            moonPowerDelta = -1;
        }

        float sunPowerDelta = 0;
        float sunAngle = 180;
        if (isSunOrbiting) {
            sunAngle = GetAngle(_sun);
            sunPowerDelta = 2 * angleToVisibilityFactorCurve.Evaluate(sunAngle);
        } else {
            sunPowerDelta = -1;
        }

        // While the plant is hidden, the levels hold steady instead of changing.
        if (fruitPot.plant.IsPlantVisible()) {
            _moonPower += moonPowerDelta * Time.deltaTime;
            _sunPower += sunPowerDelta * Time.deltaTime;
        }

        _moonPower = Mathf.Clamp01(_moonPower);
        _sunPower = Mathf.Clamp01(_sunPower);

        // move special particles
        bool particleStateChanged = _energyParticles[0].SetOrbiting(isMoonOrbiting);
        // The sun call stays on the left of the OR, so it always runs even when the moon already
        // reported a change.
        particleStateChanged = _energyParticles[1].SetOrbiting(isSunOrbiting) || particleStateChanged;
        if (particleStateChanged) {
            _magicFlowerParticles.Emit(1);
        }

        if (isMoonOrbiting || isSunOrbiting) {
            // play effect
            if (!_isReceivingEnergy) {
                _isReceivingEnergy = true;
                AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.growingPlant_openBulbReceivingEnergyStartEffect);
            }
            // Called every tick while either body feeds the plant, handing back the source
            // returned on the previous call.
            _plantReceivingEnergyLoopSource = AudioManager.PlayLoop(SceneAudioHub.topFloorAudioHub.fruitPot.growingPlant_openBulbReceivingEnergyLoop, _plantReceivingEnergyLoopSource);
        } else if (_isReceivingEnergy) {
            // stop effect
            _isReceivingEnergy = false;
            AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.growingPlant_openBulbReceivingEnergyEndEffect);
        }

        // move particles
        bool plantVisible = fruitPot.plant.IsPlantVisible();
        _energyParticles[0].SetEmission(plantVisible);
        _energyParticles[1].SetEmission(plantVisible);

        Transform plantBulbTransform = fruitPot.plant.bulbTransform;
        // Targets a point half a unit along the bulb's up axis. The energy arcs and the flower
        // particles both use this point.
        Vector3 plantPos = plantBulbTransform.position + plantBulbTransform.up * 0.5f;
        for (int i = 0; i < _energyParticles.Length; i++) {
            _energyParticles[i].Tick(plantPos);
        }

        if (isActive && isMoonOrbiting) {
            fruitPot.plant.IncreaseGrowIndicator(angleToGrowIndicatorFactorCurve.Evaluate(moonAngle));
        }

        fruitPot.plant.offsetGrowFactor = _sunPower;
        fruitPot.plant.glowGrowFactor = _moonPower;

        bool isPlaying = _magicFlowerParticles.isPlaying;
        // Stops the system when both levels are zero instead of only lowering its rate to zero.
        if (_sunPower > 0 || _moonPower > 0) {
            if (!isPlaying) {
                _magicFlowerParticles.Play();
            }
        } else if (isPlaying) {
            // trying to stop instead of adjusting particles, for performance
            _magicFlowerParticles.Stop();
        }

        // Each level's term is weighted by 1 or 0.25, depending on the other body's orbit flag.
        // The sum runs from 0 to 2, and after halving it becomes a 0.2x to 2x multiplier. For
        // example, two curve values of 1 with both bodies orbiting give 2, which is Lerp(0.2, 2,
        // 1) = 2x the original rate.
        float rateMultiplier = astroPowerToParticleRateMultiplierCurve.Evaluate(_sunPower) * (isMoonOrbiting ? 1 : 0.25f);
        rateMultiplier += astroPowerToParticleRateMultiplierCurve.Evaluate(_moonPower) * (isSunOrbiting ? 1 : 0.25f);
        _magicFlowerParticlesEmission.rateOverTimeMultiplier = _magicFlowerParticlesOriginalEmission * Mathf.Lerp(0.2f, 2, rateMultiplier / 2f);

        // move particle system on bulb
        _magicFlowerParticles.transform.SetPositionAndRotation(plantPos, fruitPot.plant.bulbTransform.rotation);

        if (fruitPot.plant.IsFullyGrown()) {
            SetState(TopFloorSequenceState.Completed);
        }
    }

    /// <summary>
    /// A body counts as orbiting if its orbit is listed on the pot, or if it is within 2 units of
    /// the bulb.
    /// </summary>
    public bool IsAtroOrbiting(TopFloorFruitPotAstronomicalBody body) {
        bool contains = fruitPot.orbitingObjects.Contains(body.orbit);
        if (!contains) {
            contains = Vector3.Distance(body.transform.position, fruitPot.plant.bulbTransform.position) < 2;
        }

        return contains;
    }

    private SASource _plantReceivingEnergyLoopSource;
    private bool _isReceivingEnergy;
    /// <summary>
    /// Atan2(x, z) is the heading around the y axis measured from +z. Taking the absolute value
    /// folds left and right together, so the result lies in 0..180. A body along +z gives 0, along
    /// ±x gives 90, and along -z gives 180. This is measured from the pot, not from the bulb.
    /// </summary>
    private float GetAngle(TopFloorFruitPotAstronomicalBody body) {
        Vector3 objPos = body.transform.position;
        Vector3 plantPos = fruitPot.transform.position;
        Vector3 dif = objPos - plantPos;
        float angle = Mathf.Atan2(dif.x, dif.z) * Mathf.Rad2Deg;
        return Mathf.Abs(angle);
    }

}
