/// <summary>
/// Note sequence orders; Linear is 0 and so the unset value, and PingPong is 1.
/// </summary>
public enum NoteSequenceBehaviour
{
	Linear,
	PingPong
}
