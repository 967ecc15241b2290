/*
 * Spins the referenced transform about its local up axis by rotationSpeed degrees on every Tick,
 * so the speed depends on how often Tick runs.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class Helix : SubComponent
{
	[Header("Refs")]
	public Transform transform;
	
	[Header("Config")]
	public float rotationSpeed = 100f;

	public override void Tick()
	{
		transform.Rotate(Vector3.up * rotationSpeed, Space.Self);
	}
}
