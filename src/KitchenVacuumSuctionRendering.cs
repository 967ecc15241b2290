using System;
using UnityEngine;

/// <summary>
/// Suction effect for a clogged body that has none of its own: the body throbs against the nozzle,
/// squashing harder as the vacuum spins up, and gets its scale back when released.
/// </summary>
[Serializable]
public class KitchenVacuumSuctionRendering : SubComponent, ISuctionable
{
	public float squashAmount = 0.15f;
	public float squashFrequency = 25f;

	private KitchenVacuum _vacuum;
	private Transform _target;
	private Vector3 _targetScale;
	private float _time;

	public override void Init()
	{
		_vacuum = master as KitchenVacuum;
	}

	/// <summary>
	/// Takes over the suction of target and returns itself as its ISuctionable.
	/// </summary>
	public ISuctionable OnSuctionStart(GameObject target)
	{
		_target = target.transform;
		_targetScale = _target.localScale;
		_time = 0f;
		return this;
	}

	public void Suction(Vector3 position, Vector3 direction)
	{
		_time += Time.deltaTime;
		float squash = Mathf.Sin(_time * squashFrequency) * squashAmount * _vacuum.GetVacuumSpeedModifier();
		_target.localScale = Vector3.Scale(_targetScale, new Vector3(1f + squash, 1f - squash, 1f));
	}

	public void OnSuctionEnd()
	{
		if (_target != null)
		{
			_target.localScale = _targetScale;
			_target = null;
		}
	}
}
