/*
 * Receives animation events from the monster's Animator and forwards them to LabMonsterSound or to
 * the mixing controller. Start caches the monster and its sound component, so events are handled
 * only after Start has run. ApplyMixResultOnMonsterEvent is the point at which a queued potion mix
 * is actually applied, which ties the transformation to a frame of the throw animation.
 */
using UnityEngine;

public class LabMonsterAnimationEvents : MonoBehaviour
{
    private LabMonster _monster;
	private LabMonsterSound _monsterSound;

	//----------------------------------------------------------------------------------------
	public void Start()
	{
		_monster = RootBehaviour<Game>.Instance.laboratoryRoom.labMonster;
		_monsterSound = _monster.GetComponent<LabMonsterSound>();
	}
	
	//----------------------------------------------------------------------------------------
    public void PlayHit(string e)
    {
        _monsterSound.PlayHit(e);
    }
	
	//----------------------------------------------------------------------------------------
    public void MonsterMove(string e)
    {
        _monsterSound.MonsterMove(e);
    }

	//----------------------------------------------------------------------------------------
    public void AtTable(string e)
    {
        _monsterSound.AtTable(e);
    }
	
	//----------------------------------------------------------------------------------------
    public void IdleLoop(string e)
    {
        _monsterSound.IdleLoop(e);
    }
	
	//----------------------------------------------------------------------------------------
    public void Reaction(string e)
    {
        _monsterSound.Reaction(e);
    }
    
    //----------------------------------------------------------------------------------------
    public void Wave()
    {
	    // Plays the "happy" reaction sound; the animator's Wave trigger is the animation that
	    // leads here.
	    _monsterSound.Reaction("happy");
    }

	//----------------------------------------------------------------------------------------
    public void PlayTransformationSound(string e)
    {
        // Plays the mix sound first and then the poof sound.
        _monsterSound.ApplyMixOnMonster(e);
        _monsterSound.PlayPoof();
    }
	
	//----------------------------------------------------------------------------------------
	public void ApplyMixResultOnMonsterEvent(string e)
	{
		// The event string is ignored; each call applies at most one pending mix from the
		// controller's queue.
		RootBehaviour<Game>.Instance.laboratoryRoom.mixingController.ApplyMixResultOnMonster();
	}
}
