/*
 * Blends each kitchen vacuum between physics control and a canned idle animation on the monster's
 * lower body. Setup binds the suctioning and blowing vacuums to the entries whose type matches
 * their direction and registers the idle and breaker clips. Each LateTick decides per vacuum
 * whether it has idled long enough to start animating or has been disturbed, snapshots the current
 * pose as the blend origin, and moves a weight toward 0 or 1 that drives the pose lerp. FixedTick
 * reads that weight to hand the rigidbody to the animation or back to physics. Tick cross-fades a
 * random breaker clip when its timer passes twelve seconds and all vacuums are animating.
 */
using System;
using UnityEngine;

[Serializable]
public class KitchenBigMonsterLowerPartAnimator : SubComponent
{
    // refs
    [Header("Refs")]
    public AnimatedVacuum[] vacuums;
    
    // Animation
    [Header("Animation")]
    public Animation      animation;
    public AnimationCurve intoAnimation;
    public AnimationClip  idleClip;
    public AnimationClip[]  breakerClips; 
    
    private TouchController _touchController;
    private float _idleBreakerCheckTime;

    private const float IDLE_BREAK_TIME = 12f;

    /// <summary>
    /// Returns true for an empty array, since the loop finds nothing to reject.
    /// </summary>
    public bool isAllVacuumsAnimating()
    {
        for (int i = 0; i < this.vacuums.Length; i++)
        {
            if (this.vacuums[i].isAnimating == false)
            {
                return false;
            }
        }
        return true;
    }

    public override void Setup()
    {
        Kitchen kitchenRoom = RootBehaviour<Game>.Instance.kitchenRoom;
        // If no entry has a matching type, GetAnimatedVaccum returns null and this call throws, so
        // the vacuums array needs an entry for each direction used.
        this.GetAnimatedVaccum(kitchenRoom.suctioningVacuum.vacuumDirection).SetVacuum(kitchenRoom.suctioningVacuum);
        this.GetAnimatedVaccum(kitchenRoom.blowingVacuum.vacuumDirection).SetVacuum(kitchenRoom.blowingVacuum);
        this._touchController = kitchenRoom.touchController;
        
        // A clip is added only if none is registered under its name, so repeated Setup calls add
        // no duplicates. CrossFade later looks clips up by these names.
        if (this.animation.GetClip(idleClip.name) == null)
        {
            this.animation.AddClip(this.idleClip, this.idleClip.name);
        }
        
        for (int i = 0; i < breakerClips.Length; i++)
        {
            AnimationClip clip = breakerClips[i];
            if (this.animation.GetClip(clip.name) == null)
            {
                this.animation.AddClip(clip, clip.name);
            }
        }
    }

    public override void FixedTick()
    {
        for (int i = 0; i < this.vacuums.Length; i++)
        {
            AnimatedVacuum animatedVacuum = this.vacuums[i];
            if (animatedVacuum.isPhysicsInitialized == false)
            {
                // Blending is skipped until the rigidbody has once been seen non-kinematic, so a
                // vacuum still kinematic at start is left untouched until physics takes it over.
                animatedVacuum.isPhysicsInitialized = animatedVacuum.vacuum._rigidbody.isKinematic == false; 
                
            }
            else if(animatedVacuum.animationWeight > 0)
            {
                // While any weight remains, the body is made kinematic, stilled and moved to the
                // last procedural transform, and its hose is disabled.
                animatedVacuum.vacuum._rigidbody.isKinematic = true;
                animatedVacuum.vacuum._rigidbody.velocity = Vector2.zero;
                animatedVacuum.vacuum._rigidbody.angularVelocity = 0f;
                animatedVacuum.vacuum._rigidbody.MovePosition(animatedVacuum.proceduralTransforms[animatedVacuum.proceduralTransforms.Length-1].position);
                animatedVacuum.vacuum.hose.enabled = false;
            }
            else
            {
                // Weight is zero, so physics and the hose are given back on every fixed step.
                animatedVacuum.vacuum._rigidbody.isKinematic = false;
                animatedVacuum.vacuum.hose.enabled = true;
            }
        }
    }
    
    
    

    public override void Tick()
    {
        // tick idle breaker 
        this._idleBreakerCheckTime += Time.deltaTime;
        // The timer resets whether or not a clip plays. LateTick also resets it when a vacuum
        // stops animating.
        if (this._idleBreakerCheckTime > IDLE_BREAK_TIME)
        {
            this._idleBreakerCheckTime = 0;
            if (this.isAllVacuumsAnimating())
            {
                // Floor of value times count picks an index. For example, with 3 clips a value of
                // 0.5 gives 1.5, floored to 1.
                int randomClipId = (int) Mathf.Floor(UnityEngine.Random.value * this.breakerClips.Length);
                AnimationClip clip = this.breakerClips[randomClipId];
                
                this.animation.CrossFade(clip.name,0.5f);
                // Queued so the idle clip fades back in after the breaker clip finishes.
                this.animation.CrossFadeQueued(this.idleClip.name,0.5f);
            }
        }
    }

