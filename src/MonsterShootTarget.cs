/*
 * Chooses where the lab monster is shot at: SetNextRandomTarget picks among the head and the two
 * arm references, and GetTargetPosition returns that point clamped to lie within
 * targetClampMagnitude of the monster position captured at Setup. Setup must run before either
 * call.
 */
using System;
using UnityEngine;

[Serializable]
public class MonsterShootTarget : MasterBehaviour
{
	private Transform _monsterMouthTransform;

	private Transform[] _monsterAimTransforms;

	private LabMonster _monster;

	private Vector3 _monsterInitPos;

	private Transform _currentTargetTransform;

	private CurrentShootTarget _currentShootTarget;

	public float targetClampMagnitude = 2f;

	public override void Init()
	{
		base.Init();
		_currentShootTarget = CurrentShootTarget.None;
	}

	public override void Setup()
	{
		HookRefs();
		_monsterInitPos = _monster.transform.position;
	}

	private void HookRefs()
	{
		if (_monster == null)
		{
			_monster = Game.Instance.laboratoryRoom.labMonster;
		}
		if (_monsterMouthTransform == null)
		{
			_monsterMouthTransform = _monster.monsterReferences.headReference;
		}
		_monsterAimTransforms = new Transform[2]
		{
			_monster.monsterReferences.leftArmReference,
			_monster.monsterReferences.rightArmReference
		};
	}

	public void SetNextRandomTarget()
	{
		// The exclusive upper bound lets the index reach the array length, which stands for the
		// mouth, so each of the three targets has a 1 in 3 chance.
		int targetIndex = UnityEngine.Random.Range(0, _monsterAimTransforms.Length + 1);
		if (targetIndex >= _monsterAimTransforms.Length)
		{
			_currentTargetTransform = _monsterMouthTransform;
			_currentShootTarget = CurrentShootTarget.Mouth;
		}
		else
		{
			_currentTargetTransform = _monsterAimTransforms[targetIndex];
			_currentShootTarget = CurrentShootTarget.Other;
		}
	}

	public Vector3 GetTargetPosition()
	{
		if (_currentTargetTransform == null)
		{
			SetNextRandomTarget();
		}
		// A target 5 units from the start position with a clamp of 2 yields a point 2 units toward
		// it.
		return _monsterInitPos + Vector3.ClampMagnitude(_currentTargetTransform.position - _monsterInitPos, targetClampMagnitude);
	}

	public CurrentShootTarget GetCurrentShootTarget()
	{
		return _currentShootTarget;
	}
}
