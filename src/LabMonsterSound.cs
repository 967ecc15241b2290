/*
 * Maps short string subtypes to lab sound effects and plays them through AudioManager. There is
 * one public method per group of sounds (hits, movement, table, idle loops, reactions,
 * transformations), plus PlayPoof for the transformation sound. The other methods each switch on
 * their subtype and play the matching AudioHub.lab clip. The only state is the time of the last
 * happy idle, which limits that one sound to at most one play every five seconds.
 */
using UnityEngine;

public class LabMonsterSound : MasterBehaviour {
	/// <summary>
	/// Starting at 0 means a happy idle requested in the first five seconds of play is skipped.
	/// </summary>
	private float _lastHappyIdleTime = 0f;

    //--------------------------------------------------------------------------

    // state modification ------------------------------------------------------

	public void PlayPoof() {
		AudioManager.PlayEffect(AudioHub.lab.MonsterTransformation);
	}
	
	public void PlayHit(string subtype) {
		// Subtypes must match a case label exactly, letter case included; anything else plays
		// nothing.
		switch (subtype) {
			case "a" : AudioManager.PlayEffect(AudioHub.lab.monsterPokeA); break;
			case "b" : AudioManager.PlayEffect(AudioHub.lab.monsterPokeB); break;
			case "fight" : AudioManager.PlayEffect(AudioHub.lab.monsterPokeFightOff); break;
			case "hitground" : AudioManager.PlayEffect(AudioHub.lab.monsterHitGroundFall); break;
			case "hitgroundcomeback" : AudioManager.PlayEffect(AudioHub.lab.monsterFallingOverAndGettingUp); break;
			case "throwjumpcatch" : AudioManager.PlayEffect(AudioHub.lab.monsterThrowJumpCatch); break;
			case "poor" : AudioManager.PlayEffect(AudioHub.lab.monsterPoorEffect); break;
		}
	}
	
	public void MonsterMove(string subtype) {
		switch (subtype) {
			case "walkstopright" : AudioManager.PlayEffect(AudioHub.lab.monsterWalkStopRight); break;
			case "runstopleft" : AudioManager.PlayEffect(AudioHub.lab.monsterrRunStopLeft); break;
		}
	}
	
	public void AtTable(string subtype) {
		switch (subtype) {
			case "popdown" : AudioManager.PlayEffect(AudioHub.lab.monsterPopdown); break;
			case "popup" : AudioManager.PlayEffect(AudioHub.lab.monsterPopup); break;
			case "happy" : AudioManager.PlayEffect(AudioHub.lab.monsterHappy); break;
			case "surpised" : AudioManager.PlayEffect(AudioHub.lab.monsterSurprised); break;
		}
	}
	
	public void IdleLoop(string subtype) {
		switch (subtype) {
			case "a" : AudioManager.PlayEffect(AudioHub.lab.monsterIdleALoop); break;
			case "b" : AudioManager.PlayEffect(AudioHub.lab.monsterIdleBLoop); break;
			case "angry" : AudioManager.PlayEffect(AudioHub.lab.monsterIdleAngryLoop); break;
			case "happy" : {
                // Example: after one plays at 10 s, requests at 12 s and 15 s are skipped, and one
                // at 15.1 s plays and resets the time.
                if (Time.time - _lastHappyIdleTime > 5) {
                    AudioManager.PlayEffect(AudioHub.lab.monsterIdleHappyLoop);
                    _lastHappyIdleTime = Time.time;
                }
            } break;
			case "breaker" : AudioManager.PlayEffect(AudioHub.lab.monsterIdleBrakerBallDown); break;
			case "ballsdown" : AudioManager.PlayEffect(AudioHub.lab.monsterIdleBallsDownLoop); break;
		}
	}
	
	public void Reaction(string subtype) {
		switch (subtype) {
			case "armhappy" : AudioManager.PlayEffect(AudioHub.lab.monsterReactionArmHappy); break;
			case "happy" : AudioManager.PlayEffect(AudioHub.lab.monsterReactionGenHappy); break;
			case "angry" : AudioManager.PlayEffect(AudioHub.lab.monsterReactionGenAngry); break;
			case "indifferent" : AudioManager.PlayEffect(AudioHub.lab.monsterReactionGenIndifferent); break;
		}
	}
	
	public void ApplyMixOnMonster(string subtype) {
		switch (subtype) {
			case "a" : AudioManager.PlayEffect(AudioHub.lab.monsterTransformGenA); break;
			case "b" : AudioManager.PlayEffect(AudioHub.lab.monsterTransformGenB); break;
			case "c" : AudioManager.PlayEffect(AudioHub.lab.monsterTransformGenC); break;
			case "armgrow" : AudioManager.PlayEffect(AudioHub.lab.monsterTransformArmGrow); break;
		}
	}
}
