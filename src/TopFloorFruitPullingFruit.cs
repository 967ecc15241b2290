/*
 * Turns sustained pulls on the plant bulb into food on plates. ActiveTick times how long the
 * normalised pull strength stays at 2 or more. After 1 second, or 0.1 s of a pull above 4.5, a
 * plant reacting to tapping puts all food on plates and completes the step. Otherwise one random
 * food is placed and the timer restarts, until no food can be placed. OnCompleted hides the stem
 * and places the food unless running out of food caused completion.
 */
using UnityEngine;

public class TopFloorFruitPullingFruit : TopFloorFruitPotSequenciableSubComponent
{
	private TopFloorFruitManager _fruitManager;
	private TopFloorFruitPotObjectManager _fruitPotObjectManager;
	private TopFloorPlateManager _planteManager;

	private bool _isCompleted = false;

	private float _pulledTime = 0;
	private int _pulledCount = 0;

	private float _fruitPullTimeToGoToNextStep = 1f;
	public override void Setup()
	{
		_fruitManager = Game.Instance.topFloor.fruitManager;
		_fruitPotObjectManager = Game.Instance.topFloor.fruitPotObjectManager;
		_planteManager = Game.Instance.topFloor.plateManager;

	}

	public override void OnActivated()
	{
		_fruitPotObjectManager.HideSunMoon();

		_planteManager.SetWaitingForObjects(true);

		_isCompleted = false;
		_pulledCount = 0;
	}

	public override void ActiveTick()
	{
		float normVal = fruitPot.plant.GetNormalizedBulbPulledStrength();

		if (normVal >= 2)
		{
			_pulledTime += Time.deltaTime;

			// A hard pull shortens the hold: at strength 5, only 0.1 s is needed.
			bool isHardPull = normVal > 4.5f && _pulledTime > _fruitPullTimeToGoToNextStep * 0.1f;

			if (_pulledTime > _fruitPullTimeToGoToNextStep || isHardPull)
			{
				bool isReactingToTapping = fruitPot.plant.IsReactingToTapping();

				//Reacting to tapping
				if (isReactingToTapping)
				{
					_fruitManager.PutFoodOnPlates(true);

					AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.pullingFruit_fullyGrownFruitJumpOffStemEffect);

            		fruitPot.cloudSpawner.AnimateRotation(Vector3.forward, 0f, 1f);

					SetState(TopFloorSequenceState.Completed);
				}
				else //Not reacting to tapping
				{
					// The cloud spawner turns away from the touch's screen position at z 0.
					var direction = fruitPot.plant._touch.ScreenPositionAtZ(0);
					fruitPot.cloudSpawner.AnimateRotation(-direction, 0.25f, 1f);

					TopFloorFoodBase food;
					// A false result means no food was placed, which completes the step.
					if (!_fruitManager.PutRandomFoodOnPlate(out food))
					{
						SetState(TopFloorSequenceState.Completed);
						_isCompleted = true;
					}
					else
					{
						_pulledTime = 0;
						fruitPot.plant.ReleaseTouch();
					}

					if (food != null)
					{
						Vector3 foodForward = food.transform.forward;
						// Pans by the food's forward x, and the pitch rises two note steps with
						// each fruit pulled.
						AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.pullingFruit_fullyGrownFruitJumpOffStemEffect, -foodForward.x, -1f, Utils.ComputeNotePitch(_pulledCount * 2));
						AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.growingPlant_openBulbPullCrackEffect, - foodForward.x, -1f, Utils.ComputeNotePitch(_pulledCount * 2));
						_pulledCount++;
					}
				}
			}
		}
		else
		{
			// Dropping below strength 2 resets the timer, so the hold must be continuous.
			_pulledTime = 0;
		}
	}

	public override void OnResetMagicObject()
	{
		base.OnResetMagicObject();
		_pulledTime = 0;
	}

	/// <summary>
	/// Progress toward a timed pull: for example, 0.5 s held gives 0.5.
	/// </summary>
	public float GetNormalizedSolvedTime()
	{
		return _pulledTime / _fruitPullTimeToGoToNextStep;
	}

	public override void OnCompleted()
	{
		fruitPot.plant.HideStem();

		if (!_isCompleted)
		{
			_fruitManager.PutFoodOnPlates(true);
		}
	}
}
