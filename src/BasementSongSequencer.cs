/*
 * Drives the basement song: looping instrument layers that play in step, plus a switcher that
 * moves between track bundles when a spin control turns. Setup gives each Instrument-type track an
 * AudioSource on this GameObject, then initializes the switcher, which preloads and switches in
 * the starting bundle. Each LateTick the switcher waits for the current bundle's clips to load and
 * calls PlaySource on each track with one shared play head, then runs the spin transition.
 * Per-track updates run only after that start. Tracks and switcher share state through
 * InstrumentTrackObject instances, whose dirty flags the tracks push to the sources and mixer.
 */
using UnityEngine;
using UnityEngine.Audio;

public class BasementSongSequencer : MasterBehaviour
{
    /// <summary>
    /// One mixer-routed layer; only the Instrument type gets its own AudioSource, so
    /// the other types leave _source null.
    /// </summary>
    [System.Serializable]
    public class InstrumentTrack
    {
        public string name = "Track";
        public InstrumentTrackObject trackObject;

        private AudioSource _source;
        private AudioMixer _audioMixer;
        private float _audioTime;
        private float _previousAudioTime;
        private float _audioTimeNormalized;
        private float _audioProgressionDelta;

        /// <summary>
        /// Caches the mixer behind the track's mixer group so FrameUpdate can set exposed
        /// parameters; a track with no mixer group keeps _audioMixer null and skips every mixer
        /// update.
        /// </summary>
        public void Initialize(GameObject sourceObject)
        {
            if (trackObject.mixerGroup != null)
            {
                _audioMixer = trackObject.mixerGroup.audioMixer;
            }

            if(trackObject.instrumentType == InstrumentTrackObject.InstrumentType.Instrument)
            {
                // The source is added to the shared sourceObject, so every Instrument track puts
                // its own AudioSource on the same GameObject. It starts silent, 2D and looping,
                // and is handed to trackObject.
                _source = sourceObject.AddComponent<AudioSource>();
                _source.outputAudioMixerGroup = trackObject.mixerGroup;
                _source.loop = true;
                _source.playOnAwake = false;
                _source.spatialBlend = 0f;
                _source.volume = 0f;
                trackObject.audioSource = _source;
            }
        }
        
        public void FrameUpdate()
        {
            //Pasa el audio time del audio source a la variable de tiempo del script

            if (trackObject.instrumentType == InstrumentTrackObject.InstrumentType.Instrument && _source.isPlaying)
            {
                _audioTime = _source.time;

                // When time moved forward, the delta is the clip's own advance. After a loop, e.g.
                // from 59.9 back to 0.05, the difference would be negative, so the frame delta is
                // used instead.
                if (_audioTime > _previousAudioTime)
                {
                    _audioProgressionDelta = _audioTime - _previousAudioTime;
                }
                else
                {
                    _audioProgressionDelta = Time.deltaTime;
                }

                _previousAudioTime = _audioTime;

                // Fraction through the clip, e.g. 15 s into a 60 s clip gives 0.25.
                _audioTimeNormalized = _audioTime / _source.clip.length;

                // Markers advance only while the source plays and marker data exists.
                if (trackObject.audioMarkerData != null)
                {
                    trackObject.AudioMarkerUpdate();
                }
            }

            //Actualiza datos a Music Player
            if (trackObject._audioVolumeIsDirty)
            {
                // Each value reaches the source or mixer once per change: it is written and then
                // its flag is cleared, so unchanged values are not rewritten every frame.
                _source.volume = trackObject.audioVolume;
                trackObject._audioVolumeIsDirty = false;
            }

            //Actualiza efectos al mixer
            if (_audioMixer != null)
            {
                if (trackObject._masterPitchIsDirty)
                {
                    _audioMixer.SetFloat("MasterPitch", trackObject.masterPitch);
                    trackObject._masterPitchIsDirty = false;
                }

                if (trackObject._masterHigpassIsDirty)
                {
                    // Filter values are scaled by 22000 before reaching the mixer, e.g. 0.5
                    // becomes 11000. MasterPitch and FlangeDepth are passed unscaled.
                    _audioMixer.SetFloat("MasterHighpass", trackObject.masterHighpass * 22000f);
                    trackObject._masterHigpassIsDirty = false;
                }

                if (trackObject._masterLowpassIsDirty)
                {
                    _audioMixer.SetFloat("MasterLowpassAdvanced", trackObject.masterLowpass * 22000f);
                    trackObject._masterLowpassIsDirty = false;
                }

                if (trackObject._flangeDepthIsDirty)
                {
                    _audioMixer.SetFloat("FlangeDepth", trackObject.flangeDepth);
                    trackObject._flangeDepthIsDirty = false;
                }

                if (trackObject._muffleBassIsDirty)
                {
                    _audioMixer.SetFloat("MuffleBass", trackObject.muffleBass * 22000f);
                    trackObject._muffleBassIsDirty = false;
                }

                // Clip pitch sits inside the mixer check, so it is applied only to tracks that
                // have a mixer group.
                if (trackObject._clipPitchIsDirty)
                {
                    _source.pitch = trackObject.clipPitch;
                    trackObject._clipPitchIsDirty = false;
                }
                    
            }
        }

