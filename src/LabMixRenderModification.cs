/*
 * Rendering part of a mix result. It merges another mix's color set, material, texture and blend
 * shapes into this one.
 */
using UnityEngine;

[System.Serializable]
public class LabMixRenderModification : LabMixModification
{
	public bool applyColorSet;
	public MutableValue colorSetChange;
	[System.NonSerialized] public float colorSetChangeStrength;

	public Material materialModification;
	public Texture2D textureModification;

	[EnumFlags]
	public LabMonsterBlendShapeEnum headBlendShapes;
	[EnumFlags]
	public LabMonsterArmBlendShapeEnum armBlendShapes;

	public override void MixFrom(LabMixModification mix, float strength)
	{
		LabMixRenderModification mixRender = mix as LabMixRenderModification;

		// The color set, material and texture are overwritten only when the incoming mix sets
		// them, so the last mix to set each one wins.
		if (mixRender.applyColorSet)
		{
			colorSetChange = mixRender.colorSetChange;
			applyColorSet = mixRender.applyColorSet;
			colorSetChangeStrength = strength;
		}

		if (mixRender.materialModification != null)
		{
			materialModification = mixRender.materialModification;
		}

		if (mixRender.textureModification != null)
		{
			textureModification = mixRender.textureModification;
		}

		// Blend shapes are flag sets combined with OR, so the shapes from every merged mix stay
		// on.
		headBlendShapes = mixRender.headBlendShapes |headBlendShapes;

		armBlendShapes = mixRender.armBlendShapes | armBlendShapes;
	}
}
