/*
 * Mixes looping instrument tracks layered over a corridor track, fading each one in or out
 * according to a flag mask of which instruments should play. Setup fetches or creates one music
 * loop per instrument. Once the music player reports every track loaded, Tick aligns the
 * non-corridor tracks to the corridor loop's playhead and silences them. While a level load is
 * being prepared, the non-corridor tracks fade along a curve and stop, and the corridor track
 * rises toward the level's music volume; otherwise each track's target volume ramps toward
 * maxTrackVolume or zero. The puzzle methods replace the mask step by step from a puzzle track
 * asset.
 */
using UnityEngine;

public class TopFloorMusicSequencer : MasterBehaviour
{
    public bool inDebugMode;

    [Header("References")]
    public TopFloorInstrument[] topFloorInstruments;
    public TopFloorInstrument corridorInstrument;
    MusicPlayer _musicPlayer;
    LevelManager _levelManager;
    LevelData _currentLevelData;
    TopFloorPuzzleMusicTrack _currentPuzzleMusicTrack;

    [Header("Tracks Settings")]
	[EnumFlags]public TopFloorInstrumentType initialInstrumentsPlaying;
    /// <summary>
    /// Compared bitwise with each instrument's trackType in Tick; reset to
    /// initialInstrumentsPlaying in Setup and ResetPuzzleTracks, and replaced by puzzle steps.
    /// </summary>
    [EnumFlags] public TopFloorInstrumentType currentInstrumentsPlaying;
    public AnimationCurve leavingRoomFadeOut;
    /// <summary>
    /// Set after the first Tick in which the music player reports all tracks loaded, so the sync
    /// block runs once per instance.
    /// </summary>
    bool _allTracksLoaded;

    /// <summary>
    /// Ceiling for an active instrument's target volume; with fadeInTime 1.0 the rise is deltaTime
    /// per second of play, so a track goes from 0 to 0.4 in about 0.4 seconds.
    /// </summary>
    public float maxTrackVolume = 0.4f;

	public float fadeInTime = 1.0f;
	public float fadeOutTime = 1.0f;

	//each step;
	int _currentPuzzleTrackIndex = -1;

    #region Overrides
    public override void Init ()
	{
        base.Init();
	}

    public override void Setup()
    {
        base.Setup();

        _musicPlayer = SingleBehaviour<MusicPlayer>.Instance;
        _levelManager = SingleBehaviour<LevelManager>.Instance;

        _currentLevelData = _levelManager.GetCurrentLevel();

        currentInstrumentsPlaying = initialInstrumentsPlaying;

        //Create track references

        for(int a=0; a<topFloorInstruments.Length; a++)
        {
            TopFloorInstrument currTrack = topFloorInstruments[a];

            // Looks up a loop that already plays this clip, so each clip gets a single loop; a new
            // one is created below only when none exists.
            currTrack.musicLoopRef = _musicPlayer.GetMusicLoopWithAudioClip(currTrack.clip);

            //Hasn't been added to the list yet - 1st time loaded
            if(currTrack.musicLoopRef == null)
            {
                // A newly created loop starts at the instrument's current targetVolume.
                currTrack.musicLoopRef = _musicPlayer.SetMusicTrack(currTrack.clip, false);
                currTrack.musicLoopRef.volume = currTrack.targetVolume;
            }
            //Else - use existing references
        }
    }

    public override void Unsetup()
    {
        for(int a=0; a< topFloorInstruments.Length; a++)
        {
            TopFloorInstrument currTrack = topFloorInstruments[a];

            // Clears the clip on every loop except the corridor instrument's (compared by
            // reference), then drops each instrument's loop reference regardless.
            if(currTrack != corridorInstrument)
                if(currTrack.musicLoopRef != null)
                    currTrack.musicLoopRef.clip = null;

            currTrack.musicLoopRef = null;

            
        }
    }

