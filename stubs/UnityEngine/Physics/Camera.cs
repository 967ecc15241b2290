// Stand-in for the Unity engine (UnityEngine.Camera): perspective projection from the camera's Transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		private static readonly List<Camera> _cameras = new List<Camera>();

		public float fieldOfView { get; set; } = 60f;

		public float nearClipPlane { get; } = 0.3f;

		public int eventMask { get; set; } = -1;

		public int cullingMask { get; } = -1;

		public float aspect
		{
			get { return (float)Screen.width / Screen.height; }
		}

		/// <summary>
		/// Camera.main here returns the first camera added that is enabled and active, ignoring
		/// tags, unlike Unity, which looks for an enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main
		{
			get
			{
				_cameras.RemoveAll(c => c == null);
				foreach (Camera camera in _cameras)
				{
					if (camera.enabled && camera.gameObject.activeInHierarchy)
					{
						return camera;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// This stub returns main; in Unity current is the camera rendering at that moment and null
		/// outside rendering.
		/// </summary>
		public static Camera current
		{
			get { return main; }
		}

		internal override void OnAttached()
		{
			_cameras.Add(this);
		}

		// Half the view height at distance 1 along the view axis.
		private float TanHalfFov
		{
			get { return MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 view = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float tan = TanHalfFov;
			return new Vector3(0.5f + 0.5f * view.x / (view.z * tan * aspect), 0.5f + 0.5f * view.y / (view.z * tan), view.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 viewport = WorldToViewportPoint(position);
			return new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, viewport.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
		}

		// z of the argument is the depth along the view axis.
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float tan = TanHalfFov;
			Vector3 view = new Vector3((position.x - 0.5f) * 2f * tan * aspect * position.z, (position.y - 0.5f) * 2f * tan * position.z, position.z);
			return transform.position + transform.rotation * view;
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 viewport = ScreenToViewportPoint(position);
			float tan = TanHalfFov;
			Vector3 view = new Vector3((viewport.x - 0.5f) * 2f * tan * aspect, (viewport.y - 0.5f) * 2f * tan, 1f);
			return new Ray(transform.position, (transform.rotation * view).normalized);
		}
	}
}
