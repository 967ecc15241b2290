using PlaygroundSplines;
using UnityEngine;

/// <summary>
/// Base of the components that attach data to a spline by spline time.
/// </summary>
public class SplineExtension : MonoBehaviour
{
	public PlaygroundSpline spline;

	/// <summary>
	/// Recomputes whatever the extension derives from the spline; call it after the spline changes.
	/// </summary>
	public virtual void RefreshFromSpline()
	{
	}
}
