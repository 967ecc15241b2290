/*
 * Animates four sprite materials (cave elf, ghost and two foreground dancers) in time with the
 * music and the player's drags. Init copies the shared materials into per-instance materials and
 * caches shader property IDs. Setup subscribes OnBeat to the beat instrument's marker event,
 * Unsetup removes it, and SetBeatInstrument moves it to another instrument. Tick advances a 0..1
 * beat progression from bpm and pitch, which OnBeat resets on every second marker, and while the
 * monster's instruments are active it maps each instrument's normalized reposition through curves
 * into headbob, inflate, noding, alpha and spline speed values. It also grants the ghostRainbow
 * achievement once both instrument pairs have been dragged, and exposes the pitch read in Tick to
 * the sprites through GetCurrentPitch.
 */
using System;
using UnityEngine;

//This is to control the sprites, reacting to time and music.
[System.Serializable]
public class SpriteMusicController : CreatureSpriteSubComponent<BasementSpriteManager>
{
    [NonSerialized] private BasementSongSequencer _songSequencer;
    /// <summary>
    /// Its instrumentsAreActive flag gates every material, sprite and spline update in Tick.
    /// </summary>
    [NonSerialized] private BasementMonsterInteraction _monsterInteractionRef;


    #region config 
    [Header("References")]
    public InstrumentTrackObject beatInstrument;
    public InstrumentTrackObject pitchInstrument;
    
    [Header("Materials")]
    public Material caveElfMaterial;
    public Material ghostMaterial;
    public Material foregroundDancerMaterial;
    public Material foregroundDancerMaterial02;

    [Header("Instrument Connection")]
    public IntereactionInstrumentEye caveElfInstrument;
    public IntereactionInstrumentEye ghostInstrument;
    public InteractionInstrumentDrag foregroundDancerInstrument;
    public InteractionInstrumentDrag foregroundDancerInstrument02;
    
    [Header("Bone Controller Connection")]
    public BoneControllerObject caveElfBoneController;
    public BoneControllerObject ghostBoneController;
    public BoneControllerObject foregroundDancerBoneController;
    public BoneControllerObject foregroundDancerBoneController02;

    [Header("Instrument Headbob")]
    public AnimationCurve caveElfHeadbobCurve;
    public AnimationCurve ghostHeadbobCurve;
    public AnimationCurve foregroundDancerHeadbobCurve;
    
    [Header("Instrument Inflate")]
    public AnimationCurve caveElfInflateCurve;
    public AnimationCurve ghostInflateCurve;
    public AnimationCurve foregroundDancerInflateCurve;

    [Header("Instrument Noding")]
    public AnimationCurve caveElfNodingCurve;
    public AnimationCurve ghostNodingCurve;
    public AnimationCurve foregroundDancerNodingCurve;

    [Header("Movement & Splines")]
    public AnimationCurve foregroundDancerSplineTimeCurve;
    public AnimationCurve ghostSplineTimeCurve;
    public AutoIncrementSplineTime foregroundDancerSplineTime;
    public AutoIncrementSplineTime ghostSplineTime;

    public AnimationCurve foregroundDancerSineMoveCurve;

    /// <summary>
    /// Scales how fast the beat progression grows: at 120 bpm and pitch 1 it gains 0.8 per second.
    /// </summary>
    [Header("Beat Sync")]
    public float beatCorrectionMultiplier = 0.8f;
    
    #endregion

    #region private variables 
    /// <summary>
    /// Shader property IDs are cached in Init so the many per-frame SetFloat calls avoid string
    /// lookups.
    /// </summary>
    private int _beatProgressionID;
    private int _alphaID;
    private int _headbobID;
    private int _inflateID;
    private int _nodingID;

    /// <summary>
    /// Per-instance copies made in Init, so the values written each frame leave the shared material
    /// assets untouched.
    /// </summary>
    [NonSerialized] public Material caveElfMatInstance;
    [NonSerialized] public Material ghostMatInstance;
    [NonSerialized] public Material foregroundDancerMatInstance;
    [NonSerialized] public Material foregroundDancerMatInstance02;


