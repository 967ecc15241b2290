/// <summary>
/// Level kinds numbered 0 to 3 in declaration order, with StartScreen as 0.
/// </summary>
public enum LevelType
{
	StartScreen,
	Hub,
	Corridor,
	MonsterRoom
}
