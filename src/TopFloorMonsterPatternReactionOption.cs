/// <summary>
/// None is -1, so BodyReaction implicitly takes 0 and is the unset value, and HeadReaction is 1.
/// </summary>
public enum TopFloorMonsterPatternReactionOption
{
	None = -1,
	BodyReaction,
	HeadReaction
}
