/*
 * Simulates the loose cloud of node monsters held inside the big monster: each added node gets a
 * NodePhysics that integrates its own planar velocity and position every tick. Velocity comes from
 * touch pushes, easing toward a minimum speed, separation from close neighbours, a pull back from
 * beyond the soft radius, vacuum circulation, hold-point drag and optional gravity. MoveNode then
 * clamps the node to the hard radius and sets its depth from touches and a per-node wobble. Tick
 * updates nodes only while the renderer reports visible, and it always refreshes the suction and
 * blow timers that set circulation strength. Setup must run before ticking because it caches the
 * intake and outtake positions, and CreateInsideFlow forces one flow direction for about 0.2
 * seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

[Serializable]
public class KitchenBigMonsterPhysics : KitchenBigMonsterSubComponent
{
    /// <summary>
    /// Distance from the monster centre beyond which GetBoidVector starts pulling a node back
    /// inward; it is the x of softHardEdges.
    /// </summary>
    public float softRadius
    {
        get
        {
            return softHardEdges.x;
        }
    }

    /// <summary>
    /// Radius at which MoveNode clamps a node and turns its velocity sideways; it is the y of
    /// softHardEdges.
    /// </summary>
    public float hardRadius
    {
        get
        {
            return softHardEdges.y;
        }
    }

    const float PUCH_SPEED = 4;
    /// <summary>
    /// Used in several roles: the speed velocity eases toward, the outward nudge at the rim, the
    /// ping-pong amplitude and lower bound of depth, and the inward pull under suction.
    /// </summary>
    const float MIN_SPEED = 0.1f;

    /// <summary>
    /// Neighbours closer than this in the plane push each other apart in GetBoidVector.
    /// </summary>
    const float BOID_CARE_DISTANCE = 0.85f;
    /// <summary>
    /// Touches within this distance of a node replace its planar velocity with a push away from
    /// them.
    /// </summary>
    const float TOUCH_CARE_DISTANCE = 1.2f;

    const float BOID_ACCELERATION = 4;

    const float GRAVITY_ACCELERATION = -0.05f;

    const float SUCTION_SPEEDUP_TIME = 2;

    /// <summary>
    /// Circulation strength falls off linearly to zero at this distance from an intake or outtake.
    /// </summary>
    const float CIRCULATION_DISTANCE = 8;
    const float CIRCULATION_FORCE = 0.5f;
    const float SUCTION_FORCE = 0.8f;

    /// <summary>
    /// Seconds circulation lasts after a vacuum stops: timers are reset to this while active, and
    /// GetCirculationSpeed divides by it, so speed falls from 1 to 0 over 5 seconds.
    /// </summary>
    const float CIRCULATION_AFTERTIME = 5;

    [Header("Edges")]
    [MinMaxRange(0f, 5)]
    public Vector2 softHardEdges = new Vector2(2.8f, 3.2f);
    /// <summary>
    /// Depth offsets from the monster's z: x is used at lerp parameter 0 and y at 1 when MoveNode
    /// picks a node's depth.
    /// </summary>
    [MinMaxRange(-2, 2)]
    public Vector2 frontEdges = new Vector2(0.1f, -0.1f);

    [Header("Animation")]
    public AnimationCurve onTouchStartOffset;
    /// <summary>
    /// Maps touch-to-node distance to push strength, which GetTouchVelocity scales by 4.
    /// </summary>
    public AnimationCurve touhcDistanceOffsetCurve;

    [Header("Gravity")]
    public bool useGravity = true;

    [Header("Circulation")]
    public KitchenVacuum SuctionVauum;
    public KitchenVacuum BlowVacuum;
    public Transform SuctionOuttake;
    public Transform BlowIntake;

    /// <summary>
    /// Set by CreateInsideFlow; while true, Tick keeps the matching timer full.
    /// </summary>
    private bool _suctionActiveOverride;
    private bool _blowActiveOverride;
    private float _lastRotationOverrideTime = 0;

    /// <summary>
    /// Read once in Setup, so later movement of those transforms is not seen by the circulation
    /// code.
    /// </summary>
    protected Vector3 _suctionOuttakePosition;
    protected Vector3 _blowIntakePosition;

    /// <summary>
    /// Seconds of circulation left; they hold at CIRCULATION_AFTERTIME while active, then count
    /// down and may go negative.
    /// </summary>
    protected float _suctionTime;
    protected float _blowTime;

    protected List<NodePhysics> _nodesPhsyics = new List<NodePhysics>();

    public bool IsSuctionActive()
    {
        return _suctionTime > 0 || _suctionActiveOverride;
    }

    public bool IsBlowActive()
    {
        return _blowTime > 0 || _blowActiveOverride;
    }

    protected float GetCirculationSpeed()
    {
        // Example: 2.5 s left gives 0.5; negative timers clamp to 0, and the stronger of the two
        // flows wins.
        float blowSpeed = Mathf.Max(0, _blowTime / CIRCULATION_AFTERTIME);
        float suctionSpeed = Mathf.Max(0, _suctionTime / CIRCULATION_AFTERTIME);
        return Mathf.Clamp01(Mathf.Max(blowSpeed, suctionSpeed));
    }

    public override void OnNodeAdd(KitchenNodeMonster node)
    {
        NodePhysics nodePhysics = new NodePhysics(node, monster);
        // Random phase in [0, 0.9] so that nodes sit at different depths and do not wobble in
        // step.
        nodePhysics.nodeLerp = UnityEngine.Random.Range(0f, 0.9f);
        _nodesPhsyics.Add(nodePhysics);

        nodePhysics.Start();
    }


    public override void OnNodeRemove(KitchenNodeMonster node)
    {
        // Only the first matching entry is removed.
        for (int i = 0; i < _nodesPhsyics.Count; i++)
        {
            KitchenBigMonsterPhysics.NodePhysics nodePhysics = _nodesPhsyics[i];

            if (nodePhysics.GetNode() == node)
            {
                _nodesPhsyics.RemoveAt(i);
                break;
            }
        }
    }

    public override void Setup()
    {
        base.Setup();

        // Both transforms are read here, so they need to be assigned before Setup.
        _suctionOuttakePosition = SuctionOuttake.position;
        _blowIntakePosition = BlowIntake.position;
    }

    /// <summary>
    /// true forces suction and false forces blow; the two overrides never stay on together.
    /// </summary>
    public void CreateInsideFlow(bool clockWise)
    {
        if (clockWise)
        {
            _suctionActiveOverride = true;
            _blowActiveOverride = false;
        }
        else
        {
            _suctionActiveOverride = false;
            _blowActiveOverride = true;
        }

        // Starts the 0.2 s window after which Tick clears the override.
        _lastRotationOverrideTime = Time.time;
    }

    public override void Tick()
    {
        // Node motion pauses while hidden, but the circulation timers below keep running.
        if (monster.monsterRenderer.IsVisible())
        {
            for (int i = 0; i < _nodesPhsyics.Count; i++)
            {
                _nodesPhsyics[i].Update();
            }
        }


        if ((SuctionVauum != null && SuctionVauum.IsVacuumOn()) || _suctionActiveOverride)
        {
            _suctionTime = CIRCULATION_AFTERTIME;
        }
        else
        {
            _suctionTime -= Time.deltaTime;
        }

        if ((BlowVacuum != null && BlowVacuum.IsVacuumOn()) || _blowActiveOverride)
        {
            _blowTime = CIRCULATION_AFTERTIME;
        }
        else
        {
            _blowTime -= Time.deltaTime;
        }

        // Overrides last just over 0.2 s unless CreateInsideFlow is called again; float.MaxValue
        // makes the difference negative, so the clear runs once rather than every tick.
        if(Time.time - _lastRotationOverrideTime > 0.2f)
        {
            _blowActiveOverride = false;
            _suctionActiveOverride = false;
            _lastRotationOverrideTime = float.MaxValue;
        }
    }

    public void OnDrawGizmos(Vector3 monsterPos)
    {
    }

    /// <summary>
    /// Per-node state; the planar position is kept apart from the transform, whose z is replaced by
    /// a smoothed depth.
    /// </summary>
    protected class NodePhysics
    {
        public float nodeLerp;

        private KitchenNodeMonster _node;
        private Transform _transform;
        private KitchenBigMonster _monster;
        private KitchenBigMonsterPhysics _physics;

        /// <summary>
        /// Simulated position; the transform gets the same x and y but the smoothed depth as z, so
        /// depth never feeds back into the physics.
        /// </summary>
        private Vector3 _position;
        private Vector3 _velocity;

        private float _nodeDepth;

        public NodePhysics(KitchenNodeMonster kitchenNode, KitchenBigMonster bigMonster)
        {
            _node = kitchenNode;
            _transform = _node.transform;
            _monster = bigMonster;
            // Read from the monster at construction, so the monster's physics reference must be
            // set before nodes are added.
            _physics = _monster.physics;
            _position = _transform.position;
        }

        public KitchenNodeMonster GetNode()
        {
            return _node;
        }

        public void Start()
        {

        }

        public void Update()
        {
            // Velocity is computed first, then the node moves with it in the same frame.
            CaclulateAndSetVelocity();

            MoveNode();
        }

        void MoveNode()
        {
            Vector3 monsterPos = _monster.transform.position;

            Vector3 newPosition = _position + _velocity * Time.deltaTime;

            // The Vector2 conversion drops z, so the radius test is in the plane only.
            if (Vector2.Distance(newPosition, monsterPos) >= _physics.hardRadius)
            {
                // Outside the hard radius the node is put back on the circle and its velocity is
                // replaced by the perpendicular of the radius direction, scaled by speed and the
                // RightLeft ratio, so it slides along the rim.
                Vector2 dirRadius = (newPosition - monsterPos).normalized;
                newPosition = monsterPos + ((Vector3)dirRadius) * _physics.hardRadius;

                float rightLeftRatio = Vector2Extensions.RightLeft(dirRadius, _velocity);
                var newPerpendicular = dirRadius.GetPerpendicular() * (rightLeftRatio * _velocity.magnitude);
                _velocity = newPerpendicular;

                // The body also gets a small outward force and a floor direction pointing toward
                // the centre.
                _node.body.ApplyForce(dirRadius * MIN_SPEED);
                _node.body.SetFloorDirection(dirRadius * -0.3f);
            }
            else
            {
                _node.body.SetFloorDirection(Vector3.down * -0.1f);
            }

            // PingPong runs between 0 and 0.1, so the parameter lies in [0, 1] and the result in
            // [0.1, 1]; with nodeLerp 0.5 and ping-pong 0.05, t = 0.55 gives 0.595.
            float depthLerp = Mathf.Lerp(MIN_SPEED, 1f, nodeLerp + Mathf.PingPong(Time.time * 0.05f + nodeLerp, MIN_SPEED));
            // 0 at 2.5 units or more from the averaged touch and -1 right on it; at 1.25 units it
            // is -0.5.
            float touchDepth = Mathf.Lerp(0, -1, (1f - Vector2.Distance(_monster.touchController.averagedTouchPosition, newPosition) / 2.5f));

            // LerpUnclamped lets a close, fully pressed touch drive the parameter below 0, so the
            // node goes past frontEdges.x.
            float newDepth = Mathf.LerpUnclamped(monsterPos.z + _physics.frontEdges.x,
                                monsterPos.z + _physics.frontEdges.y,
                                touchDepth * _monster.touchController.pressedWeight + depthLerp);

            // Eases toward the target depth at a rate of 10 per second.
            _nodeDepth = Mathf.Lerp(_nodeDepth, newDepth, Time.deltaTime * 10f);

            // The stored position keeps the planar value; only the transform takes the depth.
            _position = newPosition;
            newPosition.z = _nodeDepth;
            _transform.position = newPosition;
        }

        private void CaclulateAndSetVelocity()
        {
            Vector2 touchVelocity;
            // A touch push replaces the planar velocity instead of adding to it.
            if (GetTouchVelocity(out touchVelocity))
            {
                _velocity.x = touchVelocity.x;
                _velocity.y = touchVelocity.y;
                _velocity.z = 0;
            }

            float speed = _velocity.magnitude;
            // Eases speed toward MIN_SPEED at 4 per second while keeping direction; speed 2 at dt
            // 0.02 gives Lerp(2, 0.1, 0.08) = 1.848, a multiplier of 0.924. Zero speed skips the
            // division.
            float multiplier = speed == 0 ? 0 : Mathf.Lerp(_velocity.magnitude, MIN_SPEED, Time.deltaTime * 4f) / speed;

            _velocity.x = _velocity.x * multiplier;
            _velocity.y = _velocity.y * multiplier;

            Vector2 boidVector = GetBoidVector();
            float boidDeltaTime = BOID_ACCELERATION * Time.deltaTime;
            _velocity.x += boidDeltaTime * boidVector.x;
            _velocity.y += boidDeltaTime * boidVector.y;

            Vector2 suctionVector;

            // Circulation and hold-point terms are added as they are, not scaled by deltaTime.
            if (GetSuctionVelocity(out suctionVector))
            {
                _velocity.x += suctionVector.x;
                _velocity.y += suctionVector.y;
            }

            //hold points movement
            Vector2 holdPointMovement = GetHoldPointsMovement();
            _velocity.x += holdPointMovement.x;
            _velocity.y += holdPointMovement.y;

            if (_monster.physics.useGravity)
                _velocity.y += GRAVITY_ACCELERATION * Time.deltaTime;
        }

        private bool GetTouchVelocity(out Vector2 touchVelocity)
        {
            touchVelocity = Vector2.zero;
            Vector3 pos = _position;
            bool isAppied = false;

            for (int i = 0; i < _monster.touchController.touches.Count; i++)
            {
                var touch = _monster.touchController.touches[i];

                // touchPositions is indexed in step with touches; the touch controller fills both.
                Vector2 dirToNode = pos - _monster.touchController.touchPositions[i];
                float distance = dirToNode.magnitude;

                if (distance < TOUCH_CARE_DISTANCE)
                {
                    Vector2 dirNormalized = dirToNode.normalized;
                    // Strength is 4 times the curve at this distance; pushes from several touches
                    // add up.
                    float boidMagnitudeDelta = 4 * _physics.touhcDistanceOffsetCurve.Evaluate(distance);
                    Vector2 boid = dirNormalized * boidMagnitudeDelta;

                    touchVelocity += boid;
                    isAppied = true;
                }
            }

            return isAppied;
        }

        private Vector2 GetBoidVector()
        {
            Vector2 vector = Vector2.zero;
            float itemsCount = 0;

            float currDistance = Vector2.Distance(_monster.transform.position, _position);

            if (currDistance > _physics.softRadius)
            {
                // This points from the centre to the node; the final negation turns it into an
                // inward pull.
                Vector2 dirToMonster = (_position - _monster.transform.position).normalized;

                // The ratio is 0 at the soft radius and 1 at the hard radius, so the weight runs
                // from 1 to 2; Lerp clamps beyond.
                var curveMultilpier = Mathf.Lerp(1, 2, GetDistanceRatioInsideSoftShell());
                vector += dirToMonster * curveMultilpier;

                itemsCount++;
            }

            // Every node checks every other node each frame.
            for (int i = 0; i < _physics._nodesPhsyics.Count; i++)
            {
                NodePhysics searchedPhysics = _physics._nodesPhsyics[i];

                //self skip
                if (searchedPhysics == this)
                    continue;


                float distance = Vector2.Distance(searchedPhysics._position, _position);

                // Coincident nodes have no direction to push along, so they are skipped.
                if (distance < Vector3.kEpsilon)
                    continue;

                if (distance < BOID_CARE_DISTANCE)
                {
                    var dir = (searchedPhysics._position - _position).normalized;

                    // The weight rises sharply as neighbours get closer: near distance 0 it tends
                    // toward 1/log(1), which is infinite, and at the care distance it is 1/ln2 ≈ 1.44.
                    var magnitude = 1 / Mathf.Log((distance / BOID_CARE_DISTANCE) + 1);

                    vector += (Vector2)dir * magnitude;
                    itemsCount++;
                }
            }

            // Negating the sum turns pulls toward neighbours into pushes away from them; dividing
            // by at least 1 averages without dividing by zero when nothing is near.
            vector = (vector * -1) / (Mathf.Max(itemsCount, 1));

            return vector;
        }

        private Vector2 GetHoldPointsMovement()
        {
            Vector2 holdPointMovement = Vector2.zero;

            foreach (var at in _monster.holdPoints.GetHoldPoints())
            {
                float distance = Vector2.Distance(_position, at.position);

                // 1 within 5 units, 0 beyond 6, linear between; at 5.5 units it is 0.5.
                var multiplier = Mathf.Clamp01(1 - (distance - 5));
                Vector2 movementOffset = at.DeltaOffset() * -multiplier;

                holdPointMovement += movementOffset;
            }

            return holdPointMovement;
        }

        bool GetSuctionVelocity(out Vector2 circulationVector)
        {
            circulationVector = Vector2.zero;
            bool isActive = false;

            if (!_physics.IsBlowActive() && !_physics.IsSuctionActive())
                return false;


            Vector3 monsterPosition = _monster.transform.position;
            // Planar offset from the monster centre to the node.
            Vector2 dirInFromCenter = _position - monsterPosition;

            if (_physics.IsSuctionActive())
            {
                Vector2 dirToSuctionOuttake = _physics._suctionOuttakePosition - monsterPosition;

                Vector2 dirInPerpendicular = dirInFromCenter.GetPerpendicular().normalized;
                float angle = Vector2.Angle(dirInFromCenter, dirToSuctionOuttake);

                // cos(angle/2) is 1 for a node in the outtake's direction, about 0.71 at 90° and 0
                // at 180°; times the distance falloff plus 0.2, clamped. At angle 0 and distance 4
                // this gives 0.7.
                var curvedDist = Mathf.Clamp01(0.2f +
                                    (Mathf.Abs(Mathf.Cos(Mathf.Deg2Rad * angle / 2.0f)) *
                                    Mathf.Clamp01((1 - Vector2.Distance(_position, _physics._suctionOuttakePosition) / CIRCULATION_DISTANCE))
                                    ));

                // Sideways flow of strength 0.5 × curvedDist minus an inward pull of 0.1, all
                // scaled by the circulation speed.
                circulationVector += _physics.GetCirculationSpeed() * ((dirInPerpendicular * (CIRCULATION_FORCE * curvedDist)) - (MIN_SPEED * dirInFromCenter.normalized));

                isActive = true;
            }

            if (_physics.IsBlowActive())
            {
                Vector2 dirBlowIntakeToMonsterCenter = (_physics._blowIntakePosition - monsterPosition).normalized;
                // Despite its name this vector points from the node to the intake.
                Vector2 dirBlowIntakeToNode = (_physics._blowIntakePosition - _position).normalized;

                // The RightLeft sign picks which sideways direction the node takes, depending on
                // which side of the centre-to-intake line it lies.
                Vector2 dirInPerpendicular = dirInFromCenter.GetPerpendicular().normalized * - Vector2Extensions.RightLeft(dirBlowIntakeToMonsterCenter, dirBlowIntakeToNode);

                float angle = Vector2.Angle(dirBlowIntakeToNode, dirBlowIntakeToMonsterCenter);
                // 1 at the intake and 0 at CIRCULATION_DISTANCE; it is squared before use.
                float ratio = 1 - Vector2.Distance(_position, _physics._blowIntakePosition) / CIRCULATION_DISTANCE;
                float curvedDist = Mathf.Clamp01(Mathf.Abs(Mathf.Cos(Mathf.Deg2Rad * angle / 2.0f)));

                // Nodes lying within 15° of the line from the centre to the intake are drawn
                // straight toward it; all others circulate sideways.
                if(angle < 15)
                {
                    circulationVector += dirBlowIntakeToNode * (_physics.GetCirculationSpeed() * SUCTION_FORCE * curvedDist * Mathf.Pow(ratio, 2));
                }
                else
                {
                    circulationVector += dirInPerpendicular * (_physics.GetCirculationSpeed() * Mathf.Pow(ratio, 2));
                }
                
                isActive = true;
            }

            return isActive;
        }

        /// <summary>
        /// 0 at the soft radius and 1 at the hard radius; it is left unclamped here.
        /// </summary>
        private float GetDistanceRatioInsideSoftShell()
        {
            return (Vector2.Distance(_position, _monster.transform.position) - _physics.softRadius) /
                (_physics.monster.physics.hardRadius - _physics.softRadius);
        }
    }
}
