using UnityEngine;

public static class Vector3Extensions
{
	/// <summary>
	/// Length of v in the horizontal xz plane, ignoring height.
	/// </summary>
	public static float XZDistance(Vector3 v)
	{
		return Mathf.Sqrt(v.x * v.x + v.z * v.z);
	}
}
