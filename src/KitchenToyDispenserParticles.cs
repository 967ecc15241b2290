/*
 * Plays the dispenser's shoot-out and spit particle effects. Delayed shoot-outs are stored as
 * countdown timers that Tick decrements, firing and removing each one once it reaches zero. Setup
 * must run before Tick or the delayed call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class KitchenToyDispenserParticles : SubComponent {
    // ===================================================================== VARIABLES
    public ParticleSystem  toyShootOutParticle;
    public ParticleSystem  toySpitParticle;

    // ===================================================================== PRIVATE
    List<float> _delays;

    // ===================================================================== INIT / SETUP
    public override void Setup() {
        _delays = new List<float>();
    }

    public override void Tick() {
        if (_delays.Count == 0) {
            return;
        }

        for (int i = _delays.Count - 1; i >= 0; i--) {
            _delays[i] -= Time.deltaTime;

            // Several timers can expire in the same tick and each fires its own shoot-out: delays
            // of 0.1 and 0.12 both fire in a 0.2 s frame.
            if (_delays[i] <= 0) {
                PlayToyShootOut();
                _delays.RemoveAt(i);
            }
        }
    }

    // ===================================================================== SHOOT
    public void PlayToyShootOut() {
        toyShootOutParticle.Play();
        AudioManager.PlayEffect(AudioHub.kitchen.toyDispenserOutOfToys, toyShootOutParticle.gameObject.transform.position);
    }

    public void PlayToyShootOut(float delay) {
        _delays.Add(delay);
    }

    // ===================================================================== SPIT
    public void StartSpitParticle() {
        // The guards keep repeated calls from restarting an effect that is already running or
        // stopped.
        if (!toySpitParticle.isPlaying) {
            toySpitParticle.Play();
        }
    }

    public void StopSpitParticle() {
        if (!toySpitParticle.isStopped) {
            toySpitParticle.Stop();
        }
    }
}
