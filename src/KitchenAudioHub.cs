/*
 * Holds the kitchen scene's sound references (vacuum and birth hoses, the toy dispenser, the slime
 * baby, the big monster, toys) together with two lookup tables. One table gives the monster voice
 * sets per voice type, the other gives the collision sound sets per collision type. GetVoiceOfType
 * hands out a voice set and stamps it with a running count for its type, so the hub keeps per-type
 * counters for as long as it lives. GetCollisionCharacteristic picks the collision set for a type
 * and falls back to the first entry when none matches.
 */
using UnityEngine;

using Random = UnityEngine.Random;

public class KitchenAudioHub : SceneAudioHub
{
    [Header("Vacuum")]
    
    public SALoop vacuumHoseSuckingLoop; //while it is being held for instance
    public SAEffect vacuumHoseGrab;
    public SAEffect vacuumHoseRelease;
    /// <summary>
    /// Several absorb variants are kept in one array.
    /// </summary>
    public SAEffect[] vacuumHoseAbsorb;

    [Space(5)]
    public SALoop birthHoseBlowLoop; //while it is being held for instance
    public SAEffect[] birthHoseShootOut;
    public SAEffect birtHoseGrab;
    public SAEffect birthHoseRelease;

    [Header("ToyDispenser")]

    public SAEffect toyCollision;
    public SALoop toyDispenserOpenLoop;
    public SAEffect toyDispenserGrab;
    public SAEffect toyTapAndShotingDown;
    public SAEffect toyDispenserRelease;
    public SAEffect swooshEffect;
    public SAEffect toyDispenserOutOfToys;//Out of godtoys sound when slimebaby is touching it

    [Header("Slime Baby Sounds")]
    public SAEffect slimeBabyPickup;
    public SAEffect slimeBabyRelease;
    public SAEffect slimeBabyArmAttach;
    public SAEffect slimeBabyArmDetach;
    public SAEffect slimeBabyImpactLight;
    public SAEffect slimeBabyImpactMedium;
    public SAEffect slimeBabyImpactHeavy;
    public SAEffect slimeBabyShapeChange; //slimy foot

    [Header("Monster Sounds")]
    public SAEffect bigMonsterBlurp;
    public SALoop bigMonsterBodyNoiseLoop;
    public SAEffect bigMonsterPoke;
    public SAEffect bigMonsterRelease;

    public SAEffect bigMonsterEyesPoke;
    public SAEffect bigMonsterEyesRelease;

    public SAEffect bigMonsterFlowStart;
    public SAEffect bigMonterFlowMagic;

    [Header("Monster Voices")]
    public SALoop SlimeVoiceDraggedAppart;
    public SALoop SlimeVoiceVacuumed;

    /// <summary>
    /// Each entry should carry a distinct voiceType, since only the first match is ever returned.
    /// </summary>
    public KitchenMonsterVoiceCharacteristic[] monsterVoices;

    [Header("Toys")]
    public SAEffect toySodaOpenEffect;
    public SAEffect toySodaResetEffect;
    public SALoop toySodaSprayLoop;
    public SAEffect toyCrackerExplodeEffect;

    [Header("Collision Type")]
    public KitchenMonsterCollisionCharacteristic[] collisions;

    /// <summary>
    /// These counters start at zero and only ever go up while this hub lives. Each one counts the
    /// successful lookups for one voice type.
    /// </summary>
    int _regularCount = 0;
    int _floatyCount = 0;
    int _heavyCount = 0;
    //----------------------- FUNCTIONS -------------------------//

    public KitchenMonsterVoiceCharacteristic GetVoiceOfType(KitchenMonsterVoiceType voiceType)
    {
        // The counter for a type is bumped only when a matching entry is found. Its new value
        // becomes that entry's characteristicID.
        for (int i = 0; i < monsterVoices.Length; i++)
        {
            KitchenMonsterVoiceCharacteristic v = monsterVoices[i];

            if (v.voiceType == voiceType)
            {
                // A type other than Regular, Floaty or Heavy keeps an ID of -1.
                int characteristic = -1;
                switch (voiceType)
                {
                    case KitchenMonsterVoiceType.Regular:
                        _regularCount++;
                        characteristic = _regularCount;
                        break;
                    case KitchenMonsterVoiceType.Floaty:
                        _floatyCount++;
                        characteristic = _floatyCount;
                        break;
                    case KitchenMonsterVoiceType.Heavy:
                        _heavyCount++;
                        characteristic = _heavyCount;
                        break;
                }

                // The entry is a class instance shared through the array, so each call overwrites
                // the same object's ID. Three Regular lookups give 1, 2 and 3, and every holder of
                // that entry then reads 3.
                v.characteristicID = characteristic;
                return v;
            }
        }

        // Returns null when no voice set matches, so callers must check for it.
        return null;
    }
    public KitchenMonsterCollisionCharacteristic GetCollisionCharacteristic(KitchenMonsterCollisionType collisionType)
    {
        for (int i = 0; i < collisions.Length; i++)
        {
            KitchenMonsterCollisionCharacteristic c = collisions[i];

            if (c.collisionType == collisionType)
            {
                return c;
            }
        }

        // When nothing matches, the first entry is returned. An empty collisions array makes this
        // throw IndexOutOfRangeException.
        return collisions[0];
    }

}




/// <summary>
/// One voice set, made of a fixed group of vowel-like slime effects plus a random one, tagged with
/// the voice type it answers to.
/// </summary>
[System.Serializable]
public class KitchenMonsterVoiceCharacteristic
{
    public KitchenMonsterVoiceType voiceType;

    public SAEffect SlimeVoiceAj;
    public SAEffect SlimeVoiceAaa;
    public SAEffect SlimeVoiceJa;
    public SAEffect SlimeVoiceEh;
    public SAEffect SlimeVoiceOoo;
    public SAEffect SlimeVoiceIii;
    public SAEffect SlimeVoiceAha;

    [Header("Random Voices")]
    public SAEffect SlimeVoiceRandom;

    /// <summary>
    /// This field is not serialized, so it starts at 0 each run and is set only by GetVoiceOfType.
    /// </summary>
    [System.NonSerialized]
    public int characteristicID;
}

/// <summary>
/// The effects used for collision, pickup and release for one collision type.
/// </summary>
[System.Serializable]
public class KitchenMonsterCollisionCharacteristic
{
    public KitchenMonsterCollisionType collisionType;
    public SAEffect collisionEffect;
    public SAEffect pickupEffect;
    public SAEffect releaseEffect;
}