        /// <summary>
        /// Restarts the source from zero, then seeks to the play head wrapped by clip length, e.g.
        /// 70 s on a 60 s clip lands at 10 s. Marker data is then realigned to the resulting sample
        /// position. Does nothing without a source or clip.
        /// </summary>
        public void PlaySource(float playHead)
        {
            if (_source != null && _source.clip != null)
            {
                _source.time = 0f;
                _source.Play();

                _source.time = playHead % _source.clip.length;

                if (trackObject != null)
                {
                    trackObject.SetAudioMarkersToAudioSample(_source.timeSamples);
                }
            }
            
        }

        /// <summary>
        /// False for tracks without a source, which lets the sequencer's getters pass over them.
        /// </summary>
        public bool SourceIsPlaying()
        {
            if(_source == null)
            {
                return false;
            }

            return _source.isPlaying;
        }

        /// <summary>
        /// Returns the value cached by the last FrameUpdate, not a live read from the source.
        /// </summary>
        public float GetAudioTime()
        {
            return _audioTime;
        }

        /// <summary>
        /// Seeking is ignored while the source is stopped or absent.
        /// </summary>
        public void SetAudioTime(float time)
        {
            if (_source != null)
            {
                if (_source.isPlaying)
                {
                    _source.time = time;
                }                
            }
        }

        public float GetAudioTimeNormalized()
        {
            return _audioTimeNormalized;
        }

        public float GetAudioProgressionDelta()
        {
            return _audioProgressionDelta;
        }
    }

    /// <summary>
    /// Moves playback between track bundles when the spin control turns. A transition layer fades
    /// in with the spin and out after the switch. This class also runs the intro lowpass sweep and
    /// the halt fade-out on the master mixer.
    /// </summary>
    [System.Serializable]
    public class TrackSwitcher
    {
        [Header("Track Bundles")]
        public int currentTrackBundle;
        public TrackSwitcherBundle[] trackBundles;

        [Header("Audio Mixer")]
        public AudioMixer audioMixer;
        public AnimationCurve introLowpassCurve;
        /// <summary>
        /// Progress from 0 to 1 through introLowpassCurve, advanced one unit per second once
        /// instruments are active.
        /// </summary>
        private float _introLowpassT;

        [Header("Switch Transition")]
        public float startMixerVolume = -0.1f;
        public InteractionInstrumentSpin spinSwitch;
        public InstrumentTrackObject transitionTrackObject;
        public SAEffect transitionSoundEffect;
        public float transitionVolumeFadeOutTime = 1f;
        /// <summary>
        /// When true, the next bundle starts at the audio time of the tracks playing when the spin
        /// stops; otherwise it starts at 0.
        /// </summary>
        public bool setAudioTimeAsPreviousBundle = false;
        private float _transitionVolume;
        private bool _isTransitioning;
        /// <summary>
        /// Sampled on the first spinning frame and added to currentTrackBundle when the spin ends.
        /// </summary>
        private int _switchDirection;
        private int _previousTrackBundle;

        [System.NonSerialized]
        private BasementSongSequencer _sequencerRef;
        [System.NonSerialized]
        private BasementMonsterAnimation _monsterAnimation;
        [System.NonSerialized]
        private BasementMonsterInteraction _monsterInteraction;
        [System.NonSerialized]
        private BasementBackground _basementBackground;

        private bool _isReadyToStart;
        private bool _isReadyToPlayNext;
        /// <summary>
        /// Play head passed to PlayTracks once the next bundle is ready.
        /// </summary>
        private float _clipStartTime;
        private bool _haltTrack;
        /// <summary>
        /// Starting points captured by HaltTrack, then stepped down every frame while halted.
        /// </summary>
        private float _masterPitchOnExitCall;
        private float _masterLowpassOnExitCall;
        private float _masterVolumeOnExitCall;

        private bool isAchievTrackSwitch = false;
        /// <summary>
        /// Counts completed switches modulo 3 for tracking, independently of currentTrackBundle.
        /// </summary>
        private int trackIndex;

