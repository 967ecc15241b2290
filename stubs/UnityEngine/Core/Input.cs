// Stand-in for the Unity engine (UnityEngine.Input, Touch, TouchPhase, Gyroscope, KeyCode): input state the host sets.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Input
	{
		private static Touch[] _touches = new Touch[0];
		private static Vector3 _mousePosition;
		private static bool _mouseHeld;
		private static bool _mouseHeldLastFrame;
		private static bool _mouseDown;
		private static bool _mouseUp;
		private static readonly HashSet<KeyCode> _keysHeld = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> _keysHeldLastFrame = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();
		private static Gyroscope _gyro = new Gyroscope();

		public static int touchCount
		{
			get { return _touches.Length; }
		}

		public static Touch[] touches
		{
			get { return (Touch[])_touches.Clone(); }
		}

		public static Touch GetTouch(int index)
		{
			return _touches[index];
		}

		public static Vector3 mousePosition
		{
			get { return _mousePosition; }
		}

		/// <summary>
		/// Only the left button (0) can be held here; Unity also reports the right (1) and middle
		/// (2) buttons.
		/// </summary>
		public static bool GetMouseButton(int button)
		{
			return button == 0 && _mouseHeld;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && _mouseDown;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && _mouseUp;
		}

		public static bool GetKey(KeyCode key)
		{
			return _keysHeld.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return _keysDown.Contains(key);
		}

		public static Gyroscope gyro
		{
			get { return _gyro; }
		}

		internal static void SetTouches(Touch[] touches)
		{
			_touches = touches == null ? new Touch[0] : (Touch[])touches.Clone();
		}

		internal static void SetMouse(Vector3 position, bool leftButton)
		{
			_mousePosition = position;
			_mouseHeld = leftButton;
		}

		internal static void SetKey(KeyCode key, bool held)
		{
			if (held)
			{
				_keysHeld.Add(key);
			}
			else
			{
				_keysHeld.Remove(key);
			}
		}

		// At the start of each frame: what went down or up since the previous frame.
		internal static void Latch()
		{
			_mouseDown = _mouseHeld && !_mouseHeldLastFrame;
			_mouseUp = !_mouseHeld && _mouseHeldLastFrame;
			_mouseHeldLastFrame = _mouseHeld;
			_keysDown.Clear();
			foreach (KeyCode key in _keysHeld)
			{
				if (!_keysHeldLastFrame.Contains(key))
				{
					_keysDown.Add(key);
				}
			}
			_keysHeldLastFrame.Clear();
			_keysHeldLastFrame.UnionWith(_keysHeld);
		}

		internal static void Reset()
		{
			_touches = new Touch[0];
			_mousePosition = Vector3.zero;
			_mouseHeld = false;
			_mouseHeldLastFrame = false;
			_mouseDown = false;
			_mouseUp = false;
			_keysHeld.Clear();
			_keysHeldLastFrame.Clear();
			_keysDown.Clear();
			_gyro = new Gyroscope();
		}
	}

	public class Gyroscope
	{
		public bool enabled { get; set; }
	}

	public struct Touch
	{
		public int fingerId { get; set; }

		public Vector2 position { get; set; }

		public Vector2 deltaPosition { get; set; }

		public TouchPhase phase { get; set; }

		public int tapCount { get; set; }
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	/// <summary>
	/// Only a few keys, with Unity's numeric values; Unity defines many more.
	/// </summary>
	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		A = 97,
		F = 102,
		G = 103,
		Q = 113
	}
}
