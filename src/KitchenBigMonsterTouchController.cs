/*
 * Collects touches that press on the big monster while it is visible and passes their start, hold
 * and end to the monster. Active touches are projected onto a forward-facing plane through the
 * monster and averaged into one touch point. Tick feeds that point to the renderer's deform and
 * eases pressedWeight toward 1 while touched and toward 0 otherwise. An ended touch that no
 * subcomponent marked used at press can send the camera back when it was a vertical slide or a
 * fast upward swipe.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class KitchenBigMonsterTouchController : KitchenBigMonsterSubComponent
{
    public Vector3 averagedTouchPosition { get; private set; }

    public float pressedWeight { get; private set; }

    public List<STTouch> touches;
    /// <summary>
    /// Up to 20 positions, indexed in step with touches; touches past 20 are left out of the
    /// average.
    /// </summary>
    public Vector3[] touchPositions;

    private Plane _interactionPlane;

    /// <summary>
    /// One flag for all touches, set by the most recent press handled.
    /// </summary>
    private bool _subComponentTookTouch;

    public override void Setup()
    {
        touches = new List<STTouch>();
        touchPositions = new Vector3[20];

        SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.GUI - 1);
        // Plane facing forward through the monster's position at setup.
        _interactionPlane = new Plane(Vector3.forward, trans.position);
    }

    public override void Tick()
    {
        bool hasTouches = HasTouches();

        if(hasTouches)
            monster.monsterRenderer.SetDeformPosition(averagedTouchPosition);

        // Eases at a rate of 10 per second.
        pressedWeight = Mathf.Lerp(pressedWeight, hasTouches ? 1 : 0, Time.deltaTime * 10);
    }

    void OnTouch(List<STTouch> touches)
    {
        if (monster.isVisible)
        {
            for (int i = 0; i < touches.Count; i++)
            {
                STTouch touch = touches[i];

                // Only new, unused presses are adopted, and only while visible; touches already
                // held keep being processed either way.
                if (touch.State == STTouchState.Press && !touch.Used)
                {
                    this.touches.Add(touch);
                }
            }
        }

        // Walks backward so RemoveAt does not skip entries.
        for (int i = this.touches.Count - 1; i >= 0; i--)
        {
            STTouch touch = this.touches[i];

            if (touch.State == STTouchState.Press)
            {
                monster.OnTouchStart(touch);
                // Read after the monster handles the start, so a subcomponent marking the touch
                // used stops the camera pass.
                _subComponentTookTouch = touch.Used;
                continue;
            }

            if (touch.State == STTouchState.Hold)
            {
                monster.OnTouchUpdate(touch);
                continue;
            }

            // Any state other than press or hold ends the touch.
            this.touches.RemoveAt(i);
            if (!_subComponentTookTouch)
            {
                PassTouchToCamera(touch);
            }
            monster.OnTouchEnd(touch);
        }

        averagedTouchPosition = Vector3.zero;
        for (int i = 0; i < this.touches.Count && i < touchPositions.Length; i++)
        {
            Ray ray = this.touches[i].ToRay();

            float distance;
            _interactionPlane.Raycast(ray, out distance);
            touchPositions[i] = ray.GetPoint(distance);

            averagedTouchPosition += touchPositions[i];
        }

        if (this.touches.Count != 0)
            averagedTouchPosition /= Mathf.Min(this.touches.Count, touchPositions.Length);
    }

    void PassTouchToCamera(STTouch touch)
    {
        float DPIFactor = STTouch.DPIFactor();

        // Per-second velocity from the last frame's movement, scaled by the DPI factor.
        float velY = (touch.Position.y - touch.PrevPosition.y) * DPIFactor / Time.deltaTime;
        float velX = (touch.Position.x - touch.PrevPosition.x) * DPIFactor / Time.deltaTime;

        bool IsFastUpwardSwipe()
        {
            // Upward speed above 300 with horizontal speed under twice the vertical.
            return velY > 300 && velX < velY * 2;
        }

        // && binds before ||, so either a purely vertical slide or a fast upward swipe triggers
        // the camera.
        if (touch.VerticallySlided && !touch.HorizontallySlided || IsFastUpwardSwipe())
        {
            RootBehaviour<Game>.Instance.kitchenRoom.cameraController.Previous();
        }
    }

    public bool HasTouches()
    {
        return touches.Count != 0;
    }
}
