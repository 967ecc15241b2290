/*
 * Waters the fruit pot whenever rain particles enter its collider; Setup registers that collider
 * in trigger slot 0 before trigger callbacks can fire.
 */
using System.Collections.Generic;
using UnityEngine;

public class TopFloorFruitPotCloudRainParticles : MasterBehaviour
{
    public ParticleSystem                 targetParticleSystem;
    private TopFloorFruitPot              _pot;
    private List<ParticleSystem.Particle> _enter = new List<ParticleSystem.Particle>();

    public override void Setup()
    {
        ParticleSystem.TriggerModule trigger = targetParticleSystem.trigger;
        _pot = RootBehaviour<Game>.Instance.topFloor.fruitPot;
        trigger.SetCollider(0, _pot.GetComponent<Collider>());
    }

    private void OnParticleTrigger()
    {
        int enteredCount = targetParticleSystem.GetTriggerParticles(ParticleSystemTriggerEventType.Enter, this._enter);

        // Only the count is checked, so any entry in a callback waters once.
        if (enteredCount > 0)
        {
            _pot.wateringSequence.Water();
        }
    }
}
