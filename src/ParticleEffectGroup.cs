/*
 * In play mode, builds a pool of instantiated copies of each configured particle effect under this
 * object. It indexes the pools by lowercased name, so GetEffect lookups ignore case. Play hands
 * out pool members in round-robin order and reuses the oldest one even if it is still playing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class ParticleEffectGroup : MasterBehaviour
{
    public ParticleEffectPooled[] particleEffects;

    private Dictionary<string, ParticleEffectPooled> _effectDictionary;

    public override void Init()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        _effectDictionary = new Dictionary<string, ParticleEffectPooled>();
        for (int i = 0; i < particleEffects.Length; i++)
        {
            var effect = particleEffects[i];
            effect.Init(transform);
            // Dictionary.Add throws if two effects share a name that differs only by case.
            _effectDictionary.Add(effect.effectName.ToLower(), effect);
        }
    }

    /// <summary>
    /// Requires Init to have run in play mode, since the dictionary is created there; an unknown
    /// name returns null.
    /// </summary>
    public ParticleEffectPooled GetEffect(string effectName)
    {
        if (_effectDictionary.TryGetValue(effectName.ToLower(), out var particleEffectPooled))
        {
            return particleEffectPooled;
        }

        return null;
    }
}


[System.Serializable]
public class ParticleEffectPooled
{
    public string effectName = "name";
    public ParticleSystem particleReference;
    public int poolAmount = 5;

    [System.NonSerialized] private ParticleSystemReferences[] _particlePool;

    private int _poolIndex;
    private Material _material;

    public void Init(Transform parentTransform)
    {
        _particlePool = new ParticleSystemReferences[poolAmount];

        for (int i = 0; i < _particlePool.Length; i++)
        {
            var instance = Object.Instantiate(particleReference.gameObject, parentTransform);
            instance.transform.rotation = particleReference.transform.rotation;
            var ps = instance.GetComponent<ParticleSystem>();
            _particlePool[i] = new ParticleSystemReferences(ps);
        }
    }

    public void Play(Vector3 position)
    {
        // The index wraps, so with 5 entries the sixth Play reuses the first instance.
        var psRef = _particlePool[_poolIndex];
        psRef.transform.position = position;
        psRef.particleSystem.Play();
        _poolIndex = (_poolIndex + 1) % _particlePool.Length;
    }

    /// <summary>
    /// On the first call, takes the first instance's own material and assigns it to the rest of the
    /// pool, so one edit to the returned material affects every instance.
    /// </summary>
    public Material GetMaterial()
    {
        if (_material == null)
        {
            _material = _particlePool[0].psRenderer.material;
            for (int i = 1; i < _particlePool.Length; i++)
            {
                _particlePool[i].psRenderer.material = _material;
            }
        }

        return _material;
    }

    /// <summary>
    /// Caches the components of a pooled instance so Play needs no lookups.
    /// </summary>
    class ParticleSystemReferences
    {
        public ParticleSystem particleSystem;
        public Transform transform;
        public GameObject gameObject;
        public ParticleSystemRenderer psRenderer;

        public ParticleSystemReferences(ParticleSystem particleReference)
        {
            particleSystem = particleReference;
            transform = particleReference.transform;
            gameObject = particleReference.gameObject;
            psRenderer = particleReference.GetComponent<ParticleSystemRenderer>();
        }
    }
}
