/*
 * Stores a snapshot of a Transform's matrices, position and rotation and does point and direction
 * conversions with the stored matrices, without touching the Transform again. The selective Update
 * refreshes only the chosen parts but still marks the snapshot as set. IsSet and Reset expose that
 * flag.
 */
using UnityEngine;

public class SafeTransform
{

    private bool _isSet;
    public Matrix4x4 localToWorldMatrix { get; private set; }
    public Matrix4x4 worldToLocalMatrix { get; private set; }
    public Vector3 position { get; private set; }
    public Quaternion rotation { get; private set; }

    public void Update(Transform trans)
    {
        this.localToWorldMatrix = trans.localToWorldMatrix;
        this.worldToLocalMatrix = trans.worldToLocalMatrix;
        this.position = trans.position;
        this.rotation = trans.rotation;     
        _isSet = true;
    }

    /// <summary>
    /// Parts not selected keep their earlier values, which may then come from an older state than
    /// the refreshed ones.
    /// </summary>
    public void Update(Transform trans, bool updateLocalToWorldMatrix, bool updateWorldToLocalMatrix, bool updatePosition, bool updateRotation)
    {
        if (updateLocalToWorldMatrix)
            this.localToWorldMatrix = trans.localToWorldMatrix;

        if (updateWorldToLocalMatrix)
            this.worldToLocalMatrix = trans.worldToLocalMatrix;

        if (updatePosition)
            this.position = trans.position;

        if (updateRotation)
            this.rotation = trans.rotation;

        _isSet = true;
    }

    public Vector3 InverseTransformPoint(Vector3 pos)
    {        
        // Results match the Transform as of the last Update. Before any Update the matrices are
        // all zero, so every result is the zero vector.
        return this.worldToLocalMatrix.MultiplyPoint3x4(pos);
    }

    public Vector3 TransformPoint(Vector3 pos)
    {     
        return this.localToWorldMatrix.MultiplyPoint3x4(pos);
    }

    public Vector3 InverseTransformDirection(Vector3 direc)
    {
        // MultiplyVector ignores translation but keeps scale. Unlike Transform.TransformDirection,
        // the result is therefore scaled.
        return this.worldToLocalMatrix.MultiplyVector(direc);
    }

    public Vector3 TransformDirection(Vector3 direc)
    {
        return this.localToWorldMatrix.MultiplyVector(direc);
    }

    public bool IsSet()
    {
        return _isSet;
    }

    public void Reset()
    {
        // Clears only the flag. The stored values stay readable.
        _isSet = false;
    }
}
