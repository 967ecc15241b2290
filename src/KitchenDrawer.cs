/*
 * Drives a hinged drawer that a touch can drag, or tap to open and close. Touches arrive through
 * the SimplyTouch delegate registered in Setup. OnTouch claims one unused press whose ray hits the
 * collider, then feeds it to OnTouchUpdate while held and to OnTouchEnd once it leaves Hold.
 * Dragging sets the pivot angle from the horizontal offset on a plane through this object. A tap
 * or horizontal slide toggles the open state, which Tick animates by sampling the chosen curve
 * until its duration passes. Every rotation is applied on top of the pivot's local rotation
 * captured in Setup.
 */
using System.Collections.Generic;
using UnityEngine;

public class KitchenDrawer : MasterBehaviour
{
    // Animation
    [Header("Animations")]
    public AnimationCurve openCurve;
    public AnimationCurve closeCurve;
    public AnimationCurve touchDistanceToAngleCurve;
    
    [Header("Refs")]
    public Collider touchCollider;
    public Transform animationPivot;

    protected bool _isOpen;
    protected STTouch _touch;

    private Quaternion _rotationStart;
    private Quaternion _closeRotation;
    private float      _animationDuration;
    /// <summary>
    /// -1 means no toggle animation is running. Toggle sets it to 0 to start one.
    /// </summary>
    private float      _rotationAnimationTime = -1f;

    private AnimationCurve _animationCurve;
    private Vector3        _touchStartPosition;
    private Plane          _interactionPlane;

    public override void Setup()
    {
        SimplyTouch.Instance.AddTouchDelegate(OnTouch, STTouchPriority.CORRIDOR_OBJECT);
        // A plane facing world forward through this object. Touch rays are projected onto it to
        // get drag positions.
        _interactionPlane = new Plane(Vector3.forward, this.trans.position);
        this._closeRotation = this.animationPivot.localRotation;
    }

    public override void Tick()
    {
        if (this._rotationAnimationTime >= 0)
        {
            this._rotationAnimationTime += Time.deltaTime;
            // The curve yields an angle in degrees about local forward, applied on top of the
            // closed rotation.
            this.animationPivot.localRotation = this._closeRotation * Quaternion.AngleAxis(this._animationCurve.Evaluate( this._rotationAnimationTime), Vector3.forward);
            if (this._rotationAnimationTime > this._animationDuration)
            {
                this._rotationAnimationTime = -1;
            }
        }
        
    }


    private void OnTouch(List<STTouch> touches)
    {
        // scan for new Touch
        if (this._touch == null)
        {
            for (int i = 0; i < touches.Count; i++)
            {
                var touch = touches[i];
                if (touch.Used == false && touch.State == STTouchState.Press)
                {
                    Ray ray = touch.ToRay();
                    if (this.IsInterestedInTouchRay(ray))
                    {
                        touch.Used = true;
                        this._touch = touch;
                        this.OnTouchStart(this._touch);
                        break;
                    }
                }

            }
        }
        else
        {
            // Any state other than Hold ends the tracked touch.
            if (this._touch.State == STTouchState.Hold)
            {
                this.OnTouchUpdate(this._touch);
            }
            else
            {
                this.OnTouchEnd(this._touch);
                this._touch = null;
            }
            
        }
    }

    public virtual void OnTouchStart(STTouch touch)
    {
        this._touchStartPosition = this.TouchToPosition(touch);
        
    }
    
    public virtual void OnTouchUpdate(STTouch touch)
    {
        // The drag begins only after the touch outlasts a tap, so a quick tap does not twitch the
        // drawer before toggling.
        if ( Time.time - touch.StartTime > STTouch.timeForTap)
        {
            Vector3 touchPoint = this.TouchToPosition(touch);
            Vector3 delta = touchPoint - this._touchStartPosition;
            // Only the horizontal offset counts. For example, a drag 0.3 units to the right sets
            // the angle that touchDistanceToAngleCurve returns for 0.3.
            float xDelta = delta.x;
            
            this.animationPivot.localRotation = this._closeRotation * Quaternion.AngleAxis(this.touchDistanceToAngleCurve.Evaluate( xDelta), Vector3.forward);
        }
    }

    public virtual void OnTouchEnd(STTouch touch)
    {
        // Reads the tracked field, which OnTouch clears only after this call returns.
        if (this._touch.Tapped || this._touch.HorizontallySlided)
        {
            this.Toggle();
        }
    }

    public virtual void Toggle()
    {
        this._isOpen = !this._isOpen;
        // Restarting at 0 means a toggle during an animation jumps to the start of the other
        // curve.
        this._rotationAnimationTime = 0;
        
        this._animationCurve = this._isOpen ? this.openCurve : this.closeCurve;
        this._animationDuration = this._animationCurve.Duration(); 
        
        
        
    }

    protected virtual bool IsInterestedInTouchRay(Ray touchRay)
    {
        return this.touchCollider.Raycast(touchRay, out RaycastHit hit, 100f);
    }

    protected virtual Vector3 TouchToPosition(STTouch touch)
    {
        Ray ray = touch.ToRay();
        // If the ray is parallel to the plane, enter stays 0 and the ray origin is returned.
        this._interactionPlane.Raycast(ray, out  float enter);
        return ray.GetPoint(enter);
    }
}
