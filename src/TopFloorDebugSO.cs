/*
 * Editor-creatable asset storing a starting sequence for the tea machine, the fruit pot and the
 * cube.
 */
using UnityEngine;
/*================================================================================================*/

[CreateAssetMenu]
public class TopFloorDebugSO : ScriptableObject
{
	public TopFloorTeaMachine.TeaSequence startingTeaSequence;
	public TopFloorFruitPot.PotSequence startingFruitSequence;
	public TopFloorCube.CubeSequence startingCubeSequence;
}