    /// <summary>
    /// The cave elf alpha starts at 1 and Tick never changes it. The other three start at 0 and
    /// fade in only while their bone controllers are repositioned.
    /// </summary>
    private float _caveElfMatAlpha = 1f;
    private float _ghostMatAlpha;
    private float _foregroundDancerMatAlpha;
    private float _foregroundDancerMatAlpha02;

    private float _foregroundDancerHeadbobVal;
    private float _foregroundDancerHeadbobVal02;
    private float _ghostHeadbobVal;
    private float _caveElfHeadbobVal;    

    private float _foregroundDancerInflateVal;
    private float _foregroundDancerInflateVal02;
    private float _ghostInflateVal;
    private float _caveElfInflateVal;

    private float _foregroundDancerNodingVal;
    private float _foregroundDancerNodingVal02;
    private float _ghostNodingVal;
    private float _caveElfNodingVal;

    /// <summary>
    /// Kept between frames so the dancers' spline speed eases instead of following the drag
    /// directly.
    /// </summary>
    private float _smoothForegroundDancerSplineSpeed;


    #endregion
    private int _currentBeat;
    /// <summary>
    /// Fraction of a two-marker period, clamped to 0..1 and written to _BeatProgression on all four
    /// materials.
    /// </summary>
    private float _beatProgression = 0f;
    private float _currentPitch;

    public override void Init()
    {
        base.Init();

        // In edit mode Init stops here, so no scene references are resolved and no material copies
        // are made.
        if (!Application.isPlaying)
            return;

        _songSequencer = Game.Instance.basement.songSequencer;
        _monsterInteractionRef = Game.Instance.basement.basementMonster.monsterInteraction;

        _beatProgressionID = Shader.PropertyToID("_BeatProgression");
        _alphaID = Shader.PropertyToID("_Alpha");
        _headbobID = Shader.PropertyToID("_Headbob");
        _inflateID = Shader.PropertyToID("_Inflate");
        _nodingID = Shader.PropertyToID("_Noding");

        caveElfMatInstance = new Material(caveElfMaterial);
        ghostMatInstance = new Material(ghostMaterial);
        foregroundDancerMatInstance = new Material(foregroundDancerMaterial);
        foregroundDancerMatInstance02 = new Material(foregroundDancerMaterial02);

        // Matches the starting alpha fields: cave elf visible, the others hidden.
        caveElfMatInstance.SetFloat(_alphaID, 1f);
        ghostMatInstance.SetFloat(_alphaID, 0f);
        foregroundDancerMatInstance.SetFloat(_alphaID, 0f);
        foregroundDancerMatInstance02.SetFloat(_alphaID, 0f);
    }

    private bool _isGhostRainbowCompleted;
    private bool _hasDraggedBothEyes;
    private bool _hasDraggedBothEars;
    
    public override void Setup()
    {
        base.Setup();
        beatInstrument.audioMarkerData.OnMarkerTrigger += OnBeat;        
        // Read once per Setup; while it is true, Tick skips the achievement checks entirely.
        _isGhostRainbowCompleted = Achievements.IsAchievementCompleted(Achievements.AchievementsList.ghostRainbow);        
    }
    public override void Unsetup()
    {
        base.Unsetup();
        if (beatInstrument.audioMarkerData != null)
        {
            beatInstrument.audioMarkerData.OnMarkerTrigger -= OnBeat;
        }
    }
    
    public void SetBeatInstrument(InstrumentTrackObject newBeatInstrument)
    {
        // The old instrument's handler is removed first, so OnBeat is not driven by two marker
        // streams at once.
        beatInstrument.audioMarkerData.OnMarkerTrigger -= OnBeat;
        beatInstrument = newBeatInstrument;
        newBeatInstrument.audioMarkerData.OnMarkerTrigger += OnBeat;
    }

