/*
 * Plays looping door squeaks whose loudness follows how fast a door moves. While the door moves,
 * it calls SqueakUpdate with a signed velocity and an open amount. A positive velocity starts the
 * open clip and stops the close clip, and any other value does the reverse. LateUpdate then
 * smooths the velocity into a volume scaled by a curve over the open amount. If the velocity has
 * not changed since the previous frame, LateUpdate zeroes it, so the sound fades once updates
 * stop. SqueakReset stops both sources and clears the state.
 */
using System;
using UnityEngine;

public class DoorSqueaking : SingleBehaviour<DoorSqueaking>
{
	public AnimationCurve volumeMultiplierOverOpenT;

	private AudioSource _doorSqeakingOpenSource;

	private AudioSource _doorSqeakingCloseSource;

	private float _currentVelocity;

	private float _previousVelocity;

	private float _smoothVelocity;

	private float _doorOpenAmount;

	[Header("Volume")]
	public float maxVolume = 0.35f;

	public float velocityVolume = 10f;

	[MinMaxRange(0f, 1f)]
	public Vector2 doorOpenAmountRemap = new Vector2(0.15f, 0.85f);

	[Header("Pitch")]
	[MinMaxRange(0f, 2f)]
	public Vector2 randomPitch = new Vector2(0.96f, 1.04f);

	private void Awake()
	{
		// Needs Game.Instance.currentRoom to be set before this Awake runs; both sources live on
		// this GameObject.
		AudioHub general = Game.Instance.currentRoom.audioHub.general;
		_doorSqeakingOpenSource = gameObject.AddComponent<AudioSource>();
		_doorSqeakingCloseSource = gameObject.AddComponent<AudioSource>();
		_doorSqeakingOpenSource.clip = general.doorSqueakOpenClip;
		_doorSqeakingCloseSource.clip = general.doorSqueakCloseClip;
		_doorSqeakingOpenSource.playOnAwake = false;
		_doorSqeakingCloseSource.playOnAwake = false;
	}

	private void LateUpdate()
	{
		// The same value two frames running, as when no SqueakUpdate arrived, is treated as the
		// door standing still.
		if (Mathf.Approximately(_currentVelocity, _previousVelocity))
		{
			_currentVelocity = 0f;
			_previousVelocity = 0f;
		}
		_smoothVelocity = Mathf.Lerp(_smoothVelocity, _currentVelocity, 12f * Time.deltaTime);
		float volumeMultiplier = volumeMultiplierOverOpenT.Evaluate(_doorOpenAmount);
		// Only the source matching the sign gets a positive value: smooth 0.02 with velocityVolume
		// 10 gives an open volume of 0.2 and a close volume of min(-0.2, 0.35) = -0.2.
		_doorSqeakingOpenSource.volume = Mathf.Min(_smoothVelocity * velocityVolume, maxVolume) * volumeMultiplier;
		_doorSqeakingCloseSource.volume = Mathf.Min((0f - _smoothVelocity) * velocityVolume, maxVolume) * volumeMultiplier;
		_previousVelocity = _currentVelocity;
	}

	public void SqueakReset()
	{
		_doorSqeakingOpenSource.Stop();
		_doorSqeakingCloseSource.Stop();
		_smoothVelocity = 0f;
		_currentVelocity = 0f;
		_doorOpenAmount = 0f;
	}

	public void SqueakUpdate(float velocity, float doorOpenAmount)
	{
		// With remap 0.15–0.85, an open amount of 0.5 gives 0.35 / 0.7 = 0.5, and 0.1 clamps to 0.
		float remappedOpenAmount = Mathf.Clamp01((doorOpenAmount - doorOpenAmountRemap.x) / (doorOpenAmountRemap.y - doorOpenAmountRemap.x));
		if (velocity > 0f)
		{
			// On reversal, the smoothed value jumps straight to the new velocity instead of easing
			// back through zero.
			if (_smoothVelocity < 0f)
			{
				_smoothVelocity = velocity;
			}
			if (!_doorSqeakingOpenSource.isPlaying)
			{
				float pitch = UnityEngine.Random.Range(randomPitch.x, randomPitch.y);
				_doorSqeakingOpenSource.pitch = pitch;
				_doorSqeakingOpenSource.Play();
				// The clip starts at a point matching how far the door is open, capped at 90% of
				// its length. For example, 0.5 at pitch 1.04 starts at 52% of the clip.
				float startFraction = Mathf.Clamp(remappedOpenAmount * pitch, 0f, 0.9f);
				_doorSqeakingOpenSource.time = _doorSqeakingOpenSource.clip.length * startFraction;
			}
			if (_doorSqeakingCloseSource.isPlaying)
			{
				_doorSqeakingCloseSource.Stop();
			}
		}
		else
		{
			if (_smoothVelocity > 0f)
			{
				_smoothVelocity = velocity;
			}
			if (!_doorSqeakingCloseSource.isPlaying)
			{
				float pitch = UnityEngine.Random.Range(randomPitch.x, randomPitch.y);
				_doorSqeakingCloseSource.pitch = pitch;
				_doorSqeakingCloseSource.Play();
				// A closing squeak starts from the mirrored point, so a nearly shut door starts
				// near the start of the close clip.
				float startFraction = Mathf.Clamp((1f - remappedOpenAmount) * pitch, 0f, 0.9f);
				_doorSqeakingCloseSource.time = _doorSqeakingCloseSource.clip.length * startFraction;
			}
			if (_doorSqeakingOpenSource.isPlaying)
			{
				_doorSqeakingOpenSource.Stop();
			}
		}
		_currentVelocity = velocity;
		_doorOpenAmount = remappedOpenAmount;
	}
}
