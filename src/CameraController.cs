/*
 * Base camera rig that keeps the moved transform, its resting position and rotation, and
 * field-of-view state in an ActiveCameraTarget, and offers a coroutine screen shake around that
 * resting position. Init must run in play mode before ScreenShake or CameraTimeIsOne, because it
 * creates the active target. The navigation and ID methods here do nothing or return 0, and
 * subclasses override them.
 */
using System;
using System.Collections;
using UnityEngine;

public class CameraController : MasterBehaviour
{
    /// <summary>
    /// Runtime camera state; time is the blend progress that CameraTimeIsOne compares against 1.
    /// </summary>
    [Serializable]
    public class ActiveCameraTarget
    {
        public Transform transform;
        public Quaternion targetRotation;
        public Vector3 targetPosition;
        public float currentFov;
        public float previousFov;
        public float time;
        public float timeDiffOnChange;
    }

    public Camera mainCamera;
    public Transform targetTransform;
    [NonSerialized]
    protected ActiveCameraTarget _activeCameraTarget;
    protected Coroutine _shakeCoroutine;
    [NonSerialized]
    protected bool _doingScreenShake;

    public override void Init()
    {
        base.Init();
        if (!Application.isPlaying)
        {
            return;
        }
        _activeCameraTarget = new ActiveCameraTarget();
        // Without a separate targetTransform, the controller moves its own transform.
        _activeCameraTarget.transform = ((targetTransform != null) ? targetTransform : transform);
        _activeCameraTarget.targetPosition = _activeCameraTarget.transform.position;
        _activeCameraTarget.targetRotation = _activeCameraTarget.transform.rotation;
        _activeCameraTarget.currentFov = mainCamera.fieldOfView;
        _activeCameraTarget.previousFov = _activeCameraTarget.currentFov;
    }

    public virtual void ScreenShake(float duration, float maxDeltaAnglePerFrame, float radius)
    {
        // Starting a new shake stops any running one first, so only one coroutine offsets the
        // camera at a time.
        StopScreenShake();
        _shakeCoroutine = StartCoroutine(DoScreenShake(duration, maxDeltaAnglePerFrame, radius));
    }

    public virtual void AnimateImpact(Vector3 direction)
    {
    }

    public virtual void StopScreenShake()
    {
        if (_shakeCoroutine != null)
        {
            StopCoroutine(_shakeCoroutine);
            _shakeCoroutine = null;
            // The flag is cleared here because the stopped coroutine never reaches its own reset;
            // the camera keeps whatever offset it had on its last frame.
            _doingScreenShake = false;
        }
    }

    public virtual bool IsScreenShaking()
    {
        return _doingScreenShake;
    }

    protected virtual IEnumerator DoScreenShake(float duration = 5f, float intensity = 120f, float radius = 0.5f)
    {
        float totalDuration = duration;
        float angle = UnityEngine.Random.Range(0f, 360f);
        Vector3 offset = Vector3.zero;
        _doingScreenShake = true;
        while (true)
        {
            duration -= Time.deltaTime;
            // Each frame the angle advances by intensity plus a random value in
            // -intensity..intensity, which is a step of 0 to 2 × intensity degrees.
            angle += intensity + UnityEngine.Random.Range(-intensity, intensity);
            // The radius shrinks linearly with the time left. With a duration of 2 and a radius of
            // 0.5, the offset is 0.25 after one second.
            float finalRadius = (Mathf.Lerp(0f, 1f, duration / totalDuration) * radius);
            // 0.017453292 is π/180, which converts the angle from degrees to radians for Sin and
            // Cos.
            offset.x = Mathf.Sin(angle * 0.017453292f) * finalRadius;
            offset.y = Mathf.Cos(angle * 0.017453292f) * finalRadius;
            _activeCameraTarget.transform.position = (_activeCameraTarget.targetPosition + offset);
            if (duration < 0f)
            {
                _doingScreenShake = false;
                break;
            }
            yield return null;
        }
        // After the final frame the camera is put back exactly on its resting position.
        _activeCameraTarget.transform.position = (_activeCameraTarget.targetPosition);
    }

    public virtual void Next()
    {
    }

    public virtual void Previous()
    {
    }

    public virtual int GetCameraStartTargetID()
    {
        return 0;
    }

    public virtual int GetCameraTargetID()
    {
        return 0;
    }

    public virtual int GetCameraCurrentID()
    {
        return 0;
    }

    public virtual bool CameraTimeIsOne()
    {
        return Mathf.Approximately(_activeCameraTarget.time, 1f);
    }
}
