/*
 * Inspector-only holder for a debug settings asset, the magic object selector and three magic
 * objects.
 */
using UnityEngine;
/*================================================================================================*/

public class TopFloorDebug : MonoBehaviour
{
	public TopFloorDebugSO debugConfigToLoad;

	public TopFloorMagicObjectSelector magicObjectSelector;
	public TopFloorFruitPot fruitPot;
	public TopFloorTeaMachine teaMachine;
	public TopFloorCube cube;
}
