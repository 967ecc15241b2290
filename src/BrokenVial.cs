/*
 * Implements the reusable-object contract with empty members; it reports a retain count of 1 while
 * its GameObject is active and 0 otherwise.
 */
using UnityEngine;

public class BrokenVial : MasterBehaviour, IReusable
{
    [Header("Refs")] private ParticleSystem _brokenParticles;

    public void Awake()
    {
    }

    public override void Setup()
    {
    }

    public void Set(Vial vial)
    {
    }


    #region IReusable

    void IReusable.PrepareForRecycle()
    {
    }

    void IReusable.Unretain()
    {
    }

    void IReusable.Retain()
    {
    }

    int IReusable.GetRetainCount()
    {
        return gameObject.activeSelf ? 1 : 0;
    }

    #endregion
}
