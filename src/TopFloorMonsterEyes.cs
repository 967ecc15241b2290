/*
 * Animates each eye as its own spawned object that pops out toward a food target and later flies
 * back into its socket, and plays an eating loop whose pitch follows the first eye's speed.
 * StartEating only stores the target transforms. PopEyesOut and StopEating set the shared state,
 * reset its timer and pick the curve. Each nested eye reads that shared state in its Tick to move
 * its instance. Once the state leaves None, LateTick starts a coroutine that advances the shared
 * timers at the end of each frame and drives the monster's food target. During pop-in, the
 * coroutine returns the state to None when every eye object is inactive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TopFloorMonsterEyes : MonsterSubComponent<TopFloorMonster>
{
    [Header("Eyes")]
    public TopFloorMonsterEye[] eyes;
    public GameObject eatingEyePrefab;

    [Header("Animations")]
    public AnimationCurve popOutSpeedCurve;
    public AnimationCurve popInCurve;
    public AnimationCurve popInScaleCurve;
    public AnimationCurve popInVelocityDampCurve;

    [Header("Audio")]
    public float audioPan = 0.0f;
    private SASource _eatingAudioLoop;
    private float _smoothAudioEatingPitch;
    /// <summary>
    /// The first eye, whose velocity sets the eating loop pitch.
    /// </summary>
    TopFloorMonsterEye _eatingAudioEye = null;

    [NonSerialized]
    public Transform eyesTarget;
    [NonSerialized]
    public Transform eatingTarget;
    [NonSerialized]
    public Vector3 eatingTargetPosition;

    [NonSerialized]
    public State state = State.None;
    [NonSerialized]
    public float stateAnimationTime;
    [NonSerialized]
    public float stateNormalizedLerp;
    [NonSerialized]
    public float stateNormalizedAnimationTime;
    [NonSerialized]
    public float prevStateNormalizedAnimationTime;
    private AnimationCurve _currentCurve;
    private float _currentCurveDuration;
    private Vector3 _foodVerticalOffset;
    private Coroutine _coroutine;
    private bool _fetchTargetPosition = false;

    public override void Init()
    {
        base.Init();

        if (Application.isPlaying)
        {
            for (int i = 0; i < eyes.Length; i++)
            {
                master.InitPublicSubComponent(ref eyes[i]);
            }
            // Init needs at least one eye, because an empty array throws here.
            _eatingAudioEye = eyes[0];
        }
    }

    /// <summary>
    /// Only records the targets, and the state is left unchanged. The stored position is the
    /// starting point that the coroutine later smooths from.
    /// </summary>
    public void StartEating(Transform eatingPivot, Transform eyesPivot)
    {
        eyesTarget = eyesPivot;

        eatingTarget = eatingPivot;
        eatingTargetPosition = eatingTarget.position;
    }

    /// <summary>
    /// Restarts the shared timer on the pop-in curve, whose duration later normalizes
    /// stateNormalizedAnimationTime. Each eye captures its current pose as the start of its flight
    /// home.
    /// </summary>
    public void StopEating()
    {
        state = State.PopIn;
        stateAnimationTime = 0.0f;
        _currentCurve = popInCurve;
        _currentCurveDuration = _currentCurve.Duration();

        for (int i = 0; i < eyes.Length; i++)
        {
            eyes[i].PopEyeIn();
        }

        AudioManager.PlayEffect(
                SceneAudioHub.topFloorAudioHub.traveler_eyesInEffect,
                audioPan
                );
    }

    public void PopEyesOut()
    {
        state = State.PopOut;
        stateAnimationTime = 0.0f;
        _currentCurve = popOutSpeedCurve;
        _currentCurveDuration = _currentCurve.Duration();
        // Makes the next coroutine step re-read the target position, so smoothing starts from
        // where the food is now.
        _fetchTargetPosition = true;

        for (int i = 0; i < eyes.Length; i++)
        {
            eyes[i].PopEyeOut();
        }

        AudioManager.PlayEffect(
                SceneAudioHub.topFloorAudioHub.traveler_eyesOutEffect,
                audioPan
                );
        // Pitch restarts at 0.5, the bottom of the clamp range used in LateTick.
        _smoothAudioEatingPitch = 0.5f;
    }

    public override void LateTick()
    {
        if (state != State.None)
        {
            // Only one coroutine runs at a time. The coroutine clears this handle when it ends, so
            // the next pop-out starts a fresh one.
            if (_coroutine == null)
            {
                _coroutine = master.StartCoroutine(EndOfFrame());
            }

            if(state == State.PopOut)
            {
                // Squared speed is divided by 120 and clamped, and the pitch eases toward that
                // value at a rate of 3 per second. For example, 60 gives 0.5 and 240 gives 2,
                // which is clamped to 1.5.
                _smoothAudioEatingPitch = Mathf.Lerp(_smoothAudioEatingPitch, Mathf.Clamp(_eatingAudioEye.GetVelocitySqrMagnitude() / 120.0f, 0.5f, 1.5f), 3.0f * Time.deltaTime);
                // The returned loop is stored and passed back on the next frame. The loop is only
                // refreshed while popping out.
                _eatingAudioLoop = AudioManager.PlayLoop(
                    SceneAudioHub.topFloorAudioHub.traveler_eatingLoop,
                    _eatingAudioLoop,
                    audioPan,
                    volumeMultiplier:1.0f,
                    pitch:_smoothAudioEatingPitch
                    );
            }

        }
    }

    IEnumerator EndOfFrame()
    {
        while (state != State.None)
        {
            yield return Utils.waitForEndOfFrame;

            if (_fetchTargetPosition)
            {
                eatingTargetPosition = eatingTarget.position;
                _fetchTargetPosition = false;
            }

            float foodScale = eatingTarget.localScale.y;
            // The food scale on y picks the aim point between the food (0) and the eyes pivot (1),
            // so 0.5 aims halfway. The smoothed position then moves toward that point by deltaTime
            // each frame, which is about 1.7% at 60 fps.
            eatingTargetPosition = Vector3.Lerp(eatingTargetPosition, Vector3.Lerp(eatingTarget.position, eyesTarget.position, foodScale), Time.deltaTime * 1.0f);

            prevStateNormalizedAnimationTime = stateNormalizedAnimationTime;


            stateAnimationTime += Time.deltaTime;
            // For a 0.5 s curve, 0.25 s elapsed gives 0.5. The eyes hide themselves on the frame
            // this value crosses 1.
            stateNormalizedAnimationTime = stateAnimationTime / _currentCurveDuration;

            // The curve is sampled at elapsed seconds, not at the normalized time.
            stateNormalizedLerp = _currentCurve.Evaluate(stateAnimationTime);

            monster.foodTargetAnimatedTransform.position = eatingTargetPosition;

            if (state == State.PopIn)
            {
                // Eyes loop
                bool allEyesPoppedIn = true;
                // Eyes deactivate themselves in their own Tick when pop-in completes, so this loop
                // only observes that result.
                for (int i = 0; i < eyes.Length; i++)
                {
                    if (eyes[i].proceduralEye.activeSelf) allEyesPoppedIn = false;
                }

                if (allEyesPoppedIn)
                {
                    monster.monsterAnimator.StopEating();

                    // Setting None ends the while loop after this step. Clearing the handle lets
                    // LateTick start a new coroutine next time.
                    state = State.None;
                    _coroutine = null;
                }
            }
        }
    }


    [Serializable]
    public class TopFloorMonsterEye : MonsterSubComponent<TopFloorMonster>
    {
        /// <summary>
        /// The socket the eye leaves from and returns to. animatedTransform is the point it follows
        /// while out.
        /// </summary>
        public Transform transform;
        public Transform animatedTransform;
        public Vector3 startingDirection;

        [NonSerialized]
        public GameObject proceduralEye;
        [NonSerialized]
        private TopFloorMonsterEyes _eyes;
        [NonSerialized]
        private JiggleBone _jiggle;

        private Vector3 _velocity;
        private Vector3 _startVelocity;
        private Vector3 _startPosition;
        private Quaternion _startRotation;
        private Vector3 _prevPos;
        /// <summary>
        /// A value of -1 means pop-out timing is not running. Tick only advances it when it is 0 or
        /// more.
        /// </summary>
        private float _eyePopOutAnimationTime = -1.0f;
        private Vector3 _originalScale;

        /// <summary>
        /// Each eye spawns its own hidden copy of the prefab. The prefab's original scale is stored
        /// because pop-in rescales the copy.
        /// </summary>
        public override void Setup()
        {
            _eyes = monster.eyes;

            proceduralEye = GameObject.Instantiate(_eyes.eatingEyePrefab);
            _jiggle = proceduralEye.GetComponentInChildren<JiggleBone>();
            proceduralEye.SetActive(false);
            _originalScale = proceduralEye.transform.localScale;
        }

        /// <summary>
        /// Stops pop-out timing and captures the current pose as the start of the return flight.
        /// </summary>
        public void PopEyeIn()
        {
            _startPosition = proceduralEye.transform.position;
            _startRotation = proceduralEye.transform.rotation;
            _eyePopOutAnimationTime = -1.0f;
        }

        public void PopEyeOut()
        {
            _eyePopOutAnimationTime = 0.0f;
            proceduralEye.SetActive(true);
            Vector3 targetPosition = transform.position;
            proceduralEye.transform.SetPositionAndRotation(targetPosition, transform.rotation);
            proceduralEye.transform.localScale = _originalScale;
            // The launch velocity points along the socket's forward axis, scaled by
            // startingDirection.z × 10. For example, z = 0.5 gives 5 units/s.
            _startVelocity = transform.forward * (startingDirection.z * 10.0f);
            _jiggle.ResetJiggleValues();
        }

        public override void Tick()
        {
            if (_eyes.state == State.PopOut)
            {
                if (_eyePopOutAnimationTime >= 0.0f)
                {
                    _eyePopOutAnimationTime += Time.deltaTime;
                }

                Vector3 startPosition = proceduralEye.transform.position;
                Vector3 targetPosition = animatedTransform.position;
                Vector3 diff = targetPosition - startPosition;
                // A long frame is capped at 1/30 s, so the spring cannot take one huge step.
                float deltaTime = Mathf.Min(Time.deltaTime, 1.0f / 30.0f);
                // At 1/60 s, about 17% of the velocity is removed per frame. The factor is capped
                // at 1, so damping never reverses the velocity.
                _startVelocity -= _startVelocity * Mathf.Min(1.0f, deltaTime * 10.0f);
                // The pull toward the target ramps from 1 to 50 between 0.1 s and 0.25 s of
                // pop-out. Before 0.1 s, or while the timer is -1, the clamped lerp keeps it at 1.
                _startVelocity += diff * (Mathf.Lerp(1.0f, 50.0f, (_eyePopOutAnimationTime - 0.1f) / 0.15f) * deltaTime);
                Vector3 springPosition = startPosition + (_startVelocity * deltaTime);

                float delay = 0.1f;
                float popOutDuration = 0.3f;
                float resetDuration = 1.0f;
                float popOutNormalize = ((_eyePopOutAnimationTime - delay) / popOutDuration);
                float resetNormalize = ((_eyePopOutAnimationTime - (delay + popOutDuration)) / resetDuration);
                // This is the blend from the spring position to the animated target. It is 0 until
                // 0.1 s. At 0.25 s it is half of deltaTime×5. By 0.4 s it reaches deltaTime×5. At
                // 0.9 s it is halfway to 1, and from 1.4 s the eye locks onto the target.
                float lerp = Mathf.Lerp(0.0f, Mathf.Lerp(Time.deltaTime * 5.0f, 1.0f, resetNormalize), popOutNormalize);
                startPosition = Vector3.Lerp(springPosition, targetPosition, lerp);
                // Velocity comes from the actual displacement over the uncapped frame time. It
                // drives the facing and, through GetVelocitySqrMagnitude, the audio pitch.
                _velocity = ((startPosition - _prevPos) / Time.deltaTime);
                proceduralEye.transform.position = startPosition;
                _prevPos = startPosition;

                Vector3 velocity = _velocity;
                // Damping the vertical part keeps the eye facing mostly horizontally.
                velocity.y *= 0.2f;
                Quaternion lookRotation = Quaternion.LookRotation(velocity);
                // Even at full lock, the eye only turns halfway toward the target's rotation, and
                // the next line smooths that turn further.
                lookRotation = Quaternion.Lerp(lookRotation, animatedTransform.rotation, lerp * 0.5f);
                proceduralEye.transform.rotation = Quaternion.Lerp(proceduralEye.transform.rotation, lookRotation, Time.deltaTime * 10.0f);
            }
            else if (_eyes.state == State.PopIn)
            {
                // The target slides from one unit in front of the socket (curve value 0) to the
                // socket itself (curve value 1).
                Vector3 target = transform.position + transform.forward * Mathf.Lerp(1.0f, 0.0f, _eyes.stateNormalizedLerp);
                Vector3 diff = target - proceduralEye.transform.position;
                float deltaTime = Mathf.Min(1.0f / 30.0f, Time.deltaTime);
                _velocity -= _velocity * Mathf.Min(1.0f, 0.5f * deltaTime);
                float magAcc = _velocity.magnitude;
                // Steers velocity toward the direction that would reach the target in one step.
                // Over the first 0.2 s of pop-in, the allowed turn rate ramps from 0 to 20 rad/s
                // and the allowed speed change from 0 to 5 per second.
                _velocity = Vector3.RotateTowards(_velocity, diff / deltaTime, Mathf.Lerp(0.0f, 20.0f, _eyes.stateAnimationTime / 0.2f) * deltaTime, Mathf.Lerp(0.0f, 5.0f, _eyes.stateAnimationTime / 0.2f) * deltaTime);
                _startPosition += (_velocity * deltaTime);
                Vector3 lookRotationDirection = _velocity.normalized;

                _startRotation = Quaternion.Lerp(_startRotation, Quaternion.LookRotation(lookRotationDirection), Time.deltaTime * 5.0f);
                // Blends from the free-flight position to the target. The blend is unclamped, so
                // curve values above 1 overshoot past the socket.
                proceduralEye.transform.position = Vector3.LerpUnclamped(_startPosition, target, _eyes.stateNormalizedLerp);
                // The socket rotation has no effect until the curve value passes 0.5, because a
                // negative t clamps to 0. The eye matches the socket fully at 1.
                proceduralEye.transform.rotation = Quaternion.Lerp(_startRotation, transform.rotation, (_eyes.stateNormalizedLerp - 0.5f) / 0.5f);
                proceduralEye.transform.localScale = _originalScale * _eyes.popInScaleCurve.Evaluate(_eyes.stateNormalizedLerp);
                
                // Checking the crossing hides the eye exactly once, on the frame the normalized
                // time reaches 1. The owner's coroutine then sees every eye inactive.
                if(_eyes.prevStateNormalizedAnimationTime < 1.0f && _eyes.stateNormalizedAnimationTime >= 1.0f)
                {
                    // PopedIn
                    proceduralEye.SetActive(false);
                }
            }

        }

        public float GetVelocitySqrMagnitude()
        {
            return _velocity.sqrMagnitude;
        }
    }

    public enum State
    {
        None,
        PopOut,
        PopIn,
    }

}
