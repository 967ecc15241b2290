/// <summary>
/// Mesh part of a mix result; its MixFrom changes nothing.
/// </summary>
[System.Serializable]
public class LabMixMeshModification : LabMixModification
{
	public override void MixFrom(LabMixModification mix, float strength)
	{

	}
}
