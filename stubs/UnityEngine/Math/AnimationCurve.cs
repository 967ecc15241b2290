// Stand-in for the Unity engine (UnityEngine.AnimationCurve): keys evaluated as cubic Hermite segments.
using System;

namespace UnityEngine
{
	public class AnimationCurve
	{
		private Keyframe[] _keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		// A copy, sorted by time; setting replaces all keys.
		public Keyframe[] keys
		{
			get { return (Keyframe[])_keys.Clone(); }
			set
			{
				_keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length => _keys.Length;

		public Keyframe this[int index] => _keys[index];

		// Holds the end values outside the key range.
		public float Evaluate(float time)
		{
			int count = _keys.Length;
			if (count == 0)
			{
				return 0f;
			}
			if (time <= _keys[0].time)
			{
				return _keys[0].value;
			}
			if (time >= _keys[count - 1].time)
			{
				return _keys[count - 1].value;
			}
			int i = 1;
			while (_keys[i].time < time)
			{
				i++;
			}
			Keyframe k0 = _keys[i - 1];
			Keyframe k1 = _keys[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f)
			{
				return k1.value;
			}
			if (float.IsInfinity(k0._outTangent) || float.IsInfinity(k1._inTangent))
			{
				// A stepped segment keeps the value of the key on its left.
				return k0.value;
			}
			float s = (time - k0.time) / dt;
			float s2 = s * s;
			float s3 = s2 * s;
			float h00 = 2f * s3 - 3f * s2 + 1f;
			float h10 = s3 - 2f * s2 + s;
			float h01 = -2f * s3 + 3f * s2;
			float h11 = s3 - s2;
			return h00 * k0.value + h10 * dt * k0._outTangent + h01 * k1.value + h11 * dt * k1._inTangent;
		}
	}
}
