/*
 * Makes a pot and its lid hop on tap. An accepted touch restarts both jump timers and plays a
 * sound, and Tick offsets the pot's world position and the lid's local position vertically by
 * their curves.
 */
using UnityEngine;

public class TapPotWithLid : SimpleAnimationInteractible
{
    public float jumpMultiplier = 0.1f;
    [Header("Sound")]
    public SAEffect soundEffect;
    [Header("Pot")]
    public Transform potTransform;
    public AnimationCurve potJumpCurve;
    public float minTimeBetweenJumps = 0.3f;
    [Header("Lid")] public Transform lidTransform;
    public AnimationCurve lidJumpCurve;
    public float lidJumpMultiplier = 0.1f;
    public float lidJumpTotalTime = 0.5f;

    /// <summary>
    /// Normalized jump timers: -1 means idle, 0 starts a jump and reaching 1 ends it.
    /// </summary>
    private float _potJumpTime = -1f;
    private float _lidJumpTime = -1;
    private float _lastTimePotJumped;
    private Vector3 _initPotPos;
    private Vector3 _initLidLocalPos;

    public override void Setup()
    {
        base.Setup();
        _initPotPos = potTransform.position;
        _initLidLocalPos = lidTransform.localPosition;
    }

    public override void Tick()
    {
        base.Tick();

        // Pot jump
        if (_potJumpTime >= 0)
        {
            // Dividing by the cooldown makes the pot jump last exactly as long as the minimum gap
            // between taps, for example 0.3 seconds. The last evaluated offset stays in place when
            // the timer ends.
            _potJumpTime += Time.deltaTime / minTimeBetweenJumps;
            float jump = potJumpCurve.Evaluate(_potJumpTime) * jumpMultiplier;
            potTransform.position = _initPotPos + new Vector3(0, jump);

            if (_potJumpTime >= 1)
            {
                _potJumpTime = -1;
            }
        }

        // Lid jump
        if (_lidJumpTime >= 0)
        {
            _lidJumpTime += Time.deltaTime / lidJumpTotalTime;
            float jump = lidJumpCurve.Evaluate(_lidJumpTime) * lidJumpMultiplier;
            lidTransform.localPosition = _initLidLocalPos + new Vector3(0, jump);

            if (_lidJumpTime >= 1)
            {
                _lidJumpTime = -1;
            }
        }
    }

    public override void OnTouchStart(STTouch touch)
    {
        base.OnTouchStart(touch);

        // Taps inside the cooldown are ignored entirely, with no jump and no sound.
        if (Time.time > _lastTimePotJumped + minTimeBetweenJumps)
        {
            _potJumpTime = 0;
            _lidJumpTime = 0;
            _lastTimePotJumped = Time.time;
            AudioManager.PlayEffect(soundEffect, potTransform.position, -1, -1);
        }
    }
}
