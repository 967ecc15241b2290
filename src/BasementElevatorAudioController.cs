/*
 * Sets the basement elevator's music every frame from the cabin height and the bottom door. It
 * keeps an elevator ambience loop going whenever no transition is running, and applies its own
 * version of the level-transition blend. Setup silences the music first and captures the current
 * level. Tick then overwrites volume, lowpass and highpass on every frame.
 */
using UnityEngine;

public class BasementElevatorAudioController : AudioController
{
  [Header("Refs")]
  public ElevatorShaft shaft;
  [Header("Volumes")]
  public AnimationCurve basementMusicVolume;
  public AnimationCurve basementMusicLowpass;
  
  private DoorBase _basementElevatorDoor;
  private BasementElevatorAudioHub _audioHub;

  private SASource _elevatorAmbienceLoopSource;

  private LevelData _currentLevelData;
  private LevelData _loadingLevelData;

  private const float MUSIC_VOLUME = 0.3f;
  private const float LOWPAS_FREQUENCY = 0.01f;

  public override void Setup()
  {
    base.Setup();

    _basementElevatorDoor = RootBehaviour<Game>.Instance.basementElevator.bottomElevatorDoor;
    _audioHub = AudioHub.basementElevator;
    _currentLevelData = levelManager.GetCurrentLevel();
    musicPlayer.SetMasterVolume(0f, 10f);
  }

  public override void Tick()
  {
    base.Tick();

    // Inverting makes the curves read 1 where the shaft reports 0. Volume is curve times 0.3 plus
    // door times 0.03, so curve 1 with the door half open gives 0.315. Lowpass is (curve + door)
    // times 0.01.
    float normalizedElevatorHeight = 1 - shaft.GetCurrentNormalizedHeight();
    float doorOpenAmount = _basementElevatorDoor.GetOpenAmount();

    float musicVolumeEvaluated = (basementMusicVolume.Evaluate(normalizedElevatorHeight) * MUSIC_VOLUME) + doorOpenAmount * 0.03f;
    float lowPassFreqEvaluated = (basementMusicLowpass.Evaluate(normalizedElevatorHeight) * LOWPAS_FREQUENCY) + doorOpenAmount * LOWPAS_FREQUENCY;
    float highFreqPassEvaluated = 0f;
    float transitionAmount = levelManager.GetTransitionAmount();

    if (levelManager.IsPreparingToLoadLevel())
    {
      _loadingLevelData = levelManager.GetLoadingLevelData();
    }

    if (!levelManager.IsTransitioning())
    {
      // The returned source is stored and passed back each frame, so the same source object is
      // reused.
      _elevatorAmbienceLoopSource = AudioManager.PlayLoop(_audioHub.elevatorAmbienceLoop, _elevatorAmbienceLoopSource, 0f);
    }

    // The loading blend is skipped while the scene itself is loading, and the else branch runs
    // instead. A non-MonsterRoom target stops the song as soon as it is playing, instead of
    // waiting for transition 1.
    if (_loadingLevelData != null && !levelManager.IsLoadingScene())
    {
      if (_loadingLevelData.levelType == LevelType.MonsterRoom)
      {
        musicVolumeEvaluated = Mathf.Lerp(musicVolumeEvaluated, _loadingLevelData.musicVolume, transitionAmount);
        lowPassFreqEvaluated = Mathf.Lerp(lowPassFreqEvaluated, _loadingLevelData.musicLowpassFrequency, transitionAmount);
        highFreqPassEvaluated = Mathf.Lerp(highFreqPassEvaluated, _loadingLevelData.musicHighpassFrequencyOnTransition, transitionAmount);
      }
      else
      {
        musicVolumeEvaluated = Mathf.Lerp(musicVolumeEvaluated, 0f, transitionAmount);
        if (musicPlayer.IsPlaying())
        {
          musicPlayer.StopCurrentSong(true);
        }
      }
    }
    else
    {
      if (transitionAmount > 0f)
      {
        highFreqPassEvaluated = Mathf.Lerp(_currentLevelData.musicHighpassFrequency, _currentLevelData.musicHighpassFrequencyOnTransition, transitionAmount);
      }
    }

    musicPlayer.SetMasterVolume(musicVolumeEvaluated, 10f);
    musicPlayer.SetLowpassCutoff(lowPassFreqEvaluated, false);
    musicPlayer.SetHighpassCutoff(highFreqPassEvaluated, false);
  }
}
