/*
 * Serializable list of glass section pivot pairs, with runtime-only slots for original scale and
 * local position.
 */
using System;
using UnityEngine;

[Serializable]
public class TopFloorGlassSections : SubComponent
{
    public Section[] sections;
    [Serializable]
    public class Section
    {
        public Transform pivot;
        public Transform endPivot;
        [NonSerialized] public Vector3 originalScale;
        [NonSerialized] public Vector3 originalLocalPosition;
    }
}
