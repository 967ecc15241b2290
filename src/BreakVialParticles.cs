/*
 * Tints one particle system's start color and plays a separate one; Start caches the main module,
 * whose setters write through to the color system.
 */
using UnityEngine;

public class BreakVialParticles : MonoBehaviour
{
    [Header("References")] public ParticleSystem colorParticles;
    public ParticleSystem main;
    private ParticleSystem.MainModule _mainModule;

    public void Start()
    {
        _mainModule = colorParticles.main;
    }

    public void SetLiquidColor(Color color)
    {
        _mainModule.startColor = color;
    }

    public void Play()
    {
        main.Play();
    }
}
