/*
 * Drives the lobby's wall clock from the device's local time. Each frame it swings the pendulum,
 * sets the hands, plays tick and tock at the swing extremes and turns the cogs. When the hour
 * changes, it opens the clockwork, plays a wind-up and then rings one bell per hour on a 12-hour
 * count, enabling an interactible while the clockwork is open. The chime is a small state machine
 * on _pendingBells and _pendingBellsTimer that closes the clockwork after the last bell.
 * SetTickTockVolume scales every clock sound.
 */
using System;
using UnityEngine;

public class LobbyClock : MonoBehaviour
{
		[Serializable]
		public class ClockWorkCog
		{
				public Transform transform;

				public float velocity;
		}

		public float pendantSwingAmount = 10f;

		public float pendantSpeed = 4f;

		public Transform pendant;

		public AnimationCurve swingCurve;

		public SimplePlayInteractible interactible;

		public Transform[] hoursPointers;

		public Transform[] minutesPointers;

		public ClockWorkCog[] cogs;

		public Animation openAnimation;

		public Animation bellAnimation;

		public int byPassHour = 1;

		private const float hoursToDegrees = 30f;

		private const float minutesToDegrees = 6f;

		private float _tickTockVolume;

		private bool _isTick = true;

		private int _previousFrameHour;

		private int _pendingBells;

		private int _totalBells;

		private float _pendingBellsTimer;

		private string _openAnimation = "LobbyClockwork-OpenAnimation";

		private string _closeAnimation = "LobbyClockwork-CloseAnimation";

		private string _windUpAnimation = "LobbyClockworkMachinery-WindUpAnimation";

		private string _ringAnimation = "LobbyClockworkMachinery-RingAnimation";

		private void Start()
		{
				// Seeding with the current hour keeps the clock from ringing on its first frame.
				_previousFrameHour = Mathf.FloorToInt((float)DateTime.Now.TimeOfDay.TotalHours);
				SetInteractableEnabled(false);
		}

