/*
 * Asset that passes when the screen is larger than a given resolution on either axis, and can also
 * require a graphics-device filter to pass first. Both the screen size and the limit are reduced
 * to their long and short sides before comparing, so portrait and landscape give the same answer.
 * The screen size is read at the first evaluation, and the result is cached like the other lock
 * filters.
 */
using UnityEngine;

[CreateAssetMenu]
public class DeviceLockFilterResolution : ScriptableObject
{
    [InspectorNote("iOS")]
    public bool _iOS;
    [InspectorNote("Android")]
    public bool _Android;
    public DeviceLockFilterAndroidGraphicsDevice graphicsDeviceFilter;
    public Vector2Int excludeResolution;
    [InspectorNote("Editor", "Can't maintain device state in the editor.")]
    public bool _Editor;
    public bool EditorPass = true;
    [InspectorNote("General")]
    public bool _General;
    [InspectorNote("Windows", "Unable to lock the target device to Windows.")]
    public bool _Windows;

    [System.NonSerialized]
    private bool passed;
    [HideInInspector]
    public bool Passed
    {
        get
        {
            if (!hasEvaluated)
            {
                passed = Evaluate();
            }
            return passed;
        }
    }

    [System.NonSerialized]
    private bool hasEvaluated = false;

    void OnEnable()
    {
        passed = Evaluate();
    }

    private bool Evaluate()
    {
        if (hasEvaluated) {
            return passed;
        }
        hasEvaluated = true;

        if (graphicsDeviceFilter != null && 
            !graphicsDeviceFilter.Passed)
        {
            // A failing graphics filter vetoes the pass regardless of resolution. An unassigned
            // one is ignored.
            return false;
        }

        // Despite the names, screenHeight holds the longer screen side and screenWidth the shorter
        // one. The same holds for the resolution pair below.
        int screenHeight = (Screen.height > Screen.width) ? Screen.height : Screen.width;
        int screenWidth = (Screen.height <= Screen.width) ? Screen.height : Screen.width;

        int resolutionHeight = (excludeResolution.x > excludeResolution.y) ? excludeResolution.x : excludeResolution.y;
        int resolutionWidth = (excludeResolution.x <= excludeResolution.y) ? excludeResolution.x : excludeResolution.y;
        
        // E.g. limit (1080, 1920) with a 1440x2560 screen: the long side 2560 is above 1920, so it
        // passes. A screen exactly equal to the limit fails.
        if (screenHeight > resolutionHeight || screenWidth > resolutionWidth)
        {
            return true;
        }

        return false;
    }
}
