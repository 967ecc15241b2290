/// <summary>
/// Touch priorities from None at -1 to Prio11 at 11; an unset field is 0, which is Prio0 rather
/// than None.
/// </summary>
public enum STTouchPriorityEnum
{
	None = -1,
	Prio0 = 0,
	Prio1 = 1,
	Prio2 = 2,
	Prio3 = 3,
	Prio4 = 4,
	Prio5 = 5,
	Prio6 = 6,
	Prio7 = 7,
	Prio8 = 8,
	Prio9 = 9,
	Prio10 = 10,
	Prio11 = 11
}