    public override void Tick()
    {        
        _currentPitch = pitchInstrument.masterPitch;
        
        // Example: bpm 120, multiplier 0.8, pitch 1 and a 1/60 s frame add about 0.0133, reaching
        // 1 after 1.25 s unless OnBeat resets it first; at 60 bpm it grows half as fast. This runs
        // even when the instruments are inactive, unlike the material writes below.
        _beatProgression += Time.deltaTime * (beatInstrument.audioMarkerData.bpm / 120f) * beatCorrectionMultiplier * _currentPitch;
        _beatProgression = Mathf.Clamp01(_beatProgression);

        // When the instruments are inactive, the materials and spline speeds keep whatever values
        // were last written.
        if (_monsterInteractionRef.instrumentsAreActive)
        {
            // The cave singers are shown exactly while the cave elf bone controller reports a
            // touch.
            if(caveElfBoneController.hasTouch)
            {
                spriteManager.AppearCaveSingers(true);
            }
            else
            {
                spriteManager.AppearCaveSingers(false);
            }

            //Opacity Stuff for specific cards with opacity
            if(ghostBoneController.amountRepositioned > .1f) //Alpha Relationship On/Off
            {
                // Fading in moves a deltaTime share of the remaining gap each frame, so it slows
                // near 1. Fading out is linear at 1 per second and stops at 0.
                _ghostMatAlpha = Mathf.Lerp(_ghostMatAlpha, 1f, Time.deltaTime);
            }
            else
            {
                if (_ghostMatAlpha > 0f)
                {
                    _ghostMatAlpha -= Time.deltaTime;

                    if (_ghostMatAlpha < 0f)
                        _ghostMatAlpha = 0f;
                }
            }

            if(foregroundDancerBoneController.amountRepositioned > .1f) //Alpha Relationship On/Off
            {
                _foregroundDancerMatAlpha = Mathf.Lerp(_foregroundDancerMatAlpha, 1f, Time.deltaTime);
            }
            else
            {
                if (_foregroundDancerMatAlpha > 0f)
                {
                    _foregroundDancerMatAlpha -= Time.deltaTime;

                    if (_foregroundDancerMatAlpha < 0f)
                        _foregroundDancerMatAlpha = 0f;
                }
            }


             if(foregroundDancerBoneController02.amountRepositioned > .1f) //Alpha Relationship On/Off
            {
                _foregroundDancerMatAlpha02 = Mathf.Lerp(_foregroundDancerMatAlpha02, 1f, Time.deltaTime);
            }
            else
            {
                if (_foregroundDancerMatAlpha02 > 0f)
                {
                    _foregroundDancerMatAlpha02 -= Time.deltaTime;

                    if (_foregroundDancerMatAlpha02 < 0f)
                        _foregroundDancerMatAlpha02 = 0f;
                }
            }

            //Update the values pushed to the shader - normalized versions of the reposition values 
            var caveElfInstLinkVal = caveElfInstrument.GetRepositionOverMaxClamp();
            var ghostInstLinkVal = ghostInstrument.GetRepositionOverMaxClamp();
            var foregroundDancerInstLinkVal = foregroundDancerInstrument.GetRepositionOverMaxClamp();
            var foregroundDancerInstLinkVal02 = foregroundDancerInstrument02.GetRepositionOverMaxClamp();

            //Headbob 
            _caveElfHeadbobVal = caveElfHeadbobCurve.Evaluate(caveElfInstLinkVal);
            _ghostHeadbobVal = ghostHeadbobCurve.Evaluate(ghostInstLinkVal);
            _foregroundDancerHeadbobVal = foregroundDancerHeadbobCurve.Evaluate(foregroundDancerInstLinkVal);
            // The second dancer reuses the first dancer's curves, so equal drags on both give
            // equal values.
            _foregroundDancerHeadbobVal02 = foregroundDancerHeadbobCurve.Evaluate(foregroundDancerInstLinkVal02);

            //Inflate 
            _caveElfInflateVal = caveElfInflateCurve.Evaluate(caveElfInstLinkVal);
            _ghostInflateVal = ghostInflateCurve.Evaluate(ghostInstLinkVal);
            _foregroundDancerInflateVal = foregroundDancerInflateCurve.Evaluate(foregroundDancerInstLinkVal);
            _foregroundDancerInflateVal02 = foregroundDancerInflateCurve.Evaluate(foregroundDancerInstLinkVal02);
            
            //Noding 
            _caveElfNodingVal = caveElfNodingCurve.Evaluate(caveElfInstLinkVal);
            _ghostNodingVal = ghostNodingCurve.Evaluate(ghostInstLinkVal);
            _foregroundDancerNodingVal = foregroundDancerNodingCurve.Evaluate(foregroundDancerInstLinkVal);
            _foregroundDancerNodingVal02 = foregroundDancerNodingCurve.Evaluate(foregroundDancerInstLinkVal02);

            // Both flags stay set once raised, so the eye pair and the ear pair may be dragged at
            // different moments. Each pair only counts when both members are above 0.1 in the same
            // frame.
            if(!_isGhostRainbowCompleted)
            {
                if(caveElfInstLinkVal > .1f && ghostInstLinkVal > .1f)
                {
                    _hasDraggedBothEyes = true;
                }

                if(foregroundDancerInstLinkVal > .1f && foregroundDancerInstLinkVal02 > .1f)
                {
                    _hasDraggedBothEars = true;
                }


                if(_hasDraggedBothEyes && _hasDraggedBothEars)
                {
                    Achievements.SetAchievementCompleted(Achievements.AchievementsList.ghostRainbow);
                    // Setting the local flag stops the achievement call from repeating on later
                    // frames.
                    _isGhostRainbowCompleted = true;
                }
            }

            // All four materials share one progression, so every sprite keeps the same beat phase.
            caveElfMatInstance.SetFloat(_beatProgressionID, _beatProgression);
            ghostMatInstance.SetFloat(_beatProgressionID, _beatProgression);
            foregroundDancerMatInstance.SetFloat(_beatProgressionID, _beatProgression);
            foregroundDancerMatInstance02.SetFloat(_beatProgressionID, _beatProgression);

            ghostMatInstance.SetFloat(_alphaID, _ghostMatAlpha);
            foregroundDancerMatInstance.SetFloat(_alphaID, _foregroundDancerMatAlpha);
            foregroundDancerMatInstance02.SetFloat(_alphaID, _foregroundDancerMatAlpha02);

            caveElfMatInstance.SetFloat(_headbobID, _caveElfHeadbobVal);
            ghostMatInstance.SetFloat(_headbobID, _ghostHeadbobVal);
            foregroundDancerMatInstance.SetFloat(_headbobID, _foregroundDancerHeadbobVal);
            foregroundDancerMatInstance02.SetFloat(_headbobID, _foregroundDancerHeadbobVal02);

            caveElfMatInstance.SetFloat(_inflateID, _caveElfInflateVal);
            ghostMatInstance.SetFloat(_inflateID, _ghostInflateVal);
            foregroundDancerMatInstance.SetFloat(_inflateID, _foregroundDancerInflateVal);
            foregroundDancerMatInstance02.SetFloat(_inflateID, _foregroundDancerInflateVal02);

            caveElfMatInstance.SetFloat(_nodingID, _caveElfNodingVal);
            ghostMatInstance.SetFloat(_nodingID, _ghostNodingVal);
            foregroundDancerMatInstance.SetFloat(_nodingID, _foregroundDancerNodingVal);
            foregroundDancerMatInstance02.SetFloat(_nodingID, _foregroundDancerNodingVal02);

            //Values that drive the splines
            _smoothForegroundDancerSplineSpeed = Mathf.Lerp(_smoothForegroundDancerSplineSpeed, foregroundDancerSplineTimeCurve.Evaluate( (foregroundDancerInstLinkVal + foregroundDancerInstLinkVal02) / 2), 8 * Time.deltaTime);
            foregroundDancerSplineTime.offsetSpeed = _smoothForegroundDancerSplineSpeed;
            // The ghost's spline speed follows its curve directly, with no smoothing.
            ghostSplineTime.offsetSpeed = ghostSplineTimeCurve.Evaluate(ghostInstLinkVal);
        }
    }

    private void OnBeat()
    {
        _currentBeat++;

        // Resetting only on even counts makes one progression cycle span two markers.
        if(_currentBeat % 2 == 0) //1/2 Beat sync for animation stuff
            _beatProgression = 0f;
    }

    /// <summary>
    /// Returns the pitch read in the latest Tick, and 0 before the first one.
    /// </summary>
    public float GetCurrentPitch() => _currentPitch;
    
}
