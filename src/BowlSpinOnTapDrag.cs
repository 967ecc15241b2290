/*
 * Animates a bowl on tap: each touch adds random spin speed to an inner spinner and restarts a
 * one-second wobble of the bowl. Tick decays the spin, emits particles and a looping sound scaled
 * by the speed ratio, and raises the dough while the spinner runs near its maximum speed. Setup
 * must run first, because it caches the rotations, dough positions, scales and material that Tick
 * works from.
 */
using UnityEngine;

public class BowlSpinOnTapDrag : SimpleAnimationInteractible
{
    [Header("Sound")]
    public SALoop soundLoop;
    private SASource _soundSource;
    [Header("Bowl")]
    public Transform bowlTransform;
    public AnimationCurve bowlMotionCurve;

    [Header("Spinner")]
    public Transform spinTransform;
    [MinMaxRange(0, 200)]
    public Vector2 velocityOnTouch;
    public float maxAngularVelocity = 1000;
    public float dampening = 500;

    [Header("Dough")]
    public Transform[] doughTransform;
    public float riseAmountMultiplier;
    public Vector3 riseAmount = new Vector3(1, 0.2f);

    [Header("Particles")]
    public ParticleSystem bowlParticles;

    /// <summary>
    /// Wobble timer in seconds; -1 means idle, and a touch resets it to 0.
    /// </summary>
    private float _bowlMotionTime = -1;
    private Quaternion _initialBowlRot;
    private Quaternion _initialSpinRot;
    private float _angularSpinVelocity;
    private float _currentSpinAngle;
    private float _particleEmitDensity;
    private float _nextTimeParticleEmission;
    private float _doughRiseTarget;
    private Vector3[] _doughInitScale;
    private Vector3[] _doughInitPos;
    private int _strengthPropertyID;
    private Material _doughMat;

    public override void Setup()
    {
        base.Setup();
        _initialBowlRot = bowlTransform.rotation;
        _initialSpinRot = spinTransform.rotation;
        _strengthPropertyID = Shader.PropertyToID("_Strength");
        _doughInitScale = new Vector3[doughTransform.Length];
        _doughInitPos = new Vector3[doughTransform.Length];

        for (int i = 0; i < doughTransform.Length; i++)
        {
            _doughInitScale[i] = doughTransform[i].localScale;
            _doughInitPos[i] = doughTransform[i].position;
            MeshRenderer mr = doughTransform[i].GetComponentInChildren<MeshRenderer>();
            // Reading material gives the renderer its own material instance, so shader values set
            // later do not alter the shared material asset.
            _doughMat = mr.material;
            mr.material = _doughMat;
        }
    }

    public override void Tick()
    {
        //__SPINNER
        float ratio = _angularSpinVelocity / maxAngularVelocity;

        if (_angularSpinVelocity > 0)
        {
            // Speed falls by dampening per second, so with the defaults a full 1000 stops after 2
            // seconds. It can overshoot below zero, which the else branch resets.
            _angularSpinVelocity -= Time.deltaTime * dampening;
            _currentSpinAngle = (_currentSpinAngle + (_angularSpinVelocity * Time.deltaTime)) % 360;
            spinTransform.rotation = _initialSpinRot * Quaternion.AngleAxis(-_currentSpinAngle, Vector3.up);

            //# PARTICLES
            _particleEmitDensity = ratio;
            if (_particleEmitDensity > 0.2f)
            {
                if (Time.time >= _nextTimeParticleEmission)
                {
                    // One particle for ratios up to 0.5 and two above. The next burst waits 1 -
                    // ratio seconds, so at 0.8 two particles come every 0.2 seconds.
                    int count = Mathf.CeilToInt(2 * _particleEmitDensity);
                    if (count > 0)
                    {
                        bowlParticles.Emit(count);
                        _nextTimeParticleEmission = Time.time + (1 - _particleEmitDensity);
                    }
                }
            }

            //# SOUND
            // The returned source is reused so the loop keeps one voice instead of starting a new
            // one each frame.
            _soundSource = AudioManager.PlayLoop(soundLoop, _soundSource, spinTransform.position, 0.6f * ratio, ratio);
        }
        else
        {
            _angularSpinVelocity = 0;
        }

        //__BOWL

        //# MOTION
        if (_bowlMotionTime >= 0)
        {
            _bowlMotionTime += Time.deltaTime;
            float angle = bowlMotionCurve.Evaluate(_bowlMotionTime);
            // The curve is sampled in seconds from 0 to 1 as an angle about the forward axis. The
            // rotation eases toward that angle at a rate of 10 per second rather than snapping.
            bowlTransform.rotation = Quaternion.Lerp(bowlTransform.rotation, _initialBowlRot * Quaternion.AngleAxis(angle, Vector3.forward), 10 * Time.deltaTime);

            if (_bowlMotionTime >= 1)
            {
                _bowlMotionTime = -1;
            }
        }
        else
        {
            bowlTransform.rotation = Quaternion.Lerp(bowlTransform.rotation, _initialBowlRot, 10 * Time.deltaTime);
        }

        //__DOUGH

        if (ratio > 0.9f)
        {
            // The rise target climbs toward the ratio only above 0.9 of maximum speed and
            // otherwise decays toward 0 at half that rate.
            _doughRiseTarget = Mathf.Lerp(_doughRiseTarget, ratio, Time.deltaTime);
        }
        else
        {
            _doughRiseTarget = Mathf.Lerp(_doughRiseTarget, 0, 0.5f * Time.deltaTime);
        }

        if (_doughRiseTarget > 0.01f)
        {
            // Each piece is raised in proportion to its index plus one, so later pieces rise
            // higher: with a multiplier of 0.1 and a target of 0.5, index 2 rises 0.15. Below 0.01
            // the pieces keep their last transform.
            for (int i = 0; i < doughTransform.Length; i++)
            {
                doughTransform[i].localScale = _doughInitScale[i] + (riseAmount * _doughRiseTarget);
                doughTransform[i].position = _doughInitPos[i] + (Vector3.up * riseAmountMultiplier * (i + 1) * _doughRiseTarget);
            }

            _doughMat.SetFloat(_strengthPropertyID, ratio * 0.1f);
        }
    }

    public override void OnTouchStart(STTouch touch)
    {
        base.OnTouchStart(touch);
        // Added speed is capped at the maximum, so 900 plus 150 becomes 1000. The wobble restarts
        // on every touch.
        _angularSpinVelocity += Random.Range(velocityOnTouch.x, velocityOnTouch.y);

        if (_angularSpinVelocity > maxAngularVelocity)
        {
            _angularSpinVelocity = maxAngularVelocity;
        }

        _bowlMotionTime = 0;
    }

    public override void OnTouchUpdate(STTouch touch)
    {
        base.OnTouchUpdate(touch);
    }

    public override void OnTouchEnd(STTouch touch)
    {
        base.OnTouchEnd(touch);
    }
}
