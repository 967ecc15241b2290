/*
 * Animation part of a mix result. It picks the hit and reaction animations for the lab monster,
 * and a later mix overrides only the animations it actually sets.
 */
using UnityEngine;

[System.Serializable]
public class LabMixAnimationModification : LabMixModification
{
    public enum LabMonsterAnimationHitEnum
    {
        None = -1,
        GeneralRandom = -2,
        GeneralA = 0,
        GeneralB = 1,
        GeneralC = 3,
        RightArm = 4
    }
    public enum LabMonsterAnimationReactionEnum
    {
        None = -1,
        GeneralRandom = -2,
        Happy = 0,
        Angry = 1,
        RightArm = 2,
        Indiferent = 3
    }

    public LabMonsterAnimationHitEnum hitAnimation;
    public LabMonsterAnimationReactionEnum reactionAnimation;

    public override void MixFrom(LabMixModification mix, float strength = 0)
    {
        LabMixAnimationModification mixAnimation = mix as LabMixAnimationModification;

        // None (-1) means "no override". GeneralRandom (-2) is copied like any other value.
        if (mixAnimation.hitAnimation != LabMonsterAnimationHitEnum.None)
        {
            hitAnimation = mixAnimation.hitAnimation;
        }
        if (mixAnimation.reactionAnimation != LabMonsterAnimationReactionEnum.None)
        {
            reactionAnimation = mixAnimation.reactionAnimation;
        }
    }
}
