/*
 * Bobs the object up and down on a sine wave every frame and, in parallel, runs an endless
 * coroutine that waits a random delay and then squashes the eye's height along a curve. Enabling
 * the component restarts the bob phase and the blink loop, and disabling it stops the blinking.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AchievementBlobBobAndBlink : MonoBehaviour
{
    public float popSpeed = 1f;
    public float bobAmount = 1f;
    public float bobStartOffset;

    Vector3 initPos;
    float bobTime;

    public Transform eye;
    public AnimationCurve blinkCurve;
    public float blinkTime;
    public Vector2 blinkDelay;
    Vector3 initEyeSize;

    private void Start()
    {
        initPos = transform.localPosition;
        initEyeSize = eye.localScale;
        bobTime = bobStartOffset;
        StopAllCoroutines();
        StartCoroutine(BlinkRoutine());
    }

    private void OnEnable()
    {
        bobTime = bobStartOffset;
        StopAllCoroutines();
        StartCoroutine(BlinkRoutine());
    }

    private void OnDisable()
    {

        StopAllCoroutines();
    }

    private void Update()
    {
        bobTime += Time.deltaTime;
        // The offset is measured from the position captured in Start, so it never drifts; popSpeed
        // scales the phase and bobAmount the height, e.g. bobAmount 1 swings between -1 and +1.
        transform.localPosition = initPos + Vector3.up * (Mathf.Sin(bobTime * popSpeed) * bobAmount);
    }

    IEnumerator BlinkRoutine()
    {
        while (true)
        {
            // The delay is drawn anew before each blink, between blinkDelay.x and blinkDelay.y
            // seconds.
            yield return new WaitForSeconds(UnityEngine.Random.Range(blinkDelay.x, blinkDelay.y));

            float t = 0;

            while (t <= 1)
            {
                // t reaches 1 after blinkTime seconds; the curve value multiplies only the eye's
                // original y scale.
                t += UnityEngine.Time.deltaTime / blinkTime;
                eye.localScale = new Vector3(initEyeSize.x, initEyeSize.y * blinkCurve.Evaluate(t), initEyeSize.z);
                yield return null;
            }
        }
    }
}
