/*
 * Draws star constellations as lines and lets a touch show or hide them. For each constellation,
 * SetupStars builds a child GameObject with a LineRenderer through its stars and gives every star
 * a random roll, a spin speed and a SphereCollider with radius 2. It then gathers all child
 * colliders. Update, the hit test and the fade all read what SetupStars fills, so it must have run
 * first. A press that hits any gathered collider plays particles at that star, flips isVisible,
 * and fades every line's width to lineWidth or to zero.
 */
using UnityEngine;
using System.Collections;
using PlaygroundSplines;
using System.Collections.Generic;

public class TopFloorCorridorStarConstellation : MonoBehaviour 
{
    [System.Serializable]
    public class Constellation
    {
        [HideInInspector]
        public GameObject lineObject;
        [HideInInspector]
        public LineRenderer lineRenderer;
        public Transform[] stars;
        [HideInInspector]
        public float[] starsRotSpeed;
        [HideInInspector]
        public SphereCollider[] starColliders;
    }

    public float lineWidth = 1;

    public ParticleSystem touchPS;
	public Constellation[] constellations;
    public Material lineMaterial;

    public bool isVisible = true;

    /// <summary>
    /// Set only in SetupStars, to the range -15 to 15 degrees per second.
    /// </summary>
    Vector2 starsRotSpeedRange;

    public Collider[] starColliders;
    
	void Start()
	{
		SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, (STTouchPriority.CORRIDOR_OBJECT));

        // A zero duration makes t infinite on the first step, so the clamped Lerp sets the widths
        // to zero at once and the loop ends.
        if (!isVisible)
            StartCoroutine(FadeInOuteLines(isVisible, 0));
	}

    public void SetupStars()
    {
        starsRotSpeedRange = new Vector2(-15, 15);

		for (int i = 0; i < constellations.Length; i++)
		{
            // Existing line objects and renderers are reused, so calling SetupStars again does not
            // duplicate them.
            if (constellations[i].lineObject == null)
            {
                constellations[i].lineObject = new GameObject("lineObject-" + i);
                constellations[i].lineObject.transform.parent = transform;
            }

            LineRenderer thisLine = constellations[i].lineRenderer;

            if (thisLine == null)
            {
                constellations[i].lineRenderer = constellations[i].lineObject.AddComponent<LineRenderer>();
                thisLine = constellations[i].lineRenderer;
            }

                
            thisLine.material = lineMaterial;

            thisLine.widthMultiplier = lineWidth;

			Transform[] constellationStars = constellations[i].stars;

            constellations[i].starsRotSpeed = new float[constellationStars.Length];

            // Line points are world positions taken once here, so stars that move later do not
            // move the lines.
            thisLine.positionCount = constellationStars.Length;

            constellations[i].starColliders = new SphereCollider[constellationStars.Length];

            for (int j = 0; j < constellationStars.Length; j++)
			{
				// Null entries are skipped, which leaves their line point unset and their spin
				// speed at 0.
				if (constellationStars[j] != null)
				{
					thisLine.SetPosition(j, constellationStars[j].position);

                    constellationStars[j].localRotation = Quaternion.Euler(0, 0, Random.Range(0.0f, 360.0f));

                    constellations[i].starsRotSpeed[j] = Random.Range(starsRotSpeedRange.x, starsRotSpeedRange.y);

                    // A collider is added only when the star has none; the one on the star is then
                    // stored and given radius 2 either way.
                    if(constellations[i].starColliders[j] == null && constellationStars[j].gameObject.GetComponent<SphereCollider>() == null)
                        constellationStars[j].gameObject.AddComponent<SphereCollider>();

                    constellations[i].starColliders[j] = constellationStars[j].gameObject.GetComponent<SphereCollider>();
                    constellations[i].starColliders[j].radius = 2;

                }
			}
		}

        // Gathers every collider under this object, including any that are not stars, and all of
        // them count as hits.
        starColliders = gameObject.GetComponentsInChildren<Collider>();
    }

    void Update()
    {
        for (int i = 0; i < constellations.Length; i++)
        {
            Constellation thisConstellation = constellations[i];
            Transform[] constellationStars = thisConstellation.stars;

            for (int j = 0; j < constellationStars.Length; j++)
            {
                constellationStars[j].Rotate(new Vector3(0, 0, thisConstellation.starsRotSpeed[j]) * Time.deltaTime, Space.Self);
            }
        }
    }

    void OnTouch(List<STTouch> touches)
    {
        for (int i = 0; i < touches.Count; i++)
        {
            STTouch touch = touches[i];
            if (touch.State == STTouchState.Press && !touch.Used)
            {   
                if (AnyColliderHit(touch))
                {
                    isVisible = !isVisible;

                    // Ends any unfinished fade. The new fade starts from the current widths, so
                    // reversing partway through is smooth.
                    StopAllCoroutines();
                    StartCoroutine(FadeInOuteLines(isVisible, 0.3f));

                    AudioManager.PlayEffect(AudioHub.topFloorCorridorAudioHub.starSignTouch, touch);
                    break;
                }

            }
        }
    }

    bool AnyColliderHit(STTouch touche)
    {
        bool colliderHit = false;

        for (int i = 0; i < starColliders.Length; i++)
        {
            if (starColliders[i].bounds.IntersectRay(touche.ToRay()))
            {
                colliderHit = true;

                // Places the burst 0.2 units in front of the hit star, facing the same way.
                touchPS.transform.position = starColliders[i].transform.position + starColliders[i].transform.forward * 0.2f;
                touchPS.transform.rotation = starColliders[i].transform.rotation;

                touchPS.Play();
                break;
            }
        }

        return colliderHit;
    }

    IEnumerator FadeInOuteLines(bool fadeIn, float duration)
    {
        // Starting widths are captured so the fade lerps from where the lines are now, not from a
        // fixed value.
        float[] linesStartWidth = new float[constellations.Length];

        for (int i = 0; i < linesStartWidth.Length; i++)
        {
            linesStartWidth[i] = constellations[i].lineRenderer.widthMultiplier;
        }

        float t = 0;

        while (t <= 1)
        {
            t += Time.deltaTime / duration;

            for (int i = 0; i < constellations.Length; i++)
            {
                LineRenderer thisLine = constellations[i].lineRenderer;

                thisLine.widthMultiplier = Mathf.Lerp(linesStartWidth[i], fadeIn ? lineWidth : 0, t);
            }
            
            yield return null;
        }
    }
}
