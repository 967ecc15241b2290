/*
 * Runs a rhythm puzzle built from chained cube beats, grouped into sequences. Init gives each
 * MaterialInfo its own copy of the cube material and links each sequence's beats into a ring. On
 * activation only the first beat appears, and touches are forwarded to that first beat. ActiveTick
 * scrolls the materials and advances two timers that stay at -1 until PlayCompleted or
 * PlayFinalTransition set them to 0. GetStartingPositionFarthestTo swaps the active cubeBeats
 * array for the farthest sequence's beats, so later touch forwarding and per-beat loops act on
 * that sequence.
 */
using System;
using UnityEngine;

public class TopFloorRythmCube : TopFloorCubePuzzleBase
{
    [Header("References")]
    public TopFloorRythmCubeBeat[] cubeBeats;
    public Transform centerPositionPivot;
    public Transform endPositionPivot;

    [Header("Sequences")]
    public CubeBeatSequence[] sequences;

    [Header("Materials")]
    public Material cubeMaterial;
    public MaterialInfo[] materialInfos;

    [Header("Sound FX")]
    public SAEffect firstFx;
    public SAEffect press;
    public SAEffect pressRelease;
    public SAEffect jumpFx;
    public SAEffect appearFx;
    public SAEffect beepFx;
    public SAEffect hangFx;
    public SAEffect hangFailFx;
    public SAEffect endStartFx;
    public SAEffect endMoveFx;
    public SALoop completedLoop;
    private SASource _completedLoopSource;

    [Header("Coming from previous Puzzle appear Animation")]
    public Vector2AnimationCurve firstBeatAppearScaleCurve;

    [Header("Open Animations")]
    public AnimationCurve openTopSides;
    public Vector2AnimationCurve openScaleCurve;
    
    [Header("Close Animations")]
    public AnimationCurve jumpOffCurve;
    [NonSerialized]
    public float jumpOffCurveDuration;
    public AnimationCurve closeTopSides;
    public Vector2AnimationCurve closeScaleCurve;
    public AnimationCurve jumpDownCurve;
    
    [Header("Apper Animation")]
    public Vector2AnimationCurve appearScaleCurve;
    public Vector2AnimationCurve disappearScaleCurve;
    
    [Header("Side face open")]
    public AnimationCurve sideFaceOpenRotationCurve;
    
    [Header("Hang Animations")]
    public Vector2AnimationCurve hangScaleCurve;
    
    [Header("Pre ending Animation")]
    public Vector2AnimationCurve preEndingStartScaleCurve;
    public Vector2AnimationCurve preEndingShakeScaleCurve;
    public AnimationCurve preEndShakeTimeSpeedCurve;
    public AnimationCurve preEndShakeScaleWeightCurve;

    [Header("Ending Animation")]
    public Vector3AnimationCurve endShakeOffsetCurve;
    public Vector2AnimationCurve endShakeScaleCurve;
    public AnimationCurve endShakeTimeSpeedCurve;
    public AnimationCurve endShakeTimeOffsetCurve;
    public AnimationCurve endShakeTimeScaleCurve;
    public AnimationCurve endJumpOffCurve;

    [Header("Transition to next Puzzle Animation")]
    public AnimationCurve endTransitionGoToCenterOffsetCurve;
    public AnimationCurve endTransitionGoDownOffsetCurve;

    public float touchDownLimit = 0.3f;
    public float nextBeatAppearTimeEvent = 0.8f;
    public float endNextBeatAppearTimeEvent = 0.6f;
    public float endMoveSoundFxTrigger = 0.3f;

    [NonSerialized] 
    public float shakeAnimationTime = -1;
    [NonSerialized] 
    public float endTransitionAnimationTime = -1;

    [NonSerialized]
    public int maxBeatCount;
    
    private bool _isCompleted;
    [NonSerialized]
    public float endTransitionGoToCenterDuration;
    [NonSerialized]
    public float endTransitionAnimationDuration;
    private float _shakeAnimationDuration;

