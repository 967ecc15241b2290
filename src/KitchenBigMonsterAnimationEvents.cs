/*
 * Exposes BigMonsterBlurp, which plays the blurp through the kitchen's audio controller. Start
 * looks that controller up, so the method needs Start to have run and the controller to be a
 * KitchenAudioController.
 */
using UnityEngine;

public class KitchenBigMonsterAnimationEvents : MonoBehaviour {
    private KitchenBigMonster _monster;
    private KitchenAudioController _kitchenAudioController;

    private void Start() {
        _monster = RootBehaviour<Game>.Instance.kitchenRoom.bigMonster;
        _kitchenAudioController = RootBehaviour<Game>.Instance.kitchenRoom.audioController as KitchenAudioController;
    }

    public void BigMonsterBlurp() {
        _kitchenAudioController.PlayBlurp();
    }
}
