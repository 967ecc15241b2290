/*
 * Animates a cluster of eyes that blink on their own and close, and optionally sink away, when
 * tapped. BlinkRoutine runs from Start in an endless random loop. A press hitting the collider
 * stops every coroutine and runs TouchRoutune instead. TouchRoutune closes the eyes, optionally
 * runs the hide motion, waits, and then restarts blinking and the reveal motion. All routines
 * scale the eyes from the scales saved in Start and share one per-instance material for the tint.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BasementElevatorEyes : MonoBehaviour
{
	public EyeConfigScriptableObject eyeConfig;

	[Space]
	public bool hideOnTouch = true;

	public bool setTint = true;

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

	public Transform[] eyes;

	public Material eyesMaterial;

	/// <summary>
	/// These are the eye scales captured in Start. Blinks and the reopen after a touch multiply
	/// their y by a curve, so a blink cut short by a touch never drifts the baseline.
	/// </summary>
	private Vector3[] initEyeScales;

	private Vector3 initPos;

	private Quaternion initRot;

	private Collider col;

	private void Start()
	{
		if (eyeConfig != null)
		{
			eyeConfig.LoadOn(this);
		}
		col = GetComponent<Collider>();
		// The material is replaced by a copy, so the "_Tint" changes made by the hide and reveal
		// routines affect only this instance's eyes.
		eyesMaterial = new Material(eyesMaterial);
		initEyeScales = new Vector3[eyes.Length];
		for (int i = 0; i < eyes.Length; i++)
		{
			initEyeScales[i] = eyes[i].localScale;
			eyes[i].GetComponent<Renderer>().material = eyesMaterial;
		}
		SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.CORRIDOR_OBJECT);
		StartCoroutine(BlinkRoutine());
		// The rest pose is captured after StartCoroutine. BlinkRoutine's first step is a wait, so
		// this pose is the pose before any animation. The hide and reveal motions both move
		// relative to it.
		initPos = base.transform.localPosition;
		initRot = base.transform.localRotation;
	}

	private void OnTouch(List<STTouch> touches)
	{
		for (int i = 0; i < touches.Count; i++)
		{
			STTouch touch = touches[i];
			// Only a fresh press that no higher-priority handler has marked Used counts. The press
			// must also be on a ray that hits the collider's bounds. The loop breaks after the
			// first match, so one frame triggers at most once.
			if (touch.State == STTouchState.Press && !touch.Used && col.bounds.IntersectRay(touch.ToRay()))
			{
				AudioManager.PlayEffect(AudioHub.generalHub.wallEyes, touch);
				// This also stops a running blink or a hide or reveal motion. The new routine then
				// starts from whatever scale and pose the eyes were left in.
				StopAllCoroutines();
				StartCoroutine(TouchRoutune());
				break;
			}
		}
	}

	private IEnumerator TouchRoutune()
	{
		// The collider stays off until the eyes start reopening, so repeated taps cannot restart
		// the hide.
		col.enabled = false;
		Vector3[] startEyeScales = new Vector3[eyes.Length];
		for (int j = 0; j < startEyeScales.Length; j++)
		{
			startEyeScales[j] = eyes[j].localScale;
		}
		if (hideOnTouch)
		{
			// The hide motion is started by name so that the StopCoroutine("HideMovementRoutine")
			// call below can end it.
			StartCoroutine("HideMovementRoutine");
		}
		float blinkDuration = blinkHideTime;
		float t = 0f;
		// t can step a little past 1 on the last frame, so the curve is also evaluated just beyond
		// 1. For example, blinkHideTime 0.2 at 60 fps takes about 12 frames.
		while (t <= 1f)
		{
			t += Time.deltaTime / blinkDuration;
			for (int k = 0; k < eyes.Length; k++)
			{
				eyes[k].localScale = new Vector3(startEyeScales[k].x, startEyeScales[k].y * blinkHideCurve.Evaluate(t), startEyeScales[k].z);
			}
			yield return null;
		}
		yield return new WaitForSeconds(Random.Range(hideTime.x, hideTime.y));
		blinkDuration = Random.Range(blinkInTime.x, blinkInTime.y);
		col.enabled = true;
		// Passing the reopen duration delays the first wait of the new blink loop, so blinking
		// does not fight this reopening scale animation.
		StartCoroutine(BlinkRoutine(blinkDuration));
		if (hideOnTouch)
		{
			StopCoroutine("HideMovementRoutine");
			StartCoroutine(RevealMovementRoutine());
		}
		t = 0f;
		while (t <= 1f)
		{
			t += Time.deltaTime / blinkDuration;
			for (int l = 0; l < eyes.Length; l++)
			{
				eyes[l].localScale = new Vector3(initEyeScales[l].x, initEyeScales[l].y * blinkInCurve.Evaluate(t), initEyeScales[l].z);
			}
			yield return null;
		}
	}

	private IEnumerator HideMovementRoutine()
	{
		Vector3 startPos = base.transform.localPosition;
		Quaternion startRot = base.transform.localRotation;
		// The sideways offset x is random in [-1, 1] and also sets the tilt. For example, x = 0.5
		// gives a 35 degree roll about z, together with a drop of 1 unit.
		Vector3 hideOffset = new Vector3(Random.Range(-1f, 1f), -1f, 0f);
		Quaternion hideOffsetRot = Quaternion.Euler(0f, 0f, hideOffset.x * 70f);
		float startMatTint = (setTint ? eyesMaterial.GetFloat("_Tint") : 1f);
		float t = 0f;
		while (t <= 1f)
		{
			t += Time.deltaTime / hideMotionTime;
			if (setTint)
			{
				eyesMaterial.SetFloat("_Tint", Mathf.Lerp(startMatTint, 0f, t));
			}
			// The target is measured from the rest pose, but the start is the current pose, so a
			// hide that begins mid-motion still ends at the same place.
			base.transform.localPosition = Vector3.Lerp(startPos, initPos + hideOffset, hideCurve.Evaluate(t));
			base.transform.localRotation = Quaternion.Lerp(startRot, startRot * hideOffsetRot, hideCurve.Evaluate(t));
			yield return null;
		}
	}

	private IEnumerator RevealMovementRoutine()
	{
		// The rotation snaps straight back to rest, and only the position animates. It rises from
		// 1 unit below the rest position along the current up axis.
		base.transform.localRotation = initRot;
		float t = 0f;
		while (t <= 1f)
		{
			t += Time.deltaTime / revealMotionTime;
			if (setTint)
			{
				eyesMaterial.SetFloat("_Tint", Mathf.Lerp(0f, 1f, t));
			}
			base.transform.localPosition = Vector3.Lerp(initPos + base.transform.up * -1f, initPos, revealCurve.Evaluate(t));
			yield return null;
		}
	}

	/// <summary>
	/// The blink loop runs forever: random wait, close over a random blinkOutTime, stay closed for
	/// a random blinkClosedTime, then reopen over a random blinkInTime.
	/// </summary>
	private IEnumerator BlinkRoutine(float startWaitTime = 0f)
	{
		yield return new WaitForSeconds(startWaitTime);
		while (true)
		{
			yield return new WaitForSeconds(Random.Range(blinkWaitVariation.x, blinkWaitVariation.y));
			float blinkDuration = Random.Range(blinkOutTime.x, blinkOutTime.y);
			float t = 0f;
			while (t <= 1f)
			{
				t += Time.deltaTime / blinkDuration;
				for (int i = 0; i < eyes.Length; i++)
				{
					eyes[i].localScale = new Vector3(initEyeScales[i].x, initEyeScales[i].y * blinkOutCurve.Evaluate(t), initEyeScales[i].z);
				}
				yield return null;
			}
			yield return new WaitForSeconds(Random.Range(blinkClosedTime.x, blinkClosedTime.y));
			blinkDuration = Random.Range(blinkInTime.x, blinkInTime.y);
			t = 0f;
			while (t <= 1f)
			{
				t += Time.deltaTime / blinkDuration;
				for (int j = 0; j < eyes.Length; j++)
				{
					eyes[j].localScale = new Vector3(initEyeScales[j].x, initEyeScales[j].y * blinkInCurve.Evaluate(t), initEyeScales[j].z);
				}
				yield return null;
			}
		}
	}
}
