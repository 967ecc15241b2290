using UnityEngine;

/// <summary> Helper class for changing screen resolution. </summary>
public static class ScreenResolutionManager {
    /// <summary> Cached resolution on app startup. </summary>
    private static Resolution? _nativeResolution = null;
    /// <summary>
    /// Captured on first access, so it must be read before any resolution change; otherwise it
    /// holds the reduced size.
    /// </summary>
    private static Resolution nativeResolution {
        get {
            if (!_nativeResolution.HasValue) {
                _nativeResolution = new Resolution() {
                    height = Screen.height,
                    width = Screen.width
                };
            }

            return _nativeResolution.Value;
        }
    }

    /// <summary> 
    /// This will keep the aspect ratio like 16:9 and just divide the height by 2 ,4 or whatever
    /// and calculate the width by the provided ratio
    /// </summary>
    public static void SetResolution(float partResolution) {
        // For 1920x1080 at 0.5: ratio 1.777..., height 540, width 960.
        float partRatio = (float)nativeResolution.width / (float)nativeResolution.height;
        
        float newHeight = nativeResolution.height * partResolution;
        float newWidth = newHeight * partRatio;
        
        Screen.SetResolution(
            Mathf.FloorToInt(newWidth),
            Mathf.FloorToInt(newHeight),
            true
        );
    }

    public static void SetResolution(int newHeight) {
        float partRatio = (float)nativeResolution.width / (float)nativeResolution.height;        
        float newWidth = newHeight * partRatio;
        
        Screen.SetResolution(
            Mathf.FloorToInt(newWidth),
            Mathf.FloorToInt(newHeight),
            true
        );
    }

    /// <summary>
    /// Height comes first, unlike Screen.SetResolution.
    /// </summary>
    public static void SetResolution(int newHeight, int newWidth) {        
        Screen.SetResolution(
            newWidth,
            newHeight,
            true
        );
    }
    
    /// <summary>
    /// Native over current height, so half resolution yields 2, not 0.5.
    /// </summary>
    public static float GetCurrentResolutionPart() {
        return (float)nativeResolution.height / (float)Screen.height;
    }
}
