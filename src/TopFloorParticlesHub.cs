/*
 * Holds the top floor's particle references: generic effects plus one nested set per magic object
 * type, for fruit pot, cube and tea machine. The two lookup methods map a TopFloorMagicObjectType
 * to that type's selector change-shape or eating effect. The nested classes are Serializable, so
 * Unity shows each set as a grouped field wherever this hub is serialized.
 */
using System;
using UnityEngine;

[Serializable]
public class TopFloorParticlesHub {
    [Header("Generic")]
    public ParticleSystem eatingParticlesPrefab;
    public ParticleSystem patternAppearParticlesPrefab;

    [Header("Magic Object Particles")]
    public FruitPotParticles fruitPotParticles;
    public CubeParticles cubeParticles;
    public TeaMachineParticles teaMachineParticles;

    /// <summary>
    /// Cube shares its case with default, so any other value gets the cube's selector particles.
    /// </summary>
    public ParticleSystem GetSelectorChangeShapeParticles(TopFloorMagicObject.TopFloorMagicObjectType magicObjectType) {
        switch(magicObjectType) {
            default:
            case TopFloorMagicObject.TopFloorMagicObjectType.Cube:
                return cubeParticles.selectorChangeshapeParticles;
            case TopFloorMagicObject.TopFloorMagicObjectType.FruitPot:
                return fruitPotParticles.selectorChangeshapeParticles;
            case TopFloorMagicObject.TopFloorMagicObjectType.TeaMachine:
                return teaMachineParticles.selectorChangeshapeParticles;
        }
    }

    /// <summary>
    /// Unlike the selector lookup, values outside the three cases fall back to the fruit pot's
    /// eating particles.
    /// </summary>
    public ParticleSystem GetEatingParticles(TopFloorMagicObject.TopFloorMagicObjectType magicObjectType) {
        switch(magicObjectType) {
            case TopFloorMagicObject.TopFloorMagicObjectType.Cube:
                return cubeParticles.eatingParticles;
            default:
            case TopFloorMagicObject.TopFloorMagicObjectType.FruitPot:
                return fruitPotParticles.eatingParticles;
            case TopFloorMagicObject.TopFloorMagicObjectType.TeaMachine:
                return teaMachineParticles.eatingParticles;
        }
    }

    [Serializable]
    public class FruitPotParticles {
        public Transform rainParticles;
        public ParticleSystem planetTrailParticlesPrefab;
        public ParticleSystem cloudPuffParticles;
        public ParticleSystem flowerMagicParticles;
        public ParticleSystem energizeFlowerParticlesPrefab;
        public ParticleSystem teaGlassParticlesPrefab;
        public ParticleSystem growLevelSmallParticles;
        public ParticleSystem growLevelBigParticles;
        public ParticleSystem eatingParticles;
        public ParticleSystem selectorChangeshapeParticles;
    }

    [Serializable]
    public class CubeParticles {
        public ParticleSystem confettiBurst;
        public ParticleSystem cubeKnockBeatParticles;
        public ParticleSystem cubeKnockParticles;
        public ParticleSystem rythmCubeParticles;
        public TrailRenderer rythmCubeTrailParticles;
        public ParticleSystem eatingParticles;
        public ParticleSystem selectorChangeshapeParticles;
    }

    [Serializable]
    public class TeaMachineParticles {
        public TopFloorWaterStreamParticles waterStreamParticles;
        public ParticleSystem waterFillParticles;
        public ParticleSystem pumpingPressureParticles;
        public ParticleSystem pumpingTopParticles;
        public ParticleSystem pumpingBottomParticles;
        public ParticleSystem teaMachineLockedEyeIntoPlaceParticles;
        public ParticleSystem teaGlassParticlesPrefab;
        public ParticleSystem eatingParticles;
        public ParticleSystem selectorChangeshapeParticles;
    }
}
