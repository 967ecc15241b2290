/// <summary>
/// Value kinds numbered 0 to 3 in declaration order; Int is 0 and so the unset value.
/// </summary>
public enum MutableValueType
{
	Int,
	Float,
	AnimationCurve,
	RandomBetweenNumbers
}
