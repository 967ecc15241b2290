/*
 * Base class for the per-room audio controllers. Setup caches the music player, the level manager
 * and the current level data, and Tick does nothing here, so each subclass drives its own sound
 * from its own Tick. Subclasses share two helpers. PlayWindowAudio keeps one window-ambience loop
 * and one drag loop per controller instance, shared by every window it is called with, and returns
 * a slam flag that the caller must store and pass back on the next frame. MusicDoorLowPassFilter
 * turns a door's open amount, spline curves and level-transition progress into music volume, pan
 * and filter cutoffs, and pushes them to the music player on every call.
 */
using UnityEngine;

public class AudioController : MasterBehaviour
{
  [System.NonSerialized]
  protected MusicPlayer musicPlayer;
  [System.NonSerialized]
  protected LevelManager levelManager;

  private Room _baseCurrentRoom;

  private SASource _baseDragSource;
  private SASource _baseAmbienceSource;

  /// <summary>
  /// Captured once in Setup and used only for the highpass blend when no level is loading.
  /// </summary>
  private LevelData _baseCurrentLevelData;
  /// <summary>
  /// Reassigned only while the level manager reports it is preparing to load, so it keeps the last
  /// loading level on later frames.
  /// </summary>
  private LevelData _baseLoadingLevelData;

  public override void Setup()
	{
    base.Setup();
    musicPlayer = SingleBehaviour<MusicPlayer>.Instance;
    levelManager = SingleBehaviour<LevelManager>.Instance;
    _baseCurrentRoom = RootBehaviour<Game>.Instance.currentRoom;
    _baseCurrentLevelData = levelManager.GetCurrentLevel();
  }

  public override void Tick()
  {

  }

  /// <summary>
  /// Drives one sliding window's sounds for one frame and returns the updated slam flag. The flag
  /// arrives as a value parameter, so the caller must keep the result for the next call. With a
  /// null window nothing plays and the flag comes back unchanged.
  /// </summary>
  protected bool PlayWindowAudio(OpenCloseInteractible window, bool slamState, SplineExtensionValueCurve ambienceCurve = null, MovementControllerRail playerMovement = null)
  {
    if(window != null)
    {
      float openAmount = window.GetOpenAmount();
      float ambienceEvaluated = 0f;
      // When the window is open, ambience volume is the curve value at the player's spline time
      // times (base volume + open amount). For example, curve 0.5, base 0.4 and open amount 0.6
      // give 0.5. Without a curve or player movement, it falls back to the base volume alone.
      if(openAmount > 0f)
      {
        if(ambienceCurve != null && playerMovement != null)
        {
          ambienceEvaluated = ambienceCurve.Evaluate(playerMovement.GetPlayerSplineTime()) * (AudioHub.generalHub.windowAmbienceLoop.BaseVolume + openAmount);
        }
        else
        {
          ambienceEvaluated = AudioHub.generalHub.windowAmbienceLoop.BaseVolume;
        }
      }
      else
      {
        ambienceEvaluated = 0f;
      }
      // At zero or below, PlayLoop is not called this frame, which is the case whenever the window
      // is closed.
      if(ambienceEvaluated >0f)
        _baseAmbienceSource = SingleBehaviour<SimplyAudio>.Instance.PlayLoop(AudioHub.generalHub.windowAmbienceLoop, _baseAmbienceSource, ambienceEvaluated, 1f);
      
      // play slam sound
      float slamSoundVolume = AudioHub.generalHub.windowSlideEnd.BaseVolume + window.GetSpeed() * 1.3f;
      // The slam fires when the window has positive speed and has reached fully closed. Setting
      // the flag stops it repeating until the window opens again and the flag resets below. Volume
      // is base plus speed times 1.3, so speed 0.5 adds 0.65.
      if(window.GetSpeed() > 0f && openAmount <= 0f && !slamState)
      {
        AudioManager.PlayEffect(AudioHub.generalHub.windowSlideEnd, 0f, slamSoundVolume, -1f);
        slamState = true;
      }
      if(openAmount > 0f && slamState)
      {
        slamState = false;
      }

      // play sliding sound
      float windowSpeed = window.GetSpeed();
      // Speeds between -0.1 and 0.1 play no drag loop. For positive speed the fourth argument is
      // speed times 0.15 clamped to 0.2–0.3, so speed 1.6 gives 0.24.
      if(windowSpeed > 0.1f)
        _baseDragSource = SingleBehaviour<SimplyAudio>.Instance.PlayLoop(AudioHub.generalHub.windowSlideJussi, _baseDragSource, 1f,  Mathf.Clamp(Mathf.Abs(window.GetSpeed() * 0.15f), 0.2f, 0.3f));
      if(windowSpeed < -0.1f)
        _baseDragSource = SingleBehaviour<SimplyAudio>.Instance.PlayLoop(AudioHub.generalHub.windowSlideJussi, _baseDragSource, 1f,  Mathf.Clamp(window.GetSpeed() * 0.15f, -0.25f, -0.35f));
    }
    return slamState;
  }

