/*
 * Base class for the cube puzzles. It starts inactive at setup. The wrappers _OnActivated,
 * _OnCompleted and _OnReset toggle the object and manage an optional shadow locked to the table
 * plane, then call the virtual hooks that subclasses override. IsCompleted returns false by
 * default, so a subclass must override it for its step to complete. PlayConfettiAt moves and
 * enables a shared confetti burst and starts a one-second timer; _Tick refreshes a confetti loop
 * sound while that timer runs.
 */
using UnityEngine;

public class TopFloorCubePuzzleBase : MasterBehaviour
{
    /// <summary>
    /// Assigned by TopFloorCubePuzzle.Init and kept out of serialization.
    /// </summary>
    [System.NonSerialized]
    public TopFloorCubePuzzle sequence;

    [Header("Shadow config")]
    public Transform shadowPivot;
    public Mesh shadowMesh;
    /// <summary>
    /// Null whenever no shadow exists; DestroyShadow sets it back to null, so destroying it twice
    /// does nothing.
    /// </summary>
    protected ShadowManager.Shadow _shadow;
    public float shadowScale = 1;
    /// <summary>
    /// Only the y component feeds the shadow's height in DoShadowFor, where x and z come from
    /// shadowScale. The whole vector is also used as the renderer-bounds correction.
    /// </summary>
    public Vector3 shadowBoundsScaleCorrection = new Vector3(1, 1, 1);
    public bool destroyShadowOnCompletion = true;

    protected override void _Setup()
    {
        base._Setup();
        // Puzzles stay hidden until _OnActivated enables them.
        gameObject.SetActive(false);
    }

    public ShadowManager.Shadow DoShadowFor(Transform shadowPivot)
    {
        ShadowManager.Shadow shadow = ShadowManager.DoShadowFor(shadowPivot.gameObject, new Vector3(shadowScale, shadowBoundsScaleCorrection.y, shadowScale), 0.01f, ShadowShapeEnum.Cube);
        // Pins the shadow to the table's height so it lies on the table surface.
        shadow.LockShadowPlane(Game.Instance.topFloor.tableTransform.position.y, true);
        shadow.transform.forward = shadowPivot.forward;
        Renderer[] renderers = shadowPivot.GetComponentsInChildren<Renderer>();

        // Bounds-following and the custom mesh are used only when the pivot has renderers beneath
        // it.
        if (renderers.Length > 0)
        {
            shadow.FollowRendererBounds(renderers);
            shadow.SetRendererBoundsScaleCorrection(shadowBoundsScaleCorrection);
            if (shadowMesh)
                shadow.SetMesh(shadowMesh);
        }
        return shadow;
    }

    /// <summary>
    /// A value of -1 means idle; PlayConfettiAt sets it to one second.
    /// </summary>
    private float _confettiTimer = -1;
    private SASource _confettiLoopSource;
    public void _OnActivated()
    {
        gameObject.SetActive(true);
        // A shadow is created only when shadowPivot is set; DestroyShadow handles the case where
        // none exists.
        if (shadowPivot != null)
        {
            _shadow = DoShadowFor(shadowPivot);
        }
        OnActivated();
    }

    public void _OnCompleted()
    {
        // Completion lets the shadow animate out, while reset removes it immediately.
        if(destroyShadowOnCompletion)
            DestroyShadow();
        OnCompleted();
    }

    void DestroyShadow(bool animate = true)
    {
        if (_shadow != null)
        {
            if (animate) _shadow.DestroyWithAnimation();
            else _shadow.Destroy();

            _shadow = null;
        }
    }

    public void _OnReset()
    {
        // Reset hides the object and drops the shadow before the subclass hook runs.
        gameObject.SetActive(false);
        DestroyShadow(false);
        OnReset();
    }

    public virtual void OnActivated()
    {

    }

    public override void _Tick()
    {
        base._Tick();
        // While time remains, the previous loop source is passed in each frame and the returned
        // source is kept. For example, after PlayConfettiAt this runs for about one second of
        // frames, and once the timer reaches 0 or less it stops calling PlayLoop.
        if (_confettiTimer > 0)
        {
            _confettiTimer -= Time.deltaTime;
            _confettiLoopSource = AudioManager.PlayLoop(SceneAudioHub.topFloorAudioHub.confettiLoop, _confettiLoopSource, 0f);
        }
    }

    public virtual void ActiveTick()
    {

    }

    public virtual void OnCompleted()
    {

    }

    public virtual void OnReset()
    {

    }

    /// <summary>
    /// The default never completes, so the owning step stays Active until a subclass overrides
    /// this.
    /// </summary>
    public virtual bool IsCompleted()
    {
        return false;
    }


    public void PlayConfettiAt(Vector3 position)
    {
        // All cube puzzles share this one particle system, so a second call moves the burst.
        ParticleSystem confettiBurst = Game.Instance.topFloor.particlesHub.cubeParticles.confettiBurst;

        confettiBurst.transform.position = position;
        confettiBurst.gameObject.SetActive(true);
        AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.confettiEffect, 0f, -1f, -1f);
        // Each call restarts the one-second loop window.
        _confettiTimer = 1;
    }

    public virtual void OnTouchStart(STTouch touch)
    {
    }

    public virtual void OnTouchUpdate(STTouch touch)
    {
    }

    public virtual void OnTouchEnd(STTouch touch)
    {
    }
}
