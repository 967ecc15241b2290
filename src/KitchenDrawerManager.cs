/*
 * A MasterBehaviour with an empty Setup and no other members.
 */
using UnityEngine;

public class KitchenDrawerManager : MasterBehaviour
{
    public override void Setup()
    {
    }
}
