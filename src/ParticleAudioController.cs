/*
 * Plays sounds when particles near the player collide or enter triggers. A
 * ParticleEventDataExporter on each particle system raises flags from Unity's particle callbacks.
 * Each tick, ParticleAudioController reads those flags for every configured group, plays the
 * group's effect when the player is within maxAudibleDistance on the x axis, and clears the flag.
 * A flag is cleared only when its sound plays, so an event that happens out of range stays pending
 * until the player comes close. Setup must run before Tick, because the distance checks use the
 * cached player transform.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays sounds for particle collisions and trigger entries near the player.
/// </summary>
public class ParticleAudioController : AudioController
{
    [Space(5)]
    [SerializeField] protected ParticleSoundGroup[] particleGroup;



    private Transform playerTransform;

    [Header("PARTICLE SOUNDS")]
    [Space(8)]
    public float maxAudibleDistance = 7;

    #region Initialization

    public override void Setup()
    {
        base.Setup();

        // Takes whichever Character object the search returns first. If there is none, the later
        // distance checks throw.
        playerTransform = FindObjectOfType<Character>().transform;
    }

    #endregion

    #region Update method

    public override void Tick()
    {
        base.Tick();

        for (int i = 0; i < particleGroup.Length; i++)
        {
            // The exporter is looked up again on every tick for every group.
            ParticleEventDataExporter particleEvent = particleGroup[i].particleSystem.GetComponent<ParticleEventDataExporter>();

            if (particleEvent == null)
            {
                // This ends the whole loop, so groups after one without an exporter are not
                // handled in that tick.
                break;
            }

            if (particleGroup[i].playOnCollision) //PLAY ON COLLISION
            {
                if (particleEvent.hasCollided && particleEvent != null)
                {
                    if (particleGroup[i].playOnCollisionEffect != null)
                    {
                        float dst = Mathf.Abs(playerTransform.position.x - particleEvent.transform.position.x);
                        if (dst <= maxAudibleDistance)
                        {
                            AudioManager.PlayEffect(particleGroup[i].playOnCollisionEffect);
                            // The flag is cleared only here, so a collision that happens out of
                            // range keeps sounding later once the player is in range.
                            particleEvent.hasCollided = false;
                        }
                    }
                }
            }

            if (particleGroup[i].playOnEnterTrigger) //PLAY ON TRIGGER
            {
                if (particleEvent != null)
                {
                    if (particleEvent.hasTriggered)
                    {
                        // The inner loop plays at most once, because it breaks after playing. When
                        // nrParticles is 0, nothing plays and hasTriggered stays set.
                        for (int j = 0; j < particleEvent.nrParticles; j++)
                        {
                            if (particleGroup[i].playOnTriggersEffect != null)
                            {
                                float dst = Mathf.Abs(playerTransform.position.x - particleEvent.transform.position.x);
                                if (dst <= maxAudibleDistance)
                                {
                                    AudioManager.PlayEffect(particleGroup[i].playOnTriggersEffect);
                                    particleEvent.hasTriggered = false;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    #endregion
}

/// <summary>
/// Inspector settings for one particle system: whether to react to triggers, to collisions or to
/// both, and the effect for each.
/// </summary>
[System.Serializable]
public class ParticleSoundGroup
{
    public ParticleSystem particleSystem;

    public bool playOnEnterTrigger;
    [ConditionalHide("playOnEnterTrigger", true)]
    public SAEffect playOnTriggersEffect;

    public bool playOnCollision;
    [ConditionalHide("playOnCollision", true)]
    public SAEffect playOnCollisionEffect;
}

/// <summary>
/// Sits on the particle system's GameObject and turns Unity's particle trigger and collision
/// messages into flags that ParticleAudioController reads and clears.
/// </summary>
public class ParticleEventDataExporter : AudioController
{
    [HideInInspector]
    public bool hasTriggered = false;

    [HideInInspector]
    public bool hasCollided = false;
    [HideInInspector]
    private GameObject collisionObject;

    [HideInInspector]
    public int nrParticles;

    private ParticleSystem ps;

    private bool _hasInitialized = false;


    #region Initialization

    public override void Init()
    {
        base.Init();

        ps = GetComponent<ParticleSystem>();
        _hasInitialized = true;
    }

    #endregion


    #region Event callbacks

    public void OnParticleTrigger()
    {
        // Trigger events that arrive before Init are ignored, since ps is not set until then.
        if (!_hasInitialized)
        {
            return;
        }
        List<ParticleSystem.Particle> enteredParticles = new List<ParticleSystem.Particle>();
        // The number of particles that entered a trigger during this callback. The controller uses
        // it as an iteration count.
        nrParticles = ps.GetTriggerParticles(ParticleSystemTriggerEventType.Enter, enteredParticles);

        hasTriggered = true;
    }

    public void OnParticleCollision(GameObject other)
    {
        // Unlike the trigger path, collisions are recorded even before Init.
        hasCollided = true;
        collisionObject = other;
    }

    #endregion
}
