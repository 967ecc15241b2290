/*
 * Drives one top-floor monster by delegating to its sub-components. Init registers the head, eyes,
 * orbitable, touch, renderer, animator and pattern parts, and Setup then mirrors child spin by
 * direction and looks up the plate that matches plateTarget. Orbit queries pass straight through
 * to the orbitable part, while orbit starts now and then trigger a look-around reaction.
 * StartEating and StopEating coordinate the animator, eyes and head around the plate, and
 * StartEating relies on Setup having filled _plate.
 */
using UnityEngine;

public class TopFloorMonster : Monster, ITopFloorOrbitable
{
    public TopFloorPlateTarget plateTarget;

    [Header("References")]
    private TopFloorPlate _plate;
    public Transform foodTargetAnimatedTransform;

    [Header("Configuration")]
    public int direction = 1;

    [Header("Components")]
    public TopFloorMonsterHead head;
    public TopFloorMonsterEyes eyes;
    public TopFloorOrbitable orbitable;
    public TopFloorMonsterTouch touch;
    public TopFloorMonsterRenderer monsterRenderer;
    public TopFloorMonsterAnimator monsterAnimator;
    public TopFloorMonsterPatterns monsterPatterns;

    /// <summary>
    /// Counts orbit starts down to the next look reaction, and is redrawn from 3 to 6 after each
    /// reaction.
    /// </summary>
    private int _orbitCounter = 3;
    private bool _eyesOut;

    private const float ORBIT_LOOK_MIN_TIME = 20;

    private float _orbitTimeStamp;

    [System.NonSerialized] public Collider monsterCollider;

    public override void Init()
    {
        InitSubComponent(ref head);
        InitSubComponent(ref eyes);
        InitSubComponent(ref orbitable);
        InitSubComponent(ref touch);
        InitSubComponent(ref monsterRenderer);
        InitSubComponent(ref monsterAnimator);
        InitSubComponent(ref monsterPatterns);
    }

    public override void Setup()
    {
        var rotates = trans.GetComponentsInChildren<Rotate>();
        for (var i = 0; i < rotates.Length; i++)
        {
            rotates[i].rotation *= direction;
        }
        monsterCollider = GetComponent<Collider>();
        _plate = RootBehaviour<Game>.Instance.topFloor.plateManager.GetPlate(plateTarget);
    }

    public Vector3 GetOrbitLocation()
    {
        return orbitable.GetOrbitLocation();
    }

    public Vector3 GetOrbitNormal()
    {
        return orbitable.GetOrbitNormal();
    }

    public float GetOrbitRadius()
    {
        return orbitable.GetOrbitRadius();
    }

    public Transform GetOrbitable()
    {
        return orbitable.GetOrbitable();
    }

    public void OnOrbitStart(TopFloorOrbitObject orbit)
    {
        _orbitCounter--;

        // Example: starting from 3, the third orbit start reaches 0. If the 20 second gap has not
        // passed yet, the counter keeps falling below zero and the reaction fires on the first
        // orbit start after it has.
        if (_orbitCounter <= 0 && Time.time - _orbitTimeStamp > ORBIT_LOOK_MIN_TIME)
        {
            var lookDir = (TopFloorMonsterOrbitLookDirection)(Mathf.RoundToInt(orbit.GetCurrentDir()) == 1 ? 0 : 1);
            monsterAnimator.ReactionOrbit(lookDir);
            // Integer Random.Range excludes its upper bound, so this yields 3, 4, 5 or 6.
            _orbitCounter = Random.Range(3, 7);
        }
    }

    public void OnOrbitEnd(TopFloorOrbitObject orbit)
    {
    }

    public void StartEating(TopFloorMonsterEatingOption eatingOption = TopFloorMonsterEatingOption.SendOutEyes)
    {
        var plateObject = _plate.GetPlateObject();
        var plateAnimatedTransform = plateObject.GetAnimatedTransform().transform;
        foodTargetAnimatedTransform.transform.position = plateAnimatedTransform.position;

        monsterAnimator.StartEating(eatingOption);

        // Eyes are sent to the plate only for the SendOutEyes option; with other options only the
        // animator plays.
        if (eatingOption == TopFloorMonsterEatingOption.SendOutEyes)
        {
            eyes.StartEating(plateAnimatedTransform, plateObject.GetEyesPivotTransform());
            _eyesOut = true;
        }

        head.SetTargetToLookAt(plateAnimatedTransform);
    }

    public void StopEating()
    {
        var magicObjectSelector = RootBehaviour<Game>.Instance.topFloor.magicObjectSelector;
        head.SetTargetToLookAt(magicObjectSelector.graphicsPivot);

        // Eyes are only recalled if they were sent out; they stop the animator once back in.
        if (_eyesOut)
        {
            eyes.StopEating();
        }
        else
        {
            monsterAnimator.StopEating();
        }
    }

    public void ShowPattern()
    {
        var magicObjectSelector = RootBehaviour<Game>.Instance.topFloor.magicObjectSelector;
        monsterPatterns.ShowPattern(magicObjectSelector.selectedMagicObject.magicObjectType, true);
    }

    public bool HasFullyStoppedEating()
    {
        return !monsterAnimator.isEating;
    }

    public bool HasFullyStoppedAnimatingPatterns()
    {
        return !monsterPatterns.IsAnimating();
    }

    public void Reset()
    {
        monsterAnimator.Reset();
    }
}
