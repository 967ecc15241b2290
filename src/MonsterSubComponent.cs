/*
 * Init resolves monster as the component of type T on the master object.
 */
using UnityEngine;

public class MonsterSubComponent<T> : SubComponent
{
	[System.NonSerialized]
	public T monster;

	public override void Init()
	{
		monster = master.GetComponent<T>();
	}
}
