/*
 * Basement room that holds references to its monster, song sequencer, bone control, sprite,
 * background and camera managers and its particle effects. On leaving the room it sets a new skin
 * tint target on the monster and halts the song track.
 */
using UnityEngine;

public class Basement : Room
{
	[Header("System References")]
	public BasementMonster basementMonster;

	public BasementSongSequencer songSequencer;
	public BoneControlManager boneControlManager;
	public BasementSpriteManager spriteManager;
	public BasementBackground backgroundManager;
	public BasementCamera basementCamera;

	[Header("FX References")]
	public ParticleSystem touchMusicalParticles;
	public ParticleSystem teethMusicalParticles;
	public ParticleSystem brainMukusParticles;

	public override void Setup()
	{
		base.Setup();
	}

	public override void OnRoomLeave()
	{
		base.OnRoomLeave();

		basementMonster.monsterRendering.SetSkinTintTarget(1f, 0.5f);
		songSequencer.HaltTrack();
	}
}
