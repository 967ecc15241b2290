/*
 * Tea machine ending-sequence part: resetting hides the top floor's glasses, and opening the tea
 * machine is always refused.
 */
using System;




[System.Serializable]
public class TopFloorTeaMachineEndingSequence : TopFloorEndingSequenciableSubComponent
{
    public override void OnResetMagicObject()
    {
        base.OnResetMagicObject();
        RootBehaviour<Game>.Instance.topFloor.glassManager.HideGlasses();
    }

    public override bool CanOpenTeaMachine()
    {
        return false;
    }
}
