/*
 * Persistent music player that runs layered looping tracks in sync, a separate door-transition
 * loop and smoothed mixer effects. SetMusicTrack assigns clips to pooled MusicLoop entries. Update
 * waits until every clip is loaded, then starts them together. Setters only change targets, and
 * Update moves current values toward them each frame and writes them to the sources and the
 * AudioMixer. StopCurrentSong frees loops by clearing their clips so they can be reused.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Audio;

public class MusicPlayer : SingleBehaviour<MusicPlayer>
{
  public AudioMixer audioMixer;
  public AudioMixerGroup mixerGroup;
  
  List<MusicLoop> _currentMusicLoops;
  
  private static bool _isMusicEnabled = true;
  
  private AudioMarkerData _audioMarkerData;
  
  public AudioClip[] doorTransitioningLoop;

  // mixer data
  private const string _lowpassFreqName = "lowpassfreq";
  private const string _highpassFreqName = "highpassfreq";
  private const string _reverbName = "reverb";
  /// <summary>
  /// Normalized cutoffs 0..1 are multiplied by these to get Hertz, so 0.5 gives 11000.
  /// </summary>
  private const float _lowpassFreqMax = 22000f;
  private const float _highpassFreqMax = 22000f;
  /// <summary>
  /// Normalized reverb 0..1 is mapped linearly onto −10000..2000. For example, 0.5 gives −4000.
  /// </summary>
  private const float _reverbMin = -10000f;
  private const float _reverbMax = 2000f;
  
  // volume
  private const float _transitionMusicVolume = 0.9f;

  // parameter smoothing
  private float _lowpassFreqTarget = 1f;
  private float _highpassFreqTarget;
  private float _lowpassFreqCurrent = 1f;
  private float _highpassFreqCurrent;
  private float _reverbTarget;
  private float _reverbCurrent;
  private float _transitionLoopPitch = 1f;
  
  // flags
  private bool _isReadyToPlayTracksInSync;

  /// <summary>
  /// Next index into doorTransitioningLoop. It wraps so the clips are used in turn.
  /// </summary>
  private int _doorTransitioningLoopIndex;
  private bool _playTransitioningLoop;
  private float _transitioningLoopVolume;
  private AudioSource _transitionLoopAudioSource;
  private bool _hasLoadedTransitioningLoop;
  private float _volumeSmoothSpeed = 10f;

  private const float _volumeMin = 0.001f;
  /// <summary>
  /// Set to 1 when music is enabled and to _volumeMin when it is not. Every volume written to a
  /// source is scaled by it.
  /// </summary>
  private float _currentMusicLevelMultiplier = 1f;
  
  private bool _transitionLoopFastFadeOut;
  

  /// <summary>
  /// Survives scene loads. The pause handler is called once to read the current music setting. The
  /// transition loop gets its own silent looping source.
  /// </summary>
  void Start ()
  {
    DontDestroyOnLoad(this);
    
    OnApplicationPause(false);

    _transitionLoopAudioSource = gameObject.AddComponent<AudioSource>();
    _transitionLoopAudioSource.playOnAwake = false;
    _transitionLoopAudioSource.volume = 0;
    _transitionLoopAudioSource.loop = true;
  }

  
  /// <summary>
  /// Runs on resume. When music is off, each track's source drops straight to the minimum instead
  /// of waiting for Update.
  /// </summary>
  public void OnApplicationPause (bool paused)
  {
    if (paused == false)
    {
      // get current
      _isMusicEnabled = Game.IsMusicEnabled();

      _currentMusicLevelMultiplier = _isMusicEnabled ? 1f : _volumeMin;

      if (_isMusicEnabled == false && _currentMusicLoops != null)
      {
        for (int i = 0; i < _currentMusicLoops.Count; i++)
        {
          MusicLoop loop = _currentMusicLoops[i];
          loop.source.volume = _currentMusicLevelMultiplier;
        }
      }
    }
  }

  /// <summary>
  /// Subscription and removal are paired so the sceneLoaded handler does not outlive the enabled
  /// component.
  /// </summary>
  void OnEnable()
  {
    base.OnEnable();
    
    UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
  }


  void OnDisable()
  {
    base.OnDisable();

    UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
  }


  void OnSceneLoaded (UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
  {
	}
  
  
  void DebugSetMusicVolume(float value)
  {
    _currentMusicLevelMultiplier = value;
  }
  
  
  public void Update()
  {
    // The block keeps running after a stop request until the fade has taken the volume to zero or
    // below.
    if (_playTransitioningLoop || _transitioningLoopVolume > 0f)
    {
      // Play is delayed until the clip reports Loaded, because StartTransitioningLoop only
      // requested loading.
      if (_hasLoadedTransitioningLoop == false)
      {
        AudioDataLoadState state = _transitionLoopAudioSource.clip.loadState;
        if (state == AudioDataLoadState.Loaded)
        {
          _transitionLoopAudioSource.Play();
          _hasLoadedTransitioningLoop = true;
        }
      }
      else
      {
        if (_playTransitioningLoop && _transitioningLoopVolume < _transitionMusicVolume)
        {
          // Eases toward the transition amount times 0.9 at rate 4 × deltaTime and is capped at
          // 0.9. For example, from 0 with a target of 0.9 and deltaTime 0.02, one frame gives
          // 0.072.
          _transitioningLoopVolume = Mathf.Lerp(_transitioningLoopVolume, LevelManager.Instance.GetTransitionAmount() * _transitionMusicVolume, 4f * Time.deltaTime); 
          
          if (_transitioningLoopVolume > _transitionMusicVolume)
          {
            _transitioningLoopVolume = _transitionMusicVolume;
          }
        }
        else
        {
          if (_playTransitioningLoop == false)
          {
            // Linear fade-out. From 0.9 it takes about 3 seconds at 0.3 per second, or about 0.7
            // seconds with the fast fade.
            float factor = _transitionLoopFastFadeOut ? 1.3f : 0.3f;
            
            _transitioningLoopVolume -= Time.deltaTime * factor;
            
            // Once negative, the source is stopped and its data unloaded. The outer condition is
            // then false, so this block stops running.
            if (_transitioningLoopVolume < 0f)
            {
              _transitionLoopAudioSource.Stop();
              _transitionLoopAudioSource.clip.UnloadAudioData();
            }
          }
        }
      }
    }
    
    _transitionLoopAudioSource.volume = _transitioningLoopVolume * _currentMusicLevelMultiplier;
    
    if (_currentMusicLoops != null)
    {
      // sync
      if (_isReadyToPlayTracksInSync == false)
      {
        // Tracks added without playImmediately wait here until all are loaded, then start in the
        // same frame so their layers line up. Until then Update returns early and skips the volume
        // and mixer updates.
        if (IsAllTracksLoaded())
        {
          _isReadyToPlayTracksInSync = true;
        
          for (int i = 0; i < _currentMusicLoops.Count; i++)
          {
            MusicLoop loop = _currentMusicLoops[i];
          
            if (loop.source.clip != null)
            {
              loop.source.Play();
            }
          }
        }
        else
        {
          return;
        }
      }

      bool hasMarker = _audioMarkerData != null;
      bool hasDoneAudioMarker = false;
      
      for (int i = 0; i < _currentMusicLoops.Count; i++)
      {
        MusicLoop loop = _currentMusicLoops[i];
        
        if (loop.clip != null)
        {
          // Volume moves toward the loop's target at _volumeSmoothSpeed per second and is then
          // scaled by the music multiplier. Pan moves at 10 per second.
          loop.source.volume = Mathf.MoveTowards(loop.source.volume, loop.volume, _volumeSmoothSpeed * Time.deltaTime) * _currentMusicLevelMultiplier;
          loop.source.panStereo = Mathf.MoveTowards(loop.source.panStereo, loop.pan, 10f * Time.deltaTime);

          // Every loop that is playing passes its sample position to the marker data.
          if (hasDoneAudioMarker == false && hasMarker && loop.source.isPlaying)
          {
            _audioMarkerData.AudioMarkerUpdate(loop.source.timeSamples);
          }
        }
      }
      
      // set mix values
      _lowpassFreqCurrent = Mathf.MoveTowards(_lowpassFreqCurrent, _lowpassFreqTarget, 10f * Time.deltaTime);
      // Cutoffs move at 10 units per second, so a full 0→1 sweep takes 0.1 seconds.
      audioMixer.SetFloat(_lowpassFreqName, _lowpassFreqCurrent * _lowpassFreqMax);
      
      _highpassFreqCurrent = Mathf.MoveTowards(_highpassFreqCurrent, _highpassFreqTarget, 10f * Time.deltaTime);
      audioMixer.SetFloat(_highpassFreqName, _highpassFreqCurrent * _highpassFreqMax);
      
      // The reverb value is written only while it still differs from its target.
      if (Mathf.Approximately(_reverbCurrent, _reverbTarget) == false)
      {
        _reverbCurrent = Mathf.MoveTowards(_reverbCurrent, _reverbTarget, 10f * Time.deltaTime);
        audioMixer.SetFloat(_reverbName, Mathf.Lerp(_reverbMin, _reverbMax, _reverbCurrent));
      }
    }
  }
  
  
  /// <summary>
  /// markerData must be non-null, because its triggers are reset immediately.
  /// </summary>
  public void SetAudioMarkerData(AudioMarkerData markerData)
  {
    _audioMarkerData = markerData;
    _audioMarkerData.ResetTriggers();
  }
  
  
  /// <summary>
  /// Loops whose source has no clip are skipped. The list must exist, which holds for the only call
  /// here, inside Update's null check.
  /// </summary>
  public bool IsAllTracksLoaded()
  {
    for (int i = 0; i < _currentMusicLoops.Count; i++)
    {
      MusicLoop loop = _currentMusicLoops[i];
          
      if (loop.source.clip != null)
      {
        AudioDataLoadState state = loop.source.clip.loadState;
        if (state != AudioDataLoadState.Loaded)
        {
          // aspetto a sincronizzare tutto
          return false;
        }
      }
    }

    return true;
  }
  
  
  /// <summary>
  /// A clip already in a loop is returned as it is. A new clip takes a loop whose clip is null and
  /// a source whose clip is null, or new ones. Its volume starts at 0, so it stays silent until
  /// SetMasterVolume raises the target. Reverb is reset to its minimum.
  /// </summary>
  public MusicLoop SetMusicTrack (AudioClip clip, bool playImmediately = false)
  {
    // check if I already have that clip loaded, don't mess with it
    MusicLoop existingLoop = GetMusicLoopWithAudioClip(clip);
    if (existingLoop != null)
    {
      if (playImmediately == true)
      {
        if (existingLoop.source.isPlaying == false)
        {
          existingLoop.source.Play();
        }
      }

      return existingLoop;
    }
    
    MusicLoop loop = GetUnusedOrNewMusicLoop();

    AudioSource freeSource = GetFreeAudioSource();
    
    if (freeSource == null)
    {
      freeSource = gameObject.AddComponent<AudioSource>();
    }

    freeSource.playOnAwake = false;
    freeSource.spatialBlend = 0f;
    freeSource.loop = true;
    freeSource.outputAudioMixerGroup = mixerGroup;

    freeSource.clip = clip;
    freeSource.volume = 0f;
    
    loop.source = freeSource;
    loop.clip = clip;
    loop.volume = 0f;
    loop.pan = 0f;
    
    _reverbCurrent = 0f;
    _reverbTarget = 0f;
    audioMixer.SetFloat(_reverbName, _reverbMin);
    
    if (playImmediately == true)
    {
      // Playing immediately marks sync as ready. Otherwise the clip starts loading and Update
      // holds playback until every track is loaded.
      freeSource.Play();
      
      // non serve più aspettare che tutto sia loaded
      _isReadyToPlayTracksInSync = true;
    }
    else
    {
      // load audio without start playing
      clip.LoadAudioData();

      // rimango in attesa
      _isReadyToPlayTracksInSync = false;
    }


    if (_currentMusicLoops == null)
    {
      _currentMusicLoops = new List<MusicLoop>();
    }

    // A reused loop is already in the list, so this check keeps it from being added twice.
    if (_currentMusicLoops.Contains(loop) == false)
    {
      _currentMusicLoops.Add(loop);
    }
    
    return loop;
  }
  
  
  /// <summary>
  /// Sets source and target together so Update does not ease toward a different value.
  /// </summary>
  public void SetClipVolumeImmediately(float volume)
  {
    if (_currentMusicLoops == null)
    {
      return;
    }

    for (int i = 0; i < _currentMusicLoops.Count; i++)
    {
      MusicLoop loop = _currentMusicLoops[i];

      if (loop.clip != null)
      {
        loop.source.volume = volume;
        loop.volume = volume;
      }
    }
  }
  
  /// <summary>
  /// Matching uses ==. Passing null returns the first freed loop, if there is one.
  /// </summary>
  public MusicLoop GetMusicLoopWithAudioClip(AudioClip clip)
  {
    if (_currentMusicLoops == null || _currentMusicLoops.Count == 0)
    {
      return null;
    }

    for (int i = 0; i < _currentMusicLoops.Count; i++)
    {
      MusicLoop loop = _currentMusicLoops[i];

      if (loop.clip == clip)
      {
        return loop;
      }
    }

    return null;
  }

  
  /// <summary>
  /// Returns the playback time in seconds of the first playing loop, or 0 if none is playing.
  /// </summary>
  public float GetMusicTime()
  {
    for (int i = 0; i < _currentMusicLoops.Count; i++)
    {
      MusicLoop loop = _currentMusicLoops[i];
      if (loop.source.isPlaying)
      {
        return loop.source.time;
      }
    }

    return 0;
  }
  
  MusicLoop GetUnusedOrNewMusicLoop()
  {
    if (_currentMusicLoops == null || _currentMusicLoops.Count == 0)
    {
      return new MusicLoop();
    }

    for (int i = 0; i < _currentMusicLoops.Count; i++)
    {
      MusicLoop loop = _currentMusicLoops[i];

      // free if clip is null
      if (loop.clip == null)
      {
        return loop;
      }
    }

    return new MusicLoop();
  }

  
  AudioSource GetFreeAudioSource()
  {
    if (_currentMusicLoops == null || _currentMusicLoops.Count == 0)
    {
      return null;
    }

    for (int i = 0; i < _currentMusicLoops.Count; i++)
    {
      MusicLoop loop = _currentMusicLoops[i];

      // free if clip is null
      if (loop.source.clip == null)
      {
        return loop.source;
      }
    }

    return null;
  }
  
  
  /// <summary>
  /// Clearing both clip references frees the loop and its source for reuse by SetMusicTrack.
  /// Unloading must happen before source.clip is cleared, since the clip is read through it.
  /// </summary>
  public void StopCurrentSong(bool unloadAudioData = true)
  {
    if (_currentMusicLoops == null)
    {
      return;
    }

    for (int i = 0; i < _currentMusicLoops.Count; i++)
    {
      MusicLoop loop = _currentMusicLoops[i];
      
      if (loop.source.isPlaying || loop.source.clip != null)
      {
        loop.source.Stop();
        loop.clip = null;

        if (unloadAudioData == true && loop.source.clip != null)
        {
          loop.source.clip.UnloadAudioData();
        }
        loop.source.clip = null;
      }
    }
  }
  
  
  public bool IsPlaying()
  {
    if (_currentMusicLoops == null || _currentMusicLoops.Count == 0)
    {
      return false;
    }

    for (int i = 0; i < _currentMusicLoops.Count; i++)
    {
      if (_currentMusicLoops[i].source.isPlaying == true)
      {
        return true;
      }
    }

    return false;
  }


  /// <summary>
  /// Only sets targets. Update approaches them at smoothSpeed per second, so 0.5 takes 2 seconds to
  /// go from 0 to 1. The speed persists for later changes.
  /// </summary>
  public void SetMasterVolume(float volume, float smoothSpeed = 10f)
  {
    if (_currentMusicLoops == null || _currentMusicLoops.Count == 0)
    {
      return;
    }

    for (int i = 0; i < _currentMusicLoops.Count; i++)
    {
      _currentMusicLoops[i].volume = volume;
    }

    _volumeSmoothSpeed = smoothSpeed;
  }


  public void SetMasterPan(float pan)
  {
    if (_currentMusicLoops == null || _currentMusicLoops.Count == 0)
    {
      return;
    }

    for (int i = 0; i < _currentMusicLoops.Count; i++)
    {
      _currentMusicLoops[i].pan = pan;
    }
  }


  /// <summary>
  /// Without setImmediate only the target changes, and Update sweeps the mixer toward it.
  /// </summary>
  public void SetLowpassCutoff (float normalizedFreq, bool setImmediate = false)
  {
    _lowpassFreqTarget = normalizedFreq;
    if (setImmediate == true)
    {
      _lowpassFreqCurrent = normalizedFreq;
      audioMixer.SetFloat(_lowpassFreqName, normalizedFreq * _lowpassFreqMax);
    }
  }


  public void SetHighpassCutoff (float normalizedFreq, bool setImmediate = false)
  {
    _highpassFreqTarget = normalizedFreq;
    if (setImmediate == true)
    {
      _highpassFreqCurrent = normalizedFreq;
      audioMixer.SetFloat(_highpassFreqName, normalizedFreq * _highpassFreqMax);
    }
  }


  public void SetReverb(float normalizedReverb, bool setImmediate)
  {
    _reverbTarget = normalizedReverb;
    if (setImmediate == true)
    {
      _reverbCurrent = normalizedReverb;
      audioMixer.SetFloat(_reverbName, Mathf.Lerp(_reverbMin, _reverbMax, _reverbCurrent));
    }
  }


  public float GetCurrentLowpassCutoff()
  {
    return _lowpassFreqCurrent;
  }


  public float GetCurrentHighpassCutoff()
  {
    return _highpassFreqCurrent;
  }


  /// <summary>
  /// A new clip is chosen only if the loop is not already playing. Clips are used in turn, so with
  /// 3 clips the index goes 2 → 0. doorTransitioningLoop must not be empty, because the index wraps
  /// with a modulo by its length. Pitch is random between 0.95 and 1.02 and the start time random
  /// within the clip. The fast-fade flag is updated on every call.
  /// </summary>
  public void StartTransitioningLoop(bool doFastFade = false)
  {
    _playTransitioningLoop = true;

    if (_transitionLoopAudioSource.isPlaying == false)
    {
      _transitionLoopAudioSource.clip = doorTransitioningLoop[_doorTransitioningLoopIndex];

      _doorTransitioningLoopIndex++;
      _doorTransitioningLoopIndex = _doorTransitioningLoopIndex % doorTransitioningLoop.Length;

      _transitionLoopAudioSource.clip.LoadAudioData();
      
      _transitionLoopPitch = Random.Range(0.95f, 1.02f);
      _transitionLoopAudioSource.pitch = _transitionLoopPitch;
      _transitionLoopAudioSource.time = Random.Range(0f, _transitionLoopAudioSource.clip.length - 0.1f);

      _hasLoadedTransitioningLoop = false;
    }
    
    _transitionLoopFastFadeOut = doFastFade;
  }


  /// <summary>
  /// Only clears the request. Update handles the fade-out, stop and unload.
  /// </summary>
  public void StopTransitioningLoop()
  {
    _playTransitioningLoop = false;
  }
  
  
	void OnAudioMarker()
	{
	}
}
