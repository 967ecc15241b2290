/*
 * Drives one top-floor window: it cross-fades the mesh between window shapes through blend shapes,
 * scales it for open and close sequences, and angles and tints its halo material. Callers change
 * the public windowType or call OpenWindow, CloseWindow or SetOpenCloseWindowType, and Tick
 * notices the change and starts the animations. Each animation is an elapsed-time field that is
 * idle at -1 and advanced by Tick while it is zero or above, so several can run in the same frame.
 * Setup must run first because it caches everything Tick reads.
 */
using UnityEngine;

public class TopFloorWindow : MasterBehaviour
{
	/// <summary>
	/// Each value after None picks a blend shape by its position minus one, so reordering or
	/// inserting members changes which shape is driven.
	/// </summary>
	public enum WindowType
	{
		None,
		SquareSmall,
		Large,
		Small,
		Closed,
		Square,
		SquareLargeLong,
		SquareLarge
	}

	// Serialised fields
	[Header("References")]
	public SkinnedMeshRenderer				haloRenderer;
	
	// Private fields
	SkinnedMeshRenderer[]					_renderers;
	Transform								_sceneTransform = null;

	[Header("Animation")]
	public AnimationCurve					fadeInCurve;
	public AnimationCurve					fadeOutCurve;

	[Header("Open/Close")]
	public AnimationCurve					openWindowScaleCurve;
	public AnimationCurve					closeWindowScaleCurve;


	[Header("Configuration")]
	public WindowType						windowType;

	public float							windowOpenFromCloseDelay = 0.0f;
	
	float									_fadeInAnimationDuration;
	float									_fadeOutAnimationDuration;

	float									_closeAnimationDuration;
	float									_openAnimationDuration;

	/// <summary>
	/// Stays negative until SetOpenCloseWindowType sets it. Once it drops below zero, the renderers
	/// are shown again and the opening sound plays a single time.
	/// </summary>
	float _fadeInDelay = -1.0f;

	float									_fadeInAnimationTime = -1.0f;
	float									_fadeOutAnimationTime = -1.0f;

	float									_closeAnimationTime = -1.0f;
	float									_openAnimationTime = -1.0f;

	Vector3									_originalWindowScale;

    WindowType                              _currentWindow;

	WindowType								_prevWindow;

	WindowType								_closeWindowType = WindowType.Small;

	int										_haloDirectionID;
	Material								_haloMaterial;
	float									_haloOriginalDirection;

	Transform								_haloTargetObject;
	float									_haloTopPos;
	float									_haloBottomPos;

	// MasterBehaviour functions
	public override void Setup()
	{
		_renderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();

		TopFloor topFloor = RootBehaviour<Game>.Instance.topFloor;

		_sceneTransform = topFloor.sceneTransform;

		_originalWindowScale = trans.localScale;
			
		_fadeInAnimationDuration = fadeInCurve.Duration();
		_fadeOutAnimationDuration = fadeOutCurve.Duration();

		_closeAnimationDuration = closeWindowScaleCurve.Duration();
		_openAnimationDuration = openWindowScaleCurve.Duration();

		_haloDirectionID = Shader.PropertyToID("_HaloDirection");
		_haloMaterial = haloRenderer.material;
		_haloOriginalDirection = _haloMaterial.GetFloat(_haloDirectionID);

		_haloTargetObject = topFloor.magicObjectSelector.graphicsPivot;
		_haloTopPos = _haloTargetObject.position.y;
		_haloBottomPos = topFloor.tableTransform.position.y;

		// _currentWindow still holds its default None here, so this starts only a fade-in, with no
		// fade-out of a previous shape.
		SetWindowType(windowType);

		// jump the fade in animation straight to its end
		_fadeInAnimationTime = 42.0f;

		// the game is loading - turn off the renderers, gameObject.SetActive is not an option here
		SetRenderersEnabled(false);

		// update all animations time
		Tick();
	}

	//
	// Hide/Show renderers, this is necessary for a game load:
	// needs to be hidden until game is loaded to hide disappearing window
	//
	void SetRenderersEnabled(bool isEnabled)
	{
		for(int i = 0 ; i < _renderers.Length ; i += 1)
		{
			_renderers[i].enabled = isEnabled;
		}
	}

	public override void Tick()
	{
		// Set window type
		if(_currentWindow != windowType)
		{
			// Any write to windowType, from the Inspector or from the open/close methods, takes
			// effect here on the next Tick.
			SetWindowType(windowType);
		}

        // Perform animation.
        if (_fadeInDelay >= 0.0f)
		{
			_fadeInDelay -= Time.deltaTime;

			if (_fadeInDelay < 0.0f)
			{
				// restore scene window renderers
				SetRenderersEnabled(true);

				// window opening SFX
				AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.room_windowOpenWhenSelectingObjectEffect, 0.0f, -1f, -1f);
			}
		}

		// fade in delay should not move the actual animation
		float deltaTime = _fadeInDelay < 0.0f ? Time.deltaTime : 0.0f;

