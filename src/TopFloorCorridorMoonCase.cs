/*
 * Keeps a set of moon cases and a sky moon group turned toward the player, and turns them when a
 * moon is touched. A press that is not yet used and hits a moon's collider bounds triggers that
 * moon's touch feedback. It also lowers every moon's target angle, starts a staggered turn of all
 * the moons, and turns the sky moon object by -45 degrees.
 */
using UnityEngine;
using System.Collections;
using PlaygroundSplines;
using System.Collections.Generic;

public class TopFloorCorridorMoonCase : MonoBehaviour {

    public Transform playerTransform;
    public TopFloorCorridorMoonCaseMoon[] moons;

    public Transform skyMoonGroup;
    public Transform skyMoonTurnObject;

    public AnimationCurve moonRotCurve;

    void Start ()
    {
        SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.CORRIDOR_OBJECT);
    }
	
	void Update ()
    {
        for (int i = 0; i < moons.Length; i++)
        {
            // Uses the moon's own height as the look target, so LookAt changes only the yaw.
            Vector3 lookPosition = new Vector3(playerTransform.position.x, moons[i].transform.position.y, playerTransform.position.z);
            moons[i].transform.LookAt(lookPosition);
            // After facing the player, each moon turns a further -90 degrees about its local Y.
            moons[i].transform.rotation = moons[i].transform.rotation * Quaternion.Euler(0, -90, 0);
        }

        skyMoonGroup.LookAt(playerTransform);
    }

    void OnTouch(List<STTouch> touches)
    {
        for (int i = 0; i < touches.Count; i++)
        {
            STTouch touch = touches[i];
            if(touch.State == STTouchState.Press && !touch.Used)
            {
                for (int j = 0; j < moons.Length; j++)
                {
                    if (moons[j].col.bounds.IntersectRay(touch.ToRay()))
                    {
                        OnMoonTouch(moons[j]);
                        AudioManager.PlayEffect(AudioHub.topFloorCorridorAudioHub.moonCaseTouch, touch);
                        // Stops at the first moon hit, so one press turns the moons only once,
                        // while other touches in the list are still checked.
                        break;
                    }
                }
            }
        }
    }

    void OnMoonTouch(TopFloorCorridorMoonCaseMoon touchedMoon)
    {
        touchedMoon.TouchMoon();

        for (int i = 0; i < moons.Length; i++)
        {
            moons[i].UpdateTargetRotY();
        }

        // Stops a staggered sequence that is still running, so the new one starts from the first
        // moon. Turns already under way keep running, because they are coroutines on the moon
        // components.
        StopAllCoroutines();
        StartCoroutine(TurnMoonsRoutine());

        skyMoonTurnObject.localRotation = skyMoonTurnObject.localRotation * Quaternion.Euler(0, -45, 0);
    }

    IEnumerator TurnMoonsRoutine()
    {
        for (int i = 0; i < moons.Length; i++)
        {
            moons[i].TurnMoon(moonRotCurve);
            // Each moon starts its turn 0.2 seconds after the one before it.
            yield return new WaitForSeconds(0.2f);
        }
    }

}
