/*
 * Lets a scene object claim a screen press that lands on its collider, then pass the press on to
 * character movement once it is dragged far enough. Init fills in missing references, and Setup
 * registers OnTouch with the touch system. OnTouch then holds one claimed touch in _touch and
 * routes it to OnTouchUpdate on each call until the touch is released or handed off. Subclasses
 * override the virtual hooks; SimpleLurker calls OnTouchStart with null, so overrides must accept
 * null.
 */
using System.Collections.Generic;
using UnityEngine;

public class SimpleAnimationInteractible : MasterBehaviour
{
    [Header("References")]
    public Collider touchCollider;
    public Transform compoundColliderParent;
    /// <summary>
    /// Filled from compoundColliderParent's children in Init; when it is non-empty it replaces
    /// touchCollider for hit testing.
    /// </summary>
    private Collider[] touchColliders;
    public Animation animationRef;

    /// <summary>
    /// The touch this object has claimed, or null when it is free; while it is set, new presses are
    /// ignored.
    /// </summary>
    private STTouch _touch;

    [Header("Touch Area Control")]
    public STTouchPriorityEnum touchPriority = STTouchPriorityEnum.Prio8;
    public float distToSendToNavigation = 0.05f;
    public bool markTouchAsUsed = true;

    public override void Init()
    {
        // Missing inspector references fall back to the first matching component on this object or
        // its children.
        if (animationRef == null)
        {
            animationRef = GetComponentInChildren<Animation>();
        }

        if (touchCollider == null)
        {
            touchCollider = GetComponentInChildren<Collider>();
        }

        if (compoundColliderParent != null)
        {
            touchColliders = compoundColliderParent.GetComponentsInChildren<Collider>();
        }
    }

    public override void Setup()
    {
        var touchP = (int)touchPriority;

        // A negative priority value skips registration, so the object never receives touches.
        if (touchP > -1)
        {
            SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, touchP);
        }
    }

    private void OnTouch(List<STTouch> touches)
    {
        if (_touch == null)
        {
            // Each unused press that hits is claimed in turn, so _touch ends up as the last
            // hitting press in the list.
            foreach (var touch in touches)
            {
                if (!touch.Used && touch.State == STTouchState.Press)
                {
                    if (IsInterestedInTouch(touch))
                    {
                        if (markTouchAsUsed)
                        {
                            touch.Used = true;
                        }

                        _touch = touch;
                        OnTouchStart(touch);
                    }
                }
            }
        }
        else
        {
            // A claimed touch is forwarded on each call until its state reads Release.
            if (_touch.State == STTouchState.Release)
            {
                OnTouchEnd(_touch);
            }
            else
            {
                OnTouchUpdate(_touch);
            }
        }
    }

    public virtual void OnTouchStart(STTouch touch)
    {

    }

    public virtual void OnTouchUpdate(STTouch touch)
    {
        if (touch == _touch)
        {
            if (Game.Instance.character != null)
            {
                // Positions are divided by screen size, so the threshold is a fraction per axis;
                // on a 1920x1080 screen 0.05 is 96 px horizontally or 54 px vertically.
                Vector2 currentPosition =
                    new Vector2(_touch.Position.x / Screen.width, _touch.Position.y / Screen.height);
                Vector2 startPosition =
                    new Vector2(_touch.StartPosition.x / Screen.width,
                        _touch.StartPosition.y / Screen.height);
                if (Vector2.Distance(currentPosition, startPosition) > distToSendToNavigation)
                {
                    // Once the touch is dragged past the threshold, it is marked used, given to
                    // character movement and dropped here, so OnTouchEnd is never called for it.
                    touch.Used = true;
                    Game.Instance.character.movement.StartTouchFromElsewhere(touch);
                    _touch = null;
                }
            }
        }
    }

    public virtual void OnTouchEnd(STTouch touch)
    {
        _touch = null;
    }

    public virtual bool IsInterestedInTouch(STTouch touch)
    {
        // touchCollider is required even when compound colliders do the hit testing.
        if (touchCollider == null)
        {
            return false;
        }

        if (touchColliders == null || touchColliders.Length == 0)
        {
            // Rays are tested up to 100 units from the touch origin.
            return touchCollider.Raycast(touch.ToRay(), out _, 100f);
        }
        else
        {
            bool foundHit = false;

            for (int i = 0; i < touchColliders.Length; i++)
            {
                if (touchColliders[i].Raycast(touch.ToRay(), out _, 100f))
                {
                    foundHit = true;
                    break;
                }
            }

            return foundHit;
        }
    }

}
