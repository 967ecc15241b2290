/*
 * Holds the tea machine's inside-section animation curves and its array of sections. In play mode
 * it initialises each section through the master, and in Setup it caches curve durations for the
 * sections to read. Show and Hide forward to every section. While the unlock-by-drag sequence is
 * incomplete, Tick turns how many sections are asleep into the volume of a looping sleeping sound.
 */
using System;
using UnityEngine;


[Serializable]
public class TopFloorTeaMachineInsideSections : TopFloorMagicObjectSubComponent<TopFloorTeaMachine>
{
    [Header("Curves")]
    public AnimationCurve bodyShowThroughHoleScale;
    public AnimationCurve bodyHideThroughHoleScale;

    [Header("Animation")]
    public AnimationCurve rotationCurve;
    public AnimationCurve speedApplyCurve;
    public Vector2AnimationCurve onTouchSliceScaleCurve;
    public Vector2AnimationCurve dueToSliceSpeedScaleCurve;
    public Vector2AnimationCurve onReleaseSliceScaleCurve;

    public AnimationCurve eyeOffsetCurve;
    public Vector2AnimationCurve eyeIdleLoopScaleCurve;
    public Vector2AnimationCurve openEyeCurve;
    public Vector2AnimationCurve closeEyeCurve;
    public Vector2AnimationCurve openEyeIdlePupilScaleCurve;

    [Header("Eye Animations")]
    public AnimationCurve eyeAppearOpenLidRotationCurve;
    public AnimationCurve eyeDisappearLerpCurve;

    public AnimationCurve eyeLidSleepingIdleCurve;
    public AnimationCurve eyeLidBlinkRotationCurve;

    public AnimationCurve eyeAlignedLidRotationCurve;
    public AnimationCurve eyeUnalignedLerpCurve;

    [Header("Body Animations")]
    public Vector2AnimationCurve alignedEyeBodyScaleCurve;
    public AnimationCurve unalignedEyeBodyScaleCurve;

    [Header("Stretch Animations")]
    public AnimationCurve stretchOffset;
    public AnimationCurve stretchScaleAnimation;

    [Header("Aligned Animations")]
    public Vector2AnimationCurve fullyAlignedBodyScaleCurve;

    /// <summary>
    /// Filled from the matching curves in Setup and 0 until then.
    /// </summary>
    [NonSerialized] public float eyeAppearAnimationDuration;
    [NonSerialized] public float eyeAlignedAnimationDuration;
    [NonSerialized] public float eyeLidBlinkAnimationDuration;

    [NonSerialized] public float alignedEyeBodyScaleAnimationDuration;

    [Header("Sections")]
    public TopFloorTeaMachineSection[] insideSections;

    private SASource _sleepingLoopSource;
    private float _sleepingVolume;

    public override void Init()
    {
        base.Init();
        // Sections are only registered while playing, so edit-mode initialisation leaves them
        // untouched.
        if (Application.isPlaying)
        {
            for (var i = 0; i < insideSections.Length; i++)
            {
                master.InitPublicSubComponent(ref insideSections[i]);
                insideSections[i].index = i;
            }
        }
    }

    public override void Setup()
    {
        eyeAppearAnimationDuration = eyeAppearOpenLidRotationCurve.Duration();
        eyeAlignedAnimationDuration = eyeAlignedLidRotationCurve.Duration();
        eyeLidBlinkAnimationDuration = eyeLidBlinkRotationCurve.Duration();

        alignedEyeBodyScaleAnimationDuration = alignedEyeBodyScaleCurve.Duration();
    }

    public override void OnResetMagicObject()
    {
        for (var i = 0; i < insideSections.Length; i++)
            insideSections[i].Reset();

        // Only the volume is cleared; the loop source handle is kept.
        _sleepingVolume = 0;
    }

    public void Show()
    {
        Show(true);
    }

    public void Hide()
    {
        Show(false);
    }

    public override void Tick()
    {
        if (!magicObject.unlockByDragSequence.IsCompleted())
        {
            var sleeping = 0f;
            for (var i = 0; i < insideSections.Length; i++)
            {
                // A section counts 1 when visible with its pupil closed, 0.1 when hidden with it
                // closed, and 0 whenever its pupil is open.
                var sectionSleeping = 1f;
                if (!insideSections[i].IsVisible()) sectionSleeping *= .1f;
                if (insideSections[i].isPupilOpen) sectionSleeping *= 0;
                sleeping += sectionSleeping;
            }

            // Example: two visible closed sections, one hidden closed section and one open section
            // give (1 + 1 + 0.1 + 0) / 4 = 0.525. With no sections this is 0 / 0, which gives NaN
            // and fails the test below, so nothing plays.
            sleeping /= insideSections.Length;
            if (sleeping > 0)
            {
                // Eases the volume toward the average at ten times the frame time; Mathf.Lerp
                // clamps that factor to 1, so a long frame jumps straight there.
                _sleepingVolume = Mathf.Lerp(_sleepingVolume, sleeping, Time.deltaTime * 10);
                // The source returned is stored and passed back in on the next call.
                _sleepingLoopSource = AudioManager.PlayLoop(SceneAudioHub.topFloorAudioHub.teaMachine.segment_sleepingLoop, _sleepingLoopSource, 0, _sleepingVolume);
            }
        }
    }

    private void Show(bool show)
    {
        for (var i = 0; i < insideSections.Length; i++)
        {
            if (show)
                insideSections[i].Show();
            else
                insideSections[i].Hide();
        }
    }
}
