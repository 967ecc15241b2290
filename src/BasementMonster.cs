/*
 * Monster whose Init sets up its sub-components in a fixed order: bone hookup first, then
 * interaction, animation and rendering.
 */
using UnityEngine;
using UnityEngine.Audio;

public class BasementMonster : Monster
{
	[Header("References")]
	public BasementMonsterInteraction	monsterInteraction;
    public BasementMonsterAnimation     monsterAnimation;
    public BasementMonsterLookAt        monsterLookAt;
    public BasementMonsterRendering     monsterRendering;
    public BasementMonsterBoneHookup    monsterBoneHookup;

	public override void Init()
    {
        InitSubComponent(ref monsterBoneHookup);
        InitSubComponent(ref monsterInteraction);
        InitSubComponent(ref monsterAnimation);
        InitSubComponent(ref monsterRendering);
	}
}
