/*
 * Sets up the lobby according to where the player came from. Coming from the start screen, a
 * camera intro plays (long on the first visit, short afterwards) with the player placed at the
 * achievement wall and movement locked. Coming from any other level, the player is placed at that
 * level's door. Tick unlocks movement once the intro clip's length has passed and stops any
 * playing song once transitions end. Init must run before Setup, which reads the previous level
 * that Init stores.
 */
using PlaygroundSplines;
using UnityEngine;

public class Lobby : Corridor
{
		private enum LobbyIntroductionType
		{
				None,
				Long,
				Short
		}

		/// <summary>
		/// Static, so it survives scene loads. Setup sets it and Init reads it to choose between
		/// the long and short intro.
		/// </summary>
		public static bool hasVisitedLobby = false;

		[Header("Room Content")]
		public DoorBase[] doors;

		public SlidingDoor[] slidingWindows;

		public Character playerCharacter;

		public Transform achievementWallPosition;

		public EntranceDoorLobby entranceDoor;

		[Header("Navigation Spline")]
		public PlaygroundSpline navigationSpline;

		public SplineExtensionDirectionVector directionVector;

		public SplineExtensionValueCurve[] windowAmbienceCurves;

		public AnimationClip shortCameraIntro;

		public AnimationClip longCameraIntro;

		[Header("Lobby Introduction")]
		public float fromTitleScreenTransitionTime = 2f;

		private float _cameraIntroLength;

		private float _timeStartedIntro;

		private LobbyIntroductionType _introType;

		private MovementControllerRail _movementController;

		private Transform _cameraTransform;

		private LevelData _previousLevel;

		public override void Init()
		{
				if (Application.isPlaying)
				{
						_cameraTransform = RootBehaviour<Game>.Instance.mainCamera.transform;
						_movementController = playerCharacter.movement as MovementControllerRail;
						_previousLevel = SingleBehaviour<LevelManager>.Instance.GetPreviousLevel();
						// With no previous level nothing is placed, and _introType keeps its
						// default of None.
						if (_previousLevel != null)
						{
								if (_previousLevel.levelType == LevelType.StartScreen)
								{
										if (hasVisitedLobby)
										{
												StartLobbyIntroduction(LobbyIntroductionType.Short);
										}
										else
										{
												StartLobbyIntroduction(LobbyIntroductionType.Long);
										}
								}
								else
								{
										_introType = LobbyIntroductionType.None;
										RootBehaviour<Game>.Instance.currentRoom.SetPlayerToDoor(playerCharacter, navigationSpline, directionVector, doors);
								}
						}
				}
		}

		public override void Setup()
		{
				base.Setup();
				hasVisitedLobby = true;
				if (_previousLevel != null && _previousLevel.levelType == LevelType.StartScreen)
				{
						SingleBehaviour<LevelManager>.Instance.SetSpecialTransitionTime(fromTitleScreenTransitionTime);
				}
		}

		public override void Tick()
		{
				if (!SingleBehaviour<LevelManager>.Instance.IsLoadingScene())
				{
						// The end of the intro is timed from Time.time at start plus the clip
						// length, not by polling the animation.
						if (_introType != LobbyIntroductionType.None && Time.time >= _timeStartedIntro + _cameraIntroLength)
						{
								// Once the intro ends, the player's first step is set to the right
								// and movement is allowed again.
								_movementController.SetFirstStepMovement(FirstStepMoveDirection.Right);
								_movementController.canMove = true;
								_introType = LobbyIntroductionType.None;
						}
						if (!SingleBehaviour<LevelManager>.Instance.IsTransitioning() && SingleBehaviour<MusicPlayer>.Instance.IsPlaying())
						{
								SingleBehaviour<MusicPlayer>.Instance.StopCurrentSong(true);
						}
				}
		}

		private void StartLobbyIntroduction(LobbyIntroductionType introType)
		{
				_introType = introType;
				_movementController.canMove = false;
				RootBehaviour<Game>.Instance.currentRoom.SetPlayerToTransform(playerCharacter, navigationSpline, directionVector, achievementWallPosition);
				// A new Animation component is added to the main camera on each intro.
				Animation animation = RootBehaviour<Game>.Instance.mainCamera.gameObject.AddComponent<Animation>();
				AnimationClip animationClip;
				if (introType == LobbyIntroductionType.Long)
				{
						animationClip = longCameraIntro;
				}
				else
				{
						animationClip = shortCameraIntro;
				}
				animation.AddClip(animationClip, animationClip.name);
				animation.Play(animationClip.name);
				_cameraIntroLength = animationClip.length;
				_timeStartedIntro = Time.time;
				// The entrance door is shown fully open and waits the intro's length before
				// closing.
				entranceDoor.SetAsOpenAndClose(1f, _cameraIntroLength);
		}
}
