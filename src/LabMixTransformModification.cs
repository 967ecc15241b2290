/// <summary>
/// Transform part of a mix result that gathers TransformModification entries from the mixes merged
/// into it. When the incoming mix enables it, its entries are copied in. They fill an empty array
/// or are appended after the existing entries. Only the new entries are then multiplied by the
/// incoming overall value evaluated at the given strength, and an overall value of 0 is treated as
/// 1. Entries flagged invertTranslationModifier scale their translation by one minus that value
/// instead, so an overall value of 0.75 gives 0.25.
/// </summary>
[System.Serializable]
public class LabMixTransformModification : LabMixModification
{
	public bool applyModification;

	public MutableValue overallValueModifier;
	[System.NonSerialized] public float overallValueModifierStrength;
	//different transform modifications
	public TransformModification[] transformModifications;

	public override void MixFrom(LabMixModification mix, float strength)
	{
		LabMixTransformModification transformMix = mix as LabMixTransformModification;
		//transforms
		if (transformMix.applyModification)
		{
			applyModification = transformMix.applyModification;
			overallValueModifierStrength = strength;
			int index = 0;
			if (transformModifications == null || transformModifications.Length == 0)
			{
				transformModifications = new TransformModification[transformMix.transformModifications.Length];
			}
			else if (transformMix.transformModifications.Length > 0)
			{
				index = transformModifications.Length;
				System.Array.Resize(ref transformModifications, transformModifications.Length + transformMix.transformModifications.Length);
			}
			System.Array.Copy(transformMix.transformModifications, 0, transformModifications, index, transformMix.transformModifications.Length);

			//apply overall modification
			float overallValue = transformMix.overallValueModifier.value(null, strength);
			if (overallValue == 0)
			{
				overallValue = 1;
			}
			for (int i = index; i < transformModifications.Length; i++)
			{
				transformModifications[i].scaleModifier *= overallValue;
				transformModifications[i].translationModifier *= (transformModifications[i].invertTranslationModifier ? (1 - overallValue) : overallValue);//careful this ignores strength
			}
		}

	}
}
