/*
 * Turns water-stream particle trigger hits into glass filling and drives the stream trail's
 * _FadeStart shader value. Each trigger event fills the glass nearest the first entering particle
 * and sets the fade start to that glass's top. Update then eases the value back to the material's
 * default.
 */
using System.Collections.Generic;
using UnityEngine;

public class TopFloorWaterStreamParticles : MonoBehaviour
{
    #region Public Variables
    public ParticleSystem waterStream;
    public TopFloorGlass[] glasses;
    #endregion

    #region Private Variables
    private Material _material;
    private int _fadeStartID;
    private List<ParticleSystem.Particle> _enter = new List<ParticleSystem.Particle>();
    private float _defaultFadeStart;
    private float _fadeStart;
    #endregion

    #region MonoBehaviour
    private void Start()
    {
        ParticleSystemRenderer prs
        = gameObject.GetComponent<ParticleSystemRenderer>();
        // Copies the trail material so that changes to _FadeStart affect only this stream.
        _material = new Material(prs.trailMaterial);
        prs.trailMaterial = _material;
        _fadeStartID = Shader.PropertyToID("_FadeStart");
        _defaultFadeStart = _material.GetFloat(_fadeStartID);
    }

    private void Update()
    {
        // Eases back by 5 × deltaTime of the gap per frame, starting from 0 until the first hit.
        _fadeStart = Mathf.Lerp(_fadeStart, _defaultFadeStart, Time.deltaTime * 5.0f);
        _material.SetFloat(_fadeStartID, _fadeStart);
    }

    private void OnParticleTrigger()
    {
        // particles
        int numEnter = waterStream.GetTriggerParticles(ParticleSystemTriggerEventType.Enter, _enter);
        if (numEnter > 0)
        {
            // Only the first entering particle is used, converted to world space with the stream's
            // transform.
            ParticleSystem.Particle particle = _enter[0];
            FillClosestGlass(waterStream.transform.TransformPoint(particle.position),
                particle.GetCurrentColor(waterStream));
            waterStream.SetTriggerParticles(ParticleSystemTriggerEventType.Enter, _enter);
        }
    }

    private void FillClosestGlass(Vector3 position, Color32 color)
    {
        // Squared distances suffice for picking the nearest glass; an empty array fills nothing.
        float bestDist = float.MaxValue;
        TopFloorGlass closestGlass = null;
        for (int i = 0; i < glasses.Length; i++)
        {
            float dist = Vector3.SqrMagnitude(position - glasses[i].transform.position);

            if (dist < bestDist)
            {
                closestGlass = glasses[i];
                bestDist = dist;
            }

        }

        if (closestGlass != null)
        {
            closestGlass.Fill(color);
            _fadeStart = closestGlass.GetTopY();
        }
    }
    #endregion
}
