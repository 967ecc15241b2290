/*
 * A puzzle in which each new touch near the cube raises its inflation level and animates its scale
 * toward a size read from a curve. Holding at the top level long enough triggers an explosion with
 * sound, confetti and screen shake, and the puzzle completes when that animation ends. While a
 * touch is held, a squeak sound tracks the drag. About half a second after release with no touch,
 * the cube deflates and its level can drop. ActiveTick picks one branch in priority order
 * (explosion, inflation, held touch, released), then writes shader parameters and scale.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class TopFloorInflateCube : TopFloorCubePuzzleBase
{
    [Header("References")]
    public Transform graphicsPivot;
    public Transform particlesPivot;
    public Renderer graphicsRenderer;

    [Header("Sound FX")]
    public AnimationCurve inflationLevelToInflatePitchCurve;
    public AnimationCurve inflationLevelToDeflationPitchCurve;
    SASource _deflateLoopSource;
    SASource _squeekLoopSource;

    [Header("Configuration")]
    public int totalInflationLevels;
    public float timeTappingAtMaxLevelToExplode = 1;
    /// <summary>
    /// Both animation times use -1 to mean not running; a value of zero or more is elapsed seconds.
    /// </summary>
    float _explosionAnimationTime = -1;
    float _inflationAnimationTime = -1;
    /// <summary>
    /// This only grows in the inflation branch at the top level. It carries over across quick
    /// repeated taps because only the deflation branch clears it.
    /// </summary>
    float _timeTappedAtMaxLevel = 0;

    [Header("Interaction")]
    public AnimationCurve overallScaleCurve;
    public Vector2AnimationCurve inflateScaleCurve;
    public AnimationCurve scaleToDeformWeightCurve;
    public AnimationCurve scaleToColorTransitionCurve;
    [FormerlySerializedAs("delateScaleCurve")]
    public Vector2AnimationCurve deflateScaleCurve;
    public AnimationCurve inflationLevelToDeflationDurationCurve;
    public Vector2AnimationCurve reachedEndScaleCurve;

    [Header("Animations")]
    public Vector2AnimationCurve explosionScaleCurve;

    float _explosionAnimationDuration;
    int _inflationLevel;
    STTouch _touch;

    /// <summary>
    /// The start is the cube's scale at the moment of the tap; the end is the original scale times
    /// the curve value for the new level.
    /// </summary>
    Vector3 _inflateStartScale,
        _inflateEndScale;

    float _inflationAnimationDuration,
        _deflationAnimationDuration;

    /// <summary>
    /// This offset from _originalScale stores the current pose, so deflation and the next inflation
    /// start from it.
    /// </summary>
    Vector3 _inflatedScale;
    Vector3 _originalScale;
    Vector3 _reachedEndExtraScale;
    /// <summary>
    /// Set to 0.5 on every inflation frame and counted down after release. It goes negative when
    /// deflation starts and stays negative while deflating. Exactly 0, as at start or after reset,
    /// means no deflation.
    /// </summary>
    float _deflationTimer;
    float _deflateAnimationTime;
    float _deflateDuration;
    float _deflatePitch;
    Vector3 _touchTarget;
    bool _hasExploded;
    bool _isCompleted;
    Material _material;
    int _deformWeightID;
    int _colorTransitionID;
    float _totalHorizontalScale;

    public override void Setup()
    {
        _inflationAnimationDuration = inflateScaleCurve.Duration();
        _deflationAnimationDuration = deflateScaleCurve.Duration();
        _explosionAnimationDuration = explosionScaleCurve.Duration();
        _originalScale = graphicsPivot.localScale;
        // Renderer.material returns a per-renderer instance, so the shader values set here affect
        // only this cube.
        _material = graphicsRenderer.material;
        _deformWeightID = Shader.PropertyToID("_DeformWeight");
        _colorTransitionID = Shader.PropertyToID("_ColorTransition");
        // Used as the divisor that normalizes horizontal growth in ActiveTick.
        _totalHorizontalScale = overallScaleCurve.EndValue();
    }

    public override void OnActivated()
    {
        graphicsPivot.gameObject.SetActive(true);
        _hasExploded = false;
        _isCompleted = false;
        // The level and scale are not cleared here; OnReset does that.
        _explosionAnimationTime = -1;
    }

    public override void OnCompleted()
    {
        graphicsPivot.gameObject.SetActive(false);
        // Drops the held touch so it does not carry into a later activation.
        _touch = null;
    }

    public override void OnReset()
    {
        _explosionAnimationTime = -1;
        _inflationAnimationTime = -1;
        _deflationTimer = 0;
        _timeTappedAtMaxLevel = 0;
        _inflationLevel = 0;
        _inflatedScale *= 0;
        // With all timers cleared and the offset zeroed, this tick recomputes scale from
        // _originalScale. The writes that follow then set exact rest values, because ActiveTick
        // only eases the color transition.
        ActiveTick();
        _material.SetFloat(_deformWeightID, 0);
        _material.SetFloat(_colorTransitionID, 0);
        graphicsPivot.localScale = _originalScale;
    }

    public override bool IsCompleted()
    {
        return _isCompleted;
    }

    public override void ActiveTick()
    {
        // Each branch starts from the rest scale plus the stored offset.
        Vector3 scale = _originalScale + _inflatedScale;

        if (_explosionAnimationTime >= 0)
        {
            _explosionAnimationTime += Time.deltaTime;
            var s = (Vector3) explosionScaleCurve.Evaluate(_explosionAnimationTime);
            // Depth copies width, so the two-value curves keep the footprint square.
            s.z = s.x;
            // The explosion multiplies the current inflated pose instead of replacing it.
            scale.Scale(s);
            if (_explosionAnimationTime > _explosionAnimationDuration)
            {
                // After the curve ends, the camera shakes and the puzzle completes;
                // TopFloorCubePuzzle reads IsCompleted in the same tick.
                Game.Instance.topFloor.cameraController.ScreenShake(0.25f, 50, 0.5f);
                _explosionAnimationTime = -1;
                _isCompleted = true;
            }
        }
        else if (_inflationAnimationTime >= 0)
        {
            _inflationAnimationTime += Time.deltaTime;
            var s = (Vector3) inflateScaleCurve.Evaluate(_inflationAnimationTime);
            s.z = s.x;
            scale = Utils.MemberWiseLerp(_inflateStartScale, _inflateEndScale, s);

            // Levels can go past totalInflationLevels, because OnTouchStart has no cap. At or
            // above the top, an extra wobble is added and hold time builds up; for example, with a
            // threshold of 1, about one second of inflation frames spread across taps triggers
            // Explode.
            if(_inflationLevel >= totalInflationLevels)
            {
                _reachedEndExtraScale = (Vector3) reachedEndScaleCurve.Evaluate(_inflationAnimationTime);
                _reachedEndExtraScale.z = _reachedEndExtraScale.x;
                scale += _reachedEndExtraScale;

                _timeTappedAtMaxLevel += Time.deltaTime;
                if (_timeTappedAtMaxLevel > timeTappingAtMaxLevelToExplode)
                    Explode();
            }

            // Stored so that later frames, including deflation, continue from this pose.
            _inflatedScale = scale  - _originalScale;
            if (_inflationAnimationTime > _inflationAnimationDuration)
            {
                _inflationAnimationTime = -1;

                // Deflation settings are sampled from the level fraction once inflation ends; for
                // example, level 3 of 6 gives t = 0.5.
                float t = _inflationLevel / (float) totalInflationLevels;
                _deflateDuration = inflationLevelToDeflationDurationCurve.Evaluate(t);
                _deflatePitch = inflationLevelToDeflationPitchCurve.Evaluate(t);
            }
            // Reset every inflation frame and only counted down once no touch is held, so
            // deflation starts 0.5 s after release.
            _deflationTimer = 0.5f;
        }
        else if (_touch != null)
        {
            Vector3 targetPosition = TouchToPosition(_touch);
            Vector3 pos = graphicsPivot.position;
            
            // Matching z keeps the offset in x and y. The target is clamped to 4 units from the
            // cube, and _touchTarget trails it at 3 units per second; the gap between them drives
            // the squeak.
            pos.z = targetPosition.z;
            targetPosition = Vector3.ClampMagnitude(targetPosition - pos, 4)+pos;
            _touchTarget = Vector3.MoveTowards(_touchTarget, targetPosition, Time.deltaTime * 3);
            float dist = Vector3.Distance(_touchTarget, targetPosition);

            if (dist > 0)
            {
                // Mathf.Lerp clamps t, so a gap of 0.5 gives volume 0.75 and a pitch bump of 0.02,
                // and gaps of 1 or more give the maximum.
                float vol = Mathf.Lerp(0.5f, 1, dist / 1.0f);
                // Height above the cube divided by 4 spans -5 to +5 semitones; a target 2 units
                // above lands midway, and anything below clamps to the low end.
                float pitch = Mathf.Lerp(Utils.ComputeNotePitch(-5), Utils.ComputeNotePitch(5), (_touchTarget.y - pos.y) / 4.0f);
                pitch += Mathf.Lerp(-0.01f, 0.05f, dist / 1.0f);
                _squeekLoopSource = AudioManager.PlayLoop(SceneAudioHub.topFloorAudioHub.cubeAudioHub.inflateCube_squeekLoop, _squeekLoopSource, 0, vol, pitch);
            }
        }
        else if (_touch == null)
        {
            // Crossing below zero starts the deflation curve from 0.
            if (_deflationTimer > 0)
            {
                _deflationTimer -= Time.deltaTime;

                if (_deflationTimer < 0)
                {
                    _deflateAnimationTime = 0;
                }
            }

            else if (_deflationTimer < 0)
            {
                // Dividing by _deflateDuration stretches the curve; with a duration of 2 it
                // advances at half speed.
                _deflateAnimationTime += Time.deltaTime / _deflateDuration;
                var inflationProportion = (Vector3) deflateScaleCurve.Evaluate(_deflateAnimationTime);
                inflationProportion.z = inflationProportion.x;

                // _inflatedScale is not updated here, so the proportion is always taken from the
                // last inflated pose.
                var deltaInflatedScale = Vector3.Scale(_inflatedScale, inflationProportion);
                scale = _originalScale + deltaInflatedScale;
                if(_inflationLevel > 0)
                {
                    // At most one level is lost per frame, when the shrunken x offset falls under
                    // the overall curve value for the current level fraction.
                    if (deltaInflatedScale.x < overallScaleCurve.Evaluate(_inflationLevel / (float) totalInflationLevels))
                        _inflationLevel--;
                }

                // The deflate loop is refreshed only while the time is below the curve's duration.
                if (_deflateAnimationTime < _deflationAnimationDuration)
                {
                    _deflateLoopSource = AudioManager.PlayLoop(SceneAudioHub.topFloorAudioHub.cubeAudioHub.inflateCube_deflateLoop, _deflateLoopSource, 0, 1, Utils.ComputeNotePitch((int)_deflatePitch));
                }

                // Any deflation wipes the hold time built up toward the explosion.
                _timeTappedAtMaxLevel = 0;
            }
        }

        // The x growth divided by the curve's end value sets the deform weight.
        float horizontalGrowth = (scale.x - _originalScale.x) / _totalHorizontalScale;
        _material.SetFloat(_deformWeightID, scaleToDeformWeightCurve.Evaluate(horizontalGrowth));

        // The level is divided by total minus 1, so with 5 levels, level 2 maps to 0.5. The color
        // then eases toward its target at ten times deltaTime per frame.
        float normalizedInflationLevel = _inflationLevel / (totalInflationLevels-1.0f);
        float colorTransition = scaleToColorTransitionCurve.Evaluate(normalizedInflationLevel);
        _material.SetFloat(_colorTransitionID, Mathf.Lerp(_material.GetFloat(_colorTransitionID), colorTransition, Time.deltaTime * 10));

        graphicsPivot.localScale = scale;
    }

    private void Explode()
    {
        // Guards against restarting the explosion while the player keeps tapping at the top level.
        if (!_hasExploded)
        {
            _hasExploded = true;
            _explosionAnimationTime = 0;
            AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.inflateCube_explodeEffect, 0f, -1f, -1f);
            PlayConfettiAt(particlesPivot.position);
        }
    }

    public override void OnTouchStart(STTouch touch)
    {
        // Only one touch is tracked at a time, and it must land within 5 units of the cube.
        if (_touch == null && IsInterestedInTouch(touch))
        {
            _touch = touch;
            _touch.Used = true;
            // Each accepted tap adds one level; for example, the third tap of 4 levels gives a
            // percentage of 0.75.
            _inflationLevel++;
            _inflationAnimationTime = 0;
            float percentage = _inflationLevel / (float) totalInflationLevels;
            _inflateStartScale = graphicsPivot.localScale;
            // The end scale comes from the original size, so each level maps to a fixed size,
            // while the start uses the current pose so the animation continues smoothly.
            _inflateEndScale = _originalScale * overallScaleCurve.Evaluate(percentage);
            AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.inflateCube_inflateEffect, 0, -1, Utils.ComputeNotePitch((int)inflationLevelToInflatePitchCurve.Evaluate(percentage)));
            AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.inflateCube_grabEffect, 0, -1, Utils.ComputeNotePitch((int)inflationLevelToInflatePitchCurve.Evaluate(percentage)));
            // Restarts the lagging target at the touch point so the squeak starts with no gap.
            _touchTarget = TouchToPosition(_touch);
        }
    }

    Vector3 TouchToPosition(STTouch touch)
    {
        return touch.ScreenPositionAtZ(trans.position.z);
    }

    bool IsInterestedInTouch(STTouch touch)
    {
        // The touch is projected at z = 0 here, but at this object's z in TouchToPosition.
        return Vector3.Distance(touch.ScreenPositionAtZ(0), graphicsPivot.position) < 5;
    }

    public override void OnTouchEnd(STTouch touch)
    {
        // Only the tracked touch can release the cube and let deflation begin.
        if (touch == _touch)
        {
            _touch = null;
        }
    }
}
