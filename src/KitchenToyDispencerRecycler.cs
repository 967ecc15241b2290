/*
 * Animates toys going back into the dispenser. Add removes a toy's shadow, stops physics in Jump
 * mode and stores a record with its start position, a random sideways drift and a timestamp. Each
 * Tick turns elapsed time into a curve-shaped progress and moves or shrinks the toy by the chosen
 * mode. Once progress reaches 1, it restores the scale, returns the toy to the dispenser's queue
 * and drops the record. Init must run before Add or Tick.
 */
using System;
using System.Collections.Generic;
using PlaygroundSplines;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class KitchenToyDispencerRecycler : SubComponent {
    // ===================================================================== ENUMS
    public enum ResycleType {
        Jump,
        Scale,
        None
    }
    
    // ===================================================================== STRUCTS
    struct ToyRecycle {
        public KitchenToy toy;
        public Vector3    startPos;
        public float      timestamp;
        public float      xVelocity;
    }
    
    // ===================================================================== VARIABLES
    public ResycleType          recycleType;

    public PlaygroundSpline     jumpOfSpline;
    
    public AnimationCurve       jumpProggress;

    // ===================================================================== VARIABLES PRIVATE
    private KitchenToyDispenser _dispenser;

    // ===================================================================== CONSTANTS
    private const float RECYCLE_TIME_JUMP  = 1;
    private const float RECYCLE_TIME_SCALE = 0.1f;
    private const float RECYCLE_TIME_NONE  = 0.01f;

    // ===================================================================== VARIABLES NON-SERIALIZED
    private List<ToyRecycle> _recycleList;

    // ===================================================================== STATS
    public int Count() {
        return _recycleList.Count;
    }
    
    // ===================================================================== INIT / SETUP
    public override void Init() {
        base.Init();
        // Recycled toys go back through this dispenser, so the master must be a
        // KitchenToyDispenser.
        _dispenser      = master as KitchenToyDispenser;
        _recycleList    = new List<ToyRecycle>();
    }
    
    // ===================================================================== UPDATE
    private float RecycleTime() {
        switch (recycleType) {
            case ResycleType.Jump:  return RECYCLE_TIME_JUMP;
            case ResycleType.Scale: return RECYCLE_TIME_SCALE;
            case ResycleType.None:
            default:                return RECYCLE_TIME_NONE;
        }
    }
    
    public override void Tick() {
        // The loop runs backward so RemoveAt does not skip entries.
        for (int i = _recycleList.Count - 1; i >= 0; i--) {
            KitchenToy toy      = _recycleList[i].toy;
            // Elapsed time is divided by the mode's duration and passed through the curve. In Jump
            // mode, 0.5 s gives Evaluate(0.5). The toy finishes only when the curve output reaches
            // 1.
            float      progress = jumpProggress.Evaluate((Time.time - _recycleList[i].timestamp) / RecycleTime());

            if (progress < 1) {
                if (recycleType == ResycleType.Jump) {
                    // Example: with a drift of 4 and progress 0.5, the toy sits at the start plus
                    // the spline point plus 2 on x.
                    toy.transform.position =
                        _recycleList[i].startPos +
                        jumpOfSpline.GetPoint(progress) +
                        (new Vector3(_recycleList[i].xVelocity * progress, 0, 0));
                }
                else if (recycleType == ResycleType.Scale) {
                    // Scale falls linearly with progress, reaching zero at 1.
                    toy.transform.localScale = Vector3.one * (1 - progress);
                }
            }
            else {
                if (recycleType == ResycleType.Scale) {
                    // Full scale is restored before the toy is queued for reuse.
                    toy.transform.localScale = Vector3.one;
                }

                _dispenser.AddToQueue(toy, true);
                _recycleList.RemoveAt(i);
            }
        }
    }
    
    // ===================================================================== RECYCLING
    public void Add(KitchenToy toy) {
        if (toy._shadow != null) {
            toy._shadow.DestroyWithAnimation();
        }
        
        if (recycleType == ResycleType.Jump) {
            // Jump mode sets the position directly each tick, so colliders and rigidbody physics
            // are switched off.
            toy.EnableColliders(false);
            toy._rigidbody.isKinematic = true;
        }
        
        // The sideways drift is random between -5 and 5 and is scaled by progress in Tick.
        _recycleList.Add(new ToyRecycle() { toy = toy, startPos = toy.transform.position, xVelocity = Random.Range(-5f, 5f), timestamp = Time.time });

        // Particles stuck to the toy are cleared, so they do not travel with it.
        RootBehaviour<Game>.Instance.kitchenRoom.stickyParticles.RemoveParticlesOnObject(toy.transform);
    }
}
