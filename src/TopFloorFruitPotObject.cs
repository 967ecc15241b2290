/*
 * Base for fruit pot objects that can be dragged. It caches its starting local transform for
 * Reset, creates a shadow while active, and follows a touch. The object manager decides which
 * object gets a touch through IsInterestedInTouch and ReceiveTouch, then calls OnTouch every frame
 * so the holder moves toward the touch or lets it go on release.
 */
using System.Collections.Generic;
using UnityEngine;

public class TopFloorFruitPotObject : MasterBehaviour
{
    protected TopFloorFruitPotObjectManager _objectManager;

    protected STTouch _touch;

    protected ShadowManager.Shadow _shadow;

    protected Vector3 _originalPosition;
    protected Quaternion _originalRotation;
    protected Vector3 _originalScale;

    [Header("Shadow configuration")]
    public Vector3 shadowSize = new Vector3(1, 1, 1);

    public Collider touchCollider;

    protected override void _Setup()
    {
        TopFloor topFloor = Game.Instance.topFloor;
        _objectManager = topFloor.fruitPotObjectManager;

        _originalScale = trans.localScale;
        _originalPosition = trans.localPosition;
        _originalRotation = trans.localRotation;

        base._Setup();
    }

    public override void _Tick()
    {
        base._Tick();

        // A shadow is requested only when shadowSize is nonzero and the object is active. If the
        // shadow now targets another object, it is dropped and a new one is requested on the next
        // tick.
        if (shadowSize.sqrMagnitude > 0 && gameObject.activeSelf)
        {
            if (_shadow == null)
            {
                _shadow = ShadowManager.DoShadowFor(gameObject, shadowSize);
                if (_shadow != null)
                {
                    _shadow.ResetScale();
                }
            }
            else if (_shadow.target != gameObject)
            {
                _shadow = null;
            }
        }
    }

    public virtual bool HasTouch()
    {
        return _touch != null;
    }

    protected virtual void OnTouchStart(STTouch touch)
    {

    }

    protected virtual void OnTouchUpdate(STTouch touch)
    {
        Vector3 currentPos = trans.position;
        Vector3 targetPos = _objectManager.TouchToPosition(touch);

        // Moves 10 times deltaTime of the way toward the target each frame, about 0.17 at 60
        // frames per second, and the manager then clamps the result to the room.
        Vector3 newPos = Vector3.Lerp(currentPos, targetPos, Time.deltaTime * 10f);

        trans.position = _objectManager.ClampPosition(newPos);
    }

    protected virtual void OnTouchEnd(STTouch touch)
    {

    }

    public virtual void ReceiveTouch(STTouch touch)
    {
        this._touch = touch;
        OnTouchStart(touch);
    }

    public virtual void ReleaseTouch()
    {
        OnTouchEnd(this._touch);
        _touch = null;
    }

    /// <summary>
    /// Restores the local transform captured in _Setup and drops the touch without calling
    /// OnTouchEnd.
    /// </summary>
    public virtual void Reset()
    {
        this.trans = transform;

        this.trans.localScale = _originalScale;
        this.trans.localPosition = _originalPosition;
        this.trans.localRotation = _originalRotation;

        _touch = null;
    }

    public virtual void OnTouch(List<STTouch> touches)
    {
        if (_touch != null)
        {
            if (_touch.State == STTouchState.Release)
            {
                OnTouchEnd(this._touch);
                _touch = null;
            }
            else
            {
                OnTouchUpdate(this._touch);
            }
        }
    }

    /// <summary>
    /// Only objects with no touch can be picked. The distance runs from the touch point, projected
    /// at the object's depth, to the nearest point of the collider's bounding box; it is 0 inside
    /// the box and must be under 1 unit.
    /// </summary>
    public virtual bool IsInterestedInTouch(STTouch touch, out float distanceToCollider)
    {
        distanceToCollider = float.MaxValue;
        if (_touch == null && trans != null)
        {
            Vector3 pos = trans.position;
            Vector3 wpos = touch.ScreenPositionAtZ(pos.z);

            Vector3 cp = touchCollider.bounds.ClosestPoint(wpos);

            distanceToCollider = Vector3.Distance(wpos, cp);

            return distanceToCollider < 1;
        }

        return false;
    }
}
