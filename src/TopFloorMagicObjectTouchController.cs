/*
 * Collects touches on the magic object and passes each one's lifecycle to it every frame. The
 * OnTouch delegate is registered in Setup one priority step below GUI. It adopts unused fresh
 * presses only while the object is active and can receive touches, then sends every held touch to
 * OnTouchStart, OnTouchUpdate or OnTouchEnd according to its state. It also projects the held
 * touches onto a plane whose normal is world forward, through the object's position at Setup, and
 * averages the hits into averagedTouchPosition.
 */
using UnityEngine;
using System.Collections.Generic;

public class TopFloorMagicObjectTouchController : TopFloorMagicObjectSubComponent<TopFloorMagicObject>
{
    // Public
    public List<STTouch> touches;
    public Vector3[] touchPositions;
    public Vector3 averagedTouchPosition { get; private set; }

    // Private
    Plane _interactionPlane;

    public override void Setup()
    {
        touches = new List<STTouch>();
        touchPositions = new Vector3[20];

        SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.GUI - 1);
        _interactionPlane = new Plane(Vector3.forward, trans.position);
    }

    void OnTouch(List<STTouch> touches)
    {
        // Register new touches!
        if (magicObject.IsActive() && magicObject.CanReceiveTouches())
        {
            for (int i = 0; i < touches.Count; i++)
            {
                STTouch touch = touches[i];
                
                if (touch.State == STTouchState.Press && !touch.Used)
                {
                    this.touches.Add(touch);
                }
            }
        }

        // Walks backwards so RemoveAt does not skip the next entry; touches adopted above get
        // OnTouchStart in this same call.
        for (int i = this.touches.Count - 1; i >= 0; i--)
        {
            STTouch touch = this.touches[i];

            if (touch.State == STTouchState.Press)
            {
                magicObject.OnTouchStart(touch);
            }
            else if (touch.State == STTouchState.Hold)
            {
                magicObject.OnTouchUpdate(touch);
            }
            else
            {
                this.touches.RemoveAt(i);
                magicObject.OnTouchEnd(touch);
            }
        }

        averagedTouchPosition = Vector3.zero;

        // This loops over the held-touch field, not the delegate's parameter (all touches this
        // frame), which shadows it.
        for (int i = 0; i < this.touches.Count; i++)
        {
            Ray touchRay = this.touches[i].ToRay();
            float distanceToPlane;
            _interactionPlane.Raycast(touchRay, out distanceToPlane);
            touchPositions[i] = touchRay.GetPoint(distanceToPlane);

            averagedTouchPosition += touchPositions[i];
        }

        // Turns the sum into a mean, e.g. hits at (0,0,0) and (2,0,0) give (1,0,0); with no
        // touches the result stays zero.
        if (this.touches.Count > 0)
        {
            averagedTouchPosition /= (float)this.touches.Count;
        }
    }

    public bool HasTouches()
    {
        return touches.Count != 0;
    }
}
