/*
 * Base particle effect started and stopped by TopFloorEndOfSequence. StartSequence activates the
 * object, plays its particles and animation and records the main camera's field of view. Tick then
 * blends the main camera toward customCamera's field of view over 0.5 s and, once FadeOutSequence
 * is called, back to the recorded value over another 0.5 s. StopSequence fades the shared overlay
 * lighting quad out from the overlay renderer's colour, stops the particles and deactivates the
 * object.
 */
using UnityEngine;

public class TopFloorEndOfSequenceParticles : MasterBehaviour
{
    protected ParticleSystem _particleSystem;

    public Renderer overlayRenderer;

    protected Renderer _renderer;
    protected Material _material;

    protected Animation _animation;

    public Camera customCamera;

    
    private float _customCameraOriginalFieldOfView;

    /// <summary>
    /// A value of -1 means not running. Both timers are reset to it in StopSequence.
    /// </summary>
    private float _fadeInAnimationTime = -1f;
    private float _fadeOutAnimationTime = -1f;

    protected override void _Init()
    {
        // Components are looked up only in play mode.
        if(Application.isPlaying)
        {
            _particleSystem = GetComponentInChildren<ParticleSystem>();
            _renderer = GetComponentInChildren<Renderer>();
            _material = _renderer.material;
            _animation = GetComponent<Animation>();
        }
        base._Init();
    }

    protected override void _Setup()
    {
        base._Setup();
        // Starts inactive until StartSequence turns it on.
        gameObject.SetActive(false);
    }

    public override void Tick()
    {
        if(_fadeInAnimationTime >= 0.0f){ //Custom camera animation is animated as well
            _fadeInAnimationTime += Time.deltaTime;

            if(_fadeOutAnimationTime >= 0.0f){
                _fadeOutAnimationTime += Time.deltaTime;
            }
            
            if(customCamera != null)
            {
                // Lerp clamps t to 0..1. For example, with an original 60 and a custom 40, the
                // first lerp gives 50 at 0.25 s and 40 from 0.5 s on. While the fade-out timer is
                // -1, its t is -2, which clamps to 0, so the second lerp changes nothing. After
                // 0.25 s of fade-out it yields lerp(40, 60, 0.5) = 50.
                float newFov = Mathf.Lerp(_customCameraOriginalFieldOfView, customCamera.fieldOfView, _fadeInAnimationTime/0.5f);
                newFov = Mathf.Lerp(newFov, _customCameraOriginalFieldOfView, _fadeOutAnimationTime/0.5f);
                Game.Instance.mainCamera.fieldOfView = newFov;
            }
        }
    }

    public void StartSequence()
    {
        trans.gameObject.SetActive(true);
        _particleSystem.Play();
        _animation.Play();

        // custom camera animation
        _customCameraOriginalFieldOfView = Game.Instance.mainCamera.fieldOfView; //Set initial values each tim
        _fadeInAnimationTime = 0f;
        _fadeOutAnimationTime = -1f;
    }

    public void FadeOutSequence()
    {
        _fadeOutAnimationTime = 0.0f;
    }

    public void StopSequence()
    {
        if(overlayRenderer != null && overlayRenderer.gameObject.activeSelf)
        {
            // The overlay's current _Color is read through a property block and handed to the
            // shared overlay quad, which fades it to transparent over one second.
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            overlayRenderer.GetPropertyBlock(block);
            Color color = block.GetColor("_Color");
            var newColor = color;
            newColor.a = 0.0f;
            Game.Instance.topFloor.endOfSequenceManager.overlayLightingQuad.FadeFromAndToColor(color, newColor, 1.0f);
        }
        
        _particleSystem.Stop();
        _fadeInAnimationTime = -1f;
        _fadeOutAnimationTime = -1f;
        
        trans.gameObject.SetActive(false);
    }

   
}
