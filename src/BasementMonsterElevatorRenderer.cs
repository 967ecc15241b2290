/*
 * Monster sub-component that writes "_Progress" to both skin materials. Setup sets the value to 1
 * and Unsetup sets it back to 0, so the pair must run in that order.
 */
using System;
using UnityEngine;

[Serializable]
public class BasementMonsterElevatorRenderer : MonsterSubComponent<BasementMonster>
{
	[Header("Material")]
	public Material skinMaterialVertex;

	public Material skinMaterialBlendFade;

	private int _skinTintAmountID;

	public override void Setup()
	{
		_skinTintAmountID = Shader.PropertyToID("_Progress");
		skinMaterialVertex.SetFloat(_skinTintAmountID, 1f);
		skinMaterialBlendFade.SetFloat(_skinTintAmountID, 1f);
	}

	public override void Unsetup()
	{
		skinMaterialVertex.SetFloat(_skinTintAmountID, 0f);
		skinMaterialBlendFade.SetFloat(_skinTintAmountID, 0f);
	}
}
