/// <summary>
/// Voice family of a blob; each type keeps its own counter in KitchenAudioHub.GetVoiceOfType.
/// </summary>
public enum KitchenMonsterVoiceType
{
	Regular,
	Floaty,
	Heavy
}
