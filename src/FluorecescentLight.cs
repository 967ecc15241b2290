/*
 * Tilts a light by combining the current rotations of its interactibles onto the local rotation
 * recorded at Setup.
 */
using UnityEngine;

public class FluorecescentLight : MasterBehaviour
{
    public Transform rotationTransform;
    public SimpleRotateInteractible[] rotationInteractibles;
    private Quaternion _initRotation;

    public override void Setup()
    {
        base.Setup();
        _initRotation = rotationTransform.localRotation;
    }

    public override void Tick()
    {
        Quaternion combinedRotation = Quaternion.identity;
        for (int i = 0; i < rotationInteractibles.Length; i++)
        {
            // Quaternion products depend on order, so the array order sets how the rotations
            // combine. An empty array leaves the starting rotation.
            combinedRotation *= rotationInteractibles[i].GetCurrentAppliedRotation();
        }
        rotationTransform.localRotation = _initRotation * combinedRotation;
    }
}
