/*
 * Plays the laboratory corridor's sounds from the player's rail-spline position. Outside
 * transitions, the environment, jungle and lamp loops follow their curves, and the first sliding
 * window goes through PlayWindowAudio. Music always follows the first door through
 * MusicDoorLowPassFilter, without mirroring the pan. Setup caches every curve, the door, the
 * window and the audio hub from the corridor, and must run before Tick.
 */
using UnityEngine;

public class LabCorridorAudioController : AudioController
{
  [System.NonSerialized]
  private LabCorridorAudioHub _audioHub;

  private MovementControllerRail _playerMovement;

  private SplineExtensionValueCurve _jungleValueCurve;
  private SASource _jungleSource;

  private SplineExtensionValueCurve _ambienceValueCurve;
  private SASource _ambienceSource;

  private SplineExtensionValueCurve _musicVolumeValueCurve;
  private SplineExtensionValueCurve _musicPanValueCurve;
  private SplineExtensionValueCurve _musicLowpassFreqValueCurve;
  private OpenCloseInteractible      _labDoor;

  private SplineExtensionValueCurve _ambienceLampCurve;
  private SASource _ambienceLampSource;

  private SplineExtensionValueCurve _ambienceWindowCurve;
  private OpenCloseInteractible _labCorridorWindow;

  /// <summary>
  /// Starts true, so the window must open and then close again before a slam can sound.
  /// </summary>
  private bool _hasSlammed = true;

  public override void Setup()
  {
    base.Setup();

    LaboratoryCorridor laboratoryCorridor     = RootBehaviour<Game>.Instance.laboratoryCorridor;

    _playerMovement     = laboratoryCorridor.playerCharacter.movement as MovementControllerRail;
    _labDoor	   	      = laboratoryCorridor.doors[0];
    
    // get the audiohub and the curves
    _audioHub = laboratoryCorridor.audioHub as LabCorridorAudioHub;

    _jungleValueCurve               = laboratoryCorridor.jungleArea;
    _ambienceValueCurve             = laboratoryCorridor.ambienceArea;

    _musicVolumeValueCurve          = laboratoryCorridor.musicArea;
    _musicPanValueCurve             = laboratoryCorridor.musicPanArea;
    _musicLowpassFreqValueCurve     = laboratoryCorridor.musicLowpassFreqArea;

    _ambienceLampCurve              = laboratoryCorridor.ambienceLamp;

    _ambienceWindowCurve            = laboratoryCorridor.ambienceWindow;

    _labCorridorWindow              = laboratoryCorridor.slidingWindows[0];
  }

  public override void Tick()
  {
    base.Tick();

    float playerMovementTime = _playerMovement.GetPlayerSplineTime();
    // ambience sounds
    if(!levelManager.IsTransitioning())
    {    
      // play ambience 
      float ambientEvaluated = _ambienceValueCurve.Evaluate(playerMovementTime);
      // Each loop is played only while its curve is above zero; otherwise PlayLoop is not called
      // that frame.
      if(ambientEvaluated > 0f)
      {
        _ambienceSource = SingleBehaviour<SimplyAudio>.Instance.PlayLoop(_audioHub.ambienceEnvironmentLoop, _ambienceSource, ambientEvaluated, 1f);
      }

      float jungleEvaluated = _jungleValueCurve.Evaluate(playerMovementTime);
      if(jungleEvaluated > 0f)
      {
        _jungleSource = SingleBehaviour<SimplyAudio>.Instance.PlayLoop(_audioHub.jungleEnvironmentLoop, _jungleSource, jungleEvaluated, 1f);
      }
      // play ambience lamp
      float lampEvaluated = _ambienceLampCurve.Evaluate(playerMovementTime);
      if(lampEvaluated > 0f)
      {
        // The lamp loop comes from the general hub, not from the corridor's hub.
        _ambienceLampSource = SingleBehaviour<SimplyAudio>.Instance.PlayLoop(AudioHub.generalHub.lampAmbience, _ambienceLampSource, lampEvaluated, 1f);
      }

      // Inside the transition check, so the slam flag keeps its last value until the transition
      // ends.
      _hasSlammed = PlayWindowAudio(_labCorridorWindow, _hasSlammed, _ambienceWindowCurve, _playerMovement);
    }

    // Outside the transition check so transition fades and song stops still apply.
    MusicDoorLowPassFilter(_labDoor, playerMovementTime, _musicVolumeValueCurve, _musicPanValueCurve, _musicLowpassFreqValueCurve,false);
  }
}
