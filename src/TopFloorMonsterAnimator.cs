/*
 * Wraps the monster's Unity Animator. Setup hashes every state tag and parameter name once, and
 * the public methods then fire triggers and set parameters by those hashes, so Setup must run
 * before any of them. Tick reads the current state of layer 0 each frame and refreshes the eating,
 * idling and poking flags, which gate ReactionPoke, ReactionOrbit and IdleBreaker. It also counts
 * down a randomised timer that fires an idle breaker while the monster idles. Reset clears every
 * trigger and returns the eat option, idle breaker option and orbit direction to their defaults.
 */
using System;
using UnityEngine;

[Serializable]
public class TopFloorMonsterAnimator : MonsterSubComponent<TopFloorMonster>
{
    [Header("Refs")]
    public Animator animator;

    /// <summary>
    /// True from the StartEating call until StopEating has been called and the animator has left
    /// any state tagged Eating, so callers see eating end only once the animation has.
    /// </summary>
    public bool isEating { get; private set; }
    public bool isIdlingLow { get; private set; }
    public bool isIdlingHigh { get; private set; }
    public bool isIdling
    {
        get { return isIdlingHigh || isIdlingLow; }
    }

    public bool isPoking { get; private set; }

    // Tags
    private int _idleHighTagID;
    private int _idleLowTagID;
    private int _idleLowID;

    private int _eatingTagID;

    // Parameters
    private int _startEatingTriggerID;
    private int _eatOptionID;
    private int _stopEatingTriggerID;

    private int _idleBreakerTriggerID;
    private int _idleBreakerOptionID;

    private int _pokingID;
    private int _reactionPokeTriggerID;
    private int _reactionObjectTriggerID;
    private int _reactionPatternTriggerID;
    private int _reactionPatternOptionID;

    private int _reactionOrbitTriggerID;
    private int _reactionOrbitDirectionID;

    private int _openingSequenceTriggerID;

    // Others
    private float _idleBreakerTime;
    private const int NUMB_IDLE_BREAK = 1;
    private const float IDLE_BREAKER_WAIT_TIME = 40f;

    /// <summary>
    /// Set at once by StartEating and cleared by StopEating, covering the frames before the
    /// animator reaches an eating state.
    /// </summary>
    private bool _isEating = false;

    public override void Setup()
    {
        _idleHighTagID = Animator.StringToHash("IdlingHigh");
        _idleLowTagID = Animator.StringToHash("IdlingLow");
        _idleLowID = Animator.StringToHash("IdleLow");

        _eatingTagID = Animator.StringToHash("Eating");
        _eatOptionID = Animator.StringToHash("EatOption");
        _startEatingTriggerID = Animator.StringToHash("StartEating");
        _stopEatingTriggerID = Animator.StringToHash("StopEating");

        _idleBreakerTriggerID = Animator.StringToHash("IdleBreaker");
        _idleBreakerOptionID = Animator.StringToHash("IdleBreakerOption");

        _pokingID = Animator.StringToHash("Poking");
        _reactionPokeTriggerID = Animator.StringToHash("ReactionPoke");
        _reactionObjectTriggerID = Animator.StringToHash("ReactionObject");
        _reactionPatternTriggerID = Animator.StringToHash("ReactionPattern");
        _reactionPatternOptionID = Animator.StringToHash("ReactionPatternOption");

        _reactionOrbitTriggerID = Animator.StringToHash("ReactionOrbit");
        _reactionOrbitDirectionID = Animator.StringToHash("ReactionOrbitReverseDirection");

        _openingSequenceTriggerID = Animator.StringToHash("OpeningSequence");

        // Gives a first idle breaker after 40 to 80 seconds of idling.
        _idleBreakerTime = IDLE_BREAKER_WAIT_TIME + UnityEngine.Random.value * IDLE_BREAKER_WAIT_TIME;
    }

    public void OpeningSequence()
    {
        // Clearing the trigger first drops any earlier unconsumed copy before it is set again; the
        // other trigger methods follow the same pattern.
        animator.ResetTrigger(_openingSequenceTriggerID);
        animator.SetTrigger(_openingSequenceTriggerID);
    }

