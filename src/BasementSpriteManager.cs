/*
 * Spawns and drives the basement's touchable sprites and hands them shared animation data. In play
 * mode, Init builds one singer per cave hole parented to that hole, then one ghost per spawn
 * point, then foregroundSquareCount squares spread along a spline. It collects them into
 * touchSprites, calls Initialize on each only after all exist, and shuffles the voice notes. Tick
 * then calls FrameUpdate on each sprite in that order. The Get methods hand out curves, colors and
 * notes round robin, each from its own index, so successive callers receive different entries.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SpriteBodyVariation 
{
    public enum SpriteVoiceVariation { None, Voice01, Voice02}
    public Sprite headSprite;
    public Sprite bodySprite;
    public SpriteVoiceVariation voiceVariation;
}

public class BasementSpriteManager : MasterBehaviour
{
    [Header("References")]
    public TouchSprite caveHoleSingerPrefab;
    public TouchSprite ghostPrefab;
    public TouchSprite foregroundSquarePrefab;
    public TouchSprite foregroundSquarePrefab02;
    public CaveHole[] caveHoles;
    public GhostSpawnPosition[] ghostSpawns;
    public PlaygroundSplines.PlaygroundSpline ghostSpawnSpline;
    public PlaygroundSplines.PlaygroundSpline foregroundSquaresSpawnSpline;

    [System.NonSerialized]
    public TouchSprite[] touchSprites;
    [System.NonSerialized]
    public TouchSpriteCave[] caveHoleTouchSprites;
    [System.NonSerialized]
    public TouchSpriteGhost[] ghostTouchSprites;
    [System.NonSerialized]
    public TouchSpriteForegroundSquare[] foregroundSquareTouchSprites;

    public SpriteTouchController spriteTouchController;
    public SpriteMusicController spriteMusicController;

    [Header("Cave Singers Animation Curves")]
    
    public AnimationCurve[] caveSingerAppearAnimationCurve;
    /// <summary>
    /// Each array below has its own cursor, advanced by its getter and wrapped by the array length.
    /// An empty array throws on the first call.
    /// </summary>
    private int _caveSingerAppearCurveIndex;

    public AnimationCurve[] beatAnimationCurves;
    private int _beatAnimCurveIndex;

    public AnimationCurve[] caveSingerDisappearAnimationCurves;
    private int _disappearAnimCurveIndex;

    public AnimationCurve[] caveSingerAppearScaleAnimationCurves;
    private int _caveSingerAppearScaleAnimCurveIndex;

    public AnimationCurve[] caveSingerAppearRotationAnimationCurves;
    private int _caveSingerAppearRotationAnimCurveIndex;

    [Header("Cave Singers Settings")]
    [MinMaxRange(0f, 1f)]
    public Vector2 caveSingersAppearTime;
    [MinMaxRange(0f, 1f)]
    public Vector2 caveSingersDisappearTime;
    [MinMaxRange(0f, 1f)]
    public Vector2 caveSingersHeadBobAmount;

    public SpriteBodyVariation[] caveSingerBodyVariations;

    public Color32[] caveSingerBaseColors;
    private int _caveSingerbaseColorIndex;

    /// <summary>
    /// Not serialized, so the inspector never overrides these notes. Init shuffles them once and
    /// GetCaveSingerVoiceNote walks the shuffled order.
    /// </summary>
    [System.NonSerialized]
    [Header("Cave Singers Voices")]
    public int[] voiceNotes = new int[] { 0, 2, 4, 5, 7, 9, 11, 12, 14 };
    private int _caveSingerVoiceNoteIndex;

    public int foregroundSquareCount = 8;

    [Header("Ghost Settings")]
    public bool useGhostSplineMotion = false;
    public float ghostSplineTimeOffset = 0.2f;
    public float ghostSplineSpeed = 0.2f;

    [Header("Ghost Animation Curves")]
    public AnimationCurve[] ghostFlyAnimationCurves;
    private int _ghostFlyCurveIndex;

    /// <summary>
    /// Sub-components are set up even outside play mode, but sprites are built only while playing.
    /// The sprites' materials come from spriteMusicController, so it is set up first.
    /// </summary>
    public override void Init()
    {
        InitSubComponent(ref spriteTouchController);
        InitSubComponent(ref spriteMusicController);

        if (!Application.isPlaying) { return; }

        List<TouchSprite> spriteList = new List<TouchSprite>();

        //Cave holes
        caveHoleTouchSprites = new TouchSpriteCave[caveHoles.Length];
        for (int i = 0; i < caveHoles.Length; i++)
        {
            CaveHole caveHole = caveHoles[i];
            // Spawned at the hole, then parented and shifted by visibleTargetPosition in the
            // hole's local space. The prefab must carry a TouchSpriteCave, or the cast yields
            // null.
            TouchSprite caveElf = Instantiate(caveHoleSingerPrefab, caveHole.transformRef.position, Quaternion.identity);
            caveElf.name = caveHoleSingerPrefab.name + i.ToString();
            caveElf.transform.parent = caveHole.transformRef;
            caveElf.transform.localPosition += caveHole.visibleTargetPosition;

            TouchSpriteCave caveHoleSprite = caveElf as TouchSpriteCave;
            caveHoleSprite.hiddenPosition = caveHole.hiddenTargetPosition;
            caveHoleSprite.currentBodyVariationIndex = caveHole.startVariationIndex;

            // All singers share one material instance, and so do all ghosts.
            caveHoleSprite.spriteBodyRef.sharedMaterial = spriteMusicController.caveElfMatInstance;
            caveHoleSprite.spriteFaceRef.sharedMaterial = spriteMusicController.caveElfMatInstance;

            caveHoleTouchSprites[i] = caveHoleSprite;
            spriteList.Add(caveElf);
        }

        //Ghosts
        ghostTouchSprites = new TouchSpriteGhost[ghostSpawns.Length];
        for (int i = 0; i < ghostTouchSprites.Length; i++)
        {
            GhostSpawnPosition ghostPosition = ghostSpawns[i];
            TouchSprite ghostSprite = Instantiate(ghostPrefab, ghostPosition.transformRef.position, Quaternion.identity);
            ghostSprite.name = ghostPrefab.name + i.ToString();
            ghostSprite.transform.parent = transform;
            TouchSpriteGhost touchSpriteGhost = ghostSprite as TouchSpriteGhost;
            touchSpriteGhost.flyStartTime = ghostPosition.startingFlyTime;
            // Ghosts are staggered along the spline, e.g. with an offset of 0.2 the third ghost
            // gets 0.4.
            touchSpriteGhost.splineOffsetTime = ghostSplineTimeOffset * i;

            touchSpriteGhost.spriteBodyRef.sharedMaterial = spriteMusicController.ghostMatInstance;
            touchSpriteGhost.spriteFaceRef.sharedMaterial = spriteMusicController.ghostMatInstance;

            ghostTouchSprites[i] = touchSpriteGhost;
            spriteList.Add(ghostSprite);
        }

        //Foreground squares
        foregroundSquareTouchSprites = new TouchSpriteForegroundSquare[foregroundSquareCount];
        for (int i = 0; i < foregroundSquareCount; i++)
        {
            // Squares are spaced evenly from 0 up to but not reaching 1, e.g. 8 squares sit at 0,
            // 0.125 and so on up to 0.875.
            float splinePoint = (float) i / (float) foregroundSquareCount;
            Vector3 positionInSpline = foregroundSquaresSpawnSpline.GetPoint(splinePoint);

            // Even and odd squares alternate prefab and material, with zOffset 0 for even squares
            // and 0.1 for odd ones.
            bool isEvenSquare = i%2 == 0;
            TouchSprite foregroundSquarePrefabInstantiated = Instantiate((isEvenSquare) ? foregroundSquarePrefab : foregroundSquarePrefab02, positionInSpline, Quaternion.identity);
            foregroundSquarePrefabInstantiated.name = ghostPrefab.name + i.ToString();
            foregroundSquarePrefabInstantiated.transform.parent = transform;
            TouchSpriteForegroundSquare touchSpriteForegroundSquare = foregroundSquarePrefabInstantiated as TouchSpriteForegroundSquare;
            touchSpriteForegroundSquare.splineOffsetTime = splinePoint;
            touchSpriteForegroundSquare.zOffset = (isEvenSquare) ? 0f : 0.1f;
            Material dancerMaterial = isEvenSquare ? spriteMusicController.foregroundDancerMatInstance : spriteMusicController.foregroundDancerMatInstance02;
            touchSpriteForegroundSquare.spriteBodyRef.sharedMaterial = dancerMaterial;
            touchSpriteForegroundSquare.spriteFaceRef.sharedMaterial = dancerMaterial;

            foregroundSquareTouchSprites[i] = touchSpriteForegroundSquare;
            spriteList.Add(foregroundSquarePrefabInstantiated);
        }

        // The order is cave singers, then ghosts, then squares, and Tick updates them in that
        // order.
        touchSprites = spriteList.ToArray();
        for (int i = 0; i < touchSprites.Length; i++)
        {
            TouchSprite touchSprite = touchSprites[i];
            touchSprite.Initialize();
        }

        Utils.ShuffleArray(voiceNotes);
    }

    public override void Tick()
    {
        for (int i = 0; i < touchSprites.Length; i++)
        {
            TouchSprite touchSprite = touchSprites[i];
            touchSprite.FrameUpdate();
        }
    }

    /// <summary>
    /// Shows or hides every cave singer at once.
    /// </summary>
    public void AppearCaveSingers(bool appear)
    {
        for (int i = 0; i < caveHoleTouchSprites.Length; i++)
        {
            TouchSpriteCave caveSinger = caveHoleTouchSprites[i];
            if (appear)
            {
                caveSinger.Appear();
            }
            else
            {
                caveSinger.Disappear();
            }
        }
    }

    public AnimationCurve GetGhostFlyAnimationCurve()
    {
        AnimationCurve curve = ghostFlyAnimationCurves[_ghostFlyCurveIndex];
        _ghostFlyCurveIndex = (_ghostFlyCurveIndex + 1) % ghostFlyAnimationCurves.Length;

        return curve;
    }

    public AnimationCurve GetCaveSingerAppearCurve()
    {
        AnimationCurve curve = caveSingerAppearAnimationCurve[_caveSingerAppearCurveIndex];
        _caveSingerAppearCurveIndex = (_caveSingerAppearCurveIndex + 1) % caveSingerAppearAnimationCurve.Length;

        return curve;
    }

    public AnimationCurve GetCaveSingerDisappearAnimationCurve()
    {
        AnimationCurve curve = caveSingerDisappearAnimationCurves[_disappearAnimCurveIndex];
        _disappearAnimCurveIndex = (_disappearAnimCurveIndex + 1) % caveSingerDisappearAnimationCurves.Length;

        return curve;
    }

    public AnimationCurve GetCaveSingerAppearScaleAnimationCurve()
    {
        AnimationCurve curve = caveSingerAppearScaleAnimationCurves[_caveSingerAppearScaleAnimCurveIndex];
        _caveSingerAppearScaleAnimCurveIndex = (_caveSingerAppearScaleAnimCurveIndex + 1) % caveSingerAppearScaleAnimationCurves.Length;

        return curve;
    }

    public AnimationCurve GetCaveSingerAppearRotationAnimationCurve()
    {
        AnimationCurve curve = caveSingerAppearRotationAnimationCurves[_caveSingerAppearRotationAnimCurveIndex];
        _caveSingerAppearRotationAnimCurveIndex = (_caveSingerAppearRotationAnimCurveIndex + 1) % caveSingerAppearRotationAnimationCurves.Length;

        return curve;
    }

    public AnimationCurve GetBeatAnimationCurve()
    {
        AnimationCurve curve = beatAnimationCurves[_beatAnimCurveIndex];
        _beatAnimCurveIndex = (_beatAnimCurveIndex + 1) % beatAnimationCurves.Length;

        return curve;
    }

    public Color32 GetCaveSingerBaseColor()
    {
        Color32 color = caveSingerBaseColors[_caveSingerbaseColorIndex];
        _caveSingerbaseColorIndex = (_caveSingerbaseColorIndex +  1) % caveSingerBaseColors.Length;

        return color;
    }

    /// <summary>
    /// Wraps the index, e.g. 5 with three variations picks entry 2.
    /// </summary>
    public SpriteBodyVariation GetCaveSingerBodyVariation(int variationIndex)
    {
        SpriteBodyVariation variation = caveSingerBodyVariations[variationIndex % caveSingerBodyVariations.Length];
        return variation;
    }

    public int GetCaveSingerVoiceNote()
    {
        int voiceNote = voiceNotes[_caveSingerVoiceNoteIndex];
        _caveSingerVoiceNoteIndex = (_caveSingerVoiceNoteIndex + 1) % voiceNotes.Length;

        return voiceNote;
    }
}
