// Stand-in for the Unity engine (UnityEngine.Keyframe): one key of an AnimationCurve.
namespace UnityEngine
{
	public struct Keyframe
	{
		private float _time;
		private float _value;
		internal float _inTangent;
		internal float _outTangent;

		// Flat tangents.
		public Keyframe(float time, float value)
		{
			_time = time;
			_value = value;
			_inTangent = 0f;
			_outTangent = 0f;
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			_time = time;
			_value = value;
			_inTangent = inTangent;
			_outTangent = outTangent;
		}

		public float time => _time;

		public float value => _value;
	}
}
