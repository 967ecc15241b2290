using UnityEngine;

/// <summary>
/// Handler order values; a higher number is offered touches first.
/// </summary>
public static class STTouchPriority
{
	/// <summary>
	/// Never assigned, so it stays 0 and ranks below every named value except MIN.
	/// </summary>
	public static int TOP_FLOOR_MONSTER;
	public static int MAX = int.MaxValue; // byumping wins over all, but is not allowed to hide other stuff
	public static int GUI = ( MAX - 1 ); // this is an oldschool hack, don't use it
	public static int MONSTER = 4; // input and stuff
	public static int PLAYER = 3;
	/// <summary>
	/// LAB_CONTAINERS and LEVEL_LOADER share 7, so their relative order is not fixed by these
	/// values.
	/// </summary>
	public static int LAB_CONTAINERS = 7;
	public static int ROOM_SIDESCROLL = 2;
	public static int CORRIDOR_OBJECT = 8;
	public static int CORRIDOR_OBJECT_HIGHPRIO = ( CORRIDOR_OBJECT + 1 );
	public static int CORRIDOR_DOOR = ( CORRIDOR_OBJECT + 2 );
	public static int LEVEL_LOADER = 7;
	public static int MIN = int.MinValue; //everything else comes before this
}
