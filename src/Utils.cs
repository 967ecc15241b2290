using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public static class Utils
{
	public static readonly WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

	/// <summary>
	/// Pitch factor for a note given in semitones from the original: 12 is an octave up (2),
	/// -12 an octave down (0.5).
	/// </summary>
	public static float ComputeNotePitch(this int note)
	{
		return Mathf.Pow(2f, note / 12f);
	}

	/// <summary>
	/// Adds a 2D scale offset: x to both horizontal axes (x and z), y to height, like
	/// Vector2AnimationCurve.EvaluateXYX.
	/// </summary>
	public static void Add2D(this ref Vector3 v, Vector2 offset)
	{
		v.x += offset.x;
		v.y += offset.y;
		v.z += offset.x;
	}

	/// <summary>
	/// Takes x and y from xy and keeps z.
	/// </summary>
	public static void Insert(this ref Vector3 v, Vector2 xy)
	{
		v.x = xy.x;
		v.y = xy.y;
	}

	/// <summary>
	/// A uniformly random unit vector.
	/// </summary>
	public static Vector3 RandomDirection()
	{
		float z = Random.Range(-1f, 1f);
		float angle = Random.Range(0f, Mathf.PI * 2f);
		float r = Mathf.Sqrt(1f - z * z);
		return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
	}

	/// <summary>
	/// -1 or 1 with equal chance.
	/// </summary>
	public static float RandomSign()
	{
		return Random.Range(0, 2) == 0 ? -1f : 1f;
	}

	/// <summary>
	/// A random offset in the xy plane whose length lies between minRadius and maxRadius.
	/// </summary>
	public static Vector3 RandomDonut(float minRadius, float maxRadius)
	{
		float angle = Random.Range(0f, Mathf.PI * 2f);
		float radius = Random.Range(minRadius, maxRadius);
		return new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f);
	}

	/// <summary>
	/// Clamps value to range (x = min, y = max) with soft edges: within softness of a bound the
	/// value eases toward that bound and never passes it. Deeper inside it is unchanged.
	/// </summary>
	public static float SoftClampPositional(this float value, Vector2 range, float softness)
	{
		if (softness <= 0f)
		{
			return Mathf.Clamp(value, range.x, range.y);
		}
		float upperKnee = range.y - softness;
		if (value > upperKnee)
		{
			return range.y - softness * (float)System.Math.Exp(-(value - upperKnee) / softness);
		}
		float lowerKnee = range.x + softness;
		if (value < lowerKnee)
		{
			return range.x + softness * (float)System.Math.Exp((value - lowerKnee) / softness);
		}
		return value;
	}

	/// <summary>
	/// Clamps value to -max..max.
	/// </summary>
	public static float ClampMagnitute(float value, float max)
	{
		return Mathf.Clamp(value, -max, max);
	}

	/// <summary>
	/// Negative components become zero so a scale never mirrors.
	/// </summary>
	public static Vector3 ClampScale(this Vector3 scale)
	{
		return new Vector3(Mathf.Max(scale.x, 0f), Mathf.Max(scale.y, 0f), Mathf.Max(scale.z, 0f));
	}

	/// <summary>
	/// Unclamped lerp per axis, each with its own t.
	/// </summary>
	public static Vector3 MemberWiseLerp(Vector3 a, Vector3 b, Vector3 t)
	{
		return new Vector3(a.x + (b.x - a.x) * t.x, a.y + (b.y - a.y) * t.y, a.z + (b.z - a.z) * t.z);
	}

	public static Vector3 MemberWiseDivision(Vector3 a, Vector3 b)
	{
		return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
	}

	/// <summary>
	/// Maps value from from1..to1 onto from2..to2, without clamping.
	/// </summary>
	public static float Remap(float value, float from1, float to1, float from2, float to2)
	{
		return from2 + (value - from1) / (to1 - from1) * (to2 - from2);
	}

	/// <summary>
	/// Distance from point to the infinite line of the ray.
	/// </summary>
	public static float DistanceToRay(Vector3 point, Ray ray)
	{
		return Vector3.Cross(ray.direction.normalized, point - ray.origin).magnitude;
	}

	public static bool IsInMask(LayerMask mask, int layer)
	{
		return (mask.value & (1 << layer)) != 0;
	}

	/// <summary>
	/// { 0, 1, ..., length - 1 }.
	/// </summary>
	public static int[] PopulateIndexArray(int length)
	{
		int[] indices = new int[length];
		for (int i = 0; i < length; i++)
		{
			indices[i] = i;
		}
		return indices;
	}

	/// <summary>
	/// Fisher-Yates shuffle in place.
	/// </summary>
	public static void ShuffleArray<T>(this T[] array)
	{
		for (int i = array.Length - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			T swap = array[i];
			array[i] = array[j];
			array[j] = swap;
		}
	}

	public static T GetRandomElement<T>(this List<T> list)
	{
		return list[Random.Range(0, list.Count)];
	}

	/// <summary>
	/// Parents t to parent and resets its local position, rotation and scale.
	/// </summary>
	public static void ParentAndReset(this Transform t, Transform parent)
	{
		t.SetParent(parent, false);
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
	}

	/// <summary>
	/// Depth-first search of the descendants for one with exactly this name; null if none.
	/// </summary>
	public static Transform FindRecursively(this Transform t, string name)
	{
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			if (child.name == name)
			{
				return child;
			}
			Transform found = child.FindRecursively(name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Depth-first search of the descendants for a name equal to or matching the regular
	/// expression pattern: as a whole name when wholeName is true, anywhere in the name
	/// otherwise. Null if none.
	/// </summary>
	public static Transform FindMatchingRecursively(this Transform t, string pattern, bool wholeName = true)
	{
		List<Transform> found = new List<Transform>();
		CollectMatching(t, pattern, NameRegex(pattern, wholeName), true, found);
		return found.Count > 0 ? found[0] : null;
	}

	/// <summary>
	/// Every descendant, depth-first, whose whole name matches the regular expression pattern.
	/// </summary>
	public static List<Transform> FindAllMatchingRecursively(this Transform t, string pattern)
	{
		List<Transform> found = new List<Transform>();
		CollectMatching(t, pattern, NameRegex(pattern, true), false, found);
		return found;
	}

	private static Regex NameRegex(string pattern, bool wholeName)
	{
		return new Regex(wholeName ? "^(?:" + pattern + ")$" : pattern);
	}

	private static bool CollectMatching(Transform t, string pattern, Regex regex, bool firstOnly, List<Transform> found)
	{
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			if (child.name == pattern || regex.IsMatch(child.name))
			{
				found.Add(child);
				if (firstOnly)
				{
					return true;
				}
			}
			if (CollectMatching(child, pattern, regex, firstOnly, found))
			{
				return true;
			}
		}
		return false;
	}
}
