/*
 * Moves the camera from startingPosition to endingPosition along cameraWakeupCurve over
 * cameraWakeupTime seconds after Wakeup is called, then stops updating it.
 */
using UnityEngine;

public class BasementCamera : MasterBehaviour
{
	public Transform startingPosition;
	public Transform endingPosition;

	public AnimationCurve cameraWakeupCurve;

	public float cameraWakeupTime = 1f;

	private enum BasementCameraState
	{
		None = 0,
		Wakeup = 1
	};

	private BasementCameraState _currentCameraState;
	private float _cameraT;

	public override void Setup()
	{
		_currentCameraState = BasementCameraState.None;

		// _cameraT is not reset here, so Setup places the camera wherever the last wakeup left it,
		// at the start only before any wakeup.
		trans.position = Vector3.Lerp(startingPosition.position, endingPosition.position, cameraWakeupCurve.Evaluate(_cameraT));
	}

	public void Wakeup()
	{
		_currentCameraState = BasementCameraState.Wakeup;
	}

	public override void Tick()
	{
		if(_currentCameraState == BasementCameraState.Wakeup)
		{
			// Advances at 1/cameraWakeupTime per second, e.g. 0.5 per second for two seconds, and
			// is clamped at 1 when it ends.
			_cameraT += Time.deltaTime / cameraWakeupTime;
			
			if(_cameraT > 1f)
			{
				_cameraT = 1f;

				_currentCameraState = BasementCameraState.None;
			}
			
			
			trans.position = Vector3.Lerp(startingPosition.position, endingPosition.position, cameraWakeupCurve.Evaluate(_cameraT));			
		}
	}
}
