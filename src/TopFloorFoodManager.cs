/*
 * Keeps a list of food items, each paired with a target. Setup copies the targets onto the food,
 * and LateSetup hides every item. Later calls send items to the plate at the same index in the
 * plate manager, all at once or one per call. ResetObjects returns every item to its hidden,
 * unjumped state. Showing and hiding go through SetFoodIsActive, which subclasses may override.
 */
using UnityEngine;

/*================================================================================================*/
public class TopFloorFoodManager : MasterBehaviour
{ 
	public FoodInfo[] foodInfos;
	/// <summary>
	/// When false, SetFoodIsActive leaves each food's GameObject active state untouched.
	/// </summary>
	public bool setFoodGameObjectIsActive = true;

	/*============================================================================================*/
	[System.Serializable]
	public class FoodInfo
	{
		public TopFloorFoodBase food;
		public TopFloorFoodBase.FoodTarget target;
	}

	/*============================================================================================*/
	// Initialization, setup, destruction

	/*============================================================================================*/
	public override void Setup()
	{ 
		for (int i=0; i<foodInfos.Length; i++)
		{
			FoodInfo foodInfo = foodInfos[i];
			TopFloorFoodBase food = foodInfo.food;
			food.foodTarget = foodInfo.target;
		}
	}

	/*============================================================================================*/
	public override void LateSetup()
	{
		for (int i=0; i<foodInfos.Length; i++)
		{
			FoodInfo foodInfo = foodInfos[i];
			TopFloorFoodBase food = foodInfo.food;
			// Food starts hidden here and is shown only when it jumps to a plate.
			SetFoodIsActive(food, false);
		}
	}


	/*============================================================================================*/
	public void ResetObjects()
	{
		for (int i=0; i<foodInfos.Length; i++)
		{
			FoodInfo fi = foodInfos[i];
			TopFloorFoodBase food = fi.food;
			food.Reset();
			SetFoodIsActive(food, false);
		}
	}

	/*============================================================================================*/
	public TopFloorFoodBase GetFoodAtIndex(int index)
	{
		// Out-of-range indices, negative ones included, return null instead of throwing.
		if (index >= 0 && index < foodInfos.Length)
		{
			return foodInfos[index].food;
		}
		else
		{
			return null;
		}
	}
	
	/*============================================================================================*/
	public TopFloorFoodBase GetFoodWithTarget(TopFloorFoodBase.FoodTarget foodTarget)
	{
		// Returns the first entry with a matching target, or null when none matches.
		for (int i=0; i<foodInfos.Length; i++)
		{
			FoodInfo fi = foodInfos[i];
			if (fi.target == foodTarget)
			{
				return fi.food;
			}
		}

		return null;
	}

	/*============================================================================================*/
	public void PutFoodOnPlates(bool animateJumpOff = true)
	{
		TopFloorPlateManager pm = Game.Instance.topFloor.plateManager;
		for (int i=0; i<foodInfos.Length; i++)
		{
			FoodInfo fi = foodInfos[i];
			TopFloorFoodBase food = fi.food;
			if (!food.HasJumped())
			{
				SetFoodIsActive(food, true);
				// Food at index i always goes to plates[i], so the plate manager needs a plate at
				// every index that holds unjumped food.
				food.JumpOffToPlate(pm.plates[i], animateJumpOff);
			}
		}
	}

	/*============================================================================================*/
	public bool PutRandomFoodOnPlate(out TopFloorFoodBase jumpedOffFood)
	{
		TopFloorPlateManager pm = Game.Instance.topFloor.plateManager;
		jumpedOffFood = null;
		for (int i=0; i<foodInfos.Length; i++)
		{
			FoodInfo fi = foodInfos[i];
			TopFloorFoodBase food = fi.food;
			// Takes the first unjumped entry in array order. Example: with three entries and the
			// first two jumped, entry 2 jumps and false is returned. True only means the jumped
			// entry was not the last in the array, whatever the later entries' state.
			if (!food.HasJumped())
			{
				SetFoodIsActive(food, true);
				food.JumpOffToPlate(pm.plates[i]);
				jumpedOffFood = food;
				if(i == foodInfos.Length - 1)
					return false;
				return true;
			}
		}
		return false;
	}
	
	/*============================================================================================*/
	public virtual void SetFoodIsActive(TopFloorFoodBase food, bool isActive)
	{
		if (food != null && setFoodGameObjectIsActive)
		{
			food.gameObject.SetActive(isActive);
		}
	}
	
	/*============================================================================================*/
	public void HitGround(TopFloorFoodBase food, Vector3 position)
	{
		TopFloorPlateManager pm = Game.Instance.topFloor.plateManager;
		// Only the position is passed to the plate manager; the food itself is not passed on.
		pm.DropOnPlate(position, 1f, true);
	}
}
