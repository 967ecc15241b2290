/*
 * Sets up its Helix sub-component in Init; Setup and Tick do nothing.
 */
using UnityEngine;

public class VialRecover : MasterBehaviour
{
    [Header("Refs")]
    public Helix helix;

    private Vector3 _originalLocalPosition;

    public override void Init()
    {
        InitSubComponent(ref helix);
    }

    public override void Setup()
    {

    }

    public override void Tick()
    {

    }
}
