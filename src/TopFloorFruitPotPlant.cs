/*
 * Grows a potted plant through the stages listed in State, from hidden (None) to Sprout, three
 * bulb sizes and Fruit, and animates its stem, bulb, roots and seeds every frame. Setup must run
 * first: it caches original scales and creates per-instance materials. After that, Grow advances
 * the stage and starts timers that Tick then advances. A timer value of -1 means that animation is
 * idle. Tick builds the stem position and bulb scale by adding curve values, then runs two damped
 * springs, one for the bulb's up vector and one for its position pulled toward a touch. The touch
 * callbacks only set the _touch and tap fields that Tick reads.
 */
using UnityEngine;

[System.Serializable]
public class TopFloorFruitPotPlant : TopFloorMagicObjectSubComponent<TopFloorFruitPot>
{
    [Header("References")]
    public Transform bulbTransform;
    public Transform stemTransform;
    public Renderer stemRenderer;
    public PlantStem stem;

    /// <summary>
    /// Captured once in Setup. Each Tick rebuilds the bulb and stem scale from these values plus
    /// curve offsets, so the offsets never accumulate.
    /// </summary>
    private Vector3 _bulbOriginalLocalScale;
    private Vector3 _stemOriginalLocalScale;
    /// <summary>
    /// Spring state for the bulb's up vector. Tick overwrites the damping and target-strength
    /// fields with 20 and 500 every frame, so their initial values only matter before the first
    /// Tick.
    /// </summary>
    private Vector3 _bulbUp = Vector3.up;
    private Vector3 _bulbUpVelocity = new Vector3();
    private Vector3 _bulbGrowPosition;
    private float _bulbUpToTarget = 50f;
    private float _bulbUpDamping = 30f;

    [Header("Bulb")]
    public Animation bulbAnimation;

    [Header("Plant grow levels")]
    public PlantGrowLevel[] growLevels;
    public Vector2AnimationCurve levelAppearScaleCurve;
    public Vector2AnimationCurve levelDisappearScaleCurve;
    public AnimationCurve genericBulbBlendShapeLevelAppearAnimation;
    /// <summary>
    /// Set to 0 by Grow. Tick advances it and returns it to -1 once it passes
    /// _levelAppearAnimationDuration. IsFullyGrown tests for exactly -1.
    /// </summary>
    private float _levelAppearAnimationTime = -1f;
    private float _levelAppearAnimationDuration;

    [Header("Fruit Info")]
    public FruitPieceInfo[] fruitPieces;

    [Header("Roots")]
    public AnimationCurve rootGrowScaleCurve;
    public AnimationCurve rootGrowthCurve;
    public Root[] roots;
    public Material rootMaterial;
    /// <summary>
    /// _rootGrowAnimationTime starts at 0 in GrowRoots and drives every sub-root's scale.
    /// _rootGrowthTime is eased toward rootGrowthCurve and written to the root material's _Growth
    /// property.
    /// </summary>
    private float _rootGrowAnimationTime = -1f;
    private float _rootGrowthTime = -1f;
    private int _growthID;

    [Header("Seeds")]
    public Material seedMaterial;
    public BulbSeeds[] bulbSeeds;
    private int _moonPositionID;

    [Header("General")]
    public Vector2AnimationCurve growingIndicationCurve;
    public AnimationCurve growingRotationIndicationCurve;
    public Vector2AnimationCurve growingOffsetIndicationCurve;
    /// <summary>
    /// Blend weight from 0 to 1. Tick eases it toward 1 while the grow indicator is active and no
    /// level-appear animation is running, and toward 0 otherwise.
    /// </summary>
    private float _growingAnimationWeight = 0f;

    [Header("Sprout animation")]
    public AnimationCurve sproutStemOffsetCurve;
    public AnimationCurve sproutStemScaleCurve;
    public Vector2AnimationCurve sproutBulbScaleCurve;
    private float _sproutAnimationTime = -1f;

    [Header("Bulb appear animation")]
    public AnimationCurve bulbStemOffsetCurve;
    private float _bulbAnimationTime = -1f;

    [Header("Bulb idle animation")]
    public AnimationCurve bulbStemOffsetIdleCurve;
    public AnimationCurve bulbStemRotationIdleCurve;

    [Header("Growth animation")]
    public AnimationCurve overallGrowthOffsetCurve;
    public AnimationCurve overallGrowthScaleCurve;
    public AnimationCurve growthOffsetCurve;

    [Header("Stem disappear")]
    public AnimationCurve stemDisappearCurve;
    private float _stemDisappearAnimationTime = -1f;
    private float _stemDisappearDuration;

    [Header("Water interaction")]
    public Vector2AnimationCurve bulbWaterReactionCurve;
    /// <summary>
    /// While _bulbWateredTimer is positive, the reaction time runs freely. Afterwards it settles at
    /// the curve's end.
    /// </summary>
    private float _bulbwaterReactionAnimationTime = 0f;
    private float _bulbwaterReactionAnimationDuration;
    private float _bulbWateredTimer = 0f;

    [Header("Touch interaction")]
    public AnimationCurve distanceRemappingCurve;
    public AnimationCurve verticalDistanceRemapCurve;
    public Vector2AnimationCurve pullingBulbScaleCurve;
    public Vector2AnimationCurve onTouchScaleCurve;
    public Vector2AnimationCurve pullingBulbReachLimitScaleCurve;
    public AnimationCurve pullingBulbReachLimitOffsetCurve;
    private float _touchScaleAnimationTime = -1f;
    private float _touchScaleAnimationDuration;
    /// <summary>
    /// _touchPullMaxDistance is the end value of distanceRemappingCurve. A pull distance divided by
    /// it gives _touchPullNormalized, so 1 means the curve's last key has been reached.
    /// </summary>
    private float _touchPullDistanceLerped;
    private float _touchPullMaxDistance;
    /// <summary>
    /// These pull values are public and non-serialized so that other components can read the
    /// current pull state each frame.
    /// </summary>
    [System.NonSerialized]
    public float _touchPullReachedLimitWeight;
    [System.NonSerialized]
    public float _touchPullBasedOnDistanceFactor;
    [System.NonSerialized]
    public float _touchPullReachedLimitTime;
    [System.NonSerialized]
    public float _touchPullNormalized;
    [System.NonSerialized]
    public float _touchPullNonNormalized;
    /// <summary>
    /// The touch captured in OnTouchStart. It is cleared only by OnTouchEnd, or by ReleaseTouch
    /// through OnTouchEnd, for that same touch.
    /// </summary>
    [System.NonSerialized]
    public STTouch _touch;
    /// <summary>
    /// OnTouchEnd sets this to 0.5 after a tap or slide. While it counts down, Tick keeps the bulb
    /// reacting as if it were touched.
    /// </summary>
    private float _touchTappedTimer = 0;
    private float _touchTappedProxyAnimationTime;

    /// <summary>
    /// Set by IncreaseGrowIndicator. It scales how fast _growTime advances, and values above 0.9
    /// add a flicker in Tick.
    /// </summary>
    private float _growFactor = 1f;
    private State _state = State.None;
    private Material _stemMaterial;
    private int _topID;
    private int _growTimeID;
    /// <summary>
    /// _growTime only increases; it feeds the stem shader and the growing curves.
    /// _lastGrowTimeIndicator counts down from _keepGrowingTime, so the indicator lasts about three
    /// frames at 60 fps unless IncreaseGrowIndicator is called again.
    /// </summary>
    private float _growTime = 0;
    private float _lastGrowTimeIndicator = 0;
    /// <summary>
    /// Also used as the amplitude of the stem shake in Tick.
    /// </summary>
    private const float _keepGrowingTime = .05f;

