/*
 * Feeds a material float array with a rolling FPS history. Every updateFrame frames it writes that
 * window's average FPS into the next slot, and it returns to slot 0 after graphPoints slots.
 */
using UnityEngine;

public class VertGraphUpdater : MonoBehaviour
{
    public int graphPoints = 99;
    public int updateFrame = 5;
    public string arrayName = "_GraphArray";

    private float[] arrayValues;
    private Material mat;
    private int graphIndex = 0;
    private float frameTime = 0;

    // Use this for initialization
    void Start()
    {
        mat = GetComponent<Renderer>().material;
        arrayValues = new float[graphPoints];
        //arrayValues initiated to zero by default
        mat.SetFloatArray(arrayName, arrayValues);
    }

    // Update is called once per frame
    void Update()
    {
        if (graphIndex >= graphPoints)
            graphIndex = 0;

        frameTime += Time.deltaTime;
        if (Time.frameCount % updateFrame == 0)
        {
            // The average frame time gives the FPS, e.g. 5 frames totalling 0.1 s gives 1 / (0.1 /
            // 5) = 50.
            float fps = 1f / (frameTime / updateFrame);
            arrayValues[graphIndex] = fps;
            mat.SetFloatArray(arrayName, arrayValues);

            frameTime = 0;
            graphIndex++;
        }
    }
}
