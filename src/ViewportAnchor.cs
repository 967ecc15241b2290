/*
 * Keeps an object at a fixed world offset from one of nine viewport points of a camera, formed
 * from left, centre or right and bottom, centre or top. It can also snap the object to whole
 * screen pixels. UpdateAnchor records the current offset from the anchor point, and
 * CorrectPosition reapplies it. CorrectPosition runs on Awake, and in the editor while Locked it
 * runs after each render.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ViewportAnchor : MonoBehaviour
{
  public Vector2 Anchor;
  public Camera  ViewportCamera;
  public bool    PixelCorrect;
  [IntList(new string[] { "Left", "Center", "Right" },  new int[] { 0, 1, 2 })]
  public int XAnchor;
  [IntList(new string[] { "Bottom", "Center", "Top" },  new int[] { 0, 1, 2 })]
  public int YAnchor;
  public bool    Locked;

  void Awake()
  {
    // Cleared on Awake, so editor repositioning stops until Locked is set again.
    Locked = false;
    CorrectPosition();
  }

  public void CorrectPosition()
  {
    // Anchor values 0, 1 and 2 map to viewport 0, 0.5 and 1; the object's own z is used as the
    // depth.
    Vector3 viewportPos =
      ViewportCamera.ViewportToWorldPoint(new Vector3(XAnchor * 0.5f,
                                                      YAnchor * 0.5f,
                                                      transform.position.z));
    Vector3 pos = transform.position;

    pos.x = viewportPos.x + Anchor.x;
    pos.y = viewportPos.y + Anchor.y;

    // Flooring the screen x and y moves the object to a whole-pixel position, and the round trip
    // keeps the screen depth.
    if (PixelCorrect)
    {
      Vector3 screenPos = ViewportCamera.WorldToScreenPoint(pos);

      screenPos.x = Mathf.Floor(screenPos.x);
      screenPos.y = Mathf.Floor(screenPos.y);

      pos = ViewportCamera.ScreenToWorldPoint(screenPos);
    }

    transform.position = pos;
  }

  void OnRenderObject()
  {
    if (Application.isEditor &&
        Locked)
    {
      CorrectPosition();
    }
  }

  public void UpdateAnchor()
  {
    Vector3 viewportPos =
      ViewportCamera.ViewportToWorldPoint(new Vector3(XAnchor * 0.5f,
                                                      YAnchor * 0.5f,
                                                      0));

    // Inverse of CorrectPosition: the offset is the current x,y minus the anchor point's world
    // x,y.
    Anchor.x = transform.position.x - viewportPos.x;
    Anchor.y = transform.position.y - viewportPos.y;
  }
} // class ViewportAnchor
