/*
 * Makes a chain of tube bones trail behind a moving start transform. LateSetup flattens the bone
 * hierarchy under parentBoneTransform and records each bone's rest pose relative to the bone
 * before it, the first relative to startTransform. Each Tick moves every bone toward where that
 * rest offset would now put it, weighted along the chain by curves and kept above an optional
 * floor plane. With doMagic set, a second pass re-aims every bone and widens or thins it by how
 * far it sits from the bone before it.
 */
using System;
using UnityEngine;

public class StretchableTube : MasterBehaviour
{
    [Header("Refs")]
    public Transform parentBoneTransform;
    public Transform startTransform;

    [Header("Config")]

    public AnimationCurve translationWeightLerp;
    public AnimationCurve rotationWeightLerp;
    public Transform minYPlane;
    public bool doMagic;

    public AnimationCurve rotationSpeedLerp;
    public AnimationCurve translationSpeedLerp;

    private float _minY = float.NegativeInfinity;
    private StretchableTransform[] _chain;

    public Transform[] followParent;

    /// <summary>
    /// Rest-pose link between one bone and the transform before it, captured once when constructed.
    /// </summary>
    [Serializable]
    private class StretchableTransform
    {
        public Transform start;
        public Transform end;

        public Vector3 localToParentPosition;
        public Vector3 originalPos;
        public Quaternion relativeRotation;

        public Quaternion originalRotation;
        public Vector3 originalScale;
        public float originalDistance;

        public bool followParentPosition;

        public StretchableTransform(Transform start, Transform end)
        {
            originalPos = end.position;
            // End position in start's local space, so applying start's current transform later
            // gives where end would be if rigidly attached.
            localToParentPosition = start.InverseTransformPoint(originalPos);
            originalRotation = end.rotation;
            relativeRotation = Quaternion.Inverse(start.rotation) * originalRotation;
            originalScale = end.localScale;
            originalDistance = Vector3.Distance(start.position, originalPos);

            this.start = start;
            this.end = end;
        }
    }

    public override void LateSetup()
    {
        // Makes each bone a direct child of parentBoneTransform in chain order before the links
        // are captured; childCount and GetChild(i) below rely on that layout.
        Unparent(parentBoneTransform.GetChild(0), parentBoneTransform);

        _chain = new StretchableTransform[parentBoneTransform.childCount];
        if (minYPlane != null)
        {
            _minY = minYPlane.position.y;
        }

        for (int i = 0; i < _chain.Length; ++i)
        {
            Transform startTr;
            if (i == 0)
            {
                startTr = startTransform;
            }
            else
            {
                startTr = parentBoneTransform.GetChild(i - 1);
            }

            StretchableTransform st = new StretchableTransform(startTr, parentBoneTransform.GetChild(i));
            st.followParentPosition = IsFollowParent(startTr);
            _chain[i] = st;
        }
    }

    private bool IsFollowParent(Transform trans)
    {

        int testId = trans.GetInstanceID();

        for(int i = 0; i < followParent.Length; ++i)
        {

            if (followParent[i].GetInstanceID() == testId)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Reparents the transform under parent, then recurses into its first child only, so side
    /// branches keep their parents.
    /// </summary>
    private void Unparent(Transform transform, Transform parent)
    {
        transform.parent = parent;
        if (transform.childCount > 0)
        {
            Unparent(transform.GetChild(0), parent);
        }
    }

    public override void Tick()
    {
        // Nothing runs until LateSetup has built the chain.
        if (_chain == null) return;

        for(int i = 0; i < _chain.Length; ++i)
        {
            StretchableTransform st = _chain[i];

            // 0 for the first link and 1 for the last, used to read the weight and speed curves
            // along the tube.
            float ratio = i / (_chain.Length - 1f);

            Vector3 idealPosition = st.start.TransformPoint(st.localToParentPosition); //targetPosition

            if (st.followParentPosition)
            {
                idealPosition = st.start.TransformPoint(st.localToParentPosition);

            }
            else
            {
                // A weight of 0 keeps the bone at its rest world position, and 1 follows start
                // fully.
                idealPosition = Vector3.Lerp(st.originalPos, idealPosition, translationWeightLerp.Evaluate(ratio));
            }

            // _minY stays negative infinity without a plane, so this clamp then has no effect.
            idealPosition.y = Mathf.Max(_minY, idealPosition.y);

            if(doMagic)
            {
                // Follow-parent links snap; others close Time.deltaTime * 20 * curve of the gap,
                // about a third per frame at 60 fps with a curve value of 1.
                st.end.position = Vector3.Lerp(st.end.position, idealPosition, st.followParentPosition ? 1f : Time.deltaTime * 20f * translationSpeedLerp.Evaluate(ratio));
                
            }
            else
            {
                // Lerp clamps t to 1, so at 100 fps or lower the bone lands directly on the ideal
                // position.
                st.end.position = Vector3.Lerp(st.end.position, idealPosition, Time.deltaTime * 100f);

                const float rotationSpeed = 20f;

                Quaternion rot = st.start.rotation * st.relativeRotation;
                rot = Quaternion.Lerp(st.originalRotation, rot, rotationWeightLerp.Evaluate(ratio));
                st.end.transform.rotation = Quaternion.Lerp(st.end.transform.rotation, rot, Time.deltaTime * rotationSpeed);
            }
        }

        if(doMagic)
        {            
            for (int i = _chain.Length - 1; i >= 0; --i)
            {
                StretchableTransform st = _chain[i];

                float ratio = i / (_chain.Length - 1f);

                // Turns the bone to face Vector3.back with its up axis pointing toward the
                // transform before it, blended toward startTransform's rotation by the weight
                // curve.
                Quaternion rot = Quaternion.Lerp(startTransform.rotation, Quaternion.LookRotation(Vector3.back, st.start.position - st.end.position), rotationWeightLerp.Evaluate(ratio));

                st.end.rotation = Quaternion.Lerp(st.end.rotation, rot, Time.deltaTime * 10f * rotationSpeedLerp.Evaluate(ratio));

                // At rest the ratio is 1/1.5, giving Lerp(1.2, 0.9, 0.667) = 1.0; a collapsed link
                // widens to 1.2 and one stretched to 1.5 times its rest length thins to 0.9. Only
                // x and z are scaled.
                float stretch = Mathf.Lerp(1.2f, 0.9f, Vector3.Distance(st.end.position, st.start.position) / (st.originalDistance * 1.5f));
                
                st.end.localScale = Vector3.Scale(st.originalScale, new Vector3(stretch, 1f, stretch));
            }
        }
    }
}