    /// <summary>
    /// Spring state for the bulb's world position. It chases either the pull target or the rest
    /// position.
    /// </summary>
    private Vector3 _bulbTouchOffset = new Vector3();
    private Vector3 _bulbTouchVelocity = new Vector3();

    /// <summary>
    /// Set from outside this class; here they are only reset to 0. In bulb stages Tick calls Grow
    /// once both reach 1, and Grow zeroes them again, so each stage needs a fresh fill.
    /// </summary>
    [System.NonSerialized]
    public float offsetGrowFactor;
    [System.NonSerialized]
    public float glowGrowFactor;
    /// <summary>
    /// Compared with offsetGrowFactor each Tick to detect a rise from zero and a later decrease,
    /// which trigger the going-up and going-down sounds.
    /// </summary>
    private float _prevOffsetGrowFactor;
    private bool _hasPlayedGoingDownSound;
    private SASource _growIndicatorLoopSource;
    private SASource _growPlantLoopSource;
    /// <summary>
    /// ReleaseTouch turns this off around its OnTouchEnd call to suppress the release sound.
    /// </summary>
    private bool _doReleaseSound = true;

    private TopFloorFruitManager _fruitManager;
    private SASource _pullReachLimitLoopSource;

    public override void Setup()
    {
        _bulbOriginalLocalScale = bulbTransform.localScale;
        _stemOriginalLocalScale = stemTransform.localScale;
        // Renderer.material gives this renderer its own material instance, so the SetFloat calls
        // in Tick affect only this stem.
        _stemMaterial = stemRenderer.material;
        _topID = Shader.PropertyToID("_Top");
        _growTimeID = Shader.PropertyToID("_GrowTime");
        _moonPositionID = Shader.PropertyToID("_MoonPosition");
        _growthID = Shader.PropertyToID("_Growth");

        // Durations and the maximum pull distance come from the curves' extents. They are cached
        // here because Tick uses them every frame.
        _touchScaleAnimationDuration = this.onTouchScaleCurve.Duration();
        _touchPullMaxDistance = this.distanceRemappingCurve.EndValue();
        _bulbwaterReactionAnimationDuration = this.bulbWaterReactionCurve.Duration();

        _fruitManager = Game.Instance.topFloor.fruitManager;

        for (int i = 0; i < growLevels.Length; i++)
        {
            PlantGrowLevel growLevel = growLevels[i];

            growLevel.Setup();

        }

        // Copy the root material before Root.Setup runs, because each root assigns this copy as
        // its shared material and Tick writes _Growth to it.
        rootMaterial = new Material(rootMaterial);
        for (int i = 0; i < roots.Length; i++)
        {
            Root root = roots[i];
            root.plant = this;
            root.Setup();
        }

        // Every seed renderer shares this single copy, so the one SetVector in Tick updates the
        // moon position for all seeds without touching the asset.
        seedMaterial = new Material(seedMaterial);
        for (int i = 0; i < bulbSeeds.Length; i++)
        {
            BulbSeeds seed = bulbSeeds[i];
            Renderer[] renderers = seed.rowsPivot.GetComponentsInChildren<Renderer>();
            Vector3[] scales = new Vector3[renderers.Length];
            Transform[] tranforms = new Transform[renderers.Length];
            for (int j = 0; j < renderers.Length; j++)
            {
                Renderer rendererAux = renderers[j];
                rendererAux.sharedMaterial = seedMaterial;
                tranforms[j] = rendererAux.transform;
                scales[j] = tranforms[j].localScale;
            }

            seed.renderers = renderers;
            seed.originalScales = scales;
            seed.transforms = tranforms;
        }

        _levelAppearAnimationDuration = this.levelAppearScaleCurve.Duration();

        _stemDisappearDuration = this.stemDisappearCurve.Duration();

        // The stem needs plant set before Setup, because its first segment follows bulbTransform.
        stem.plant = this;
        stem.Setup();

        // The plant stays hidden until Grow reaches Sprout.
        SetPlantIsActive(false);
    }


    /// <summary>
    /// Returns the plant to State.None: stops the animation timers, zeroes the grow factors and
    /// restores each level's transform. It then poses the bulb with the clip of growLevels[1], so
    /// at least two levels must exist.
    /// </summary>
    public override void OnResetMagicObject()
    {
        _sproutAnimationTime = -1f;
        _levelAppearAnimationTime = -1f;
        _rootGrowAnimationTime = -1f;
        _bulbAnimationTime = -1f;
        _stemDisappearAnimationTime = -1f;
        _lastGrowTimeIndicator = 0;
        _growTime = 0;
        glowGrowFactor = 0;
        offsetGrowFactor = 0;
        _prevOffsetGrowFactor = 0;

        for (int i = 0; i < growLevels.Length; i++)
        {
            PlantGrowLevel growLevel = growLevels[i];
            growLevel.mainTransform.localScale = growLevel.originalLocalScale;
            growLevel.mainTransform.localRotation = growLevel.originalLocalRotation;
            growLevel.mainTransform.localPosition = growLevel.originalLocalPosition;
            // Lerping a level from itself at 1 sets its pivots and blend shapes back to their own
            // recorded originals.
            growLevel.LerpBlendShape(growLevel, 1f);
        }

        _state = State.None;

        SetPlantIsActive(false);

        // Play followed by Sample applies the clip's starting pose at once. Stop then halts
        // playback while keeping that pose.
        this.bulbAnimation.Play(growLevels[1].animationClip.name);
        this.bulbAnimation.Sample();
        this.bulbAnimation.Stop();

    }

