/*
 * Sends each command to both travelers, right first and then left, using an array that Setup
 * builds, so Setup must run before any command. Each query returns true only when both travelers
 * report finished and stops at the first one that has not.
 */
using UnityEngine;

public class TopFloorMonsterManager : MasterBehaviour
{
    public TopFloorMonster leftTraveler;
    public TopFloorMonster rightTraveler;

    private TopFloorMonster[] _travelers;


    public override void Setup()
    {
        base.Setup();

        // This order sets the order of every fanned-out call.
        _travelers = new TopFloorMonster[] { rightTraveler, leftTraveler };
    }

    public void OpeningSequence()
    {
        for (int i = 0; i < _travelers.Length; i++)
        {
            _travelers[i].monsterAnimator.OpeningSequence();
        }
    }

    public void SetIdleLow(bool idleLow)
    {
        for (int i = 0; i < _travelers.Length; i++)
        {
            _travelers[i].monsterAnimator.SetIdleLow(idleLow);
        }
    }


    public void ReactionObject()
    {
        for (int i = 0; i < _travelers.Length; i++)
        {
            _travelers[i].monsterAnimator.ReactionObject();
        }
    }


    public void ReactionOrbit(TopFloorMonsterOrbitLookDirection lookDirection)
    {
        for (int i = 0; i < _travelers.Length; i++)
        {
            _travelers[i].monsterAnimator.ReactionOrbit(lookDirection);
        }
    }


    /// <summary>
    /// If no option is given, the travelers send out their eyes.
    /// </summary>
    public void StartEating(TopFloorMonsterEatingOption eatingOption = TopFloorMonsterEatingOption.SendOutEyes)
    {
        for (int i = 0; i < _travelers.Length; i++)
        {
            _travelers[i].StartEating(eatingOption);
        }
    }

    public void StopEating()
    {
        for (int i = 0; i < _travelers.Length; i++)
        {
            _travelers[i].StopEating();
        }
    }

    public bool HasFullyStoppedEating()
    {
        for (int i = 0; i < _travelers.Length; i++)
        {
            // Returns on the first unfinished traveler, so later travelers are not queried.
            if(!_travelers[i].HasFullyStoppedEating())
                return false;
        }
        return true;
    }


    public override void Tick()
    {
        base.Tick();
    }

    public void ShowPattern()
    {
        for (int i = 0; i < _travelers.Length; i++)
        {
            _travelers[i].ShowPattern();
        }
    }

    public bool HasFullyStoppedShowingPattern()
    {
        for (int i = 0; i < _travelers.Length; i++)
        {
            // Pattern animation follows the same rule: true only once every traveler has finished.
            if (!_travelers[i].HasFullyStoppedAnimatingPatterns())
                return false;
        }
        return true;
    }

    public void SetTargetToLookAt(Transform target)
    {
        for (int i = 0; i < _travelers.Length; i++)
        {
            _travelers[i].head.SetTargetToLookAt(target);
        }
    }

    public void Reset()
    {
        for (int i = 0; i < _travelers.Length; i++)
        {
            _travelers[i].Reset();
        }
    }
}
