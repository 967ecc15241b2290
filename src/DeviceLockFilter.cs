/*
 * Asset that decides whether the current device passes and caches the answer in non-serialized
 * fields. A device passes either when an assigned graphics-device filter passes or when its system
 * memory is below excludeDevicesOverRAM. OnEnable and Passed both go through Evaluate, which after
 * its first run just returns the cached value.
 */
using UnityEngine;

[CreateAssetMenu]
public class DeviceLockFilter : ScriptableObject
{
    [InspectorNote("iOS")]
    public bool _iOS;
    [InspectorNote("Android")]
    public bool _Android;
    /// <summary>
    /// Compared in megabytes against SystemInfo.systemMemorySize. With the default of 0, no device
    /// passes the memory check.
    /// </summary>
    public int excludeDevicesOverRAM;
    public DeviceLockFilterAndroidGraphicsDevice graphicsDeviceFilter;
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

        // A graphics filter that is assigned but fails does not veto the pass; the memory check
        // still decides.
        if (graphicsDeviceFilter != null &&
            graphicsDeviceFilter.Passed)
        {
            return graphicsDeviceFilter.Passed;
        }

        // E.g. with a limit of 4096, a 3072 MB device passes, but a 4096 MB device fails because
        // the test is strict.
        return SystemInfo.systemMemorySize < excludeDevicesOverRAM;
    }
}
