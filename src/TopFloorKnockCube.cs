/*
 * Runs a rhythm-knocking cube puzzle as a frame-driven state machine. While the cube sits
 * untouched in Idle it charges; once charged, it plays the current entry of messages as timed
 * beeps with particles. The player then knocks on a door, and the knocks are recorded and compared
 * with that message. Each correct answer advances to the next message, and after the last one,
 * food pieces are carried out along splines until the puzzle completes. ActiveTick drives each
 * frame, and the nested receiver, ball and door read the cube's shared _chargingTime and _state to
 * animate themselves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;


/// <summary>
/// Puzzle cube whose per-frame work in ActiveTick runs in three steps: compose the scale, then
/// StateTick, then CheckStateChange. Timers throughout the file use -1 for "not running", and any
/// value of zero or more is advanced by Time.deltaTime each frame.
/// </summary>
public class TopFloorKnockCube : TopFloorCubePuzzleBase
{
	[Header("References")]
	public Transform graphicsPivot;
	public Transform particlesPivot;

	[Header("Components")]
	public TopReceiver topReceiver;
	public TopReceiverBall topBall;
	public TopFloorKnockCubeDoor door;

	[Header("Disappear renderers")]
	public Renderer[] disappearRenderers;

	/// <summary>
	/// -1 when idle. OnActivated sets it to 0, and ActiveTick multiplies the cube scale by
	/// appearScaleCurve until the curve's duration has passed.
	/// </summary>
	private float _appearAnimationTime = -1;
	
	[Header("Appear Scale")]
	public Vector2AnimationCurve appearScaleCurve;
	private float _appearAnimationDuration;

	[Header("Configuration")]
	public float inactivityTimeToReceiveMessage = 1.0f;
	/// <summary>
	/// Delay inside MessagePlayback before the cube's MessagePlayer starts ticking.
	/// </summary>
	public float messagePlaybackIntroWaitTime = 1.0f;
	/// <summary>
	/// Seconds to wait after the cube's playback has finished before switching to PlayerKnocking.
	/// </summary>
	public float messagePlaybackOutroWaitTime = 1.0f;
	/// <summary>
	/// Length of the first phase of Deciding, during which the processing loop sound plays once 0.4
	/// s have passed.
	/// </summary>
	public float messageProcessingLoopTime = 1.0f;
	/// <summary>
	/// Time that must accumulate after the loop phase, counted only while neither MessagePlayer is
	/// playing, before the verdict is made.
	/// </summary>
	public float messageProcessingTime = 1.0f;
	public float afterDecisionWaitTime = 1.0f;

	[Header("Sound FX")]
	public SALoop receivingMessageLoopFx;
	private SASource _receivingMessageLoopSource;
	public SAEffect cancelledReceivingMessageSoundFx;
	public SAEffect playerKnockFx;
	public SAEffect positiveSoundFx;
	public SAEffect failSoundFx;
	public SALoop processingInputLoopFx;
	private SASource _processingInputLoopSource;
	public SAEffect newMessageSoundFx;
	public SAEffect startPlaybackFx;
	public SAEffect endPlaybackFx;
	public SALoop staticSoundFx;
	private SASource _staticSoundLoopSource;
	public SAEffect morseShortToneFx;
	
	
	/// <summary>
	/// Touch held on the cube itself, taken in OnTouchStart and cleared in OnTouchEnd. Only one
	/// such touch is tracked at a time.
	/// </summary>
	private STTouch _touch;
	/// <summary>
	/// OnTouchStart sets this to false and the end of ActiveTick sets it back to true, so a new
	/// touch counts as "just pressed" for exactly one ActiveTick.
	/// </summary>
	private bool _hasReactedToTouch = true;
	private bool _isCompleted;
	private bool _isThrowingAllAtOnce = true;
	
	private Vector3 _originalScale;
	private ParticleSystem _knockParticles;
	private ParticleSystem _beatParticles;

	private State __state;
	private float _stateTime;
	/// <summary>
	/// Assigning a different state resets _stateTime to 0, while assigning the current state again
	/// keeps the elapsed time.
	/// </summary>
	private State _state
	{
		get { return __state; }
		set
		{
			if (value != __state)
			{
				_stateTime = 0;
				__state = value;
			}
		}
	}
	public enum State
	{
		None,
		Idle,
		MessageReceived,
		MessagePlayback,
		PlayerKnocking,
		Deciding,
		Decided,
		Opening,
		CancelledMessagePlayback
	}

	public override void Init()
	{
		InitSubComponent(ref topReceiver);
		InitSubComponent(ref topBall);
		InitSubComponent(ref door);
	}

	#region Messages
	
	private MessagePlayer _messagePlayerCubePlayback;
	private MessagePlayer _messagePlayerPlayerPlayback;
	private MessageRecorder _messageRecorder;
	private Message _playerMessage;

	/// <summary>
	/// A rhythm given as timestamps in seconds, plus the gradient used to color particles at each
	/// beat.
	/// </summary>
	[Serializable]
	public class Message
	{
		public List<float> timeStamps = new List<float>();
		public Gradient colorsGradient;

		/// <summary>
		/// Compares only the number of knocks and ignores their timing.
		/// </summary>
		public bool IsSimilarTo(Message message)
		{
			return timeStamps.Count == message.timeStamps.Count;
		}
		
		/// <summary>
		/// Checks whether the last N timestamps of this message have the same intervals as the N
		/// timestamps of the given message. A longer recording can still match on its tail. If the
		/// given message has zero or one timestamp, the loop never runs and the result is true
		/// whenever this message is at least as long.
		/// </summary>
		public bool HasPattern(Message message)
		{
			if (timeStamps.Count >= message.timeStamps.Count)
			{
				float totalSpaceAccumulator = 0;
				for (int i = 0; i < message.timeStamps.Count - 1; i++)
				{
					float messageElementDifference = message.timeStamps[i + 1] - message.timeStamps[i];
					// Aligns the comparison with the end of this message. For example, with a
					// target of [0, 0.5, 1.0] and a player recording of [0.2, 0.8, 1.3, 1.75], the
					// offset is 4-1-2 = 1, so the player intervals 0.5 and 0.45 are compared with
					// 0.5 and 0.5.
					int playerMessageElementIndex =
						(timeStamps.Count - 1 - (message.timeStamps.Count - 1)) + i;
					float playerElementDifference = timeStamps[playerMessageElementIndex + 1] - timeStamps[playerMessageElementIndex];
					float differenceBetweenElements = Mathf.Abs(messageElementDifference - playerElementDifference);
					totalSpaceAccumulator += differenceBetweenElements;
					// Any single interval that is off by more than 0.25 s fails the match, and so
					// does a total error above 0.15 s per target timestamp. In the example above,
					// the errors are 0 and 0.05, and the total of 0.05 stays under the 0.45 limit.
					if (differenceBetweenElements > 0.25f || totalSpaceAccumulator > 0.15f * message.timeStamps.Count)
					{
						return false;
					}
				}
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Replays a Message in real time. It plays the sound and invokes onSoundFxTrigger once for
	/// each timestamp crossed.
	/// </summary>
	private class MessagePlayer
	{
		public delegate void OnSoundFxTrigger(float soundPercentage);
		public OnSoundFxTrigger onSoundFxTrigger;
		public Message message;
		private float _time;
		private float _timeOffset;
		private int _header;
		private float _waitTimer;
		private SAEffect _soundFx;
		private bool _isPlaying;
		
		/// <summary>
		/// Restarts playback from the first timestamp, and any previous playback is discarded.
		/// </summary>
		public void Play(Message message, SAEffect soundFx, bool trimStart = false)
		{
			this.message = message;
			_soundFx = soundFx;
			_time = 0;
			_header = 0;
			_isPlaying = true;
			_timeOffset = 0;
			_waitTimer = 0;
			if (trimStart)
			{
				// Shifts the clock by the first timestamp so that the first beep sounds at once
				// instead of after the recorded lead-in.
				_timeOffset = message.timeStamps[0];
			}
		}

		/// <summary>
		/// Tick reads timeStamps[_header], so the message must hold at least one timestamp. At most
		/// one timestamp fires per call, so several timestamps that fall inside one long frame fire
		/// on consecutive frames.
		/// </summary>
		public void Tick()
		{
			if (_isPlaying)
			{
				_time += Time.deltaTime;
				if (_time + _timeOffset > message.timeStamps[_header])
				{
					_header++;
					_isPlaying = _header < message.timeStamps.Count;
					AudioManager.PlayEffect(_soundFx);
					if (onSoundFxTrigger != null)
					{
						// Reports how far through the message the beat is. For example, with 4
						// timestamps the third beep gives header 3, so the value passed is (3-1)/3
						// = 0.67.
						onSoundFxTrigger.Invoke((_header - 1) / (message.timeStamps.Count - 1.0f));	
					}
				}
			}
		}

		public bool IsPlaying()
		{
			return _isPlaying;
		}

		/// <summary>
		/// Stops playback and rewinds the clock, but leaves the header position. Only Play rewinds
		/// _header.
		/// </summary>
		public void Restart()
		{
			_isPlaying = false;
			_time = 0;
		}
	}
	
	/// <summary>
	/// Collects the times of Record calls, measured from StartRecording, into a Message that the
	/// caller supplies and owns.
	/// </summary>
	private class MessageRecorder
	{
		private Message _recordingMessage;
		private float _time;
		public bool _isRecording;

		/// <summary>
		/// Clears the supplied message's timestamps, so reusing _playerMessage throws away the
		/// previous attempt.
		/// </summary>
		public void StartRecording(Message message)
		{
			_recordingMessage = message;
			_recordingMessage.timeStamps.Clear();
			_time = 0;
			_isRecording = true;
		}

		public void StopRecording()
		{
			_isRecording = false;
		}

		public void Tick()
		{
			if (_isRecording)
			{
				_time += Time.deltaTime;
			}
		}

		/// <summary>
		/// Stores the time accumulated by Tick so far. In the PlayerKnocking step, Tick runs before
		/// Record, so the current frame is included, and a knock on the first recording frame is
		/// stored as 0.
		/// </summary>
		public void Record()
		{
			if (_isRecording)
			{
				_recordingMessage.timeStamps.Add(_time);
			}
		}

		public bool IsRecording()
		{
			return _isRecording;
		}

		/// <summary>
		/// Reads the message passed to StartRecording, so StartRecording must have been called
		/// first.
		/// </summary>
		public bool HasRecorded()
		{
			return _recordingMessage.timeStamps.Count > 0;
		}
	}

	#endregion

	/// <summary>
	/// Messages the player must reproduce, in order. _desciferedMessagesCount indexes into this
	/// array.
	/// </summary>
	public Message[] messages;

	[Header("Particles configuration")]
	public AnimationCurve cubeMessageParticlesStartSizeCurve;
	public AnimationCurve cubeMessageParticlesStartLifeTimeCurve;

	[Header("Main Cube Animations")]
	public Vector2AnimationCurve knockScaleCurve;
	public Vector2AnimationCurve receivingMessageScaleCurve;
	public Vector2AnimationCurve decidingScaleLoopCurve;
	public Vector2AnimationCurve workingScaleLoopCurve;
	public Vector2AnimationCurve incorrectMessageScaleCurve;
	public Vector2AnimationCurve spitOutCubeMainCubeScaleCurve;

	private float _wrongMessageAnimationDuration;
	private float _knockAnimationDuration;
	/// <summary>
	/// These use the -1 = stopped convention. The incorrect-message timer is advanced only in
	/// Decided, and the spit-out timer only in Opening.
	/// </summary>
	private float _knockAnimationTime = -1;
	private float _incorrectMessageAnimationTime = -1;
	private float _spitOutCubeFoodMainCubeAnimationTime = -1;
	
	
	
	[Header("Ending Animations")]
	
	public Vector2AnimationCurve cubeFoodPieceScaleCurve;
	public AnimationCurve cubeFoodPieceAppearOverallScaleCurve;
	public PlaygroundSplines.PlaygroundSpline cubeFoodSpitSpline;
	public CubeFoodPathInfo[] cubeFoodPathInfos;
	public AnimationCurve cubeFoodSpitSplineLerpCurve;
	
	private float _cubeFoodPieceOutAnimationDuration;
	private int _cubeFoodPieceIndex;
	private float _receiverDisappearTimer;
	private TopFloorCubeFoodManager _cubeFoodManager;

	/// <summary>
	/// One food path for the ending. The non-serialized fields are filled in when Opening begins
	/// and are used to place and scale the food, and OnReset uses the rotation to restore it.
	/// </summary>
	[Serializable]
	public class CubeFoodPathInfo
	{
		public PlaygroundSplines.PlaygroundSpline spline;
		public TopFloorFoodBase.FoodTarget foodTarget;
		[NonSerialized]
		public Quaternion originalFoodRotation;
		[NonSerialized]
		public Vector3 originalFoodScale;
		[NonSerialized]
		public TopFloorFoodBase foodBase;
	}
	
	
	/// <summary>
	/// _chargingTime grows only in Idle and stays above the threshold until ResetAllVars or a
	/// cancellation, so the charge remains at 1 for the rest of a round. _unChargingTime is a
	/// cooldown in seconds, and charging can only run once it has fallen below zero.
	/// </summary>
	private float _chargingTime;
	private float _unChargingTime;
	/// <summary>
	/// Number of messages matched so far, which is also the index of the message currently being
	/// played or answered.
	/// </summary>
	private int _desciferedMessagesCount;

	/// <summary>
	/// Time.time of the last release of the cube touch. It starts at float.MaxValue, so recording
	/// cannot stop on inactivity until at least one touch has ended.
	/// </summary>
	private float _lastTouchTime;

	/// <summary>
	/// Caches the base scale and curve durations, creates the message players and recorder, and
	/// wires their beat callbacks.
	/// </summary>
	public override void Setup()
	{
		_originalScale = graphicsPivot.localScale;

		_playerMessage = new Message();

		_messagePlayerCubePlayback = new MessagePlayer();
		_messagePlayerPlayerPlayback = new MessagePlayer();
		_messageRecorder = new MessageRecorder();
		
		_messagePlayerCubePlayback.onSoundFxTrigger += OnCubePlaybackSoundFxTrigger;
		_messagePlayerPlayerPlayback.onSoundFxTrigger += OnPlayerPlaybackSoundFxTrigger;
		
		_wrongMessageAnimationDuration = incorrectMessageScaleCurve.Duration();
		_knockAnimationDuration = knockScaleCurve.Duration();

		_appearAnimationDuration = appearScaleCurve.Duration();


		_beatParticles = Game.Instance.topFloor.particlesHub.cubeParticles.cubeKnockBeatParticles;
		// Both fields refer to the same particle system, so each emitter rewrites its main color,
		// size and lifetime right before it emits.
		_knockParticles = _beatParticles;

		// One food cycle lasts as long as the longer of the spline curve and the scale curve.
		_cubeFoodPieceOutAnimationDuration = Mathf.Max(
			cubeFoodSpitSplineLerpCurve.Duration(), 
			cubeFoodPieceScaleCurve.Duration());

		_cubeFoodManager = Game.Instance.topFloor.cubeFoodManager;
		
		Game.Instance.topFloor.cube.SetDisappearMaterials(disappearRenderers);

		// Detaches the food splines from their parents, so later changes to those parents'
		// transforms no longer move the paths.
		for (int i = 0; i < cubeFoodPathInfos.Length; i++)
		{
			cubeFoodPathInfos[i].spline.transform.parent = null;
		}
	}

	/// <summary>
	/// Starts a fresh run: zero messages matched, the door hidden, the timers cleared, and Idle as
	/// the state.
	/// </summary>
	public override void OnActivated()
	{
		gameObject.SetActive(true);
		
		_desciferedMessagesCount = 0;
		_isCompleted = false;
		// Passing false jumps the door straight to its hidden offset without animating.
		door.Disappear(false);

		ResetAllVars();

		_cubeFoodPieceIndex = 0;
		
		_state = State.Idle;
		Tick();
		_appearAnimationTime = 0;
		_beatParticles.gameObject.SetActive(true);
	}

	/// <summary>
	/// Restores the per-round timers. It runs on activation and again after each Decided round that
	/// does not finish the puzzle.
	/// </summary>
	private void ResetAllVars()
	{
		_finishedPlaybackTime = -1;
		_lastTouchTime = float.MaxValue;
		_messageProcessedTime = 0;
		_incorrectMessageAnimationTime = -1;
		_unChargingTime = 0;
		_chargingTime = 0;
		_spitOutCubeFoodMainCubeAnimationTime = -1;
		_knockAnimationTime = -1;
	}

	/// <summary>
	/// Hides the cube and its particles and drops any held touch.
	/// </summary>
	public override void OnCompleted()
	{
		gameObject.SetActive(false);
		_beatParticles.gameObject.SetActive(false);
		_touch = null;
	}

	public override bool IsCompleted()
	{
		return _isCompleted;
	}

	/// <summary>
	/// -1 until the cube playback is first seen as finished, then it counts the outro wait.
	/// </summary>
	private float _finishedPlaybackTime = -1;

	/// <summary>
	/// Builds the cube scale from the original scale plus layered curves, then runs the state work
	/// and the transitions. _stateTime advances between those two steps, so a state entered in
	/// CheckStateChange starts at 0 in the next StateTick.
	/// </summary>
	public override void ActiveTick()
	{
		Vector3 scale = _originalScale;

		if (_knockAnimationTime >= 0)
		{
			_knockAnimationTime += Time.deltaTime;
			Utils.Add2D(ref scale, knockScaleCurve.Evaluate(_knockAnimationTime));
			if (_knockAnimationTime > _knockAnimationDuration)
			{
				_knockAnimationTime = -1;
			}
		}

		// For example, with a 1 s threshold, 0.5 s of charging gives 0.5. The value stays at 1
		// after a message arrives because _chargingTime is not cleared until ResetAllVars.
		float chargingLerp = Mathf.Clamp01(_chargingTime / inactivityTimeToReceiveMessage);
		Utils.Add2D(ref scale, receivingMessageScaleCurve.Evaluate(chargingLerp));
		if (_state == State.Deciding)
		{
			Utils.Add2D(ref scale, decidingScaleLoopCurve.Evaluate(_stateTime));
		}

		if (_state == State.Idle || _state == State.MessagePlayback || _state == State.MessageReceived)
		{
			// Uses global time, so the loop keeps its phase across states, and its amplitude
			// follows the charge.
			Utils.Add2D(ref scale, workingScaleLoopCurve.Evaluate(Time.time) * chargingLerp); 
		}

		if (_state == State.Decided && _incorrectMessageAnimationTime >= 0)
		{
			_incorrectMessageAnimationTime += Time.deltaTime;
			Utils.Add2D(ref scale, incorrectMessageScaleCurve.Evaluate(_incorrectMessageAnimationTime));
		}

		if (_state == State.Opening && _spitOutCubeFoodMainCubeAnimationTime >= 0)
		{
			_spitOutCubeFoodMainCubeAnimationTime += Time.deltaTime;
			Utils.Add2D(ref scale, spitOutCubeMainCubeScaleCurve.Evaluate(_spitOutCubeFoodMainCubeAnimationTime));
		}
		
		// The appear curve multiplies the finished scale instead of adding to it, so the cube
		// grows in from whatever that curve starts at.
		if (_appearAnimationTime >= 0)
		{
			_appearAnimationTime += Time.deltaTime;
			scale = Vector3.Scale(scale, appearScaleCurve.EvaluateXYX(_appearAnimationTime));
			if (_appearAnimationTime >= _appearAnimationDuration)
			{
				_appearAnimationTime = -1;
			}
		}

		graphicsPivot.localScale = scale;

		// The state work reads _touch and _hasReactedToTouch before they are consumed below.
		StateTick();
        
		_stateTime += Time.deltaTime;
		CheckStateChange();

		// Marks the current touch as handled, so later frames treat it as held rather than newly
		// pressed.
		_hasReactedToTouch = true;
	}

	/// <summary>
	/// Does the continuous work of each state every frame. All transitions happen in
	/// CheckStateChange.
	/// </summary>
	private void StateTick()
	{
		switch (_state)
		{
			case State.None:
				break;
			case State.Idle:
				// Starting from 0, the first Idle frame only moves the cooldown below zero. After
				// that, charging runs until any touch on the cube restarts a 3 s cooldown and
				// plays the cancel sound. A touch that stays held restarts the cooldown each time
				// it expires.
				if (_unChargingTime < 0)
				{
					_chargingTime += Time.deltaTime;
					_receivingMessageLoopSource = AudioManager.PlayLoop(SceneAudioHub.topFloorAudioHub.cubeAudioHub.knockCube_receivingMessageLoop, _receivingMessageLoopSource);
					if (_touch != null)
					{
						_unChargingTime = 3;
						AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.knockCube_receivingMessageCancelEffect);
					}
				}
				else
				{
					_unChargingTime -= Time.deltaTime;
					_chargingTime = 0;
				}

				break;
			case State.MessageReceived:
				// Playback starts when the player touches or after half a second. Calling Play
				// here is what lets CheckStateChange move on to MessagePlayback in the same frame.
				if (_touch != null || _stateTime > 0.5f)
				{
					_messagePlayerCubePlayback.Play(messages[_desciferedMessagesCount], SceneAudioHub.topFloorAudioHub.cubeAudioHub.knockCube_messageBeepEffect);
				}
				break;
			case State.CancelledMessagePlayback:
				break;
			case State.MessagePlayback:
				_staticSoundLoopSource = AudioManager.PlayLoop(SceneAudioHub.topFloorAudioHub.cubeAudioHub.knockCube_staticNoiseLoop, _staticSoundLoopSource);

				// The beeps begin only after the intro wait, while the static loop plays for the
				// whole state.
				if (_stateTime > messagePlaybackIntroWaitTime)
				{
					_messagePlayerCubePlayback.Tick();
				}

				break;
			case State.PlayerKnocking:
				// The first frame of knocking starts a recording (which clears _playerMessage),
				// and later frames advance its clock.
				if (!_messageRecorder.IsRecording())
				{
					_messageRecorder.StartRecording(_playerMessage);
				}
				else
				{
					_messageRecorder.Tick();
				}

				// A knock is recorded only on the frame the touch began, so a held touch yields
				// one timestamp.
				if (_touch != null)
				{
					if (!_hasReactedToTouch)
						_messageRecorder.Record();
				}
				else if(_touch == null)
				{
					// When the recording's tail already matches the target, 0.25 s of silence ends
					// it. Otherwise 2 s are allowed, to give room for more knocks.
					float maxPeriodOfTime = _playerMessage.HasPattern(_messagePlayerCubePlayback.message) ? 0.25f : 2;
					if (_messageRecorder.HasRecorded() && Time.time - _lastTouchTime > maxPeriodOfTime)
					{
						_messageRecorder.StopRecording();
					}
				}
				break;
			case State.Deciding:

				// Phase one is a fixed wait with the processing loop. Phase two counts toward
				// messageProcessingTime, but only while both players are idle.
				if (_stateTime < messageProcessingLoopTime)
				{
					if (_stateTime > 0.4f)
					{
						_processingInputLoopSource = AudioManager.PlayLoop(SceneAudioHub.topFloorAudioHub.cubeAudioHub.knockCube_processingPlayerPatternLoop, _processingInputLoopSource);
					}
				}
				else
				{
					bool wasMessagePlaybackDone = !_messagePlayerCubePlayback.IsPlaying() && !_messagePlayerPlayerPlayback.IsPlaying();
					if (wasMessagePlaybackDone)
					{
						_messageProcessedTime += Time.deltaTime;
					}
				}
				break;
			case State.Decided:
				break;
			case State.Opening:
				// The receiver is hidden 0.2 s after Opening begins, using the timer set in
				// CheckStateChange.
				if (_receiverDisappearTimer > 0)
				{
					_receiverDisappearTimer -= Time.deltaTime;
					if (_receiverDisappearTimer <= 0)
					{
						topReceiver.Disappear();
					}
				}
				// Moves every food piece along its spline at the same curve position, capped at
				// 0.99 so it never reaches the very end. Its scale is the original scale times an
				// overall curve, plus a 2D curve.
				float t = Mathf.Min(0.99f, cubeFoodSpitSplineLerpCurve.Evaluate(_stateTime));
				Vector2 scale = cubeFoodPieceScaleCurve.Evaluate(_stateTime);
				for (int i = 0; i < cubeFoodPathInfos.Length; i++)
				{
					CubeFoodPathInfo pathInfo = cubeFoodPathInfos[i];
					Vector3 position = pathInfo.spline.GetPoint(t);
					pathInfo.foodBase.transform.position = position;
					Vector3 overalScale = 
						pathInfo.originalFoodScale * 
						cubeFoodPieceAppearOverallScaleCurve.Evaluate(_stateTime);
					Utils.Add2D(ref overalScale, scale);
					pathInfo.foodBase.transform.localScale = overalScale;
				}
				break;
		}
	}

	/// <summary>
	/// Any new touch on the cube during playback, while the door holds no touch, aborts the
	/// message. The playback is rewound, the charge is cleared, and the state goes back to Idle.
	/// </summary>
	private bool IsMessageCancelled()
	{
		if (!_hasReactedToTouch && !door.HasTouch())
		{
			_messagePlayerCubePlayback.Restart();
			AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.knockCube_receivingMessageCancelEffect);
			_state = State.Idle;
			_chargingTime = 0;
			_messageRecorder.StopRecording();
			return true;
		}

		return false;
	}

	private bool IsMessageCompleted()
	{
		if (_playerMessage.HasPattern(_messagePlayerCubePlayback.message))
		{
			_state = State.Deciding;
			return true;
		}

		return false;
	}

	private float _messageProcessedTime;

	/// <summary>
	/// Moves between states: Idle to MessageReceived to MessagePlayback to PlayerKnocking to
	/// Deciding to Decided, and then either back to Idle or on to Opening.
	/// </summary>
	private void CheckStateChange()
	{
		switch (_state)
		{
            case State.None:
                break;
            case State.Idle:
	            // Charging has to pass the threshold. The new-message sound and the ball's appear
	            // animation mark the arrival.
	            if (_chargingTime > inactivityTimeToReceiveMessage)
	            {
		            AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.knockCube_newMessageNotificationEffect);
		            topBall.Appear();
		            _state = State.MessageReceived;
	            }

	            break;
            case State.MessageReceived:
	            // Only the Play call in StateTick can satisfy this check, so MessageReceived lasts
	            // until the player touches or 0.5 s have passed.
	            if (_messagePlayerCubePlayback.IsPlaying())
	            {
		            _state = State.MessagePlayback;
		            AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.knockCube_messagePlaybackStartEffect);
	            }
	            break;
            case State.CancelledMessagePlayback:
	            if (_stateTime > 0.5f)
	            {
		            _state = State.MessageReceived;
	            }

	            break;
			case State.MessagePlayback:
				// The cancellation check runs first and may already have switched the state to
				// Idle.
				if (!IsMessageCancelled() && !_messagePlayerCubePlayback.IsPlaying())
				{
					// The first finished frame only starts the counter, and later frames
					// accumulate it until the outro wait is exceeded.
					if (_finishedPlaybackTime < 0)
					{
						_finishedPlaybackTime = 0;
					}
					else
					{
						_finishedPlaybackTime += Time.deltaTime;
					}
					if (_finishedPlaybackTime > messagePlaybackOutroWaitTime)
					{
						AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.knockCube_messagePlaybackEndEffect);
						_state = State.PlayerKnocking;
						topReceiver.Disappear();
						door.Appear();
					}
				}
				break;
			case State.PlayerKnocking:
				// The recording is stopped only by the silence timeout in StateTick. When it
				// stops, the door hides and the receiver returns.
				if (!_messageRecorder.IsRecording())
				{
					_state = State.Deciding;
					door.Disappear();
					topReceiver.Appear();
				}
				break;
			case State.Deciding:
				if (_messageProcessedTime > messageProcessingTime)
				{
					// Accepted if the knock count equals the target's count or the recording's
					// tail matches the target's rhythm. With the count check alone, any rhythm
					// with the same number of knocks passes.
					bool isTheSame = 
						_playerMessage.IsSimilarTo(messages[_desciferedMessagesCount]) || 
						_playerMessage.HasPattern(messages[_desciferedMessagesCount]);
					if (isTheSame)
					{
						_desciferedMessagesCount++;
						AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.knockCube_correctPatternEffect);

					}
					else
					{
						AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.knockCube_incorrectPatternEffect);
						_incorrectMessageAnimationTime = 0;
					}
                    
					topBall.SetDecision(isTheSame);
					_state = State.Decided;
				}

				break;
			case State.Decided:
				if (_stateTime > afterDecisionWaitTime)
				{
                    
					// All messages have been matched, so the ending starts. Otherwise the state
					// returns to Idle with a cleared round, and the same message index is played
					// again if the answer was wrong.
					if (_desciferedMessagesCount >= messages.Length)
					{
						_state = State.Opening;
						_knockAnimationTime = 0;

						PlayConfettiAt(topBall.tipPivot.position);

						// Binds each path to the manager's food for its target and stores that
						// food's scale and rotation. Inactive food is activated at zero scale so
						// it can grow along the path.
						for (int i = 0; i < cubeFoodPathInfos.Length; i++)
						{
							CubeFoodPathInfo pathInfo = cubeFoodPathInfos[i];
							var food = _cubeFoodManager.GetFoodWithTarget(pathInfo.foodTarget);
							pathInfo.foodBase = food;
							pathInfo.originalFoodScale = food.transform.localScale;
							pathInfo.originalFoodRotation = food.transform.rotation;

							if (!food.gameObject.activeSelf)
							{
								food.gameObject.SetActive(true);
								food.transform.localScale = Vector3.zero;
							}
						}


						// Advances the piece index by 3 before the per-cycle increment in the
						// Opening check.
						if (_isThrowingAllAtOnce)
						{
							_cubeFoodPieceIndex += 3;
						}
					
						topBall.Disappear();
						_receiverDisappearTimer = 0.2f;
					}
					else
					{
						_state = State.Idle;
						ResetAllVars();
					}
				}

				break;
			case State.Opening:
				// Each cycle waits for the piece animation plus 0.2 s, then advances the index.
				// Resetting _stateTime directly restarts the spline animation in the same state,
				// and when the manager has no food at the new index the puzzle is completed.
				if (_stateTime > _cubeFoodPieceOutAnimationDuration + 0.2f)
				{
					_cubeFoodPieceIndex++;
					if (_cubeFoodManager.GetFoodAtIndex(_cubeFoodPieceIndex) != null)
					{
						_stateTime = 0;
					}
					else
					{
						_isCompleted = true;
					}
				}
				break;
		}
	}

	/// <summary>
	/// Called for each cube beep. The gradient, size and lifetime are sampled at the beat's 0..1
	/// position in the message, and one particle is emitted.
	/// </summary>
	private void OnCubePlaybackSoundFxTrigger(float soundPercentage)
	{
		topBall.Beep();


		var main = _beatParticles.main;
		main.startColor = messages[_desciferedMessagesCount].colorsGradient.Evaluate(soundPercentage);
		main.startSize = cubeMessageParticlesStartSizeCurve.Evaluate(soundPercentage);
		main.startLifetime = cubeMessageParticlesStartLifeTimeCurve.Evaluate(soundPercentage);

		_beatParticles.Emit(1);
		_beatParticles.transform.position = topBall.renderer.transform.position;
	}

	private void OnPlayerPlaybackSoundFxTrigger(float soundPercentage)
	{
		topBall.Tap(true);
	}

	/// <summary>
	/// Restores the sub-components and the food rotations saved when Opening began, and stops the
	/// cube's appear animation.
	/// </summary>
	public override void OnReset()
	{
		topBall.Reset();
		door.Reset();
		topReceiver.Reset();
		for (int i = 0; i < cubeFoodPathInfos.Length; i++)
		{
			CubeFoodPathInfo pathInfo = cubeFoodPathInfos[i];
			if (pathInfo.foodBase != null)
			{
				pathInfo.foodBase.transform.rotation = pathInfo.originalFoodRotation;
			}
		}

		_appearAnimationTime = -1;
	}

	/// <summary>
	/// A touch can both knock the door and become the cube touch, because the second check does not
	/// look at touch.Used.
	/// </summary>
	public override void OnTouchStart(STTouch touch)
	{
		if (door.IsInterestedInTouch(touch))
		{
			touch.Used = true;
			door.OnTouchStart(touch);
			_knockParticles.transform.position = door.particlesEmitPivot.position;
			Message message = messages[_desciferedMessagesCount];
			// Colors the knock by the position of the next knock within the target rhythm,
			// wrapping with the target's length. For example, with a 4-knock target and 5 recorded
			// knocks, this gives 5%4 = 1 and 1/3 = 0.33.
			float p = (_playerMessage.timeStamps.Count % message.timeStamps.Count) / (message.timeStamps.Count - 1.0f);
			var main = _knockParticles.main;
			main.startColor = message.colorsGradient.Evaluate(p);
			main.startSize = cubeMessageParticlesStartSizeCurve.Evaluate(p) * 0.75f;
			main.startLifetime = cubeMessageParticlesStartLifeTimeCurve.Evaluate(p) * 0.75f;
			_knockParticles.Emit(1);
			_knockAnimationTime = 0;
		}
		// Only the first touch within range is kept, and a new touch is flagged so it is handled
		// on exactly one ActiveTick.
		if (_touch == null && IsInterestedInTouch(touch))
		{
			_touch = touch;
			_touch.Used = true;
			_hasReactedToTouch = false;
			_knockAnimationTime = 0;
		}
	}

	private Vector3 TouchToPosition(STTouch touch)
	{
		return touch.ScreenPositionAtZ(trans.position.z);
	}

	/// <summary>
	/// Hit test: the touch projected at z = 0 must lie within 5 world units of the cube's graphics
	/// pivot.
	/// </summary>
	private bool IsInterestedInTouch(STTouch touch)
	{
		return Vector3.Distance(touch.ScreenPositionAtZ(0), graphicsPivot.position) < 5;
	}

	/// <summary>
	/// Lets the door release its touch if it has ended, then clears the cube touch and stamps the
	/// release time used by the knocking silence timeout.
	/// </summary>
	public override void OnTouchEnd(STTouch touch)
	{
		door.OnTouchUpdate();
		if (touch == _touch)
		{
			_touch = null;
			_lastTouchTime = Time.time;
		}
	}

	/// <summary>
	/// Antenna on top of the cube. It twists and stretches with the cube's charge, follows the
	/// cube's scale, and can sink away and grow back.
	/// </summary>
	[Serializable]
	public class TopReceiver : SubComponent
	{
		[Header("References")]
		public Transform mainPivot;
		public Renderer renderer;
		
		[NonSerialized]
		private TopFloorKnockCube _knockCube;
		private Transform _receiverTransform;
		
		[Header("Animation")]
		public AnimationCurve receivingMessageTopReceiverTorsionAngleCurve;
		public AnimationCurve receivingMessageTopReceiverRotationCurve;
		public AnimationCurve receivingMessageTopReceiverScaleCurve;
		public AnimationCurve receivingMessageTopReceiverRotationSpeedCurve;

		[Header("Cone animation")]
		public AnimationCurve receivedMessageTopReceiverConeHideScaleCurve;
		
		[Header("Disappear Animation")]
		public AnimationCurve disappearScaleCurve;
		
		[NonSerialized]
		private Material _material;
		
		private Vector3 _originalTopScale;
		private Quaternion _originalTopLocalRotation;
		private Vector3 _originalTopLocalToMainGraphicsPosition;
		private float _idleRotation;

		private Vector3 _coneOriginalScale;

		public AnimationCurve appearScaleCurve;
		
		private int _angleID;
		private float _animatedChargeTime;
		private float _coneDisappearAnimationTime = -1;
		private float _disappearAnimationTime = -1;
		private float _disappearAnimationDuration;
		private float _appearAnimationTime = -1;
		private float _appearAnimationDuration;

		public override void Setup()
		{
			_receiverTransform = mainPivot;
			_material = renderer.material;
			_knockCube = master as TopFloorKnockCube;
			_angleID = Shader.PropertyToID("_Angle");

			_originalTopScale = _receiverTransform.localScale;
			_originalTopLocalRotation = _receiverTransform.localRotation;
			// Stores the position relative to the cube's graphics pivot, so the antenna rides
			// along with the cube's scale animations.
			_originalTopLocalToMainGraphicsPosition = _knockCube.graphicsPivot.InverseTransformPoint(_receiverTransform.position);
			
			_disappearAnimationDuration = disappearScaleCurve.Duration();
			_appearAnimationDuration = appearScaleCurve.Duration();

			_coneOriginalScale = renderer.transform.localScale;
		}

		public void Disappear()
		{
			_disappearAnimationTime = 0;
			_appearAnimationTime = -1;
			AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.knockCube_antennaGoingUpEffect, 0, 0.5f, Utils.ComputeNotePitch(-2));
		}

		public void Appear()
		{
			_appearAnimationTime = 0;
			_disappearAnimationTime = -1;
			_coneDisappearAnimationTime = -1;
			renderer.transform.localScale = _originalTopScale;
			AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.knockCube_antennaGoingUpEffect);
		}

		public void Reset()
		{
			_disappearAnimationTime = -1;
			_appearAnimationTime = -1;
			_coneDisappearAnimationTime = -1;
			_animatedChargeTime = 0;
			renderer.transform.localScale = _coneOriginalScale;
		}

		public override void Tick()
		{
			// Eases toward the cube's charge, twice as fast when the charge has just been cleared
			// to 0, so a cancellation snaps back quickly.
			_animatedChargeTime =
				Mathf.Lerp(_animatedChargeTime, _knockCube._chargingTime, Time.deltaTime * (_knockCube._chargingTime == 0 ? 20 : 10));
			// Not clamped, so the curves may be evaluated past 1 while the charge exceeds the
			// threshold.
			float chargeLerp = _animatedChargeTime / _knockCube.inactivityTimeToReceiveMessage;
			float torsionAngle = receivingMessageTopReceiverTorsionAngleCurve.Evaluate(chargeLerp) * Mathf.Deg2Rad;
			_material.SetFloat(_angleID, torsionAngle);
            
			Vector3 scale = _originalTopScale;
			scale.y *= receivingMessageTopReceiverScaleCurve.Evaluate(chargeLerp);


			if (_disappearAnimationTime >= 0)
			{
				_disappearAnimationTime += Time.deltaTime;
				scale.y *= disappearScaleCurve.Evaluate(_disappearAnimationTime);
				scale.y = Mathf.Max(scale.y, 0);
			}

			if (_appearAnimationTime >= 0)
			{
				_appearAnimationTime += Time.deltaTime;
				scale.y *= appearScaleCurve.Evaluate(_appearAnimationTime);
				if (_appearAnimationTime > _appearAnimationDuration)
				{
					_appearAnimationTime = -1;
				}
			}

			_receiverTransform.localScale = scale;

			Quaternion rotation = _originalTopLocalRotation;
			float currentTopAngle = 0 * receivingMessageTopReceiverRotationCurve.Evaluate(chargeLerp);
			rotation *= Quaternion.AngleAxis(-(currentTopAngle + _idleRotation), Vector3.up);
			_idleRotation += Time.deltaTime * receivingMessageTopReceiverRotationSpeedCurve.Evaluate(chargeLerp);
			_receiverTransform.localRotation = rotation;

			Vector3 position = _knockCube.graphicsPivot.TransformPoint(_originalTopLocalToMainGraphicsPosition);
			// Mathf.Lerp clamps t. While the timer is at -1 there is no drop, and past the
			// disappear duration the full 0.2 drop applies.
			position.y -= Mathf.Lerp(0, 0.2f, _disappearAnimationTime / _disappearAnimationDuration);
			_receiverTransform.position = position;

			// Once the eased charge passes 0.99 s, the cone-hide timer starts on the next frame.
			// It is held at 0 while the appear animation runs, and afterwards it shrinks the
			// cone's height and pulls its width between half and full.
			if (_animatedChargeTime > 0.99f)
			{
				if (_coneDisappearAnimationTime < 0 || _appearAnimationTime >= 0)
				{
					_coneDisappearAnimationTime = 0;
				}
				else
				{
					_coneDisappearAnimationTime += Time.deltaTime;
					Vector3 coneScale = _coneOriginalScale;
					coneScale.y *= receivedMessageTopReceiverConeHideScaleCurve.Evaluate(_coneDisappearAnimationTime);
					float widthAddition =
						Mathf.Lerp(0.5f, 1.0f, receivedMessageTopReceiverConeHideScaleCurve.Evaluate(_coneDisappearAnimationTime * 0.75f));
					coneScale.x *= widthAddition;
					coneScale.z *= widthAddition;
					renderer.transform.localScale = coneScale;
				}
			}
			else if (_animatedChargeTime < 0.01f && _coneDisappearAnimationTime > 0)
			{
				_coneDisappearAnimationTime = -1;
				renderer.transform.localScale = _originalTopScale;
			}

			// Hides the renderer whenever the scale has collapsed to zero height.
			renderer.enabled = renderer.transform.localScale.y > 0;
		}
	}
	
	/// <summary>
	/// Ball at the antenna tip. It grows with the charge until Appear, then blends visual settings
	/// chosen by the cube's state, beeps, taps and the last decision.
	/// </summary>
	[Serializable]
	public class TopReceiverBall : SubComponent
	{
		[Header("References")]
		public Renderer renderer;
		public Transform tipPivot;
		
		[NonSerialized]
		private TopFloorKnockCube _knockCube;
		private Transform _ballTransform;

		[Header("Animation")]
		public AnimationCurve appearScaleCurve;
		public AnimationCurve disappearScaleCurve;
		public AnimationCurve receiveMessageScaleCurve;
		public AnimationCurve idleOffsetLoopCurve;


		[Header("Tap reaction")]
		public AnimationCurve tapReactCurve;
		public AnimationCurve tapScaleCurve;

		public AnimationCurve beepReactCurve;

		[Header("State Change")]
		public AnimationCurve stateChangeScaleCurve;
		[NonSerialized]
		private Material _material;

		[Header("Configurations")]
		public BallConfiguration[] configurations;
		public BallConfiguration tapConfiguration;
		public BallConfiguration beepConfiguration;
		public BallConfiguration decidedCorrectConfiguration;
		public BallConfiguration decidedInCorrectConfiguration;
		private BallConfiguration _ballConfiguration;
		private BallConfiguration _targetBallConfiguration;
		
		private Vector3 _originalTopScale;
		private Quaternion _originalTopLocalRotation;
		private Vector3 _originalTopLocalPosition;
		private float _idleRotation;


		/// <summary>
		/// Index into configurations used until a state match is found, so that array needs at
		/// least four entries before the first match.
		/// </summary>
		private int _currentConfig = 3;
		private int _DeformScaleSinID;
		private int _DeformScaleCosID;
		private int _TimeScalesID;
		private int _ColorID;
		private int _SecondaryColorID;
		private Vector3 _appearScale;
		private float _appearTime = -1;
		private float _stateChangeAnimationTime = -1;

		private float _tapAnimationTime = -1;
		private float _tapVisualsChangeAnimationTime = -1;
		private float _beepVisualsChangeAnimationTime = -1;
		private float _beepAnimationTime = -1;
		private float _idleOffsetAnimationTime;
		private float _disappearAnimationTime;

		public override void Setup()
		{
			_ballTransform = renderer.transform;
			_material = renderer.material;
			_knockCube = master as TopFloorKnockCube;
			_DeformScaleSinID = Shader.PropertyToID("_DeformScale");
			_DeformScaleCosID = Shader.PropertyToID("_DeformScale2");
			_TimeScalesID = Shader.PropertyToID("_TimeScales");
			_ColorID = Shader.PropertyToID("_Color");
			_SecondaryColorID = Shader.PropertyToID("_SecondaryColor");
			_originalTopScale = _ballTransform.localScale;
			_originalTopLocalRotation = _ballTransform.localRotation;
			_originalTopLocalPosition = _ballTransform.localPosition;

			_ballConfiguration = new BallConfiguration();
			_targetBallConfiguration = new BallConfiguration();


			Reset();
		}

		public void Reset()
		{
			_ballConfiguration.CopyFrom(configurations[0]);
			_appearTime = -1;
			_stateChangeAnimationTime = -1;
			_tapAnimationTime = -1;
			_tapVisualsChangeAnimationTime = -1;
			_beepVisualsChangeAnimationTime = -1;
			_beepAnimationTime = -1;
			_disappearAnimationTime = -1;
			_isCorrectDecision = false;
			_ballTransform.gameObject.SetActive(true);
		}

		/// <summary>
		/// Advances all the running timers, then computes the scale, position and target look in
		/// that order, and pushes the eased configuration to the material.
		/// </summary>
		public override void Tick()
		{
			float chargeLerp =
				_knockCube._chargingTime / _knockCube.inactivityTimeToReceiveMessage;
			AnimationTick();

			Vector3 scale = _originalTopScale;

			// Before Appear, the size follows the charge alone. After Appear, it blends from
			// _appearScale into the configured size, with a state-change pulse, a beep dip and the
			// disappear factor.
			if (_appearTime == -1)
			{
				scale *= receiveMessageScaleCurve.Evaluate(chargeLerp);
			}
			else
			{
				scale += Vector3.one * (stateChangeScaleCurve.Evaluate(_stateChangeAnimationTime) 
				                        - 2 * tapScaleCurve.Evaluate(_beepAnimationTime));
				scale = Vector3.LerpUnclamped(_appearScale,
					                scale * _ballConfiguration.overallSizeFactor,
					                appearScaleCurve.Evaluate(_appearTime)) *
				        disappearScaleCurve.Evaluate(_disappearAnimationTime);
			}

			_ballTransform.localScale = scale;

			Vector3 position = tipPivot.position;
			_idleOffsetAnimationTime += Time.deltaTime * _ballConfiguration.idleOffsetTimeSpeed;
			_ballTransform.position = position;

			// On a state change, the first configuration with the same state is chosen and the
			// state-change pulse restarts. If none matches, the current index stays.
			if (_knockCube._state != _ballConfiguration.state)
			{
				for (int i = 0; i < configurations.Length; i++)
				{
					if (configurations[i].state == _knockCube._state)
					{
						_currentConfig = i;
						_stateChangeAnimationTime = 0;
						break;
					}
				}
			}

			// The target is rebuilt each frame from a copy, so the mixes never alter the shared
			// configuration assets. The beep mix comes before the tap mix, so the tap wins where
			// both are active.
			BallConfiguration targetConfiguration = GetBallConfiguration();
			_targetBallConfiguration.CopyFrom(targetConfiguration);
			float tapLerp = tapReactCurve.Evaluate(_tapVisualsChangeAnimationTime);
			float beepLerp = beepReactCurve.Evaluate(_beepVisualsChangeAnimationTime);
			_targetBallConfiguration.MixWith(beepConfiguration, beepLerp);
			_targetBallConfiguration.MixWith(tapConfiguration, tapLerp);
			_ballConfiguration.LerpTo(_targetBallConfiguration);
			
			_material.SetVector(_ColorID, _ballConfiguration.primaryColor);
			_material.SetVector(_SecondaryColorID, _ballConfiguration.secondaryColor);
			_material.SetVector(_DeformScaleSinID, _ballConfiguration.deformScaleSin);
			_material.SetVector(_DeformScaleCosID, _ballConfiguration.deformScaleCos);
			_material.SetVector(_TimeScalesID, _ballConfiguration.timeScales);
		}

		private void AnimationTick()
		{
			float timeDelta = Time.deltaTime;
			if (_appearTime >= 0)
			{
				_appearTime += timeDelta;
			}

			if (_stateChangeAnimationTime >= 0)
			{
				_stateChangeAnimationTime += timeDelta;
			}

			if (_tapAnimationTime >= 0)
			{
				_tapAnimationTime += timeDelta;
			}

			if (_tapVisualsChangeAnimationTime >= 0)
			{
				_tapVisualsChangeAnimationTime += timeDelta;
			}

			if (_beepAnimationTime >= 0)
			{
				_beepAnimationTime += timeDelta;
			}

			if (_beepVisualsChangeAnimationTime >= 0)
			{
				_beepVisualsChangeAnimationTime += timeDelta;
			}

			if (_disappearAnimationTime >= 0)
			{
				_disappearAnimationTime += timeDelta;
			}
		}

		public void Appear()
		{
			_appearScale = _originalTopScale;
			_appearTime = 0;
		}

		public void Disappear()
		{
			_disappearAnimationTime = 0;
		}

		/// <summary>
		/// A tap changes the visuals only for playback taps in Deciding or player taps in
		/// PlayerKnocking, but the tap timer always restarts.
		/// </summary>
		public void Tap(bool isPlayback = false)
		{
			if ((isPlayback && _ballConfiguration.state == State.Deciding) ||
			    (!isPlayback && _ballConfiguration.state == State.PlayerKnocking))
			{
				_tapVisualsChangeAnimationTime = 0;
			}

			_tapAnimationTime = 0;
		}

		/// <summary>
		/// The beep size dip is skipped while deciding, but the color and deformation reaction
		/// always restarts.
		/// </summary>
		public void Beep()
		{
			if (_ballConfiguration.state != State.Deciding)
			{
				_beepAnimationTime = 0;
			}

			_beepVisualsChangeAnimationTime = 0;
		}

		private bool _isCorrectDecision;

		public void SetDecision(bool isCorrect)
		{
			_isCorrectDecision = isCorrect;
		}

		/// <summary>
		/// Decided has two looks, and the most recent SetDecision call picks between them.
		/// </summary>
		public BallConfiguration GetBallConfiguration()
		{
			BallConfiguration config = configurations[_currentConfig];
			if (config.state == State.Decided)
			{
				config = _isCorrectDecision ? decidedCorrectConfiguration : decidedInCorrectConfiguration;
			}

			return config;
		}

		/// <summary>
		/// Set of ball visuals. state tags which cube state it belongs to, and lerpFactor scales
		/// how fast LerpTo eases toward it.
		/// </summary>
		[Serializable]
		public class BallConfiguration
		{
			public State state = State.None;
			public float overallSizeFactor = 1;
			public float heightOffset;
			public float idleOffsetTimeSpeed = 1;
			public Color primaryColor;
			public Color secondaryColor;
			public Vector4 deformScaleSin;
			public Vector4 deformScaleCos;
			public Vector4 timeScales;
			public float lerpFactor = 1;

			/// <summary>
			/// Takes the target's state at once and eases the other fields by a frame-rate-scaled
			/// step, clamped by Lerp at 1. For example, at 60 fps with a factor of 1, colors cover
			/// 1/3 of the remaining gap per frame and the size fields cover 1/6.
			/// </summary>
			public void LerpTo(BallConfiguration ballConfiguration)
			{
				state = ballConfiguration.state;
				float factor = ballConfiguration.lerpFactor;
                
				overallSizeFactor = Mathf.Lerp(overallSizeFactor, ballConfiguration.overallSizeFactor, Time.deltaTime * 10 * factor);
				heightOffset = Mathf.Lerp(heightOffset, ballConfiguration.heightOffset, Time.deltaTime * 10 * factor);
				idleOffsetTimeSpeed = Mathf.Lerp(idleOffsetTimeSpeed, ballConfiguration.idleOffsetTimeSpeed, Time.deltaTime * 10 * factor);
				primaryColor = Color.Lerp(primaryColor, ballConfiguration.primaryColor, Time.deltaTime * 20 * factor);
				secondaryColor = Color.Lerp(secondaryColor, ballConfiguration.secondaryColor, Time.deltaTime * 20 * factor);
				deformScaleSin = Vector4.Lerp(deformScaleSin, ballConfiguration.deformScaleSin, Time.deltaTime * 20 * factor);
				deformScaleCos = Vector4.Lerp(deformScaleCos, ballConfiguration.deformScaleCos, Time.deltaTime * 20 * factor);
				timeScales = Vector4.Lerp(timeScales, ballConfiguration.timeScales, Time.deltaTime * 20 * factor);
			}
            
			/// <summary>
			/// Copies every field except lerpFactor, which keeps the receiving object's own value.
			/// </summary>
			public void CopyFrom(BallConfiguration ballConfiguration)
			{
				state = ballConfiguration.state;
				overallSizeFactor = ballConfiguration.overallSizeFactor;
				heightOffset = ballConfiguration.heightOffset;
				idleOffsetTimeSpeed = ballConfiguration.idleOffsetTimeSpeed;
				primaryColor = ballConfiguration.primaryColor;
				secondaryColor = ballConfiguration.secondaryColor;
				deformScaleSin = ballConfiguration.deformScaleSin;
				deformScaleCos = ballConfiguration.deformScaleCos;
				timeScales = ballConfiguration.timeScales;
			}

			/// <summary>
			/// Blends the visual fields toward another configuration by lerp, skipping the work
			/// when lerp is 0. state is left unchanged.
			/// </summary>
			public void MixWith(BallConfiguration ballConfiguration, float lerp)
			{
				if (lerp != 0)
				{
					overallSizeFactor = Mathf.Lerp(overallSizeFactor, ballConfiguration.overallSizeFactor, lerp);
					heightOffset = Mathf.Lerp(heightOffset, ballConfiguration.heightOffset, lerp);
					idleOffsetTimeSpeed = Mathf.Lerp(idleOffsetTimeSpeed, ballConfiguration.idleOffsetTimeSpeed, lerp);
					primaryColor = Color.Lerp(primaryColor, ballConfiguration.primaryColor, lerp);
					secondaryColor = Color.Lerp(secondaryColor, ballConfiguration.secondaryColor, lerp);
					deformScaleSin = Vector4.Lerp(deformScaleSin, ballConfiguration.deformScaleSin, lerp);
					deformScaleCos = Vector4.Lerp(deformScaleCos, ballConfiguration.deformScaleCos, lerp);
					timeScales = Vector4.Lerp(timeScales, ballConfiguration.timeScales, lerp);
				}
			}
		}
	}

	/// <summary>
	/// Door the player knocks on. It slides in and out along local z, swings about its up axis when
	/// knocked, and accepts one touch at a time.
	/// </summary>
	[Serializable]
	public class TopFloorKnockCubeDoor : SubComponent
	{
		[Header("References")]
		public Renderer renderer;
		public Transform graphicsPivot;
		public Transform particlesEmitPivot;
		
		[Header("Knock Animation")]
		public AnimationCurve onTouchRotationCurve;
		public AnimationCurve onTouchReleaseRotationCurve;
		
		[Header("Appear Animation")]
		public AnimationCurve appearOffsetCurve;
		public AnimationCurve disappearOffsetCurve;
		
		[Header("Open Animation")]
		public AnimationCurve openRotationCurve;
		public AnimationCurve closeRotationcurve;

		private float _onTouchAnimationTime = -1;
		private float _onTouchReleaseAnimationTime = -1;
		private float _onTouchAnimationDuration;
		private float _onTouchReleaseAnimationDuration;
        
		private Bounds _touchBounds;
        
		private STTouch _touch;


		private float _doorRotation;
		private Quaternion _doorOriginalLocalRotation;
		private Vector3 _doorOriginalLocalPosition;
		private float _doorOffset;
		private float _disappearAnimationTime = -1;
		private float _appearAnimationTime = -1;

		public override void Setup()
		{
			// The hit-test bounds are captured once here, so later movement of the door is not
			// reflected in them.
			_touchBounds = renderer.bounds;
			_onTouchReleaseAnimationDuration = onTouchReleaseRotationCurve.Duration();
			_onTouchAnimationDuration = onTouchRotationCurve.Duration();
			_doorOriginalLocalRotation = graphicsPivot.localRotation;
			_doorOriginalLocalPosition = graphicsPivot.localPosition;
        }

		/// <summary>
		/// A new knock restarts the swing and cancels any release swing in progress.
		/// </summary>
		public void OnTouchStart(STTouch touch)
		{
			_touch = touch;
			_onTouchAnimationTime = 0;
			_onTouchReleaseAnimationTime = -1;

			AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.cubeAudioHub.knockCube_playerKnockEffect);
		}

		public void OnTouchEnd(STTouch touch)
		{
			_touch = null;
		}

		public void Appear()
		{
			_appearAnimationTime = 0;
			_disappearAnimationTime = -1;
		}
		
		/// <summary>
		/// With animate set to false, the timer jumps to the end of the curve and Tick applies the
		/// hidden offset immediately.
		/// </summary>
		public void Disappear(bool animate = true)
		{
			_appearAnimationTime = -1;
			_disappearAnimationTime = 0;

			if (!animate)
			{
				_disappearAnimationTime = disappearOffsetCurve.Duration();
				Tick();
			}
		}

		/// <summary>
		/// The knock swing runs through its curve and keeps running until its touch is released.
		/// The release then scales the last angle by the release curve before settling at 0.
		/// </summary>
		public override void Tick()
		{
			float rotationAngle = 0;
			if (_onTouchAnimationTime >= 0)
			{
				_onTouchAnimationTime += Time.deltaTime;
				_doorRotation = onTouchRotationCurve.Evaluate(_onTouchAnimationTime);
				rotationAngle = _doorRotation;
				if (_onTouchAnimationTime > _onTouchAnimationDuration)
				{
					if (_touch == null)
					{
						_onTouchReleaseAnimationTime = 0;
						_onTouchAnimationTime = -1;
					}
				}
			}
			else if (_onTouchReleaseAnimationTime >= 0)
			{
				_onTouchReleaseAnimationTime += Time.deltaTime;
				rotationAngle = _doorRotation * onTouchReleaseRotationCurve.Evaluate(_onTouchReleaseAnimationTime);
				if (_onTouchReleaseAnimationTime > _onTouchReleaseAnimationDuration)
				{
					_doorRotation = 0;
					_onTouchReleaseAnimationTime = -1;
				}
			}
			
			graphicsPivot.localRotation = _doorOriginalLocalRotation * Quaternion.AngleAxis(rotationAngle, Vector3.up);

			Vector3 position = _doorOriginalLocalPosition;

			// Appearing scales the offset stored by the last disappear, so the door slides in from
			// wherever it was hidden. After Reset the offset is 0, so Appear does not move it
			// until a disappear has run.
			if (_appearAnimationTime >= 0)
			{
				_appearAnimationTime += Time.deltaTime;
				position.z += _doorOffset * appearOffsetCurve.Evaluate(_appearAnimationTime);
			}
			else if (_disappearAnimationTime >= 0)
			{
				_disappearAnimationTime += Time.deltaTime;
				_doorOffset = disappearOffsetCurve.Evaluate(_disappearAnimationTime);
				position.z += _doorOffset;
			}

			graphicsPivot.localPosition = position;
		}

		/// <summary>
		/// Releases the door's touch only once the touch reports the Release state.
		/// </summary>
		public void OnTouchUpdate()
		{
			if (_touch != null && _touch.State == STTouchState.Release)
			{
				OnTouchEnd(_touch);
				_touch = null;
			}
		}

		public bool HasTouch()
		{
			return _touch != null;
		}

		/// <summary>
		/// The appear timer is never set back to -1 once it has finished, so the door takes touches
		/// from Appear until Disappear or Reset, within 3 units of its bounds, and only while it
		/// holds no other touch.
		/// </summary>
		public bool IsInterestedInTouch(STTouch touch)
		{
			if (_appearAnimationTime >= 0)
			{
				Vector3 touchPosition = touch.ScreenPositionAtZ(_touchBounds.center.z);
				Vector3 closestPoint = _touchBounds.ClosestPoint(touchPosition);
				return _touch == null && Vector3.Distance(closestPoint, touchPosition) < 3;
			}

			return false;
		}

		/// <summary>
		/// Clears all timers, the offset and the swing angle. The transform keeps its last pose
		/// until the next Tick.
		/// </summary>
		public void Reset()
		{
			_onTouchAnimationTime = -1;
			_onTouchReleaseAnimationTime = -1;
			_disappearAnimationTime = -1;
			_appearAnimationTime = -1;
			_doorOffset = 0;
			_doorRotation = 0;
		}
	}
}
