/*
 * Splits the pot of the top-floor fruit pot into four serializable parts, each a sub-component
 * bound to the same TopFloorFruitPot master. Init passes each part to the master by reference.
 * BodyTop's Setup later measures its own position relative to BodyBottom, so BodyBottom must be
 * reachable through magicObject.pot by then.
 */
using UnityEngine;

[System.Serializable]
public class TopFloorPot : TopFloorMagicObjectSubComponent<TopFloorFruitPot>
{
	// Serialization fields
	[Header("References")]
	public Transform						growingPivot;

	[Header("Components")]
	public Hole								hole;
	public Lid								lid;
	public BodyTop							bodyTop;
	public BodyBottom						bodyBottom;

	// TopFloorMagicObjectSubComponent functions
	public override void Init()
	{
		master.InitPublicSubComponent<BodyBottom>(ref bodyBottom);
		master.InitPublicSubComponent<BodyTop>(ref bodyTop);
		master.InitPublicSubComponent<Hole>(ref hole);
		master.InitPublicSubComponent<Lid>(ref lid);
	}

	[System.Serializable]
	public class Hole : TopFloorMagicObjectSubComponent<TopFloorFruitPot>
	{
		public Transform spawnPivot;
		public Transform holeTransform;
		public Transform secondaryFeedbackTransform;
	}

	[System.Serializable]
	public class Lid : TopFloorMagicObjectSubComponent<TopFloorFruitPot>
	{
		public Transform lidTransform;
		public Transform lidOnPotPivot;
	}

	[System.Serializable]
	public class BodyBottom : TopFloorMagicObjectSubComponent<TopFloorFruitPot>
	{
		public Transform bodyBottomTransform;
	}

	[System.Serializable]
	public class BodyTop : TopFloorMagicObjectSubComponent<TopFloorFruitPot>
	{
		public Transform bodyTopTransform;
		
		// Private fields
		[System.NonSerialized]
		public Vector3 localToBottomPosition;

		// TopFloorMagicObjectSubComponent functions
		public override void Setup()
		{
			// Expresses the top's world position in the bottom's local space: for an unrotated,
			// unscaled bottom with the top 0.3 units above it, this yields (0, 0.3, 0).
			localToBottomPosition = magicObject.pot.bodyBottom.bodyBottomTransform.InverseTransformPoint(bodyTopTransform.position);
		}
	}
}
