/*
 * Moves, scales or rotates an object between the pose it had at startup and the pose of a separate
 * max transform, using a blend value read from the aspect manager. Init records the starting pose
 * and looks up the manager. Setup then registers the positioner with the manager and applies the
 * blend once, so Init must run before Setup. DoTransformAdjustment reads the current value and
 * applies each enabled channel; it is public and can be called again later.
 */
using System;
using UnityEngine;

public class AspectRatioPositioner : MasterBehaviour
{

    [Serializable]
    public class AspectTransform
    {

        /// <summary>
        /// Each flag enables one channel in DoTransformAdjustment; position is on by default, while
        /// scale and rotation are off.
        /// </summary>
        public   bool useAspectPosition = true;
        public   bool useAspectScale;
        public   bool useAspectRotation;
        public   Transform maxTransform;
        /// <summary>
        /// These are captured once in Init and form the 0 end of every blend; position and rotation
        /// are in world space, scale is local.
        /// </summary>
        private  Vector3 _minPosition;
        private  Vector3 _minScale;
        private  Quaternion _minRotation;
        private  Transform _thisTransform;

        public AspectTransform()
        {
        }

        public void Init(Transform thisTransform)
        {
            _thisTransform = thisTransform;
            _minPosition = _thisTransform.position;
            _minScale = _thisTransform.localScale;
            _minRotation = _thisTransform.rotation;
        }

        public void SetAspectPosition(float aspectRangeValue)
        {
            // Vector3.Lerp clamps the value to 0..1, so 0 keeps the starting position, 1 matches
            // maxTransform and 0.5 lands halfway between them.
            _thisTransform.position = Vector3.Lerp(_minPosition, maxTransform.position, aspectRangeValue);
        }

        public void SetAspectScale(float aspectRangeValue)
        {
            _thisTransform.localScale = Vector3.Lerp(_minScale, maxTransform.localScale, aspectRangeValue);
        }

        public void SetAspectRotation(float aspectRangeValue)
        {
            _thisTransform.rotation = Quaternion.Lerp(_minRotation, maxTransform.rotation, aspectRangeValue);
        }
    }

    public AspectTransform aspectTransform;
    public bool            drawGizmo = true;
    private AspectManager  _aspectManager;

    public override void Init()
    {
        // Outside play mode Init returns early, so no starting pose is captured and no manager is
        // looked up.
        if (!Application.isPlaying)
        {
            return;
        }
        _aspectManager = RootBehaviour<Game>.Instance.aspectManager;
        aspectTransform.Init(transform);
    }

    public override void Setup()
    {
        _aspectManager.AssignAspectPositioner(this);
        DoTransformAdjustment();
    }

    public void DoTransformAdjustment()
    {
        float aspectRangeValue = _aspectManager.GetAspectRangeValue();
        if (aspectTransform.useAspectPosition)
        {
            aspectTransform.SetAspectPosition(aspectRangeValue);
        }
        if (aspectTransform.useAspectScale)
        {
            aspectTransform.SetAspectScale(aspectRangeValue);
        }
        if (aspectTransform.useAspectRotation)
        {
            aspectTransform.SetAspectRotation(aspectRangeValue);
        }
    }

    private void OnDrawGizmos()
    {
        // In the editor this draws a yellow line from this object to the max pose, with a small
        // wire sphere at that pose.
        if (drawGizmo && !(aspectTransform.maxTransform == null))
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(transform.position, aspectTransform.maxTransform.position);
            Gizmos.DrawWireSphere(aspectTransform.maxTransform.position, 0.02f);
        }
    }
}
