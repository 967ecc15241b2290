/*
 * Explode plays every simple transformation and spins every rotatable part.
 */
using UnityEngine;
using System;

[System.Serializable]
public class LabThrowingAreaController : SubComponent
{
    public SimpleTransformation[] simpleTransformations;
    public SimpleRotateInteractible[] simpleRotations;

    public void Explode(float strength = 1f)
    {
        for (int i = 0; i < simpleTransformations.Length; i++)
        {
            simpleTransformations[i].Play();
        }

        for (int i = 0; i < simpleRotations.Length; i++)
        {
            // Only the spin uses strength: a strength of 1 gives a velocity of 500, and 2 gives
            // 1000.
            simpleRotations[i].ApplyVelocity(strength * 500f);
        }
    }
}
