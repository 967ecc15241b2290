/*
 * Bezier control point modes numbered 0 to 2; Aligned is 0 and so the unset value.
 */
namespace PlaygroundSplines
{
	public enum BezierControlPointMode
	{
		Aligned,
		Mirrored,
		Free
	}
}
