/*
 * Every frame, moves the stem's base and end onto the origin and target positions, stretching it
 * between them.
 */
using UnityEngine;

public class KitchenBigMonsterStemBrainToEye : MonoBehaviour
{
    public Transform StemBase;
    public Transform StemEnd;

    public Transform Origin;
    public Transform Target;

    void Update()
    {
        StemBase.transform.position = Origin.transform.position;
        StemEnd.transform.position = Target.transform.position;
    }
}
