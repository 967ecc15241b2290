/*
 * Darkens the elevator material's "_OverlayOpacity" as the elevator pivot descends. Opacity is
 * interpolated from topOverlayOpacity to endOverlayOpacity by depth below the top pivot.
 */
using UnityEngine;

public class BasementElevatorVisuals : MonoBehaviour
{
	public Transform elevatorPivot;

	public Transform topPosPivot;

	public Transform endPosPivot;

	private float elevatorTravelDistance;

	public Material elevatorMaterial;

	private float elevatorMaterialStartOverlayOpacity;

	public float topOverlayOpacity;

	private int _overlayOpacityID;

	public float endOverlayOpacity = 0.86f;

	private void Start()
	{
		_overlayOpacityID = Shader.PropertyToID("_OverlayOpacity");
		elevatorTravelDistance = Vector3.Distance(topPosPivot.position, endPosPivot.position);
		if (elevatorMaterial.HasProperty(_overlayOpacityID))
		{
			elevatorMaterialStartOverlayOpacity = elevatorMaterial.GetFloat(_overlayOpacityID);
		}
	}

	private void Update()
	{
		float depthBelowTop = topPosPivot.position.y - elevatorPivot.position.y;
		// For example, a travel distance of 10 and a pivot 4 below the top give a progress of 0.4.
		// Anything above the top or past the end clamps to 0 or 1.
		float overlayProgress = Mathf.Clamp01(depthBelowTop / elevatorTravelDistance);
		if (elevatorMaterial.HasProperty(_overlayOpacityID))
		{
			elevatorMaterial.SetFloat("_OverlayOpacity", Mathf.Lerp(topOverlayOpacity, endOverlayOpacity, overlayProgress));
		}
	}

	/// <summary>
	/// The material is changed in place rather than copied. The value read in Start is written back
	/// when the application quits.
	/// </summary>
	private void OnApplicationQuit()
	{
		if (elevatorMaterial.HasProperty(_overlayOpacityID))
		{
			elevatorMaterial.SetFloat("_OverlayOpacity", elevatorMaterialStartOverlayOpacity);
		}
	}
}
