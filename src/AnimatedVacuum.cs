/*
 * Holds, for one vacuum, the link between a chain of procedurally driven transforms and their
 * matching transforms under an animated rig, plus the runtime state the animator uses to blend
 * between them. SetVacuum must run before the arrays are read. It caches the vacuum, its toy
 * component and its resting position, and builds one AnimatedTransform per procedural transform.
 */
using UnityEngine;

[System.Serializable]
public class AnimatedVacuum
{
    public Transform animatedPivot;
    public Transform[] proceduralTransforms;
    
    /// <summary>
    /// Compared with a vacuum's direction when the animator decides which entry a scene vacuum is
    /// bound to.
    /// </summary>
    public KitchenVacuum.VacuumStates vaccumType;
    [System.NonSerialized]
    public KitchenVacuum vacuum; 
    [System.NonSerialized] 
    public KitchenToy toyComponent; 
    [System.NonSerialized] 
    public float animationWeight;
    [System.NonSerialized]
    public float vacuumIdleTime; 
    [System.NonSerialized]
    public Vector2 vacuumIdlePosition; 

    [System.NonSerialized]
    public AnimatedTransform[] animatedTransforms;

    [System.NonSerialized] 
    public bool isAnimating;
    [System.NonSerialized] 
    public bool isPhysicsInitialized;
    


    public void SetVacuum(KitchenVacuum vacuum)
    {
        this.vacuum = vacuum;
        this.toyComponent = vacuum.gameObject.GetComponent<KitchenToy>();
        // Captured once here, dropping z. The animator measures drift from this point to decide
        // whether the vacuum is idle.
        this.vacuumIdlePosition = this.vacuum.transform.position;

        this.animatedTransforms = new AnimatedTransform[this.proceduralTransforms.Length];
        
        for (int i = 0; i < this.proceduralTransforms.Length; i++)
        {
            Transform proceduralTransform        = this.proceduralTransforms[i];
            // The first entry gets no parent and each later one takes the entry before it. The
            // last element is the one FixedTick moves the vacuum body to.
            Transform proceduralParentTransform = i == 0 ? null : this.proceduralTransforms[i - 1]; 
            
            this.animatedTransforms[i] = new AnimatedTransform()
            {
                animatedTransform = this.animatedPivot.FindMatchingRecursively(proceduralTransform.name),
                proceduralTransform = proceduralTransform,
                proceduralParentTransform = proceduralParentTransform
            };
        }
    }
    
    public class AnimatedTransform
    {
        public Transform animatedTransform;
        public Transform proceduralTransform;
        public Transform proceduralParentTransform;
        public Vector3 startAnimationPos;
        public Quaternion startAnimationRotation;
        
        
    }
}
