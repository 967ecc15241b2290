//connection between fluid data and gameplay, used so throwable object does not know fluid data
[System.Serializable]
public class LabMixItem
{
	public LabFluidComponentType componentType;
	public FlaskEffectReaction flaskEffectReaction;
}
