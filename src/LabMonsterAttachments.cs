/*
 * Applies potion fur changes to every MonsterFurCovering found under the monster when Setup runs.
 * SetFurModification computes one scale and one accessory index and pushes both to each covering
 * before telling it to rebuild with Furify.
 */
using System;
using UnityEngine;

[Serializable]
public class LabMonsterAttachments : MonsterSubComponent<LabMonster>
{
    private MonsterFurCovering[] _furs;
	
    public override void Init()
	{
		base.Init();
	}

    //----------------------------------------------------------------------------------------
	public override void Setup()
	{
		base.Setup();
		
		// Collected once, so fur coverings added to the monster later are not affected.
		_furs = monster.GetComponentsInChildren<MonsterFurCovering>();
	}

    //----------------------------------------------------------------------------------------
	public void SetFurBlendShape(int blendShapeIndex)
	{
		foreach (var fur in _furs)
		{
			fur.blendShapeIndex = blendShapeIndex;
		}
	}

    //----------------------------------------------------------------------------------------
	public void SetFurModification(LabMixAttachmentsModification modification, System.Random rand)
	{
		// A null furScale leaves the scale at 0, and a null furMeshIndex leaves the index at 0.
		float value = 0f;
		
		if (modification.furScale != null)
		{
			value = modification.furScale.value(rand, modification.furModificationStrength);
		}
		
		int meshIndex = 0;
		if (modification.furMeshIndex != null)
		{
			// The value is rounded before clamping; for example 2.6 becomes 3, which is then
			// clamped to 2 on a covering that has three accessories.
			meshIndex = Mathf.RoundToInt(modification.furMeshIndex.value(rand, modification.furModificationStrength));
		}

		foreach (var fur in _furs)
		{
			fur.accessoryScale = value;
			// The clamp upper bound is the last valid index of the accessories array.
			fur.currentAccessory = Mathf.Clamp(meshIndex, 0, fur.accessories.Length - 1);
			// Furify is called after scale and accessory are set, so it rebuilds with both new
			// values.
			fur.Furify();
		}
	}
}
