/*
 * Forwards collision-enter events from this collider to the linked hanging object.
 */
using UnityEngine;

public class HangingPhysObjCollision : MasterBehaviour
{
    public HangingPhysObj physObj;

    private void OnCollisionEnter(Collision collision)
    {
        physObj.CollisionEnter(collision);
    }
}
