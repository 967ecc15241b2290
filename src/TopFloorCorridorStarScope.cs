/*
 * Tilts a star scope through a cycle of X angles when it is touched. Each unused press whose ray
 * hits its collider bounds moves to the next index, wrapping to 0 after the last. It plays the
 * down sound for even indices and the up sound for odd ones. It then restarts a one-second,
 * curve-eased turn from the current tilt to the angle at that index.
 */
using UnityEngine;
using System.Collections;
using PlaygroundSplines;
using System.Collections.Generic;

public class TopFloorCorridorStarScope : MonoBehaviour {

    public Collider col;
    public Transform tiltTransform;

    public AnimationCurve tiltCurve;
    public float[] tiltRotX;
    /// <summary>
    /// Starts at 0, but Start does not apply tiltRotX[0], so the first touch moves to index 1.
    /// </summary>
    int currentTiltIndex;

    void Start()
    {
        SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.CORRIDOR_OBJECT);
    }

    void OnTouch(List<STTouch> touches)
    {
        for (int i = 0; i < touches.Count; i++)
        {
            STTouch touch = touches[i];
            if (touch.State == STTouchState.Press && !touch.Used)
            {
                if (col.bounds.IntersectRay(touch.ToRay()))
                {
                    currentTiltIndex++;

                    // With three angles, the index goes 1, 2, 0, 1 and so on.
                    if(currentTiltIndex >= tiltRotX.Length)
                    {
                        currentTiltIndex = 0;
                    }

                    bool tiltTop = currentTiltIndex % 2 == 0;
                    AudioManager.PlayEffect(tiltTop ? AudioHub.topFloorCorridorAudioHub.starScopeDown : AudioHub.topFloorCorridorAudioHub.starScopeUp, touch);

                    // Restarting from the current rotation lets a quick second touch change
                    // direction partway through without a jump.
                    StopAllCoroutines();
                    StartCoroutine(TiltRoutine());
                    break;
                }

            }
        }
    }

    IEnumerator TiltRoutine()
    {
        Quaternion startRot = tiltTransform.localRotation;
        Quaternion targetRot = Quaternion.Euler(tiltRotX[currentTiltIndex], 0, 0);

        float t = 0;
        float duration = 1f;

        while(t <= 1)
        {
            t += Time.deltaTime / duration;
            
            tiltTransform.localRotation = Quaternion.Lerp(startRot, targetRot, tiltCurve.Evaluate(t));

            yield return null;
        }
    }

}
