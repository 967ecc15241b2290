/*
 * Serializable pairing of a shadow shape with the mesh that GetShadowMesh returns for it.
 */
using UnityEngine;

[System.Serializable]
public class ShadowShapeInfo
{
	public ShadowShapeEnum shadowShape;
	public Mesh mesh;
}
