/*
 * Exposes a transform's position, its up vector and a fixed radius as an orbit target, and returns
 * the master's transform as the body being orbited; its start and end callbacks do nothing.
 */
using System;
using UnityEngine;

[System.Serializable]
public class TopFloorOrbitable : SubComponent, ITopFloorOrbitable
{
    public Transform orbitTransform;
    public float radius = 0.5f;

    public Vector3 GetOrbitLocation()
    {
        return orbitTransform.position;
    }

    public Vector3 GetOrbitNormal()
    {
        return orbitTransform.up;
    }

    public float GetOrbitRadius()
    {
        return radius;
    }

    public Transform GetOrbitable()
    {
        return master.transform;
    }

    public void OnOrbitStart(TopFloorOrbitObject orbit)
    {
    }

    public void OnOrbitEnd(TopFloorOrbitObject orbit)
    {
    }
}
