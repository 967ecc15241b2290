/*
 * Mutable value bundle holding a position and rotation, the Rail in use, a time, direction and
 * loop flags, and transition timing with a 2D movement multiplier.
 */
using UnityEngine;

public struct RailMovementInfo
{
	public Vector3 position;

	public Quaternion rotation;

	public Rail rail;

	public float time;

	public bool railProgressionIsHorizontalPositive;

	public bool railIsLoop;

	public float transitionTime;

	public float transitionStartTime;

	public Vector2 transitionMovementMultiplier;
}
