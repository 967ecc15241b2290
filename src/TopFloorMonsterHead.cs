/*
 * Turns a neck bone toward a look target within an angle limit and adds an idle bob. The
 * procedural rotation is weighted toward full only while the animator reports idling. For the
 * first 3 s after level load, the neck instead looks 20 units past the camera along world z with a
 * 30° limit. After that, the limit eases back to the configured value. The target point, the
 * rotation and the final blend are all smoothed each LateTick.
 */
using System;
using UnityEngine;

[Serializable]
public class TopFloorMonsterHead : MonsterSubComponent<TopFloorMonster>
{
    [Header("Refs")]
    public Transform neckTransform;

    [NonSerialized]
    public Transform targetLookAt;


    [Header("Animations")]
    public AnimationCurve idleBobbingCurve;

    private Quaternion _originalLocalRotation;
    private Quaternion _lookAtRotation;
    private Vector3 _lookAtTarget;
    private TopFloor _topFloor;
    private float _maxAngle;
    private float _proceduralWeight;

    [Header("Configuration")]
    public float maxAngleRotation = 40.0f;
    public float lookAtRotationSpeed = 5.0f;
    public float lookAtTargetSpeed = 5.0f;


    public override void Setup()
    {
        _originalLocalRotation = neckTransform.localRotation;
        _lookAtRotation = _originalLocalRotation;
        _topFloor = Game.Instance.topFloor;
        targetLookAt = _topFloor.magicObjectSelector.graphicsPivot;

        // Keeps the configured limit, because maxAngleRotation is overwritten during the opening
        // seconds.
        _maxAngle = maxAngleRotation;
    }

    public override void LateTick()
    {

        int targetWeight = monster.monsterAnimator.isIdling ? 1 : 0;
        // At 10 per second, the weight fades toward 1 or 0 rather than snapping.
        _proceduralWeight = Mathf.Lerp(_proceduralWeight, targetWeight, Time.deltaTime * 10.0f); // disable blending when starting eating animation
        
        Vector3 target = targetLookAt.position;
        if(Time.timeSinceLevelLoad < 3.0f)
        {
            target = Game.Instance.mainCamera.transform.position;
            target.z += 20.0f;
            maxAngleRotation = 30.0f;
        }
        else
        {
            maxAngleRotation = Mathf.Lerp(maxAngleRotation, _maxAngle, Time.deltaTime * 5.0f);
        }

        _lookAtTarget = Vector3.Lerp(_lookAtTarget, target, Time.deltaTime * lookAtTargetSpeed);
        Quaternion lookAtRotation = Quaternion.LookRotation(_lookAtTarget - neckTransform.position);

        Quaternion localLookAtRotationP = Quaternion.Inverse(neckTransform.parent.rotation) * lookAtRotation;
        float angle = Quaternion.Angle(_originalLocalRotation, localLookAtRotationP);
        // Limits the turn away from the rest pose. An 80° offset with a 40° limit gives t = 0.5,
        // so the neck turns halfway. Offsets below the limit give t > 1, which clamps to the full
        // rotation.
        Quaternion localLookAtRotation = Quaternion.Lerp(_originalLocalRotation, localLookAtRotationP, maxAngleRotation / angle);

        _lookAtRotation = Quaternion.Slerp(_lookAtRotation, localLookAtRotation, Time.deltaTime * lookAtRotationSpeed);

        // The bob adds a pitch in degrees around local x, taken from the curve at Time.time.
        neckTransform.localRotation = Quaternion.Lerp(neckTransform.localRotation, _lookAtRotation * Quaternion.AngleAxis(idleBobbingCurve.Evaluate(Time.time), Vector3.right), _proceduralWeight);
    }

    public void SetTargetToLookAt(Transform target)
    {
        targetLookAt = target;
    }

}
