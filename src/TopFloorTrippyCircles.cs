/*
 * Adds nothing, so it behaves exactly as TopFloorEndOfSequenceParticles.
 */
using UnityEngine;

public class TopFloorTrippyCircles : TopFloorEndOfSequenceParticles
{
 
 
}
