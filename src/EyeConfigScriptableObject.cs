/*
 * An asset holding blink and hide/reveal timings, easing curves and the eye material for
 * BasementElevatorEyes. LoadOn copies these values onto a given eyes instance and overwrites
 * whatever it held.
 */
using UnityEngine;

[CreateAssetMenu]
public class EyeConfigScriptableObject : ScriptableObject
{
	public Vector2 blinkWaitVariation;
	public Vector2 blinkInTime;
	public Vector2 blinkOutTime;
	public Vector2 blinkClosedTime;
	public AnimationCurve blinkInCurve;
	public AnimationCurve blinkOutCurve;
	public float blinkHideTime;
	public AnimationCurve blinkHideCurve;
	public float hideMotionTime;
	public float revealMotionTime;
	public AnimationCurve hideCurve;
	public AnimationCurve revealCurve;
	public Vector2 hideTime;
	public Material eyesMaterial;
	/// <summary>
	/// The eyes argument must be non-null. Each assignment replaces the instance's field directly,
	/// so later edits to this asset do not reach eyes that already loaded it unless LoadOn runs
	/// again.
	/// </summary>
	public void LoadOn(BasementElevatorEyes eyes)
    {
		eyes.blinkWaitVariation = blinkWaitVariation;
		eyes.blinkInTime = blinkInTime;
		eyes.blinkOutTime = blinkOutTime;
		eyes.blinkClosedTime = blinkClosedTime;
		eyes.blinkInCurve = blinkInCurve;
		eyes.blinkOutCurve = blinkOutCurve;
		eyes.blinkHideTime = blinkHideTime;
		eyes.hideMotionTime = hideMotionTime;
		eyes.revealMotionTime = revealMotionTime;
		eyes.hideCurve = hideCurve;
		eyes.revealCurve = revealCurve;
		eyes.hideTime = hideTime;
		eyes.eyesMaterial = eyesMaterial;
	}
}
