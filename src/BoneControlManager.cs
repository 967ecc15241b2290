/*
 * Poses the monster's face bones from BoneControllerObject assets. Init places the main transform,
 * finds the face renderer and, in play mode, resolves each controller's bone through the bone
 * hookup and records its rest pose. LateTick then applies each controller's target position,
 * jiggle, scale and either rotation or blend-shape weight. Init must run before LateTick.
 */
using System;
using UnityEngine;

public class BoneControlManager : MasterBehaviour
{
	public Transform mainTransform;

	public SkinnedMeshRenderer faceRenderer;

	public Vector3 mainPosition = new Vector3(0, -4.1f, 0);

	public Vector3 mainRotation = Vector3.zero;

	public Vector3 mainScale = new Vector3(1, 1, 1);

	public BoneControllerObject[] boneControllers;

	[Header("Jiggle Settings")]
	[Range(0, 2)]
	public float mainJiggleAmount = 1;

	[Header("Blend Shapes")]
	public BoneHookupEnum faceRendererEnum = BoneHookupEnum.m_face_GEO;

	[NonSerialized]
	private BasementMonsterBoneHookup boneHookup;

	public override void Init()
	{
		// In edit mode with no Game instance there is no bone hookup to read.
		if (!Application.isPlaying && Game.Instance == null)
		{
			return;
		}

		boneHookup = Game.Instance.basement.basementMonster.monsterBoneHookup;

		if (mainTransform != null)
		{
			mainTransform.position = mainPosition;
			mainTransform.rotation = Quaternion.Euler(mainRotation);
			mainTransform.localScale = mainScale;

			if (faceRenderer == null)
			{
				faceRenderer = boneHookup.GetBone(faceRendererEnum).GetComponent<SkinnedMeshRenderer>();
			}
		}

		if (!Application.isPlaying)
		{
			return;
		}

		for (int i = 0; i < boneControllers.Length; i++)
		{
			BoneControllerObject bcon = boneControllers[i];

			bcon.ParseMainBoneHookupIfNeeded();

			Transform mainBoneTransform = boneHookup.GetBone(bcon.mainBoneHookup);
			if (mainBoneTransform != null)
			{
				bcon.mainBone = mainBoneTransform;
				bcon.initialPosition = mainBoneTransform.localPosition;
				bcon.targetPosition = mainBoneTransform.localPosition;
				bcon.initialRotation = mainBoneTransform.localRotation;
				// LookRotation(forward, up) rebuilds the bone's world rotation, so this product
				// reduces to the inverse of the parent's world rotation. It turns a world-space
				// offset into the bone's local-position space.
				bcon.localLookRotation = mainBoneTransform.localRotation * Quaternion.Inverse(Quaternion.LookRotation(mainBoneTransform.forward, mainBoneTransform.up));
				bcon.initialScale = mainBoneTransform.localScale;
			}
		}
	}

	public override void LateTick()
	{
		for (int i = 0; i < boneControllers.Length; i++)
		{
			BoneControllerObject bcon = boneControllers[i];

			// Intended position is the base position, plus jiggle amount if applicable
			Vector3 position = bcon.targetPosition;
			if (bcon.jiggle)
			{
				// The jiggle is scaled by the bone's and the global multipliers, then rotated into
				// local space. A jiggle of (0.1, 0, 0) with multipliers 1 and 2 gives a world
				// offset of 0.2 along x.
				position += bcon.localLookRotation * (bcon.jiggleAmount * bcon.jiggleMultiplier * mainJiggleAmount);
			}

			if (bcon.scaleOnSelection)
			{
				// With a rest scale of 1, a scaleTarget of 0.2 and both multipliers at 1, the
				// result is 1.2 on every axis.
				bcon.mainBone.localScale = (bcon.initialScale + (Vector3.one * bcon.scaleTarget * bcon.scaleMultiplier)) * bcon.overallScale;
			}

			// Set local position
			if (bcon.setPositionFromTouch)
			{
				// The position is worked out for every controller, but it is applied only when
				// this flag is set.
				bcon.mainBone.localPosition = position;
			}

			if (bcon.boneType == BoneControllerObject.BoneType.BonePositioning)
			{
				// Rotation axis calculations
				if (bcon.setRotationFromTouch)
				{
					// The touch angles are composed on top of the rest rotation rather than
					// replacing it.
					Quaternion angQuaternion = Quaternion.Euler(bcon.touchRotationAngles);
					bcon.mainBone.localRotation = bcon.initialRotation * angQuaternion;
				}

				if (bcon.rotateTowardsTargetHorizontal || bcon.rotateTowardsTargetVertical)
				{
					Quaternion rotTotal = Quaternion.identity;

					if (bcon.rotateTowardsTargetHorizontal)
					{
						float rotX = bcon.rotationTarget.initialPosition.x - bcon.rotationTarget.targetPosition.x;
						// The angle comes from how far the target bone has moved from its rest
						// position. A move of +0.5 in x with a multiplier of 20 gives -10 degrees.
						// Because this assignment comes later, it overrides any touch rotation set
						// above.
						Quaternion rotOff = Quaternion.AngleAxis(rotX * bcon.rotationMultiplier.x, bcon.horizontalRotationAxis);
						rotTotal *= rotOff;
					}
					if (bcon.rotateTowardsTargetVertical)
					{
						float rotY = bcon.rotationTarget.initialPosition.y - bcon.rotationTarget.targetPosition.y;
						Quaternion rotOff = Quaternion.AngleAxis(rotY * bcon.rotationMultiplier.y, bcon.verticalRotationAxis);
						rotTotal *= rotOff;
					}

					bcon.mainBone.localRotation = bcon.initialRotation * rotTotal;
				}
			}
			else if (bcon.boneType == BoneControllerObject.BoneType.BlendShape)
			{
				float amountRepositioned = bcon.amountRepositioned;

				// The enum value is used directly as the face mesh's blend-shape index, so its
				// order must match the mesh; None (-1) is skipped.
				int blendIndex = (int)bcon.blendShapeType;
				if (blendIndex > -1)
				{
					// amountRepositioned is scaled by 100, so 0.5 becomes a blend weight of 50.
					faceRenderer.SetBlendShapeWeight(blendIndex, amountRepositioned * 100);
				}
			}
		}
	}
}
