/*
 * Spline modes; Vector3 is 0 and so the unset value, and Transform is 1.
 */
namespace PlaygroundSplines
{
	public enum SplineMode
	{
		Vector3,
		Transform
	}
}
