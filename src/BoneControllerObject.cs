/*
 * Holds per-bone configuration as a ScriptableObject asset, together with runtime state that
 * BoneControlManager fills in and reads each frame. The NonSerialized fields are not saved into
 * the asset. The FollowBone and NeighbourBone helpers blend this bone with other controllers and
 * keep a rolling history of positions.
 */
using System;
using UnityEngine;

[Serializable]
public class FollowBone
{
	public BoneControllerObject boneController;

	public AnimationCurve affectance;

	public Vector3 GetRepositionVector()
	{
		// The curve maps the other controller's amountRepositioned to a blend factor. A factor of
		// 0.5 gives the midpoint between that controller's rest and target positions.
		return Vector3.Lerp(boneController.initialPosition, boneController.targetPosition, affectance.Evaluate(boneController.amountRepositioned));
	}
}

[Serializable]
public class NeighbourBone
{
	public string boneName = string.Empty;

	public AnimationCurve mainBoneAffectance;

	[NonSerialized]
	public Transform bone;

	[NonSerialized]
	public Quaternion localLookRotation;

	[NonSerialized]
	public Vector3 initialPosition;

	[NonSerialized]
	public int accumulateIndex;

	[NonSerialized]
	public Vector3[] accumulatedPositions;

	public void SetAccumulatePosition(Vector3 pos)
	{
		accumulatedPositions[accumulateIndex] = pos;
		// Works as a ring buffer: with 4 slots the index cycles 0, 1, 2, 3, 0, overwriting the
		// oldest entry. The array must have at least one slot before the first call.
		accumulateIndex = (accumulateIndex + 1) % accumulatedPositions.Length;
	}
}

[CreateAssetMenu]
public class BoneControllerObject : ScriptableObject
{
	public enum BlendShapeType
	{
		/// <summary>
		/// The manager treats -1 as "no blend shape" and casts the other values to mesh blend-shape
		/// indices.
		/// </summary>
		None = -1,
		MouthPucker,
		RightCheekIn,
		LeftCheekIn,
		RightCheekUp,
		LeftCheekUp,
	}

	public enum BoneType
	{
		BonePositioning,
		BlendShape,
		None
	}

	public NeighbourBone[] neighbourBones;

	[Header("Bone General")]
	public BoneType boneType;

	public BlendShapeType blendShapeType;

	[NonSerialized]
	public float blendShapeValue;

	public bool jiggle;

	public FollowBone[] followBones;

	[Header("Bone References")]
	public string mainBoneName = string.Empty;

	public BoneHookupEnum mainBoneHookup = BoneHookupEnum.none;

	[Header("Bone Touch Positioning")]
	public bool setPositionFromTouch = true;

	public float jiggleMultiplier = 1;

	[Header("Bone Touch Rotation")]
	public bool setRotationFromTouch;

	public Vector3 horizontalRotationAxis = -Vector3.up;

	public Vector3 verticalRotationAxis = Vector3.right;

	public Vector2 rotationMultiplier = new Vector2(20, 20);

	[Header("Rotation Target")]
	public bool rotateTowardsTargetHorizontal;

	public bool rotateTowardsTargetVertical;

	public BoneControllerObject rotationTarget;

	[Header("Bone Scaling")]
	public bool scaleOnSelection = true;

	public float scaleMultiplier = 1;

	public float scaleTime = 0.5f;

	public AnimationCurve selectionScaleCurve;

	public AnimationCurve unselectionScaleCurve;

	[NonSerialized]
	public float overallScale = 1;

	// Internal reference we save since we should only need to do this find once
	[NonSerialized]
	public Transform mainBone;

	[NonSerialized]
	public Quaternion localLookRotation;

	[NonSerialized]
	public Vector3 initialPosition;

	[NonSerialized]
	public Vector3 targetPosition;

	/// <summary>
	/// Used both as the curve input for followers and as the 0 to 1 blend-shape weight.
	/// </summary>
	[NonSerialized]
	public float amountRepositioned;

	[NonSerialized]
	public Vector3 jiggleAmount;

	[NonSerialized]
	public Vector3 touchRotationAngles;

	[NonSerialized]
	public Quaternion initialRotation;

	[NonSerialized]
	public Vector3 initialScale;

	[NonSerialized]
	public float scaleTarget;

	[NonSerialized]
	public bool hasTouch;

	public void ParseMainBoneHookupIfNeeded()
	{
		if (mainBoneHookup == BoneHookupEnum.none)
		{
			// The result is stored, so later calls skip parsing; a name with no matching enum
			// member throws.
			mainBoneHookup = Game.Instance.basement.basementMonster.monsterBoneHookup.ParseHookupEnum(mainBoneName);
		}
	}

	public Vector3 GetFollowPosition()
	{
		Vector3 final = targetPosition;
		if (followBones.Length > 0)
		{
			for (int i = 0; i < followBones.Length; i++)
			{
				final += followBones[i].GetRepositionVector();
			}
			// Averages the bone's own target with each follower's vector. A target of (0, 1, 0)
			// and one follower at (0, 3, 0) give (0, 4, 0) / 2 = (0, 2, 0); with no followers, the
			// target is returned unchanged.
			final /= followBones.Length + 1;
		}
		return final;
	}
}
