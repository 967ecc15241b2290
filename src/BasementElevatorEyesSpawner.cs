/*
 * Places one eye instance under each child of the spawn-point parent in Start. In the editor it
 * draws a blue wire box for each spawn point.
 */
using UnityEngine;

public class BasementElevatorEyesSpawner : MonoBehaviour
{
	public BasementElevatorEyes eyesPrefab;

	public Transform eyesSpawnPontsParent;

	private void Start()
	{
		for (int i = 0; i < eyesSpawnPontsParent.childCount; i++)
		{
			BasementElevatorEyes basementElevatorEyes = Object.Instantiate(eyesPrefab, eyesSpawnPontsParent.GetChild(i).transform);
			// The local scale and position are reset, so each instance sits exactly at its spawn
			// point's origin at unit size.
			basementElevatorEyes.transform.localScale = Vector3.one;
			basementElevatorEyes.transform.localPosition = Vector3.zero;
		}
	}

	private void OnDrawGizmos()
	{
		for (int i = 0; i < eyesSpawnPontsParent.childCount; i++)
		{
			Gizmos.color = Color.blue;
			Gizmos.DrawWireCube(eyesSpawnPontsParent.GetChild(i).transform.position, eyesSpawnPontsParent.GetChild(i).transform.localScale);
		}
	}
}
