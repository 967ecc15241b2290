/*
 * Plays a falling star over and over in a coroutine that Start begins and that never ends. After a
 * random wait, the star moves along a randomized local path while a curve scales both the star and
 * its trail width. The routine then waits out the trail, turns the whole object to face away from
 * the character with a random yaw offset, and hides the star before the next wait.
 */
using UnityEngine;
using System.Collections;
using PlaygroundSplines;

public class TopFloorCorridorFallingStar : MonoBehaviour {

    public Transform starObject;
    public TrailRenderer starTrail;

    public Vector2 fallDuration;
    public Vector2 fallInterval;

    public Vector2 fallDistanceRangeY;
    public Vector2 fallDistanceRangeX;

    public float trailWidth;

    public AnimationCurve scaleCurve;

    public Transform characterTransform;
    public Vector2 characterRotRange;

    void Start ()
    {
        starObject.gameObject.SetActive(false);
        StartCoroutine(FallingStarRoutine());
    }

    IEnumerator FallingStarRoutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(fallInterval.x, fallInterval.y));

            Vector3 fallDistance = new Vector3(Random.Range(fallDistanceRangeX.x, fallDistanceRangeX.y),
                                               Random.Range(fallDistanceRangeY.x, fallDistanceRangeY.y),
                                               0);

            // The path is centered horizontally. For example, an x distance of 4 with a y of -3
            // moves the star from (-2, 0) to (2, -3).
            Vector3 endPos = new Vector3(fallDistance.x / 2, fallDistance.y, 0);
            Vector3 startPos = new Vector3(-(fallDistance.x / 2), 0, 0);

            starObject.gameObject.SetActive(true);

            float currentFallDuration = Random.Range(fallDuration.x, fallDuration.y);

            float t = 0;

            while (t <= 1)
            {
                // t can go past 1 on the last frame, so the lerp clamps there while the scale
                // curve is evaluated slightly beyond 1.
                t += Time.deltaTime / currentFallDuration;

                starObject.localPosition = Vector3.Lerp(startPos, endPos, t);
                starObject.localScale = Vector3.one * scaleCurve.Evaluate(t);

                starTrail.widthMultiplier = scaleCurve.Evaluate(t) * trailWidth;

                yield return null;
            }

            // Waiting for the trail time lets the trail fade out before the star is hidden.
            yield return new WaitForSeconds(starTrail.time);

            // The new facing takes effect on the next fall, not on the one that just ended.
            transform.rotation = Quaternion.Euler(0.0f, characterTransform.eulerAngles.y + 180 + Random.Range(characterRotRange.x, characterRotRange.y), 0.0f);

           starObject.gameObject.SetActive(false);
        }
    }

}