    public override void LateTick()
    {
        for (int i = 0; i < this.vacuums.Length; i++)
        {
            AnimatedVacuum av = this.vacuums[i];

            // get idle time 
            var sqrDistanceFromIdle = ( av.vacuum._rigidbody.position - av.vacuumIdlePosition ).sqrMagnitude; 
            // A vacuum counts as idle only after more than 10 seconds without a touch, while it
            // sits within 1 unit of its idle position and moves slower than 1 unit per second. Any
            // miss resets its idle time to zero.
            if ( Time.time - this._touchController.lastTouchTime > 10f && sqrDistanceFromIdle < 1 && av.vacuum._rigidbody.velocity.magnitude < 1f )
            {
                av.vacuumIdleTime += Time.deltaTime;
            }
            else
            {
                av.vacuumIdleTime = 0f;
            }
            
            float weightTarget = av.isAnimating ? 1f : 0f;

            if (av.isAnimating == true)
            {
                    // Switching on, being grabbed, or a hit within the last second stops the
                    // animation at once. The current blended pose becomes the new origin, so the
                    // falling weight settles the chain where it was interrupted rather than at the
                    // older start pose.
                    if (av.vacuum.IsVacuumOn() || av.toyComponent.IsGrabbed() || ( Time.time - av.vacuum.GetLastHitTime() < 1f ))
                    {
                        weightTarget = 0f;
                        av.isAnimating = false;
                        this._idleBreakerCheckTime = 0;
                        for (int j = 0; j < av.proceduralTransforms.Length; j++)
                        {
                            AnimatedVacuum.AnimatedTransform animatedTransform = av.animatedTransforms[j];
                            animatedTransform.startAnimationPos = animatedTransform.proceduralTransform.position;
                            animatedTransform.startAnimationRotation = animatedTransform.proceduralTransform.rotation;

                        }
                    }
            }
            else
            {
                // After more than 0.25 seconds of unbroken idleness, animation starts from the
                // present pose, so a weight of 0 leaves the vacuum where physics put it.
                if (av.vacuumIdleTime > 0.25f)
                {
                    weightTarget = 1f;
                    av.isAnimating = true;
                    for (int j = 0; j < av.proceduralTransforms.Length; j++)
                    {
                        AnimatedVacuum.AnimatedTransform animatedTransform = av.animatedTransforms[j];
                        animatedTransform.startAnimationPos = animatedTransform.proceduralTransform.position;
                        animatedTransform.startAnimationRotation = animatedTransform.proceduralTransform.rotation;

                    }

                }
                
            }
            
            // Weight rises at 0.5 per second, taking 2 seconds to reach 1. It falls at 10 per
            // second, taking 0.1 seconds to reach 0, so control returns to physics quickly. At 60
            // fps that is about 0.167 per frame.
            av.animationWeight = Mathf.MoveTowards(av.animationWeight, weightTarget,  Time.deltaTime * (weightTarget == 0 ? 10f : 0.5f) );
            
            if (av.animationWeight > 0f)
            {
                for (int j = 0; j < av.proceduralTransforms.Length; j++)
                {
                    AnimatedVacuum.AnimatedTransform animatedTransform = av.animatedTransforms[j];
                    // intoAnimation remaps the linear weight before both lerps. With a curve
                    // mapping 0 to 0 and 1 to 1, the pose runs from the start snapshot to the
                    // animated bone's pose.
                    Vector3 pos = Vector3.Lerp(animatedTransform.startAnimationPos , animatedTransform.animatedTransform.position, this.intoAnimation.Evaluate(av.animationWeight));
                    Quaternion rotation = Quaternion.Lerp( animatedTransform.startAnimationRotation , animatedTransform.animatedTransform.rotation ,this.intoAnimation.Evaluate(av.animationWeight));
                    animatedTransform.proceduralTransform.SetPositionAndRotation(pos, rotation);
                }
            }
        }
        
    }

    /// <summary>
    /// Returns the first entry whose type matches, or null if none does.
    /// </summary>
    private AnimatedVacuum GetAnimatedVaccum(KitchenVacuum.VacuumStates vacuumType)
    {
        for (int i = 0; i < this.vacuums.Length; i++)
        {
            AnimatedVacuum av = this.vacuums[i];
            if (av.vaccumType== vacuumType)
            {
                return av;
            }
        }
        return null;
    }

    public void OnDrawGizmos()
    {
    }
}
