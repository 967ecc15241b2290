/*
 * Base for top floor food items. It exposes its eating sequence through the plate object
 * interface, records whether it has jumped to a plate and which one, and can be reset for reuse.
 * TopFloorFoodManager assigns its target and calls JumpOffToPlate and Reset.
 */
using UnityEngine;

/*================================================================================================*/
public class TopFloorFoodBase : MasterBehaviour, ITopFloorPlateObject
{
	/*============================================================================================*/
	// inspector fields
	[Header("Configuration")]
	public TopFloorPlateObjectType plateObjectType;
    /// <summary>
    /// Not serialized; TopFloorFoodManager.Setup fills it from its own list.
    /// </summary>
    [System.NonSerialized] public FoodTarget foodTarget;

	[Header("Consumption")]
	public TopFloorFruitEatingSequence eatingSequence;

	/*============================================================================================*/
	// typedefs
	public enum FoodTarget
	{
		None,
		LeftTraveller,
		RightTraveller,
		Player
	}

	/*============================================================================================*/
	// memebers
	protected STTouch _touch;
	protected TopFloorPlate _targetPlate;
	/// <summary>
	/// Set by JumpOffToPlate and cleared by Reset; the manager skips food for which it is true.
	/// </summary>
	protected bool _hasJumped;
    public float eatingParticlesScaleFactor = 1f;

	/*============================================================================================*/
	// subcomponent initialization
	public override void Init()
	{
		// The eating sequence is set up here, and the pivot getters and consumption calls below
		// depend on it.
		this.InitSubComponent(ref eatingSequence);
	}

	/*============================================================================================*/
	// ITopFloorPlateObject interface
	public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    public float GetEatingParticlesScale()
    {
        return eatingParticlesScaleFactor;
    }
	
	public Transform GetAnimatedTransform()
	{
		return eatingSequence.graphicsPivot;
	}

    public Transform GetEyesPivotTransform()
    {
        return eatingSequence.eyesPivot;
    }

    public bool IsItemReady()
	{
		// Food always reports itself ready to be eaten.
		return true;
	}

	public void StartConsuming(Transform eatingPivot, bool autoConsume)
	{
		eatingSequence.StartConsumptionRitual(eatingPivot, autoConsume);
	}
	
	public void StopConsuming()
	{
		eatingSequence.StopConsumptionRitual();
	}

	public TopFloorPlateObjectType GetPlateObjectType()
	{
		return plateObjectType;
	}

	/*============================================================================================*/

	public virtual void JumpOffToPlate(TopFloorPlate plate, bool animate = true)
	{
		_hasJumped = true;
		_targetPlate = plate;
		// The plate learns about this food right away, even when the jump is animated.
		_targetPlate.SetPlateObjectForConsumptionDebug(this);
		// Without animation the food snaps to the plate; with animation this method leaves the
		// position unchanged.
		if (!animate) this.transform.position = plate.transform.position;
	}
	
	/*============================================================================================*/
	public virtual void Reset()
	{
		eatingSequence.Reset();
		// Clearing the flag lets the manager send this food to a plate again.
		_hasJumped = false;
	}

	/*============================================================================================*/
	public bool IsTouched()
	{
		return _touch != null;
	}

	/*============================================================================================*/
	public bool HasJumped()
	{
		return _hasJumped;
	}
}
