/*
 * On Awake, moves the game's character onto the assigned starting position, if one is set.
 */
using UnityEngine;

public class StartingPositionSetter : MonoBehaviour
{
	public StartingPosition startingPosition;

	void Awake () 
	{
		if(startingPosition != null)
		{
			Game.Instance.character.transform.position = startingPosition.transform.position;
		}
	}
}
