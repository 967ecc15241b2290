/*
 * Sets frame and quality settings, picks an intro movie by screen size, and plays it natively
 * through Facade after a few frames. The title scene then loads exactly once, either when the
 * coroutine resumes or when the app un-pauses after the movie.
 */
using System;
using System.Collections;
using MelreDor;
using UnityEngine;
using UnityEngine.SceneManagement;

public class IntroController : MonoBehaviour
{
	private string nextScene = "TitleScene";

	private bool _waitingForVideo;

	public ShaderVariantCollection variantsCollection;

	private void Awake()
	{
		QualitySettings.vSyncCount = 1;
		Application.targetFrameRate = 60;
		QualitySettings.antiAliasing = 0;
		GL.Clear(false, true, Color.white);
	}

	private void Start()
	{
		string clipName;
		// Both dimensions must meet each tier, so a 1920×1000 screen gets the High clip.
		if (Screen.height >= 1080 && Screen.width >= 1920)
		{
			clipName = "Mystery_Intro_HD.mp4";
		}
		else if (Screen.height >= 845 && Screen.width >= 1280)
		{
			clipName = "Mystery_Intro_High.mp4";
		}
		else if (Screen.height >= 580 && Screen.width >= 960)
		{
			clipName = "Mystery_Intro_Med.mp4";
		}
		else
		{
			clipName = "Mystery_Intro_Low.mp4";
		}
		_waitingForVideo = false;
		StartCoroutine(PlayMovie(clipName));
	}

	private IEnumerator PlayMovie(string clipName)
	{
		// Four end-of-frame waits let several frames render after the white clear before the movie
		// starts.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		// Set before playback so that either the un-pause handler or the coroutine can perform the
		// load.
		_waitingForVideo = true;
		Facade.PlayIntroMovie(clipName);
		yield return new WaitForEndOfFrame();
		LoadNextScene();
	}

	/// <summary>
	/// Resuming after the native movie continues to the next scene; whichever of this and the
	/// coroutine path comes first loads it.
	/// </summary>
	private void OnApplicationPause(bool pause)
	{
		if (_waitingForVideo && !pause)
		{
			LoadNextScene();
		}
	}

	private void LoadNextScene()
	{
		// This guard lets only the first of the two callers load the scene.
		if (!_waitingForVideo)
		{
			return;
		}
		_waitingForVideo = false;
		if (variantsCollection != null)
		{
			variantsCollection.WarmUp();
		}
		Facade.OnApplicationStart();
		GC.Collect();
		GL.Clear(false, true, Color.white);
		SceneManager.LoadScene(nextScene);
	}
}
