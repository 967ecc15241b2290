/*
 * Monster that sets up its renderer sub-component. When a monster pivot is set, it moves to that
 * pivot and parents itself to it, so it follows the pivot.
 */
using UnityEngine;

public class BasementMonsterElevator : Monster
{
	public Transform monsterPivot;

	[Header("Sub components")]
	public BasementMonsterElevatorRenderer monsterRenderer;

	public override void Setup()
	{
		base.Setup();
		InitSubComponent(ref monsterRenderer);
		if (monsterPivot != null)
		{
			base.transform.position = monsterPivot.position;
			base.transform.parent = monsterPivot;
		}
	}
}