		private void Update()
		{
				float swing = Mathf.Sin(Time.time * pendantSpeed);
				// The swing value is a sine in -1..1; swingCurve reshapes it, and it is scaled to
				// pendantSwingAmount degrees about Z.
				pendant.localRotation = Quaternion.Euler(0f, 0f, swingCurve.Evaluate(swing) * pendantSwingAmount);
				TimeSpan timeOfDay = DateTime.Now.TimeOfDay;
				foreach (Transform hourPointer in hoursPointers)
				{
						// 30 degrees per hour on a 12-hour dial. At 15:30, TotalHours is 15.5,
						// giving 465 degrees, the same position as 105.
						hourPointer.localRotation = Quaternion.Euler(0f, 0f, (float)timeOfDay.TotalHours * hoursToDegrees);
				}
				foreach (Transform minutePointer in minutesPointers)
				{
						// 6 degrees per minute. At 15:30, TotalMinutes is 930, giving 5580
						// degrees, which is 180, the half-hour mark.
						minutePointer.localRotation = Quaternion.Euler(0f, 0f, (float)timeOfDay.TotalMinutes * minutesToDegrees);
				}
				if (!SingleBehaviour<LevelManager>.Instance.IsTransitioning())
				{
						// While bells are still pending, the tick and tock play at half volume.
						float tickVolume = _tickTockVolume * ((_pendingBells <= 0) ? 1f : 0.5f);
						// _isTick alternates so each extreme plays one sound (tick near -1, tock
						// near +1) instead of repeating every frame near the peak.
						if (_isTick && swing < -0.95f)
						{
								AudioManager.PlayEffect(AudioHub.lobby.clockTick, pendant.position, tickVolume, 1f);
								_isTick = false;
						}
						else if (!_isTick && swing > 0.95f)
						{
								AudioManager.PlayEffect(AudioHub.lobby.clockTock, pendant.position, tickVolume, 1f);
								_isTick = true;
						}
						int hour = Mathf.FloorToInt((float)timeOfDay.TotalHours);
						int minute = Mathf.FloorToInt(timeOfDay.Minutes);
						bool forceRing = false;
						// Rings only on the frame the hour changes; the minute check stops it
						// firing on a later mismatch. forceRing is always false.
						if (forceRing || (hour != _previousFrameHour && minute == 0))
						{
								// The hour maps to 1..12 bells: 15:00 gives 3, and both 0:00 and
								// 12:00 give 12.
								_pendingBells = hour % 12;
								if (_pendingBells == 0)
								{
										_pendingBells = 12;
								}
								_totalBells = _pendingBells;
								_pendingBellsTimer = 0.5f;
								AudioManager.PlayEffect(AudioHub.lobby.clockBellWindUp, pendant.position, Mathf.Clamp01(_tickTockVolume + 0.2f), 1f);
								openAnimation.Play(_openAnimation);
								bellAnimation.Play(_windUpAnimation);
								SetInteractableEnabled(true);
						}
						_previousFrameHour = hour;
						// After the final decrement _pendingBells is -1, and this block stays idle
						// until the next hour.
						if (_pendingBells >= 0)
						{
								if (interactible.enabled)
								{
										// Once the close animation is playing, the interactible is
										// switched off and the close sound plays.
										interactible.enabled = !openAnimation.IsPlaying(_closeAnimation);
										if (!interactible.enabled)
										{
												SetInteractableEnabled(false);
												AudioManager.PlayEffect(AudioHub.lobby.clockClose, pendant.position, Mathf.Clamp01(_tickTockVolume + 0.2f));
										}
								}
								if (_pendingBellsTimer > 0f)
								{
										_pendingBellsTimer -= Time.deltaTime;
								}
								else if (_pendingBellsTimer < 0f)
								{
										// Trace for 3 bells: each timer expiry rings one bell and
										// waits 1 s. The first keeps the wind-up animation, the
										// second and third play the ring animation, and the next
										// expiry, at 0 pending, closes the clockwork.
										if (_pendingBells == 0)
										{
												if (interactible.enabled)
												{
														openAnimation.CrossFade(_closeAnimation, 0.1f);
														AudioManager.PlayEffect(AudioHub.lobby.clockClose, pendant.position, Mathf.Clamp01(_tickTockVolume + 0.2f));
														SetInteractableEnabled(false);
												}
										}
										else
										{
												// Bells sound at 0.42 of full volume once the
												// clockwork is no longer interactible.
												float bellVolumeFactor = (!interactible.enabled) ? 0.42f : 1f;
												// Pitch is interpolated between two note pitches by
												// _totalBells / 12, so 12 bells reach the second
												// pitch.
												float pitch = Mathf.Lerp(Utils.ComputeNotePitch(0), Utils.ComputeNotePitch(1), _totalBells / 12f);
												AudioManager.PlayEffect(AudioHub.lobby.clockOneBell, pendant.position, Mathf.Clamp01(_tickTockVolume + 0.2f) * bellVolumeFactor, pitch);
												_pendingBellsTimer = 1f;
												if (_totalBells != _pendingBells)
												{
														bellAnimation.Play(_ringAnimation);
												}
												else if (_pendingBells == 1)
												{
														// A single bell (at 1:00 or 13:00) waits 3 s instead
														// of 1 before the clockwork closes.
														_pendingBellsTimer = 3f;
												}
										}
										_pendingBells--;
								}
						}
				}
				for (int j = 0; j < cogs.Length; j++)
				{
						// Cogs turn at velocity degrees per second about local Z, including during
						// transitions.
						cogs[j].transform.Rotate(new Vector3(0f, 0f, cogs[j].velocity * Time.deltaTime), Space.Self);
				}
		}

		public void SetTickTockVolume(float vol)
		{
				_tickTockVolume = vol;
		}

		private void SetInteractableEnabled(bool enabled)
		{
				interactible.enabled = enabled;
				interactible.touchCollider.enabled = enabled;
		}
}
