/*
 * Marks a starting spot, drawing a scalable marker icon at it in the scene view.
 */
using UnityEngine;

public class StartingPosition : MonoBehaviour 
{
	void OnDrawGizmos()
	{
		Gizmos.DrawIcon(transform.position, "marker.ico", true);
	}
}
