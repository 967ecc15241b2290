/*
 * Moves the tea machine across the table toward a target set by SetTarget, using a damped spring
 * on its velocity once StartWalking has enabled it. Its position stays within 3 units of where
 * Setup found it, and OnResetMagicObject turns walking off again.
 */
using System;
using UnityEngine;

[Serializable]
public class TopFloorTeaMachineLocomotion : TopFloorMagicObjectSubComponent<TopFloorTeaMachine>
{
    private Vector3 _target;
    public float toTargetFactor = 200;
    public float speedDamp = 10;
    public float maxSpeed = 50;

    [NonSerialized] public Vector3 velocity;
    [NonSerialized] public float speed;

    private Vector3 _originalPosition;
    private bool _canWalk;
    private float _stopWalkingTimer;

    public override void Setup()
    {
        _originalPosition = magicObject.transform.position;
        _target = _originalPosition;
    }

    public override void Tick()
    {
        if (_canWalk)
        {
            var currentPosition = magicObject.transform.position;
            var toTarget = _target - currentPosition;
            if (toTarget.sqrMagnitude != 0)
            {
                // A pause from StopWalkingFor counts down only while walking is enabled and the
                // target has not been reached.
                if (_stopWalkingTimer > 0)
                {
                    _stopWalkingTimer -= Time.deltaTime;
                    return;
                }

                // Limits each integration step to 1/15 of a second.
                var tickTime = Mathf.Min(0.06666667f, Time.deltaTime);
                // Example: a 0.02 second tick with speedDamp 10 keeps 80 percent of the velocity
                // before the pull toward the target is added.
                velocity -= velocity * Mathf.Min(1, tickTime * speedDamp);
                velocity += toTarget * (toTargetFactor * tickTime);
                velocity.y = 0;

                velocity = Vector3.ClampMagnitude(velocity, maxSpeed);
                speed = velocity.magnitude;

                currentPosition += velocity * tickTime;
                currentPosition = Vector3.ClampMagnitude(currentPosition - _originalPosition, 3) + _originalPosition;
                magicObject.transform.position = currentPosition;

                if (velocity.sqrMagnitude > 0.01f)
                {
                    // Turns to face the motion only above a speed of 0.1.
                    magicObject.transform.forward = Vector3.Slerp(magicObject.transform.forward, velocity, tickTime* 10);
                }
            }
        }

    }

    public override void OnResetMagicObject()
    {
        base.OnResetMagicObject();
        _canWalk = false;
    }


    public void StartWalking()
    {
        _canWalk = true;
    }

    public bool CanWalk()
    {
        return _canWalk;
    }

    public void SetTarget(Vector3 pos)
    {
        _target = pos;
    }

    public void StopWalkingFor(float time)
    {
        _stopWalkingTimer = time;
    }
}
