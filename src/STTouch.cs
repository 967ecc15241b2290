using UnityEngine;

/// <summary>
/// One finger (or the left mouse button) from press to release, as tracked by SimplyTouch. The
/// same record is updated every frame while the finger is down; after its Release frame it is
/// dropped and keeps its last values. Positions are screen pixels.
/// </summary>
public class STTouch
{
	/// <summary>
	/// Longest press, in seconds, that still counts as a tap.
	/// </summary>
	public static float timeForTap = 0.3f;

	// Distances are fractions of the screen height, so they do not depend on the resolution.
	private const float TapMoveFraction = 0.03f;
	private const float SlideMoveFraction = 0.1f;
	// Pixels are scaled to units of 1/160 inch when the screen reports its density.
	private const float ReferenceDpi = 160f;

	private readonly SimplyTouch _simplyTouch;
	private bool _tapBroken;

	public STTouchState State { get; private set; }
	/// <summary>
	/// Set by the handler that claims the touch; it stays set until a handler clears it.
	/// </summary>
	public bool Used { get; set; }
	public Vector2 Position { get; private set; }
	public Vector2 PrevPosition { get; private set; }
	public Vector2 StartPosition { get; private set; }
	/// <summary>
	/// Time.time of the press frame.
	/// </summary>
	public float StartTime { get; private set; }
	/// <summary>
	/// True while the touch still is a tap: not held longer than timeForTap and never moved
	/// further than a small fraction of the screen from its start. Once broken it stays false.
	/// </summary>
	public bool Tapped { get; private set; }
	/// <summary>
	/// The move from the start position is at least a tenth of the screen height.
	/// </summary>
	public bool Slided { get; private set; }
	public bool HorizontallySlided { get; private set; }
	public bool VerticallySlided { get; private set; }

	internal int FingerId { get; private set; }

	internal STTouch(SimplyTouch simplyTouch, int fingerId, Vector2 position)
	{
		_simplyTouch = simplyTouch;
		FingerId = fingerId;
		State = STTouchState.Press;
		Position = position;
		PrevPosition = position;
		StartPosition = position;
		StartTime = Time.time;
		UpdateGesture();
	}

	internal void Hold(Vector2 position)
	{
		State = STTouchState.Hold;
		PrevPosition = Position;
		Position = position;
		UpdateGesture();
	}

	internal void Release(Vector2 position)
	{
		State = STTouchState.Release;
		PrevPosition = Position;
		Position = position;
		UpdateGesture();
	}

	/// <summary>
	/// Release forced by SimplyTouch.ReleaseAll while the finger is still down; never a tap.
	/// </summary>
	internal void ForceRelease()
	{
		_tapBroken = true;
		Release(Position);
	}

	private void UpdateGesture()
	{
		Vector2 move = Position - StartPosition;
		float screenHeight = Screen.height;

		if (Time.time - StartTime > timeForTap || move.magnitude > TapMoveFraction * screenHeight)
		{
			_tapBroken = true;
		}
		Tapped = !_tapBroken;

		Slided = move.magnitude >= SlideMoveFraction * screenHeight;
		// The larger axis decides the direction, so at most one of the two is set.
		HorizontallySlided = Slided && Mathf.Abs(move.x) >= Mathf.Abs(move.y);
		VerticallySlided = Slided && !HorizontallySlided;
	}

	/// <summary>
	/// Camera ray through the touch; a new Ray every call.
	/// </summary>
	public Ray ToRay()
	{
		return _simplyTouch.MainCamera.ScreenPointToRay(Position);
	}

	/// <summary>
	/// Where the touch ray crosses the world plane at the given z.
	/// </summary>
	public Vector3 ScreenPositionAtZ(float z, Camera camera = null)
	{
		if (camera == null)
		{
			camera = _simplyTouch.MainCamera;
		}
		Ray ray = camera.ScreenPointToRay(Position);
		return ray.GetPoint((z - ray.origin.z) / ray.direction.z);
	}

	/// <summary>
	/// The point under the touch at the given distance in front of the camera.
	/// </summary>
	public Vector3 ScreenPositionAtDepth(float depth)
	{
		return _simplyTouch.MainCamera.ScreenToWorldPoint(new Vector3(Position.x, Position.y, depth));
	}

	/// <summary>
	/// Where the line of the touch ray crosses the plane.
	/// </summary>
	public Vector3 ScreenPositionOnPlane(Plane plane)
	{
		Ray ray = ToRay();
		float enter;
		plane.Raycast(ray, out enter);
		return ray.GetPoint(enter);
	}

	/// <summary>
	/// Scale from pixels to density independent units (1/160 inch); 1 when the density is unknown.
	/// </summary>
	public static float DPIFactor()
	{
		float dpi = Screen.dpi;
		return dpi > 0f ? ReferenceDpi / dpi : 1f;
	}
}
