using UnityEngine;

public static class Vector2Extensions
{
	/// <summary>
	/// A random value between range.x and range.y.
	/// </summary>
	public static float Random(this Vector2 range)
	{
		return UnityEngine.Random.Range(range.x, range.y);
	}

	/// <summary>
	/// v turned 90 degrees counter-clockwise.
	/// </summary>
	public static Vector2 GetPerpendicular(this Vector2 v)
	{
		return new Vector2(-v.y, v.x);
	}

	/// <summary>
	/// -1 below range.x, 0 within range.x..range.y (inclusive), 1 above range.y.
	/// </summary>
	public static int GetRangeStatus(this Vector2 range, float value)
	{
		if (value < range.x)
		{
			return -1;
		}
		return value > range.y ? 1 : 0;
	}

	/// <summary>
	/// Sine of the signed angle from a to b: positive when b lies to the left of a
	/// (counter-clockwise), negative to the right, 0 when parallel.
	/// </summary>
	public static float RightLeft(Vector2 a, Vector2 b)
	{
		a = a.normalized;
		b = b.normalized;
		return a.x * b.y - a.y * b.x;
	}

	/// <summary>
	/// Signed angle from a to b in radians, counter-clockwise positive.
	/// </summary>
	public static float AngleDir(Vector2 a, Vector2 b)
	{
		return Mathf.Atan2(a.x * b.y - a.y * b.x, Vector2.Dot(a, b));
	}
}
