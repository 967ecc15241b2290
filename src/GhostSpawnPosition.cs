/*
 * Ghost spawn point: position transform and starting fly time.
 */
using UnityEngine;

public class GhostSpawnPosition : MasterBehaviour
{
    [Header("References")]
    public Transform transformRef;

    [Header("Ghost Settings")]
    public float startingFlyTime;
    
}
