/*
 * Editor helper that ties a camera point to its parent rail. When selected, it records the nearest
 * spline time and snaps the point onto the spline.
 */
using PlaygroundSplines;
using UnityEngine;

public class RailCameraPoint : MonoBehaviour
{
    /// <summary>
    /// A value of -1 means not yet placed.
    /// </summary>
    public float railTime = -1;

    public void OnDrawGizmosSelected()
    {
        Rail rail = transform.parent.GetComponent<Rail>();
        if (rail != null)
        {
            Vector3 position = transform.position;
            PlaygroundSpline spline = rail.GetComponentInChildren<PlaygroundSpline>();

            if (railTime == -1 || transform.hasChanged)
            {
                float newTime = spline.ClosestTimeFromPoint(position);
                if (railTime != -1 && transform.hasChanged && Mathf.Abs(newTime - railTime) > 0.05f)
                {
                }
                else
                {
                    railTime = newTime;
                }
            }

            // Kept within 0 to 0.999, the same range open rails use for time.
            railTime = Mathf.Clamp(railTime, 0f, 0.999f);

            transform.position = spline.GetPoint(railTime);
        }
    }
}
