// Stand-in for the Unity engine (UnityEngine.Random): a seeded System.Random, so runs repeat.
using System;

namespace UnityEngine
{
	public static class Random
	{
		private const int DefaultSeed = 12345;

		private static System.Random _random = new System.Random(DefaultSeed);

		internal static void Seed(int seed)
		{
			_random = new System.Random(seed);
		}

		// 0..1, both ends included.
		public static float value => (float)(_random.Next(0, 16777217) / 16777216.0);

		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (maxInclusive - minInclusive) * value;
		}

		// max is excluded; when max < min the range is (max, min].
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive < maxExclusive)
			{
				return _random.Next(minInclusive, maxExclusive);
			}
			if (minInclusive > maxExclusive)
			{
				return maxExclusive + 1 + _random.Next(0, minInclusive - maxExclusive);
			}
			return minInclusive;
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (p.sqrMagnitude <= 1f)
					{
						return p;
					}
				}
			}
		}
	}
}
