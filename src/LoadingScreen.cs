/*
 * Shows a persistent loading overlay that is created lazily from a Resources prefab the first time
 * Instance is read and that survives scene loads. ShowLoadingScreen arms it, and Update then fades
 * in a randomly chosen animation by driving a shader progress value once loadingScreenDelay has
 * passed. After HideLoadingScreen, Update fades the overlay out, either once the fade-in is
 * complete and _LOADING_MIN_TIME has passed since it began, or at once if the fade never started.
 * When the overlay is fully hidden it picks the next animation, whose prefab loads asynchronously
 * and is instantiated by Update when the request completes. _animationTime holds the fade position
 * in [0,1], with -1 meaning idle.
 */
using UnityEngine;
using System.Collections.Generic;

public class LoadingScreen : MonoBehaviour {
	private static LoadingScreen _instance = null;
	public static LoadingScreen Instance {
		get {
			// If the prefab is missing, null is returned and nothing is cached, so every later
			// access retries the load and logs again.
			if(_instance == null) {
				GameObject loadingScreenPrefab = Resources.Load("LoadingScreen/LoadingScreen") as GameObject;
				if(loadingScreenPrefab == null) {
					Debug.LogError("Loading Screen prefab not found");
					return null;
				}
				
				GameObject loadingScreenInstance = Instantiate(loadingScreenPrefab);
				_instance = loadingScreenInstance.GetComponent<LoadingScreen>();
			}
			
			return _instance;
		}
	}

	public bool IsActive() {
		return _loadingScreenActive;
	}

	public bool IsTargetActive() {
		return _loadingScreenActiveTarget;
	}

	[Header("Refs")]
	public Camera loadingScreenCamera;
	public Transform animationLocation;

	[Header("Animation")]
	public AnimationCurve loadingFade;
	public float loadingFadeTime = 0.2f;
	public float loadingScreenDelay = 0.5f;
	public LoadingAnimationData[] loadingAnimationsData;
	
	private SpriteRenderer _loadingAnimationSprite = null;
	private ResourceRequest _animationRequest = null;
	private int _invertColorID;
	private int _startColorID;
	private int _progressID;
	private LoadingAnimationData _currentData;

	private bool _isWhite;
	
	/// <summary>
	/// Target is what callers asked for. Active stays true until the fade-out finishes, so after a
	/// hide IsActive still reports true while IsTargetActive reports false.
	/// </summary>
	private bool _loadingScreenActiveTarget;
	private bool _loadingScreenActive;

	private float _animationTime = -1f;

	private bool _completedFade;
	private bool _fadeStarted;
	private float _fadeStartedTimeStamp;

	private float _loadingScreenShowTimeStamp;

	private const float _LOADING_MIN_TIME = 2.0f; 

	private readonly LoadingAnimationIconType[] _loadingIconTypes = {
		LoadingAnimationIconType.Basement,
		LoadingAnimationIconType.Kitchen,
		LoadingAnimationIconType.Laboratory,
		LoadingAnimationIconType.TopFloor
	};
	
	[System.Serializable]
	public class LoadingAnimationData {
		public LoadingAnimationIconType iconType;
		public string PrefabPath;
	}
	
	public enum LoadingAnimationIconType {
        Laboratory, 
        Kitchen, 
        TopFloor, 
        Basement
    }
        
	public void Awake() {
		DontDestroyOnLoad(gameObject);
		// Shader property IDs are cached once so that per-frame material updates skip string
		// lookups.
		_invertColorID = Shader.PropertyToID("_Invert");
		_startColorID = Shader.PropertyToID("_StartColor");
		_progressID = Shader.PropertyToID("_Progress");
	}
	
	public void Start() {
		LoadNextAnimation();
	}

