/*
 * Runs a basement elevator door that stays shut until it is called, then plays an arrival sequence
 * timed by animation curves and opens as a normal ElevatorDoor. A touch on the door or on its
 * button starts the sequence through CallElevator. Tick then advances _moveTime, which shakes the
 * doors, loops the engine sound, rings the bell and finally opens the door. Once _atLobby is set,
 * ticking and door touches fall through to the base door. GetProgress exposes the same timeline to
 * floor indicators.
 */
using System.Collections.Generic;
using UnityEngine;

public class BasementElevatorLobbyDoor : ElevatorDoor, IElevatorIndicatorSource
{
		[Header("Lobby refs")]
		public BasementElevatorLobbyDoorButton button;

		[Header("Elevator Progressor")]
		public AnimationCurve elevatorProgressor;

		public AnimationCurve elevatorDoorShakeMagnitude;

		public float bellRingTime;

		[Header("Sound")]
		public AnimationCurve elevatorMovingSoundVolume;

		public AnimationCurve elevatorMovingSoundPitch;

		private bool _atLobby;

		private bool _haveRinged;

		/// <summary>
		/// -1 marks an elevator that has not been called. CallElevator starts it at 0, and StartPos
		/// jumps it to the end of the curve.
		/// </summary>
		private float _moveTime = -1f;

		private float _moveDuration;

		private bool _isInMovement;

		private SASource _elevatorMoving;

		private const float SHAKE_INTENSITY = 0.02f;

		public float GetProgress()
		{
				return elevatorProgressor.Evaluate(_moveTime);
		}

		float IElevatorIndicatorSource.GetFloorIndicatorValue()
		{
				return GetProgress();
		}

		public bool IsInMovement()
		{
				return _isInMovement;
		}

		public override void Setup()
		{
				base.Setup();
				// The whole arrival lasts as long as the progressor curve, so lengthening that
				// curve delays the door opening.
				_moveDuration = elevatorProgressor.Duration();
				this.InitSubComponent(ref button);
		}

		public override void Tick()
		{
				if (_atLobby)
				{
						base.Tick();
						return;
				}
				if (_moveTime >= 0f)
				{
						_moveTime += Time.deltaTime;
						// Each door half jitters inside a sphere whose radius is the shake curve
						// times 0.02. For example, a curve value of 1 gives up to 0.02 units of
						// offset from the rest position.
						float shakeRadius = elevatorDoorShakeMagnitude.Evaluate(_moveTime) * SHAKE_INTENSITY;
						leftDoorTransform.localPosition = _initLocalPositionLeft + Random.insideUnitSphere * shakeRadius;
						rightDoorTransform.localPosition = _initLocalPositionRight + Random.insideUnitSphere * shakeRadius;
						float pitch = elevatorMovingSoundPitch.Evaluate(_moveTime);
						float volume = elevatorMovingSoundVolume.Evaluate(_moveTime);
						if (volume > 0f)
						{
								// The returned source is kept and passed back, so later ticks
								// update the same loop rather than start another.
								_elevatorMoving = AudioManager.PlayLoop(AudioHub.lobby.basementElevatorEngineLoop, _elevatorMoving, base.transform.position, volume, pitch);
						}
						if (_moveTime >= bellRingTime && !_haveRinged)
						{
								AudioManager.PlayEffect(AudioHub.generalHub.elevatorDoorBell, base.transform.position);
								_haveRinged = true;
								// _isInMovement is cleared at the bell rather than at arrival, so
								// the button's glow can fade before the doors open.
								_isInMovement = false;
						}
						if (_moveTime >= _moveDuration)
						{
								// Restoring the rest positions removes the last shake offset
								// before the base door animates open.
								leftDoorTransform.localPosition = _initLocalPositionLeft;
								rightDoorTransform.localPosition = _initLocalPositionRight;
								_atLobby = true;
								Open();
						}
				}
		}

		protected override void OnTouch(List<STTouch> touches)
		{
				// The button sees the touches first, so any touch it claims is already marked used
				// when the door handles them.
				button.OnTouch(touches);
				base.OnTouch(touches);
		}

		public override void OnTouchStart(STTouch touch)
		{
				if (_atLobby)
				{
						base.OnTouchStart(touch);
				}
				else
				{
						CallElevator();
						touch.Used = true;
						// The same touch is handed to the character's movement so the player keeps
						// control of it.
						if (RootBehaviour<Game>.Instance.character != null && RootBehaviour<Game>.Instance.character.movement != null)
						{
								RootBehaviour<Game>.Instance.character.movement.StartTouchFromElsewhere(touch);
						}
				}
		}

		private void CallElevator()
		{
				// Further calls are ignored once _moveTime has started, so the call bell plays
				// once.
				if (_moveTime < 0f)
				{
						AudioManager.PlayEffect(AudioHub.generalHub.elevatorDoorBell, base.transform.position);
						_moveTime = 0f;
						_isInMovement = true;
				}
		}

		public void OpenOrCallElevator()
		{
				if (_atLobby)
				{
						Open();
				}
				else
				{
						CallElevator();
				}
		}

		private void StartPos(bool startAtLobby)
		{
				if (startAtLobby)
				{
						_moveTime = _moveDuration;
						_atLobby = true;
						_haveRinged = true;
				}
		}

		public override void SetAsOpenAndClose(float openAmount = 0.5f, float waitBeforeClose = 0f)
		{
				StartPos(true);
				base.SetAsOpenAndClose(openAmount, waitBeforeClose);
		}
}
