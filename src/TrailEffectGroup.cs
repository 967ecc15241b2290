/*
 * Pools instantiated copies of trail renderers per effect name and looks them up
 * case-insensitively. GetNext hands out trails in round-robin order: each one is cleared,
 * reparented at the given parent's origin, and activated. TrailReferences keeps each trail's
 * starting time, so Stop, which sets the time to 0, can be undone with RestoreInitTime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TrailEffectGroup : MasterBehaviour
{
	public TrailEffectPooled[] trailEffects;

	private Dictionary<string, TrailEffectPooled> _effectDictionary;
	
	public override void Init()
	{
		if (!Application.isPlaying)
		{
			return;
		}

		_effectDictionary = new Dictionary<string, TrailEffectPooled>();
		for (int i = 0; i < trailEffects.Length; i++)
		{
			var effect = trailEffects[i];
			effect.Init(transform);
			// Dictionary.Add throws if two effects share a name that differs only by case.
			_effectDictionary.Add(effect.effectName.ToLower(), effect);
		}
	}
	
	public TrailEffectPooled GetEffect(string effectName)
	{
		if (_effectDictionary.TryGetValue(effectName.ToLower(), out var trailEffect))
		{
			return trailEffect;
		}

		return null;
	}
}

[Serializable]
public class TrailEffectPooled
{
    public string effectName = "name";
    public TrailRenderer trailReference;
    public int poolAmount = 5;

	[NonSerialized] private TrailReferences[] _trailPool;

    private int _poolIndex;

	public void Init(Transform parentTransform)
	{
		_trailPool = new TrailReferences[poolAmount];

		for (int i = 0; i < _trailPool.Length; i++)
		{
			var instance = UnityEngine.Object.Instantiate(trailReference.gameObject, parentTransform);
			instance.transform.rotation = trailReference.transform.rotation;
			var trailRenderer = instance.GetComponent<TrailRenderer>();
			_trailPool[i] = new TrailReferences(trailRenderer);
		}
	}

	public TrailReferences GetNext(Transform parent)
	{
		var trailReferences = _trailPool[_poolIndex];
		// Clearing first keeps old points from a previous use from drawing a streak to the new
		// position.
		trailReferences.trailRenderer.Clear();
		trailReferences.transform.parent = parent;
		trailReferences.transform.localPosition = Vector3.zero;
		
		trailReferences.gameObject.SetActive(true);
		
		// The index wraps, so a trail may be taken again while it is still attached to an earlier
		// parent.
		_poolIndex = (_poolIndex + 1) % _trailPool.Length;

		return trailReferences;
	}

}

public class TrailReferences
{
	public TrailRenderer trailRenderer;
	public Transform transform;
	public GameObject gameObject;

	/// <summary>
	/// The trail time captured at creation, restored by RestoreInitTime.
	/// </summary>
	private float _initTime;

	public TrailReferences(TrailRenderer trailReference)
	{
		trailRenderer = trailReference;
		transform = trailReference.transform;
		gameObject = trailReference.gameObject;
		_initTime = trailRenderer.time;
	}

	public void RestoreInitTime()
	{
		trailRenderer.time = _initTime;
	}

	public void Stop()
	{
		// A time of 0 makes the existing trail vanish at once.
		trailRenderer.time = 0f;
	}
}
