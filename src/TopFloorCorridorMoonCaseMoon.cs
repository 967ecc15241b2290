/*
 * Animates a single moon case: it bobs up and down, spins two orbit dot rings, and responds to
 * touch and turn calls from the case controller. A touch raises both ring speeds to twenty times
 * their base, emits one particle, and replays a scale pulse. Each frame the speeds decay back to
 * base, and each ring's _Progress shader value follows its speed. UpdateTargetRotY lowers the
 * stored angle by 45 degrees and TurnMoon eases toward that angle, so a turn only moves the moon
 * after UpdateTargetRotY has run.
 */
using UnityEngine;
using System.Collections;

public class TopFloorCorridorMoonCaseMoon : MonoBehaviour 
{
	[HideInInspector]
	public Collider col;

    public Transform moonTransform;
    public float moonRotY;

    public ParticleSystem touchPS;

    public Transform orbitDots1;
    Renderer orbitDots1Renderer;
    float initOrbitDots1Speed = 10;
    float orbitDots1Speed = 10;

    public Transform orbitDots2;
    Renderer orbitDots2Renderer;
    float initOrbitDots2Speed = 15;
    float orbitDots2Speed = 15;

    Vector3 initPos;
    float bobStartOffset;
    public float bobAmount;
    public float bobSpeed;

    public AnimationCurve touchScaleCurve;

    float turnAmount = 45;

    void Start ()
    {
        col = GetComponent<Collider>();

        moonTransform.localRotation = Quaternion.Euler(0, moonRotY, 0);

        orbitDots1.transform.localRotation = Quaternion.Euler(0, Random.Range(0.0f, 360.0f), 0);
        orbitDots2.transform.localRotation = Quaternion.Euler(0, Random.Range(0.0f, 360.0f), 0);

        orbitDots1Renderer = orbitDots1.GetComponent<Renderer>();
        orbitDots2Renderer = orbitDots2.GetComponent<Renderer>();

        initPos = transform.localPosition;
        // A random phase keeps the cases from bobbing in step.
        bobStartOffset = Random.Range(0.0f, 10.0f);
    }

    void Update()
    {

        // move the case up and down
        transform.localPosition = initPos + Vector3.up * (Mathf.Sin((Time.time + bobStartOffset) * bobSpeed) * bobAmount);


        // setup glow orbit speed and material
        if (orbitDots1Speed > initOrbitDots1Speed)
        {
            // Clamping stops the decay at base speed. Ring 1 drops from 200 to 10 at 40 per
            // second, and ring 2 from 300 to 15 at 60 per second, so both take 4.75 seconds.
            orbitDots1Speed = Mathf.Clamp(orbitDots1Speed - Time.deltaTime * 40, initOrbitDots1Speed, Mathf.Infinity);
        }

        if (orbitDots2Speed > initOrbitDots2Speed)
        {
            orbitDots2Speed = Mathf.Clamp(orbitDots2Speed - Time.deltaTime * 60, initOrbitDots2Speed, Mathf.Infinity);
        }

        // progress is 1 at the boosted speed and 0 at base, and _Progress is 1 minus that. For
        // example, ring 1 at a speed of 105 gives 95/190 = 0.5.
        float progress = (orbitDots1Speed - initOrbitDots1Speed) / (((initOrbitDots1Speed * 20) - initOrbitDots1Speed));
        orbitDots1Renderer.material.SetFloat("_Progress", Mathf.Lerp(1, 0, progress));

        progress = (orbitDots2Speed - initOrbitDots2Speed) / (((initOrbitDots2Speed * 20) - initOrbitDots2Speed));
        orbitDots2Renderer.material.SetFloat("_Progress", Mathf.Lerp(1, 0, progress));



        if(orbitDots1)
            orbitDots1.transform.Rotate(Vector3.up * (Time.deltaTime * -orbitDots1Speed));

        if (orbitDots2)
            orbitDots2.transform.Rotate(Vector3.up * (Time.deltaTime * -orbitDots2Speed));
    }

    public void TouchMoon()
    {
        orbitDots1Speed = initOrbitDots1Speed * 20;
        orbitDots2Speed = initOrbitDots2Speed * 20;

        touchPS.Emit(1);

        // Stopping by name matches the name-based start, so a new touch restarts the scale pulse
        // from the beginning.
        StopCoroutine("TouchFeedbackRoutine");
        StartCoroutine("TouchFeedbackRoutine");
    }

    public void UpdateTargetRotY()
    {
        moonRotY -= turnAmount;
    }
    
    public void TurnMoon(AnimationCurve moonRotCurve)
    { 
        // The restarted routine takes the current rotation as its start, so an interrupted turn
        // carries on smoothly toward the new angle.
        StopCoroutine("TurnMoonRoutine");
        StartCoroutine("TurnMoonRoutine", moonRotCurve);
    }

    IEnumerator TurnMoonRoutine(AnimationCurve moonRotCurve)
    {
        Quaternion startRot = moonTransform.localRotation;
        Quaternion targetRot = Quaternion.Euler(0, moonRotY, 0);

        float t = 0;
        float duration = 0.3f;

        while (t <= 1)
        {
            t += Time.deltaTime / duration;
            // The curve maps time to blend, with t reaching about 1 after 0.3 seconds and possibly
            // overshooting slightly on the last frame.
            moonTransform.localRotation = Quaternion.Lerp(startRot, targetRot, moonRotCurve.Evaluate(t));

            yield return null;
        }
    }

    IEnumerator TouchFeedbackRoutine()
    {
        float t = 0;
        float duration = 1;

        while (t <= 1)
        {
            t += Time.deltaTime / duration;
            moonTransform.localScale = Vector3.one * touchScaleCurve.Evaluate(t);

            yield return null;
        }
    }
}