    [Serializable]
    public class CubeBeatSequence
    {
        public Transform sequencePivot;
        [NonSerialized]
        public TopFloorRythmCubeBeat[] cubeBeats;

        public void Setup(TopFloorRythmCube rythmCube)
        {
            // The order in which the components are found sets each beat's index and its
            // successor.
            cubeBeats = sequencePivot.GetComponentsInChildren<TopFloorRythmCubeBeat>();
            for (var i = 0; i < cubeBeats.Length; i++)
            {
                var cubeBeat = cubeBeats[i];
                // The modulo wraps the last beat back to the first: with 4 beats, beat 3 links to
                // beat 0. A sequence with a single beat links to itself.
                cubeBeat.Set(rythmCube, cubeBeats[(i + 1) % cubeBeats.Length], i);
            }
        }

        public Vector3 GetPosition()
        {
            // The first beat's position stands for the whole sequence, so an empty sequence makes
            // this throw.
            return cubeBeats[0].transform.position;
        }
    }
    
    [Serializable]
    public class MaterialInfo
    {
        [NonSerialized]
        public Material material;
        public Texture2D mainTexture;
        public Color cubeColor;
        public Color patternColor;
        public Color overlayColor;
        public Vector2 scrollSign;
    }

    public override void Init()
    {
        // Outside play mode this returns early, so no materials are created and no sequences are
        // set up.
        if (!Application.isPlaying)
            return;

        _shakeAnimationDuration = endShakeTimeSpeedCurve.Duration();
        endTransitionGoToCenterDuration = endTransitionGoToCenterOffsetCurve.Duration();
        // The transition runs go-to-center first and then go-down, so its total is their sum. For
        // example, 1.0 + 0.5 gives 1.5 seconds, which ActiveTick compares against.
        endTransitionAnimationDuration = endTransitionGoToCenterDuration + endTransitionGoDownOffsetCurve.Duration();
        jumpOffCurveDuration = jumpOffCurve.Duration();

        for (var i = 0; i < materialInfos.Length; i++)
        {
            var info = materialInfos[i];
            // Each info gets its own clone, so setting its texture and colors leaves the shared
            // cubeMaterial unchanged.
            var material = new Material(cubeMaterial);
            material.SetTexture("_MainTex", info.mainTexture);
            material.SetColor("_CubeColor", info.cubeColor);
            material.SetColor("_PatternColor", info.patternColor);
            material.SetColor("_CenterOverlayColor", info.overlayColor);
            material.SetFloat("_TimeSignX", info.scrollSign.x);
            material.SetFloat("_TimeSignY", info.scrollSign.y);
            info.material = material;
        }
        
        for (var i = 0; i < sequences.Length; i++)
        {
            var sequence = sequences[i];
            sequence.Setup(this);
        }
    }

    public override void OnActivated()
    {
        Game.Instance.topFloor.particlesHub.cubeParticles.rythmCubeParticles.gameObject.SetActive(true);
        for (var i = 0; i < cubeBeats.Length; i++)
        {
            var cubeBeat = cubeBeats[i];
            cubeBeat.OnActivated();
        }
        // Only the first beat of the current array is shown at activation.
        cubeBeats[0].Appear(false);
        _isCompleted = false;
        transform.parent.gameObject.SetActive(true);
        
        Game.Instance.topFloor.cameraController.ScreenShake(0.2f, 2f, 0.05f);
    }

    public override void OnReset()
    {
        for (var i = 0; i < cubeBeats.Length; i++)
        {
            var cubeBeat = cubeBeats[i];
            cubeBeat.OnReset();
        }

        shakeAnimationTime = -1;
        endTransitionAnimationTime = -1;
        maxBeatCount = 0;
    }

