/*
 * Lets a single touch push a set of hanging physics objects. A press whose ray hits the touch-area
 * collider claims the touch and enables a sphere collider, which FixedTick moves to the touch's
 * hit point and which grows while held. Dragging too far hands the touch to character movement
 * instead. Init starts the sphere disabled with zero radius, and Setup registers the touch handler
 * and gives each object this group for its impact sound.
 */
using System.Collections.Generic;
using UnityEngine;

public class HangingPhysObjectsGroup : MasterBehaviour
{
    public HangingPhysObj[] physObjects;
    public Collider touchAreaCollider;
    public Transform touchMover;
    public SphereCollider touchMoveCollider;
    public SAEffect impactSound;

    private STTouch _touch;
    private Rigidbody _touchMoveRigidbody;
    private Vector3 _touchWorldPos;
    private float _touchTime;


    public override void Init()
    {
        if (!Application.isPlaying) return;

        _touchMoveRigidbody = touchMoveCollider.GetComponent<Rigidbody>();
        touchMoveCollider.radius = 0;
        touchMoveCollider.enabled = false;
    }

    public override void Setup()
    {
        SimplyTouch.Instance.AddTouchDelegate(OnTouch, STTouchPriority.CORRIDOR_OBJECT);

        for (int i = 0; i < physObjects.Length; i++)
        {
            physObjects[i].SetRefs(this);
        }
    }

    public override void FixedTick()
    {
        if (touchMoveCollider.enabled)
        {
            touchMover.position = _touchWorldPos;
        }

        for (int i = 0; i < physObjects.Length; i++)
        {
            HangingPhysObj hangingPhysObj = physObjects[i];
            // A small downward push each physics step, scaled by the fixed step length.
            hangingPhysObj.hangObjRigidbody.AddForce(Vector3.down * Time.fixedDeltaTime, ForceMode.Force);
        }
    }

    private void OnTouch(List<STTouch> touches)
    {
        // With no claimed touch, an unused press that hits the area is claimed. Once claimed, only
        // that touch is followed until its release.
        if (_touch == null)
        {
            for (int i = 0; i < touches.Count; i++)
            {
                STTouch touch = touches[i];
                if (!touch.Used)
                {
                    if (touch.State == STTouchState.Press)
                    {
                        if (IsInterestedInTouch(touch))
                        {
                            OnTouchStart(touch);
                        }
                    }
                }
            }
        }
        else
        {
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

    private void OnTouchStart(STTouch touch)
    {
        touch.Used = true;
        _touch = touch;
        touchMoveCollider.enabled = true;

        // If the ray misses, the sphere stays at the previous hit point.
        if (touchAreaCollider.Raycast(touch.ToRay(), out RaycastHit hit, 100))
        {
            _touchWorldPos = hit.point;
            AudioManager.PlayEffect(AudioHub.kitchenCorridor.cuttleryEffect, 0, -1, -1);
        }

        touchMover.position = _touchWorldPos;
        _touchMoveRigidbody.MovePosition(_touchWorldPos);
        _touchTime = 0;
    }

    private void OnTouchUpdate(STTouch touch)
    {
        if (touch != _touch)
        {
            return;
        }

        _touchTime += Time.deltaTime;
        Vector2 currPos = new Vector2(_touch.Position.x / Screen.width, _touch.Position.y / Screen.height);
        Vector2 startPos = new Vector2(_touch.StartPosition.x / Screen.width, _touch.StartPosition.y / Screen.height);

        // The drag threshold, in fractions of screen width and height, ramps from 0 to 0.25 over
        // the first 0.25 seconds. At 0.1 seconds it is 0.1, so an early sweep is soon handed to
        // character movement and released.
        if (Vector2.Distance(currPos, startPos) > 0.25f * Mathf.Clamp01(_touchTime * 4))
        {
            Game.Instance.character.movement.StartTouchFromElsewhere(touch);
            OnTouchEnd(_touch);
        }

        // The sphere radius grows by 0.5 per second up to 0.13, so it reaches full size about 0.26
        // seconds after the press.
        if (touchMoveCollider.radius < 0.13f)
        {
            touchMoveCollider.radius += Time.deltaTime * 0.5f;
        }
        else
        {
            touchMoveCollider.radius = 0.13f;
        }

        if (touchAreaCollider.Raycast(touch.ToRay(), out RaycastHit hit, 100))
        {
            _touchWorldPos = hit.point;
        }
    }

    private void OnTouchEnd(STTouch touch)
    {
        // Zero radius and a disabled collider keep the sphere from pushing the objects until the
        // next claim.
        _touch = null;
        touchMoveCollider.radius = 0;
        touchMoveCollider.enabled = false;
    }

    private bool IsInterestedInTouch(STTouch touch)
    {
        return touchAreaCollider.Raycast(touch.ToRay(), out _, 100);
    }
}
