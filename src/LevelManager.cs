/*
 * Runs level changes. LoadLevelWithTransition saves, disables touch and queues a level. Update
 * then fades an overlay in, starts an async scene load held before activation, and lets it
 * activate once the loading screen is gone. In the new scene the overlay starts opaque and fades
 * out. Current and previous level are static, so they survive scene loads, while every other field
 * starts fresh each scene. Update also handles the back key.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelManager : SingleBehaviour<LevelManager>
{
    public LevelData[] levels;

	private LevelData _levelToLoadAfterTransition;

    /// <summary>
    /// Being static, this keeps its value across scene loads even when this component is recreated.
    /// </summary>
    private static LevelData _currentLevel;

    private static LevelData _previousLevel;

    private bool _useTargetPosition = true;

	private SceneGUI _sceneGui;

	private OverlayGUI _overlayGui;

	private AsyncOperation _asyncSceneLoad;

	private LoadingScreen _loadingScreen;

	private float _transitionTime;

	private float _currentTransitionAlpha;

	private Vector3 _targetPosition;

	private bool _isLoadingScene;

	private bool _asyncSceneLoadIsDone;

	private int _framesToWaitAtStartOfLoad;

	private float _degug_LoadStartTimestamp;

	private const float FAKE_LOAD_TIME = 2f;

    private void Awake()
	{
		_loadingScreen = LoadingScreen.Instance;

		int buildIndex = SceneManager.GetActiveScene().buildIndex;

        // The lookup matches on levelIndex rather than array position and yields null if nothing
        // matches. It only runs when no level is known yet.
        if (buildIndex <= levels.Length)
		{
            if (_currentLevel == null)
			{
                _currentLevel = GetLevelDataBySceneIndex(buildIndex);
			}
		}
	}

	public void DebugLoadLevel(int levelIndex)
	{
		// Sets the back-button target from the asset, since a direct load skips LoadLevelAsync.
		if (levels[levelIndex].connectedPreviousLevel != null)
		{
			_previousLevel = levels[levelIndex].connectedPreviousLevel;
		}
		MusicPlayer.Instance.StopCurrentSong(true);
		SceneManager.LoadScene(levelIndex);
	}

    private LevelData GetLevelDataBySceneIndex(int sceneIndex)
	{
		// Linear search; the first match wins.
		foreach (LevelData levelData in levels)
		{
			if (levelData.levelIndex == sceneIndex)
			{
				return levelData;
			}
		}
		return null;
	}

	private void Start()
	{
		_sceneGui = Game.Instance.sceneGui;
		if (_sceneGui == null)
		{
			_overlayGui = Game.Instance.title.overlayGui;
		}
		else
		{
			_overlayGui = _sceneGui.overlayGui;
		}

        // Each scene starts fully covered so that Update fades the overlay out.
        _currentTransitionAlpha = 1f;

        // A scene missing from levels gets no overlay colour, no fade timing and no back-button
        // setup.
        if (_currentLevel == null)
        {
            return;
        }

        _overlayGui.SetOverlayColor(_currentLevel.transitionColor);
		_transitionTime = _currentLevel.transitionTime;
		// The fade holds for two updates with zero delta before it starts moving.
		_framesToWaitAtStartOfLoad = 2;

		if (_sceneGui != null)
		{
            if (_currentLevel.backButtonType == BackButtonType.BackToPreviousLevel)
			{
                _sceneGui.backButton.Appear();

                // Without a known previous level, the button keeps whatever target the scene
                // already had.
                if (_previousLevel != null)
				{
                    _sceneGui.levelToLoadOnBackButton = _previousLevel;
				}
			}
			else if (_currentLevel.backButtonType == BackButtonType.Hidden)
			{
				_sceneGui.backButton.Hide();
			}
		}
	}

	private void LoadLevelAsync(LevelData level)
	{
		_previousLevel = _currentLevel;
		_currentLevel = level;
		_levelToLoadAfterTransition = null;
		_asyncSceneLoad = SceneManager.LoadSceneAsync(level.levelIndex);
		// With activation disabled, Unity stops the load at progress 0.9 until it is re-enabled.
		_asyncSceneLoad.allowSceneActivation = false;
		_isLoadingScene = true;
		_degug_LoadStartTimestamp = Time.time;
	}

	private void Update()
	{
		if (_asyncSceneLoad != null)
		{
			_asyncSceneLoadIsDone = _asyncSceneLoad.isDone;
			// Progress 0.9 means loaded and waiting, so the loading screen is told to hide. Once
			// it reports inactive, activation is allowed.
			if (Mathf.Approximately(_asyncSceneLoad.progress, 0.9f) && _loadingScreen.IsTargetActive())
			{
				_loadingScreen.HideLoadingScreen();
			}
			if (!_loadingScreen.IsActive())
			{
				_asyncSceneLoad.allowSceneActivation = true;
			}
			if (!_asyncSceneLoad.isDone)
			{
				// Nothing else in Update runs until the new scene has activated.
				return;
			}
		}
		ProcessAndroidBackButton();
		// Capping the delta at 1/30 s keeps a frame hitch from skipping most of the fade.
		float deltaTime = Mathf.Min(Time.deltaTime, 1f / 30f);
		if (_framesToWaitAtStartOfLoad > 0)
		{
			_framesToWaitAtStartOfLoad--;
			deltaTime = 0f;
		}
		if (_levelToLoadAfterTransition != null)
		{
			// Fade-in: a transitionTime of 0.4 at 60 fps adds about 0.042 per frame, so it takes
			// 24 frames.
			_currentTransitionAlpha += deltaTime / _transitionTime;
			if (_currentTransitionAlpha >= 1f)
			{
				// LoadLevelAsync clears the queued level, so this branch fires once. _currentLevel
				// is already the new level, so its colour decides the loading-screen flag.
				LoadLevelAsync(_levelToLoadAfterTransition);
				_loadingScreen.ShowLoadingScreen(_currentLevel.transitionColor == Color.white);
				_currentTransitionAlpha = 1f;
			}
			_overlayGui.SetOverlayAlpha(_currentTransitionAlpha);
			
        }
		else if (_currentTransitionAlpha > 0f)
		{
			if (Mathf.Approximately(_currentTransitionAlpha, 1f))
			{
				// Alpha sits at 1 only on the first fade-out frame, so touch comes back as the new
				// scene is revealed.
				SimplyTouch.Instance.Reactivate();
			}
			_currentTransitionAlpha -= deltaTime / _transitionTime;
			if (_currentTransitionAlpha < 0f)
			{
				if (MusicPlayer.Instance != null)
				{
					MusicPlayer.Instance.StopTransitioningLoop();
				}
				// Restores the level's own fade time after any SetSpecialTransitionTime override.
				_transitionTime = _currentLevel.transitionTime;
				_currentTransitionAlpha = 0f;
			}
			_overlayGui.SetOverlayAlpha(_currentTransitionAlpha);
			
        }
		// Loading volume is the inverse of overlay opacity, so sound fades with the picture.
		AudioManager.levelLoadingVolume = 1f - _overlayGui.GetAlpha();
	}

	public void SetSpecialTransitionTime(float transitionTime)
	{
		_transitionTime = transitionTime;
	}

    public void LoadLevelWithTransition(LevelData level, Vector3 targetPosition, bool useTargetPosition = true)
	{
		// Only one transition can be queued; later calls are ignored until the load starts.
		if (_levelToLoadAfterTransition != null)
		{
			return;
		}

        Game.Instance.currentRoom.OnRoomExit();

        _levelToLoadAfterTransition = level;
		_overlayGui.SetOverlayColor(level.transitionColor);
		_currentTransitionAlpha = 0f;
		_targetPosition = targetPosition;
        _useTargetPosition = useTargetPosition;
		
        Game.Instance.currentRoom.UpdateSaveData();
		Game.Instance.SaveData();
		
        SimplyTouch.Instance.Deactivate();

        // The transition loop only starts when moving to a corridor, hub or start screen from a
        // level that is neither a monster room nor the start screen. This needs _currentLevel to
        // be set.
        if (level.levelType == LevelType.Corridor || level.levelType == LevelType.Hub || level.levelType == LevelType.StartScreen)
        {
            if (_currentLevel.levelType != LevelType.MonsterRoom && _currentLevel.levelType != LevelType.StartScreen)
            {
                MusicPlayer.Instance.StartTransitioningLoop(level.levelType == LevelType.StartScreen);
            }
        }

        Game.Instance.currentRoom.OnRoomLeave();
    }

    public bool IsPreparingToLoadLevel()
	{
		return _levelToLoadAfterTransition != null;
	}

	public LevelData GetLoadingLevelData()
	{
		return _levelToLoadAfterTransition;
	}

	public bool IsTransitioning()
	{
		return _currentTransitionAlpha > 0f;
	}

	public float GetTransitionAmount()
	{
		return _currentTransitionAlpha;
	}

	public bool IsLoadingScene()
	{
		return _isLoadingScene && !_asyncSceneLoadIsDone;
	}

    public bool ShouldUseTargetPosition()
    {
        return _useTargetPosition;
    }

	public Vector3 GetTargetPosition()
	{
		return _targetPosition;
	}

	public void SetTargetPosition(Vector3 position)
	{
		_targetPosition = position;
	}

    public LevelData GetCurrentLevel()
	{
		return _currentLevel;
	}

    public LevelData GetPreviousLevel()
    {
        return _previousLevel;
    }

    public LevelType GetPreviousLevelType()
	{
		// Falls back to the current level's type when nothing came before.
		if (_previousLevel == null)
		{
			return _currentLevel.levelType;
		}
		return _previousLevel.levelType;
	}

	public LevelType GetCurrentLevelType()
	{
		return _currentLevel.levelType;
	}

	private void ProcessAndroidBackButton()
	{
		// Escape maps to the Android back key. It is ignored while the overlay is visible or the
		// level is unknown.
		if (Input.GetKeyDown(KeyCode.Escape) && !IsTransitioning() && _currentLevel != null)
		{
			if (_currentLevel.levelType != LevelType.StartScreen)
			{
                if (_currentLevel.connectedPreviousLevel != null)
                {
                    // Goes back to the asset's predecessor without a target position, so the new
                    // scene chooses where to place the player.
                    LoadLevelWithTransition(_currentLevel.connectedPreviousLevel, Vector3.zero, false);
                }
			}
            else if (!MelreDor.Facade.IsParentalLockVisible() && !MelreDor.Facade.IsModalOpen())
			{
				// Quits from the start screen only when neither the parental lock nor a modal is
				// showing.
				Application.Quit();
			}
		}
    }
}
