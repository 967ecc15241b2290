/*
 * Shapes the title scene's music during a level transition and otherwise keeps the outdoor
 * ambience playing. Setup sets the music player's reverb and caches the current level data. While
 * the next level is being prepared, each Tick maps the transition amount through three inspector
 * curves to set the music volume, the reverb and the lowpass cutoff. When no transition is under
 * way and no scene is loading, Tick keeps requesting the ambience loop, passing the previous
 * source back in.
 */
using UnityEngine;

/// <summary>
/// Main class of handling per-scene music.
/// </summary>
public class TitleAudioController : AudioController
{
    public AnimationCurve musicVolumeCurve;
    public AnimationCurve audioReverbCurve;
    public AnimationCurve lowpassCutoffCurve;


    private SASource _outdoorAmbienceLoopSource;
    
    private LevelData _levelData;
    private bool _isMusicEnabled = true;

    #region Initialization

    public override void Setup()
    {
        SingleBehaviour<MusicPlayer>.Instance.SetReverb(0, true);
        _levelData = SingleBehaviour<LevelManager>.Instance.GetCurrentLevel();
    }

    #endregion

    #region Update method

    public override void Tick()
    {
        if (SingleBehaviour<LevelManager>.Instance.IsPreparingToLoadLevel())
        {
            float timeLerp = SingleBehaviour<LevelManager>.Instance.GetTransitionAmount();
            // The curve value is scaled by the level's music volume. For example, a curve value of
            // 0.5 and a music volume of 0.8 give 0.4.
            float targetVolume = musicVolumeCurve.Evaluate(timeLerp) * _levelData.musicVolume;
            SingleBehaviour<MusicPlayer>.Instance.SetMasterVolume(targetVolume);

            float reverbValue = audioReverbCurve.Evaluate(timeLerp);
            SingleBehaviour<MusicPlayer>.Instance.SetReverb(reverbValue, false);

            float cutoffValue = lowpassCutoffCurve.Evaluate(timeLerp);
            SingleBehaviour<MusicPlayer>.Instance.SetLowpassCutoff(cutoffValue);
        }
        else
        {
            // The ambience is requested only while no scene is loading. The stored source is left
            // as it was during loading.
            if (!SingleBehaviour<LevelManager>.Instance.IsLoadingScene())
            {
                _outdoorAmbienceLoopSource = AudioManager.PlayLoop(AudioHub.title.outdoorAmbienceLoop, _outdoorAmbienceLoopSource);
            }
        }
    }

    #endregion
}
