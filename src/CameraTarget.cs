/*
 * One camera stop: a transform supplying its pose, a field of view and a location, with the pose
 * fields filled in at runtime.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraTarget
{
    public LaboratoryLocation location;
    public Transform transform;
    [NonSerialized]
    public Quaternion targetRotation;
    [NonSerialized]
    public Vector3 targetPosition;
    public float fieldOfView = 60f;
}
