/*
 * An empty serializable subclass, so all behavior comes from TopFloorConsumableEndSequence.
 */
using System;

[Serializable]
public class TopFloorGlassDrinkingSequence : TopFloorConsumableEndSequence
{
    
}
