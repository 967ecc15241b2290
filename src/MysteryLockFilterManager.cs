/*
 * Applies device-dependent quality settings in Awake: a passing antialiasing filter turns MSAA off
 * (else 4x), a passing framerate filter caps the game at 30 fps with vsync off (else vsync on at
 * 60), and a passing resolution filter halves the render resolution.
 */
using UnityEngine;

public class MysteryLockFilterManager : SingleBehaviour<MysteryLockFilterManager> {
	[Header("Antialiasing")]
	public DeviceLockFilter antialiasingFilter;

	[Header("Lock Framerate")]
	public DeviceLockFilter lockFramerate;

	[Header("Kitchen low end")]
	public DeviceLockFilter kitchenLowEnd;
	
	[Header("Screen Resolution")]
	public DeviceLockFilterResolution screenResolutionCheck;

	private void Awake() {
		if(antialiasingFilter.Passed) {
			QualitySettings.antiAliasing = 0;
		} else {
			QualitySettings.antiAliasing = 4;
		}
		
		if(lockFramerate.Passed) {
			Application.targetFrameRate = 30;
			QualitySettings.vSyncCount = 0;
		} else {
			QualitySettings.vSyncCount = 1;
			Application.targetFrameRate = 60;
		}

		if(screenResolutionCheck != null && screenResolutionCheck.Passed) {
			// 0.5 keeps the native aspect ratio and halves the height, e.g. 1080 becomes 540.
			ScreenResolutionManager.SetResolution(0.5f);
		}
	}
}
