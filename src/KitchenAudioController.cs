/*
 * Drives the kitchen scene's audio every frame. Setup caches the current level data, the kitchen
 * hub from AudioHub.kitchen and the kitchen room's camera controller. Tick then sets the music
 * highpass cutoff from the level transition amount and keeps the monster body noise loop going
 * while the camera is vertically close to the second camera target. Setup has to run before Tick,
 * because the proximity check reads the cached camera controller. PlayBlurp is separate: it plays
 * the burp, marks an achievement and shakes the camera.
 */
using UnityEngine;

/// <summary>
/// Main class of handling per-scene music.
/// </summary>
public class KitchenAudioController : AudioController
{
    [System.NonSerialized]
    private KitchenAudioHub _audioHub;

    #region Privates

    private LevelData _currentLevelData;
    private CameraTargetController _cameraController;

    private SASource _monsterBodyNoiseSource;
    #endregion

    #region Initialization

    public override void Setup()
    {
        base.Setup();

        _currentLevelData = levelManager.GetCurrentLevel();
        _audioHub = AudioHub.kitchen;
        _cameraController = RootBehaviour<Game>.Instance.kitchenRoom.cameraController as CameraTargetController;
    }

    #endregion

    #region Update method

    public override void Tick()
    {
        base.Tick();

        float timeLerp = levelManager.GetTransitionAmount();
        float highpassValue = 0;

        if (levelManager.IsPreparingToLoadLevel())
        {
            highpassValue = Mathf.Lerp(highpassValue, _currentLevelData.musicHighpassFrequencyOnTransition, timeLerp);
        }
        else
        {
            highpassValue = Mathf.Lerp(_currentLevelData.musicHighpassFrequencyOnTransition, _currentLevelData.musicHighpassFrequency, timeLerp);
        }

        // The cutoff is the transition amount scaled by 0.1. For example, a transition amount of
        // 0.5 sends 0.05.
        musicPlayer.SetHighpassCutoff(timeLerp * 0.1f);

        PlayMonsterBodyNoiseSoundLoop();
    }
    #endregion

    /// <summary>
    /// Plays the closer monster noise upon reaching his stomach
    /// </summary>
    private void PlayMonsterBodyNoiseSoundLoop()
    {
        // Only the vertical distance counts, and targets must hold at least two entries. Within 5
        // units the loop is requested every tick, with the previous source passed in and the
        // returned one stored.
        if (Mathf.Abs(_cameraController.mainCamera.transform.position.y - _cameraController.targets[1].transform.position.y) < 5)
        {
            _monsterBodyNoiseSource = AudioManager.PlayLoop(AudioHub.kitchen.bigMonsterBodyNoiseLoop, _monsterBodyNoiseSource);
        }
        else
        {
            // Dropping the reference means the next approach starts again from a null source.
            _monsterBodyNoiseSource = null;
        }
    }

    public void PlayBlurp()
    {
        SASource source = AudioManager.PlayEffect(AudioHub.kitchen.bigMonsterBlurp);
        Achievements.SetAchievementCompleted(Achievements.AchievementsList.burpIo);

        // A null source means nothing played, so there is no clip length to shake for. The shake
        // lasts three times the clip length; a 2 second burp shakes for 6 seconds.
        if (source != null)
        {
            //shakes camera
            RootBehaviour<Game>.Instance.kitchenRoom.cameraController.ScreenShake(source.Source.clip.length * 3, 100, 0.05f);
        }
    }

    public void PlaySlimeAnimation(string e)
    {
    }
}
