/*
 * Adds nothing to its base ending-sequence sub-component; all its behaviour is inherited.
 */
using System;
using UnityEngine;

[Serializable]
public class TopFloorFruitPotEndingSequence : TopFloorEndingSequenciableSubComponent
{
}
