/*
 * Outside level transitions, plays the lobby ambience at half volume and smooths the clock's
 * tick-tock volume toward a spline curve. In the same condition it runs window audio for every
 * sliding window. Window i pairs with ambience curve i and slam flag i.
 */
using UnityEngine;
public class LobbyAudioController : AudioController
{
  public SplineExtensionValueCurve clockVolumeCurve;
  public LobbyClock lobbyClock;

  // sources
  private SASource _ambienceLobbySource;

  LobbyAudioHub _audioHub;
  // sliding window references
  OpenCloseInteractible[] _lobbyWindows;
  SplineExtensionValueCurve[] _lobbyWindowsAmbienceCurves;
  /// <summary>
  /// One flag per window, sized in Setup. They start false, so the first close of a moving window
  /// slams.
  /// </summary>
  private bool[] _hasSlammed;

  private float _clockVolumeSmooth;

  private Lobby _lobby;

  private MovementControllerRail _playerMovement;

  public override void Setup()
  {
    base.Setup();

    _lobby = RootBehaviour<Game>.Instance.lobby;

    _playerMovement = _lobby.playerCharacter.movement as MovementControllerRail;

    _audioHub = _lobby.audioHub as LobbyAudioHub;

    _lobbyWindows = _lobby.slidingWindows;
    _lobbyWindowsAmbienceCurves = _lobby.windowAmbienceCurves;
    // windowAmbienceCurves must be at least as long as slidingWindows, because Tick indexes both
    // with the same i.
    _hasSlammed = new bool[_lobbyWindows.Length];
  }

  public override void Tick()
  {
    base.Tick();

    float playerMovementTime =  _playerMovement.GetPlayerSplineTime();
    float transitionAmount = levelManager.GetTransitionAmount();

    // ambience lobby 
    if(!levelManager.IsTransitioning())
    {
      float ambienceLobbyVolume = 0.5f;
      _ambienceLobbySource      = AudioManager.PlayLoop(_audioHub.lobbyAmbience, source: _ambienceLobbySource, pan: 0f, volumeMultiplier: ambienceLobbyVolume);

      // clock tick-tock sound level
      _clockVolumeSmooth = Mathf.Lerp(_clockVolumeSmooth, clockVolumeCurve.Evaluate(playerMovementTime), 8f * Time.deltaTime);
      lobbyClock.SetTickTockVolume(_clockVolumeSmooth);
      
      for(int i = 0; i < _lobbyWindows.Length; i++)
      {
        OpenCloseInteractible window = _lobbyWindows[i];
        SplineExtensionValueCurve windowAmbienceCurve = _lobbyWindowsAmbienceCurves[i];
        // window sliding audio
        _hasSlammed[i] = PlayWindowAudio(window, _hasSlammed[i], windowAmbienceCurve, _playerMovement);
      }
    }
  }
}
