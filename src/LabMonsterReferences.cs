/*
 * Maps a body part to a transform for other monster code, as LabMonsterMover does when placing the
 * monster. Head returns headReference and every other part returns the monster's root transform,
 * so the arm references are not returned here.
 */
using UnityEngine;

[System.Serializable]
public class LabMonsterReferences : MonsterSubComponent<LabMonster> {
	public Transform headReference;
	public Transform leftArmReference;
	public Transform rightArmReference;

	//--------------------------------------------------------------------------

    // lifecycle ---------------------------------------------------------------

    public override void Init() {
        base.Init();
    }
    
    public Transform MonsterPartToTransform(MonsterPartEnum monsterPart) {
        switch(monsterPart) {
            case MonsterPartEnum.Head: return headReference;
            default: return monster.transform;
        }
    }
}
