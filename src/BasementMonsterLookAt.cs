/*
 * Declares an empty monster subcomponent with no behaviour of its own.
 */
using UnityEngine;

[System.Serializable]
public class BasementMonsterLookAt : MonsterSubComponent<BasementMonster>
{
}
