/// <summary>
/// Material filter options numbered 0 to 3; None is 0 and so the unset value.
/// </summary>
public enum MonsterMaterilFilterEnum
{
	None = 0,
	IgnoreParameterSetting = 1,
	Cacheable = 2,
	Switchable = 3
}
