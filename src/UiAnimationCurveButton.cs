/*
 * Animates a UiButton's scale with editable curves and plays a sound on each transition. Appear,
 * Remove, Press (through OnIn), OnOut and Release each record a start time and set a mode. Tick,
 * called each frame, turns elapsed time into a progress from 0 to 1, evaluates that mode's curve
 * and multiplies the initial scale by the result. On reaching 1 it returns to idle, deactivating
 * the button after a removal, and while idle an optional idle curve adds an offset to the scale.
 */
using UnityEngine;

public class UiAnimationCurveButton : UiButton
{

    public SAEffect inSound;
    public SAEffect outSound;
    public SAEffect pressSound;
    public SAEffect appearSound;

    public AnimationCurve scaleInCurve;
    public AnimationCurve scaleOutCurve;
    public AnimationCurve appearCurve;
    public AnimationCurve removeCurve;
    public AnimationCurve removeByPressCurve;
    public AnimationCurve idlingCurve;

    /// <summary>
    /// Transition durations in seconds; _maxScaleSize is the multiple of the initial scale that In
    /// grows to and that Out and a press removal shrink from.
    /// </summary>
    float _scaleInDuration = 0.3f;
    float _scaleOutDuration = 0.2f;
    float _scaleAppearDuration = 0.8f;
    float _scaleRemoveDuration = 0.4f;
    float _maxScaleSize = 1.2f;
    float _scaleSize = 1;
    float _idleTime;
    float _idleDuration;

    public UnityEngine.Transform buttonTransform;
    GameObject _buttonGameObject;
    float _scaleTimeStart;
    Vector3 _targetScale;
    Vector3 _initialScale;

    /// <summary>
    /// Chooses the removal curve and starting size: true after Release, starting from
    /// _maxScaleSize; false after Appear, starting from 1.
    /// </summary>
    bool _removeByPress;

    protected UiButtonMode _mode = UiButtonMode.None;

    bool _idleTimeDrivenExternally;
    float _externalIdleTime;

    public bool IsEnabled(){
        return ccCollider.enabled;
    }

    public void Awake()
    {
        // Skips setup outside play mode, leaving the scales uncaptured.
        if (!Application.isPlaying)
        {
            return;
        }

        base.Awake();

        // Captured once; every animated scale is a multiple of this.
        _initialScale = buttonTransform.localScale;
        _targetScale = buttonTransform.localScale;

        _buttonGameObject = buttonTransform.gameObject;

        // The idle animation lasts as long as the curve's last key time; an empty curve leaves the
        // duration at 0, which turns the idle offset off.
        _idleDuration = 0;
        if (idlingCurve.length > 0)
        {
            _idleDuration = idlingCurve.keys[idlingCurve.length - 1].time;
        }
    }

    public override void Setup()
    {
        if (hideOnStart)
        {
            Hide();
        }
    }

    public override void Press(bool playAnimation = false, bool activate = true){
        base.Press(playAnimation, activate);
        OnIn();
    }

    public override void Release(bool playAnimation = false){
        base.Release(playAnimation);

        // Starts a press removal that shrinks from the enlarged size using removeByPressCurve.
        _scaleTimeStart = Time.time;
        _mode = UiButtonMode.Remove;

        _removeByPress = true;

        SingleBehaviour<SimplyAudio>.Instance.PlayEffect(pressSound, 1f, -1f);
    }

    public override void OnIn(){
        base.OnIn();

        _scaleTimeStart = Time.time;
        _mode = UiButtonMode.In;

        SingleBehaviour<SimplyAudio>.Instance.PlayEffect(inSound, 1f, -1f);
    }

    public override void OnOut(){
        base.OnOut();

        _scaleTimeStart = Time.time;
        _mode = UiButtonMode.Out;

        SingleBehaviour<SimplyAudio>.Instance.PlayEffect(outSound, 1f, -1f);
    }

