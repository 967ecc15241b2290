/*
 * Turns collisions into impact sounds using the group's effect, which SetRefs must supply first.
 * Volume is half of relative speed times 0.1 clamped to 1, so a speed of 4 gives 0.2.
 */
using UnityEngine;

public class HangingPhysObj : MasterBehaviour
{
    public HingeJoint topConnectorHingeJoint;
    public Rigidbody hangObjRigidbody;
    private HangingPhysObjectsGroup _physGroup;

    public void SetRefs(HangingPhysObjectsGroup physGroup)
    {
        _physGroup = physGroup;
    }

    public void CollisionEnter(Collision collision)
    {
        float force = collision.relativeVelocity.magnitude;
        float volume = Mathf.Clamp01(force * 0.1f) * 0.5f;

        AudioManager.PlayEffect(_physGroup.impactSound, collision.transform.position, volume, -1);
    }
}