	public void Update() {
		if(_loadingScreenActive) {
			// If the fade never started, _animationTime is already 0, so the clear happens on this
			// frame. Otherwise, with loadingFadeTime 0.2, each frame subtracts deltaTime/0.2 and a
			// full fade-out takes 0.2 s.
			if(!_loadingScreenActiveTarget && (_completedFade && Time.time - _fadeStartedTimeStamp > _LOADING_MIN_TIME || !_fadeStarted)) {
				_animationTime = Mathf.Clamp01(_animationTime - Time.deltaTime / loadingFadeTime);
				if(Mathf.Approximately(_animationTime, 0)) {
					HideLoadingScreenCompleted();
				}
			} else {
				// The fade-in waits for both the delay and the instantiated animation sprite.
				if(Time.time - _loadingScreenShowTimeStamp > loadingScreenDelay && _loadingAnimationSprite != null) {
					if(!_fadeStarted) {
						_fadeStartedTimeStamp = Time.time;
						_fadeStarted = true;
					}

					_animationTime = Mathf.Clamp01(_animationTime + Time.deltaTime / loadingFadeTime);
					if(Mathf.Approximately(_animationTime, 1)) {
						_completedFade = true;
					}
				}
			}

			if(_loadingAnimationSprite != null) {
				float progress = loadingFade.Evaluate(_animationTime);
				_loadingAnimationSprite.material.SetFloat(_progressID, progress);
				// The animation root is switched off whenever the curve's output is zero.
				animationLocation.gameObject.SetActive(!Mathf.Approximately(progress, 0));
			}
		}

		// This runs even while the overlay is hidden, so the next animation loads in the
		// background.
		if(_animationRequest != null && _animationRequest.isDone) {
			GameObject animationObject = Instantiate(_animationRequest.asset as GameObject, animationLocation.position, animationLocation.rotation);
			animationObject.transform.parent = animationLocation;
			animationObject.transform.localScale = Vector3.one;
			_loadingAnimationSprite = animationObject.GetComponent<SpriteRenderer>();
			_animationRequest = null;
			
			// If the overlay is already showing when the asset arrives, the sprite is colored and
			// reset to zero progress so it fades in from nothing.
			if(_loadingScreenActive) {
				SetWhite();
				_loadingAnimationSprite.material.SetFloat(_progressID, 0);
			}
		}
	}
	
	public void ShowLoadingScreen(bool isWhite) {
		_isWhite = isWhite;
		_animationTime = 0;
		_loadingScreenShowTimeStamp = Time.time;
		_loadingScreenActive = true;
		_loadingScreenActiveTarget = true;
		_completedFade = false;
		_fadeStarted = false;
		
		// If the sprite is still loading, the coloring is applied instead by Update when the asset
		// arrives.
		if(_currentData != null && _loadingAnimationSprite != null) {
			SetWhite();
			_loadingAnimationSprite.material.SetFloat(_progressID, 0);
		}
	}
	
	public void HideLoadingScreen() {
		_loadingScreenActiveTarget = false;
	}
	
	private void HideLoadingScreenCompleted() {
		animationLocation.gameObject.SetActive(false);
		_animationTime = -1f;
		_loadingScreenActive = false;
		LoadNextAnimation();
	}

	private void LoadNextAnimation() {
		LoadingAnimationData data = GetAnimationData();
		// The comparison is by reference, so picking the same entry again keeps the existing
		// sprite. If no entry matches, data is null, and on the first call this equals the unset
		// _currentData, so nothing loads.
		if (_currentData == data) {
			return;
		}

		_currentData = data;

		if(_loadingAnimationSprite != null) {
			Destroy(_loadingAnimationSprite.gameObject);
			_loadingAnimationSprite = null;
		}

		// A pending request is not replaced, and that request is the one Update instantiates.
		if(_animationRequest == null) {
			_animationRequest = Resources.LoadAsync<GameObject>(_currentData.PrefabPath);
		}
	}

	/// <summary>
	/// White mode sets invert to 0 with a white start color, and any other mode sets invert to 1
	/// with a black start color.
	/// </summary>
	private void SetWhite() {
		if(_loadingAnimationSprite != null) {
			if(_isWhite) {
				_loadingAnimationSprite.material.SetFloat(_invertColorID, 0);
				_loadingAnimationSprite.material.SetColor(_startColorID, Color.white);
			} else {
				_loadingAnimationSprite.material.SetFloat(_invertColorID, 1);
				_loadingAnimationSprite.material.SetColor(_startColorID, Color.black);
			}
		}
	}

	private LoadingAnimationData GetAnimationData() {
		// An icon type is drawn uniformly from the four first, then an entry within it, so a type
		// with more entries is not chosen more often.
		return GetAnimationData(_loadingIconTypes[Random.Range(0, _loadingIconTypes.Length)]);
	}

	/// <summary>
	/// Collects every entry of the given type and returns one at random (the integer Random.Range
	/// excludes its maximum), or null if none match.
	/// </summary>
	private LoadingAnimationData GetAnimationData(LoadingAnimationIconType iconType) {		
		List<LoadingAnimationData> loadingAnimationDatas = new List<LoadingAnimationData>();
		
		for(int i = 0; i < loadingAnimationsData.Length; i++) {
			LoadingAnimationData item = loadingAnimationsData[i];
			
			if(item.iconType == iconType) {
				loadingAnimationDatas.Add(item);
			}
		}
		
		if(loadingAnimationDatas.Count > 0) {
			return loadingAnimationDatas[Random.Range(0, loadingAnimationDatas.Count)];
		}
		
		return null;
	}
}
