/*
 * An empty MasterBehaviour subclass that MonsterLookAt and MonsterRenderer use as their monster
 * type.
 */
using UnityEngine;

public class Monster : MasterBehaviour
{
}
