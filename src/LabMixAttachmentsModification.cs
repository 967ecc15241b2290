/// <summary>
/// Fur part of a mix result. The incoming fur scale, mesh index and strength are copied only when
/// the incoming mix has its fur flag set. Otherwise the current fur settings stay as they are.
/// </summary>
[System.Serializable]
public class LabMixAttachmentsModification: LabMixModification
{
	public bool applyFurModification;
	[System.NonSerialized] public float furModificationStrength;

	//fur
	public MutableValue furScale;
	public MutableValue furMeshIndex;

	public override void MixFrom(LabMixModification mix, float strength)
	{
		LabMixAttachmentsModification attachentsMix = mix as LabMixAttachmentsModification;

		//fur
		if (attachentsMix.applyFurModification)
		{
			applyFurModification = attachentsMix.applyFurModification;
			furScale = attachentsMix.furScale;
			furMeshIndex = attachentsMix.furMeshIndex;
			furModificationStrength = strength;
		}
	}
}