    public override void ActiveTick()
    {
        for (var i = 0; i < materialInfos.Length; i++)
        {
            var info = materialInfos[i];
            // The first material scrolls the opposite way to the others. C# % keeps the sign, so
            // at Time.time = 60 the first material gets -1.2 % 1 = -0.2 and the others get 0.2.
            info.material.SetFloat("_TimePanner", (i == 0 ? -1 : 1) * Time.time * 0.02f % 1);
        }
        
        if (shakeAnimationTime >= 0)
        {
            shakeAnimationTime += Time.deltaTime;
            // The returned source is stored and passed back on the next frame, for as long as the
            // shake timer runs.
            _completedLoopSource = AudioManager.PlayLoop(SceneAudioHub.topFloorAudioHub.cubeAudioHub.rythmCube_modemLoop, _completedLoopSource);
        }
        
        if (endTransitionAnimationTime >= 0)
        {
            endTransitionAnimationTime += Time.deltaTime;

            // _isCompleted makes the confetti and the screen shake fire once. With a 1.5 s
            // duration, they fire on the first frame the timer passes 1.5.
            if (endTransitionAnimationTime > endTransitionAnimationDuration && !_isCompleted)
            {
                // Confetti is placed at the particles pivot of the last beat in the current array.
                PlayConfettiAt(cubeBeats[cubeBeats.Length - 1].particlesPivot.position);
                
                Game.Instance.topFloor.cameraController.ScreenShake(0.15f, 25f, 0.25f);
                _isCompleted = true;
            }
        }
    }

    public override void OnCompleted()
    {
        for (var i = 0; i < cubeBeats.Length; i++)
        {
            var cubeBeat = cubeBeats[i];
            cubeBeat.OnCompleted();
        }
        
        Game.Instance.topFloor.particlesHub.cubeParticles.rythmCubeParticles.gameObject.SetActive(false);
        _isCompleted = true;
        // Stops the shake timer. endTransitionAnimationTime keeps its value until OnReset sets it
        // back to -1.
        shakeAnimationTime = -1;
        transform.parent.gameObject.SetActive(false);
    }

    public override bool IsCompleted()
    {
        return _isCompleted;
    }

    public void IncreaseBeat()
    {
        maxBeatCount++;
    }

    public int ResetBeats()
    {
        // Reads the count and then clears it: after three IncreaseBeat calls this returns 3 and
        // the count becomes 0.
        var beatCount = maxBeatCount;
        maxBeatCount = 0;
        return beatCount;
    }
    
    public void PlayCompleted()
    {
        shakeAnimationTime = 0;
    }

    public void PlayFinalTransition()
    {
        endTransitionAnimationTime = 0;
    }

    public Vector3 GetStartingPositionFarthestTo(Vector3 position)
    {
        // Compares squared distances in the XZ plane and ignores height; skipping the square root
        // keeps the same order. Seen from the origin, sequences at x3,z4 and x1,z1 score 25 and 2,
        // so the first one wins.
        var maxDistance = float.MinValue;
        var maxDistanceBeatPosition = Vector3.zero;
        for (var i = 0; i < sequences.Length; i++)
        {
            var sequence = sequences[i];
            var beatPosition = sequence.GetPosition();
            var pos = beatPosition - position;
            var square = pos.x * pos.x + pos.z * pos.z;
            if (square > maxDistance)
            {
                maxDistance = square;
                maxDistanceBeatPosition = beatPosition;
                // Replaces the active beat array as a side effect. With no sequences, this returns
                // Vector3.zero and cubeBeats stays as it was.
                cubeBeats = sequence.cubeBeats;
            }
        }

        return maxDistanceBeatPosition;
    }

    public override void OnTouchStart(STTouch touch)
    {
        // Only the first beat of the current array receives touches; the beat links set up in
        // Setup connect it to the rest.
        cubeBeats[0].OnTouchStart(touch);
    }

    public override void OnTouchEnd(STTouch touch)
    {
        cubeBeats[0].OnTouchEnd(touch);
    }
}
