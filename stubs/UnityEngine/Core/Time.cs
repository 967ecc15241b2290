// Stand-in for the Unity engine (UnityEngine.Time): the clock EngineHost.Frame advances.
namespace UnityEngine
{
	public class Time
	{
		internal static double _time;
		internal static float _deltaTime;
		internal static int _frameCount;
		internal static double _timeSinceLevelLoad;
		internal static double _fixedAccumulator;
		internal static bool _inFixedUpdate;
		private static float _fixedDeltaTime = 0.02f;
		private static float _timeScale = 1f;

		// Inside FixedUpdate it is the fixed step, as in Unity.
		public static float deltaTime
		{
			get { return _inFixedUpdate ? _fixedDeltaTime : _deltaTime; }
		}

		public static float time
		{
			get { return (float)_time; }
		}

		public static int frameCount
		{
			get { return _frameCount; }
		}

		public static float timeSinceLevelLoad
		{
			get { return (float)_timeSinceLevelLoad; }
		}

		public static float fixedDeltaTime
		{
			get { return _fixedDeltaTime; }
			set { _fixedDeltaTime = value; }
		}

		/// <summary>
		/// Always 1 here, since only Reset writes it and it has no setter, while Unity lets scripts
		/// set timeScale.
		/// </summary>
		public static float timeScale
		{
			get { return _timeScale; }
		}

		internal static void Advance(float unscaledDelta)
		{
			_deltaTime = unscaledDelta * _timeScale;
			_time += _deltaTime;
			_timeSinceLevelLoad += _deltaTime;
			_frameCount++;
		}

		internal static void Reset()
		{
			_time = 0;
			_deltaTime = 0f;
			_frameCount = 0;
			_timeSinceLevelLoad = 0;
			_fixedAccumulator = 0;
			_inFixedUpdate = false;
			_fixedDeltaTime = 0.02f;
			_timeScale = 1f;
		}
	}
}
