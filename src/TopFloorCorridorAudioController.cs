/*
 * Plays the top floor corridor's sounds from the player's rail-spline position and the level
 * transition. Wind, downstairs and creaking-wall loops are scaled by one minus the transition
 * amount, so they fade out instead of being gated. Music follows the first door, and the first
 * sliding window runs through PlayWindowAudio. The creak plays only on frames where the player's
 * spline time has changed since the last Tick.
 */
using UnityEngine;

public class TopFloorCorridorAudioController : AudioController
{
  [System.NonSerialized]
  private TopFloorCorridorAudioHub _audioHub;

  private MovementControllerRail _playerMovement;

  // music volume and lowpass valueCurve
  private SplineExtensionValueCurve _musicVolumeValueCurve;
  private SplineExtensionValueCurve _musicPanValueCurve;
  private SplineExtensionValueCurve _musicLowpassFreqValueCurve;

  // ambience
  private SplineExtensionValueCurve _downstairsAmbienceValueCurve;
  private SplineExtensionValueCurve _windAmbienceValueCurve;

  private SplineExtensionValueCurve _creakingWallValueCurve;

  // doors and windows
  OpenCloseInteractible _topFloorDoor;

  // sources
  SASource _windAmbienceSource;
  SASource _downstairsAmbienceSource;

  SASource _creakingWallSource;

  //cache playerMovement
  float _previousPlayerSplineTime;

  SlidingDoor _corridorWindow;
  SplineExtensionValueCurve _windowAmbienceCurve;
  /// <summary>
  /// Starts false, unlike the other corridors, so a window that is already closed and moving can
  /// slam on the first frame.
  /// </summary>
  bool _hasSlammed = false;

  public override void Setup()
  {
    base.Setup();

    // get the references
    TopFloorCorridor topFloorCorridor = RootBehaviour<Game>.Instance.topFloorCorridor; 

    _audioHub = topFloorCorridor.audioHub as TopFloorCorridorAudioHub;

    _playerMovement = topFloorCorridor.playerCharacter.movement as MovementControllerRail;

    _musicVolumeValueCurve      = topFloorCorridor.musicVolumeCurve;
    _musicPanValueCurve          = topFloorCorridor.musicPanArea;
    _musicLowpassFreqValueCurve = topFloorCorridor.musicLowpassFreqArea;
    
    _windAmbienceValueCurve = topFloorCorridor.windAmbienceVolumeCurve;
    _downstairsAmbienceValueCurve = topFloorCorridor.downstairsAmbienceVolumeCurve;
    _creakingWallValueCurve = topFloorCorridor.creakingWallVolumeCurve;

    _topFloorDoor =  topFloorCorridor.doors[0];
    _corridorWindow = topFloorCorridor.slidingWindows[0];
    _windowAmbienceCurve = topFloorCorridor.ambienceWindow;
  }

  public override void Tick()
  {
    base.Tick();

    float playerMovementTime = _playerMovement.GetPlayerSplineTime();
    float transitionAmount = levelManager.GetTransitionAmount();

    // ambience
    float windAmbienceEvaluated = _windAmbienceValueCurve.Evaluate(playerMovementTime) * (1f - transitionAmount);
    // For example, curve 0.8 at transition 0.25 gives 0.6; at transition 1 the value is 0 and the
    // loop is not played.
    if(windAmbienceEvaluated > 0f)
    {
      _windAmbienceSource = AudioManager.PlayLoop(_audioHub.windAmbience, source: _windAmbienceSource, pan: 0f, volumeMultiplier: windAmbienceEvaluated);
    }

    float downstairsAmbienceEvaluated = _downstairsAmbienceValueCurve.Evaluate(playerMovementTime) * (1f - transitionAmount);
    if(downstairsAmbienceEvaluated > 0f)
    {
      _downstairsAmbienceSource = AudioManager.PlayLoop(_audioHub.downstairsAmbience, source: _downstairsAmbienceSource, pan: 0f, volumeMultiplier: downstairsAmbienceEvaluated);
    }
    MusicDoorLowPassFilter(_topFloorDoor, playerMovementTime, _musicVolumeValueCurve, _musicPanValueCurve, _musicLowpassFreqValueCurve);

    // window sliding audio
    _hasSlammed = PlayWindowAudio(_corridorWindow, _hasSlammed, _windowAmbienceCurve, _playerMovement);

    // Approximately treats tiny changes as standing still, so the creak plays only while the
    // player is actually moving.
    bool didMove = !Mathf.Approximately(_previousPlayerSplineTime, playerMovementTime);
    float creakingWallEvaluate = _creakingWallValueCurve.Evaluate(playerMovementTime) * (1f - transitionAmount);
    if(didMove && creakingWallEvaluate > 0f)
    {
      _creakingWallSource = AudioManager.PlayLoop(AudioHub.topFloorCorridorAudioHub.creakingWallLoop, source: _creakingWallSource, pan: 0f, volumeMultiplier: creakingWallEvaluate);
    }
    // Stored after use so the next Tick compares against this frame's position; the first Tick
    // compares against 0.
    _previousPlayerSplineTime = playerMovementTime;
  }
}
