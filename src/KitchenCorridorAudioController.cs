/*
 * Plays the kitchen corridor's sounds each frame from the player's position on a rail spline.
 * Music follows the fridge door through the base helper, with pan mirrored. Three ambience layers
 * (upper, lower and lava lamps) play only outside transitions and only while their curve is above
 * zero. The corridor window runs through PlayWindowAudio. Setup must run first to cache the
 * curves, the audio hub, the first sliding window and the second door.
 */
using UnityEngine;

public class KitchenCorridorAudioController : AudioController
{
  [System.NonSerialized]
  private KitchenCorridorAudioHub _audioHub;

  private MovementControllerRail _playerMovement;

  // ambience value curves
  private SplineExtensionValueCurve _upperAmbienceCurve;
  private SplineExtensionValueCurve _lowerAmbienceCurve;
  private SplineExtensionValueCurve _windowAmbienceCurve;
  private SplineExtensionValueCurve _lavaLampsCurve;

  // shared references
	private OpenCloseInteractible _corridorWindow;
  private OpenCloseInteractible _fridgeDoor;

  //sources 
  private SASource _upperKitchenCorridorAmbienceSource;
  private SASource _lowerKitchenCorridorAmbienceSource;
  private SASource _lavaLampsSource;
  private SASource _lavaLampsFloatySource;

  /// <summary>
  /// Starts true, so no slam sounds until the window has been opened and then closed again.
  /// </summary>
  private bool _hasSlammed = true;

  private KitchenCorridor _kitchenCorridor;

  public override void Setup()
  {
    base.Setup();

    _kitchenCorridor = RootBehaviour<Game>.Instance.kitchenCorridor;
    _audioHub = _kitchenCorridor.audioHub as KitchenCorridorAudioHub;

    // Tick requires the player's movement to be a MovementControllerRail; for any other type this
    // cast gives null.
    _playerMovement = _kitchenCorridor.playerCharacter.movement as MovementControllerRail;

    _upperAmbienceCurve = _kitchenCorridor.upperAmbienceKitchen;
    _lowerAmbienceCurve = _kitchenCorridor.lowerAmbienceKitchen;
    _windowAmbienceCurve = _kitchenCorridor.ambienceWindow;
    _lavaLampsCurve = _kitchenCorridor.lavaLamps;
    _corridorWindow = _kitchenCorridor.slidingWindows[0];
    _fridgeDoor = _kitchenCorridor.doors[1];
  }

  public override void Tick()
  {
    float playerMovementTime = _playerMovement.GetPlayerSplineTime();

    // Music runs outside the transition check so its fade and song stop still apply during a level
    // change.
    MusicDoorLowPassFilter(_fridgeDoor, playerMovementTime, _kitchenCorridor.fridgeMusicVolumeCurve, _kitchenCorridor.fridgeMusicPanCurve, _kitchenCorridor.fridgeMusicLowPassCurve, true);

    if (!levelManager.IsTransitioning())
    {
      float upperAmbienceEvaluated = _upperAmbienceCurve.Evaluate(playerMovementTime);
      if(upperAmbienceEvaluated > 0f)
      {
        _upperKitchenCorridorAmbienceSource = SingleBehaviour<SimplyAudio>.Instance.PlayLoop(_audioHub.ambienceEnvironmentLoop, _upperKitchenCorridorAmbienceSource, upperAmbienceEvaluated, 1f);
      }

      float lowerAmbienceEvaluated = _lowerAmbienceCurve.Evaluate(playerMovementTime);
      if(lowerAmbienceEvaluated > 0f)
      {
        _lowerKitchenCorridorAmbienceSource = SingleBehaviour<SimplyAudio>.Instance.PlayLoop(_audioHub.lowerAmbienceEnvironmentLoop, _lowerKitchenCorridorAmbienceSource, lowerAmbienceEvaluated, 1f);
      }

      float lavaLampsEvaluated = _lavaLampsCurve.Evaluate(playerMovementTime);
      // Both lava lamp loops share one curve value, so they rise and fall together.
      if(lavaLampsEvaluated > 0f)
      {
        _lavaLampsFloatySource = SingleBehaviour<SimplyAudio>.Instance.PlayLoop(_audioHub.lavaLampFloaty, _lavaLampsFloatySource, lavaLampsEvaluated, 1f);
        _lavaLampsSource = SingleBehaviour<SimplyAudio>.Instance.PlayLoop(_audioHub.lavalampRegular, _lavaLampsSource, lavaLampsEvaluated, 1f);
      }
    }
    // Window audio runs even during transitions, unlike the ambience layers above.
    _hasSlammed = PlayWindowAudio(_corridorWindow, _hasSlammed, _windowAmbienceCurve, _playerMovement);
  }
}
