/*
 * Empty Unity asset base type, to which BlueprintHub restricts its stored entries.
 */
using UnityEngine;

public class Blueprint : ScriptableObject
{
}
