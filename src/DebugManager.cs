/*
 * Runs a debug HUD that is shown or hidden by holding Q and A together, or by keeping exactly five
 * fingers on the screen for at least 0.1 seconds. A latch makes each gesture toggle the HUD once
 * until it is released. Awake registers this component as the static instance, hides the HUD and
 * adds the basic buttons to DebugGUI. Update then checks the gesture and drives any subcomponents
 * added through AddDebugSubcomponent. Once disabled, the gesture stops working for the rest of the
 * session, because the flag is static.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DebugManager : MonoBehaviour 
{
	/// <summary>
	/// Static so ImGUI can read it without an instance; it tracks the HUD only when changed through
	/// SetHudActive.
	/// </summary>
	static bool _isHudActive = false;
	public static bool isHudActive
	{
		get { return _isHudActive; }
	}
	
	/// <summary>
	/// Latch set when a toggle fires and cleared on the first frame without a gesture, so a held
	/// gesture toggles once instead of every frame.
	/// </summary>
	bool _isPressed = false;
	const int FINGER_COUNT = 5;
	const float FINGERS_TOUCHING_TIME = 0.1f;
	/// <summary>
	/// Seconds during which exactly FINGER_COUNT touches have been down; any other touch count
	/// resets it.
	/// </summary>
	float _fingersTouchingCurrentTime = 0f;
	/// <summary>
	/// Static, so it outlives this instance and scene reloads; once true the gesture never toggles
	/// the HUD again.
	/// </summary>
	static bool _isDisabled = false;

	public GameObject HUD = null;
	public GameObject FPSCounter = null;
	public GameObject Logger = null;

	private int _debugLoadScene;

	// Subcomponents
	[System.Serializable]
	public class DebugSubcomponent
	{
		public virtual void Start() {}
		public virtual void Update() {}
	}
	/// <summary>
	/// Updated in insertion order from Update; each entry is created and started by
	/// AddSubcomponent.
	/// </summary>
	List<DebugSubcomponent> _subcomponents = new List<DebugSubcomponent>();
	
	static DebugManager _instance = null;
	public static DebugManager Instance{
		get{ return _instance;}
	}

	public void Awake(){
		_instance = this;
		// HUD must be assigned, since SetHudActive calls SetActive on it directly.
		SetHudActive( false );
		
		// BASIC BUTTONS
		DebugGUI.Instance.Button("Toggle FPS Counter", ToggleFPSCounter);
		DebugGUI.Instance.Button("Toggle Logger", ToggleLogger);
		// The flag is set before hiding so the next Update cannot reopen the HUD.
		DebugGUI.Instance.Button("Disable Debug GUI", () => { _isDisabled = true; SetHudActive(false); });
		DebugGUI.Instance.Button("Reload", () => { LoadLevel(SceneManager.GetActiveScene().buildIndex); });
		DebugGUI.Instance.Button("Toggle Achiev.", () => { ToggleAchievementsStatus(); });

		_debugLoadScene = SceneManager.GetActiveScene().buildIndex;

		List<string> names = TestScenesGUI.GetTestSceneNamesAsList();
		var arr = TestScenesGUI.scenes;
	}

	public void Update(){
		// Timer for activating DebugGUI on 5 fingers
		if (Input.touchCount == FINGER_COUNT)
			_fingersTouchingCurrentTime += Time.deltaTime;
		else
			_fingersTouchingCurrentTime = 0f;
		
		// At 60 frames per second deltaTime is about 0.0167, so five fingers must stay down for
		// about six frames.
		bool fingerTouchingCondition = _fingersTouchingCurrentTime >= FINGERS_TOUCHING_TIME;
		bool keyCommandCondition     = Input.GetKey(KeyCode.Q) && Input.GetKey(KeyCode.A);

		bool legacyToggleCondition = keyCommandCondition || fingerTouchingCondition;

		// Disabling only cancels the trigger; the latch below still resets normally.
		if (_isDisabled) legacyToggleCondition = false;
		
		if( legacyToggleCondition ){
			if( !_isPressed ){
				SetHudActive( !_isHudActive );
				_isPressed = true;
			}
		}else{
			_isPressed = false;
		}
		
		// Subcomponents run every frame whether or not the HUD is visible.
		for( int i=0; i<_subcomponents.Count; i++ )
			_subcomponents[i].Update();
	}

	/// <summary>
	/// Goes through LevelManager when one exists, otherwise loads the build index directly.
	/// </summary>
	public void LoadLevel(int level)
	{
		if (LevelManager.Instance != null)
		  LevelManager.Instance.DebugLoadLevel(level);
		else
			SceneManager.LoadScene(level);
	}

	public void SetHudActive( bool active )
	{
		_isHudActive = active;
		HUD.SetActive( active );
	}
	
	public void ToggleFPSCounter(){
		FPSCounter.SetActive( !FPSCounter.activeSelf );
	}
	
	public void ToggleLogger(){
		Logger.SetActive( !Logger.activeSelf );
	}
	
	public void DisableToolActivationCommand(){
		SetHudActive( false );
		_isPressed = false;
		_isDisabled = true;
	} 

	/// <summary>
	/// Flips every achievement, so completed ones become incomplete and the reverse, then reloads
	/// the active scene so the change shows.
	/// </summary>
	public void ToggleAchievementsStatus()
	{
		var achievements = CharacterData.Instance.achievementDataList;
		foreach (var achievement in achievements)
		{
			achievement.isCompleted = !achievement.isCompleted;
		}
		
		LoadLevel(SceneManager.GetActiveScene().buildIndex);
	}
	
	
	// Subcomponents
	public static void AddDebugSubcomponent<T>() where T : DebugSubcomponent, new() {
		// Does nothing when no DebugManager is alive.
		if (_instance != null) _instance.AddSubcomponent<T>();

	}
	void AddSubcomponent<T>() where T : DebugSubcomponent, new() {
		var component = new T();
		_subcomponents.Add(component);
		// Start runs right after the component is added, so it always comes before its first
		// Update.
		component.Start();
	}
	
	public void OnDestroy(){
		// Clears the static reference so static calls stop reaching a destroyed object.
		_instance = null;
	}
}
