/*
 * Binds the monster's lower body to its animator sub-component and, when the positioner is active
 * at Setup, copies the positioner's local scale onto this object.
 */
using UnityEngine;

public class KitchenBigMonsterLowerPart : MasterBehaviour
{
    public AspectRatioPositioner positioner;
    // refs
    [Header("Components")]
    public KitchenBigMonsterLowerPartAnimator animator;
    
    public override void Setup()
    {
        if ( this.positioner.gameObject.activeSelf )
        {
            this.transform.localScale = this.positioner.transform.localScale; 
        }
    }
    
    public override void Init()
    {
        this.InitSubComponent(ref this.animator);
    }
}
