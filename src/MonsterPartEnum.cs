/// <summary>
/// Monster parts numbered 0 to 7; All is 0 and so the value of any unset field.
/// </summary>
public enum MonsterPartEnum
{
	All = 0,
	Eye = 1,
	Mouth = 2,
	Head = 3,
	Body = 4,
	Arm = 5,
	Leg = 6,
	Nose = 7
}