    public void StartEating(TopFloorMonsterEatingOption eatingOption = TopFloorMonsterEatingOption.SendOutEyes)
    {
        _isEating = true;

        // SendOutEyes and any unlisted option map to 0, and SendOutHat maps to 1.
        var eatOption = 0;
        switch (eatingOption)
        {
            case TopFloorMonsterEatingOption.SendOutEyes:
                eatOption = 0;
                break;
            case TopFloorMonsterEatingOption.SendOutHat:
                eatOption = 1;
                break;
            default:
                eatOption = 0;
                break;
        }
        animator.SetInteger(_eatOptionID, eatOption);

        animator.ResetTrigger(_startEatingTriggerID);
        animator.SetTrigger(_startEatingTriggerID);
    }

    public void StopEating()
    {
        animator.ResetTrigger(_stopEatingTriggerID);
        animator.SetTrigger(_stopEatingTriggerID);

        _isEating = false;
    }

    public void ReactionPoke()
    {
        // Pokes are ignored while eating and only trigger a reaction from an idle or poking state.
        if (isEating)
            return;
        else if (isIdling || isPoking)
        {
            animator.ResetTrigger(_reactionPokeTriggerID);
            animator.SetTrigger(_reactionPokeTriggerID);
        }
    }

    public void ReactionPattern(TopFloorMonsterPatternReactionOption reactionOption)
    {
        animator.SetInteger(_reactionPatternOptionID, (int)reactionOption);
        animator.ResetTrigger(_reactionPatternTriggerID);
        animator.SetTrigger(_reactionPatternTriggerID);
    }

    public void ReactionObject()
    {
        animator.ResetTrigger(_reactionObjectTriggerID);
        animator.SetTrigger(_reactionObjectTriggerID);
    }

    public void ReactionOrbit(TopFloorMonsterOrbitLookDirection lookDirection)
    {
        // Orbit reactions play only from a state tagged as idling high.
        if (isIdlingHigh)
        {
            animator.ResetTrigger(_reactionOrbitTriggerID);
            var reverse = lookDirection == TopFloorMonsterOrbitLookDirection.RightFirst ? false : true;
            animator.SetBool(_reactionOrbitDirectionID, reverse);
            animator.SetTrigger(_reactionOrbitTriggerID);
        }
    }

    public void SetIdleLow(bool idleLow)
    {
        animator.SetBool(_idleLowID, idleLow);
    }

    public void IdleBreaker()
    {
        if (isIdling)
        {
            // With NUMB_IDLE_BREAK at 1, the integer overload of Random.Range returns only 0.
            int option = Mathf.FloorToInt(UnityEngine.Random.Range(0, NUMB_IDLE_BREAK));
            animator.SetInteger(_idleBreakerOptionID, option);
            animator.ResetTrigger(_idleBreakerTriggerID);
            animator.SetTrigger(_idleBreakerTriggerID);
        }
    }

    public void Reset()
    {
        animator.ResetTrigger(_startEatingTriggerID);
        animator.ResetTrigger(_stopEatingTriggerID);
        animator.ResetTrigger(_idleBreakerTriggerID);
        animator.ResetTrigger(_reactionPokeTriggerID);
        animator.ResetTrigger(_reactionObjectTriggerID);
        animator.ResetTrigger(_reactionPatternTriggerID);
        animator.ResetTrigger(_reactionOrbitTriggerID);
        animator.ResetTrigger(_openingSequenceTriggerID);
        // The IdleLow bool is not touched here, so a low idle set by SetIdleLow persists.
        animator.SetInteger(_eatOptionID, 0);
        animator.SetInteger(_idleBreakerOptionID, 0);
        animator.SetBool(_reactionOrbitDirectionID, false);
    }

    public override void Tick()
    {
        var stateInfo = animator.GetCurrentAnimatorStateInfo(0);

        isEating = _isEating || stateInfo.tagHash == _eatingTagID;
        isIdlingHigh = stateInfo.tagHash == _idleHighTagID;
        isIdlingLow = stateInfo.tagHash == _idleLowID;
        isPoking = stateInfo.tagHash == _pokingID;

        if (isIdling)
        {
            // The timer only runs down while idling, so time spent eating or reacting does not
            // count toward the next breaker.
            _idleBreakerTime -= Time.deltaTime;
            if (_idleBreakerTime < 0)
            {
                IdleBreaker();
                _idleBreakerTime = IDLE_BREAKER_WAIT_TIME + UnityEngine.Random.value * IDLE_BREAKER_WAIT_TIME;
            }
        }
    }
}
