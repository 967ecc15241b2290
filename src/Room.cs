/*
 * Base class for a scene's room. It holds the controllers, reports entry and exit to Tracking,
 * starts the room's music and places the player on a navigation spline. Setup reads the current
 * level from LevelManager and uses it for tracking and music volume. _LateSetup then calls
 * LoadData, which, like UpdateSaveData and OnRoomLeave, is an empty virtual hook here. Subclasses
 * call SetPlayerToDoor to put the player at the door of the level they came from.
 */
using PlaygroundSplines;
using UnityEngine;

public class Room : MasterBehaviour
{
		[Header("Controllers")]
		public CameraController cameraController;

		public TouchController touchController;

		public AudioController audioController;

		protected ApplicationDataManager applicationDataManager;

		[Header("Audio")]
		public bool playMusicAutomatically = true;

		public SceneAudioHub audioHub;

		protected LevelData _currentLevel;

		public static bool movePlayerAutomatically;

		/// <summary>
		/// Shared by all rooms; DebugSetPlayerSpeed writes this value.
		/// </summary>
		public static float movePlayerAutomaticallySpeed = 1f;

		protected override void _Setup()
		{
				base._Setup();
		}

		public override void _LateSetup()
		{
				base._LateSetup();
				LoadData();
		}

		public override void Setup()
		{
				base.Setup();
				applicationDataManager = RootBehaviour<Game>.Instance.applicationDataManager;
				_currentLevel = SingleBehaviour<LevelManager>.Instance.GetCurrentLevel();
				Tracking.OnEnterRoom(_currentLevel.levelName);
				// Music starts only if the flag is on and an audio hub is assigned.
				if (playMusicAutomatically && audioHub != null)
				{
						PlayRoomMusic();
				}
		}

		private void DebugMovePlayerAutomatically()
		{
		}

		private void DebugSetPlayerSpeed(float value)
		{
				movePlayerAutomaticallySpeed = value;
		}

		protected void EnableRecoding()
		{
		}

		public void PreloadRoomMusic()
		{
				for (int i = 0; i < audioHub.musicTracks.Length; i++)
				{
						// Preloads each listed track's audio data ahead of playback.
						audioHub.musicTracks[i].LoadAudioData();
				}
		}

		public void PlayRoomMusic()
		{
				// A non-empty track list takes priority over the single music clip. Each listed
				// track is passed with false, while the single clip is passed with true.
				if (audioHub.musicTracks != null && audioHub.musicTracks.Length > 0)
				{
						for (int i = 0; i < audioHub.musicTracks.Length; i++)
						{
								SingleBehaviour<MusicPlayer>.Instance.SetMusicTrack(audioHub.musicTracks[i], false);
						}
				}
				else if (audioHub.music != null)
				{
						SingleBehaviour<MusicPlayer>.Instance.SetMusicTrack(audioHub.music, true);
				}
				if (SingleBehaviour<MusicPlayer>.Instance != null)
				{
						float smoothSpeed = 10f;
						// Hub levels move the music toward the level's volume ten times more
						// slowly (speed 1 instead of 10).
						if (_currentLevel.levelType == LevelType.Hub)
						{
								smoothSpeed = 1f;
						}
						SingleBehaviour<MusicPlayer>.Instance.SetMasterVolume(_currentLevel.musicVolume, smoothSpeed);
				}
		}

		public void SetPlayerToTransform(Character playerCharacter, PlaygroundSpline navigationSpline, SplineExtensionDirectionVector dirVector, Transform positionTransform)
		{
				// Finds the spline point nearest the transform (passing 16 to the search), then
				// faces the player along the spline's direction vector at that spline time.
				SplinePositionTime splinePositionTime = navigationSpline.ClosestSplinePositionAndTime(positionTransform.position, 16);
				Quaternion facingDirection = Quaternion.LookRotation(dirVector.GetInterpolatedDirectionVector(splinePositionTime.time));
				playerCharacter.SetRailMovementInfo(splinePositionTime.time, splinePositionTime.position, facingDirection);
		}

		public void SetPlayerToDoor(Character playerCharacter, PlaygroundSpline navigationSpline, SplineExtensionDirectionVector dirVector, DoorBase[] doors)
		{
				LevelData previousLevel = SingleBehaviour<LevelManager>.Instance.GetPreviousLevel();
				if (previousLevel != null)
				{
						// With no previous level, or no door leading to it, the player is left
						// where it is.
						DoorBase doorWithLevel = GetDoorWithLevel(previousLevel, doors);
						if (doorWithLevel != null)
						{
								Vector3 position = doorWithLevel.connectedLevelLoader.transform.position;
								SplinePositionTime splinePositionTime = navigationSpline.ClosestSplinePositionAndTime(position, 16);
								Quaternion facingDirection = Quaternion.LookRotation(dirVector.GetInterpolatedDirectionVector(splinePositionTime.time));
								playerCharacter.SetRailMovementInfo(splinePositionTime.time, splinePositionTime.position, facingDirection);
								FirstStepMoveDirection firstStepMoveDirection = doorWithLevel.firstStepMoveDirection;
								if (doorWithLevel.firstStepMoveDirection == FirstStepMoveDirection.Random)
								{
										// Random.Range with ints excludes the upper bound, so 0
										// and 1 are equally likely, giving a 50/50 first step.
										if (Random.Range(0, 2) == 0)
										{
												firstStepMoveDirection = FirstStepMoveDirection.Left;
										}
										else
										{
												firstStepMoveDirection = FirstStepMoveDirection.Right;
										}
								}
								playerCharacter.SetFirstStepMovement(firstStepMoveDirection);
								doorWithLevel.SetAsOpenAndClose();
								// LevelManager is given the position of the door's loader as its
								// target.
								SingleBehaviour<LevelManager>.Instance.SetTargetPosition(position);
						}
				}
		}

		private DoorBase GetDoorWithLevel(LevelData level, DoorBase[] doors)
		{
				for (int i = 0; i < doors.Length; i++)
				{
						DoorBase doorBase = doors[i];
						// Returns the first door whose loader targets the given level, or null
						// when none does.
						if (doorBase.connectedLevelLoader.levelToLoad == level)
						{
								return doorBase;
						}
				}
				return null;
		}

		public virtual void OnRoomLeave()
		{
		}

		public virtual void OnRoomExit()
		{
				// Exit is tracked under whichever level LevelManager reports as current at call
				// time.
				Tracking.OnExitRoom(SingleBehaviour<LevelManager>.Instance.GetCurrentLevel().levelName);
		}

		public virtual void UpdateSaveData()
		{
		}

		protected virtual void LoadData()
		{
		}
}
