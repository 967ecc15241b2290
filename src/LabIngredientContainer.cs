/*
 * Holds a set of ingredient slots, keeps each filled from a reuse pool, and turns presses on them
 * into pulls and drags. Setup builds the pool, registers OnTouch, numbers the slots, prepares the
 * shared hit particles and fills every slot. A press picks a slot and hands it to a puller, which
 * Tick advances until it calls FinishPull. FinishPull either starts a drag and refills that one
 * slot, or sets the ingredient back to Idle. Ingredients return here through RecylceIngredient.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LabIngredientContainer<T> : LabBaseIngredientContainer where T : LabIngredient
{
    [Header("Refs")]
    public T ingredientPrefab;
    public Collider interactionCollider;
    public IngredientStartingPosition[] startingPositions;

    [Header("Appear")]
    public bool animateAppear;
    public AnimationCurve appearScaleCurve;
    [NonSerialized]
    public float appearAnimationDuration;

    /// <summary>
    /// Created in Setup with the arguments 1 and 20; new instances come from
    /// HandleInitReusableDelegate.
    /// </summary>
    protected ReusePool<LabIngredient> ingredientPool;

    private StrengthBasedParticleSystem _hitParticles;

    public float appearStartAnimationTime = 0.2f;

    /// <summary>
    /// The list only grows; finished pullers are marked unused and reused by GetPuller.
    /// </summary>
    private List<LabContainerIngredientPuller<T>> _pullers = new List<LabContainerIngredientPuller<T>>();

    public override void Setup()
    {
        ingredientPool = new ReusePool<LabIngredient>(1, 20, HandleInitReusableDelegate);

        SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.LAB_CONTAINERS);

        for (int i = 0; i < startingPositions.Length; i++)
            startingPositions[i].id = i;

        _hitParticles = Game.Instance.laboratoryRoom.labParticlesHub.GetHitParticlesForComponent(ingredientPrefab.mixItem.componentType);
        // Each container works on its own instance of the hit particles, and every ingredient it
        // creates gets that instance.
        if (_hitParticles != null)
            _hitParticles = _hitParticles.CreateInstance(null);

        // appearAnimationDuration is left unset when appear animation is off, and LabIngredient
        // only reads it while a grow-in runs.
        if (animateAppear)
            appearAnimationDuration = appearScaleCurve.Duration();

        // Spawn the first ingredients
        SpawnNew();
    }

    public override void Tick()
    {
        for (int i = 0; i < _pullers.Count; i++)
        {
            if (_pullers[i].isUsed)
                _pullers[i].Tick();
        }
    }

    public override void LateTick()
    {
        base.LateTick();

        for (int i = 0; i < startingPositions.Length; i++)
        {
            var sp = startingPositions[i];
            // Runs in LateTick so the ingredient snaps to the first copy transform after other
            // movement this frame; this needs an ingredient in the slot.
            if (sp.copyTransform)
            {
                var source = sp.transformsToCopy[0];
                var target = sp.currentIngredient.transform;
                target.SetPositionAndRotation(source.position, source.rotation);
            }
        }
    }

    public void FinishPull(LabContainerIngredientPuller<T> puller, bool startDragging)
    {
        // The puller's data is copied to locals before the puller is released.
        var ingredient = puller.ingredient;
        var touch = puller.touch;
        var startingPosition = puller.startingPosition;

        puller.isUsed = false;
        puller.Unset();

        if (startDragging)
        {
            // The drag is handed to the touch controller with the same touch, and the ingredient
            // leaves the container's hierarchy. Only the emptied slot is refilled.
            Game.Instance.laboratoryRoom.touchController.StartDraggingObject(ingredient.GetCollider().gameObject, touch);
            ingredient.transform.parent = null;
            SpawnNew(startingPosition.id);

            if (animation != null)
            {
                animation.Stop();
                animation.Play(GetPullAnimation(startingPosition.id));
            }
        }
        else
        {
            ingredient.SetState(LabIngredient.StateEnum.Idle);
        }
    }

    public virtual void OnTouch(List<STTouch> touches)
    {
        for (int i = 0; i < touches.Count; i++)
        {
            var touch = touches[i];
            // Only new presses not already used by a higher-priority handler are taken, and taking
            // one marks it used.
            if (!touch.Used && touch.State == STTouchState.Press)
            {
                var index = InterestedInTouchIndex(touch);
                if (index != -1)
                {
                    touch.Used = true;

                    var puller = GetPuller();
                    puller.Set(touch, startingPositions[index]);
                }
            }
        }
    }

    #region Pullers

    protected LabContainerIngredientPuller<T> GetPuller()
    {
        for (int i = 0; i < _pullers.Count; i++)
        {
            if (!_pullers[i].isUsed)
                return _pullers[i];
        }

        var newPuller = new LabContainerIngredientPuller<T>();
        newPuller.container = this;
        _pullers.Add(newPuller);
        return newPuller;
    }
    #endregion

    /// <summary>
    /// Returns the name of the clip played on the container when a slot is pulled; subclasses can
    /// choose per slot.
    /// </summary>
    protected virtual string GetPullAnimation(int startingPositionIndex)
    {
        return "isTouched";
    }

    #region Spawn

    public virtual void SpawnNew(int startingPositionIndex = -1)
    {
        for (int i = 0; i < startingPositions.Length; i++)
        {
            var startingPosition = startingPositions[i];
            // -1 fills every slot; any other value refills only that index.
            if (startingPositionIndex == -1 || startingPositionIndex == i)
            {
                var ingredient = ingredientPool.GetRetainedReusable();
                ingredient.SetState(LabIngredient.StateEnum.Idle);

                // -1 keeps the random mesh chosen on retain.
                if (startingPosition.meshVariantIndex != -1)
                    ingredient.SetMeshVariantIndex(startingPosition.meshVariantIndex);

                // Parent it to transform and recenter it
                var start = startingPosition.GetStartingTransform();
                ingredient.transform.ParentAndReset(start);

                // Starts at zero scale so the ingredient's Tick grows it back through the appear
                // curve.
                if (animateAppear)
                    ingredient.transform.localScale = Vector3.zero;

                // Replaces any earlier reference in the slot.
                startingPosition.currentIngredient = ingredient;
                ingredient.throwExtraPushFactor = startingPosition.throwExtraPushFactor;

                // Ingredients never collide with the container's own touch collider.
                Physics.IgnoreCollision(ingredient.GetCollider(), interactionCollider);
            }
        }
    }

    private LabIngredient HandleInitReusableDelegate()
    {
        // New instances appear far below the scene until SpawnNew places them.
        var ingredient = (LabIngredient)GameObject.Instantiate(ingredientPrefab, Vector3.down * 666f, Quaternion.identity);
        // Casting through object is needed because a LabIngredientContainer<T> does not convert to
        // LabIngredientContainer<LabIngredient>. The as cast gives null unless T is exactly
        // LabIngredient.
        ingredient.container = (object)this as LabIngredientContainer<LabIngredient>;
        ingredient.particles = _hitParticles;

        return ingredient;
    }

    public void RecylceIngredient(LabIngredient ingredient)
    {
        ingredientPool.ForceRecycle(ingredient);
    }

    #endregion

    #region Auxiliars

    public int InterestedInTouchIndex(STTouch touch)
    {
        for (int i = 0; i < startingPositions.Length; i++)
        {
            var startingPosition = startingPositions[i];
            // A slot whose own ingredient is hit wins, checked in array order.
            if (startingPosition.currentIngredient != null && startingPosition.currentIngredient.IsInterestedInTouch(touch))
                return i;
        }

        var ray = touch.ToRay();

        RaycastHit hit;
        if (interactionCollider != null && interactionCollider.Raycast(ray, out hit, 100))
            return UnityEngine.Random.Range(0, startingPositions.Length);

        return -1;
    }
    #endregion

}

[Serializable]
public class IngredientStartingPosition
{
    public Transform[] transforms;

    public Transform[] transformsToCopy;
    public bool copyTransform;

    [NonSerialized]
    public LabIngredient currentIngredient;
    [NonSerialized]
    public int id;

    public int meshVariantIndex = -1;
    public float throwExtraPushFactor = 1f;

    public Transform GetStartingTransform()
    {
        // Each spawn picks one of the slot's transforms at random.
        return transforms[UnityEngine.Random.Range(0, transforms.Length)];
    }
}
