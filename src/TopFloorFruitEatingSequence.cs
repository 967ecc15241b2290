/*
 * Serializable fruit eating sequence, adding nothing to its consumable base.
 */
using System;
using UnityEngine;

[Serializable]
public class TopFloorFruitEatingSequence : TopFloorConsumableEndSequence{
	
}