    /// <summary>
    /// Runs every frame. It advances the timers, places and scales the stem, computes the bulb
    /// scale, springs the bulb's up vector and position, and ticks the stem. It can also call Grow
    /// when both grow factors are full.
    /// </summary>
    public override void Tick()
    {
        if (_sproutAnimationTime >= 0f)
        {
            _sproutAnimationTime += Time.deltaTime;
        }

        // Roots start exactly once per bulb-appear animation, when the timer crosses 0.9 s. For
        // example, a step from 0.88 to 0.905 triggers GrowRoots, and later frames do not.
        if (_bulbAnimationTime >= 0f)
        {
            float initialBulbTime = _bulbAnimationTime;
            _bulbAnimationTime += Time.deltaTime;
            const float bulbAnimationSnapTooth = .9f;
            if (initialBulbTime < bulbAnimationSnapTooth && _bulbAnimationTime >= bulbAnimationSnapTooth)
            {
                GrowRoots();
            }
        }

        if (_rootGrowAnimationTime >= 0f)
        {
            _rootGrowAnimationTime += Time.deltaTime;
            // Maps the stage to 0–1 along Sprout..Fruit. For example, BulbMedium (3) gives (3-1)/4
            // = 0.5. Root growth eases at speed 5, except at Fruit where it slows to 0.2.
            int maxIndex = (int)State.Fruit;
            int minIndex = (int)State.Sprout;
            float t = (float)((int)_state - minIndex) / (float)(maxIndex - minIndex);
            float speed = _state == State.Fruit ? .2f : 5f;

            _rootGrowthTime = Mathf.Lerp(_rootGrowthTime, this.rootGrowthCurve.Evaluate(t), Time.deltaTime * speed);
        }

        for (int i = 0; i < roots.Length; i++)
        {
            roots[i].Tick();
        }

        this.rootMaterial.SetFloat(_growthID, _rootGrowthTime);

        // The stem's base is the hole's spawn pivot, and each active animation adds a vertical
        // offset. Idle timers are evaluated at -1, so each curve's value at that time applies.
        Vector3 stemPosition = magicObject.pot.hole.spawnPivot.position;
        stemPosition.y += this.sproutStemOffsetCurve.Evaluate(_sproutAnimationTime);

        stemPosition.y += this.bulbStemOffsetCurve.Evaluate(_bulbAnimationTime);
        stemPosition.y += this.bulbStemOffsetIdleCurve.Evaluate(_bulbAnimationTime);

        // The three bulb stages split overall growth into thirds. growLevelPercentage is 0 at
        // BulbSmall, 1/3 at BulbMedium, 2/3 at BulbLarge and 1 at Fruit. The offset then moves
        // from one third's start to its end as offsetGrowFactor fills.
        const float sectionCount = 3f;
        float sectionPercentage = 1f / sectionCount;
        float growLevelPercentage = ((float)_state - 2f) / sectionCount;
        float endPercentage = growLevelPercentage + sectionPercentage;
        float startValue = this.overallGrowthOffsetCurve.Evaluate(growLevelPercentage);
        float endValue = this.overallGrowthOffsetCurve.Evaluate(endPercentage);

        // A rise of offsetGrowFactor from zero plays the going-up sound and re-arms the going-down
        // sound. The first decrease after that plays the going-down sound once.
        if (_state == State.BulbMedium || _state == State.BulbSmall || _state == State.BulbLarge)
        {
            if (_prevOffsetGrowFactor == 0 && offsetGrowFactor > 0)
            {
                AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.growingPlant_openBulbGoingUpEffect);
                _hasPlayedGoingDownSound = false;
            }
            else if (_prevOffsetGrowFactor > offsetGrowFactor && !_hasPlayedGoingDownSound)
            {
                _hasPlayedGoingDownSound = true;
                AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.growingPlant_openBulbGoingDownEffect);
            }
        }
        
        _prevOffsetGrowFactor = offsetGrowFactor;
        // PingPong gives a 0–0.05 triangle wave. The Lerp weight is 0 until the curve value
        // reaches 0.9 and 1 from 1.0. For example, a value of 0.95 shakes by up to 0.025.
        float growOffsetCurveValue = growthOffsetCurve.Evaluate(offsetGrowFactor);
        float shakeFactor = Mathf.PingPong(Time.time * 10f, _keepGrowingTime) * 
            Mathf.Lerp(0f, 1f, (growOffsetCurveValue - .9f) / .1f);

        // The lerp is unclamped, so curve values above 1 push the stem past the end of its
        // section.
        float offset = Mathf.LerpUnclamped(startValue, endValue, growOffsetCurveValue + shakeFactor);
        stemPosition.y += offset;

        // HideStem starts this timer. The offset then keeps being added every frame after the
        // timer starts.
        if (_stemDisappearAnimationTime >= 0f)
        {
            _stemDisappearAnimationTime += Time.deltaTime;
            stemPosition.y += stemDisappearCurve.Evaluate(_stemDisappearAnimationTime);
        }

        stemTransform.position = stemPosition;

        Vector3 stemScale = _stemOriginalLocalScale;
        float sproutStemScale = this.sproutStemScaleCurve.Evaluate(_sproutAnimationTime);
        // The stem thickens with overall progress. For example, BulbMedium with offsetGrowFactor
        // 0.5 evaluates the curve at 1/3 + 0.5/3 = 0.5. Only x and z change, so the height is left
        // as it is.
        float stemScaleBasedOnGrowLevel = this.stem.stemScaleBasedOnGrowLevel.Evaluate(growLevelPercentage + offsetGrowFactor * sectionPercentage);
        stemScale.x += sproutStemScale + stemScaleBasedOnGrowLevel;
        stemScale.z += sproutStemScale + stemScaleBasedOnGrowLevel;
        stemTransform.localScale = stemScale;

        _stemMaterial.SetFloat(_topID, stemPosition.y);
        // growSpeed fades as the indicator counts down from 0.05. For example, with _growFactor 1
        // and 0.025 left it is 0.5 times glowFactor. glowFactor is 1 at or below a grow factor of
        // 0.9 and flickers between 1 and 6 at 1.
        if (_lastGrowTimeIndicator > 0f)
        {
            float glowFactor = Mathf.Lerp(1f, Mathf.PingPong(Time.time * 100f, 5f) + 1f, (_growFactor - .9f) / .1f);
            float growSpeed = _growFactor * Mathf.Lerp(0f, 1f, _lastGrowTimeIndicator / _keepGrowingTime) * glowFactor;
            _growTime += Time.deltaTime * growSpeed;

            if (growSpeed > .01f)
            {
                // The previous source is passed back in each frame while the speed is above 0.01.
                _growPlantLoopSource = AudioManager.PlayLoop(this.magicObject.soundFXs.growingPlant_growPlantScreekLoop, _growPlantLoopSource);
            }

            _lastGrowTimeIndicator -= Time.deltaTime;
        }

        _stemMaterial.SetFloat(_growTimeID, _growTime);

        // The stem top is the bulb's rest point. The touch spring and pull distances below are
        // measured from it.
        _bulbGrowPosition = stemPosition;
        bulbTransform.position = stemPosition;

        Vector3 currentBulbScale = new Vector3() + _bulbOriginalLocalScale;

        // lastLevel is the current level index. It animates only from BulbSmall on: the new level
        // grows, the previous one shrinks, and their blend shapes cross-fade. At Sprout or None
        // the timer is simply cancelled.
        if (_levelAppearAnimationTime >= 0f)
        {
            int lastLevel = ((int)_state - 1);
            if (lastLevel > 0)
            {
                _levelAppearAnimationTime += Time.deltaTime;
                Vector3 levelScale = this.levelAppearScaleCurve.Evaluate(_levelAppearAnimationTime);
                // transitionBaseScale is a lower bound on x and y during the appear curve. z
                // copies x, so the level scales evenly in the horizontal plane.
                levelScale.x = Mathf.Max(levelScale.x, growLevels[lastLevel].transitionBaseScale);
                levelScale.y = Mathf.Max(levelScale.y, growLevels[lastLevel].transitionBaseScale);
                levelScale.z = levelScale.x;
                growLevels[lastLevel].mainTransform.localScale = levelScale;

                int lastLevelMinus1 = lastLevel - 1;
                if (lastLevelMinus1 >= 0)
                {
                    levelScale = this.levelDisappearScaleCurve.Evaluate(_levelAppearAnimationTime);
                    levelScale.z = levelScale.x;
                    // At Fruit, the previous level is scaled to zero once half the appear duration
                    // has passed.
                    if(_state == State.Fruit)
                    {
                        float timeThreshold = _levelAppearAnimationTime / (_levelAppearAnimationDuration * .5f);
                        if(timeThreshold > 1f)
                        {
                            levelScale *= 0f;
                        }
                    }
                    growLevels[lastLevelMinus1].mainTransform.localScale = levelScale;

                    // Each level lerps toward the other by the same normalized curve value. The
                    // old level moves toward the new shapes while the new one moves away from the
                    // old shapes.
                    float t = genericBulbBlendShapeLevelAppearAnimation.Evaluate(_levelAppearAnimationTime / _levelAppearAnimationDuration);
                    growLevels[lastLevelMinus1].LerpBlendShape(growLevels[lastLevel], 1f - t);
                    growLevels[lastLevel].LerpBlendShape(growLevels[lastLevelMinus1], t);
                }

                if (_levelAppearAnimationTime > _levelAppearAnimationDuration)
                {
                    _levelAppearAnimationTime = -1f;

                    // When the transition ends, the previous level is hidden by zero scale, except
                    // level 0, the Sprout level.
                    if (lastLevelMinus1 > 0)
                    {
                        growLevels[lastLevelMinus1].mainTransform.localScale = Vector3.zero;
                    }
                }
            }
            else
            {
                _levelAppearAnimationTime = -1f;
            }

            // These two scale additions run only on frames where the level-appear block above
            // runs.
            Utils.Add2D(ref currentBulbScale, this.sproutBulbScaleCurve.Evaluate(_sproutAnimationTime));
            Utils.Add2D(ref currentBulbScale, this.growingIndicationCurve.Evaluate(Time.time) * _growingAnimationWeight);
        }

        _growingAnimationWeight = Mathf.Lerp(_growingAnimationWeight, _lastGrowTimeIndicator > 0f && _levelAppearAnimationTime < 0? 1f : 0f, Time.deltaTime * 10f);

        if(_growingAnimationWeight > .01f && _state == State.Sprout)
        {
            _growIndicatorLoopSource = AudioManager.PlayLoop(this.magicObject.soundFXs.growingPlant_growLevelIndicatorLoop, _growIndicatorLoopSource);
        }

        // Above weight 0.25, the idle clip cross-fades to the sun reaction, but only while the
        // idle clip is playing and no level is appearing. Below that weight, a playing sun
        // reaction fades back to idle.
        int currentGrowLevel = GetCurrentGrowLevel();
        if (currentGrowLevel >= 0 && currentGrowLevel < growLevels.Length)
        {
            PlantGrowLevel growLevel = this.growLevels[currentGrowLevel];
            if (_growingAnimationWeight > .25f)
            {
                if (_levelAppearAnimationTime < 0f && growLevel.sunReactionClip != null && this.bulbAnimation.IsPlaying(growLevel.idleClip.name))
                {
                    this.bulbAnimation.CrossFade(growLevel.sunReactionClip.name, .15f);
                }
            }
            else if (growLevel.idleClip != null && growLevel.sunReactionClip != null && this.bulbAnimation.IsPlaying(growLevel.sunReactionClip.name))
            {
                this.bulbAnimation.CrossFade(growLevel.idleClip.name, .15f);
            }
        }
        
        // The scale pop started by OnTouchStart. On the frame it ends, the timer is set to -1 and
        // the curve is evaluated there.
        if(_touchScaleAnimationTime >= 0f)
        {
            _touchScaleAnimationTime += Time.deltaTime;
            if(_touchScaleAnimationTime > _touchScaleAnimationDuration)
            {
                _touchScaleAnimationTime = -1f;
            }

            Utils.Add2D(ref currentBulbScale, this.onTouchScaleCurve.Evaluate(_touchScaleAnimationTime));
        }

        // Distance between the rest point and the bulb's current spring position. The pulling
        // scale curve reads it directly.
        Vector3 holeCenterToPlant = _bulbGrowPosition - _bulbTouchOffset;
        float holeCenterDistanceToPlant = holeCenterToPlant.magnitude;

        _touchPullDistanceLerped = Mathf.Lerp(_touchPullDistanceLerped, holeCenterDistanceToPlant, Time.deltaTime * 3f);
        Utils.Add2D(ref currentBulbScale, this.pullingBulbScaleCurve.Evaluate(holeCenterDistanceToPlant));

        // While watered, the reaction time runs past the curve's duration. When the timer runs
        // out, a modulo folds it back into one cycle. After that MoveTowards brings it to the end
        // at 10 s per second; for example, with a duration of 0.3 a time of 0.5 becomes 0.2 and
        // then 0.3.
        if (_bulbWateredTimer > 0f)
        {
            _bulbWateredTimer -= Time.deltaTime;
            _bulbwaterReactionAnimationTime += Time.deltaTime;
            if(_bulbWateredTimer <= 0f)
            {
                _bulbwaterReactionAnimationTime = _bulbwaterReactionAnimationTime % _bulbwaterReactionAnimationDuration;
            }
        }
        else
        {
            _bulbwaterReactionAnimationTime = Mathf.MoveTowards(_bulbwaterReactionAnimationTime, _bulbwaterReactionAnimationDuration, Time.deltaTime * 10f);
        }

        Utils.Add2D(ref currentBulbScale, this.bulbWaterReactionCurve.Evaluate(_bulbwaterReactionAnimationTime));

        bulbTransform.localScale = currentBulbScale;

        //bulb up vector setting
        {
            Vector3 holeCenter = magicObject.pot.hole.holeTransform.position;
            Vector3 plantToHoleCenter = holeCenter - _bulbTouchOffset;
            float plantToHoleCenterY = plantToHoleCenter.y;
            plantToHoleCenter.y = 0f;
            float plantToHoleCenterMagnitude = plantToHoleCenter.magnitude;

            // 1 when the bulb is level with or below the hole centre, 0 when it is one unit or
            // more above. The result weights the horizontal distance used as snap-back.
            float bulbUpNormalizedY = Mathf.Lerp(1f, 0f, -plantToHoleCenterY / 1f);
            float holeCenterYOffsetSnappingBackAmount = Mathf.Lerp(0f, plantToHoleCenterMagnitude, bulbUpNormalizedY);

            // This simplifies to (bulb − rest) + up·(1 − 2s). With the bulb at rest and the hole
            // centred horizontally, s is 0 and the target up vector is straight up. Dragging the
            // bulb sideways tilts it toward the drag.
            Vector3 to = _bulbTouchOffset - (_bulbGrowPosition + Vector3.down * (1f - holeCenterYOffsetSnappingBackAmount) + Vector3.up * holeCenterYOffsetSnappingBackAmount);

            _bulbUpDamping = 20f;
            _bulbUpToTarget = 500f;
            // A damped spring: damping removes up to all of the velocity, the pull toward the
            // target is capped at 20 per frame, the velocity at 20, and the step at 1 unit.
            _bulbUpVelocity -= _bulbUpVelocity * Mathf.Min(1.0f, Time.deltaTime * _bulbUpDamping);
            _bulbUpVelocity += (to - _bulbUp) * Mathf.Min(_bulbUpToTarget * Time.deltaTime, 20f);
            _bulbUpVelocity = Vector3.ClampMagnitude(_bulbUpVelocity, 20f);
            _bulbUp += Vector3.ClampMagnitude(_bulbUpVelocity * Time.deltaTime, 1f);

            Vector3 plantUp = Vector3.zero;
            plantUp.x = this.growingRotationIndicationCurve.Evaluate(_growTime) * this._growingAnimationWeight;
            plantUp.x += this.bulbStemRotationIdleCurve.Evaluate(Time.time);
            // The bulb keeps facing world forward. Only its up direction tilts, with the growing
            // and idle sway added along x.
            bulbTransform.rotation = Quaternion.LookRotation(Vector3.forward, _bulbUp + plantUp);
        }

        Vector3 touchPosition = new Vector3();
        bool hasTouchOrTouched = false;
        float moveTowardsProxyFactor = 0;
        // After a tap or slide there is no live touch, so the bulb's own position stands in as the
        // touch. moveTowardsProxyFactor adds to the measured distance; for example, 0.25 s in it
        // adds 1 unit.
        if (_touch == null)
        {
            if (_touchTappedTimer > 0f)
            {
                _touchTappedTimer -= Time.deltaTime;
                touchPosition = bulbTransform.position;
                hasTouchOrTouched = true;

                if (_touchTappedTimer <= 0f)
                {
                    _touchTappedProxyAnimationTime = 0f;
                }
                else
                {
                    _touchTappedProxyAnimationTime += Time.deltaTime;
                }

                moveTowardsProxyFactor = Mathf.Lerp(0f, 4f, _touchTappedProxyAnimationTime);
            }
        }
        else
        {
            // A live touch is projected onto the hole's depth plane and raised by half a unit.
            touchPosition = TouchToPosition(_touch);
            touchPosition.y += 0.5f;
            hasTouchOrTouched = true;
        }



        float damping;
        float snapBackForce;
        if (hasTouchOrTouched)
        {
            Vector3 touchToPlantOffset = touchPosition - _bulbGrowPosition;
            float touchToPlantDistance = touchToPlantOffset.magnitude;
            touchToPlantDistance += moveTowardsProxyFactor;

            // _touchPullNormalized is the distance divided by the curve's end value. Past 1, the
            // reached-limit weight eases in and a wobble offset from
            // pullingBulbReachLimitOffsetCurve is added.
            _touchPullNormalized = touchToPlantDistance / _touchPullMaxDistance;

            _touchPullReachedLimitWeight = Mathf.Lerp(_touchPullReachedLimitWeight, _touchPullNormalized >= 1.0f ? 1.0f : 0.0f, Time.deltaTime * 10f);
            // The factor runs from 0.5 at the limit to 1.5 at two units beyond it. For example,
            // with a limit of 2 and a distance of 3 it is 1.0.
            _touchPullBasedOnDistanceFactor = Mathf.Lerp(.5f, 1.5f, (touchToPlantDistance - _touchPullMaxDistance) / 2f);
            _touchPullReachedLimitTime += Time.deltaTime * _touchPullBasedOnDistanceFactor;
            float addOffsetBasedOnDistance = this.pullingBulbReachLimitOffsetCurve.Evaluate(_touchPullReachedLimitTime) * _touchPullBasedOnDistanceFactor * _touchPullReachedLimitWeight;

            // Past 1.5 times the limit, the limit time gets an extra delta each frame and the
            // strain loop plays for its first 3 s. The pitch is Lerp(0.5, 1, n/2); at n = 1.5 that
            // is 0.875. Below 1.5 the time resets to -1.
            if(_touchPullNormalized > 1.5f)
            {
                if(_touchPullReachedLimitTime < 0f)
                {
                    _touchPullReachedLimitTime = 0f;
                }

                _touchPullReachedLimitTime += Time.deltaTime;
                if (_touchPullReachedLimitTime < 3f)
                {
                    float pitch = Mathf.Lerp(.5f, 1f, _touchPullNormalized / 2f);
                    _pullReachLimitLoopSource = AudioManager.PlayLoop(SceneAudioHub.topFloorAudioHub.fruitPot.watering_bulbTouchPullReachLimitLoop, _pullReachLimitLoopSource, 
                        0f, pitch);
                }
            }
            else
            {
                _touchPullReachedLimitTime = -1f;
            }
            
            // The bulb moves along the touch direction by the remapped distance. Its height is
            // remapped separately and soft-clamped. The lower bound rises from -0.9 to -0.35 as
            // the horizontal offset grows from 0.15 to 0.45; for example, at 0.3 it is -0.625.
            float bulbPositionDistance = this.distanceRemappingCurve.Evaluate(touchToPlantDistance) + addOffsetBasedOnDistance;
            Vector3 bulbPositionDistanceVector3 = new Vector3(bulbPositionDistance, 
                bulbPositionDistance, 
                bulbPositionDistance);
            Vector3 targetPosition = Vector3.Scale(touchToPlantOffset.normalized, bulbPositionDistanceVector3);
            float reachLimitSnapBack = Mathf.Lerp(0f, .55f, (Mathf.Abs(touchToPlantOffset.x) - .15f) / .30f);

            targetPosition.y = Utils.SoftClampPositional(this.verticalDistanceRemapCurve.Evaluate(touchToPlantOffset.y), new Vector2(-.9f + reachLimitSnapBack, 2f), .5f);
            touchPosition = _bulbGrowPosition + targetPosition;

            damping = 50f;
            snapBackForce = 500f;
        }
        else
        {
            // bulbTransform.position was set to the stem top earlier this frame, so the released
            // spring returns to rest, stiffer and less damped than while touched.
            touchPosition = bulbTransform.position;
            _touchPullNormalized = 0f;
            damping = 20f;
            snapBackForce = 1000f;

            // A pull that had reached the limit plays the release effect once on letting go, and
            // the weight is cleared.
            if(_touchPullReachedLimitWeight > .5f)
            {
                _touchPullReachedLimitWeight = 0;
                AudioManager.PlayEffect(this.GetPullReleaseEffect());
            }
        }

        // Capping the step at 1/30 s stops a long frame from overshooting the spring. The velocity
        // and per-step movement are clamped as well.
        float delta = Mathf.Min(1f / 30f, Time.deltaTime);
        Vector3 toTarget = touchPosition - _bulbTouchOffset;
        _bulbTouchVelocity -= _bulbTouchVelocity * Mathf.Min(1.0f, damping * delta);
        _bulbTouchVelocity += toTarget * (snapBackForce * delta);
        _bulbTouchVelocity = Vector3.ClampMagnitude(_bulbTouchVelocity, 100f);
        _bulbTouchOffset += Vector3.ClampMagnitude(_bulbTouchVelocity * delta, 1f);

        Vector3 growingBulbOffset = this.growingOffsetIndicationCurve.Evaluate(_growTime) * _growingAnimationWeight;
        bulbTransform.position = _bulbTouchOffset + growingBulbOffset;

        // The stem ticks after the bulb is placed, because its first segment follows
        // bulbTransform.
        this.stem.Tick();

        seedMaterial.SetVector(_moonPositionID, Game.Instance.topFloor.fruitPotObjectManager.moon.transform.position);

        // From BulbSmall on, with no level transition running, nearly full factors keep the grow
        // indicator alive at full strength. Completely full factors advance the stage.
        if(_state >= State.BulbSmall && _levelAppearAnimationTime < 0f)
        {
            if(this.glowGrowFactor > .8f && this.offsetGrowFactor > .8f)
            {
                IncreaseGrowIndicator(growFactor: 1f, false);
            }

            if (this.glowGrowFactor >= 1f && this.offsetGrowFactor >= 1f)
            {
                Grow();
            }
        }
    }

    private void SetPlantIsActive(bool isActive)
    {
        this.bulbTransform.gameObject.SetActive(isActive);
        this.stemTransform.gameObject.SetActive(isActive);
    }

    /// <summary>
    /// Advances one stage and does nothing at Fruit. Each stage starts its own animation: Sprout
    /// shows the plant, BulbSmall starts the bulb animation that later grows the roots, and Fruit
    /// shows the fruit. Every call restarts the level transition and empties the grow factors.
    /// </summary>
    public void Grow()
    {
        if (_state != State.Fruit)
        {
            _state = (State)Mathf.Min((int)_state + 1, (int)State.Fruit);

            // The cloud spin grows with the stage index divided by the number of grow levels.
            if (_state != State.Sprout)
                magicObject.cloudSpawner.AnimateRotation(Vector3.forward, 0f, Mathf.Lerp(.1f, .5f, (float)_state / (float)growLevels.Length));

            if (_state == State.Sprout)
            {
                _sproutAnimationTime = 0f;
                SetPlantIsActive(true);
            }

            if (_state == State.BulbSmall)
            {
                _bulbAnimationTime = 0f;
            }

            if (_state == State.Fruit)
            {
                RootBehaviour<Game>.Instance.topFloor.fruitManager.ShowFruit();
            }

            // Only BulbSmall reaches the default case: Sprout is excluded, and None cannot follow
            // an increment. BulbSmall's pitch comes from its index, 2.
            int index = (int)_state;
            if (_state != State.Sprout)
            {
                SAEffect effect;
                float pitch = 1;
                switch (_state)
                {
                    case State.BulbMedium:
                        effect = SceneAudioHub.topFloorAudioHub.fruitPot.growingPlant_openBulbTransformDueToEnergyToBulbMediumEffect;
                        break;

                    case State.BulbLarge:
                        effect = SceneAudioHub.topFloorAudioHub.fruitPot.growingPlant_openBulbTransformDueToEnergyToBulbLargeEffect;
                        break;

                    case State.Fruit:
                        effect = SceneAudioHub.topFloorAudioHub.fruitPot.growingPlant_openBulbTransformDueToEnergyToFullyGrownEffect;
                        break;

                    default:
                        effect = magicObject.soundFXs.growingPlant_growLevelEffect;
                        pitch = Utils.ComputeNotePitch(index);
                        break;
                }

                AudioManager.PlayEffect(effect, pitch: pitch);
            }

            if (_state != State.Sprout)
            {
                var particlesInstances = RootBehaviour<Game>.Instance.topFloor.particlesHub.fruitPotParticles;
                // Small particles for bulb stages and big ones for Fruit, placed half a unit along
                // the bulb's up.
                ParticleSystem particles = _state != State.Fruit? particlesInstances.growLevelSmallParticles : particlesInstances.growLevelBigParticles;

                particles.transform.position = bulbTransform.position + bulbTransform.up * .5f;
                particles.gameObject.SetActive(true);
            }

            // Indexed by stage minus one, so reaching Fruit needs at least five grow levels. The
            // level's clip plays and its idle clip is queued after it.
            PlantGrowLevel growLevel = growLevels[GetCurrentGrowLevel()];

            AnimationClip animationClip = growLevel.animationClip;
            if (animationClip != null)
            {
                bulbAnimation.Play(animationClip.name);
                if(growLevel.idleClip != null)
                    bulbAnimation.CrossFadeQueued(growLevel.idleClip.name, .2f);
            }

            _levelAppearAnimationTime = 0f;
            glowGrowFactor = 0;
            offsetGrowFactor = 0;
            _prevOffsetGrowFactor = 0;
        }
    }

    /// <summary>
    /// Refreshes the grow indicator for _keepGrowingTime. It must be called again each few frames
    /// to keep the stem growing. animateScale also starts the 0.5 s water reaction.
    /// </summary>
    public void IncreaseGrowIndicator(float growFactor = 1f, bool animateScale = false)
    {
        _growFactor = growFactor;
        _lastGrowTimeIndicator = _keepGrowingTime;

        if(animateScale)
        {
            _bulbWateredTimer = .5f;
        }
    }


    /// <summary>
    /// Returns the pivot of the first piece whose target matches, or null if none match.
    /// </summary>
    public Transform GetPieceTransformPivot(TopFloorFoodBase.FoodTarget target)
    {
        for (int i = 0; i < fruitPieces.Length; i++)
        {
            FruitPieceInfo info = fruitPieces[i];
            if (info.target == target)
            {
                return info.pivot;
            }
        }
        return null;
    }

    /// <summary>
    /// True only after the Fruit transition's timer has been reset to -1 by Tick.
    /// </summary>
    public bool IsFullyGrown()
    {
        return _state == State.Fruit && _levelAppearAnimationTime == -1f;
    }

    public bool IsPlantVisible()
    {
        return _state >= State.Sprout;
    }

    /// <summary>
    /// Grow runs the effects of the next stage only, then the state is forced to Fruit. From None,
    /// for example, the sprout appears while the state jumps straight to Fruit.
    /// </summary>
    public void FullyGrow()
    {
        Grow();
        _state = State.Fruit;
    }

    public void HideStem()
    {
        _stemDisappearAnimationTime = 0f;
    }

    void GrowRoots()
    {
        _rootGrowAnimationTime = 0f;
        AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.watering_rootsGrow);
    }

    /// <summary>
    /// The hit box comes from the current level's touchSize and centerOffset. Its centre is shifted
    /// along the bulb's up by height times offset, then world x and y are compared. For example,
    /// with (0.5, 1) and offset 1 the touch must be within 0.5 sideways and 1 vertically of a point
    /// one unit up. Bulbs at or in front of depth are rejected.
    /// </summary>
    public bool IsInterestedInTouch(STTouch touch, float depth = float.NegativeInfinity)
    {
        if (magicObject.plant.IsPlantVisible())
        {
            Vector3 bulbPosition = bulbTransform.position;
            if (bulbPosition.z > depth)
            {
                Vector2 extents = new Vector2(.5f, 1f);
                float centerOffset = 1f;
                int growLevel = GetCurrentGrowLevel();
                if ( growLevel >= 0)
                {
                    extents = growLevels[growLevel].touchSize;
                    centerOffset = growLevels[growLevel].centerOffset;
                }

                Vector3 touchPosition = TouchToPosition(touch);

                Vector3 actuallCenter = bulbPosition;
                actuallCenter += bulbTransform.up * (extents.y * centerOffset);

                Vector3 centerToTouchOffset = touchPosition - actuallCenter;
                float centerToTouchOffsetY = Mathf.Abs(centerToTouchOffset.y);
                float centerToTouchOffsetX = Mathf.Abs(centerToTouchOffset.x);

                return centerToTouchOffsetX < extents.x && centerToTouchOffsetY < extents.y;
            }
        }

        return false;
    }

    /// <summary>
    /// Only an unused touch that hits the bulb is captured. It is marked used, so later handlers
    /// see it as taken. Otherwise a touch on the pot collider spins the cloud and plays the poke
    /// sound.
    /// </summary>
    public override void OnTouchStart(STTouch touch)
    {
        if (!touch.Used)
        {
            if (IsInterestedInTouch(touch))
            {
                _touch = touch;
                _touch.Used = true;

                PlantGrowLevel growLevel = growLevels[GetCurrentGrowLevel()];
                // A poke clip plays only outside a level transition, then the idle clip is queued.
                if (growLevel.pokeClip != null && _levelAppearAnimationTime < 0f)
                {
                    bulbAnimation.CrossFade(growLevel.pokeClip.name, .15f);
                    bulbAnimation.CrossFadeQueued(growLevel.idleClip.name, .15f);
                }

                AudioManager.PlayEffect(GetTouchPressEffect());

                // A running scale pop is not restarted.
                if(_touchScaleAnimationTime < 0f)
                {
                    _touchScaleAnimationTime = 0f;
                }
            }
            else if(IsPotInterestedInTouch(touch, triggerAction: true))
            {
                
            }
        }
    }

    /// <summary>
    /// The sphere cast takes only the first hit within 100 units, so the pot collider must be the
    /// nearest thing along the ray. With triggerAction, the cloud turns toward the hit point, and
    /// the pitch rises from note -2 to note 3 as the hit rises up to 5 units above this transform.
    /// </summary>
    public bool IsPotInterestedInTouch(STTouch touch, bool triggerAction = false)
    {
        RaycastHit rayHit;
        if (Physics.SphereCast(touch.ToRay(), .5f, out rayHit, 100f))
        {
            if (rayHit.collider == magicObject.potCollider)
            {
                if(triggerAction)
                {
                    Vector3 cloudDirection = rayHit.point - trans.position;
                    magicObject.cloudSpawner.AnimateRotation(cloudDirection, 0, 1);

                    float pitch = Mathf.Lerp(Utils.ComputeNotePitch(-2), Utils.ComputeNotePitch(3), cloudDirection.y / 5f);
                    AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.generic_pokeEffect, pitch: pitch);
                }

                return true;
            }
        }

        return false;
    }

    public SAEffect GetTouchPressEffect()
    {
        return _state == State.Fruit ? SceneAudioHub.topFloorAudioHub.fruitPot.pullingFruit_fullyGrownFruitTouchPressEffect : SceneAudioHub.topFloorAudioHub.fruitPot.watering_bulbTouchPressEffect;
    }

    public SAEffect GetTouchReleaseEffect()
    {
        return _state == State.Fruit ? SceneAudioHub.topFloorAudioHub.fruitPot.pullingFruit_fullyGrownFruitTouchReleaseEffect : SceneAudioHub.topFloorAudioHub.fruitPot.watering_bulbTouchReleaseEffect;
    }

    public SAEffect GetPullReleaseEffect()
    {
        return _state == State.Fruit ? null : SceneAudioHub.topFloorAudioHub.fruitPot.watering_bulbTouchPullReachLimitReleaseEffect;
    }

    /// <summary>
    /// Ends the current touch without the release sound and restores the flag afterwards.
    /// </summary>
    public void ReleaseTouch()
    {
        _doReleaseSound = false;
        OnTouchEnd(_touch);
        _doReleaseSound = true;
    }

    /// <summary>
    /// Only the captured touch is handled. A tap or slide starts the 0.5 s tap reaction that Tick
    /// plays after release.
    /// </summary>
    public override void OnTouchEnd(STTouch touch)
    {
        if (_touch == touch && _touch != null)
        {
            if(_touch.Tapped || _touch.Slided)
            {
                _touchTappedTimer = .5f;
            }

            if(_doReleaseSound)
            {
                AudioManager.PlayEffect(GetTouchReleaseEffect());
            }

            _touch = null;
        }
    }

    public float GetNormalizedBulbPulledStrength()
    {
        return _touchPullNormalized;
    }

    public bool IsReactingToTapping()
    {
        return _touch == null && _touchTappedTimer > 0f;
    }

    /// <summary>
    /// None gives -1, Sprout 0 and Fruit 4. Callers use it as an index into growLevels.
    /// </summary>
    public int GetCurrentGrowLevel()
    {
        return (int)_state - 1;
    }

    /// <summary>
    /// Intersects the touch ray with the plane through the hole centre facing world forward, which
    /// turns screen input into a point at the hole's depth.
    /// </summary>
    public Vector3 TouchToPosition(STTouch touch)
    {
        Vector3 holeCenter = this.magicObject.pot.hole.holeTransform.position;

        Ray inputRay = touch.ToRay();

        Plane plane = new Plane(Vector3.forward, holeCenter);
        plane.Raycast(inputRay, out var distance);
        Vector3 worldPosition = inputRay.GetPoint(distance);

        return worldPosition;
    }

    [System.Serializable]
    public class PlantGrowLevel
    {
        public Transform mainTransform;
        public State growLevel;
        public AnimationClip animationClip;
        public AnimationClip idleClip;
        public AnimationClip pokeClip;
        public AnimationClip sunReactionClip;
        public Transform basePivot;
        public Transform petalPivot;
        public Vector2 touchSize = new Vector2(.5f, 1f);
        public float centerOffset = 1;
        public float transitionBaseScale;
        [System.NonSerialized] public FruitMeshGroup[] meshGroups;
        [System.NonSerialized] public LerpableTransform[] lerpables;
        [System.NonSerialized] public Vector3 originalLocalPosition;
        [System.NonSerialized] public Vector3 originalLocalScale;
        [System.NonSerialized] public Quaternion originalLocalRotation;

        public void Setup()
        {
            originalLocalScale = mainTransform.localScale;
            originalLocalPosition = mainTransform.localPosition;
            originalLocalRotation = mainTransform.localRotation;

            meshGroups = new FruitMeshGroup[] { new FruitMeshGroup(basePivot), new FruitMeshGroup(petalPivot) };
            lerpables = new LerpableTransform[] { new LerpableTransform(basePivot), new LerpableTransform(petalPivot) };
        }

        /// <summary>
        /// A lerp of 0 gives lerpFrom's recorded pose and blend weights, and 1 gives this level's
        /// own. Both levels must have been set up.
        /// </summary>
        public void LerpBlendShape(PlantGrowLevel lerpFrom, float lerp)
        {
            for (int i = 0; i < lerpables.Length; i++)
            {
                lerpables[i].LerpFrom(lerpFrom.lerpables[i], lerp);
            }

            for (int i = 0; i < meshGroups.Length; i++)
            {
                meshGroups[i].LerpFrom(lerpFrom.meshGroups[i], lerp);
            }
        }

        public class LerpableTransform
        {
            public Transform transform;
            public Vector3 originalLocalPosition;
            public Vector3 originalLocalScale;
            public Quaternion originalLocalRotation;

            public LerpableTransform(Transform transform)
            {
                this.transform = transform;
                originalLocalPosition = transform.localPosition;
                originalLocalScale = transform.localScale;
                originalLocalRotation = transform.localRotation;
            }

            /// <summary>
            /// Unclamped, so values outside 0–1 extrapolate beyond either recorded pose.
            /// </summary>
            public void LerpFrom(LerpableTransform lerpable, float lerp)
            {
                transform.localPosition = Vector3.LerpUnclamped(lerpable.originalLocalPosition, this.originalLocalPosition, lerp);
                transform.localRotation = Quaternion.LerpUnclamped(lerpable.originalLocalRotation, this.originalLocalRotation, lerp);
                transform.localScale = Vector3.LerpUnclamped(lerpable.originalLocalScale, this.originalLocalScale, lerp);
            }
        }

        public class FruitMeshGroup
        {
            public SkinnedMeshRenderer[] renderers;
            public Transform pivot;
            public float[] originalBlendShapeWeights;

            /// <summary>
            /// Reads the first renderer's first two blend-shape weights as the group's originals,
            /// so its mesh needs at least two blend shapes. Inactive children are included.
            /// </summary>
            public FruitMeshGroup(Transform pivot)
            {
                this.pivot = pivot;
                renderers = pivot.GetComponentsInChildren<SkinnedMeshRenderer>(true);

                if (renderers.Length > 0)
                {
                    this.originalBlendShapeWeights = new float[2];
                    for (int i = 0; i < this.originalBlendShapeWeights.Length; i++)
                    {
                        this.originalBlendShapeWeights[i] = renderers[0].GetBlendShapeWeight(i);
                    }
                }
            }

            /// <summary>
            /// Every renderer in this group gets the same lerped weights. Nothing is set when the
            /// other group has no renderers.
            /// </summary>
            public void LerpFrom(FruitMeshGroup meshGroup, float lerp)
            {
                if(meshGroup.renderers.Length > 0)
                {
                    for (int i = 0; i < renderers.Length; i++)
                    {
                        SkinnedMeshRenderer renderer = renderers[i];
                        for (int iBlend = 0; iBlend < this.originalBlendShapeWeights.Length; iBlend++)
                        {
                            renderer.SetBlendShapeWeight(iBlend, Mathf.LerpUnclamped(meshGroup.originalBlendShapeWeights[iBlend], originalBlendShapeWeights[iBlend], lerp));
                        }
                    }
                }
            }
        }
    }

    [System.Serializable]
    public class Root
    {
        public Transform mainRootTransform;
        public float growOffset;

        [System.NonSerialized] public SubRoot[] subRoots;
        [System.NonSerialized] public TopFloorFruitPotPlant plant;

        /// <summary>
        /// Sub-root 0 is the main root itself, and sub-root i is child i-1. With n children, the
        /// main transform and the first n-1 children grow. Each gets a random scale (0.8–1.1 for
        /// the main root, 0.2–1.1 for the others), a random speed of 0.9–1.1, and the non-main ones
        /// a random yaw of ±30°.
        /// </summary>
        public void Setup()
        {
            subRoots = new SubRoot[mainRootTransform.childCount];

            for (int i = 0; i < subRoots.Length; i++)
            {
                var newSubRoot = new SubRoot();
                newSubRoot.growPivot = i == 0 ? mainRootTransform : mainRootTransform.GetChild(i - 1);
                newSubRoot.parent = newSubRoot.growPivot.parent;

                // The position is kept in parent space so Tick can pin it there while the scale
                // changes.
                newSubRoot.localPosition = newSubRoot.parent.InverseTransformPoint(newSubRoot.growPivot.position);

                newSubRoot.growScaleRandom = UnityEngine.Random.Range(i == 0 ? .8f : .2f, 1.1f);
                newSubRoot.growSpeedRandom = UnityEngine.Random.Range(.9f, 1.1f);

                if(i > 0)
                {
                    newSubRoot.growPivot.Rotate(0, UnityEngine.Random.Range(-30f, 30f), 0, Space.Self);
                }

                subRoots[i] = newSubRoot;
            }

            var renderer = mainRootTransform.GetComponentInChildren<Renderer>();
            renderer.sharedMaterial = plant.rootMaterial;
        }

        /// <summary>
        /// Each sub-root's scale follows the shared grow curve at its own speed, delayed by
        /// growOffset. While the plant's timer is -1, the curve is read at a negative time.
        /// </summary>
        public void Tick()
        {
            for (int i = 0; i < subRoots.Length; i++)
            {
                var subRoot = subRoots[i];
                subRoot.growPivot.position = subRoot.parent.TransformPoint(subRoot.localPosition);
                subRoot.growPivot.localScale = Vector3.one * (subRoot.growScaleRandom * plant.rootGrowScaleCurve.Evaluate((plant._rootGrowAnimationTime * subRoot.growSpeedRandom) - growOffset));
            }
        }

        public class SubRoot
        {
            public Transform parent;
            public Transform growPivot;
            [System.NonSerialized] public Vector3 localPosition;
            public float growScaleRandom;
            public float growSpeedRandom;
        }
    }

    [System.Serializable]
    public class FruitPieceInfo
    {
        public Transform pivot;
        public TopFloorFoodBase.FoodTarget target;
    }

    [System.Serializable]
    public class BulbSeeds
    {
        public State growLevel;
        public Transform rowsPivot;
        [System.NonSerialized] public Renderer[] renderers;
        [System.NonSerialized] public Vector3[] originalScales;
        [System.NonSerialized] public Transform[] transforms;
    }

    /// <summary>
    /// The order matters: the code compares stages with &gt;= and uses their integer values as
    /// level indices and progress fractions.
    /// </summary>
    public enum State
    {
        None,
        Sprout,
        BulbSmall,
        BulbMedium,
        BulbLarge,
        Fruit
    }

    [System.Serializable]
    public class PlantStem
    {
        public Transform parentTransform;
        public AnimationCurve followParentCurve;
        public AnimationCurve followLerpCurve;
        public AnimationCurve stemScaleBasedOnGrowLevel;
        [System.NonSerialized]
        public TopFloorFruitPotPlant plant;

        [System.NonSerialized]
        private StemSegment[] _segments;
        [System.NonSerialized]
        private TopFloorFruitPot _fruitPot;

        /// <summary>
        /// Segments are the children of parentTransform. The first follows the bulb and each later
        /// one follows the previous segment. Each records its pose relative to that parent and
        /// relative to the pot.
        /// </summary>
        public void Setup()
        {
            _fruitPot = Game.Instance.topFloor.fruitPot;
            _segments = new StemSegment[this.parentTransform.childCount];

            for (int i = 0; i < _segments.Length; i++)
            {
                Transform childSegmentTransform = parentTransform.GetChild(i);
                Transform parentSegmentTransform = i == 0 ? plant.bulbTransform : _segments[i - 1].transform;

                _segments[i] = new StemSegment()
                {
                    transform = childSegmentTransform,
                    parentTransform = parentSegmentTransform,
                    originalLocalPosition = parentSegmentTransform.InverseTransformPoint(childSegmentTransform.position),
                    originalLocalRotation = (Quaternion.Inverse(parentSegmentTransform.rotation) * childSegmentTransform.rotation),
                    originalPosition = childSegmentTransform.position,
                    originalRotation = childSegmentTransform.rotation,
                    originalPositionLocalToPot = _fruitPot.transform.InverseTransformPoint(childSegmentTransform.position),
                    originalRotationLocalToPot = Quaternion.Inverse(_fruitPot.transform.rotation) * childSegmentTransform.rotation,
                };
            }

            float definingSegmentY = _segments[0].originalPosition.y;
            float endingSegmentY = _segments[_segments.Length - 1].originalPosition.y;
            float maxVerticalSegmentDifference = definingSegmentY - endingSegmentY;
            for (int i = 0; i < _segments.Length; i++)
            {
                _segments[i].segmentVerticalPercentage = (_segments[i].originalPosition.y - endingSegmentY) / maxVerticalSegmentDifference;
            }
        }

        /// <summary>
        /// Each segment blends between a pose fixed to the pot and a pose following its parent.
        /// Segment 1 follows at half the curve's factor, and from segment 2 on, at zero. The result
        /// is then eased toward at Time.deltaTime times followLerpCurve, and it snaps once that
        /// product reaches 1.
        /// </summary>
        public void Tick()
        {
            for (int i = 0; i < this._segments.Length; i++)
            {
                // 0 for the first segment and 1 for the last, spaced evenly by index.
                float segmentVerticalPercentage = (float)i / (float)(this._segments.Length - 1);
                StemSegment segment = this._segments[i];
                float localFollowParentFactor = this.followParentCurve.Evaluate(segmentVerticalPercentage);
                float localPositionFollowParentFactor = localFollowParentFactor;

                if (i >= 1)
                {
                    localPositionFollowParentFactor *= .5f;
                    if(i >= 2)
                    {
                        localPositionFollowParentFactor *= 0f;
                    }
                }

                Vector3 worldOffsettingPosition = _fruitPot.transform.TransformPoint(segment.originalPositionLocalToPot);
                Vector3 localPosition =
                    Vector3.Lerp(worldOffsettingPosition,
                                   segment.parentTransform.TransformPoint(segment.originalLocalPosition),
                                   localPositionFollowParentFactor);

                float localRotationFollowParentFactor = localFollowParentFactor;
                if (i >= 1)
                {
                    localRotationFollowParentFactor *= .5f;
                    if (i >= 2)
                    {
                        localRotationFollowParentFactor *= 0f;
                    }
                }

                Quaternion worldOffsettingRotation = _fruitPot.transform.rotation * segment.originalRotationLocalToPot; 
                Quaternion localRotation = Quaternion.Lerp(worldOffsettingRotation,
                                                           segment.parentTransform.rotation * segment.originalLocalRotation, 
                                                           localRotationFollowParentFactor);
                
                float localLerp = followLerpCurve.Evaluate(segmentVerticalPercentage);

                segment.transform.SetPositionAndRotation(Vector3.Lerp(segment.transform.position, localPosition, Time.deltaTime * localLerp), 
                    Quaternion.Lerp(segment.transform.rotation, localRotation, Time.deltaTime * localLerp));
            }
        }

        private class StemSegment
        {
            public Transform transform;
            public Transform parentTransform;
            public Vector3 originalLocalPosition;
            public Quaternion originalLocalRotation;
            public Vector3 originalPositionLocalToPot;
            public Vector3 originalPosition;
            public Quaternion originalRotation;
            public Quaternion originalRotationLocalToPot;
            public float segmentVerticalPercentage;
        }
    }
}
