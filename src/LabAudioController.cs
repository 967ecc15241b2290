/*
 * Drives the lab scene's audio every frame. Setup caches the current level data and the lab hub.
 * Tick first sets the music highpass cutoff from the level transition amount. It then keeps the
 * lab ambience loop playing through SimplyAudio, passing the previous source back in each time.
 * The loop's third argument is 1 when the camera is within 5 units horizontally of the lab's first
 * camera target, and 0.5 otherwise.
 */
using UnityEngine;

/// <summary>
/// Main class of handling per-scene music.
/// </summary>
public class LabAudioController : AudioController
{
    [System.NonSerialized]
    private LabAudioHub _audioHub;
    #region Privates
    
    private LevelData _currentLevelData;

    private SASource _ambienceLabSource;
    #endregion

    #region Initialization

    public override void Setup()
    {
        base.Setup();

        _currentLevelData = levelManager.GetCurrentLevel();
        _audioHub = AudioHub.lab;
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

        // The transition amount is scaled by 0.1; for example, 1 gives a cutoff of 0.1.
        musicPlayer.SetHighpassCutoff(timeLerp * 0.1f);
        

        // Only the x axis is compared, and targets must have at least one entry. A camera at x 12
        // with the target at x 9 is 3 apart, so the first branch runs.
        if (Mathf.Abs(RootBehaviour<Game>.Instance.laboratoryRoom.cameraController.mainCamera.transform.position.x - RootBehaviour<Game>.Instance.laboratoryRoom.labCCameraTargetController.targets[0].transform.position.x) < 5)
        {
            _ambienceLabSource = SingleBehaviour<SimplyAudio>.Instance.PlayLoop(AudioHub.lab.labAmbience, _ambienceLabSource, 1, 1);
        }
        else
        {
            _ambienceLabSource = SingleBehaviour<SimplyAudio>.Instance.PlayLoop(AudioHub.lab.labAmbience, _ambienceLabSource, 0.5f, 1);
        }
    }

    #endregion
}
