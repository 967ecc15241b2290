/*
 * Swings one door leaf about hingeAxis, starting from the rotation captured in Setup. An open
 * fraction eases toward 1 after Open and toward 0 after Close, taking openingTime seconds for the
 * full range.
 */
using UnityEngine;

public class FrontDoorSingle : MasterBehaviour
{
		[Header("Door References")]
		public Transform hingeTransform;

		public AnimationCurve openingCurve;

		[Header("Config")]
		public float openingTime = 1.5f;

		public float maxOpenAngle = 160f;

		public Vector3 hingeAxis = Vector3.up;

		private float _currentOpenAngle;

		private Quaternion _hingeInitRot;

		protected float _currentOpenT;

		private bool _open;

		private bool _isFullyOpen;

		public override void Setup()
		{
				_hingeInitRot = hingeTransform.localRotation;
		}

		public override void Tick()
		{
				if (_open && _currentOpenT < 1f)
				{
						// The fraction moves at 1/openingTime per second; with the default 1.5 s,
						// about 0.67 per second.
						_currentOpenT += Time.deltaTime / openingTime;
						if (_currentOpenT > 1f)
						{
								_currentOpenT = 1f;
								_isFullyOpen = true;
						}
				}
				else if (!_open && _currentOpenT > 0f)
				{
						_currentOpenT -= Time.deltaTime / openingTime;
						_currentOpenT = Mathf.Clamp01(_currentOpenT);
						if (_currentOpenT < 0f)
						{
								_currentOpenT = 0f;
						}
				}
				// The angle is the curve value times maxOpenAngle. A curve value of 0.5 with the
				// default 160 gives 80 degrees, applied on top of the starting rotation.
				_currentOpenAngle = openingCurve.Evaluate(_currentOpenT) * maxOpenAngle;
				hingeTransform.localRotation = _hingeInitRot * Quaternion.AngleAxis(_currentOpenAngle, hingeAxis);
		}

		public void Open()
		{
				_open = true;
		}

		public void Close()
		{
				_open = false;
		}

		public bool IsFullyOpen()
		{
				return _isFullyOpen;
		}
}
