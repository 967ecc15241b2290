using UnityEngine;
using System.Collections;

/// <summary>
/// Shows render FPS with frame time, plus fixed-step rate and quality level, recomputed every
/// "frequency" seconds.
/// </summary>
public class FPSCounter : MonoBehaviour
{
    
    public Rect startRect = new Rect(10, 10, 75, 10); // The rect the window is initially displayed at.
    public bool updateColor = true; // Do you want the color to change if the FPS gets low
    public bool allowDrag = true; // Do you want to allow the dragging of the FPS window
    public float frequency = 0.5F; // The update frequency of the fps
    public int nbDecimal = 1; // How many decimal do you want to display

    private float accum = 0; // FPS accumulated over the interval
    private float fixedAccum = 0;
    private int frames = 0; // Frames drawn over the interval
    private int fixedFrames = 0;
    private Color color = Color.white; // The color of the GUI, depending of the FPS ( Y <= 10, R < 30, G >= 30 )
    private string sFPS = string.Empty;
    private GUIStyle style;
    private string sFFPS;
    private Color fixedColor;
    private string sMS;

    void Start()
    {
        StartCoroutine(FPS());
    }

    void Update()
    {
        // Sums per-frame rates scaled by timeScale, so averaging divides by the frame count; when
        // the game is paused the sum stays at zero.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;
    }

    void FixedUpdate()
    {
        fixedAccum += Time.timeScale / Time.fixedDeltaTime;
        ++fixedFrames;
    }

    IEnumerator FPS()
    {
        // Infinite loop executed every "frenquency" secondes.
        while (true)
        {
            // Update the FPS
            float fps = accum / frames;
            // Inverse of the averaged rate in milliseconds; averaging 60 FPS over the interval
            // gives 1/60*1000 = 16.7 ms.
            sMS = (frames / accum * 1000).ToString("f1");
            // Clamped so an out-of-range setting still yields a valid format string such as "f1".
            sFPS = fps.ToString("f" + Mathf.Clamp(nbDecimal, 0, 10));

            // If no fixed step ran this interval, 0/0 produces NaN and the label shows it.
            float ffps = fixedAccum / fixedFrames;
            sFFPS = ffps.ToString("f" + Mathf.Clamp(nbDecimal, 0, 10));

            // Thresholds: 30 and above is green, above 10 up to 30 is red, 10 and below is yellow.
            color = (fps >= 30) ? Color.green : ((fps > 10) ? Color.red : Color.yellow);

            // Reset after reading so each interval is averaged on its own.
            accum = 0.0f;
            frames = 0;

            fixedColor = (ffps >= 30) ? Color.green : ((ffps > 10) ? Color.red : Color.yellow);

            fixedAccum = 0.0f;
            fixedFrames = 0;

            yield return new WaitForSeconds(frequency);
        }
    }



    private void OnGUI()
    {
        // GUIStyle is created lazily inside OnGUI, since GUI objects are meant to be built there.
        if (style == null)
        {
            style = new GUIStyle();
            style.normal.textColor = Color.white;
            style.alignment = TextAnchor.UpperLeft;
        }

        // Display the window in a specific color
        GUI.color = updateColor ? color : Color.white;

        // Copy the window rect
        var rect = startRect;

        // Display the label
        GUI.Label(rect, sFPS + " FPS " + sMS + " ms", style);

        //fixed
        GUI.color = updateColor ? fixedColor : Color.white;

        // Second line sits 20 pixels below the first, reusing the start rect's width and height.
        GUI.Label(new Rect(startRect.x, startRect.y + 20, startRect.width, startRect.height), sFFPS + " Fixed Q: " + QualitySettings.GetQualityLevel(), style);
    }
}