  /// <summary>
  /// Sets music volume, pan and both filter cutoffs for one frame. Volume is the curve value plus
  /// open amount times 0.06. Lowpass is the optional curve plus open amount times 0.4, or 0.05
  /// without a curve. Pan is 0 without a curve, and outside the curve's range it takes the curve's
  /// value at 0.
  /// </summary>
  protected void MusicDoorLowPassFilter(OpenCloseInteractible door, float playerSplineTime, SplineExtensionValueCurve musicVolumeValueCurve, SplineExtensionValueCurve musicPanValueCurve = null, SplineExtensionValueCurve musicLowpassFreqValueCurve = null, bool panLeft = false)
  {
    float openAmount = door.GetOpenAmount();
    float volumeEvaluated = musicVolumeValueCurve.Evaluate(playerSplineTime) + (openAmount * 0.06f);
    float panEvaluated = musicPanValueCurve != null ? (musicPanValueCurve.IsWithin(playerSplineTime) ? musicPanValueCurve.Evaluate(playerSplineTime) : musicPanValueCurve.valueCurve.Evaluate(0f)) : 0f;
    float lowPassFreqEvaluated = musicLowpassFreqValueCurve != null ? musicLowpassFreqValueCurve.Evaluate(playerSplineTime) + (openAmount * 0.4f) : 0.05f;
    float highPassFreqEvaluated = 0f;
    float transitionAmount = levelManager.GetTransitionAmount();

    if (levelManager.IsPreparingToLoadLevel())
    {
      _baseLoadingLevelData = levelManager.GetLoadingLevelData();
    }

    // For a MonsterRoom target, every setting blends toward that level's values by transition
    // amount, with pan going to centre. For example, volume 0.4 toward 0.2 at transition 0.5 gives
    // 0.3. Any other target fades volume to zero and stops the song once the transition reaches 1.
    if (_baseLoadingLevelData != null)
    {
      if (_baseLoadingLevelData.levelType == LevelType.MonsterRoom)
      {
        volumeEvaluated = Mathf.Lerp(volumeEvaluated, _baseLoadingLevelData.musicVolume, transitionAmount);
        panEvaluated = Mathf.Lerp(panEvaluated, 0f, transitionAmount);
        lowPassFreqEvaluated = Mathf.Lerp(lowPassFreqEvaluated, _baseLoadingLevelData.musicLowpassFrequency, transitionAmount);
        highPassFreqEvaluated = Mathf.Lerp(highPassFreqEvaluated, _baseLoadingLevelData.musicHighpassFrequencyOnTransition, transitionAmount);
      }
      else
      {
        volumeEvaluated = Mathf.Lerp(volumeEvaluated, 0f, transitionAmount);
        if (Mathf.Approximately(transitionAmount, 1f))
        {
          musicPlayer.StopCurrentSong(true);
        }
      }
    }
    else
    {
      // With no loading level, highpass stays 0 until a transition starts, then blends between the
      // current level's two highpass settings.
      if (transitionAmount > 0f)
      {
        highPassFreqEvaluated = Mathf.Lerp(_baseCurrentLevelData.musicHighpassFrequency, _baseCurrentLevelData.musicHighpassFrequencyOnTransition, transitionAmount);
      }
    }
    musicPlayer.SetMasterVolume(volumeEvaluated, 10f);
    // Mirroring happens after all blending, so one curve can serve either side.
    panEvaluated = panLeft ? -panEvaluated : panEvaluated;
    musicPlayer.SetMasterPan(panEvaluated);
    musicPlayer.SetLowpassCutoff(lowPassFreqEvaluated, false);
    musicPlayer.SetHighpassCutoff(highPassFreqEvaluated, false);
  }
}
