/*
 * Plays a monster's voice with a pitch set by its voice type and a stereo pan set by its position
 * on screen. Setup looks up the voice characteristic in the kitchen audio hub. If none is found,
 * the play helpers return early and stay silent. PulledApart drives a looping scream whose volume
 * and pitch rise with pull strength.
 */
using System;
using UnityEngine;

[Serializable]
public class KitchenMonsterVoice : MonsterSubComponent<KitchenNodeMonster>
{
    public KitchenMonsterVoiceType voiceType;

    public int basePitchNote;

    SALoop _screamingSoundLoop;

    SASource _voiceLoopSource;

    [NonSerialized] private KitchenAudioHub _audioHub;
    [NonSerialized] private KitchenMonsterVoiceCharacteristic _voiceCharacteristic;

    Camera _camera;

    int _frameSetPan;
    Vector3 _viewportPosition;
    float _soundPan;

    float _lastTimePlayedOneShot;
    float _pitchNote;

    public override void Setup()
    {
        _audioHub = RootBehaviour<Game>.Instance.kitchenRoom.audioHub as KitchenAudioHub;

        _voiceCharacteristic = _audioHub.GetVoiceOfType(voiceType);
        if (_voiceCharacteristic != null)
        {
            _screamingSoundLoop = AudioHub.kitchen.SlimeVoiceDraggedAppart;

            int newCharacteristicID = _voiceCharacteristic.characteristicID;

            // The characteristic's ID is added to the base note, so monsters sharing a base note
            // but with different voice types sound at different pitches.
            _pitchNote = NoteSequence.GetPitchFromNote(basePitchNote + newCharacteristicID);
        }

        _camera = RootBehaviour<Game>.Instance.mainCamera;
    }

    public void PulledApart(PulledInfo pulledInfo)
    {
        // A pull strength of 2 gives a volume of 0.6 and raises the pitch by 0.5.
        float intensity = pulledInfo.pulledStrength * 0.3f;

        float randomPitchOffset = pulledInfo.pulledStrength/4;

        PlayVoiceLoop(_screamingSoundLoop, intensity, randomPitchOffset);
    }

    public void Happy()
    {
    }

    public void Hit(float hitMagnitude)
    {
    }

    public void PickedUp()
    {
    }

    public void Anticipation()
    {
    }

    public void Tickle()
    {
    }

    public void SayName()
    {
    }

    void PlayVoiceOneShot(SAEffect soundEffect, float volume, float extraPitch)
    {
        if (_voiceCharacteristic == null)
        {
            return;
        }

        // One-shots are rate-limited to one per 0.1 s, and calls inside that window are dropped.
        if (Time.time > _lastTimePlayedOneShot + 0.1f)
        {
            SetPan();
            AudioManager.PlayEffect(soundEffect, _soundPan, volume, _pitchNote + extraPitch);
            _lastTimePlayedOneShot = Time.time;
        }
    }

    void PlayVoiceLoop(SALoop soundLoop, float volume, float extraPitch)
    {
        if (_voiceCharacteristic == null)
        {
            return;
        }

        SetPan();
        // The returned source is stored and passed back on the next call, so repeated calls keep
        // working with the same loop source.
        _voiceLoopSource = AudioManager.PlayLoop(soundLoop, _voiceLoopSource, _soundPan, volume, _pitchNote + extraPitch);
    }

    void SetPan()
    {
        // The pan is computed at most once per frame. A viewport x of 0 to 1 maps to a pan of -0.4
        // to 0.4, so the screen centre gives 0.
        if (Time.frameCount != _frameSetPan)
        {
            _viewportPosition = _camera.WorldToViewportPoint(trans.position);
            _soundPan = (_viewportPosition.x - 0.5f) * 0.8f;
            _frameSetPan = Time.frameCount;
        }
    }
}
