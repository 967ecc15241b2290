/*
 * Completes the watering step once the plant bulb has collected more than one second of water,
 * then one more second of full growth. Water arrives either from rain detected over the bulb's
 * position in ActiveTick or from calls to Water. Each watered frame adds its delta time to the
 * water factor.
 */
using UnityEngine;

public class TopFloorFruitPotWatering : TopFloorFruitPotSequenciableSubComponent
{
    private bool _hasWatered = false;
    private float _waterFactor = 0;
    private float _fullyWateredTime = 0;


    /// <summary>
    /// A latch set by rain detection or by Water and cleared when ActiveTick consumes it, so each
    /// tick adds at most one frame of water.
    /// </summary>
    private bool _wateredThisFrame = false;
    private bool _triggeredRainHit = false;

    public override void OnActivated()
    {
        AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.watering_bulbAppearEffect);

        fruitPot.plant.Grow();

        _hasWatered = false;
        _triggeredRainHit = false;
        _waterFactor = 0;
        _fullyWateredTime = 0;
    }

    public override void ActiveTick()
	{
        if (!_wateredThisFrame)
        {
            TopFloorFruitPotCloud cloud = fruitPot.cloudSpawner.GetCloud();

            if (cloud != null && cloud.IsRaining() && cloud.IsRainingOver(fruitPot.plant.bulbTransform.position))
            {
                if (!_triggeredRainHit)
                {
                    _triggeredRainHit = true;
                    AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.watering_bulbRainHitEffect);
                }
                
                _wateredThisFrame = true;
            }
        }

        // After more than one second of water, the grow indicator ramps from 0.7 to 1 over one
        // more second and then the step completes. For example, 0.5 s in gives 0.85.
        if(_waterFactor > 1)
        {
            _fullyWateredTime += Time.deltaTime;
            fruitPot.plant.IncreaseGrowIndicator(Mathf.Lerp(0.7f, 1f, _fullyWateredTime / 1f),true);

            if (_fullyWateredTime > 1f)
            {
                SetState(TopFloorSequenceState.Completed);
            }
        }
        else if (_wateredThisFrame)
        {
            _wateredThisFrame = false;
            _waterFactor += Time.deltaTime;
            fruitPot.plant.IncreaseGrowIndicator(0.7f,true);
        }
	}

    private void OnWatered()
    {
        _hasWatered = true;

        fruitPot.plant.Grow();
        fruitPot.cloudSpawner.SetSpawningEnabled(false, true);

        AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.fruitPot.watering_bulbOpenDueToRainEffect);
    }

    public void Water()
    {
        _wateredThisFrame = true;
    }
    /// <summary>
    /// Runs the watered effects unless they have already run since OnActivated reset the flag.
    /// </summary>
    public override void OnCompleted()
    {
        if (!_hasWatered)
        {
            OnWatered();
        }
    }
}
