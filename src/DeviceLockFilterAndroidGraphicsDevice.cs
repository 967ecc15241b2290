/*
 * Asset that passes when the GPU name contains a configured substring, ignoring case, and the
 * first number in that name lies within an inclusive range. The result is computed once, on
 * OnEnable or on the first read of Passed. It is kept in non-serialized fields and reused after
 * that.
 */
using System.Text.RegularExpressions;
using UnityEngine;

[CreateAssetMenu]
public class DeviceLockFilterAndroidGraphicsDevice : ScriptableObject
{
    [InspectorNote("Android GPU Device")]
    public bool _Android;
    /// <summary>
    /// The defaults accept names containing this substring numbered 200 to 299.
    /// </summary>
    public string graphicsDeviceNameToMatch = "adreno";
    public int deviceVersionRangeMin = 200;
    public int deviceVersionRangeMax = 299;
    [InspectorNote("Editor", "Can't maintain device state in the editor.")]
    public bool _Editor;
    public bool EditorPass = true;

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

        var graphicsDeviceName = SystemInfo.graphicsDeviceName;
        if (graphicsDeviceName.ToLower().Contains(graphicsDeviceNameToMatch.ToLower()))
        {
            // note: This will extract the first set of numbers found in the string. 
            var deviceNumberText = Regex.Match(graphicsDeviceName, "\\d+").Value;
            var deviceVersionNumber = 0;
            // If the name has no digits, the match is empty, TryParse fails and the number stays
            // 0, which lies outside the default range.
            int.TryParse(deviceNumberText, out deviceVersionNumber);
            
            // E.g. a name like "GPU 250 rev 3" yields 250 and passes. "GPU 540" yields 540, which
            // is above 299, so it fails.
            if (deviceVersionNumber >= deviceVersionRangeMin && 
                deviceVersionNumber <= deviceVersionRangeMax)
            {
                return true;
            }      
        }

        return false;
    }
}
