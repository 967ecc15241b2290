/*
 * Holds lockConnection and radius for a RailConnectionPoint, and runs in edit mode only, because
 * it disables itself once play starts.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent( typeof(RailConnectionPoint) )]
public class MagicRailConnectionPoint : MonoBehaviour
{
	public bool lockConnection;
	public float radius = 5.0f;
	private Vector3 _prevPositionComputed;

	public void Start()
	{
		if( Application.isPlaying )
		{
			enabled = false;
		}
	}
}
