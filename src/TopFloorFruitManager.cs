/*
 * Caches the base manager's foods as fruit during Setup, so that ShowFruit can reveal every
 * fruit's graphics at once; Setup must come first.
 */
using UnityEngine;

public class TopFloorFruitManager : TopFloorFoodManager {

    private TopFloorFruit[] _fruits;

    public override void Setup()
    {
        base.Setup();
        _fruits = new TopFloorFruit[foodInfos.Length];
		for(int i = 0; i < _fruits.Length; i++){
			_fruits[i] = foodInfos[i].food as TopFloorFruit;
		}
    }
    public void ShowFruit(){
        for (int i = 0; i < _fruits.Length; i++)
        {
            _fruits[i].Show();
        }
    }

}
