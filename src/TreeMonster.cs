/*
 * In play mode, Init caches the player's transform. Setup then points the look-at component at the
 * player with a fixed offset.
 */
using UnityEngine;

public class TreeMonster : Monster
{
    public MonsterLookAt monsterLookAt;

    private Transform _playerTransform;
    private Vector3 _lookAtOffset = new Vector3(3.85f, -0.70f, -1.60f);

    public override void Init()
    {
        if (!Application.isPlaying)
            return;

        base.Init();
        InitSubComponent(ref monsterLookAt);
        _playerTransform = RootBehaviour<Game>.Instance.laboratoryCorridor.playerCharacter.transform;
    }

    public override void Setup()
    {
        monsterLookAt.LookAtTransform(_playerTransform, _lookAtOffset, 0.1f, true);
    }

    public override void Tick()
    {
        base.Tick();
    }
}
