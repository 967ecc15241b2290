/// <summary>
/// Base type for the parts of a mix result; the default MixFrom changes nothing.
/// </summary>
[System.Serializable]
public class LabMixModification
{
	public virtual void MixFrom(LabMixModification mix, float strength = 0)
	{

	}
}
