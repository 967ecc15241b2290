/*
 * Places an object relative to a camera viewport point at a stored depth. UpdateAnchor measures
 * that depth along z plus ZOffset, and stores the x,y offset from the anchor point at that depth.
 * CorrectPosition, which runs in Start, reapplies the offset and leaves z unchanged. If no camera
 * is set, the main camera is used.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ViewportAnchor3D : MonoBehaviour
{
  public Vector2 Anchor;
  public float   ZOffset;
  public Camera  ViewportCamera;
  [IntList(new string[] { "Left", "Center", "Right" },  new int[] { 0, 1, 2 })]
  public int XAnchor;
  [IntList(new string[] { "Bottom", "Center", "Top" },  new int[] { 0, 1, 2 })]
  public int YAnchor;
  public float dist;

  public void Start()
  {
    if (ViewportCamera == null)
    {
      ViewportCamera = Camera.main;
    }

    CorrectPosition();
  }

  public void CorrectPosition()
  {
    // Uses the dist from the last UpdateAnchor, or its current field value if UpdateAnchor was
    // never called.
    Vector3 viewportPos =
      GetViewportToWorldPoint(new Vector2(XAnchor * 0.5f, YAnchor * 0.5f),
                              dist);

    Vector3 pos = transform.position;
    pos.x = viewportPos.x + Anchor.x;
    pos.y = viewportPos.y + Anchor.y;

    transform.position = pos;
  }

  private Vector3 GetViewportToWorldPoint(Vector2 point, float z)
  {
    return ViewportCamera.ViewportToWorldPoint(new Vector3(point.x, point.y,
                                                           z));
  }

  public void UpdateAnchor()
  {
    // For example, an object at z 10, a camera at z -5 and ZOffset 0 give 15, which is passed as
    // the distance from the camera.
    dist =  transform.position.z - ViewportCamera.transform.position.z +
            ZOffset;

    Vector3 viewportPos =
      GetViewportToWorldPoint(new Vector2(XAnchor * 0.5f, YAnchor * 0.5f),
                              dist);

    Anchor.x = transform.position.x - viewportPos.x;
    Anchor.y = transform.position.y - viewportPos.y;
  }
} // class ViewportAnchor3D