		if(_fadeInAnimationTime >= 0.0f)
		{
			_fadeInAnimationTime += deltaTime;

			// Fade-in drives the new shape while the fade-out below drives the previous one, so
			// both weights change in the same frame as a cross-fade.
			SetBlenShapeValue(_currentWindow, fadeInCurve.Evaluate(_fadeInAnimationTime));

			if (_fadeInAnimationTime > _fadeInAnimationDuration)
			{
				_fadeInAnimationTime = -1.0f;
			}
		}

		if (_fadeOutAnimationTime >= 0.0f)
		{
			_fadeOutAnimationTime += deltaTime;

			SetBlenShapeValue(_prevWindow, fadeOutCurve.Evaluate(_fadeOutAnimationTime));

			if (_fadeOutAnimationTime > _fadeOutAnimationDuration)
			{
				_fadeOutAnimationTime = -1.0f;
			}
		}

		if(_openAnimationTime >= 0.0f)
		{
			// Open and close scaling use the real frame time, so they keep running during a
			// fade-in delay. The curve value is added to the original Y scale: an original 1 and a
			// curve value of 0.5 give 1.5.
			_openAnimationTime += Time.deltaTime;

			Vector3 newScale = _originalWindowScale;
			newScale.y += openWindowScaleCurve.Evaluate(_openAnimationTime);
			trans.localScale = newScale;

			if(_openAnimationTime > _openAnimationDuration)
			{
				_openAnimationTime = -1.0f;

				// When the open sequence ends, the scene transform and all renderers are hidden.
				// CloseWindow turns them back on.
				SetEnabled(false);
			}
		}

		if(_closeAnimationTime >= 0.0f)
		{
			_closeAnimationTime += Time.deltaTime;

			Vector3 newScale = _originalWindowScale;
			newScale.y += closeWindowScaleCurve.Evaluate(_closeAnimationTime);
			trans.localScale = newScale;

			if(_closeAnimationTime > _closeAnimationDuration)
			{
				_closeAnimationTime = -1.0f;
			}
		}

		// set halo direction
		float percent = 1.0f - (_haloTargetObject.position.y - _haloBottomPos) / (_haloTopPos - _haloBottomPos);
		// percent is 0 with the target at its Setup height and 1 at table height. With top 2,
		// bottom 0 and the target at 1, it is 0.5, which gives half the original direction.
		_haloMaterial.SetFloat(_haloDirectionID, Mathf.Lerp(0.0f, _haloOriginalDirection, percent));
		_haloMaterial.color = RootBehaviour<Game>.Instance.topFloor.backgroundColor.windowHalo.color;
	}

	void SetWindowType(WindowType windowType)
	{
		_prevWindow = _currentWindow;

		// Trigger fading out.
		if (_prevWindow != WindowType.None)
		{
			_fadeOutAnimationTime = 0.0f;
		}

		// Trigger fading in.
		if (windowType != WindowType.None)
		{
			_fadeInAnimationTime = 0.0f;
		}

		// Set the current window.
		_currentWindow = windowType;
		// Writing the field back keeps it equal to _currentWindow, so Tick does not call this
		// again on the next frame.
		this.windowType = windowType;
	}


	//
	// Open/close window touched
	//
	public void OpenWindow()
	{
		// select large window type - so that we skip the Cloudy fade out above the rect
		// and immediately start the scale animation
		windowType = WindowType.SquareLargeLong;

		AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.room_windowOpenAtStartOfEndingSequenceEffect, 0.0f, -1f, -1f);
		
		// Scaling starts on the next Tick, which also starts the cross-fade to SquareLargeLong
		// because windowType changed.
		_openAnimationTime = 0;
	}

	public void CloseWindow()
	{
		windowType = _closeWindowType;

		AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.room_windowCloseEffect, 0.0f, -1f, -1f);

		_closeAnimationTime = 0;
		SetEnabled(true);
	}

	public void SetOpenCloseWindowType(WindowType openWindow, WindowType closeWindow)
	{
		windowType = openWindow;
		_closeWindowType = closeWindow;
		// The close type is only stored here; CloseWindow applies it later.
		_fadeInDelay = windowOpenFromCloseDelay;
	}

	//
	// Enabling/Disabling window - needed for the opening animation
	//
	void SetEnabled(bool enabled)
	{
		// _sceneTransform is set in Setup, so this must not be called before Setup has run.
		_sceneTransform.gameObject.SetActive(enabled);

		foreach (SkinnedMeshRenderer mesh in _renderers)
		{
			mesh.enabled = enabled;
		}
	}

	void SetBlenShapeValue(WindowType windowType, float value)
	{
		// SquareSmall (1) maps to blend shape 0 and SquareLarge (7) maps to 6. None gives -1 and
		// is skipped. Curve values are multiplied by 100 because Unity blend shape weights run
		// from 0 to 100 by default.
		int index = ((int)windowType) - 1;
		if (index >= 0)
		{
			for(var i = 0 ; i < _renderers.Length ; i += 1)
			{
				_renderers[i].SetBlendShapeWeight(index, value * 100.0f);
			}
		}
	}
}