        /// <summary>
        /// Requires Game.Instance.basement to be set up and currentTrackBundle to be a valid index.
        /// Sets the transition layer to its starting volume, preloads and switches in the starting
        /// bundle, and sets master volume to startMixerVolume.
        /// </summary>
        public void Initialize(BasementSongSequencer sequencer)
        {
            _sequencerRef = sequencer;
            _monsterAnimation = Game.Instance.basement.basementMonster.monsterAnimation;
            _monsterInteraction = Game.Instance.basement.basementMonster.monsterInteraction;
            _basementBackground = Game.Instance.basement.backgroundManager;

            transitionTrackObject.SetAudioVolume(_transitionVolume);

            trackBundles[currentTrackBundle].PreloadAll();
            trackBundles[currentTrackBundle].SwitchAll();

            audioMixer.SetFloat("MasterVolume", startMixerVolume);
        }

        void SetAudioTimeAsPreviousBundle()
        {
        }

        public void FrameUpdate()
        {
            if (!_haltTrack)
            {
                // Until instruments are active, the lowpass is held at the curve's start.
                // Afterwards it sweeps over one second, clamped at 1, and is no longer written
                // once it reaches 1.
                if (!_monsterInteraction.instrumentsAreActive)
                {
                    audioMixer.SetFloat("MasterLowpass", introLowpassCurve.Evaluate(0f));
                }
                else
                {
                    if (_introLowpassT < 1f)
                    {
                        _introLowpassT += Time.deltaTime;
                        if (_introLowpassT > 1f)
                        {
                            _introLowpassT = 1f;
                        }
                        audioMixer.SetFloat("MasterLowpass", introLowpassCurve.Evaluate(_introLowpassT));
                    }
                }
            }

            // While halted, pitch falls by 1 per second until it reaches 0 or just below. The
            // lowpass falls by 66000 per second to a floor of 540, e.g. from 22000 in about 0.33
            // s. Volume falls by 80 per second to about -80. All three are rewritten every frame.
            if (_haltTrack)
            {
                if (_masterPitchOnExitCall > 0f)
                {
                    _masterPitchOnExitCall -= Time.deltaTime;
                }

                if (_masterLowpassOnExitCall > 540f)
                {
                    _masterLowpassOnExitCall -= 22000f * Time.deltaTime * 3f;
                }
                else
                {
                    _masterLowpassOnExitCall = 540f;
                }

                if (_masterVolumeOnExitCall > -80f)
                {
                    _masterVolumeOnExitCall -= Time.deltaTime * 80f;
                }

                audioMixer.SetFloat("MasterPitch", _masterPitchOnExitCall);
                audioMixer.SetFloat("MasterLowpass", _masterLowpassOnExitCall);
                audioMixer.SetFloat("MasterVolume", _masterVolumeOnExitCall);
            }

            // Start waits until every clip of the current bundle is loaded. If MusicPlayer is
            // playing, its time becomes the shared play head and it is stopped, so the basement
            // tracks start at that time.
            if (!_isReadyToStart)
            {
                if (IsAllTracksLoaded())
                {
                    //Starts playing track timeline
                    float musicPlayerSampleTime = 0f;
                    if(MusicPlayer.Instance != null)
                    {
                        if (MusicPlayer.Instance.IsPlaying())
                        {
                            musicPlayerSampleTime = MusicPlayer.Instance.GetMusicTime();
                            MusicPlayer.Instance.StopCurrentSong(false);
                        }
                    }

                    _sequencerRef.PlayTracks(musicPlayerSampleTime);
                    _isReadyToStart = true;
                }  
            }
            else
            {
                //Logic while it is spinning
                if (spinSwitch.IsSpinning())
                {
                    // The transition layer's volume follows the spin time on every spinning frame.
                    _transitionVolume = spinSwitch.GetCurrentSpinTime();
                    transitionTrackObject.SetAudioVolume(_transitionVolume);

                    // Runs once per spin. It preloads the bundle in the spin direction (wrapped),
                    // clears the ready flag, and starts the effect, brain reaction and background
                    // switch for that bundle.
                    if (!_isTransitioning)
                    {
                        _switchDirection = spinSwitch.GetSpinDirection();

                        int nextBundleIndex = ClampedTrackBundleIndex(currentTrackBundle + _switchDirection);

                        trackBundles[nextBundleIndex].PreloadAll();
                        _isReadyToPlayNext = false;

                        AudioManager.PlayEffect(transitionSoundEffect, 0f, -1f, -1f);

                        //Animations
                        BasementMonsterAnimation.BaseAnimationState brainAnimState = BasementMonsterAnimation.BaseAnimationState.IdleBounceSmall;
                        // Bundle index 1 gets the medium bounce, 2 the large, and any other index
                        // the small.
                        if(nextBundleIndex == 1)
                        {
                            brainAnimState = BasementMonsterAnimation.BaseAnimationState.IdleBounceMedium;
                        }else if(nextBundleIndex == 2)
                        {
                            brainAnimState = BasementMonsterAnimation.BaseAnimationState.IdleBounceLarge;
                        }
                        _monsterAnimation.SpinBrainReaction(brainAnimState);
                        _monsterInteraction.BrainReset();

                        _basementBackground.StartSwitchTrack(trackBundles[nextBundleIndex].starPattern01);
                    }
                    _isTransitioning = true;
                }
                else
                {
                    //Logic when it stopped spinning
                    if (_transitionVolume > 0f)
                    {
                        // The first non-spinning frame commits the move and records the start time
                        // before any track is switched, e.g. from bundle 2 spinning +1 with three
                        // bundles, it wraps to 0.
                        if (_isTransitioning)
                        {
                            _previousTrackBundle = currentTrackBundle;
                            currentTrackBundle += _switchDirection;
                            currentTrackBundle = ClampedTrackBundleIndex(currentTrackBundle);
                            _clipStartTime = setAudioTimeAsPreviousBundle ? _sequencerRef.GetCurrentAudioTime() : 0f;
                        }
                        _isTransitioning = false;

                        // The switch is retried every frame until the new bundle is loaded and no
                        // level transition is running.
                        if (!_isReadyToPlayNext)
                        {
                            if (IsAllTracksLoaded())
                            {
                                if (!LevelManager.Instance.IsTransitioning())
                                {
                                    trackBundles[currentTrackBundle].SwitchAll();
                                    // Across switches trackIndex runs 1, 2, 0, 1 and so on.
                                    trackIndex++;
                                    if(trackIndex > 2)
                                    {
                                        trackIndex = 0;
                                    }
                                    Tracking.OnBasementTrackChange(trackIndex);
                                    Tracking.CatchTouches(Tracking.FeatureTouches.BrainSwitch);

                                    // The achievement call happens once per TrackSwitcher
                                    // instance.
                                    if (!isAchievTrackSwitch)
                                    {
                                        Achievements.SetAchievementCompleted(Achievements.AchievementsList.trackSwitch);
                                        isAchievTrackSwitch = true;
                                    }

                                    // Runs after the new bundle is switched in and drops only
                                    // clips the new bundle does not share.
                                    TryAudioUnload(_previousTrackBundle, currentTrackBundle);

                                    _sequencerRef.PlayTracks(_clipStartTime);
                                    _isReadyToPlayNext = true;

                                    _basementBackground.EndSwitchTrack();
                                    // canSpin is set back to true once the new bundle plays.
                                    spinSwitch.canSpin = true;
                                }  
                            }
                        }

                        // After the switch, the transition layer fades linearly, e.g. from 1 to 0
                        // over a one-second transitionVolumeFadeOutTime. Once it is clamped to 0,
                        // this branch stops running until the next spin.
                        if (_isReadyToPlayNext)
                        {
                            _transitionVolume -= Time.deltaTime / transitionVolumeFadeOutTime;
                            transitionTrackObject.SetAudioVolume(_transitionVolume);
                            if (_transitionVolume < 0f)
                            {
                                _transitionVolume = 0f;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps one step past either end: with three bundles, 3 becomes 0 and -1 becomes 2. A
        /// larger overshoot also maps to 0 or the last index, so this is not a modulo.
        /// </summary>
        int ClampedTrackBundleIndex(int newIndex)
        {
            if (newIndex > (trackBundles.Length - 1))
            {
                newIndex = 0;
            }
            else if (newIndex < 0)
            {
                newIndex = trackBundles.Length - 1;
            }
            return newIndex;
        }

        /// <summary>
        /// Unloads each from-bundle clip that the to-bundle does not reference, compared by
        /// reference. When both indices are equal, every clip matches itself and nothing is
        /// unloaded.
        /// </summary>
        void TryAudioUnload(int fromBundleIndex, int toBundleIndex)
        {
            for (int i = 0; i < trackBundles[fromBundleIndex].trackSwitcherObjects.Length; i++)
            {
                TrackSwitcherObject fromTSObject = trackBundles[fromBundleIndex].trackSwitcherObjects[i];
                bool canUnloadClip = true;
                for (int j = 0; j < trackBundles[toBundleIndex].trackSwitcherObjects.Length; j++)
                {
                    TrackSwitcherObject toTSObject = trackBundles[toBundleIndex].trackSwitcherObjects[j];
                    //If both tracks to and from are same skip
                    if(fromTSObject.switchClip == toTSObject.switchClip)
                    {
                        canUnloadClip = false;
                        break;
                    }
                }

                if (canUnloadClip)
                {
                    fromTSObject.Unload();
                }
            }
        }

        /// <summary>
        /// Checks only the current bundle; a bundle with no switcher objects counts as loaded.
        /// </summary>
        bool IsAllTracksLoaded()
        {
            for (int i = 0; i < trackBundles[currentTrackBundle].trackSwitcherObjects.Length; i++)
            {
                TrackSwitcherObject trackSwitchObject = trackBundles[currentTrackBundle].trackSwitcherObjects[i];
                AudioDataLoadState clipLoadState = trackSwitchObject.switchClip.loadState;
                if (clipLoadState != AudioDataLoadState.Loaded)
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsReadyToStart()
        {
            return _isReadyToStart;
        }

        /// <summary>
        /// Starts the fade in FrameUpdate by capturing pitch from the spin switch's track object
        /// and the mixer's current lowpass and volume. It also stops the intro lowpass update.
        /// </summary>
        public void HaltTrack()
        {
            _haltTrack = true;
            _masterPitchOnExitCall = spinSwitch.trackObject.masterPitch;
            audioMixer.GetFloat("MasterLowpass", out _masterLowpassOnExitCall);
            audioMixer.GetFloat("MasterVolume", out _masterVolumeOnExitCall);
        }
    }

    public TrackSwitcher trackSwitcher;
    public InstrumentTrack[] tracks;

    /// <summary>
    /// Every track gets its AudioSource before the switcher initializes and switches in the
    /// starting bundle.
    /// </summary>
    public override void Setup()
    {
        GameObject sourceObject = gameObject;
        
        for (int i = 0; i < tracks.Length; i++)
        {
            InstrumentTrack track = tracks[i];
            track.Initialize(sourceObject);
        }

        trackSwitcher.Initialize(this);
    }

    /// <summary>
    /// Track updates wait until the switcher has started playback. The switcher itself runs every
    /// frame so it can detect that start.
    /// </summary>
    public override void LateTick()
    {
        if (trackSwitcher.IsReadyToStart())
        {
            for (int i = 0; i < tracks.Length; i++)
            {
                InstrumentTrack track = tracks[i];
                track.FrameUpdate();
            }
        }
        

        trackSwitcher.FrameUpdate();
    }

    /// <summary>
    /// Every track seeks to the same play head, which keeps the layers in step.
    /// </summary>
    public void PlayTracks(float playHead = 0f)
    {
        for (int i = 0; i < tracks.Length; i++)
        {
            InstrumentTrack track = tracks[i];
            track.PlaySource(playHead);
        }
    }

    /// <summary>
    /// Reads from the first playing track and returns 0 when none plays; the two getters below
    /// follow the same pattern.
    /// </summary>
    public float GetCurrentAudioTime()
    {
        for (int i = 0; i < tracks.Length; i++)
        {
            InstrumentTrack track = tracks[i];
            if (track.SourceIsPlaying())
            {
                return track.GetAudioTime();
            }
        }
        return 0f;
    }

    public float GetCurrentAudioTimeNormalized()
    {
        for (int i = 0; i < tracks.Length; i++)
        {
            InstrumentTrack track = tracks[i];
            if (track.SourceIsPlaying())
            {
                return track.GetAudioTimeNormalized();
            }
        }
        return 0f;
    }

    public float GetAudioProgressionDelta()
    {
        for (int i = 0; i < tracks.Length; i++)
        {
            InstrumentTrack track = tracks[i];
            if (track.SourceIsPlaying())
            {
                return track.GetAudioProgressionDelta();
            }
        }
        return 0f;
    }

    /// <summary>
    /// Unlike the getters, this seeks every playing track.
    /// </summary>
    public void SetCurrentAudioTime(float time)
    {
        for (int i = 0; i < tracks.Length; i++)
        {
            InstrumentTrack track = tracks[i];
            if (track.SourceIsPlaying())
            {
                track.SetAudioTime(time);
            }
        }
    }

    public int GetCurrentTrack()
    {
        return trackSwitcher.currentTrackBundle;
    }

    public void HaltTrack()
    {
        trackSwitcher.HaltTrack();
    }
}