    public void Appear(){
        _scaleTimeStart = Time.time;
        _mode = UiButtonMode.Appear;

        // Starts from zero scale with the object and collider on, so the appear curve grows the
        // button from nothing.
        _buttonGameObject.SetActive(true);
        ccCollider.enabled = true;
        buttonTransform.localScale = Vector3.zero;
        _removeByPress = false;

		SingleBehaviour<SimplyAudio>.Instance.PlayEffect(appearSound, 1f, -1f);
    }

    /// <summary>
    /// Keeps the current _removeByPress, which Appear resets to false, so a removal after Appear
    /// shrinks from size 1.
    /// </summary>
    public void Remove(){
        _scaleTimeStart = Time.time;
        _mode = UiButtonMode.Remove;
    }

    public override void Hide(){
        base.Hide();

        ccCollider.enabled = false;

        _buttonGameObject.SetActive(false);

        _mode = UiButtonMode.None;
    }

    public override void Tick()
    {
        float scaleValue;

        switch (_mode)
        {
            case UiButtonMode.In:
                // Progress is clamped to 1; e.g. 0.15 s into In gives 0.15 / 0.3 = 0.5, and a
                // curve value of 0.5 lerps the size to 1.1.
                scaleValue = Mathf.Min((Time.time - _scaleTimeStart) / _scaleInDuration, 1);
                _scaleSize = Mathf.Lerp(1, _maxScaleSize, scaleInCurve.Evaluate(scaleValue));
                break;
            case UiButtonMode.Out:
                scaleValue = Mathf.Min((Time.time - _scaleTimeStart) / _scaleOutDuration, 1);
                _scaleSize = Mathf.Lerp(_maxScaleSize, 1, scaleOutCurve.Evaluate(scaleValue));
                break;
            case UiButtonMode.Remove:
                scaleValue = Mathf.Min((Time.time - _scaleTimeStart) / _scaleRemoveDuration, 1);
                // LerpUnclamped lets curve values outside 0 to 1 overshoot, unlike the clamped
                // Lerp used for In and Out.
                _scaleSize = Mathf.LerpUnclamped(_removeByPress ? _maxScaleSize : 1f, 0, _removeByPress ? removeByPressCurve.Evaluate(scaleValue) : removeCurve.Evaluate(scaleValue));
                break;
            case UiButtonMode.Appear:
                scaleValue = Mathf.Min((Time.time - _scaleTimeStart) / _scaleAppearDuration, 1);
                _scaleSize = Mathf.LerpUnclamped(0, 1f, appearCurve.Evaluate(scaleValue));
                break;
            default:
                // With no animation running, progress counts as complete so the mode stays None.
                scaleValue = 1;
                break;
        }

        _targetScale = _initialScale * _scaleSize;

        Vector3 scaleToUse = _targetScale;

        // The idle offset applies only between animations; pressing resets idle time to 0, and
        // after SetIdleTime the external value replaces the frame-by-frame clock.
        if(_idleDuration > 0 && _mode == UiButtonMode.None){
            if(!isPressed)
            {
                if (!_idleTimeDrivenExternally)
                {
                    _idleTime += Time.deltaTime;
                }
                else
                {
                    _idleTime = _externalIdleTime;
                }
            }
            else
            {
                _idleTime = 0;
            }
            // Adds the curve value to every axis as an offset, not a multiplier.
            scaleToUse += Vector3.one * idlingCurve.Evaluate(_idleTime);
        }

        buttonTransform.localScale = scaleToUse;

        // On completion the mode returns to None; a finished removal also disables the collider
        // and hides the object.
        if (Mathf.Approximately(scaleValue, 1))
        {
            if (_mode == UiButtonMode.Remove)
            {
                ccCollider.enabled = false;
                _buttonGameObject.SetActive(false);
            }
            _mode = UiButtonMode.None;
        }
    }

    public void SetIdleTime(float idleTime)
    {
        // Nothing in this class clears this flag, so once this is called, idle time follows the
        // last value passed.
        _idleTimeDrivenExternally = true;
        _externalIdleTime = idleTime;
    }
}
