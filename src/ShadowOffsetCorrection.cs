/*
 * Each LateTick sets this transform's rotation to parentRotation's world rotation times the local
 * rotation captured in Setup.
 */
using UnityEngine;

public class ShadowOffsetCorrection : MasterBehaviour
{
	public Transform parentRotation;

	private Quaternion _initRot;

	public override void Setup()
	{
		if ( parentRotation != null )
		{
			_initRot            = trans.localRotation;
		}
	}

	public override void LateTick()
	{
		if ( parentRotation != null )
		{
			Quaternion parentRot = parentRotation.rotation;

	        trans.rotation = parentRot * _initRot;
		}
	}
}
