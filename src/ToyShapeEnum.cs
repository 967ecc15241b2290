/// <summary>
/// Toy shapes with explicit values 0 to 23, so reordering members keeps their numbers; None is 0
/// and so the unset value.
/// </summary>
public enum ToyShapeEnum
{
	None = 0,
	Ukelele = 1,
	Apple = 2,
	Banana = 3,
	Bone = 4,
	Carrot = 5,
	Fishbone = 6,
	Fork = 7,
	Knife = 8,
	Straw = 9,
	Watermelon = 10,
	Magnet = 11,
	BlowTentacle = 12,
	SuctionTentacle = 13,
	Cracker = 14,
	Crown = 15,
	Diamond = 16,
	Feather = 17,
	Moon = 18,
	Pear = 19,
	Sapphire = 20,
	Shroom = 21,
	SodaBottle = 22,
	Star = 23
}
