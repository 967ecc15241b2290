using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The vacuum's hose, seen through its bulges (HosePoint): they travel along pointCount places from
/// the dragged end (hosePivot, index 0) to the anchor it hangs from (jointAnchour, last index) to show
/// what passes through the hose.
/// </summary>
[Serializable]
public class KitchenVacuumHose : SubComponent
{
	/// <summary>
	/// A bulge in the hose. Its index is its place along the chain in point indices; it travels toward
	/// targetIndex at velocity points per second, and its scale eases toward scaleTarget (or follows
	/// a curve). It is dropped once it arrives while moving, or once it has shrunk away.
	/// </summary>
	public class HosePoint
	{
		public float scaleTarget;
		public float velocity;
		public int targetIndex;

		private KitchenVacuumHose _hose;
		private float _index;
		private float _scale;
		private AnimationCurve _curve;
		private float _curveTime;

		public HosePoint(KitchenVacuumHose hose, float scaleTarget, int targetIndex, bool startAtTarget)
		{
			_hose = hose;
			this.scaleTarget = scaleTarget;
			this.targetIndex = targetIndex;
			_index = startAtTarget ? targetIndex : GetOriginIndex();
		}

		/// <summary>
		/// Aims the bulge at the other end of the hose; it keeps its place.
		/// </summary>
		public void InvertDirection()
		{
			targetIndex = GetOriginIndex();
		}

		/// <summary>
		/// From now on the scale is scaleTarget times the curve, read from the bulge's time since
		/// this call.
		/// </summary>
		public void FollowCurve(AnimationCurve curve)
		{
			_curve = curve;
			_curveTime = 0f;
		}

		/// <summary>
		/// Places the bulge by progress from the far end (0) to its target (1).
		/// </summary>
		public void SetTime(float time)
		{
			_index = Mathf.LerpUnclamped(GetOriginIndex(), targetIndex, time);
		}

		private int GetOriginIndex()
		{
			return targetIndex == 0 ? _hose.pointCount - 1 : 0;
		}

		/// <summary>
		/// Returns false once the bulge is gone.
		/// </summary>
		public bool Tick(float deltaTime)
		{
			bool arrived = false;
			if (velocity > 0f)
			{
				_index = Mathf.MoveTowards(_index, targetIndex, velocity * deltaTime);
				arrived = _index == targetIndex;
			}

			if (_curve != null)
			{
				_curveTime += deltaTime;
				_scale = scaleTarget * _curve.Evaluate(_curveTime);
			}
			else
			{
				_scale = Mathf.MoveTowards(_scale, scaleTarget, _hose.bulgeScaleSpeed * deltaTime);
			}

			bool shrunkAway = scaleTarget <= 0f && _scale <= 0f;
			return !arrived && !shrunkAway;
		}
	}

	public int pointCount = 12;
	public float bulgeScaleSpeed = 4f;

	private List<HosePoint> _points = new List<HosePoint>();

	public override void Tick()
	{
		float deltaTime = Time.deltaTime;
		for (int i = _points.Count - 1; i >= 0; i--)
		{
			if (!_points[i].Tick(deltaTime))
			{
				_points.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Adds a bulge aimed at targetIndex, starting at that end when startAtTarget is set, otherwise at
	/// the other end. It grows from nothing toward scaleTarget and stays put until given a velocity
	/// or a time.
	/// </summary>
	public HosePoint AddPoint(float scaleTarget, int targetIndex, bool startAtTarget)
	{
		HosePoint point = new HosePoint(this, scaleTarget, targetIndex, startAtTarget);
		_points.Add(point);
		return point;
	}
}