    public override void Tick()
    {
        base.Tick();

        if (!_allTracksLoaded && _musicPlayer.IsAllTracksLoaded())
        {
            //Sync everything except the 1st track to the corridor track position
            for (int a = 0; a < topFloorInstruments.Length; a++)
            {
                TopFloorInstrument currTrack = topFloorInstruments[a];

                // Compares by clip, not by instrument reference, so any instrument sharing the
                // corridor's clip is left untouched.
                if (currTrack.clip != corridorInstrument.clip)
                {
                    // Copies the playback time, zeroes the volume so the mixing loop fades the
                    // track up from silence, and aligns the audio markers to the corridor's sample
                    // position.
                    currTrack.musicLoopRef.source.time = corridorInstrument.musicLoopRef.source.time;
                    currTrack.musicLoopRef.volume = 0.0f;
                    currTrack.SetAudioMarkersToAudioSample(corridorInstrument.musicLoopRef.source.timeSamples);
                }
            }

            _allTracksLoaded = true;
        }

        float transitionAmount = _levelManager.GetTransitionAmount();
        float m_hipass = 0;
		bool preparingToLoad = _levelManager.IsPreparingToLoadLevel();

		//PREP - Fade out
		if (preparingToLoad)
		{
            //HIGHPASS FILTER
            m_hipass = Mathf.Lerp(m_hipass, _currentLevelData.musicHighpassFrequencyOnTransition, transitionAmount);

            //Set track volume - FADE OUT
            float trackVol_out_fade = leavingRoomFadeOut.Evaluate(transitionAmount);

            for (int a = 0; a < topFloorInstruments.Length; a++)
            {
                TopFloorInstrument currTrack = topFloorInstruments[a];

                //Corridor track has nothing to do with this
                if (currTrack.clip != corridorInstrument.clip)
                {
                    //If track is currently playing
                    if (currTrack.musicLoopRef.source.isPlaying)
                    {
                        // Only the loop volume is scaled and targetVolume is kept, e.g. a target
                        // of 0.4 with a curve value of 0.5 gives 0.2.
                        currTrack.musicLoopRef.volume = currTrack.targetVolume * trackVol_out_fade;

                        //Cleanup
                        if(Mathf.Approximately(trackVol_out_fade, 0))
                        {
                            // Once the curve reaches about zero the source is stopped and its clip
                            // cleared, so on later frames isPlaying is false and the track is
                            // skipped.
                            currTrack.musicLoopRef.source.Stop();
                            currTrack.musicLoopRef.source.clip = null;
                        }
                    }
                }
            }

            //CORRIDOR TRACK - Fade back in
            if(corridorInstrument.musicLoopRef.volume < _currentLevelData.musicVolume)
            {
                //How many seconds (fadeInTime) = level volume 1.0f. Divide and multiply by time delta time
                corridorInstrument.musicLoopRef.volume = Mathf.Min(corridorInstrument.musicLoopRef.volume + (Time.deltaTime / fadeInTime), _currentLevelData.musicVolume);
            }
		} 
		else //On actual level - inverted trans amount
		{
            //HIGHPASS FILTER - fade back out
            m_hipass = Mathf.Lerp(_currentLevelData.musicHighpassFrequencyOnTransition, _currentLevelData.musicHighpassFrequency, transitionAmount);
        }

        // The cutoff follows transitionAmount scaled by 0.1, e.g. a transition amount of 0.5
        // passes 0.05.
        _musicPlayer.SetHighpassCutoff(transitionAmount * 0.1f, false);

        //Bit hardcoded - don't fade in/out any tracks when on the way out - only when we have loaded the level
        if (!preparingToLoad && !_levelManager.IsLoadingScene())
        {
            //TRACK MIXING
            //Set our track to on or off
            for (int a = 0; a < topFloorInstruments.Length; a++)
            {
                TopFloorInstrument currTrack = topFloorInstruments[a];

                // An instrument counts as active if any of its trackType flags is set in the mask.
                if((currTrack.trackType & currentInstrumentsPlaying) != 0)
                {
                    // Linear ramp: targetVolume rises by deltaTime/fadeInTime each frame, capped
                    // at maxTrackVolume, e.g. about 0.0167 per frame at 60 fps with fadeInTime 1.
                    if (currTrack.targetVolume < maxTrackVolume)
                        currTrack.targetVolume = Mathf.Min(currTrack.targetVolume + (Time.deltaTime / fadeInTime), maxTrackVolume);
                }
                else
                {
                    // Falls by deltaTime/fadeOutTime per frame and stops at zero.
                    if (currTrack.targetVolume > 0.0f)
                        currTrack.targetVolume = Mathf.Max(currTrack.targetVolume - (Time.deltaTime / fadeOutTime), 0.0f);
                }

                // Written every frame in this branch, overriding the zero set during the sync.
                currTrack.musicLoopRef.volume = currTrack.targetVolume;

                //Update audio markers AFTER we set the track volume
                currTrack.AudioMarkerUpdate();
            }
        }
        
    }
    #endregion

    #region Puzzle Tracks

    public void SetPuzzleTracks(TopFloorPuzzleMusicTrack puzzleTrack)
    {
        // In debug mode all three puzzle methods return early and leave the current mask as it is.
        if (inDebugMode)
            return;

        _currentPuzzleMusicTrack = puzzleTrack;

        // An empty puzzleMusic array leaves the mask unchanged; otherwise step 0 is applied at
        // once, and the index goes back to -1 so the next NextPuzzleTrackSequence selects step 0
        // again.
        if (puzzleTrack.puzzleMusic.Length > 0)
            currentInstrumentsPlaying = puzzleTrack.puzzleMusic[0].trackType;

        _currentPuzzleTrackIndex = -1;
    }

    public void NextPuzzleTrackSequence()
    {
        if (inDebugMode)
            return;

        // Needs SetPuzzleTracks to have stored a track first, since the track is read without a
        // guard; the index keeps growing past the end, and steps beyond the array change nothing.
        _currentPuzzleTrackIndex++;

        if (_currentPuzzleTrackIndex < _currentPuzzleMusicTrack.puzzleMusic.Length)
        {
            // The step index is written into the shared asset itself.
            _currentPuzzleMusicTrack.currentIndex = _currentPuzzleTrackIndex;

            currentInstrumentsPlaying = _currentPuzzleMusicTrack.puzzleMusic[_currentPuzzleTrackIndex].trackType;
        }
    }

    public void ResetPuzzleTracks()
    {
        if (inDebugMode)
            return;

        // The index is not reset here; SetPuzzleTracks resets it when the next track is set.
        _currentPuzzleMusicTrack = null;

        currentInstrumentsPlaying = initialInstrumentsPlaying;
    }
    #endregion
}
