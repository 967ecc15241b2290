/*
 * Tracks grab points on the big monster. Each hold point pairs a transform with a TargetJoint2D
 * that, while a touch owns it, pulls the point toward the touch at the point's original depth.
 * OnTouchStart gives a new touch to the nearest free point, and OnTouchEnd frees the points that
 * touch held. Tick refreshes each point's cached position and per-frame movement, which
 * GetLatestUsedHoldPoint and the averaging methods read. Init must run first because it builds the
 * hold point array.
 */
using System;
using UnityEngine;

[Serializable]
public class KithchenBigMonsterHoldPoints : KitchenBigMonsterSubComponent
{
    public class HoldPoint
    {
        public Transform     transform;
        public Vector3       origPosition;
        public Vector3       position; // cached position for LateUpdate
        public TargetJoint2D targetJoint2D;
        public STTouch       touch;
        public float         lastAcivationTime;

        private Vector3 _prevOffset;
        private Vector3 _deltaOffset;
        private float   _deltaDistance;

        public HoldPoint(Transform transform)
        {
            this.transform = transform;
            this.targetJoint2D = transform.gameObject.GetComponent<TargetJoint2D>();
            // Recorded once. Every offset is measured from this starting world position.
            this.origPosition = this.transform.position;
            this._prevOffset = this._deltaOffset = Vector3.zero;
        }

        public bool IsActive()
        {
            return this.touch != null;
        }

        public void Activate(STTouch touch)
        {
            this.touch = touch;
            this.targetJoint2D.enabled = true;
            // Read by GetLatestUsedHoldPoint to prefer the most recently grabbed point.
            this.lastAcivationTime = Time.time;

        }

        public void DeActivate()
        {
            this.touch = null;
            this.targetJoint2D.enabled = false;
        }

        public Vector3 CurentOffset()
        {
            return transform.position - origPosition;
        }

        public Vector3 DeltaOffset()
        {
            return _deltaOffset;
        }

        public float DeltaDistance()
        {
            return _deltaDistance;
        }

        public void Update()
        {
            // cache positions for LateUpdates
            Vector3 currentOffset   = this.CurentOffset();
            this.position = transform.position;
            // Previous minus current, so the delta points against the motion. For example, moving
            // from offset (0,0) to (0.2,0) gives (-0.2,0) and a distance of 0.2.
            this._deltaOffset = _prevOffset - currentOffset;
            this._deltaDistance = _deltaOffset.magnitude;
            this._prevOffset = currentOffset;
        }

        public void FixedUpdate()
        {
            if (this.touch != null) {
                // The joint is retargeted every physics step to the touch's position at the
                // point's original z, so the point is dragged within its own depth.
                targetJoint2D.target = touch.ScreenPositionAtZ(origPosition.z);
            }
        }
        
    }
    
    public Transform[] holdPointsTransforms;

    private HoldPoint[] _holdPoints;
    
    public KithchenBigMonsterHoldPoints()
    {

    }

    public HoldPoint[] GetHoldPoints()
    {
        return this._holdPoints;
    }

    public HoldPoint GetLatestUsedHoldPoint()
    {
        HoldPoint lastHoldPoint = null;
        for (int i = 0; i < this._holdPoints.Length; i++)
        {
            HoldPoint holdPoint = this._holdPoints[i];
            if (holdPoint.IsActive())
            {
                // A point replaces the current pick if there is none yet, if it was activated
                // later, or if it moved more than 0.1 this frame and more than the pick did. This
                // lets a moving point override a newer but still one. When these tests disagree,
                // the result depends on array order.
                if (lastHoldPoint == null || holdPoint.lastAcivationTime > lastHoldPoint.lastAcivationTime || (holdPoint.DeltaDistance() > 0.1f && holdPoint.DeltaDistance() > lastHoldPoint.DeltaDistance()))
                {
                    lastHoldPoint = holdPoint;
                }
            }
        }
        return lastHoldPoint;
    }
    
    public Transform GetLatestUsedHoldPointTransform()
    {
        HoldPoint holdPoint = this.GetLatestUsedHoldPoint();
        return holdPoint != null ? holdPoint.transform : null;
    }
    
    public Vector3 DeltaOffset()
    {
        Vector3 result = Vector3.zero;
        for (int i = 0; i < this._holdPoints.Length; i++)
        {
            // Dividing each term by the count yields the mean. With no hold points the loop never
            // runs and the result stays zero.
            result += (_holdPoints[i].DeltaOffset()/this._holdPoints.Length);
        }
        return result;
    }
    
    public Vector3 CurrentOffset()
    {
        Vector3 result = Vector3.zero;
        for (int i = 0; i < this._holdPoints.Length; i++)
        {
            result += (_holdPoints[i].CurentOffset()/this._holdPoints.Length);
        }
        return result;
    }

    public Vector3 GetMiddlePoint()
    {
        // The monster's position shifted by the mean displacement of all hold points.
        return this.monster.transform.position + this.CurrentOffset();
    }

    public override void Init()
    {
        base.Init();
        
        this._holdPoints = new HoldPoint[this.holdPointsTransforms.Length];
        
        for (int i = 0; i < this.holdPointsTransforms.Length; i++)
        {
            this._holdPoints[i] = new HoldPoint(this.holdPointsTransforms[i]);
        }
        
    }
    
    public override void Setup ()
    {
        base.Setup();
    }

    public override void Tick()
    {
        base.Tick();
        for (int i = 0; i < this._holdPoints.Length; i++)
        {
            this._holdPoints[i].Update();
        }
    }
    
    public override void FixedTick()
    {
        for (int i = 0; i < this._holdPoints.Length; i++)
        {
            this._holdPoints[i].FixedUpdate();
        }
    }

    public override void OnTouchStart(STTouch touch)
    {
        // Only free points are candidates, so a second touch near a held point takes the next
        // nearest. If every point is held, the touch is ignored.
        HoldPoint holdPoint = this.GetClosestHoldPointToTouch(touch);
        if (holdPoint != null)
        {
            holdPoint.Activate(touch);
        }
    }
    
    public override void OnTouchEnd(STTouch touch)
    {
        for (int i = 0; i < this._holdPoints.Length; i++)
        {
            HoldPoint holdPoint = this._holdPoints[i];
            // Frees every point held by this touch and leaves the others active.
            if (holdPoint.touch != null && holdPoint.touch == touch)
            {
                holdPoint.DeActivate();
            }
        }
    }

    public HoldPoint GetClosestHoldPointToTouch(STTouch touch)
    {
        HoldPoint closestHoldPoint = null;
        float closestDist = float.MaxValue;
        Ray ray = touch.ToRay();
        // The touch is projected onto a forward-facing plane through this object and compared with
        // positions cached by the last Tick, using squared distance.
        Plane interactionPlane = new Plane(Vector3.forward, this.trans.position);
        interactionPlane.Raycast(ray, out  float enter);
        Vector3 intersectionPoint = ray.GetPoint(enter);
        for (int i = 0; i < this._holdPoints.Length; i++)
        {
            HoldPoint holdPoint = this._holdPoints[i];
            if (holdPoint.touch == null)
            {
                float dist = (holdPoint.position - intersectionPoint).sqrMagnitude;
                if(dist < closestDist)
                {
                    closestDist = dist;
                    closestHoldPoint = holdPoint;
                }
            }
        }
        return closestHoldPoint;
    }

    public void OnDrawGizmos()
    {
    }
}
