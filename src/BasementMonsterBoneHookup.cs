/*
 * Maps bone hookup names and BoneHookupEnum values to entries of a serialized Transform array. The
 * array is indexed directly by an enum value's integer.
 */
using System;
using UnityEngine;

[Serializable]
public class BasementMonsterBoneHookup : MonsterSubComponent<BasementMonster>
{
	public Transform[] boneArray;
	
	public override void Init()
	{
		base.Init();
		if (boneArray == null || boneArray.Length == 0)
		{
			RefreshBoneArray();
		}
	}

	private void RefreshBoneArray()
	{
	}

	public BoneHookupEnum ParseHookupEnum(string hookupName)
	{
		// Enum.Parse throws ArgumentException for a name that matches no member, and
		// ArgumentNullException for a null name.
		return (BoneHookupEnum) Enum.Parse(typeof(BoneHookupEnum), hookupName);
	}

	public Transform GetBone(int index)
	{
		return boneArray[index];
	}

	public Transform GetBone(BoneHookupEnum boneEnum)
	{
		// The enum's integer value must be a valid index into boneArray, or the lookup throws.
		return boneArray[(int) boneEnum];
	}
}
